/*
 * Builds the hardware module and functional blocks for an LVDS ADC board from the board version
 * and conversion mode in the module description. InitModule picks a matching pair of LVDSModule
 * subclass and ADC chain builder. Register then makes that module the builder's HwModule, adds the
 * chain under the ADC role and a main generator built from the crystal frequency, and adds the
 * module to the manager. Module_BA88 skips the mode switch and always uses the C7 chain builder.
 * The description must implement IBA83ModuleDescription, because BoardVersion and the casts in
 * InitModule and Register depend on it.
 */
using System;

using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules
{
    /// <summary>
    /// Builder for an ADC (LVDS) board on the communication module's digital board: creates the
    /// board module of its version and conversion mode, registers the matching ADC chain builder
    /// as the ADC block and the board's crystal as the main generator.
    /// </summary>
    public class Module_BA83 : ModuleBuilder
    {
        public Module_BA83(IModuleDescription moddescr) :
            base(moddescr) { }

        protected BAVersion BoardVersion()
        {
            IBA83ModuleDescription descr = ModuleDescription as IBA83ModuleDescription;
            if (descr == null)
                throw new ApplicationException("Invalid ModuleDescriptor in " + GetType().Name);
            // Enum.Parse is case-sensitive here and throws when BoardVer matches no BAVersion
            // member.
            return (BAVersion)Enum.Parse(typeof(BAVersion), descr.BoardVer);
        }

        public override void InitModule()
        {
            BAVersion ver = BoardVersion();
            // The board family is read from the enum member's name, so any version whose name
            // begins with "BA87" selects the BA87 classes in the C5 case.
            bool ba87 = ver.ToString().StartsWith("BA87");
            IMCBspModule digital = manager.GetCommunicationModule().m_digital;
            LVDSModule lvds;
            FBADCChainBuilder chain;
            // This cast cannot fail at this point, because BoardVersion has already thrown its own
            // exception if the description is of the wrong type.
            switch (((IBA83ModuleDescription)ModuleDescription).ConvMode)
            {
                // C7 always uses the BA87 classes, whatever the version.
                case CONVMODE.C7:
                    lvds = new BA87_C7_Module(digital, ver);
                    chain = new BA87_C7_ChainBuilder(lvds);
                    break;
                case CONVMODE.C5:
                    lvds = ba87 ? (LVDSModule)new BA87_C5_Module(digital, ver) : new BA83_C5_Module(digital, ver);
                    chain = ba87 ? (FBADCChainBuilder)new BA87_C5_ChainBuilder(lvds) : new Ba8XC5ChainBuilder(lvds);
                    break;
                // A0 uses the C4 board module and differs from C4 only in its chain builder.
                case CONVMODE.A0:
                    lvds = new BA83_C4_Module(digital, ver);
                    chain = new Ba8XA0ChainBuilder(lvds);
                    break;
                // C4 and every other mode end up here.
                default:
                    lvds = new BA83_C4_Module(digital, ver);
                    chain = new Ba8XC4ChainBuilder(lvds);
                    break;
            }
            Register(lvds, chain);
        }

        protected void Register(LVDSModule lvds, FBADCChainBuilder chain)
        {
            // HwModule is set first so that the object added to the manager below is the same one
            // the generator is given.
            HwModule = lvds;
            manager.Fblocks.AddFunctionalBlock(FBRole.ADC, chain);
            double fc = ((IBA83ModuleDescription)ModuleDescription).Fcrystal;
            manager.Fblocks.AddFunctionalBlock(FBRole.MainGenerator,
                new FBMainGenerator((ICommunicationModule)manager.GetCommunicationModule().m_digital, fc, lvds));
            manager.Add(HwModule);
        }
    }

    /// <summary>
    /// Builder for the BA88 ADC board (C7 conversion).
    /// </summary>
    public class Module_BA88 : Module_BA83
    {
        public Module_BA88(IModuleDescription moddescr) :
            base(moddescr) { }

        public override void InitModule()
        {
            // BA88 ignores ConvMode and always builds the C7 pair.
            LVDSModule lvds = new BA88_C7_Module(manager.GetCommunicationModule().m_digital, BoardVersion());
            Register(lvds, new BA87_C7_ChainBuilder(lvds));
        }
    }
}
