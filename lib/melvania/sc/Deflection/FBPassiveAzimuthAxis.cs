/*
 * Reads the azimuth angle from an encoder alone, with no motor to drive. Hardware presence is
 * reported without any check, and initialization only initializes the encoder. The encoder count
 * is turned into signed degrees, and zeroing is passed straight to the encoder.
 */
using melvania.sc.ScanLib;
using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;


namespace melvania.sc.Deflection
{
    public class FBPassiveAzimuthAxis : ModuleFunctionalBlock
    {
        public IEncoder ctr;

        public override string Id
        {
            get
            {
                return "PassiveAzimuth";
            }
        }

      
        public FBPassiveAzimuthAxis(ModuleBase m, IEncoder _ctr)
            : base(m)
        {
            ctr = _ctr;
        }

        /// <summary>
        /// Sets and returns true without touching the hardware.
        /// </summary>
        public override bool CheckHardwarePresence()
        {
            FBHardwarePresent = true;
            return FBHardwarePresent;
        }

        public override void InitializeHardware()
        {
            Env.WriteLine("Initialize Hardware for :" + Id);
            ctr.InitializeHardware();
        }

        public override string name()
        {
            return Id;
        }

        public double LocateZeroMark()
        {
            return 0;
        }

        public void SetZeroPosition(double _pos)
        {
        }

        public void SetZeroPosition()
        {
            ctr.ZeroCounter2();
        }

        /// <summary>
        /// Returns EmbPos(), so an override of EmbPos also changes this value.
        /// </summary>
        public double GetControllerPosition()
        {
            return EmbPos();
        }

        public int EncCircle
        {
            get { return ctr.EncCircle; }
        }
        /// <summary>
        /// EmbPos() converts the Embedded Azimuth Drive controller position value into degrees.
        /// </summary>
        /// <returns>EncoderPosition in degrees.
        /// </returns>
        public virtual double EmbPos()
        {
            // Keeps only the low 24 bits. For example, a count of 0xFFFFFF becomes -1 after the
            // sign extension below, which is -360/EncCircle degrees.
            int e = (int)ctr.CurrentPosition & 0xffffff;
            // Sign-extends the 24-bit count so that positions below zero come out as negative
            // degrees.
            if ((e & 0x800000) != 0)
                e |= unchecked((int)0xff000000);
            return e * 360.0 / EncCircle;
        }

        /// <summary>
        /// The raw counter value, with no 24-bit mask and no conversion to degrees, unlike EmbPos.
        /// </summary>
        public int EncoderPos { get { return (int)ctr.CurrentPosition; } }

        public void ZeroCounter()
        {
            ctr.ZeroCounter();
        }

    }
}
