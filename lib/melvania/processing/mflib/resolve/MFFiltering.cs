/*
 * Filters a stream of resolved-point lines before passing them on to downstream processors.
 * Process clips each incoming line to the window set by SetAngles, corrects its distance and AX,
 * and stores it in a small line buffer. Each new line triggers amplitude, distance and mask flags
 * on itself, jump and slope checks on the line before it, optional crack marking, and
 * connected-area labelling a few lines behind. When the buffer is full, FlushLine applies the
 * minimum-area test to the oldest line, counts its flag bits and hands it to every added
 * processor.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.scan;

using melvania.processing.mflib.common;
using melvania.CorrLib;
using melvania.processing.mflib.work;

namespace melvania.processing.mflib.resolve {
    public class MFFiltering:MFProcessResolvedPoints {
        /// <summary>
        /// Distance jump between neighbouring points above which SetAngleFilters marks a break; it
        /// is static, so every instance shares it.
        /// </summary>
        public static double DL_Max = 1500000;
        /// <summary>
        /// Field initializers have already run, so the buffers get the default m_nline of 20 lines,
        /// and the area pool starts with 5000 slots chained into a free list.
        /// </summary>
        public MFFiltering () {
            m_parm = new SysaVio.ProjectFiltersParameters ();
            m_proc = new MFProcessResolvedPoints[0];
            m_pts = new MFResolvedPtsLine[m_nline];
            map = new int[m_nline][];
            m_curline = 0;
            m_lastsmall = -1;
            // Areas
            _narea = 5000;
            SArea = new double[_narea];
            NpArea = new int[_narea];
            AreaMap = new int[_narea];
            _freearea = 0;
            for (int i = 0; i < _narea; i++) {
                // A free slot stores the bitwise complement of the next free index, so free
                // entries are negative and live parent links are not; slot 0 holds ~1 = -2.
                AreaMap[i] = ~(i + 1);
            }
            // The last slot holds 0, whose complement -1 ends the list; GetNewArea grows the pool
            // when it reaches that.
            AreaMap[_narea - 1] = 0;
            // One counter per flag bit position, filled by FlushLine.
            Stat = new int[MFMakePictureParams.BitMasks.Length];
        }
        /// <summary>
        /// Grows the area pool by half, e.g. from 5000 to 7500 slots, copying live data and
        /// chaining the new slots as the whole free list. GetNewArea calls it only once the free
        /// list is empty, so resetting the head loses no free slot.
        /// </summary>
        public void expand () {
            int new_size = (int)(_narea * 1.5), i;
            double[] narea = new double[new_size];
            int[] np = new int[new_size], am = new int[new_size];
            for (i = 0; i < _narea; i++) {
                narea[i] =SArea[i];
                np[i] = NpArea[i];
                am[i] = AreaMap[i];
            }
            for (i = _narea; i < new_size; i++) {
                am[i] = ~(i + 1);
            }
            am[new_size - 1] = 0;
            _freearea = _narea;
            SArea = narea;
            NpArea = np;
            AreaMap = am;
            _narea = new_size;
        }
        /// <summary>
        /// FlushLine, DoClose and Abort visit the processors in the order they were added.
        /// </summary>
        public void AddProcessor (MFProcessResolvedPoints _proc) {
            int lp = m_proc.Length;
            MFProcessResolvedPoints[] rpt = new MFProcessResolvedPoints[lp + 1];
            for (int i = 0; i < lp; i++) {
                rpt[i] = m_proc[i];
            }
            rpt[lp] = _proc;
            m_proc = rpt;
        }
        /// <summary>
        /// A null argument falls back to default filter settings. It resets m_sres to 1 and sets
        /// m_wgap, which SetSRes reads, so SetSRes must be called afterwards.
        /// </summary>
        public void SetParams (MFFiltersExt parm, RayInfoEx conf) {
            if (parm == null) parm = new MFFiltersExt ();
            m_parm = parm.Filters;
            m_dcorr = parm.DCorr;
            m_invairrefr = 1 / parm.AirRefr;
            m_dAX = MyMath.IRound (parm.DAX * 207.1261234567901);
            m_userCS = parm.UserMaskCS;
            m_userMask = parm.UserMask;
            m_expressCS = parm.ExpressMaskCS;
            m_expressMask = parm.ExpressMask;
            m_wgap = m_parm.GapWidth * 207.1261234567901 * 60.0;
            m_sres = 1;
            // The amplitude corrector is fetched only when amplitude adjustment is enabled;
            // otherwise no correction is applied.
            m_ampcorr = parm.AAdj ? conf.GetAmpCorrector () : null;
        }
        /// <summary>
        /// Turns the gap width into half-widths counted in points: m_wgap 600, hres 100 and vres 50
        /// give m_hgap 3 and m_vgap 6. A gap narrower than the larger resolution sets WideCracks
        /// and turns gap marking off; no gap at all clears WideCracks.
        /// </summary>
        public void SetSRes (double hres, double vres) {
            m_hres = hres;
            m_vres = vres;
            m_sres = hres * vres * MyMath.sqr (8.046627044677734e-05);
            if (m_wgap == 0) {
                WideCracks = false;
            }  else if(m_wgap < Math.Max( hres, vres)) {
                WideCracks = true;
                m_wgap = 0;
            } else {
                m_hgap = m_wgap / hres/2;
                m_vgap = m_wgap / vres/2;
            }
            // SetGap reaches back about m_hgap lines, so a wide gap needs a longer buffer than the
            // default; replacing the arrays drops any lines already buffered.
            if (m_hgap > 10) {
                m_nline = (int)m_hgap + 10;
                m_pts = new MFResolvedPtsLine[m_nline];
                map = new int[m_nline][];
            }
        }
        /// <summary>
        /// Lines that miss the window are dropped. Once data is buffered, a line lying wholly past
        /// the window's far edge ends the stream.
        /// </summary>
        public override void Process (MFResolvedPtsLine pts) {
            if (IsComplete) return;
            int n = pts.LPts;
            MFResolvedPoint[] aline = pts.Points;
            // Unsigned differences keep the window width and the AY offsets right across integer
            // wrap-around; a point before Angles[0] turns into a very large value.
            double da = (uint)(Angles[3] - Angles[2]);
            double x = Angles[2] - pts.X0;
            // Column range with one column of margin before and two after: Angles[2] = 1000, X0 =
            // 0, DX = 100 and a width of 500 give i = 9 and j = 17.
            int i = MyMath.IRound (x / pts.DX) - 1, n0;
            int j = MyMath.IRound ((x + da) / pts.DX) + 2;
            if (i < 0) i = 0;
            if (j >= n) j = n;
            bool el0 = false;
            uint y0 = (uint)(Angles[1] - Angles[0]);
            bool el = true, hasY = false;
            uint min_y = 2147483648;
            for (n0 = i; n0 < j; n0++) {
                if (aline[n0].Amp != 0 && aline[n0].AY != 0) {
                    uint y = (uint)(aline[n0].AY - Angles[0]);
                    min_y = Math.Min (min_y, y);
                    if (y < y0)
                        el0 = true;
                    // el stays true only if every valid point is at least 1000000 units beyond the
                    // window end and below y0/2 + 2^31, the range that holds points before the
                    // start.
                    if (y < y0 + 1000000u || y > y0 / 2 + 0x80000000) el = false;
                    hasY = true;
                }
            }
            // No valid point falls inside the Y range, so nothing is buffered. EndProcess runs
            // only when lines are already buffered, at least one point had a position, and all
            // such points lie past the end.
            if (!el0) {
                if (m_curline > 0) {
                    if (el) {
                        if(hasY)
                        EndProcess ();
                    }
                }
                return;
            }
            n = j - i;
            // Per-line arrays are reused and replaced only when too short, since FlushLine
            // recycles them to the end of the buffer.
            if (map[m_curline] == null || map[m_curline].Length < n) {
                map[m_curline] = new int[n];
            }
            if (m_pts[m_curline] == null) {
                m_pts[m_curline] = new MFResolvedPtsLine (n, pts.X0, pts.DX);
            } else {
                m_pts[m_curline].Realloc (n, pts.X0, pts.DX);
            }
            MFResolvedPoint[] rp = m_pts[m_curline].Points;
            for (int ix = 0; ix < n; ix++) {
                rp[ix] = aline[ix + i];
                // Divides by the air refraction index and adds the distance correction: 1000270
                // with AirRefr 1.00027 and DCorr 0 becomes 1000000.
                rp[ix].Dist = MyMath.IRound (rp[ix].Dist * m_invairrefr + m_dcorr);
                rp[ix].AX += m_dAX;
            }
            // Order matters: the new line gets its own flags first, then SetAngleFilters judges
            // the previous line against it.
            SetAmpDistFilters ();
            SetAngleFilters ();

            m_curline++;
            // The buffer is full, so the oldest line is emitted; EndProcess follows once every
            // downstream processor is complete.
            if (m_curline == m_nline) {
                if (FlushLine ()) EndProcess ();
            }
        }
        /// <summary>
        /// Sets threshold and mask bits on the newest line's Ready points; points without Ready are
        /// left untouched.
        /// </summary>
        private void SetAmpDistFilters () {
            MFResolvedPtsLine pts = m_pts[m_curline];
            MFResolvedPoint[] aline = pts.Points;
            int n = pts.LPts;
            for (int ix = 0; ix < n; ix++) {
                int flag = aline[ix].Flag;
                if ((flag & MFResolvedPoint.Ready) != 0) {
                    // The amplitude tested against AMin and AMax is read before the corrector
                    // rewrites Amp, so thresholds apply to the raw value: 32768 gives 0.5.
                    double amp = (double)aline[ix].Amp / 65536.0;
                    if (m_ampcorr != null)
                        aline[ix].Amp = m_ampcorr.GetAdjustedAmplitude (aline[ix].Dist, aline[ix].Amp);

                    double dist = aline[ix].Dist; // maybe no care about dist across B-wave
                    if (amp < m_parm.AMin) flag |= MFResolvedPoint.AMinFilter;
                    if (amp > m_parm.AMax) flag |= MFResolvedPoint.AMaxFilter;
                    if (dist < m_parm.DMin) flag |= MFResolvedPoint.DMinFilter;
                    if (dist > m_parm.DMax) flag |= MFResolvedPoint.DMaxFilter;
                    if (m_userMask != null) {
                        int xx, yy;
                        bool isIn = m_userCS.GetXYUnit (aline[ix].AY, aline[ix].AX, out xx, out yy);
                        if (isIn && m_userMask[xx, yy]) {
                            flag |= MFResolvedPoint.UserMask;
                        }
                    }
                    if (m_expressMask != null) {
                        int xx, yy;
                        bool isIn = m_expressCS.GetXYUnit (aline[ix].AY, aline[ix].AX, out xx, out yy);
                        // A point outside the express grid or on a set cell is wiped; with flag 0,
                        // AddExportMask sees no Ready bit and returns only FilteredP.
                        if (!isIn || m_expressMask[xx, yy]) {
                            aline[ix].Amp = 0;
                            aline[ix].Dist = 0;
                            flag = 0;
                        }
                    }
                    flag = AddExportMask (flag, m_parm);
                    aline[ix].Flag = flag;
                }
            }
        }
        /// <summary>
        /// Judges the middle line m_curline-1 against its left and right neighbours, the newer line
        /// and the line before it, matching columns by index. A distance jump above DL_Max sets bit
        /// 16 on the point (break to the left) or bit 8 on the newer point (break between lines).
        /// It also sets bit 2048 on the weaker point of the pair, or on both when WideCracks is
        /// set. Bit 8192 marks a distance change steeper than the incidence angle allows over an
        /// angle step larger than MinStep.
        /// </summary>
        private void SetAngleFilters () {
            if (m_curline == 0) return;
            MFResolvedPtsLine pts1 = m_curline == 1?null:m_pts[m_curline - 2];
            MFResolvedPtsLine pts0 = m_pts[m_curline - 1];
            MFResolvedPtsLine pts = m_pts[m_curline];
            MFResolvedPoint[] aline1 = pts1 == null? null : pts1.Points;
            MFResolvedPoint[] aline0 = pts0.Points;
            MFResolvedPoint[] aline = pts.Points;
            int n = pts0.LPts;
            // Angle control
            double step = 2.3406689268274554e-08;
            // The allowed change is epp times the angle step. With IncidenceAngle 45, dist 1000000
            // and dx 4096, the threshold is about 1000000 × 2.34e-8 × 4096 ≈ 95.9.
            double k = Math.Tan ((90 - m_parm.IncidenceAngle) * Math.PI / 180) * step;
            for (int ix = 0; ix < n; ix++) {
                if ((aline0[ix].Flag & MFResolvedPoint.Ready) != 0) {
                    double dist = aline0[ix].Dist;
                    double epp = dist * k;
                    bool setFilter = false;
                    int x0 = aline0[ix].AX;
                    int y0 = aline0[ix].AY;
                    if (ix > 0 && (aline0[ix - 1].Flag & MFResolvedPoint.Ready) != 0) {
                        double dr = Math.Abs (aline0[ix - 1].Dist - dist);
                        if (dr > DL_Max) {
                            if (WideCracks) {
                                aline0[ix].Flag |= 2048;
                                aline0[ix - 1].Flag |= 2048;
                            } else if (aline0[ix].Amp < aline0[ix - 1].Amp) {
                                aline0[ix].Flag |= 2048;
                            } else {
                                aline0[ix - 1].Flag |= 2048;
                            }
                            aline0[ix].Flag |= 16;
                        }
                        int dx = MyMath.IAbs (aline0[ix - 1].AX - x0);
                        if (dx > MinStep && dr > epp * dx) setFilter = true;
                    }
                    // Bit 8 lands on the newer line's point, which SetSmallAreas and SetGap later
                    // read as a break with the line above it.
                    if ((aline[ix].Flag & MFResolvedPoint.Ready) != 0) {
                        double dr = Math.Abs (aline[ix].Dist - dist);
                        if (dr > DL_Max) {
                            if (WideCracks) {
                                aline0[ix].Flag |= 2048;
                                aline[ix].Flag |= 2048;
                            } else if (aline0[ix].Amp < aline[ix].Amp) {
                                aline0[ix].Flag |= 2048;
                            } else {
                                aline[ix].Flag |= 2048;
                            }
                            aline[ix].Flag |= 8;
                        }
                        if (!setFilter) {
                            int dy = MyMath.IAbs (aline[ix].AY - y0);
                            if (dy > MinStep && dr > epp * dy) setFilter = true;
                        }
                    }
                    if (!setFilter && ix < n - 1 && (aline0[ix + 1].Flag & MFResolvedPoint.Ready) != 0) {
                        double dr = Math.Abs (aline0[ix + 1].Dist - dist);
                        int dx = MyMath.IAbs (aline0[ix + 1].AX - x0);
                        if (dx > MinStep && dr > epp * dx) setFilter = true;
                    }
                    if (!setFilter && aline1!=null && (aline1[ix].Flag & MFResolvedPoint.Ready) != 0) {
                        double dr = Math.Abs (aline1[ix].Dist - dist);
                        if (!setFilter) {
                            int dy = MyMath.IAbs (aline1[ix].AY - y0);
                            if (dy > MinStep && dr > epp * dy) setFilter = true;
                        }
                    }
                    if (setFilter) {
                        aline0[ix].Flag |= 8192;
                    }
                }
            }
            // Area labels wait until no later step can change a line's flags. SetGap reaches back
            // fewer than m_hgap + 0.5 lines, so line m_curline - round(m_hgap) gets no further
            // crack marks and is labelled now. Without gap marking, the line just judged is
            // already final.
            if (m_wgap != 0) {
                SetGap (m_curline);
                SetSmallAreas (m_curline - (int)( m_hgap+.5));
            } else SetSmallAreas (m_curline - 1);
        }
        /// <summary>
        /// Labels the exported points of line p into connected areas with a union-find over
        /// AreaMap. A point joins its left neighbour unless it has bit 16, and the point above
        /// unless it has bit 8; different roots are merged. Each point adds |sin(AX)| to its area's
        /// sum and one to the count of the slot stored in map. Each line is labelled once, in
        /// order, as tracked by m_lastsmall.
        /// </summary>
        private void SetSmallAreas (int p) {
            if (p < 0 || p <= m_lastsmall) return;
            m_lastsmall = p;
            int[] map = this.map[p];
            int[] map0 = p==0?null:this.map[p - 1];
            MFResolvedPtsLine pts = m_pts[p];
            MFResolvedPtsLine pts0 = p == 0 ? null : m_pts[p-1];
            MFResolvedPoint[] aline = pts.Points;
            MFResolvedPoint[] aline0 = p == 0 ? null : pts0.Points;
            int n = pts.LPts;
            for (int ix = 0; ix < n; ix++) {
                int flag = aline[ix].Flag;
                // Export state is recomputed because SetAngleFilters and SetGap may have added
                // bits since SetAmpDistFilters ran.
                flag = AddExportMask (flag, m_parm);
                aline[ix].Flag = flag;
                if ((flag & MFResolvedPoint.FilteredP) != 0) {
                    map[ix] = -1;
                } else {
                    int ar = -1;
                    if (ix > 0 && (flag & 16) == 0 && map[ix - 1] >= 0) {
                        ar = RefArea (map[ix - 1]);
                    }
                    int ar1 = -1;
                    if (map0 != null && (flag & 8) == 0 && map0[ix] >= 0) {
                        ar1 = RefArea (map0[ix]);
                    }
                    if (ar < 0) {
                        ar = ar1;
                    } else if (ar1 >= 0 && ar != ar1) CombineAreas (ar, ar1);
                    if (ar < 0) {
                        ar = GetNewArea ();
                    }
                    map[ix] = ar;
                    AddPointToArea (ar, Math.Abs(MyMath.SinFromUnits(aline[ix].AX)) );
                }
            }
        }
        /// <summary>
        /// Marks CrackFlag around distance breaks within an elliptical window reaching m_hgap lines
        /// back and m_vgap columns either side. A Ready point with bit 8 spreads CrackFlag to Ready
        /// points in its window, and a point picks up CrackFlag itself when the line below a window
        /// line carries bit 8 there. The second scan does the same for bit 16, checking the next
        /// column.
        /// </summary>
        private void SetGap(int p) {
            MFResolvedPoint[] aline = m_pts[p].Points;
            int n = m_pts[p].LPts;
            for (int ix = 0; ix < n; ix++) {
                int flag = aline[ix].Flag;
                if ((flag & MFResolvedPoint.Ready) != 0) {
                    bool _midangle = (flag & 8) != 0;
                    for (int iy = 0; iy <= p && iy < (m_hgap+.5); iy++) {
                        int pp = p - iy;
                        // Half-width per line offset: with m_hgap 3 and m_vgap 6, iy = 0 gives
                        // sqrt(9 − 0.25) / 3 × 6 ≈ 5.9, so h = 5; iy = 3 gives h = 3.
                        int h = (int)(Math.Sqrt (m_hgap*m_hgap - (iy - .5) * (iy - .5))/m_hgap*m_vgap);
                        for (int ix1 = ix - h; ix1 <= ix + h; ix1++) {
                            if (ix1 >= 0 && ix1 < n) {
                                if (_midangle && (m_pts[pp].Points[ix1].Flag & MFResolvedPoint.Ready) != 0) {
                                    m_pts[pp].Points[ix1].Flag |= MFResolvedPoint.CrackFlag;
                                }
                                if (iy!=0 && (m_pts[pp+1].Points[ix1].Flag & MFResolvedPoint.Ready) != 0 &&
                                        (m_pts[pp+1].Points[ix1].Flag & 8) != 0) {
                                    flag |= MFResolvedPoint.CrackFlag;
                                }
                            }
                        }
                    }
                    _midangle = (flag & 16) != 0;
                    for (int iy = 0; iy < p && iy < m_hgap; iy++) {
                        int pp = p - iy;
                        // This scan rounds instead of truncating and uses no half-line offset, so
                        // iy = 0 gives h = 6 for the same values.
                        int h = (int)(Math.Sqrt (m_hgap * m_hgap - iy * iy) / m_hgap * m_vgap+.5);
                        for (int ix1 = ix - h; ix1 < ix + h; ix1++) {
                            if (ix1 >= 0 && ix1 < n) {
                                if (_midangle && ix1 != ix+h && (m_pts[pp].Points[ix1].Flag & MFResolvedPoint.Ready) != 0) {
                                    m_pts[pp].Points[ix1].Flag |= MFResolvedPoint.CrackFlag;
                                }
                                if (ix1 != n - 1 && (m_pts[pp].Points[ix1+1].Flag & MFResolvedPoint.Ready) != 0 &&
                                    (m_pts[pp].Points[ix1+1].Flag & 16) != 0) {
                                    flag |= MFResolvedPoint.CrackFlag;
                                }
                            }
                        }
                    }
                    aline[ix].Flag = flag;
                }
            }
        }
        /// <summary>
        /// Pops the head of the free list, growing the pool first when the list is empty, and makes
        /// the slot its own root with zero count and sum.
        /// </summary>
        private int GetNewArea () {
            if (_freearea < 0) expand ();
            int area = _freearea;
            _freearea = ~AreaMap[area];
            AreaMap[area] = area;
            NpArea[area] = 0;
            SArea[area] = 0;
            return area;
        }
        private void AddPointToArea (int ar, double cf) {
            NpArea[ar]++;
            SArea[ar] += cf;
        }
        /// <summary>
        /// Finds the root of x, points x straight at the root on the way back, and moves any sum
        /// still held by x into the root. A negative entry marks a slot on the free list and
        /// throws. When x's parent already is the root, nothing changes.
        /// </summary>
        private int RefArea (int x) {
            int y = AreaMap[x];
            if (y < 0) throw new Exception ("Reference to free block");
            if (y == x) return x;
            int root = RefArea (y);
            if (root == y) return y;
            if (SArea[x] != 0) {
                SArea[root] += SArea[x];
                SArea[x] = 0;
            }
            return AreaMap[x] = root;
        }
        /// <summary>
        /// Hangs root s under m and moves its sum; point counts stay with their own slots because
        /// they count map references.
        /// </summary>
        void CombineAreas (int m, int s) {
            SArea[m] += SArea[s];
            SArea[s] = 0;
            AreaMap[s] = m;
        }
        /// <summary>
        /// Drops one map reference to slot s; at zero the slot is pushed onto the free list as the
        /// complement of the old head.
        /// </summary>
        void RemovePointFromArea (int s) {
            if (--NpArea[s] == 0) {
                AreaMap[s] = ~_freearea;
                _freearea = s;
            }
        }
        public override void DoClose () {
            // Labels any lines not yet labelled, then flushes every buffered line and tells every
            // processor to end.
            while (m_lastsmall < m_curline - 1) {
                SetSmallAreas (m_lastsmall + 1);
            }
            while (m_curline > 0) {
                // FlushLine returns true once every processor is complete, which stops flushing
                // early.
                if (FlushLine ()) break;
            }
            foreach (MFProcessResolvedPoints p in m_proc) {
                p.EndProcess ();
            }
        }

        /// <summary>
        /// Emits the oldest buffered line. First, each labelled point in it releases its area
        /// reference and is marked SmallArea when its area's sum is below MinArea / m_sres; it is
        /// also marked FilteredP when UseMinArea is set. The sum covers every line labelled so far.
        /// With only one line left, the area test is skipped.
        /// </summary>
        public bool FlushLine() {
            if (m_curline == 0) return false;
            MFResolvedPtsLine pts = m_pts[0];
            int l = pts.LPts;
            MFResolvedPoint[] aline = pts.Points;
            int[] lmap = this.map[0];
            if (m_curline != 1) {
                double minarea = m_parm.MinArea / m_sres;
                for (int ix = 0; ix < l; ix++) {
                    if ((aline[ix].Flag & MFResolvedPoint.SmallArea) != 0) continue;
                    else {
                        int a = lmap[ix];
                        if (a < 0) continue;
                        int flag = aline[ix].Flag;
                        // A labelled point must still be exported, since filtered points get the
                        // map entry -1.
                        if ((flag & MFResolvedPoint.FilteredP) != 0) throw new Exception ("Attempt to set SmallArea to Non-export point");
                        double area = SArea[RefArea (a)];
                        RemovePointFromArea (a);
                        if (area < minarea) {
                            aline[ix].Flag |= MFResolvedPoint.SmallArea;
                            if (m_parm.UseMinArea) aline[ix].Flag |= MFResolvedPoint.FilteredP;
                        }
                    }
                }
            }
            // Shifts the buffer down and puts the emitted line and its map at the end, so the next
            // Process call refills that same object; m_lastsmall moves with the shift.
            for (int i = 1; i < m_curline; i++) {
                m_pts[i-1] = m_pts[i];
                map[i-1] = map[i];
            }
            m_pts[m_curline-1] = pts;
            map[m_curline-1] = lmap;
            m_lastsmall --;
            int ns = Stat.Length;
            // Bit i of each point's flag, lowest first, adds one to Stat[i]; a flag of 5 counts in
            // Stat[0] and Stat[2].
            for (int ix=0; ix<pts.LPts; ix++) {
                int f = pts.Points[ix].Flag;
                for(int i=0; i<ns; i++) {
                    if ((f & 1) != 0) Stat[i]++;
                    f >>= 1;
                }
            }
            foreach(MFProcessResolvedPoints p in m_proc) {
                p.Process(pts);
            }
            m_curline--;
            return MFProcess.IsArrayComplete (m_proc);
        }
        /// <summary>
        /// Returns f with FilteredP set when the point is not Ready, carries bit 64, or carries any
        /// filter bit whose Use switch is on; otherwise returns f with FilteredP cleared. Ready |
        /// DMaxFilter with UseDMax off comes back without FilteredP.
        /// </summary>
        public static int AddExportMask (int f, SysaVio.ProjectFiltersParameters parm) {
            int mask=f | MFResolvedPoint.FilteredP;
            f &= ~MFResolvedPoint.FilteredP;
            if ((f & MFResolvedPoint.Ready) == 0) return mask;
            if (parm.UseAMax && (f & MFResolvedPoint.AMaxFilter) != 0) return mask;
            if (parm.UseAMin && (f & MFResolvedPoint.AMinFilter) != 0) return mask;
            if (parm.UseCtrData && (f & MFResolvedPoint.CorrData) != 0) return mask;// in future
            if (parm.UseDMax && (f & MFResolvedPoint.DMaxFilter) != 0) return mask;
            if (parm.UseDMin && (f & MFResolvedPoint.DMinFilter) != 0) return mask;
            if (parm.UseGaps && (f & MFResolvedPoint.CrackFlag) != 0) return mask;
            if (parm.UseIncAngle && (f & 8192) != 0) return mask;
            if (parm.UseMinArea && (f & MFResolvedPoint.SmallArea) != 0) return mask;
            if (parm.UseUserMask && (f & MFResolvedPoint.UserMask) != 0) return mask;
            if (parm.UseContrAmp && (f & MFResolvedPoint.CorrAmp) != 0) return mask; // in future
            if ((f & 64) != 0) return mask;
            return f;
        }
        /// <summary>
        /// Process reads Angles[0] and Angles[1] as the AY range and Angles[2] and Angles[3] as the
        /// start and end along the line.
        /// </summary>
        public void SetAngles(SphericalArea ar) {
            DebugArea = ar;
            Angles = ar.Units;
        }
        public void SetAngles (int p0, int p1, int p2, int p3) {
            Angles = new int[] { p0, p1, p2, p3 };
        }
        /// <summary>
        /// Clearing m_proc makes later Abort calls do nothing.
        /// </summary>
        public override void Abort() {
            if (m_proc != null) {
                foreach (MFProcessResolvedPoints p in m_proc) {
                    p.Abort();
                }
                m_proc = null;
            }
        }

        /// <summary>
        /// Buffered lines, oldest at index 0; m_curline counts the filled entries.
        /// </summary>
        private MFResolvedPtsLine[] m_pts;
        private SysaVio.ProjectFiltersParameters m_parm;
        private double m_dcorr;
        private int m_dAX;// correction of AX on processing stage which need update main RSP bed
        private IAmpCorrector m_ampcorr;
        private double m_sres, m_hres, m_vres;
        private double m_wgap, m_hgap, m_vgap;

        private MFProcessResolvedPoints[] m_proc;

        // User masks
        private BitMask m_userMask;
        private ScanRect m_userCS;
        private BitMask m_expressMask;
        private ScanRect m_expressCS;

        private int[] Angles;
        private SphericalArea DebugArea;
        private int m_curline;
        /// <summary>
        /// Area slot for each point of each buffered line, or -1 for a filtered point, aligned with
        /// m_pts.
        /// </summary>
        private int[][] map;
        private double[] SArea;
        /// <summary>
        /// Per slot: parent link, or complemented free-list link, and the number of map entries
        /// referring to it.
        /// </summary>
        private int[] AreaMap, NpArea;
        /// <summary>
        /// Head of the area free list, or -1 when the list is empty.
        /// </summary>
        private int _freearea, _narea;
        private double m_invairrefr = 1 / 1.00027;
        // Statistics
        private int[] Stat;
        private bool WideCracks = true;
        private int m_nline = 20;
        /// <summary>
        /// Buffer index of the last line labelled by SetSmallAreas, or -1 for none.
        /// </summary>
        private int m_lastsmall = -1;
        /// <summary>
        /// Neighbour checks for the slope test skip angle steps of this size or less.
        /// </summary>
        private int MinStep = 2048; // Stop Criteria for neigh points
    }
}
