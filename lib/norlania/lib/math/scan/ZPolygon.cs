/*
 * Holds a list of angular scan regions, each a left/right range and a bottom/top range, and
 * converts it to and from flat arrays of four values per region and to and from strings through
 * SphericalAreas. From2DSector and ToSector map between one left/right sector, with a front and/or
 * mirrored back vertical range, and that region layout. ImproveAngles returns a new polygon whose
 * regions are shifted by multiples of 360 so that every left edge lies in one 360-wide window
 * starting at a chosen region's left edge.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;

namespace norlania.lib.math.scan
{
    public class ZPolygon
    {
        /// <summary>
        /// Public and static, so a change affects every later call to FromLeftRight and to the
        /// parameterless FromFullVolume.
        /// </summary>
        public static double LowAngle = 45;
        List<ScanRegion> m_regs = new List<ScanRegion>();
        public ZPolygon() { }
        public void AddRegion(ScanRegion r) { m_regs.Add(r); }
        public void AddRegion(double _left, double _right, double _bottom, double _top)
        {
            m_regs.Add(new ScanRegion(_left, _right, _bottom, _top));
        }
        public int NRegions { get { return m_regs.Count; } }
        public ScanRegion this[int n]
        {
            // Returns null rather than throwing for an index out of range.
            get { return n >= 0 && n < NRegions ? m_regs[n] : null; }
        }
        /// <summary>
        /// Truncates each region's |Right − Left| to an int before summing: widths 90.7 and 90 give
        /// 90 + 90 = 180.
        /// </summary>
        public int Sector()
        {
            int res = 0;
            for (int _i = 0; _i < NRegions; _i++)
                res += (int)Math.Abs(this[_i].Right - this[_i].Left);
            return res;
        }
        public double[][] ToDoubleArray()
        {
            var res = new double[NRegions][];
            for (int _i = 0; _i < NRegions; _i++)
            {
                var arg = m_regs[_i];
                res[_i] = new[] { arg.Left, arg.Right, arg.Bottom, arg.Top };
            }
            return res;
        }
        /// <summary>
        /// Uses the same left, right, bottom, top order per region that FromArray reads, so the two
        /// round-trip.
        /// </summary>
        public double[] ToArray()
        {
            var res = new double[NRegions * 4];
            for (int _i = 0; _i < NRegions; _i++)
            {
                var arg = m_regs[_i];
                res[_i * 4] = arg.Left;
                res[_i * 4 + 1] = arg.Right;
                res[_i * 4 + 2] = arg.Bottom;
                res[_i * 4 + 3] = arg.Top;
            }
            return res;
        }
        public override string ToString()
        {
            return SphericalAreas.ToString(ToDoubleArray(), "F3");
        }
        public static ZPolygon Parse(string _str)
        {
            var arr = SphericalAreas.Parse(_str);
            return FromDoubleArray(arr);
        }
        public static ZPolygon FromDoubleArray(double[][] _arr)
        {
            var res = new ZPolygon();
            foreach (var arg in _arr)
                res.AddRegion(arg[0], arg[1], arg[2], arg[3]);
            return res;
        }
        [NotNull]
        public static ZPolygon FromLeftRight(double left, double right)
        {
            return From2DSector(left, right, LowAngle, 180, true, true);
        }
        /// <summary>
        /// The back region mirrors the vertical range: bottom 45 and top 180 give a back range of
        /// −180..−45. With _front false, only the back region is built, whatever _back holds.
        /// </summary>
        [NotNull]
        public static ZPolygon From2DSector(double left, double right, double bottom, double top, bool _front, bool _back)
        {
            double[] _arr;
            if (_front)
            {
                if (_back)
                    _arr = new[] { left, right, bottom, top, left, right, -top, -bottom };
                else
                    _arr = new[] { left, right, bottom, top };
            }
            else
                _arr = new[] { left, right, -top, -bottom };
            return FromArray(_arr);
        }
        [NotNull]
        public static ZPolygon FromArray([NotNull] double[] arr)
        {
            var res = new ZPolygon();
            for (int _i = 0; _i < arr.Length / 4; _i++)
                res.AddRegion(arr[4 * _i], arr[4 * _i + 1], arr[4 * _i + 2], arr[4 * _i + 3]);
            return res;
        }
        [NotNull]
        public static ZPolygon FromFullVolume()
        {
            return From2DSector(0, 185, LowAngle, 180, true, true);
        }
        [NotNull]
        public static ZPolygon FromFullVolume(double _bottom, double _top)
        {
            return From2DSector(0, 185, _bottom, _top, true, true);
        }
        /// <summary>
        /// Tests only the layout FromFullVolume builds: 8 values, both lefts within 0.1 of 0 and
        /// both rights within 0.1 of 185. The vertical ranges are not checked, and _bottom and _top
        /// are taken from the first region even when false is returned.
        /// </summary>
        public static bool IsFullVolume([NotNull] double[] _reg, out double _bottom, out double _top)
        {
            _bottom = _reg[2];
            _top = _reg[3];
            if (_reg.Length != 8)
                return false;
            if (Math.Abs(_reg[0]) > 0.1 || Math.Abs(_reg[4]) > 0.1)
                return false;
            if (Math.Abs(_reg[1] - 185) > 0.1 || Math.Abs(_reg[5] - 185) > 0.1)
                return false;
            return true;
        }
        /// <summary>
        /// Reverses From2DSector. A single region whose bottom + top is negative is a back region
        /// and is returned unmirrored: [10,20,−180,−45] gives [10,20,45,180] with _back set. Two
        /// regions must share left and right within 0.1 and mirror each other's vertical range, or
        /// null is returned with both flags still set. Any other length gives null.
        /// </summary>
        public static double[] ToSector([NotNull] double[] _reg, out bool _front, out bool _back)
        {
            _front = _back = false;
            if (_reg.Length == 4)
            {
                if (_reg[2] + _reg[3] < 0)
                {
                    _back = true;
                    return new[] { _reg[0], _reg[1], -_reg[3], -_reg[2] };
                }
                else
                    _front = true;
            }
            else if (_reg.Length == 8)
            {
                _front = _back = true;
                if (Math.Abs(_reg[0] - _reg[4]) > 0.1 || Math.Abs(_reg[1] - _reg[5]) > 0.1)
                    return null;
                if (Math.Abs(_reg[2] + _reg[7]) > 0.1 || Math.Abs(_reg[3] + _reg[6]) > 0.1)
                    return null;
            }
            else
                return null;
            return new[] { _reg[0], _reg[1], _reg[2], _reg[3] };
        }
        /// <summary>
        /// Distance from a to the nearest multiple of 360: 350 gives |350 − 360| = 10, and 190
        /// gives 170.
        /// </summary>
        private static double dist360(double a)
        {
            return Math.Abs(a - Math.Round(a / 360) * 360);
        }
        /// <summary>
        /// Tries each region's left edge as the window start. Every region's left is moved into
        /// [start, start+360), and the length covered by at least one region along that unrolled
        /// line is measured. The smallest length wins; within 1e-3, a smaller sum of uncovered
        /// stretches wins. An empty polygon skips the loop and returns an empty copy.
        /// </summary>
        public ZPolygon ImproveAngles(double curpos)
        {
            double bres = double.MaxValue, prpos = double.MaxValue;
            double pos = 0;
            foreach (var sreg in m_regs)
            {
                double rleft = sreg.Left, rlen;
                // Shifts the candidate by whole turns to the one nearest curpos: curpos 0 and left
                // 350 give round(−0.972) = −1, so −10.
                rleft += Math.Round((curpos - rleft) / 360) * 360;
                var list = new List<sside>();
                foreach (var sreg2 in m_regs)
                {
                    double left = sreg2.Left;
                    rlen = sreg2.Right - left;
                    // Places each left in [rleft, rleft+360) while keeping the region's length, so
                    // a region may extend past rleft+360.
                    left -= Math.Floor((left - rleft) / 360) * 360;
                    list.Add(new sside { val = left, dir = 1 });
                    list.Add(new sside { val = left + rlen, dir = -1 });
                }
                list.Sort();
                //check optimal angle
                double last = list[0].val;
                var cnt = 0;
                var dist = 0.0;
                var prdist = Math.Abs(dist360(last - rleft));
                foreach (var sd in list)
                {
                    var curr = sd.val;
                    // With no region open, the stretch since the last event is a gap and is added
                    // to prdist modulo 360; otherwise it is covered and adds to dist.
                    if (cnt==0)
                        prdist+=Math.Abs(dist360(last - curr));
                    else
                        dist += curr - last;
                    cnt += sd.dir;
                    last = curr;
                }
                if (dist + 1.0E-3 < bres || (dist-1.0E-3 < bres && prdist<prpos ))
                {
                    bres = dist;
                    prpos = prdist;
                    pos = rleft;
                }
            }
            var res = new List<ScanRegion>();
            foreach (var sreg in m_regs)
            {
                double rleft = sreg.Left, rlen;
                rlen = sreg.Right - rleft;
                // Example: pos −30 and left 350 give floor(380/360) = 1, so the region becomes
                // −10..10 with its length kept.
                rleft -= Math.Floor((rleft - pos) / 360) * 360;
                res.Add(new ScanRegion(rleft, rleft + rlen, sreg.Bottom, sreg.Top));
            }
            res.Sort((a, b) => a.Left.CompareTo(b.Left));
            var rr = new ZPolygon();
            foreach (var rres in res)
                rr.AddRegion(rres);
            return rr;
        }
        /// <summary>
        /// Sort key for region edges. At equal val a start (dir 1) sorts before an end (dir −1), so
        /// where one region ends and another begins the count stays above zero and no zero-width
        /// gap is counted.
        /// </summary>
        struct sside : IComparable<sside>
        {
            internal double val;
            internal int dir;
            public int CompareTo(sside arg)
            {
                if (val != arg.val)
                    return val.CompareTo(arg.val);
                return -dir.CompareTo(arg.dir);
                
            }
        }
    }
}
