/*
 * Angles are integers with 2^28 units per full circle (MyMath.POW32 / 16), and resolutions are
 * those units per point. SphericalArea is a rectangle of such angles whose vertical range lies
 * wholly on one side of zero. Values above 180 degrees are mapped to negatives, and ranges
 * crossing 0 or 180 are split when built from arrays. Areas can be intersected, united, bounded
 * and ordered.
 */
using System;

namespace norlania.lib.math
{
    public struct SphericalResolution
    {
        private double m_res; //in native unit of three-dimentional space
        public SphericalResolution(double v)
        { m_res = v; }
        /// <summary>
        /// For example, PPD 10 gives 2^28 / 360 / 10, about 74565 units per point.
        /// </summary>
        public static SphericalResolution FromPPD(double _ppd)
        {
            return new SphericalResolution(MyMath.POW32 / 16 / 360 / _ppd);
        } //Points Per Degree
        public double PPD
        {
            get {return MyMath.POW32 / 16 / 360 / m_res;}
            // Setting 0 stores 0 instead of dividing; reading PPD while the resolution is 0 gives
            // infinity.
            set{m_res = (value == 0) ? 0 : MyMath.POW32 / 16 / 360 / value;}
        }
        public double UnitsPerPoint
        {
            get { return m_res; }
            set { m_res = value; }
        }
        public double RadiansPerPoint
        {
            get { return m_res / (MyMath.POW32 / 16 / (2 * Math.PI)); }
            set { m_res = value * (MyMath.POW32 / 16 / (2 * Math.PI)); }
        }
        public static SphericalResolution operator *(SphericalResolution arg, double cf)
        {
            return new SphericalResolution(arg.m_res * cf);
        }
    }
    public struct SphericalAngle
    {
        private int m_val;
        public SphericalAngle(int v)
        {m_val = v;}
        /// <summary>
        /// Rounds through MyMath.IRound, so values beyond the int range wrap; an int holds about
        /// eight full circles in each direction.
        /// </summary>
        public SphericalAngle(double v)
        { m_val = MyMath.IRound(v); }
        /// <summary>
        /// For example, FromDeg(90) gives 2^26 = 67108864 units.
        /// </summary>
        public static SphericalAngle FromDeg(double v)
        { return new SphericalAngle(v * (MyMath.POW32 / 16 / 360)); }
        public static SphericalAngle FromRadians(double v)
        { return new SphericalAngle(v * (MyMath.POW32 / 16 / (2 * Math.PI))); }
        public double Deg
        {get { return m_val / (MyMath.POW32 / 16 / 360); }}
        public int Units
        {get { return m_val; }}
        public double Radians
        {get { return m_val / (MyMath.POW32 / 16 / (2 * Math.PI)); }}
        /// <summary>
        /// Uses plain int addition, so sums beyond the int range wrap in the default unchecked
        /// context.
        /// </summary>
        public static SphericalAngle operator +(SphericalAngle arg1, SphericalAngle arg2)
        { return new SphericalAngle {m_val = arg1.m_val + arg2.m_val}; }
        public static SphericalAngle operator -(SphericalAngle arg1, SphericalAngle arg2)
        { return new SphericalAngle { m_val = arg1.m_val - arg2.m_val }; }
        public static double DegToRadians(double p)
        {return p * Math.PI / 180;}
        public static double RadiansToDeg(double p)
        { return p * 180 / Math.PI; }
        public static int DegToUnits(double p)
        {return MyMath.IRound(p * (MyMath.POW32 / 16 / 360));}
        public static double UnitsToDeg(int p)
        {return p / (MyMath.POW32 / 16 / 360);}
        /// <summary>
        /// Keeps the low 28 bits, the angle modulo one circle, as a fraction in [0, 1); -90
        /// degrees, which is -2^26, becomes 0.75.
        /// </summary>
        public static double UnitsToDouble01(int _ang)
        {return (uint)(_ang & 0x0fffffff) / (MyMath.POW32 / 16);}
    }
    /// <summary>
    /// A valid value has Left &lt; Right, Bottom &lt; Top, and a vertical range that does not cross
    /// zero, so Side tells which side of zero it lies on.
    /// </summary>
    public struct SphericalArea : IComparable<SphericalArea> {
        public SphericalAngle Left, Right, Bottom, Top;
        /// <summary>
        /// Static and shared by all callers: when set, FindIntersection decides on horizontal
        /// overlap only.
        /// </summary>
        public static bool IntersectOnlyHor;

        //[left - right bottom - top transpose]
        public SphericalArea(SphericalAngle left, SphericalAngle right, SphericalAngle bottom, SphericalAngle top) {
            // A top above 180 degrees moves both vertical bounds down one full circle, so 200..220
            // degrees becomes -160..-140.
            if (top.Deg > 180) {
                bottom = new SphericalAngle(bottom.Units - MyMath.POW32 / 16);
                top = new SphericalAngle(top.Units - MyMath.POW32 / 16);
            }
            // Any inverted or empty range, or a vertical range straddling zero, is rejected with
            // an exception.
            if (left.Units >= right.Units || bottom.Units >= top.Units || bottom.Units < 0 && top.Units > 0) {
                throw new Exception(string.Format("Wrong area margins: L={0:F3} R={1:F3} B={2:F3} T={3:F3}",
                    left.Deg, right.Deg, bottom.Deg, top.Deg));
            }
            Left = left; Right = right; Bottom = bottom; Top = top;
        }

        public static SphericalArea FromDegs(double left, double right, double bottom, double top) {
            if (top > 180) { bottom -= 360; top -= 360; }
            return new SphericalArea(SphericalAngle.FromDeg(left),
                                    SphericalAngle.FromDeg(right),
                                    SphericalAngle.FromDeg(bottom),
                                    SphericalAngle.FromDeg(top));
        }

        public static SphericalArea FromUnits(int left, int right, int bottom, int top) {
            return new SphericalArea(new SphericalAngle(left), new SphericalAngle(right), new SphericalAngle(bottom), new SphericalAngle(top));
        }

        public static SphericalArea[] FromAnglesArray(SphericalAngle[] arr, bool split = true) {
            var result = new System.Collections.Generic.List<SphericalArea>();
            // Reads groups of four values (left, right, bottom, top) and ignores any trailing
            // values that do not fill a group. A vertical range like 170..190 becomes 170..180 and
            // -180..-170, and one crossing 0 becomes bottom..0 and 0..top. With split false only
            // the first part is kept. Ranges wholly above 180 are shifted down one circle.
            for (int i = 0; i < arr.Length - 3; i += 4)
                if (arr[i + 3].Deg > 180)
                    if (arr[i + 2].Deg >= 180)
                        result.Add(new SphericalArea(arr[i + 0],
                                                    arr[i + 1],
                                                    new SphericalAngle(arr[i + 2].Units - MyMath.POW32 / 16),
                                                    new SphericalAngle(arr[i + 3].Units - MyMath.POW32 / 16)));
                    else {
                        result.Add(new SphericalArea(arr[i + 0],
                                                    arr[i + 1],
                                                    arr[i + 2],
                                                    SphericalAngle.FromDeg(180)));
                        if (split) result.Add(new SphericalArea(arr[i + 0],
                                                    arr[i + 1],
                                                    SphericalAngle.FromDeg(-180),
                                                    new SphericalAngle(arr[i + 3].Units - MyMath.POW32 / 16)));
                    } else if (arr[i + 2].Units < 0 && arr[i + 3].Units > 0) {
                    result.Add(new SphericalArea(arr[i + 0],
                                                arr[i + 1],
                                                arr[i + 2],
                                                new SphericalAngle(0)));
                    if (split) result.Add(new SphericalArea(arr[i + 0],
                                                   arr[i + 1],
                                                   new SphericalAngle(0),
                                                   arr[i + 3]));
                } else result.Add(new SphericalArea(arr[i + 0],
                                                    arr[i + 1],
                                                    arr[i + 2],
                                                    arr[i + 3]));
            return result.ToArray();
        }
        public static SphericalArea[] FromDegArray(double[] ang) {
            return FromAnglesArray(Array.ConvertAll(ang, SphericalAngle.FromDeg), true);
        }
        public static SphericalArea[] FromDegArray(double[][] ang)
        {
            // Takes the first four values of each row and flattens them before converting.
            var _ar = new double[ang.Length * 4];
            for (int i = 0; i < ang.Length; i++) 
                for (int j = 0; j < 4; j++) _ar[4 * i + j] = ang[i][j];
            return FromDegArray(_ar);
        }
        public static double[] ToSingleArray(SphericalArea[] arg)
        {
            int n = arg.Length;
            var res = new double[n*4];
            for (int i = 0; i < n; i++)
            {
                // Vertical bounds are written as stored, so shifted ranges come back negative
                // rather than above 180 degrees.
                res[4 * i]     = arg[i].Left.Deg;
                res[4 * i + 1] = arg[i].Right.Deg;
                res[4 * i + 2] = arg[i].Bottom.Deg;
                res[4 * i + 3] = arg[i].Top.Deg;
            }
            return res;
        }

        /// <summary>
        /// Shrinks this area to the overlap and returns true; shared edges alone do not count, and
        /// on false the area is unchanged. Because this is a struct method, only the copy it is
        /// called on changes.
        /// </summary>
        public bool IntersectWith(SphericalArea arg) {
            int left = Math.Max(Left.Units, arg.Left.Units);
            int right = Math.Min(Right.Units, arg.Right.Units);
            int bottom = Math.Max(Bottom.Units, arg.Bottom.Units);
            int top = Math.Min(Top.Units, arg.Top.Units);
            if (left >= right  || bottom >= top) return false;
            setAngles(left, right, bottom, top);
            return true;
        }

        /// <summary>
        /// Sets this area to the smallest rectangle covering both.
        /// </summary>
        public void UniteWith(SphericalArea arg) {
            int left = Math.Min(Left.Units, arg.Left.Units);
            int right = Math.Max(Right.Units, arg.Right.Units);
            int bottom = Math.Min(Bottom.Units, arg.Bottom.Units);
            int top = Math.Max(Top.Units, arg.Top.Units);
            setAngles(left, right, bottom, top);
        }

        /// <summary>
        /// Negative ranges are mirrored to positive ones with side false, so -30..-10 degrees
        /// decodes to 10..30.
        /// </summary>
        public void DecodeVertical(out bool side, out int bottom, out int top) {
            if (Bottom.Units < 0) {
                side = false; bottom = -Top.Units; top = -Bottom.Units;
            } else {
                side = true; bottom = Bottom.Units; top = Top.Units;
            }
        }
        public bool Side {get { return Top.Units > 0;}}

        public double Area
        {
            get {
                // Widths are taken as double so that the product of two large unit spans cannot
                // overflow int.
                double dl = (double)Right.Units - Left.Units, db = (double)Top.Units - Bottom.Units;
                return dl * db;
            }
        }

        public bool Empty
        {
            // Checks only the horizontal bounds, so the default value with all zeros counts as
            // empty.
            get { return Left.Units == Right.Units; }
        }

        /// <summary>
        /// Returns {l, r, l1, r1, b1, t1}: the horizontal extent of Side areas, the horizontal
        /// extent of the other areas, and one vertical extent over all areas with negative ranges
        /// mirrored. A group with no areas yields 0, 0. Example: a Side area 0..10 by 5..20 and
        /// another area 30..40 by -15..-2 give {0, 10, 30, 40, 2, 20}.
        /// </summary>
        public static int[] BoundBox(SphericalArea[] areas) {
            int l = int.MaxValue, r = int.MinValue, l1 = int.MaxValue, r1 = int.MinValue, t1 = int.MinValue, b1 = int.MaxValue;
            foreach (var area in areas) if (area.Side)
                {
                    l = Math.Min(l, area.Left.Units);
                    r = Math.Max(r, area.Right.Units);
                    b1 = Math.Min(b1, area.Bottom.Units);
                    t1 = Math.Max(t1, area.Top.Units);
                } else
                { l1 = Math.Min(l1, area.Left.Units); r1 = Math.Max(r1, area.Right.Units);
                   b1 = Math.Min(b1, -area.Top.Units); t1 = Math.Max(t1, -area.Bottom.Units);
                }
            if (l > r) l = r = 0;
            if (l1 > r1) l1 = r1 = 0;
            if (b1 > t1) b1 = t1 = 0;
            return new[] { l, r, l1, r1, b1, t1 };
        }
        public int CompareTo(SphericalArea arg)
        {
            // Orders by Left, then Bottom; Right and Top are ignored, so different areas can
            // compare equal.
            if (Left.Units < arg.Left.Units) return -1;
            if (Left.Units > arg.Left.Units) return 1;
            return Bottom.Units.CompareTo(arg.Bottom.Units);
        }

        private void setAngles(int left, int right, int bottom, int top) {
            Left = new SphericalAngle(left); Right = new SphericalAngle(right);
            Bottom = new SphericalAngle(bottom); Top = new SphericalAngle(top);
        }

        public static SphericalArea[] FindIntersection(SphericalArea[] ang1, SphericalArea[] ang2) {
            var result = new System.Collections.Generic.List<SphericalArea>();
            for (int i = 0; i < ang1.Length; i++)
                for (int j = 0; j < ang2.Length; j++)
                {
                    // arg1 is a copy of ang1[i], so IntersectWith leaves the input arrays
                    // unchanged.
                    SphericalArea arg1 = ang1[i];
                    if (IntersectOnlyHor)
                    {
                        // With IntersectOnlyHor set, the vertical range is taken from the second
                        // area, so only horizontal overlap decides and the result carries that
                        // area's vertical bounds.
                        arg1.Bottom = ang2[j].Bottom;
                        arg1.Top = ang2[j].Top;
                    }
                    if (arg1.IntersectWith(ang2[j])) result.Add(arg1);
                }
            return result.ToArray();
        }

        /// <summary>
        /// Builds a new array on each call.
        /// </summary>
        public int[] Units {get {return new[] { Left.Units, Right.Units, Bottom.Units, Top.Units };}}
    }
}
