/*
 * Fixed-point angles: a full circle is 2^28 units, so an angle fits the low 28 bits of an int and
 * wraps by masking with ANGULAR_MASK. The helpers sign-extend, range-test and convert such values,
 * and CloudOrientation packs four flags into one int.
 */
using System;

namespace norlania.lib.math
{
  public sealed class Const
  {
    private Const()
    {
    }

    public const double POW32 = 4 * 1024.0 * 1024.0 * 1024.0;

    /// <summary>Амплитуды интенсивностей хранятся в виде (short с фильтром int) и 
    /// данная величина восстанавливает десятитысячный предел</summary>
    public const double AMP32_COEFF = 1024.0 * 64.0;

    public const int AMP32_SHIFT = 16;

    /// <summary>Единиц в полной окружности на угловой шакале</summary>
    public const double UNITS_PER_CIRCLE = 1024.0 * 1024.0 * 256.0;

    public const int ANGULAR_SHIFT = 4;

    public const int ANGULAR_MASK = 0x0fffffff;

    public const int ARCSEC_PER_CIRCLE = 360 * 3600;

    public const double RADIANS_PER_CIRCLE = 2 * Math.PI;

    /// <summary>Масштаб угловой сетки</summary>
    public const double UNITS_PER_ARCSEC = UNITS_PER_CIRCLE /
        (1296.0 * 1000.0);

    /// <summary>
    /// Shifting left then right by 4 copies bit 27 into the top bits, so 0x0fffffff becomes -1 and
    /// 0x08000000 becomes -2^27.
    /// </summary>
    public static int ExpandAngleSign(int angle)
    {
      return angle << ANGULAR_SHIFT >> ANGULAR_SHIFT;
    }

    /// <summary>
    /// Wrap-safe half-open test for left &lt;= angle &lt; right, with both offsets taken modulo
    /// 2^28 (subtraction binds before &amp;). With left 0x0ff00000, right 0x00100000 and angle 0 it
    /// compares 0x00100000 &lt; 0x00200000, so true; left == right always gives false.
    /// </summary>
    public static bool AngleInside(int angle, int left, int right)
    {
      return (angle - left & ANGULAR_MASK) < (right - left & ANGULAR_MASK);
    }

    /// <summary>Масштаб угловой сетки</summary>
    public const double UNITS_PER_DEGREE = UNITS_PER_CIRCLE / 360.0;

    /// <summary>Масштаб угловой сетки</summary>
    public const double UNITS_PER_RADIAN = UNITS_PER_CIRCLE / RADIANS_PER_CIRCLE;
    public static double UnitToDeg(int angle)
    {
      return SNormalizeUnitsAngle(angle) / UNITS_PER_DEGREE;
    }

    public static double UnitToRad(int angle)
    {
      return SNormalizeUnitsAngle(angle) / UNITS_PER_RADIAN;
    }

    /// <summary>Масштаб углового расстояния в секундах дуги</summary>
    public const double RADIAN_PER_ARCSEC = ARCSEC_PER_CIRCLE /
       RADIANS_PER_CIRCLE;

    /// <summary>Масштаб получения строк</summary>
    public const double CONVERT_OLD_ANGULAR_UNITS =
    UNITS_PER_CIRCLE / 32768.0;

    public const double PHASE16_PER_PERIOD = 65536.0;

    public const double PHASE32_PER_PERIOD = 4294967296.0; //0xffffffffL+1

    public static int NormalizeUnitsAngle(int a)
    {
      return a & Const.ANGULAR_MASK;
    }

    /// <summary>
    /// Reduces only the magnitude and keeps the sign, so -(2^28+5) gives -5 and UnitToDeg keeps
    /// negative angles negative; 2^26 units give 90 degrees.
    /// </summary>
    public static int SNormalizeUnitsAngle(int a)
    {
      return Math.Sign(a) * (Math.Abs(a) & Const.ANGULAR_MASK);
    }
  }

  public sealed class CloudOrientation
  {
    public const int YUp = 1;
    public const int AbsPan = 2;
    public const int UseTilt = 4;
    public const int Alternative = 8;

    /// <summary>
    /// The sums equal OR-ing the flag constants, so yup and usetilt give 5.
    /// </summary>
    public static int GetOrientation(bool _yup, bool _abspan, bool _usetilt, bool _alt)
    {
      int r = 0;
      if (_yup) r++;
      if (_abspan) r += 2;
      if (_usetilt) r += 4;
      if (_alt) r += 8;
      return r;
    }
  }
}
