/*
 * Defines fixed-point angles in which a full circle is 2^28 units, kept in the low 28 bits of an
 * int, with helpers that reduce them to one circle and convert them to degrees or radians.
 * ANGULAR_SHIFT counts the 4 spare high bits of an int.
 */
using System;
using norlania.lib.math.geom;

namespace norlania.lib.math
{
    public sealed class Const
    {
        public const double POW32 = 4294967296.0;	/* // 4294967296=4G */
        public const double AMP32_COEFF = 65536.0;	/* // фазное представление амплитуды = 65536 */
        public const int AMP32_SHIFT = 16;
        public const double UNITS_PER_CIRCLE = 268435456;	/* // +28 */
        public const int ANGULAR_SHIFT = 4;  /* // +4 */
        public const int ANGULAR_MASK = 268435455;	/* // 2^28-1  */
        public const int ARCSEC_PER_CIRCLE = 1296000;   /* // 60*60*360 */
        public const double RADIANS_PER_CIRCLE = (2 * Math.PI);
        public const double UNITS_PER_ARCSEC = (UNITS_PER_CIRCLE / ARCSEC_PER_CIRCLE);
        public const double UNITS_PER_DEGREE = (UNITS_PER_CIRCLE / 360.0);
        public const double UNITS_PER_RADIAN = 42722829.72352698;
        public const double RADIAN_PER_ARCSEC = 206264.80624709636;
        /* // 180 * 60.0 * 60.0 / PI */
        public const double CONVERT_OLD_ANGULAR_UNITS = 8192;   /* // 2^28 = 8192Mu/градус */
        public const double PHASE16_PER_PERIOD = 65536; /* // 16-битовое разрешение фазы */
        public const double PHASE32_PER_PERIOD = POW32; /* // 32-битовое разрешение фазы */

        private Const() { }

        #region Const+Class= инструментарий
        /// <summary>
        /// расширяет знаковый угол до int
        /// </summary>
        /// <param name="angle">2^28-мерный угол</param>
        /// <returns>угол (знаковый)</returns>
        public static int ExpandAngleSign(int angle)
        {
            // Sign-extends bit 27 by shifting it into the sign bit and back: 0x0FFFFFFF becomes
            // -16 after the left shift and -1 after the arithmetic right shift, while 0x07FFFFFF
            // comes back unchanged.
            return (angle << ANGULAR_SHIFT) >> ANGULAR_SHIFT;
        }

        public static bool AngleInside(int angle, int left, int right)
        {
            // Tests the half-open arc from left towards increasing units, wrapping through zero:
            // with left = 2^28-100, right = 100 and angle = 5 the masked offsets are 105 and 200,
            // so the angle is inside; left equal to right gives an empty arc.
            return ((angle - left) & ANGULAR_MASK) < ((right - left) & ANGULAR_MASK);
        }
        public static double UnitToDeg(int angle)
        {
            return SNormalizeUnitsAngle(angle) / UNITS_PER_DEGREE;
        }
        public static double NUnitToDeg(int angle)
        {
            return NormalizeUnitsAngle(angle) / UNITS_PER_DEGREE;
        }


        public static double UnitToRad(int angle)
        {
            return SNormalizeUnitsAngle(angle) / UNITS_PER_RADIAN;
        }

        public static int NormalizeUnitsAngle(int a)
        {
            return a & ANGULAR_MASK;
        }
        public static int SNormalizeUnitsAngle(int a)
        {
            // Keeps the sign and reduces only the magnitude, so -1 stays -1 here, while
            // NormalizeUnitsAngle maps it to 2^28-1.
            int t = Math.Sign(a) * (Math.Abs(a) & ANGULAR_MASK);
            return t;
        }
        #endregion
    }
}
