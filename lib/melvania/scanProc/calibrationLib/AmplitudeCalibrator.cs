using System;
using System.Collections.Generic ;
using System.Linq;
using System.IO ;

using melvania.lib.Gen;
using norlania.lib.log;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using norlania.lib.system;
using melvania.CorrLib;
using melvania.processing.mflib;
using melvania.processing.mflib.project;
using melvania.processing.markers;
using melvania.processing.markers.search;
using melvania.processing.markers.align;
using melvania.processing.markers.io;

using MemF = norlania.lib.math.MemF;
using MemS = norlania.lib.math.MemS;
using MemX = norlania.lib.math.MemX<short> ;


namespace melvania.scanProc.calibrationLib
{
    /// <summary>
    /// Calibrates amplitudes with help of the markers photographed on non-uniformly reflective object
    /// </summary>
    internal class AmplitudeCalibrator
    {
        private Calibrator m_calibr;
        private RayInfoEx m_rays;
        private CalibrationParams m_params;
        internal AmplitudeCalibrator(Calibrator _calibr)
        {
            m_calibr = _calibr;
            m_rays = _calibr._MainProj.Conf;
            m_params = _calibr.Params;
        }

        /// <summary>
        /// Reads 3D-markers coordinates, groups them into Base and Poly blocks, and paper compensation parameters
        /// </summary>
        /// <param name="_base">Base points coordinates</param>
        /// <param name="_poly">Poly points coordinates</param>
        /// <param name="PaperComp">Paper compensation parameters</param>
        /// <returns>false if input file is not found or markers are damaged</returns>
        internal bool ReadAmpMarkers(out List<VD3> _base, out List<VD3> _poly, out double[] PaperComp)
        {
            _base = _poly = null;
            PaperComp = null;
            if (m_params.AmpMarkerFileName == null)
                return false;
            List<string> comments;
            bool fake;
            List<MarkerAA> mrks =
                MarkerIO.ReadFile(m_params.AmpMarkerFileName,
                                  1, out fake, out comments);
            if (mrks == null)
                return false;
            // Sorting by name fixes the order of the base points and the polygon vertices, so
            // polygon points must be named in edge order.
            mrks.Sort((p, q) => { return p.Name.CompareTo(q.Name); });
            _base = new List<VD3>();
            _poly = new List<VD3>();
            foreach (MarkerAA mrk in mrks)
            {
                // Names starting with 'P' are polygon vertices; every other name is a base point.
                // An empty name would throw here.
                if (mrk.Name[0] == 'P')
                    _poly.Add(mrk.Point3D);
                else
                    _base.Add(mrk.Point3D);
            }
            foreach (string cmt in comments)
            {
                if (cmt.StartsWith("#PaperCompensation "))
                {
                    List<string> parts = InvDouble.SplitString(cmt, new char[] { ' ' });
                    // Element 0 holds the tag token and stays 0, so coefficients start at index 1.
                    PaperComp = new double[parts.Count];
                    for (int i = 1; i < parts.Count; i++)
                        PaperComp[i] = InvDouble.Parse(parts[i]);
                }
            }
            return true;
        }


        /// <summary>
        /// The program makes new correspondence between base points and points on image, determines effective polygon
        /// and computes amplitude corrections
        /// </summary>
        /// <param name="_outZENDENIX">Out zendenix filename</param>
        /// <returns>Resulting statistics - null if there were problems</returns>
        internal CalibrationAmpStatistics CalibrateAmplitude(string _outZENDENIX)
        {
            string[] ds = m_rays.FreqPasses();
            int n = ds.Length;
            var defl = (SphericalRayDeflector)m_rays.Deflector;
            {
                // scene view
                RSPadCS settmp = m_calibr.CalcExpressView(60);

                // Search all cross-markers first. There must be 12 of them in default calibration case.
                var cmsearch = new CrossMarkerSearch(settmp.RSP);
                List<VD3> Base, Poly;
                double[] PaperComp;
                // Читаем координаты реперов
                if (!ReadAmpMarkers(out Base, out Poly, out PaperComp))
                    return null;
                int nBase = Base.Count;
                // At least 100 candidates are requested, so more than nBase may come back.
                MarkerInPic[] res = cmsearch.FindMarkers(Math.Max(nBase, 100), 7, false,
                    128, 9, 2.5, 1.2, 1.9, 0.85, 0.6, 0.35, 100);
                string l = string.Format("CalibrateAmplitude: {0} markers found", res.Length);
                Console.WriteLine(l);
                LogWin.Default.LogEx.WriteLine(l);
                // Fewer detected markers than base points means the scene cannot be matched.
                if (res.GetLength(0) < nBase)
                    return null;
                // The wide margin makes the trial scene cover an area well beyond the markers.
                SphericalArea Poly1 = GetMarkersBoundBox(res, settmp.CS, 10000000);
                var tmpScene = m_calibr._MainProj.MakeScene(m_calibr._MainScene.Parm, new SphericalArea[] { Poly1 });
                var TrialBuild = tmpScene.TrialBuild(0);
                // The mask bed is created only if missing; BuildPolyMask clears it before use.
                if (TrialBuild.RSP.GetBedBitMask("bMask") == null)
                    TrialBuild.RSP.AddBedB("bMask");
                int[] dCorr;
                double[] pln;
                VD3 avPt;
                Matr outCorr = MarkersCorrespondence(TrialBuild, Base, out dCorr, out pln, out avPt);
                if (outCorr == null)
                    throw new Exception("Failed to find markers correspondence");

                // Returns the unchanged bounding box; the real effect is the polygon mask written
                // into "bMask".
                Poly1 = ProjectPolygonArea(defl, Poly, Poly1, TrialBuild, outCorr, 100);
                CalibrationAmpStatistics res1 = new CalibrationAmpStatistics(n, m_calibr.Params.UseVarAmpStep);

                // Собственно, считаем поправки
                for (int i = 0; i < n; i++)
                {
                    CalibrateAmpCorrBase obj = new CalibrateAmpCorrBase();
                    obj.Init(m_rays, i, dCorr[i], TrialBuild, pln, avPt);
                    var one = obj.CalibrateByOnePlane(Path.GetDirectoryName(_outZENDENIX), m_calibr.Params.UseVarAmpStep, PaperComp);
                    // A null result for a pass is still stored, so res1 keeps one slot per pass.
                    if (one != null)
                        one.FrName = ds[i];
                    res1.SetStat(i, one);
                }
                List<string> files = SaveAmpDependency.SaveAmpDep(m_rays, res1, m_calibr);
                // Find returns null when no ".cor" file is produced, and that null is passed on to
                // ApplyCorr.
                string corrf = files.Find(x => x.EndsWith(".cor"));
                m_calibr.ApplyCorr(corrf, "AmpDependency", _outZENDENIX);
                res1.OutFiles = files;
                return res1;
            }
        }

        #region Helping functions for markers-based calibration

        /// <summary>
        /// Projects the template polygon onto the scene and marks its inside in the "bMask" bed
        /// </summary>
        /// <param name="defl">Deflector arrangement (Mirror geometry, markers template, Correctors, etc)</param>
        /// <param name="PolyCoord">3-vectors of template polygon watch-points</param>
        /// <param name="bbox">Bounding box of template polygon projection</param>
        /// <param name="tb">Target beds of the scene to be fixed (exact contents isn't relevant)</param>
        /// <param name="matr">Aligning matrix for best match of PolyCoord to tb</param>
        /// <param name="npart">Number of parts for each of Poly polygon side</param>
        SphericalArea ProjectPolygonArea(SphericalRayDeflector defl, List<VD3> PolyCoord, SphericalArea bbox, RSPadCS tb, Matr matr, int npart)
        {
            int n = PolyCoord.Count;
            double[,] pt = new double[n * npart, 2];
            int zer = bbox.Left.Units, nyz = bbox.Right.Units;
            // The unsigned shift gives the midpoint even if the span overflows int.
            int xHz = zer + (int)((uint)(nyz - zer) >> 1);

            // Build array of coordinates of "poly" points in beds scale:
            for (int j = 0; j < n; j++)
            {
                // The last vertex connects back to the first, closing the polygon.
                VD3 p1 = PolyCoord[j], p2 = PolyCoord[j == n - 1 ? 0 : j + 1];
                // Split each polygon side into npart equal parts [for i == 0 to npart - 1], and find middle of each part.
                for (int i = 0; i < npart; i++)
                {
                    // Steps from p1 towards p2 in fractions i/npart; for npart = 100, i = 25 gives
                    // 0.75*p1 + 0.25*p2.
                    VD3 px = (p1 * (npart - i) + p2 * i) * (1.0 / npart);
                    VD3 px1 = matr.ApplyInv(ref px);
                    // Find x,y in linear scale:
                    VD3 res = defl.BackCalc1(px1, xHz);
                    // Конвертируем их в пиксели
                    int ix = j * npart + i;
                    pt[ix, 0] = res.X;
                    pt[ix, 1] = res.Y;
                }
            }
            BuildPolyMask(tb, pt);
            return bbox;
        }

        void SmoothBaseCorrections()
        {
            string[] ds = m_rays.FreqPasses();
            int n = ds.Length;
            for (int j = 0; j < n; j++)
            {
                var aCorr = m_rays.Corrector(j).ACorr;
                if (aCorr == null || aCorr.ACorr == null) continue;
                var corr = aCorr.ACorr;
                CalibrateAmpCorrBase.SmoothSpline(corr, 0, corr.Length - 1);
            }
        }

        void BuildPolyMask(RSPadCS tb, double[,] pcoord)
        {
            int nPix = 0;
            int nPts = pcoord.GetLength(0);
            BitMask bm = tb.RSP.GetBedBitMask("bMask");
            bm.AllSame(false);
            MemF AX = (MemF)tb.RSP.GetBedArray("AX");
            MemF AY = (MemF)tb.RSP.GetBedArray("AY");
            for (int iX = 0; iX < bm.NX; iX++)
                for (int iY = 0; iY < bm.NY; iY++)
                {
                    double y = AY[iX, iY] * 8192.0;
                    double x = AX[iX, iY] * 8192.0;
                    // A zero angle pair means no data at that pixel, so the pixel stays outside
                    // the mask.
                    if (y == 0.0 && x == 0.0)
                        continue;
                    // Выпускаем луч в направлении (x,y)

                    // Проверяем, попали ли мы внутрь замкнутой кривой определенной массивом pcoord
                    int ncnt = 0;
                    double xold = pcoord[nPts - 1, 0], yold = pcoord[nPts - 1, 1];
                    for (int i = 0; i < nPts; i++)
                    {
                        double xcur = pcoord[i, 0], ycur = pcoord[i, 1];
                        if (yold < ycur)
                        {
                            // The crossing test works on the x, y values as written here; the
                            // result is counted by the parity check below.
                            if (x >= yold && x < ycur && (y - xold) * (x - ycur) < (y - xcur) * (x - yold))
                                ncnt++;
                        }
                        else
                        {
                            if (x >= ycur && x < yold && (y - xold) * (x - ycur) > (y - xcur) * (x - yold))
                                ncnt++;
                        }
                        yold = ycur; xold = xcur;
                    }
                    // An odd number of edge crossings means the pixel is inside the polygon.
                    if ((ncnt & 1) != 0)
                    {
                        bm.SetBit(iX, iY);
                        nPix++;
                    }
                }
        }
        #endregion

        #region Internal worker functions


        /// <summary>
        /// For given base points find correspondent points on rectangle.
        /// </summary>
        /// <param name="tb">Scan area structure</param>
        /// <param name="Base">Base points coordinates in word scale</param>
        /// <param name="dcorr">Resulting loop shifts. There is 1 shift for each of frequency passes. Each shift 
        /// is a difference between integral number of revolutions for that pass and for pass 0. This data is needed
        /// to reconstruct point coordinates</param>
        /// <param name="pln">Calculated main plane parameters</param>
        Matr MarkersCorrespondence(RSPadCS tb, List<VD3> Base, out int[] dcorr, out double[] pln, out VD3 _avPt)
        {
            dcorr = null;
            pln = null;
            _avPt = new VD3();
            int n = Base.Count;
            // recognize cross-markers. There must be n of them
            RSPadCS tbt = ExtractLayer(tb, "A0", "A");
            var cmsearch = new CrossMarkerSearch(tbt.RSP);
            MarkerInPic[] res = cmsearch.FindMarkers(Math.Max(n, 20), 7, false,
                128, 9, 2.5, 1.2, 1.9, 0.85, 0.6, 0.35, 100);
            string l1 = string.Format("Second Markers Search: Size={1}x{2}, {0} markers found", res.Length, tb.RSP.NX, tb.RSP.NY);
            Console.WriteLine(l1);
            LogWin.Default.LogEx.WriteLine(l1);
            int nMrk = res.GetLength(0);
            // Fewer markers than base points means no correspondence; dcorr and pln stay null.
            if (nMrk < n)
                return null;

            // Обнаружено n реперов. 
            int nfr = m_rays.NFreqs();
            dcorr = new int[nfr];
            short[,] adist = new short[nMrk, nfr];
            for (int i = 0; i < nfr; i++)
            {
                MemS pha = (MemS)tb.RSP.GetBedArray("A" + i); MemI phf = ToMemI((MemS)tb.RSP.GetBedArray("Ph" + i));
                for (int j = 0; j < nMrk; j++)
                {
                    // Phase distances are short values on a 65536-per-wavelength scale.
                    short dist = (short)AlignRectMarkers.AveDist(pha, phf, res[j].X, res[j].Y, 65536);
                    if (i == nfr - 1)
                        Console.WriteLine("Phase for {0}: {1}", j, dist);
                    adist[j, i] = dist;
                    if (j == 0)
                        dcorr[i] = -dist;
                }
            }

            double[] PhasesInLoops = new double[nMrk];
            PhasesInLoops[0] = 0;
            int[] dhs = new int[nfr];
            for (int j = 1, n1 = res.GetLength(0); j < n1; j++)
            {
                for (int i = 0; i < nfr; i++)
                    dhs[i] = adist[j, i] + dcorr[i] << 16;
                PhasesInLoops[j] = m_rays.GetResolver().GetSyntPhase(dhs, 0) * m_rays.GetAmbiguityLength();
            }
            MemF AXF = (MemF)tb.RSP.GetBedArray("AX");
                                                       // Читаем координаты и строим соответствие с абсолютными углами
            MemF AYF = (MemF)tb.RSP.GetBedArray("AY"); double[,] CoordLoop = new double[nMrk, 3];
            for (int j = 0; j < nMrk; j++)
            {
                // Column 0 holds the pan angle from AY and column 1 the mirror angle from AX, both
                // in units of 2^28 per turn.
                CoordLoop[j, 1] = AXF[res[j].X, res[j].Y] * 8192.0;
                CoordLoop[j, 0] = AYF[res[j].X, res[j].Y] * 8192.0;
                CoordLoop[j, 2] = PhasesInLoops[j];
                Console.WriteLine("Marker {0}: ddis={1:F0}, pan={2:F4}, mirr={3:F4}", j, 
                    PhasesInLoops[j], 
                    CoordLoop[j, 0] / (0x10000000 / 360.0), 
                    CoordLoop[j, 1] / (0x10000000 / 360.0));
            }

            VD3[] PolyCoord;
            double minDelA;
            BestDeflTrans search = new BestDeflTrans();
            search.GetDeflTrans(Base, CoordLoop, m_rays.Deflector, out PolyCoord, out minDelA);

            for (int k = 0; k < nfr; k++)
                dcorr[k] += (short)MyMath.IRound(minDelA / m_rays.Corrector(k).WaveLength * 65536);

            Matr res3 = MarkersAlign.DoAlign(Base.ToArray(), PolyCoord, false);
            pln = GetPlane(PolyCoord, out _avPt);
            return res3;
        }

        /// <summary>
        /// Returns plane in inclined coordinates
        /// </summary>
        /// <param name="coords">Points</param>
        double[] GetPlane(VD3[] coords, out VD3 _avPt)
        {
            SQMatr mat = new SQMatr(3);
            double[] res = new double[4];
            _avPt = new VD3();
            foreach (VD3 pnt in coords)
            {
                res[0] = pnt.X; res[1] = pnt.Y; res[2] = pnt.Z; res[3] = 1;
                mat.AddLine(res, 1);
                _avPt += pnt;
            }
            // Найдем собственный вектор матрицы, соответствующий минимальному собственному значению
            mat.GetBest(res);

            // Отнормируем, чтобы
            // sqrt(res[0]^2+res[1]^2+res[2]^2) было равно 1
            // Тогда res[3] будет содержать смещение плоскости
            double r = 1 / MyMath.pyth(res[0], res[1], res[2]);
            // res[3] is multiplied by r as well.
            res[0] *= r; res[1] *= r; res[2] *= r; res[3] *= r;
            // An empty coords array would divide by zero here.
            _avPt *= 1.0 / coords.Length;
            return res;
        }

        MemI ToMemI(MemS _dst)
        {
            int nx = _dst.NX, ny = _dst.NY;
            MemI dst = new MemI(nx, ny);
            for (int ix = 0; ix < nx; ix++)
            {
                for (int iy = 0; iy < ny; iy++)
                {
                    dst[ix, iy] = _dst[ix, iy];
                }
            }
            return dst;
        }

        static RSPadCS ExtractLayer(RSPadCS _rsp, string _asrc, string _adst)
        {
            RSPadM rsp = _rsp.RSP;
            RSPadM rst = new RSPadM(rsp.Grid);
            rst.AddBedA(_adst, rsp.GetBedArray(_asrc));
            return new RSPadCS(rst, _rsp.CS, new FGetPoint(_rsp.GetPoint));
        }
        private SphericalArea GetMarkersBoundBox(MarkerInPic[] _mrks, ScanRect _cs, int _marg)
        {
            int left = int.MaxValue, right = int.MinValue, bot = int.MaxValue, top = int.MinValue;
            int n = _mrks.GetLength(0);
            for (int i = 0; i < n; i++)
            {
                int ix = _mrks[i].X, iy = _mrks[i].Y, ux, uy;
                ScanRect.GetUVUnit(_cs.ScanRectData, ix, iy, out ux, out uy);
                left = Math.Min(left, ux);
                right = Math.Max(right, ux);
                bot = Math.Min(bot, uy);
                top = Math.Max(top, uy);
            }
            // The horizontal margin is applied without limits; only the vertical edges are
            // clamped.
            return SphericalArea.FromUnits(left - _marg, right + _marg, SatSub(bot, _marg), SatAdd(top, _marg));
        }

        // -= _dy, но только делая привязку. Т.е. результат нигде не меньше -0x08000000 и не равен 0
        static int SatSub(int y, int dy)
        {
            // NYS is 0x08000000 - 1, so results stay within ±(2^27 - 1); a negative y clamps to
            // that lower bound and a non-negative one to 0.
            const int NYS = (8 * 0x1000000 - 1);
            if (y < 0) return Math.Max(y - dy, -NYS);
            else return Math.Max(y - dy, 0);
        }
        // += _dy, но только делая привязку. Т.е. результат нигде не больше 0x08000000 и не равен 0
        static int SatAdd(int y, int dy)
        {
            // A negative y never rises above 0, and a non-negative one is capped at NYS.
            const int NYS = (8 * 0x1000000 - 1);
            if (y < 0) return Math.Min(y + dy, 0);
            else return Math.Min(y + dy, NYS);
        }
        #endregion
    }
}
