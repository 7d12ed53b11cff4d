using norlania.lib.math;
using norlania.lib.math.scan;

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Helpers that test CalibrSect bit flags. Each one is true when any of the listed bits is set.
    /// </summary>
    public class CalSecH
    {
        /// <summary>
        /// first flag (secftCSFIRST)
        /// </summary>
        public static bool Once(CalibrSect cse)
        {
            return (cse & CalibrSect.secftCSFIRST) != 0;
        }

        /// <summary>
        /// before the synhronizer flag or global leaser flag(secftCSBEFORESYNCHRO | secftCSLASERFLAG | CalSectionFlag.secftCSGLOBALLASER)
        /// </summary>
        public static bool Before(CalibrSect cse)
        {
            // Either laser flag makes a section count as before-synchro too, in addition to the
            // dedicated before-synchro bit.
            return  (cse & ( CalibrSect.secftCSBEFORESYNCHRO | CalibrSect.secftCSLASERFLAG | CalibrSect.secftCSGLOBALLASER)) != 0;
        }

        /// <summary>
        /// after synchro flag or global laser flag (secftCSAFTERSYNCHRO | secftCSLASERFLAG | CalSectionFlag.secftCSGLOBALLASER)
        /// </summary>
        public static bool After(CalibrSect cse)
        {
            // Either laser flag makes a section count as after-synchro too, so a laser-flagged
            // section matches both Before and After.
            return (cse & (CalibrSect.secftCSAFTERSYNCHRO | CalibrSect.secftCSLASERFLAG | CalibrSect.secftCSGLOBALLASER)) != 0;
        }

        /// <summary>
        /// global laser flag (secftCSLASERFLAG | CalSectionFlag.secftCSGLOBALLASER)
        /// </summary>
        public static bool All(CalibrSect cse)
        {
            return (cse & (CalibrSect.secftCSLASERFLAG | CalibrSect.secftCSGLOBALLASER)) != 0;
        }

        /// <summary>
        /// laster shutter flag (secftCSLASERSHUTTER)
        /// </summary>
        public static bool LaserShutter(CalibrSect cse)
        {
            return (cse & CalibrSect.secftCSLASERSHUTTER) != 0;
        }
    }
}
