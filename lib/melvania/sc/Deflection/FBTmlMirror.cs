namespace melvania.sc.Deflection
{
    using melvania.lib.Interfaces;
    using melvania.sc.ScanLib;
    using melvania.lib.HWEnv;
    using melvania.lib.Gen;
    using System.Threading;
    using melvania.sc.RalvivikBridge;
    using melvania.sc.HWCore;

    public class FBTmlMirrorSIGNUM : FBTmlMirrorBase
    {
        public FBTmlMirrorSIGNUM(ModuleBase m, IEncoder _ctr) : base(m, _ctr) { }

        public override double ParkingPosition
        {
            get { return 0; }
        }

        public override double stopSpeedLimit
        {
            get
            {
                return 0.1;
            }
        }

        public override int EncCircle { get { return ctr.EncCircle; } }
    }


    public class FBTmlMirrorHE : FBTmlMirrorSIGNUM
    {
        protected XilBYEncoderAxisHE ctrHE
        {
            // The cast throws InvalidCastException unless ctr is an XilBYEncoderAxisHE.
            get { return (XilBYEncoderAxisHE)ctr; }
        }

        public FBTmlMirrorHE(ModuleBase m, IEncoder _ctr) : base(m, _ctr) { }

        public override void PreTmlActivate()
        {
            IPowerActivator pa = manager.Fblocks[FBRole.FBTmlActivator] as IPowerActivator;
            // This is only a warning. The Hall settings below are still written.
            if (pa.IsTMLActive())
                HWEnv.WriteErrorLine("PowerActivator -*WARNING*- Motor Controllers are active in Mirror PreTmlActivate");

            if (!HWDebugging.EmulationMode) //In emulation mode the original TML HESTEP is not installed
            {
                ctrHE.HESTEP.HALL.SValue = 0x3; //HE installed in motor controller
                ctrHE.HESTEP.FORCE.ForcedValue = 0x1; //Force vector mode to 3 halls per pole
            }
        }

        public override void InitializeHardware()
        {
            Env.WriteLine("Initialize Hardware for :" + Name);
            IPowerActivator pa = manager.Fblocks[FBRole.FBTmlActivator] as IPowerActivator;
            if (!pa.IsTMLActive())
                HWEnv.WriteErrorLine("PowerActivator -*WARNING*- Motor Controllers are not active in Mirror Initialize Hardware");

            // Must run before LocateIndexHE, whose ctrHE casts the encoder assigned here.
            ctr = InitEncoder(ctr);

            // Any exception is logged, power is cut and the exception is rethrown. If LocateIndexHE
            // throws, EnableHallEmulation is skipped.
            try
            {
                LocateIndexHE();
                EnableHallEmulation();
            }
            catch
            {
                HWEnv.WriteErrorLine("Failure during Mirror LocateIndexHE");
                Tml.AxisOff(); // Cut power to motor.
                throw;
            }
        }

        public void LocateIndexHE()
        {            
            Tml.Reset();
            Thread.Sleep(2000); // Give sufficient time
            Tml.ModeTt();
            Tml.REFTST = 0x1F65;
            Tml.RINCTST = 107; //~0.5 deg aka 0.00139rps
            Tml.Upd();
            Tml.AxisOn(); // Enable power spray                                    

            if (!HWDebugging.EmulationMode)
                ctrHE.ForcedRotate(true);            
        }

        public void EnableHallEmulation()
        {            
            // Power is cut before the final Hall state is set. The speed mode is selected only
            // after the settle wait.
            Tml.AxisOff(); // Cut power to motor.                    
            if (!HWDebugging.EmulationMode)
                ctrHE.FinalInitializeHallState();


            int T = 2000; // Wait 2 seconds for controller to settle
            Thread.Sleep(T);

            Tml.ModeSp1();
            Tml.Upd();
            LogInitInfo();
        }
    }
}
