/*
 * Builds a BY73B hardware module from an IBY73ModuleDescription. It turns the BoardVer text into a
 * BY73Version and passes it with MaintCode to a new BY73BModule. That module becomes HwModule, is
 * wrapped in an FBCommunicationModule registered under FBRole.Communication, and is added to the
 * manager.
 */
using System;

using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.RelPRV;

using System.Xml.Serialization;

namespace melvania.sc.InitModules
{
    public class Module_BY73B : ModuleBuilder
    {
        public Module_BY73B(IModuleDescription moddescr) :
            base(moddescr) { }

        public override void InitModule()
        {
            IBY73ModuleDescription by73descr = ModuleDescription as IBY73ModuleDescription;
            if (by73descr == null)
            {
                throw new ApplicationException("Invalid ModuleDescriptor in Module_BY73B");
            }

            // Enum.Parse is case-sensitive and throws ArgumentException when BoardVer names no
            // BY73Version member, so a misspelled board version stops initialization here.
            BY73Version byVersion = (BY73Version)Enum.Parse(typeof(BY73Version),
                                                            by73descr.BoardVer);
            BY73BModule by73Module = new BY73BModule(byVersion,
                                                      by73descr.MaintCode);
            
            HwModule = by73Module;
            FBCommunicationModule fbComm = new FBCommunicationModule(by73Module,
                                                                     HwModule);

            manager.Fblocks.AddFunctionalBlock(
                FBRole.Communication, fbComm);

            manager.Add(HwModule);
        }
    }
}
