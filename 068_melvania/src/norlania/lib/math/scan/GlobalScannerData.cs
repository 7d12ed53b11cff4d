/*
 * Holds scanner-wide defaults: an ID, limits on the encoder period, vertical and horizontal speed
 * ranges and a crystal frequency, with the unit of each value noted beside it.
 */
namespace norlania.lib.math.scan
{
    public class GlobalScannerData
    {

        #region Common parameters

        public string ScannerId = "0";

        /// <summary>
        /// These period limits are constants shared by all instances, while the speed and frequency
        /// fields can be changed on each instance.
        /// </summary>
        public const double TEncoderMin = 50;       // ms
        public const double TEncoderMax = 500;      // ms

        public double MinVSpeed = 6.7;              // mm/s
        public double MaxVSpeed = 30 ;              // mm/s

        public double MinHSpeed = 1E-5;             // mm/s
        public double MaxHSpeed = 7e-2 ;            // mm/s

        public double FCrystal = 250;               // MHz

        #endregion
    }
}
