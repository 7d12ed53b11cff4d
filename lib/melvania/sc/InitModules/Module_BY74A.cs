/*
 * Initializes a BY74A board through the same BY73 description interface and BY73Version enum. The
 * parsed version and MaintCode go into a new BY74AModule, which is set as HwModule. A
 * communication functional block is built on it and registered, and the module is added to the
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
    public class Module_BY74A : ModuleBuilder
    {
        public Module_BY74A(IModuleDescription moddescr) :
            base(moddescr) { }

        public override void InitModule()
        {
            // BY74A boards are described with IBY73ModuleDescription, so the descriptor must
            // implement that interface and BoardVer must name a BY73Version member.
            IBY73ModuleDescription by73descr = ModuleDescription as IBY73ModuleDescription;
            if (by73descr == null)
            {
                throw new ApplicationException("Invalid ModuleDescriptor in Module_BY74A");
            }

            BY73Version byVersion = (BY73Version)Enum.Parse(typeof(BY73Version),
                                                            by73descr.BoardVer);
            BY74AModule by74Module = new BY74AModule(byVersion,
                                                      by73descr.MaintCode);
            
            HwModule = by74Module;
            FBCommunicationModule fbComm = new FBCommunicationModule(by74Module,
                                                                     HwModule);

            manager.Fblocks.AddFunctionalBlock(
                FBRole.Communication, fbComm);

            manager.Add(HwModule);
        }
    }
}
