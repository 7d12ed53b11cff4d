/*
 * Creates a BY73CModule for a BY73 description, using the BoardVer parsed into a BY73Version and
 * the MaintCode. It stores the module as HwModule, registers a communication functional block
 * built around it, and finally adds the module to the manager.
 */
using System;

using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.RelPRV;

using System.Xml.Serialization;

namespace melvania.sc.InitModules
{
    public class Module_BY73C : ModuleBuilder
    {
        public Module_BY73C(IModuleDescription moddescr) :
            base(moddescr) { }

        public override void InitModule()
        {
            IBY73ModuleDescription by73descr = ModuleDescription as IBY73ModuleDescription;
            if (by73descr == null)
            {
                throw new ApplicationException("Invalid ModuleDescriptor in Module_BY73C");
            }

            BY73Version byVersion = (BY73Version)Enum.Parse(typeof(BY73Version),
                                                            by73descr.BoardVer);
            BY73CModule by73Module = new BY73CModule(byVersion,
                                                      by73descr.MaintCode);

            // HwModule is assigned before the FBCommunicationModule is created because the block
            // takes it as its second argument, next to the typed module.
            HwModule = by73Module;
            FBCommunicationModule fbComm = new FBCommunicationModule(by73Module,
                                                                     HwModule);

            manager.Fblocks.AddFunctionalBlock(
                FBRole.Communication, fbComm);

            manager.Add(HwModule);
        }
    }
}
