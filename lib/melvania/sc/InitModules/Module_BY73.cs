/*
 * Builds the hardware module for a BY73 description. It checks the description type, parses the
 * BoardVer string into a BY73Version, and creates a BY73AModule with that version and MaintCode.
 * It then wraps the module in a communication functional block and registers both with the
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
    public class Module_BY73 : ModuleBuilder
    {
        public Module_BY73(IModuleDescription moddescr) :
            base(moddescr) { }

        public override void InitModule()
        {
            IBY73ModuleDescription by73descr = ModuleDescription as IBY73ModuleDescription;
            // The as-cast yields null for any description that does not implement
            // IBY73ModuleDescription, so a wrong descriptor fails here with a clear message
            // instead of failing later.
            if (by73descr == null)
            {
                throw new ApplicationException("Invalid ModuleDescriptor in Module_BY73");
            }

            BY73Version byVersion = (BY73Version)Enum.Parse(typeof(BY73Version),
                                                            by73descr.BoardVer);
            BY73AModule by73Module = new BY73AModule(byVersion,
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
