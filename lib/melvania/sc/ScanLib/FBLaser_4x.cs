/*
 * A laser block variant that turns the beam on by activating its C-BUS station, waiting for a
 * response and marking the status as XB on; emulation mode returns success without touching
 * hardware.
 */
using System;



using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;


namespace melvania.sc.ScanLib
{
    /// <summary>
    /// PK  laser  X -beam and B-beam
    /// /4X
    /// </summary>
    public class FBLaser_4X : FBLaser_2F
    {

        public FBLaser_4X(CBUSStation stn)
            : base(stn)
        {
        }

        /// <summary>
        /// A failed enable check is only logged and activation still goes ahead. The status is set
        /// to XBOn whatever WaitResponse returns.
        /// </summary>
        public override bool On(bool bLong)
        {
            if (HWDebugging.EmulationMode)
                return true;
            try
            {
                CheckEnabled();
            }
            catch (Exception ex)
            {
                HWEnv.WriteLine(ex.Message);
                HWEnv.WriteLine("Continue");
            }
            Station.Activate(1, 0);
            Boolean l = WaitResponse();
            m_nLaserStatus = LaserStatus.XBOn;
            Env.WriteLine("Laser activation status: {0}", l);
            return l;
        }

        /// <summary>
        /// Logs success whatever On(true) returned; the returned value is the real result.
        /// </summary>
        public override bool On()
        {
            bool l = On(true);
            Env.WriteLine("Laser activation OK");

            return l;
        }

        /// <summary>
        /// return SCANROOT.SYNC_BITS_TRIGGER_SLAVE
        /// </summary>
        /// <returns></returns>
        public override Int32 GetTrig()
        {
            // Constant for this variant.
            return 1;
        }
    }
}
