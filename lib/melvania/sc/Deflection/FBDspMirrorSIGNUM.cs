/*
 * Provides a mirror block, built on the shared mirror base, whose parking position is fixed at
 * zero and whose encoder circle count comes straight from the encoder passed to the constructor.
 */
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib;
using melvania.sc;
using melvania.lib.Interfaces;


namespace melvania.sc.Deflection
{
    public class FBDspMirrorSIGNUM : FBDspMirrorBase
    {
        public FBDspMirrorSIGNUM(ModuleBase m, IEncoder _ctr)
            :
            base(m, _ctr)
        { }

        public override double ParkingPosition
        {
            get
            {
                return 0.0;
            }
        }

        public override int EncCircle
        {
            get
            {
                // Read on each access, so it follows the encoder's current value.
                return ctr.EncCircle;
            }
        }

    }
}
