/*
 * Keeps a list of scan regions, each a left/right range with a bottom/top range, and converts it
 * to and from strings, flat arrays of four values per region and mirrored front/back sectors.
 * From2DSector builds regions from a sector, and ToSector recovers the sector from such a flat
 * array. ImproveAngles returns a copy whose left angles are shifted by whole turns of 360 so
 * overlapping regions stay together, ordered by left angle.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace norlania.lib.math.scan
{
    public class ZPolygon
    {
        List<ScanRegion> m_regs = new List<ScanRegion>();

        /// <summary>
        /// Default bottom angle for FromLeftRight and the argument-less FromFullVolume; it is
        /// static and read at call time, so changing it affects every later call.
        /// </summary>
        public static double LowAngle = 45.0;

        public ZPolygon() { }

        public void AddRegion(ScanRegion r) { m_regs.Add(r); }

        public void AddRegion(double _left, double _right, double _bottom, double _top) { m_regs.Add(new ScanRegion(_left, _right, _bottom, _top)); }

        public int NRegions { get { return m_regs.Count; } }

        /// <summary>
        /// Out-of-range indices give null instead of throwing.
        /// </summary>
        public ScanRegion this[int n] { get { return (n < 0 || n >= NRegions) ? null : m_regs[n]; } }

        /// <summary>
        /// Sums each region's width truncated to an integer, so widths 185.7 and 90.2 give 275.
        /// </summary>
        public int Sector()
        {
            int sum = 0;
            for (int i = 0; i < NRegions; i++)
                sum += (int)(Math.Abs(this[i].Right - this[i].Left));
            return sum;
        }

        public double[][] ToDoubleArray()
        {
            double[][] a = new double[NRegions][];
            for (int i = 0; i < NRegions; i++)
            {
                var r = m_regs[i];
                a[i] = new double[] { r.Left, r.Right, r.Bottom, r.Top };
            }
            return a;
        }

        public double[] ToArray()
        {
            double[] a = new double[NRegions * 4];
            for (int i = 0; i < NRegions; i++)
            {
                var r = m_regs[i];
                a[i * 4] = r.Left; a[i * 4 + 1] = r.Right; a[i * 4 + 2] = r.Bottom; a[i * 4 + 3] = r.Top;
            }
            return a;
        }

        public override string ToString() { return SphericalAreas.ToString(ToDoubleArray(), "F3"); }

        public static ZPolygon Parse(string _str)
        {
            var vals = SphericalAreas.Parse(_str);
            return FromDoubleArray(vals);
        }

        public static ZPolygon FromDoubleArray(double[][] _arr)
        {
            var res = new ZPolygon();
            foreach (double[] a in _arr) res.AddRegion(a[0], a[1], a[2], a[3]);
            return res;
        }

        [NotNull]
        public static ZPolygon FromLeftRight(double left, double right) { return From2DSector(left, right, LowAngle, 180.0, true, true); }

        [NotNull]
        public static ZPolygon From2DSector(double left, double right, double bottom, double top, bool _front, bool _back)
        {
            // The back half reuses left and right and mirrors the vertical range: bottom 45, top
            // 180 becomes -180 to -45.
            double[] arr;
            if (_front)
            {
                if (_back)
                    arr = new double[] { left, right, bottom, top, left, right, -top, -bottom };
                else
                    arr = new double[] { left, right, bottom, top };
            }
            else
                arr = new double[] { left, right, -top, -bottom };
            return FromArray(arr);
        }

        [NotNull]
        public static ZPolygon FromArray([NotNull] double[] arr)
        {
            var res = new ZPolygon();
            // Values past the last full group of four are ignored, so ten values give two regions.
            for (int i = 0; i < arr.Length / 4; i++) res.AddRegion(arr[4 * i], arr[4 * i + 1], arr[4 * i + 2], arr[4 * i + 3]);
            return res;
        }

        [NotNull]
        public static ZPolygon FromFullVolume() { return From2DSector(0.0, 185.0, LowAngle, 180.0, true, true); }

        [NotNull]
        public static ZPolygon FromFullVolume(double _bottom, double _top) { return From2DSector(0.0, 185.0, _bottom, _top, true, true); }

        /// <summary>
        /// True only for exactly eight values whose two lefts are within 0.1 of 0 and two rights
        /// within 0.1 of 185; bottom and top come from the first region and are set even when the
        /// result is false.
        /// </summary>
        public static bool IsFullVolume([NotNull] double[] _reg, out double _bottom, out double _top)
        {
            _bottom = _reg[2];
            _top = _reg[3];
            if (_reg.Length != 8) return false;
            if (Math.Abs(_reg[0]) > 0.1 || Math.Abs(_reg[4]) > 0.1) return false;
            if (Math.Abs(_reg[1] - 185.0) > 0.1 || Math.Abs(_reg[5] - 185.0) > 0.1) return false;
            return true;
        }

        /// <summary>
        /// Reverses From2DSector. Four values form a back sector when bottom plus top is negative
        /// and come back mirrored, so {10,20,-180,-45} gives {10,20,45,180}. Eight values must form
        /// a front/back pair mirrored within 0.1, else the result is null.
        /// </summary>
        public static double[] ToSector([NotNull] double[] _reg, out bool _front, out bool _back)
        {
            _front = _back = false;
            if (_reg.Length == 4)
            {
                if (_reg[2] + _reg[3] < 0.0)
                {
                    _back = true;
                    return new double[] { _reg[0], _reg[1], -_reg[3], -_reg[2] };
                }
                _front = true;
            }
            else if (_reg.Length == 8)
            {
                _front = _back = true;
                if (Math.Abs(_reg[0] - _reg[4]) > 0.1 || Math.Abs(_reg[1] - _reg[5]) > 0.1) return null;
                if (Math.Abs(_reg[2] + _reg[7]) > 0.1 || Math.Abs(_reg[3] + _reg[6]) > 0.1) return null;
            }
            else
                return null;
            return new double[] { _reg[0], _reg[1], _reg[2], _reg[3] };
        }

        /// <summary>
        /// Distance from a to the nearest multiple of 360, between 0 and 180; dist360(-330) is 30.
        /// </summary>
        static double dist360(double a) { return Math.Abs(a - Math.Round(a / 360.0) * 360.0); }

        /// <summary>
        /// Tries each region's left angle, moved by whole turns to lie nearest curpos, as the start
        /// of the circle. All regions are wrapped into the 360 degrees after that start, and the
        /// start covering the least total angle wins, with ties within 0.001 going to the smaller
        /// sum of gaps. With curpos 0 and regions 350-370 and 0-20, start -10 gives -10..10 and
        /// 0..20, covering 30; start 0 gives 350..370 and 0..20, covering 40; so -10 is kept.
        /// </summary>
        public ZPolygon ImproveAngles(double curpos)
        {
            double bestCovered = double.MaxValue;
            double bestGaps = double.MaxValue;
            double bestStart = 0.0;
            foreach (ScanRegion reg in m_regs)
            {
                double start = reg.Left;
                start += Math.Round((curpos - start) / 360.0) * 360.0;
                var sides = new List<sside>();
                foreach (ScanRegion r in m_regs)
                {
                    double left = r.Left;
                    double width = r.Right - left;
                    left -= Math.Floor((left - start) / 360.0) * 360.0;
                    sides.Add(new sside { val = left, dir = 1 });
                    sides.Add(new sside { val = left + width, dir = -1 });
                }
                sides.Sort();
                double prev = sides[0].val;
                int depth = 0;
                double covered = 0.0;
                double gaps = Math.Abs(dist360(prev - start));
                // Sweep over the sorted sides: depth counts open regions, stretches at depth 0 add
                // to gaps measured the short way round, and others add to covered, so overlaps
                // count once.
                foreach (sside s in sides)
                {
                    double cur = s.val;
                    if (depth == 0) gaps += Math.Abs(dist360(prev - cur)); else covered += cur - prev;
                    depth += s.dir;
                    prev = cur;
                }
                if (covered + 0.001 < bestCovered || covered - 0.001 < bestCovered && gaps < bestGaps)
                {
                    bestCovered = covered;
                    bestGaps = gaps;
                    bestStart = start;
                }
            }
            // With no regions the search loop never runs and an empty polygon is returned.
            var regs = new List<ScanRegion>();
            foreach (ScanRegion r in m_regs)
            {
                double left = r.Left;
                double width = r.Right - left;
                left -= Math.Floor((left - bestStart) / 360.0) * 360.0;
                regs.Add(new ScanRegion(left, left + width, r.Bottom, r.Top));
            }
            regs.Sort((a, b) => a.Left.CompareTo(b.Left));
            var res = new ZPolygon();
            foreach (ScanRegion r in regs) res.AddRegion(r);
            return res;
        }

        /// <summary>
        /// One edge of a region, with dir +1 at the left and -1 at the right; at equal angles a
        /// left sorts before a right, so regions that only touch are joined with no gap.
        /// </summary>
        struct sside : IComparable<sside>
        {
            internal double val;
            internal int dir;

            public int CompareTo(sside arg)
            {
                if (val != arg.val) return val.CompareTo(arg.val);
                return -dir.CompareTo(arg.dir);
            }
        }
    }
}
