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
        /// first flag (ONCE)
        /// </summary>
        public static bool Once(CalibrSect cse)
        {
            return (cse & CalibrSect.ONCE) != 0;
        }

        /// <summary>
        /// before the synhronizer flag or global leaser flag(BEFORE | ALL)
        /// </summary>
        public static bool Before(CalibrSect cse)
        {
            // Either laser flag makes a section count as before-synchro too, in addition to the
            // dedicated before-synchro bit.
            return  (cse & ( CalibrSect.BEFORE | CalibrSect.ALL)) != 0;
        }

        /// <summary>
        /// after synchro flag or global laser flag (AFTER | ALL)
        /// </summary>
        public static bool After(CalibrSect cse)
        {
            // Either laser flag makes a section count as after-synchro too, so a laser-flagged
            // section matches both Before and After.
            return (cse & (CalibrSect.AFTER | CalibrSect.ALL)) != 0;
        }

        /// <summary>
        /// global laser flag (ALL)
        /// </summary>
        public static bool All(CalibrSect cse)
        {
            return (cse & CalibrSect.ALL) != 0;
        }

        /// <summary>
        /// laster shutter flag (LASERSHUTTER)
        /// </summary>
        public static bool LaserShutter(CalibrSect cse)
        {
            return (cse & CalibrSect.LASERSHUTTER) != 0;
        }
    }
}
