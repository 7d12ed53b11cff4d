/*
 * Builds the functional blocks for several CBUS boards: cross modules, RF modules, a test board
 * and a photoreceiver. Each builder starts in CreateStations, which adds CBUS stations and then
 * creates blocks, signal channels and parameter masks. These are registered with the shared
 * manager by FBRole. Subclasses change the result by overriding hooks such as VerifyCBUSID,
 * CreateThermo, CreateShutter, CreateFan, AddCygnalChannels and the RF station creators. Because
 * each AddCygnalChannels override calls base first, channels accumulate down the inheritance
 * chain. FBFreq_Builder creates nothing unless a block is already registered under FBRole.Signal,
 * as RF_Module_BR17 does.
 */
using System;
using melvania.sc.ScanLib;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;
using System.Collections;
using melvania.lib.RelPRV;

namespace melvania.sc.InitModules
{
    public class Cross_Module_3:Cross_Module_2
    {
        public Cross_Module_3(CBUSMapper _map,
            IModuleDescription moddescr):
        base(_map,moddescr)
        { }

		/// <summary>
		/// A mismatch is only logged; nothing is thrown, so building continues with the unexpected
		/// board ID.
		/// </summary>
		protected override void VerifyCBUSID(CBUSStation qs)
		{
			CBUS_ID id = (CBUS_ID)qs.CBUS_ID;
            if ((id != CBUS_ID.S1CR) && (id != CBUS_ID.S1CG))
			{
				HWEnv.WriteLine("***** CBUS_ID mismatch in Cross_Module_3. Expected {0} or {1}, observed {2}",
                    CBUS_ID.S1CR, CBUS_ID.S1CG, id);
			}
		}
        protected override void AddCygnalChannels(CBUSStation qs, Hashtable pars)
        {
            // Keeps every channel the base chain adds, then appends the LSFTY voltage channel at
            // ADC10 index 6.
            base.AddCygnalChannels(qs, pars);
            Cygnal.AddU(
            new melvania.sc.HWCore.CygnalADC10("LSFTY", qs, pars, 6));
        }
    }

    public class Cross_Module_BX4X: Cross_Module_3
    {
        public Cross_Module_BX4X(CBUSMapper _map,
            IModuleDescription moddescr):
        base(_map, moddescr)
        { }

		protected override void CreateThermo(IStationDescription isd, CBUSStation qs)
		{
			// Uses a single TMB sensor at index 0 in place of the inherited thermometer setup.
			CreateTsensor(qs, TSensor.TSensorTMB, 0);
		}

		protected override void VerifyCBUSID(CBUSStation qs)
		{
			CBUS_ID id = (CBUS_ID)qs.CBUS_ID;
            // Four IDs are accepted; any other ID is logged and building carries on.
            if ((id != CBUS_ID.CC4X) && (id != CBUS_ID.CC4X1) && (id != CBUS_ID.CC4X2) && (id != CBUS_ID.CC9X))
			{
				HWEnv.WriteLine("ZENDENIX consistency check: CBUS_ID mismatch in Cross_Module_BX4X. Specified: {0}. Expected: {1}, {2}, {3} or {4}. ",
                    id, CBUS_ID.CC4X, CBUS_ID.CC4X1, CBUS_ID.CC4X2, CBUS_ID.CC9X);
			}
		}
        protected override void AddCygnalChannels(CBUSStation qs, Hashtable pars)
        {
            // Calling base runs Cross_Module_3's override as well, so this module ends up with
            // LSFTY voltage channels at index 6 and index 10, after whatever Cross_Module_2 adds.
            base.AddCygnalChannels(qs, pars);
            Cygnal.AddU(
            new melvania.sc.HWCore.CygnalADC10("LSFTY", qs, pars, 10));
        }
        protected void CreateOptAmp(IStationDescription isd, CBUSStation qs)
		{
			// The optical amplifier block is always enabled, whatever the station description
			// says; CreateStations below calls this last.
			FunctionalBlock fblock = new FBoptAmpCBUS(qs);
			fblock.FBlockEnabled = true;
			manager.Fblocks.AddFunctionalBlock(FBRole.FBOptAmp , fblock);
		}

        /// <summary>
        /// The station must be added first because the ID check and every block below take it. The
        /// ADC10 parameters are read from the same description right before the channels that
        /// consume them.
        /// </summary>
        override protected void CreateStations(IProcessorDescr ProcessorDescr)
		{
			IStationDescription isd = ProcessorDescr.GetStation("LSFTY");
			CBUSStation qs = AddCBUS_Station((IStationDescription) isd);

			VerifyCBUSID(qs);

			FunctionalBlock fblock = manager.CreateFBLaserSafety(qs);
			// The laser-safety block follows the station's Enabled flag, unlike the optical
			// amplifier, which is forced on.
			fblock.FBlockEnabled = isd.Enabled;
			FBRole r = FBRole.LaserSafety;
			manager.Fblocks.AddFunctionalBlock(r, fblock);

			CreateFan(isd, qs);
            CreateThermo(isd, qs);
			CreateShutter(isd, qs);

			Hashtable pars = isd.ADC10Parameters();
			AddCygnalChannels(qs, pars);
			CreateOptAmp(isd, qs);
		}
    }

    public class Cross_Module_4 : Cross_Module_3
    {
        public Cross_Module_4(CBUSMapper _map,
            IModuleDescription moddescr) :
        base(_map, moddescr)
        { }

        protected override void CreateThermo(IStationDescription isd, CBUSStation qs)
        {
            // Creates one sensor through CreateTSPtP with both index arguments 0, replacing the
            // TMB sensor setup.
            CreateTSPtP(qs, isd, 0,0);
        }

        protected override void VerifyCBUSID(CBUSStation qs)
        {
            CBUS_ID id = (CBUS_ID)qs.CBUS_ID;
            // Accepts four IDs; anything else is only logged.
            if ((id != CBUS_ID.CY9G) && (id != CBUS_ID.CY9R) && (id != CBUS_ID.CC90) && (id != CBUS_ID.CC95))
            {
                HWEnv.WriteLine("CBUS_ID mismatch in Cross_Module_4. Expected {0} or {1}, observed {2}",
                    CBUS_ID.CY9G, CBUS_ID.CY9R, id);
            }
        }
        protected override void AddCygnalChannels(CBUSStation qs, Hashtable pars)
        {
            // As in BX4X, the base call also adds the index 6 channel, so this module gets LSFTY
            // voltage channels at indexes 6 and 10. Cross_Module_BX58 inherits this override
            // unchanged.
            base.AddCygnalChannels(qs, pars);
            Cygnal.AddU(
            new melvania.sc.HWCore.CygnalADC10("LSFTY", qs, pars, 10));
        }
    }

    public class Cross_Module_BX58 : Cross_Module_4
    {
        public Cross_Module_BX58(CBUSMapper _map,
            IModuleDescription moddescr) :
        base(_map, moddescr)
        { }
        protected override void VerifyCBUSID(CBUSStation qs)
        {
            CBUS_ID id = (CBUS_ID)qs.CBUS_ID;
            // Six IDs are accepted. A mismatch goes through WriteErrorLine rather than WriteLine,
            // but building still continues.
            if ( (id != CBUS_ID.CC64) && (id != CBUS_ID.CC6X)
                 && (id != CBUS_ID.CC63) && (id != CBUS_ID.CC6Y)
                 && (id != CBUS_ID.CC8X) && (id != CBUS_ID.CC9Y)
                )
            {
                HWEnv.WriteErrorLine("ZENDENIX consistency check: CBUS_ID mismatch in Cross_Module_BX58. Specified: {0}. Expected one of: {1}, {2}, {3}, {4}, {5}, {6}", 
                    id, CBUS_ID.CC64, CBUS_ID.CC6X, CBUS_ID.CC63, CBUS_ID.CC6Y,CBUS_ID.CC8X,CBUS_ID.CC9Y);
            }
        }
        protected override void CreateShutter(IStationDescription isd, CBUSStation qs)
        {
            IFBDescription fbdescr = isd.GetFBDescription("FBShutter");
            // If the station description has no FBShutter entry, no block is registered under
            // FBRole.LaserShutter for this module.
            if (fbdescr != null)
            {
                // The enabled state comes from the FBShutter entry, not from the station.
                FunctionalBlock fblock = new FB_LaserShutterStepper(qs);
                fblock.FBlockEnabled = fbdescr.Enabled;
                manager.Fblocks.AddFunctionalBlock(FBRole.LaserShutter, fblock);
            }
        }
        protected override void CreateThermo(IStationDescription isd, CBUSStation qs)
        {
            // Two sensors, at indexes 0 and 1, both with a second argument of 0.
            CreateTSPtP(qs, isd, 0, 0);
            CreateTSPtP(qs, isd, 1, 0);
        }
        /// <summary>
        /// Intentionally empty, so this module registers no fan block.
        /// </summary>
        protected override void CreateFan(IStationDescription isd, CBUSStation qs)
        {
        }
    }

    public abstract class RF_Module : CBUSModuleBuilder
    {
        #region Constructor

        public RF_Module(CBUSMapper _map,
             IModuleDescription moddescr) :
            base(_map, moddescr)
        { }
        #endregion
        /// <summary>
        /// Returns the station so overrides can attach more to it; CreateStations in this class
        /// discards the return value.
        /// </summary>
        protected virtual CBUSStation CreateRFMHz11(IStationDescription prm)
        {
            CBUSStation qs = AddCBUS_Station(prm);
            CreateTSPtP(qs, prm, 0);
            return qs;
        }
        abstract protected void CreateRFSignal_BR(IStationDescription prm);
        abstract protected void CreateRFHeterodyne_BR(IStationDescription prm);

        /// <summary>
        /// Common initializator for all FSynth for initializing oscillators number
        /// </summary>
        /// <param name="fs">FSynth Functional block</param>
        /// <param name="prm">IFSynthStationDescription</param>
        public void InitFSynth(FBFSynth fs, IFSynthStationDescription prm)
        {
            // The description must also implement IFSynthStationDescriptionEx; otherwise prmex is
            // null and the next line throws NullReferenceException. m_DOsc is overwritten with the
            // oscillators read from the description.
            IFSynthStationDescriptionEx prmex = prm as IFSynthStationDescriptionEx;
            fs.m_DOsc = prmex.GetOscillators();
        }

        /// <summary>
        /// Station names are fixed, and the order is 11 MHz station, signal synthesizer, then
        /// heterodyne. Each helper adds its own station.
        /// </summary>
        protected override void CreateStations(IProcessorDescr prm)
        {
            CreateRFMHz11(prm.GetStation("S3DC1"));
            CreateRFSignal_BR(prm.GetStation("S3DL0"));
            CreateRFHeterodyne_BR(prm.GetStation("S3DL1"));
        }
        protected void CreateRFThermo(IStationDescription prm)
        {
            CBUSStation qs = AddCBUS_Station(prm);
            CreateTSPtP(qs, prm, 0);
        }

    }
    public class RF_Module_BR17 : RF_Module
    {
        /// <summary>
        /// Bit width of each modulation mask below. It is 6 here; RF_Module_BR19's constructor runs
        /// after this one and sets it to 7.
        /// </summary>
        protected int modLevelBits;
        #region Constructor

        public RF_Module_BR17(CBUSMapper _map,
             IModuleDescription moddescr) :
            base(_map, moddescr)
        {
            modLevelBits = 6;
        }

        #endregion
        protected override void CreateRFSignal_BR(IStationDescription prm)
        {
            CBUSStation qs = AddCBUS_Station(prm);
            IFSynthStationDescriptionEx descr = prm as IFSynthStationDescriptionEx;

            // The synthesizer receives the oscillators in its constructor and again through
            // InitFSynth before it is registered as FBRole.Signal, which FBFreq_Builder later
            // looks up.
            FBFSynth fs = new FsSi4133(qs, FSynthRole.Signal, descr.GetOscillators());
            this.InitFSynth(fs, prm as IFSynthStationDescription);
            manager.Fblocks.AddFunctionalBlock(FBRole.Signal, fs);

            FBModulation fbm = new FBModulation(qs, ModulationFilterMode.PhaseAmplitude);
            manager.Fblocks.AddFunctionalBlock(FBRole.ModulationControl, fbm);
            // Two masks of modLevelBits bits, at positions 0 and 1 of the same modulation block.
            // With BR19 the width is 7 instead of 6.
            this.AddCBUSHParameter(new CbusPrmMask(CBUSParams.prmEnMod0sh, fbm, 0, this.modLevelBits));
            this.AddCBUSHParameter(new CbusPrmMask(CBUSParams.prmEnMod1sh, fbm, 1, this.modLevelBits));
        }

        protected override void CreateRFHeterodyne_BR(IStationDescription prm)
        {
            CBUSStation qs = AddCBUS_Station(prm);

            IFSynthStationDescriptionEx descr = prm as IFSynthStationDescriptionEx;
            // 6-bit gain block for the signal path, driven by the prmAMP1LF parameter.
            FBIFGain fbg = new FBGain_6b(qs);
            this.AddCBUSHParameter(new FBIFGain.CbusPrmAMP(CBUSParams.prmAMP1LF, fbg));
            manager.Fblocks.AddFunctionalBlock(FBRole.IFGainSignal, fbg);

            FBFSynth fs = new FsSi4133(qs, FSynthRole.Heterodyne, descr.GetOscillators());
            // Here the heterodyne is registered before InitFSynth runs, unlike the signal
            // synthesizer. Both are fully set up by the time CreateStations returns.
            manager.Fblocks.AddFunctionalBlock(FBRole.Heterodyne, fs);
            InitFSynth(fs, prm as IFSynthStationDescription);

            // A second 6-bit gain block on the same station, told apart by the "_LF" suffix and
            // parameter index 0.
            FBIFGain fbgLF = new FBGain_6b(qs, "_LF");
            this.AddCBUSHParameter(new FBIFGain.CbusPrmAMP(CBUSParams.prmAMPLFsh, fbgLF, 0));
            manager.Fblocks.AddFunctionalBlock(FBRole.IFGainLowReceived, fbgLF);
        }

    }
    public class RF_Module_BR17B : RF_Module_BR17
    {
        #region Constructor

        public RF_Module_BR17B(CBUSMapper _map,
             IModuleDescription moddescr) :
            base(_map, moddescr)
        {
        }

        #endregion

        protected override CBUSStation CreateRFMHz11(IStationDescription prm)
        {
            CBUSStation qs = AddCBUS_Station(prm);
            // Creates the sensor with the four-argument CreateTSPtP, then reads three ADC10
            // channels from the station's parameters: 13 as voltage, 14 as current, 15 as voltage.
            CreateTSPtP(qs, prm, 0, 0);
            Hashtable adc10Pars = prm.ADC10Parameters();
            Cygnal.AddU(new CygnalADC10(qs, adc10Pars, 13));
            Cygnal.AddI(new CygnalADC10(qs, adc10Pars, 14));
            Cygnal.AddU(new CygnalADC10(qs, adc10Pars, 15));
            return qs;
        }
    }
    public class RF_Module_BR19 : RF_Module_BR17B
    {
        #region Constructor

        public RF_Module_BR19(CBUSMapper _map,
             IModuleDescription moddescr) :
            base(_map, moddescr)
        {
            // Runs after RF_Module_BR17's constructor has set 6, so 7 is the width BR19 uses for
            // both modulation masks.
            this.modLevelBits = 7;
        }

        #endregion

        /// <summary>
        /// Same steps as RF_Module_BR17, but with 7-bit gain blocks. The 11 MHz station and its
        /// three ADC10 channels are inherited from RF_Module_BR17B.
        /// </summary>
        protected override void CreateRFHeterodyne_BR(IStationDescription prm)
        {
            CBUSStation qs = AddCBUS_Station(prm);
            IFSynthStationDescriptionEx descr = prm as IFSynthStationDescriptionEx;
            FBIFGain fbg = new FBGain_7b(qs);
            this.AddCBUSHParameter(new FBIFGain.CbusPrmAMP(CBUSParams.prmAMP1LF, fbg));
            manager.Fblocks.AddFunctionalBlock(FBRole.IFGainSignal, fbg);

            FBFSynth fs = new FsSi4133(qs, FSynthRole.Heterodyne, descr.GetOscillators());
            manager.Fblocks.AddFunctionalBlock(FBRole.Heterodyne, fs);

            this.InitFSynth(fs, prm as IFSynthStationDescription);

            FBIFGain fbgLF = new FBGain_7b(qs, "_LF");
            this.AddCBUSHParameter(new FBIFGain.CbusPrmAMP(CBUSParams.prmAMPLFsh, fbgLF, 0));
            manager.Fblocks.AddFunctionalBlock(FBRole.IFGainLowReceived, fbgLF);
        }

    }

    public class FBFreq_Builder : FunctionalBlockBuilder
    {
        bool enable = true;
        public FBFreq_Builder(ModuleManager mm, IFBlock descr)
            : base(mm, descr)
        {
            // The field's default of true is always overwritten here from the description.
            enable = descr.Enabled;
        }
        public override void InstantiateFB()
        {
            AggregateFunctionalBlock fb = null;
            FBCommunicationModule comm = manager.GetCommunicationModule();
            IMCBspModule digNet = comm.m_digital;
            // Reads whatever block an earlier builder registered under FBRole.Signal.
            IFSynth fsSignal = (IFSynth)manager.Fblocks[FBRole.Signal];
            // If no signal block is found, fb stays null and no frequency block is created or
            // initialized.
            if (fsSignal != null)
            {
                FSynthType tp = fsSignal.GetFSynthType();
                if (tp == FSynthType.Si4133)
                {
                    fb = new FBFreqBASiLabs();
                }
                else
                {
                    // Only Si4133 synthesizers are handled; any other type aborts instantiation
                    // with an exception.
                    throw new System.ApplicationException("Unsupported Signal generator");
                }
            }
            if (fb != null)
            {
                fb.FBlockEnabled = enable;
                fb.Init();
            }
        }
    }

    public class BT38 : CBUSModuleBuilder
    {
        #region Constructor

        public BT38(CBUSMapper _map,
            IModuleDescription moddescr) :
            base(_map, moddescr)
        {
        }
        #endregion

        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            CBUSStation qs32 = AddCBUS_Station("BT38", 75, 75);

            // Two test channels on this station, at addresses 0x02 (voltage) and 0x03 (current),
            // each with gain 1.0 and zero offsets.
            Cygnal.AddU(new CygnalADC("TSTV0", qs32, 0x02, 1.0, 0.0, 0.0));
            Cygnal.AddI(new CygnalADC("TSTI0", qs32, 0x03, 1.0, 0.0, 0.0));

            FBFreqBT38 fbot38 = new FBFreqBT38();
            // This frequency block is initialized here but not added to manager.Fblocks.
            fbot38.Init();

            FBLoopback lb = new FBLoopback(qs32);
            manager.Fblocks.AddFunctionalBlock(FBRole.LoopBack, lb);

            // Four one-bit masks on the same loopback block, one for each bit position 0 through
            // 3.
            AddCBUSHParameter(new CbusPrmMask(CBUSParams.prmLoopback0sh, lb, 0, 1));
            AddCBUSHParameter(new CbusPrmMask(CBUSParams.prmLoopback1sh, lb, 1, 1));
            AddCBUSHParameter(new CbusPrmMask(CBUSParams.prmLoopback2sh, lb, 2, 1));
            AddCBUSHParameter(new CbusPrmMask(CBUSParams.prmLoopback3sh, lb, 3, 1));
        }
    }
    public class Receiver_BP07 : Receiver_x
    {
        #region Constructor

        public Receiver_BP07(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr) { }
        #endregion

        protected override void CreateHiVoltage16(IStationDescription prm)
        {
            CBUSStation qs = AddCBUS_Station(prm);
            // The high-voltage block is driven through the E_V parameter without conversion and
            // registered as FBRole.HV.
            CBUSFunctionalBlock hv = new HiVoltage16(qs);
            AddCBUSHParameter(new CbusPrmE16NoConvert(CBUSParams.E_V, hv, 1));
            manager.Fblocks.AddFunctionalBlock(FBRole.HV, hv);
            Hashtable optpar = prm.OptionalParameters() as Hashtable;
            Hashtable adc10Pars = prm.ADC10Parameters();

            // Photocurrent 0 comes from the 24-bit ADC configured by the optional parameters,
            // channel 7. The remaining channels come from the ADC10 parameters.
            Cygnal.AddI(new CygnalADC24B_07("Photocurrent 0",
                qs, optpar, 7, 0, 2.5, 200.40080160320642));

            // 192.0 / 1000 / 1000 is evaluated left to right, giving a scale factor of 0.000192,
            // which is shared by all six ADC10 channels.
            Cygnal.AddI(new melvania.sc.HWCore.CygnalADC10("Photocurrent 1",
                qs, adc10Pars, 6, 192.0 / 1000 / 1000, 0.0, 0.0));

            Cygnal.AddU(new melvania.sc.HWCore.CygnalADC10("Photoreceiver  FBV",
                qs, adc10Pars, 1, 192.0 / 1000 / 1000, 0.0, 0.0));

            Cygnal.AddU(new melvania.sc.HWCore.CygnalADC10("Photoreceiver M25V",
                qs, adc10Pars, 2, 192.0 / 1000 / 1000, 0.0, 0.0));

            Cygnal.AddU(new melvania.sc.HWCore.CygnalADC10("Photoreceiver M8V",
                qs, adc10Pars, 3, 192.0 / 1000 / 1000, 0.0, 0.0));

            Cygnal.AddU(new melvania.sc.HWCore.CygnalADC10("Photoreceiver M5V",
                qs, adc10Pars, 14, 192.0 / 1000 / 1000, 0.0, 0.0));

            Cygnal.AddU(new melvania.sc.HWCore.CygnalADC10("Photoreceiver AMPV",
                qs, adc10Pars, 15, 192.0 / 1000 / 1000, 0.0, 0.0));

            // Thirteen IDs are accepted. Only for these is the temperature sensor created.
            if ((CBUS_ID)qs.CBUS_ID == CBUS_ID.PD14 || (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD14A || 
				(CBUS_ID)qs.CBUS_ID == CBUS_ID.PD1B || (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD14b || (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD14W ||
                (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD15G || (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD1X8 || (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD18A || 
				(CBUS_ID)qs.CBUS_ID == CBUS_ID.PD15R || (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD20X ||
                (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD1XX || (CBUS_ID)qs.CBUS_ID == CBUS_ID.PD9X ||(CBUS_ID)qs.CBUS_ID == CBUS_ID.PD1X)
			{
               CreateTSPtP(qs, prm, 0, 0); 
            }
			else
			{
				// The HV block and all seven channels above are already registered when this
				// throws, and they stay registered as the exception propagates.
				throw new System.ApplicationException(
					string.Format("Unsupported Photoreceiver Module CBUS_ID {0}, expected BP07A or BP07B",
					qs.CBUS_ID.ToString())
					);
			}

			melvania.lib.Interfaces.IFBCBUSDataStreamDescription cbusDS = 
				prm.GetFBDescription("FBCBUSDataStream") as melvania.lib.Interfaces.IFBCBUSDataStreamDescription;

			// If the description has no FBCBUSDataStream entry, the verifier is created but never
			// configured or registered.
			FBCBUSDataStream dataStreamVerifier = new FBCBUSDataStream(qs);
			if(cbusDS != null)
			{
                // Enum.Parse throws ArgumentException when PacketId does not name a StreamPacketId
                // member. The match is case-sensitive.
                dataStreamVerifier.PID = (StreamPacketId)Enum.Parse(typeof(StreamPacketId), cbusDS.PacketId);
				dataStreamVerifier.FBlockEnabled = cbusDS.Enabled;
				// A disabled verifier is not registered, so FBRole.CrossModuleData stays unset.
				if(dataStreamVerifier.FBlockEnabled)
				{
					FBRole fbr = FBRole.CrossModuleData;
					manager.Fblocks.AddFunctionalBlock(fbr, dataStreamVerifier);
				}
			}
        }

		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			// This receiver uses only the S3DE station.
			CreateHiVoltage16(ProcessorDescr.GetStation("S3DE"));
		}
    }
}
