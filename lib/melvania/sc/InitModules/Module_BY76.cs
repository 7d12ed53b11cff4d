/*
 * Initializes a BY76 board from an IBY73ModuleDescription. BoardVer is parsed into a BY73Version
 * and passed with MaintCode to a BY76AModule, which becomes HwModule. A communication functional
 * block is built around it and registered, and the module is added to the manager.
 */
using System;

using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.RelPRV;

using System.Xml.Serialization;


namespace melvania.sc.InitModules
{
    public class Module_BY76 : ModuleBuilder
    {
        public Module_BY76(IModuleDescription moddescr) :
            base(moddescr) { }

        public override void InitModule()
        {
            IBY73ModuleDescription by73descr = ModuleDescription as IBY73ModuleDescription;
            if (by73descr == null)
            {
                throw new ApplicationException("Invalid ModuleDescriptor in Module_BY76");
            }

            // Enum.Parse also accepts a numeric string, which yields that value even when no named
            // BY73Version member has it.
            BY73Version byVersion = (BY73Version)Enum.Parse(typeof(BY73Version),
                                                            by73descr.BoardVer);
            BY76AModule by76Module = new BY76AModule(byVersion,
                                                      by73descr.MaintCode);
            
            HwModule = by76Module;
            FBCommunicationModule fbComm = new FBCommunicationModule(by76Module,
                                                                     HwModule);

            manager.Fblocks.AddFunctionalBlock(
                FBRole.Communication, fbComm);

            manager.Add(HwModule);
        }
    }
}
