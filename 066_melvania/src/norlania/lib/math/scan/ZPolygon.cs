/*
 * Holds a list of rectangular ScanRegions, each given as Left, Right, Bottom, Top, and converts it
 * to and from flat or nested double arrays and the SphericalAreas text form. The factory methods
 * build a front band over [bottom, top] and a rear band mirrored to [-top, -bottom] over the same
 * horizontal range; ToSector and IsFullVolume recognise that layout again in raw arrays.
 * ImproveAngles shifts each region's horizontal span by whole turns of 360 so that the set lies in
 * one window chosen near a given position.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using norlania.lib.math.scan;

namespace norlania.lib.math.scan
{
    /// <summary>
    /// Title of Polygon, aka regions or sectors
    /// </summary>
    public class ZPolygon
    {
        private List<ScanRegion> m_regs = new List<ScanRegion>();

        /// <summary>
        /// Create empty polygon
        /// </summary>
        public ZPolygon()
        {
        }

        public void AddRegion(ScanRegion r)
        {
            m_regs.Add(r);
        }

        public void AddRegion(double _left, double _right, double _bottom, double _top)
        {
            m_regs.Add(new ScanRegion(_left, _right, _bottom, _top));
        }

        public int NRegions
        {
            get { return m_regs.Count; }
        }

        public ScanRegion this[int n]
        {
            get
            {
                // Out-of-range indices return null rather than throwing.
                if (n >= 0 && n < NRegions)
                    return m_regs[n];

                return null;
            }
        }

        public int Sector()
        {
            int S = 0;
            for (int i = 0; i < NRegions; i++)
                S += (int)Math.Abs(this[i].Right - this[i].Left);

            return S;
        }
        public double[][] ToDoubleArray()
        {
            double[][] res = new double[NRegions][];

            for (int i = 0; i < NRegions; i++)
            {
                var r = m_regs[i];

                res[i] = new double[] { r.Left, r.Right, r.Bottom, r.Top };
            }

            return res;
        }

        public double[] ToArray()
        {
            double[] res = new double[NRegions * 4];

            for (int i = 0; i < NRegions; i++)
            {
                var r = m_regs[i];

                // Four values per region in Left, Right, Bottom, Top order, the layout FromArray
                // reads back.
                res[i * 4 + 0] = r.Left;
                res[i * 4 + 1] = r.Right;
                res[i * 4 + 2] = r.Bottom;
                res[i * 4 + 3] = r.Top;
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
            ZPolygon p = new ZPolygon();

            foreach (var r in _arr)
                p.AddRegion(r[0], r[1], r[2], r[3]);

            return p;
        }

        /// <summary>
        /// Front and rear sectors between left and right, from LowAngle to 180
        /// </summary>
        [NotNull]
        public static ZPolygon FromLeftRight(double left, double right)
        {
            // Both bands span LowAngle to 180 vertically, the rear one at -180 to -LowAngle.
            return From2DSector(left, right, LowAngle, 180, true, true);
        }


        /// <summary>
        /// In most cases uses for Ado platform only. For Zond platform see FromFullVolume
        /// Front=circle at [left,right]x[bottom,top];
        /// Rear u hemisphere at [left,right]x[-top,-bottom]
        /// </summary>
        [NotNull]
        public static ZPolygon From2DSector(
            double left,
            double right,
            double bottom,
            double top,
            bool _front,
            bool _back
            )
        {
            double[] arr;
            // E.g. (0, 90, 45, 180) with both flags gives the regions [0, 90, 45, 180] and [0, 90,
            // -180, -45]. When _front is false only the rear band is built, whatever _back says.
            if (_front)
                if (_back)
                    arr = new[] {
                        left,right,bottom,top,
                        left,right,-top,-bottom,
                    };
                else
                    arr = new[] {
                        left,right,bottom,top
                    };
            else
                arr = new[] {
                    left,right,-top,-bottom
                    };
            
            return FromArray(arr);
        }
        [NotNull]
        public static ZPolygon FromArray([NotNull] double[] arr)
        {
            ZPolygon res = new ZPolygon();
            // Integer division drops any trailing values that do not make up a full group of four.
            for (int i = 0; i < arr.Length / 4; i++)
                res.AddRegion(arr[4 * i + 0], arr[4 * i + 1], arr[4 * i + 2], arr[4 * i + 3]);
            return res;
        }

        [NotNull]
        public static ZPolygon FromFullVolume()
        {
            // A full volume spans 0 to 185 horizontally, the range IsFullVolume tests for.
            return From2DSector(0,185, LowAngle, 180, true, true);
        }

        [NotNull]
        public static ZPolygon FromFullVolume(double _bottom,double _top)
        {
            return From2DSector(0, 185, _bottom, _top, true, true);
        }

        public static bool IsFullVolume([NotNull] double[] _reg, out double _bottom, out double _top)
        {
            // The vertical limits come from the first region; the horizontal test needs exactly
            // eight values, with both regions starting within 0.1 of 0 and ending within 0.1 of
            // 185.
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

        public static double[] ToSector([NotNull] double[] _reg,out bool _front, out bool _back)
        {
            _front = _back = false;

            // A single region whose Bottom + Top is negative counts as rear and is returned
            // flipped, e.g. [0, 90, -180, -45] gives _back and [0, 90, 45, 180].
            if (_reg.Length == 4)
            {
                if (_reg[2] + _reg[3]<0)
                {
                    _back = true;
                    return new double[] { _reg[0], _reg[1], -_reg[3], -_reg[2] };
                }
                else
                    _front = true;
            }
            else if(_reg.Length==8)
            {
                _front = _back = true;
                // Two regions count as a sector only when they share the same horizontal span
                // within 0.1 and the second region mirrors the first vertically; the first region
                // is returned.
                if (Math.Abs(_reg[0] - _reg[4]) > 0.1 || Math.Abs(_reg[1] - _reg[5]) > 0.1)
                    return null;
                if (Math.Abs(_reg[2] + _reg[7]) > 0.1 || Math.Abs(_reg[3] + _reg[6]) > 0.1)
                    return null;
            }
            else
                return null;

            return new double[]{_reg[0], _reg[1], _reg[2], _reg[3]};
        }
        /// <summary>
        /// Border begins this angle up to 90
        /// </summary>
        public static double LowAngle = 45;

        private static double dist360(double a)
        {
            // The distance from a to the nearest multiple of 360, e.g. 350 gives 10 and 725 gives
            // 5.
            return Math.Abs(a - Math.Round(a/360)*360);
        }

        private struct sside : IComparable<sside>
        {
            internal double val;
            internal int dir; // +1=start -1=end

            public int CompareTo(sside arg)
            {
                if (val != arg.val)
                    return val.CompareTo(arg.val);
                    
                // At equal angles, starts (+1) sort before ends (-1) because the comparison is
                // negated, so regions that only touch do not drop the open count to zero between
                // them.
                return -dir.CompareTo(arg.dir);
            }
        }

        /// <summary>
        /// Returns shifted polygon for fix proper angular scale
        /// </summary>
        /// <param name="curpos">initial pos</param>
        /// <returns></returns>
        public ZPolygon ImproveAngles(double curpos)
        {
            double minsangle=double.MaxValue, mindist=double.MaxValue;

            double fixpos = 0;

            // ищем наиболее вероятную позицию
            foreach (var reg in m_regs)
            {
                double pos = reg.Left ;
                // Each region's Left, moved by whole turns to lie nearest curpos, is tried as an
                // anchor; e.g. Left 30 and curpos 700 give 30 + 2*360 = 750.
                pos += Math.Round((curpos - pos) / 360)*360;  // ближе всего к curpos

                // отсортируем углы, и сможем побежать вверх-вниз
                var sides = new List<sside>();
                foreach(var r1 in m_regs)
                {
                    double x=r1.Left;
                    double d = r1.Right - x;
                    // Wraps each start into [pos, pos+360) and keeps the width; e.g. 10 with pos
                    // 750 becomes 10 + 3*360 = 1090.
                    x-=Math.Floor((x-pos)/360)*360;
                    sides.Add(new sside{val=x,dir=+1});
                    sides.Add(new sside{val=x+d,dir=-1});
                }
                sides.Sort();



                // теперь проходимся по отсортированному списку..
                {
                    double prev = sides[0].val;
                    int cnt=0;
                    double sangle = 0;
                    double posdist = Math.Abs(dist360(prev-pos));

                    foreach (var ss in sides)
                    {
                        double v = ss.val;

                       
                        // cnt is the number of open regions before this point. When it is zero,
                        // the gap since the previous point goes into posdist; otherwise the step
                        // goes into sangle, so sangle totals the stretches where at least one
                        // region is open.
                        if (cnt == 0)
                        {
                            // начало интервала 
                            posdist += Math.Abs(dist360(prev - v));
                        }
                        else
                        {
                            sangle += v - prev;
                        }

                        cnt += ss.dir;
                        prev = v;
                    }

                    if (prev >= 360 * 8)
                        fixpos -= (360 *Math.Floor(prev/360-7));


                    // The anchor with the smallest sangle wins, within 0.001; on a tie, the one
                    // with the smaller posdist wins.
                    if (sangle+0.001 < minsangle || (sangle-0.001<minsangle && posdist<mindist)  )
                    {

                        minsangle = sangle;
                        mindist = posdist;
                        fixpos = pos;
                    }
                }
            }

            // create new poly with fixed
            List<ScanRegion> regs = new List<ScanRegion>();
            foreach (var reg in m_regs)
            {
                double pos = reg.Left;
                double d = reg.Right - pos;
                // Moves each region into [fixpos, fixpos+360) and keeps its width; e.g. fixpos 350
                // with region [10, 40] gives [370, 400].
                pos -= Math.Floor((pos-fixpos) / 360) * 360;
                regs.Add(new ScanRegion(pos,pos+d, reg.Bottom, reg.Top));
            }

            // некоторые логи хотят регионы, упорядоченные по возрастанию номера
            regs.Sort((a, b) => a.Left.CompareTo(b.Left));

            ZPolygon np = new ZPolygon();
            foreach (var n in regs)
                np.AddRegion(n);
            
            return np;
        }
    }
}
