/*
 * Pan axis whose position is read from a separate output encoder, OutputCtr, while ctr, cast to
 * XilBYEncoderAxisHE, is the Hall-effect input encoder used by the servo. EncCircle, EmbPos,
 * EncoderPos and both zeroing calls all refer to OutputCtr. InitializeHardware checks the power
 * activator, initialises both encoders and runs InitializeHE. InitializeHE prepares the Hall
 * state, force-rotates the servo in LocateIndexHE, finishes the Hall state, switches the
 * controller to ModePp1 and moves to user angle 0.
 */
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;
using melvania.sc.RalvivikBridge;
using System.Threading;
using melvania.sc.ScanLib;
using IEncoder = melvania.lib.Interfaces.IEncoder;


namespace melvania.sc.Deflection
{
    public class FBTmlPanHE : FBTmlPanBase
    {
        public IEncoder OutputCtr;
        public override int OutputEncCircle
        {
            get { return OutputCtr.EncCircle; }
        }

        public override IEncoder AzimuthOutputEncoder 
        {
            get { return OutputCtr; }
        }

        public override IEncoder AzimuthInputEncoder
        {
            get { return ctr; }
        }

        public override double EmbPos()
        {
            // Sign-extends the low 24 bits of the count: if bit 23 is set, the upper bits are
            // filled, so 0xFFFFFF reads as -1 and becomes a small negative angle.
            int v = ((int)OutputCtr.CurrentPosition) & 0x00FFFFFF;
            if ((v & 0x00800000) != 0) v |= -0x1000000;
            return v * 360d / OutputCtr.EncCircle;
        }
        public override int EncoderPos
        {
            get { return (int)OutputCtr.CurrentPosition; }
        }

        public override void ZeroCounter()
        {
            OutputCtr.ZeroCounter2();
        }

        public override double stopSpeedLimit
        {
            get
            {
                return 0.0001;
            }
        }

        /// <summary>
        /// Starts the motor directly with the given speed and acceleration and returns true without
        /// waiting; the one-argument SpeedUp still throws.
        /// </summary>
        public override bool SpeedUp(double rps, double acc)
        {
            TmlStart(rps, acc);

            return true;
        }

        public override void SetZeroPosition()
        {
            OutputCtr.ZeroCounter();
        }

        /// <summary>
        /// Replaces the base's ctr.EncCircle, so here EncCircle equals OutputEncCircle, while
        /// InputEncCircle still reads ctr.
        /// </summary>
        public override int EncCircle
        {
            get
            {
                return OutputCtr.EncCircle;
            }
        }


        public FBTmlPanHE(ModuleBase m, IEncoder _ctr, IEncoder ctrOutput)
            : base(m, _ctr)
        {
            OutputCtr = ctrOutput;
        }

        public XilBYEncoderAxisHE ctrHE
        {
            // The explicit cast throws InvalidCastException if ctr is not an XilBYEncoderAxisHE.
            get { return (XilBYEncoderAxisHE)ctr; }
        }

        public override void EmulateHallMalfunction()
        {
            HWEnv.WriteLine("Emulating Hall Malfunction");

            LogEncoderInformation("before emulate malfunction");

            // Zeroing the input counter under the servo is how the Hall fault is emulated; encoder
            // state is logged before and after.
            this.ctrHE.ZeroCounter();

            LogEncoderInformation("after emulate malfunction");
        }

        public override void LogEncoderInformation(string _where)
        {
            uint c24 = ctrHE.ACNT24();
            int indpos = ctrHE.Ecnt();
            int nrevol = ctrHE.NRevol();
            HWEnv.WriteLine("Azimuth Rotor at:{0} Rev: {1}, Count: {2}, IndPos: {3}",
                _where,nrevol, c24, indpos,ctrHE.MROT());
            HWEnv.WriteLine("          HE Registers : HESHIFT: 0x{0:X}; HESTEP: 0x{1:X}",
            ctrHE.HESHIFT.HValue,
            ctrHE.HESTEP.HValue
            );
        }

        public override void PreTmlActivate()
        {
            IPowerActivator pwact = manager.Fblocks[FBRole.FBTmlActivator] as IPowerActivator;
            // Only a warning: the register settings below are written whether or not the
            // controllers are already active.
            if (pwact.IsTMLActive())
            {
                HWEnv.WriteErrorLine("PowerActivator -*WARNING*- Motor Controllers are active in Azimuth PreTmlActivate");
            }
            ctrHE.HESTEP.HALL.SValue = 3;
            ctrHE.HESTEP.FORCE.ForcedValue = 1;
            ctrHE.HESHIFT.CATCH.ForcedValue = 0;
        }

        public FBPower GetFBPower()
        {
            FBPower pwr = manager.Fblocks[FBRole.Power] as FBPower;
            return pwr;
        }
        public override void InitializeHardware()
        {
            LogEncoderInformation("Before InitializeHardware");

            IPowerActivator pwact = manager.Fblocks[FBRole.FBTmlActivator] as IPowerActivator;
            if (pwact == null)
            {
                HWEnv.WriteErrorLine("PowerActivator -*WARNING*- no TmlPowerActivator in zendenix");
            }
            else
                if (!pwact.IsTMLActive())
                {
                    HWEnv.WriteErrorLine("PowerActivator -*WARNING*- Motor Controllers are not active  before HE Calibration");
                }

            Env.WriteLine("Initialize Hardware for :" + Name);
            // Output enocoder is initialized directly for all surphs by  PanMotor 
            // The encoder switch is initialized in its ctor
            this.OutputCtr = InitEncoder(OutputCtr);

            // Initialization done directly for the encoder used by servo
            this.ctrHE.InitializeHardware(); // DO NOT INITIALIZE LOG FILE

            InitializeHE();
            LogEncoderInformation("After InitializeHardware");
        }

        public void InitializeHE()
        {
            // Any exception in the sequence is caught and only reported, so InitializeHardware
            // still reaches its final log.
            try
            {
                this.ctrHE.PreInitialHallState(); // With Lock status == now -- Initialize correctly BEFORE OffPowerUp

                LocateIndexHE();

                this.ctrHE.FinalInitializeHallState(); // sets Lock status == false
                                        // need to wait beyond the powerdown period TMLSETUP.AmpOffToBridgeOffDelay;
                Sleep(2000);
                // The mode is switched to ModePp1 and applied with Upd before ToStartPosition
                // issues a positioning move.
                this.Tml.ModePp1();
                this.Tml.Upd();
                ToStartPosition(); // Start moving to ~0 deg
                // within HE initialization power sequencing done inside
            }
            catch
            {
                Env.WriteLine("Failure during Azimuth LocateIndexHE");
            }
        }


        public void LocateIndexHE()
        {
            // Reset, a 2 s pause, then ModeTt with the test values, all applied by Upd before the
            // axis is switched on.
            Tml.Reset();
            Sleep(2000);
            Tml.ModeTt();
            Tml.REFTST = 8037;
            Tml.RINCTST = 107;
            Tml.Upd();
            Tml.AxisOn();
            try
            {
                // AxisOff sits in finally so the axis is switched off even if ForcedRotate throws.
                ctrHE.ForcedRotate(false);
            }
            finally
            {
                Tml.AxisOff();
            }
            
        }
    }
}
