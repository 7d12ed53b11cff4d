using System;
using System.Collections.Generic;
using System.Linq;

namespace norlania.lib.math
{
    /// <summary>
    /// class SphericalAreas
    /// Представляет собой класс для разделения объединения прямоугольников, заданных в сферических координатах.
    /// Например, если на входе был 1 прямоугольник, проходящий через 180-0 градусов по одной из координат, то на выходе
    /// будет два прямоугольника, расположенных на линии окрытия: с правой и левой стороны. После разделения прямоугольников,
    /// на выход поступает отсортированный массив, содержащий левый и правый углы прямоугольников.
    /// SphericalAreas.m_Areas - содержит нормализованные прямоугольники.
    /// </summary>
    public class SphericalAreas
    {
        public SphericalAreas() { }
        public SphericalAreas(double[][] _areas)
        {
            Init(_areas);
        }
        /// <summary>
        /// Splits the vertical ranges, moves the horizontal ranges into one ring and sorts them by
        /// left edge. It then merges overlapping horizontal ranges into m_PanSegs, e.g. [10,50],
        /// [40,90] and [120,150] give [10,90] and [120,150].
        /// </summary>
        public void Init(double[][] _areas)
        {
            m_Areas = SplitVert(_areas, false);
            ImproveArray(m_Areas);
            m_Areas.Sort((a, b) => a[0].CompareTo(b[0]));

            m_PanSegs = new List<double[]>();
            double start = 0, end = 0;
            bool bflag = false;
            foreach (double[] area in m_Areas)
            {
                if (!bflag)
                {
                    start = area[0];
                    end = area[1];
                    bflag = true;
                }
                else
                {
                    // Only a strict gap starts a new segment; ranges that touch are merged.
                    if (area[0] > end)
                    {
                        m_PanSegs.Add(new double[] { start, end });
                        start = area[0];
                    }
                    end = Math.Max(end, area[1]);
                }
            }
            // With no areas, m_PanSegs stays empty.
            if (bflag) m_PanSegs.Add(new double[] { start, end });
        }
        /// <summary>
        /// Из массива 4-х точечных прямоугольников получаем нормализованные, 
        /// разделяя каждый прямоугольник в направлении по вертикали по линии окрытия.
        /// </summary>
        /// <param name="_areas">Исходный массив прямоугольников ( [0],[1] - горизонтальные углы, [2],[3] - вертикальные углы )</param> 
        /// <param name="qpos">true- проверка на неотрицательные широты. Для вертикалей.</param> 
        public static List<double[]> SplitVert(double[][] _areas, bool qpos)
        {
            List<double[]> res = new List<double[]>();
            foreach (double[] area in _areas)
            {
                double a0 = area[0], a1 = Math.Max(area[1], MyMath.Fraction(area[1], a0, 360.0));
                double a2 = area[2], a3 = area[3];

                // раскладываю по диапазонам (-180, 180]
                double subt = Math.Round(a2 / 360.0) * 360.0;
                a2 -= subt; a3 -= subt;

                // A range that crosses 0 is split there: -10..40 becomes -10..0 and 0..40.
                if (a2 < 0 && a3 > 0)
                {
                    addArea(res, a0, a1, a2, 0, qpos);
                    a2 = 0;
                }
                // A range past 180 is split, and the rest is wrapped to negative angles: 150..200
                // becomes 150..180 and -180..-160.
                if (a3 > 180)
                {
                    addArea(res, a0, a1, a2, 180, qpos);
                    a2 = -180;
                    a3 -= 360;
                }
                addArea(res, a0, a1, a2, Math.Min(a3, 180), qpos);
            }
            if (res.Count == 0) return res;

            return res;
        }
        private static void addArea(List<double[]> res, double a0, double a1, double a2, double a3, bool qpos)
        {
            // With qpos, a piece whose midpoint is negative is moved up 360, so -180..-160 becomes
            // 180..200.
            double d = (qpos && (a2 + a3 < 0)) ? 360 : 0;
            // Pieces 0.01 degree wide or less are dropped, including the zero-width pieces left by
            // the splits.
            if (a3 - a2 > 0.01) res.Add(new double[] { a0, a1, a2 + d, a3 + d });
        }

        /// <summary>
        /// Минимизация разрывов углового покрытия прямоугольников, углов разделения 
        /// прямоугольников и углового порядка прямоугольников (нормализация положения прямоугольников в кольце).
        /// Необходимо найти угол покрытия для прямоугольников с наименьшим количеством разрывов.
        /// 1. Перебираем угловое положение прямогугольников, отсчитывая от самого левого угла прямоугольника.
        /// 2. Для конкретного углового положения, находим сумму всех разрывов относительно всей сферы, а также, напоследок,
        /// суммируем угол разделения прямоугольников по линии окрытия. 
        /// 3. Выбираем положение, при котором угловое покрытие прямоугольников является минимальным.
        /// 4. После выбора положения, смещаем прямоугольник к неотрицательным углам относительно сферы.
        /// </summary>
        private static void ImproveArray(List<double[]> _Areas)
        {    // нужно упорядочить область по 0-360
            //supposed that _Areas.m_Areas lies in interval [-360,360];

            const double eps = 0.1;
            // Tries each rectangle's left edge as the ring start and keeps the start with the
            // smallest total extent of merged runs. Near-ties within eps are decided by the
            // smaller total of MyMath.RFraction-reduced gaps between runs.
            double res = 0;
            double min = Double.MaxValue, minfrag = Double.MaxValue;
            foreach (double[] test in _Areas)
            {
                double dd = test[0];
                // смещаю все прямоугольники
                List<double[]> tt = new List<double[]>();
                foreach (double[] area in _Areas)
                {
                    // t0 is a whole number of turns, so area[0] - t0 lies in [dd, dd + 360).
                    double t0 = Math.Floor((area[0] - dd) / 360) * 360;
                    tt.Add(new double[] { area[0] - t0, area[1] - t0, area[2], area[3] });
                }
                tt.Sort((a, b) => a[0].CompareTo(b[0]));

                double p0 = tt[0][0];
                double c = p0;
                double sum = 0;                 // сумма разрывов в углах
                double fragsum = 0;             // сумма углов разделения прямоугольников

                foreach (double[] x in tt)
                {
                    double p1 = x[0], p2 = x[1];
                    if (p1 > c)
                    {
                        sum += (c - p0);
                        fragsum += Math.Abs(MyMath.RFraction(p1 - c, 360));
                        p0 = p1; c = p2;
                    }
                    else c = Math.Max(p2, c);
                }
                sum += (c - p0);
                // выбираем угол с минимальными разрывами
                if ((sum < min - eps)
                    || ((sum < min + eps) && (fragsum < minfrag)))
                {
                    res = dd; min = sum; minfrag = fragsum;
                }

            }

            // Смещаем к неотрицательным значениям
            {
                // Keeps res + min + minfrag within 7 * 360 by taking whole turns off res.
                double gap = res + min + minfrag;
                if (gap > 7 * 360)
                    res -= Math.Ceiling((gap - 7 * 360) / 360) * 360;
                foreach (double[] x in _Areas)
                {
                    // Only the horizontal pair moves, by whole turns, so each left edge lies in
                    // [res, res + 360).
                    double t0 = Math.Floor((x[0] - res) / 360) * 360;
                    x[0] -= t0; x[1] -= t0;
                }
            }
        }

        public SphericalAreas(double _hmin, double _hmax)
        {
            Init(_hmin, _hmax);
        }
        public void Init(double _hmin, double _hmax)
        {
            // The default is vertical 0..179.999 on both mirror sides.
            Init(_hmin, _hmax, 0, 179.999, 3);
        }
        public void Init(double _hmin, double _hmax, int _mask)
        {
            Init(_hmin, _hmax, 0, 179.999, _mask);
        }
        public SphericalAreas(double _hmin, double _hmax, double _vmin, double _vmax, int _mask)
        {
            Init(_hmin, _hmax, _vmin, _vmax, _mask);
        }
        /// <summary>
        /// Задание области по горизонтальному и вертикальному диапазону
        /// </summary>
        /// <param name="_mask">Маска используемых сторон зеркала: 1-только front, 2-только Back, 3-обе стороны (Front + Back)</param>
        public void Init(double _hmin, double _hmax, double _vmin, double _vmax, int _mask)
        {
            int bmask = 1 | 2;
            // Bits other than 1 and 2 are discarded.
            _mask &= bmask;
            int ct = _mask == bmask ? 2 : 1;

            double[][] tmpArea = new double[ct][];
            if ((_mask & 1) != 0) tmpArea[0] = new double[] { _hmin, _hmax, _vmin, _vmax };
            // The back side mirrors the vertical range to negative angles and takes the last slot,
            // so with both sides the front is [0] and the back is [1].
            if ((_mask & 2) != 0) tmpArea[ct - 1] = new double[] { _hmin, _hmax, -_vmax, -_vmin };
            Init(tmpArea);
        }

        /// <summary>
        /// Определение угловых размеров, получение граничных углов прямоугольников + определение режима панорамного сканирования.
        /// </summary>
        /// <param name="mAreas"></param>
        /// <param name="_bottom">Граничный Левый угол</param>
        /// <param name="_top">Граничный Правый угол</param>
        public static int GetMirrorRange(List<double[]> mAreas, out double _bottom, out double _top)
        {
            // These start values let any rectangle narrow them. An empty list returns 180, 0 and
            // mask 0.
            _bottom = 180;
            _top = 0;
            int mask = 0;

            foreach (double[] r in mAreas)
            {
                _bottom = Math.Min(_bottom, GetBottom(r));
                _top = Math.Max(_top, GetTop(r));
                double s = r[2] + r[3];
                // s is twice the vertical midpoint. Below 0 or above 360 counts as MIRROR_BACK,
                // otherwise MIRROR_FRONT.
                mask |= ((s < 0) || (s > 360)) ? 2 : 1;
            }
            return mask;
        }

        /// <summary>
        /// Определение начального и конечного угла сдвига зеркала.
        /// </summary>
        /// <param name="mPanSegs"></param>
        public static void GetPanRange(List<double[]> mPanSegs, out double _start, out double _end)
        {
            if (mPanSegs.Count == 0) { _start = _end = 0; return; }
            // Relies on segments sorted by start, as Init builds them.
            _start = mPanSegs[0][0];
            _end = mPanSegs.Last()[1];
        }

        /// <summary>
        /// Later segments are widened by _hborder on both sides; the first start is kept as is.
        /// Neighbours are merged unless the widened gap exceeds _limgap. For example, border 5 and
        /// limgap 10 turn [0,30] and [50,80] into [0,85], with _glueWarning set because 45 &gt; 35.
        /// </summary>
        public static List<double[]> GetPanSegments(List<double[]> mPanSegs, double _hborder, double _limgap, out bool _glueWarning)
        {
            List<double[]> res = new List<double[]>();
            bool bflag = false;
            _glueWarning = false;
            double startant = 0, endant = 0;
            foreach (double[] pan in mPanSegs)
            {
                if (!bflag)
                {
                    startant = pan[0];
                    endant = pan[1] + _hborder;
                    bflag = true;
                }
                else
                {
                    double nowstart = pan[0] - _hborder;
                    if (nowstart > endant + _limgap)
                    {
                        res.Add(new double[] { startant, endant });
                        startant = nowstart;
                    }
                    else if (nowstart > endant)
                        _glueWarning = true;
                    endant = pan[1] + _hborder;
                }
            }
            if (bflag) res.Add(new double[] { startant, endant });
            return res;
        }

        public static double GetTotalPanAngle(List<double[]> mPanSegs)
        {
            double s = 0;
            foreach (var x in mPanSegs) s += x[1] - x[0];
            return s;
        }

        private static double GetBottom(double[] x)
        {
            double x0 = MyMath.RFraction(x[2], 360.0);
            double x1 = MyMath.RFraction(x[3], 360.0);
            return Math.Min(Math.Abs(x0), Math.Abs(x1));
        }
        private static double GetTop(double[] x)
        {
            double x0 = MyMath.RFraction(x[2], 360.0);
            double x1 = MyMath.RFraction(x[3], 360.0);
            return Math.Max(Math.Abs(x0), Math.Abs(x1));
        }



        /// <summary>
        /// Вычисление площади углового покрытия прямоугольников по формулам.
        /// </summary>
        /// <param name="mAreas">Ссылка на рабочую область.</param>
        /// <returns></returns>
        public static double GetTotalArea(SphericalAreas mAreas, double _vborder, double _markerlimit)
        {
            // Square degrees: the pan angle times a band of 2 * _markerlimit, plus each
            // rectangle's width times its vertical extent widened by _vborder and clipped to
            // [_markerlimit, 180].
            double s = GetTotalPanAngle(mAreas.m_PanSegs) * 2 * _markerlimit;
            foreach (double[] r in mAreas.m_Areas)
            {
                double b = Math.Max(_markerlimit, GetBottom(r) - _vborder);
                double t = Math.Min(180, GetTop(r) + _vborder);

                // Производим расчет углового покрытия
                s += Math.Max(0, t - b) * (r[1] - r[0]);
            };
            return s;
        }

        public IEnumerable<double[]> ScanRectangles()
        {
            return m_Areas;
        }
        public double[][] GetRectangles()
        {
            return m_Areas.ToArray();
        }
        /// <summary>
        /// Преобразуем прямоугольники в строку с разделителями.
        /// </summary>
        /// <param name="_areas"></param>
        /// <returns></returns>
        public static string ToString(IEnumerable<double[]> _areas, string _form)
        {
            // All values of all rectangles are joined by ';' with no separator between rectangles.
            // Parse splits them back into groups of four.
            string str = "";
            foreach (double[] xyzh in _areas)
                foreach (double v in xyzh)
                {
                    double vv = (double)v;
                    str += ";" + InvDouble.toString(vv, _form);
                }
            if (str != "") return str.Substring(1);
            else return "";
        }
        /// <summary>
        /// Парсинг строки в прямоугольники 
        /// </summary>
        /// <param name="_str"></param>
        public static double[][] Parse(string _str)
        {
            // ':' and ';' are separators, and ',' is one only when no ';' is present. Two values
            // give one rectangle with vertical 45..315; otherwise values beyond the last full
            // group of four are ignored.
            if (_str.Contains(':')) _str = _str.Replace(':', ';');
            else if (_str.Contains(';') == false) _str = _str.Replace(',', ';');
            string[] strarray = _str.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            double[] parray = Array.ConvertAll<string, double>(strarray, InvDouble.Parse);

            if (strarray.Length == 2)
            {
                double[] v = new double[] { parray[0], parray[1], 45, 315 };
                return new double[][] { v };
            }
            int n = strarray.Length / 4;
            double[][] res = new double[n][];
            for (int i = 0; i < n; ++i)
                res[i] = new double[] { parray[i * 4], parray[i * 4 + 1], parray[i * 4 + 2], parray[i * 4 + 3] };
            return res;
        }


        public List<double[]> m_Areas;                   // Массив массивов прямоугольников.
        public List<double[]> m_PanSegs;                 // Массив массивов углов разделения зеркала, при сканировании.

        // Определение режима панорамного сканирования до (<180) и после (>180) текущего радиуса.
        public const int MIRROR_FRONT = 1;
        public const int MIRROR_BACK = 2;

        private static Comparison<double[]> ae;
        private static Comparison<double[]> af;

    };
}
