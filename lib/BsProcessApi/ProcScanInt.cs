/*
 * Implements IProcScan as a stateful session over one scan. SetScanName closes any previous
 * session, creates a new time-stamped work folder, reads the scan header and info, and initialises
 * an MFHelper. Export tasks are then queued, and ExecuteTasks runs them in one pass and moves
 * m_status to PROCESSED. The picture, point, tilt and matrix queries read the results by picture
 * id and return null or default values before that. Marker matching and alignment, BTX and mesh
 * format conversion, and camera helpers share the same helper. Close releases everything and
 * returns the status to NONE.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;

using melvania.lib.Gen;
using melvania.lib.Interfaces;

using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;

using melvania.processing.mflib.readc3d;

using System.IO;
using norlania.lib.log;

using melvania.DxExport;

using melvania.processing.mflib.work;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.common;
using melvania.processing.markers.align;
using melvania.processing.markers;
using melvania.processing.markers.io;
using melvania.processing.camera;

using Constellations3D = melvania.processing.markers.align.Constellations3D;

namespace BsProcessApi
{
    /// <summary>Internal Implementation of IProcScan</summary>
    public partial class ProcScanInt : IProcScan
    {
        const double AngleUnitsPerDegree = 745654.0444444445; // angle units in one degree

        public void SetScanName(string fname)
        {
            SetScanName(fname, null);
        }

        /// <summary>
        /// Close sets NONE, a successful SetScanName sets SCANSET, and ExecuteTasks sets PROCESSING
        /// and then PROCESSED. Only PROCESSED unlocks the result accessors.
        /// </summary>
        ProcScanState m_status;    // current status

        C3DHeader m_ScanHeader;
        SyviVio m_ScanInfo;
        TextWriter m_log;                // log file (we cannot close)
        string m_lastlogname = null;     // name for last log file
        MFHelper m_proj = null;            // project helper


        List<string> m_outfiles;           // output files
        /// <summary>
        /// Every task, picture tasks included, goes to m_tasks, which is what gets built.
        /// m_pictasks additionally keeps picture tasks in insertion order, so a task's index there
        /// is its picture id.
        /// </summary>
        List<IMFParamsPack> m_tasks;         // tasks
        List<MFBuildPicturePack> m_pictasks; // picture tasks

        /// <summary>
        /// Instance field shared by the recursive calls, so suffixes accumulate across retries
        /// within one SafeCreateDirectory run.
        /// </summary>
        int SafeCreateDepth = 0;

        /// <summary>
        /// Never overwrites an existing folder: if the path exists or a file holds its name, a counter
        /// is appended and it tries again, e.g. "work" becomes "work1", then "work12"; any other
        /// failure to create it is thrown. The counter is reset to zero only after a folder is created.
        /// </summary>
        public string SafeCreateDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                SafeCreateDepth++;
                // The counter is appended to the already-suffixed path, not to the original, which
                // is why the second retry yields "work12" rather than "work2".
                path += SafeCreateDepth;
                return SafeCreateDirectory(path);
            }

            try
            {
                Directory.CreateDirectory(path);
                LogWin.Default.LogEx.WriteLine("SafeCreateDirectory {0} Depth: {1}", path, SafeCreateDepth);
                SafeCreateDepth = 0;
                return path;
            }
            catch
            {
                System.Console.WriteLine("Failed to create folder Path");
                // A folder creation failure is retried only when the name is taken by an existing
                // file; every other failure propagates to the caller.
                if (!File.Exists(path))
                    throw;
                SafeCreateDepth++;
                path += SafeCreateDepth;
                return SafeCreateDirectory(path);
            }
        }

        public void SetScanName(string fname, string rprname)
        {
            // Closing first drops the previous helper, log writer and task lists, so nothing from
            // an earlier scan carries into this one.
            Close();

            // create work folder
            string tmp = GenTempName(fname);
            // The returned name may differ from tmp by a numeric suffix, and that actual folder is
            // what the helper is initialised with.
            tmp = SafeCreateDirectory(tmp);
            m_proj = new MFHelper();

            // Formats old scans
            C3DHeader _Head = null;
            FillSyviVio readinfo = new FillSyviVio(fname);
            _Head = readinfo.ReadHeader();
            m_ScanHeader = _Head;
            // A separate reader is constructed for ReadInfo instead of reusing the one that read
            // the header.
            readinfo = new FillSyviVio(fname);
            

            m_ScanInfo = readinfo.ReadInfo();

            // An empty name is treated like null, so the log falls back to the PRV file name from
            // the header and Init receives null.
            if (rprname == "")
                rprname = null;

            // Print header to LOG
            string prv = m_ScanHeader.PrvName;
            string prvname = "";
            try
            {
                // Header logging is wrapped so a bad PRV path or a header that is not ScanParams
                // only logs an exception and does not stop initialisation.
                LogWin.Default.LogEx.WriteLine("PRV: {0}", prv);
                prvname = rprname ?? Path.GetFileName(prv);
                PrintToLog(m_ScanHeader, LogWin.Default.LogEx, prvname);
            }
            catch (Exception _ex)
            {
                LogWin.Default.LogEx.WriteLine("Exception {0}", _ex);
            }
            // init process
            if (!m_proj.Init(fname, rprname, tmp))
            {
                // On this early return m_proj stays set but the task lists remain null after Close
                // and the status stays NONE, because ClearTasks and SCANSET are only reached on
                // success.
                System.Console.WriteLine("Can't init processing by " + prvname);
                return;
            }

            // Fresh lists mean tasks queued for a previous scan are never executed against this
            // one.
            ClearTasks();
            m_status = ProcScanState.SCANSET;
        }

        public void SetLogName(string fname, string ext)
        {
            OpenLog(fname, ext, true);
        }

        public void ClearTasks()
        {
            m_outfiles = new List<string>();
            m_tasks = new List<IMFParamsPack>();
            m_pictasks = new List<MFBuildPicturePack>();
        }

        public ProcScanParams CreateParameters()
        {
            ProcScanParams res = new ProcScanParams();
            // This needs a header read by SetScanName; the default parameters start with the
            // scan's own areas flattened into a single array.
            ScanParams prm = (ScanParams)m_ScanHeader;
            res.Areas = SphericalArea.ToSingleArray(prm.GetScanAreas());
            return res;
        }

        public PScanInfo GetScanInfo()
        {
            C3DHeader head = m_ScanHeader;
            // Without a header there is nothing to report, so null is returned instead of a partly
            // filled object.
            if (head == null)
                return null;

            PScanInfo res = new PScanInfo();

            ScanParams prm = (ScanParams)head;
            res.Areas = SphericalArea.ToSingleArray(prm.GetScanAreas());
            res.ConfigName = prm.ConfigName;
            // Absolute pan is reported as available exactly when the header carries a
            // ZeroPanIndex.
            res.HaveAbsPan = prm.ZeroPanIndex != null;
            res.HRes = prm.GetHRes().PPD;
            res.VRes = prm.GetVRes().PPD;
            // Only the PRV file name step is guarded, so a malformed path logs an exception and
            // leaves ZENDENIXName null while the other fields are still filled.
            try
            {
                res.ZENDENIXName = head.PrvName == null ? null : Path.GetFileName(head.PrvName);
            }
            catch (Exception _ex)
            {
                LogWin.Default.LogEx.WriteLine("Exception {0}", _ex);
            }
            res.ScanName = head.Name;
            res.ScanTime = prm.ScanTime;
            res.ScannerId = prm.ScannerId;
            res.T = m_ScanInfo.T;
            return res;
        }

        /// <summary>
        /// (Mon sample of ppd+spp combination)  Expected density lpd x ppd
        /// </summary>
        /// <param name="density">expected density (lpd x ppd)</param>
        /// <param name="eqres">if true then saved eqres: VRes == HRes</param>
        /// <param name="hsparse">output param: Hor sample (HRes/hsparse), it may be more then expected</param>
        /// <param name="vsparse">output param: Ver sample (VRes/vsparse) </param>
        public void FindBestDensity(double density, bool eqres, out int hsparse, out double vsparse)
        {
            // find hsparse, vsparse - most close to base values
            double ppd = 1 / density;
            C3DHeader head = m_ScanHeader;
            ScanParams prm = (ScanParams)head;
            // eq is the ratio of vertical to horizontal PPD, so sparse steps in this ratio give
            // equal angular spacing in both directions.
            double eq = (prm.GetVRes().PPD) / (prm.GetHRes().PPD); //ratio of sparse steps
            // hsparse is IRound(sqrt(ppd/eq)). For example, density 0.25 gives ppd 4, and with
            // VRes 20 and HRes 10 PPD, eq is 2 and sqrt(2) ≈ 1.41, so hsparse is 1.
            hsparse = MyMath.IRound(Math.Sqrt(ppd / eq));
            // A small ppd/eq can round to 0, which would be a zero step, so the minimum is forced
            // to 1.
            if (hsparse == 0)	// zero sample not allowed
                hsparse = 1;
            // In the example, eqres gives vsparse = 2·1 = 2, so both directions end at 10 PPD.
            // Otherwise vsparse = 4/1 = 4, keeping hsparse·vsparse = 1/density.
            vsparse = eqres ? eq * hsparse : ppd / hsparse;
        }

        public void SetBTXExport(string outname, int hsparse, double vsparse, bool ongrid, double brightness)
        {
            // create a BTX export task and add it
            MFSavePointCloudPack task = new MFSavePointCloudPack();
            task.Fmt = "btx";
            task.HorSparse = hsparse;
            task.Name = outname;
            task.VerSparse = vsparse;
            task.VOnGrid = ongrid;
            task.Brightness = brightness;
            m_tasks.Add(task);
            // The absolute path is recorded at queue time, resolved against the current directory,
            // so ExecuteTasks can later check that this file was produced.
            m_outfiles.Add(Path.GetFullPath(outname));
        }

        public int SetPictureExport(double ppd, bool spherical, bool savedist)
        {
            // create a Picture export task and add it
            MFBuildPicturePack task = new MFBuildPicturePack();
            task.DFunc = null;
            task.MaxNPoints = int.MaxValue;
            task.PPD = ppd;

            task.SphericalCS = spherical;
            task.SaveDistance = savedist;
            m_tasks.Add(task);
            m_pictasks.Add(task);
            // The returned id is the index used by every picture accessor, and it is valid only
            // until ClearTasks or a new SetScanName replaces the lists.
            return m_pictasks.Count - 1;
        }

        public ProcStatus ExecuteTasks(ProcScanParams param)
        {
            // No scan has been opened or Close was called, so there is nothing to build with.
            if (m_proj == null)
                return ProcStatus.FAILED;

            // These four settings must be applied before BuildPack; CreateMesh(IMeshSave) applies
            // the same set.
            m_proj.SetAAdj(param.CorrectIntensityByDist);

            m_proj.SetParm(param, param.CentralDistance, param.LFSmooth);
            m_proj.SetRefraction(m_proj.GetDefaultRefraction(param.Altitude));
            m_proj.FiltersExt.DCorr = param.DCorr;

            m_status = ProcScanState.PROCESSING;
            // The parameter areas are in degrees and are converted one by one with
            // SphericalAngle.FromDeg. If BuildPack throws, the status stays PROCESSING.
            m_proj.BuildPack(m_tasks, Array.ConvertAll<double, SphericalAngle>(param.Areas, SphericalAngle.FromDeg));
            // The status becomes PROCESSED before results are checked, so the accessors still work
            // after a FAILED return.
            m_status = ProcScanState.PROCESSED;

            // check results	
            foreach (string fn in m_outfiles)
                if (!File.Exists(fn))
                    return ProcStatus.FAILED;
            // Success needs every queued BTX file to exist on disk and every picture task to have
            // a non-null Result after the build.
            foreach (MFBuildPicturePack pic in m_pictasks)
                if (pic.Result == null)
                    return ProcStatus.FAILED;
            return ProcStatus.READY;
        }

        public VPoint GetTiltDirection()
        {
            // Before processing a vertical unit vector is returned instead of the helper's tilt.
            if (m_status != ProcScanState.PROCESSED)
                return new VPoint(0, 0, 1);
            return m_proj.GetTilt();
        }

        public double[] GetTransformMatrix(int Orientation, double[] ExtMatr)
        {
            if (m_status != ProcScanState.PROCESSED)
                return null;
            double[,] d = m_proj.GetMatrix(Orientation);
            Matr m = new Matr(d);
            if (ExtMatr != null)
            {
                Matr w = Matr.FromArray12(ExtMatr);
                // The external matrix is multiplied on the right of the helper's matrix for the
                // chosen orientation, and the product is returned in 12-value form.
                m *= w;
            }
            return m.ToArray12();
        }

        public RSPadCS GetRSPByPictureID(int id)
        {
            if (m_status != ProcScanState.PROCESSED)
                return null;
            // Ids outside the picture list give null, the same as an unprocessed scan, so callers
            // need only one check.
            if ((id < 0) || (id >= m_pictasks.Count))
                return null;
            return m_pictasks[id].Result;
        }

        public int[] SavePictureAndGetContext(int PictureId, string fname, double brightness)
        {
            // The scale is computed before the id check; before processing it is 1.
            double scale = GetAmpScale(brightness);
            RSPadCS res = GetRSPByPictureID(PictureId);
            if (res == null)
                return null;
            // fname must carry an extension; with none, Path.GetExtension returns an empty string
            // and Substring(1) throws.
            string ext = Path.GetExtension(fname).Substring(1).ToLower();
            // Only an "A" bed array of type MemS can be saved as an image; any other type returns
            // null without writing a file.
            Mem ba = res.RSP.GetBedArray("A");
            MemS a = ba as MemS;
            if (a == null)
                return null;

            SaveAmpPicture.SaveToFile(a, scale, fname, ext);
            return res.CS.ScanRectData.ToArray();
        }

        public FiveArrays GetPictureFiveArrays(int PictureId, bool longJump = true)
        {
            RSPadCS res = GetRSPByPictureID(PictureId);
            if (res == null)
                return null;
            return Create5Arrays.Do(res, longJump);
        }

        public MarkerAA[] GetMarkers(int PictureId, int MaxNMrk, MFMarkersOptions Opt)
        {
            RSPadCS res = GetRSPByPictureID(PictureId);
            if (res == null)
                return null;

            List<MarkerAA> lm = m_proj.Scene.GetMarkersFromPic(res, MaxNMrk, 180, m_proj.FiltersExt, Opt);
            return lm.ToArray();
        }

        double GetAmpScale(double RHighlight) // RHighlight the target's intensity at which the bitmap point becomes fully white
        {
            if (m_status != ProcScanState.PROCESSED)
                return 1;
            // The helper's amplitude limit for the requested highlight intensity is divided by
            // 20000 to give the image scale.
            return m_proj.GetAmpLimit(RHighlight) / 20000;
        }

        public VPoint GetPoint(int PictureId, int X, int Y)
        {
            RSPadCS res = GetRSPByPictureID(PictureId);
            if (res == null)
                return new VPoint();
            MemI d = res.RSP.GetBedArray("D") as MemI;
            // Pixels outside the "D" array give a default VPoint, as an unknown picture id does.
            if ((X < 0) || (X >= d.NX) || (Y < 0) || (Y >= d.NY))
                return new VPoint();
            // The raw "D" value at the pixel is passed on with the pixel coordinates, and
            // res.GetPoint turns them into a 3D point.
            int ds = d[X, Y];
            return res.GetPoint(X, Y, ds);
        }

        public void GetDirection(VPoint pt, bool side, out double pan, out double mirror)
        {
            VD3 ang = m_proj.Scan.BackCalc(pt, side);
            // BackCalc returns angles in scanner angle units; X is pan and Y is mirror, and each
            // is divided down to degrees.
            pan = ang.X / AngleUnitsPerDegree; mirror = ang.Y / AngleUnitsPerDegree;
        }

        public VD3 BackCalc(VD3 pt, out bool side)
        {
            return m_proj.Scan.BackCalc(pt, out side);
        }

        public void GetDirectionFromPixel(int PictureId, int X, int Y, out double pan, out double mirror)
        {
            // Both out values are zeroed first so they are assigned on the early return, which C#
            // requires, and an unknown picture reads as 0,0.
            pan = mirror = 0;
            RSPadCS res = GetRSPByPictureID(PictureId);
            if (res == null)
                return;
            int pn, mr;
            // The picture's coordinate system maps the pixel to integer pan and mirror units,
            // which are then scaled to degrees.
            res.CS.GetXYUnit(X, Y, out pn, out mr);
            pan = pn / AngleUnitsPerDegree;
            mirror = mr / AngleUnitsPerDegree;
        }

        public ProcScanState GetStatus()
        {
            return m_status;
        }

        public void Close()
        {
            // Every release step is guarded by a null check, so Close can run repeatedly and
            // before any scan has been set.
            if (m_proj != null)
            {
                m_proj.Close();
                m_proj = null;
            }
            if (m_log != null)
            {
                m_log.Close();
                m_log = null;
            }
            m_tasks = null;
            m_outfiles = null;
            m_pictasks = null;
            m_status = ProcScanState.NONE;
        }

        /// <summary>Returns nearest markers from Scan by Base in Base CS</summary>
        /// <param name="BaseMarkers">Markers list in Base CS</param>
        /// <param name="ScanMarkers">Markers list in Scan CS</param>
        /// <param name="M">Transformation Scan ==> Base</param>
        /// <param name="limdist">Dist limit for markers</param>
        /// <returns>Result with nearest markers</returns>
        public MarkerAA[] GetNearestMrks(MarkerAA[] BaseMarkers, MarkerAA[] ScanMarkers, Matr M, int limdist)
        {
            // Null or empty scan markers give null, while an empty base list gives an empty array.
            if (ScanMarkers == null || ScanMarkers.GetLength(0) == 0)
                return null;

            int n1 = ScanMarkers.GetLength(0);
            int n2 = BaseMarkers.GetLength(0);
            // so we have n2 pairs (BaseMarkers are selected in order, SECOND set)
            // calculate minimal distances -> indexes in ScanMarkers
            List<Tuple<int, double>> mind = new List<Tuple<int, double>>(n2);
            // Each base marker gets its nearest scan marker, measured after moving scan points
            // into the base frame with M.
            foreach (MarkerAA ba in BaseMarkers)
            {
                double dmin = Double.MaxValue;
                int imin = Int32.MaxValue;
                for (int j = 0; j < n1; j++)
                {
                    // The search is a full O(n1·n2) scan over all scan markers for each base
                    // marker.
                    double d = M.Apply1(ScanMarkers[j].Point3D).Dist(ba.Point3D);
                    if (d < dmin)
                    {
                        dmin = d;
                        imin = j;
                    }
                }

                // Each base marker contributes one candidate pair even when it is far away; the
                // distance limit is applied later.
                mind.Add(new Tuple<int, double>(imin, dmin));
            }

            // sort by smin in increase order
            mind.Sort((Tuple<int, double> a, Tuple<int, double> b) => a.Item2.CompareTo(b.Item2));

            // R esult with nearest markers
            List<MarkerAA> res = new List<MarkerAA>();
            // Pairs are consumed in increasing distance, so a scan marker goes to its closest base
            // marker. For example, with S0 at 2 from B1 and at 3 from B2 and limdist 5, S0 is
            // taken once and B2 gets nothing, with no fallback to its second-nearest marker. Ties
            // keep no fixed order because List.Sort is unstable.
            bool[] visited = new bool[n1];

            for (int i = 0; i < n2; i++)
            {
                int j = mind[i].Item1;
                if (!visited[j])
                {
                    // Taking a pair marks its scan marker as used, while a pair over the limit
                    // leaves it free for a later pair.
                    if (mind[i].Item2 <= limdist)
                    {
                        res.Add(ScanMarkers[j]);
                        visited[j] = true;
                    }
                }
            }
            return res.ToArray();
        }

        public AlignResult AlignMarkers(MarkerAA[] BaseMarkers, MarkerAA[] ScanMarkers,
            Boolean SetUnits, Double DLim, Double ALim,  bool useSph = false, bool fixedOrigin = false)
        {
            int nbase = BaseMarkers.Length;
            int nscan = ScanMarkers.Length;

            Constell3DReport cnt;
            MarkerAA[,] HM;
            // ALim is given in degrees and converted to radians for FindBestTrans; HM receives the
            // matched base and scan markers as rows [i,0] and [i,1].
            Matr M=Constellations3D.FindBestTrans(
                BaseMarkers, ScanMarkers, DLim, ALim * Math.PI / 180, false, SetUnits, out cnt, out HM, useSph, fixedOrigin);

            AlignResult res = new AlignResult();
            // A null report means no alignment was found, and the result is returned with its
            // defaults.
            if (cnt == null)
            {
                return res;
            }

            // HM contains cnt.NPairs points 

            List<MarkerAA> newScanMrk = new List<MarkerAA>();
            int np = cnt.NPairs;

            res.MaxDistDiff = cnt.DMax;
            res.SQDiff = cnt.SDErr3D;
            res.NPairs = np;
            res.DiffInfo = new MarkerDiffInfo[np];
            bool[] baseUsed = new bool[nbase];
            for (int i = 0; i < np; i++)
            {
                int baseIdx = -1;
                int scanIdx = -1;
                // Pairs are mapped back to input indices by Name, taking the first match, so
                // markers with duplicate names all resolve to the first one.
                for (int j = 0; j < nbase; j++)
                    if (HM[i,0].Name == BaseMarkers[j].Name)
                    {
                        baseIdx = j;
                        break;
                    }
                for (int j = 0; j < nscan; j++)
                    if (HM[i, 1].Name == ScanMarkers[j].Name)
                    {
                        scanIdx = j;
                        break;
                    }
                // Every paired marker must be found in its input array, otherwise the alignment
                // output and inputs disagree.
                if (baseIdx < 0 || scanIdx < 0)
                    throw new Exception("Internal error in ProcScanInt.AlignMarkers");

                MarkerDiffInfo info = BuildMarkerDiff(BaseMarkers, baseIdx, cnt.Units, ScanMarkers, scanIdx, M);

                newScanMrk.Add(ScanMarkers[scanIdx]);
                res.DiffInfo[i] = info;
                baseUsed[baseIdx] = true;
            }

            // A transform and the list of base markers left unpaired are only reported, and
            // Success is only set, when FindBestTrans returned a matrix.
            if (M != null)
            {
                List<MarkerAA> newBaseMrk = new List<MarkerAA>();
                for (int i = 0; i < nbase; i++)
                    if (!baseUsed[i])
                        newBaseMrk.Add(BaseMarkers[i]);
                res.NewMarkers = newBaseMrk.ToArray();
                res.Transform = M.ToArray12();
                res.Success = true;
            }
            // Scan markers are always returned in pair order, even when M is null.
            res.ScanMarkers = newScanMrk.ToArray();
            return res;
        }

        public static MarkerDiffInfo BuildMarkerDiff(MarkerAA[] BaseMarkers, int baseIdx, double baseunits, MarkerAA[] ScanMarkers, int scanIdx, Matr trans)
        {
            MarkerDiffInfo res = new MarkerDiffInfo();
            res.BaseIdx = baseIdx;
            res.ScanIdx = scanIdx;
            // Base coordinates are scaled by the report's units before comparison, so both points
            // are in the scan's measure.
            VD3 MarkerInBaseInBase = BaseMarkers[baseIdx].Point3D * baseunits;
            VD3 MarkerInScanInScan = ScanMarkers[scanIdx].Point3D;
            // The inverse transform brings the base marker into the scan frame and the forward
            // transform brings the scan marker into the base frame; both are kept for the caller.
            VD3 MarkerInBaseInScan = trans.ApplyInv1(MarkerInBaseInBase);
            VD3 MarkerInScanInBase = trans.Apply1(MarkerInScanInScan);
            res.MarkerInBase = MarkerInBaseInBase;
            res.MarkerInScan = MarkerInScanInScan;
            res.MarkerInScanAvgAmp = ScanMarkers[scanIdx].AvgAmp;
            res.MarkerInScanPan = ScanMarkers[scanIdx].PointSph.X / AngleUnitsPerDegree;
            res.MarkerInScanMirror = ScanMarkers[scanIdx].PointSph.Y / AngleUnitsPerDegree;
            res.MarkerInBaseInSCS = MarkerInBaseInScan;
            res.MarkerInScanInBCS = MarkerInScanInBase;

            // Errors are measured in the scan frame, between the scan marker and the base marker
            // mapped into it.
            MarkerDiff md = new MarkerDiff(MarkerInScanInScan, MarkerInBaseInScan, true); 
            res.Err3D = md.D3D;
            res.ErrDist = md.D1D;
            // The factor 360·3600/(2π) ≈ 206265 turns radians into arc seconds, e.g. a pan
            // difference of 1e-5 becomes about 2.06.
            res.HorErr = md.DPan * 360 * 3600 / (Math.PI * 2);
            res.VertErr = md.DMirror * 360 * 3600 / (Math.PI * 2);
            return res;
        }

        public static bool IsExternal(string fmt)
        {
            // These checks compare exact strings, so the format must already be lower case.
            return (fmt == "e57") || (fmt == "tzs") || (fmt == "las") || (fmt == "laz");
        }
        public static bool IsMesh(string fmt)
        {
            return (fmt == "ply") || (fmt == "stl") || (fmt == "obj") || (fmt == "dxfm") || (fmt == "msh");
        }
        internal bool IsPtx(string fmt)
        {
            return (fmt == "ptx");
        }

        public void ConvertBTX(string OutName, string OutFormat, string InputName, double Scale, double[] Transform, FGetColor GetCol, bool SaveInvisible)
        {
            // A null Transform leaves m null, and the non-PTX export then uses the identity
            // matrix.
            double[,] m = null;
            if (Transform != null)
                m = Matr.FromArray12(Transform).ToDouble();

            string SaveFormat = OutFormat.ToLower();
            // The PTX branch handles its own colouring and ends by deleting InputName, so the BTX
            // source is gone after a PTX export.
            if (IsPtx(SaveFormat))
            {
                //First convert to BTXv6
                if (GetCol != null)
                {
                    // The temporary file is placed next to the input with its extension replaced,
                    // so InputName must contain a '.'.
                    string tmpFormPath = InputName.Substring(0, InputName.LastIndexOf('.')) + ".btxv6";
                    // Scale is truncated to an int here, while the PTX step below uses 1/Scale
                    // unchanged, e.g. Scale 1000 gives 0.001.
                    BTXConverter.V5toV6(InputName, tmpFormPath, (int)Scale, m, GetCol, false);
                    SavePTX.ConvertFromBTX(OutName, tmpFormPath, m, 1.0 / Scale, null, SaveInvisible);
                    System.IO.File.Delete(tmpFormPath);
                }
                else
                {
                    SavePTX.ConvertFromBTX(OutName, InputName, m, 1.0 / Scale, null, SaveInvisible);
                }

                System.IO.File.Delete(InputName);
                return;
            }

            // For every other format the colours are written into the input BTX first, so later
            // steps read an already coloured file.
            SaveBTXv2.ApplyColorToBTX(InputName, GetCol);

            if (IsExternal(SaveFormat))
            {
                // Colour is already in the file, so null is passed and the external path only
                // rewrites the file when the matrix is not identity.
                ConvertBTX(OutName, InputName, m, null);
            } else
            {
                // Without a transform the identity is used, and the same 1/Scale factor is applied
                // as in the PTX path.
                Matr MM = (m == null) ? Matr.Identity : new Matr(m);
                IVertexEnumerator e = Ver3AEnum.CreateInstance(InputName, PtsExportFormat.BTX, 1, 0);
                bool ok;
                if (GetCol == null)
                    ok = PtbExporter.Export(e, OutName, MM.ToDouble(), 1.0 / Scale);
                else
                    ok = PtbExporter.Export(e, OutName, MM, 1.0 / Scale, GetCol, false);
                if (!ok)
                    throw new Exception("Cloud not exported: " + OutName);
            }
        }

        public void CreateMesh(string OutName, string OutFormat, double Scale, double[] Transform,
            SphericalAngle[] Angles, FGetColor ccol, double Decimation)
        {
            LogWin.Default.LogEx.WriteLine("CreateMesh {0}", OutName);

            // IsMesh compares exact lower-case strings, so OutFormat must be given in lower case.
            if (!IsMesh(OutFormat))
                throw new Exception("unsupported mesh format");

            // The mesh type is taken from OutName's extension, not from OutFormat, and the file
            // name is lower-cased for the intermediate mesh.
            string SaveFormat = OutName.ToLower();
            SphericalResolution sr = new SphericalResolution();
            sr.PPD = m_proj.VRes.PPD;
            // The same percentage rule applies as in the IMeshSave overload: Decimation 100 keeps
            // the helper's full vertical resolution.
            sr.PPD *= Decimation / 100;


            string mshname = SaveFormat;
            MeshType ft = MeshType.PLAIN;

            // For a ".msh" target the mesh is built straight into the lower-cased OutName. For any
            // other target an intermediate named OutName plus "_" is built, so "out.ply" becomes
            // "out.ply_" and gives MeshType.PLY.
            if (!SaveFormat.EndsWith("msh"))
            {
                mshname = SaveFormat + "_";
                String ext = Path.GetExtension(SaveFormat).ToLower().TrimStart('.');
                switch (ext)
                {
                    case "dxfm": ft = MeshType.DXF; break;
                    case "stl": ft = MeshType.STL; break;
                    case "ply": ft = MeshType.PLY; break;
                    case "obj": ft = MeshType.OBJ; break;
                    default: throw new Exception(ext + " not supported");
                }
            }

            ((IProgress)LogWin.Default).SetText("Computing mesh");
            // The triangle cap passed to BuildMesh is fifty million.
            m_proj.BuildMesh(mshname, sr, 50000000, Angles); // 50M triangles = BTX
            if (!SaveFormat.EndsWith("msh"))
            {
                Matr m = Matr.FromArray12(Transform);

                ((IProgress)LogWin.Default).SetText("Converting mesh");
                // color?
                if (ccol != null)
                {
                    // A false result from the coloured save only logs that the format cannot be
                    // coloured; the uncoloured save's result is not checked.
                    if (!MeshConverter.Save(mshname, OutName, ft, Scale, ccol, m))
                        LogWin.Default.LogEx.WriteLine("Selected mesh format not colored");
                }
                else
                    MeshConverter.Save(mshname, OutName, ft, Scale, false, m);
                // Only the intermediate file is removed; a ".msh" target is never deleted because
                // this branch is skipped.
                File.Delete(mshname);
            }
            ((IProgress)LogWin.Default).SetText("");
        }

        public void ChangeBTXInPlace(string Name, bool SaveFmtV2, int Scale, double[] Transform, FGetColor GetCol)
        {
            // Nothing happens without a transform, even when a colour delegate is given.
            if (Transform == null)
                return;

            LogWin.Default.LogEx.WriteLine("Convert BTX {0} in place", Name);

            double[,] m = Matr.FromArray12(Transform).ToDouble();

            // The BTX file is rewritten in place with the matrix, scale and optional colours, so
            // the original content is not kept.
            SaveBTXv2.SetMatrixAndUnitsInBTX(Name, Scale, m, SaveFmtV2, GetCol);
        }

        /// <summary>
        /// to convert btx to format using external programs like btx2las, btx2e57
        /// </summary>
        /// <param name="outname">output file name</param>
        /// <param name="fname">input file name</param>
        /// <param name="matr">not null if external program do not support transformation</param>
        /// <param name="getcol">not null if external program do not support colors</param>
        static void ConvertBTX(string outname, string fname, double[,] matr, FGetColor getcol)
        {
            // The file is rewritten only when colours are given or the matrix is not identity,
            // since the external tool handles neither.
            LogWin.Default.LogEx.WriteLine("Convert BTX {0} to {1}", fname, outname);

            // check if conversion to old format is required
            if ((getcol != null) || !Matr.IsIdentity(matr))
                SaveBTXv2.SetMatrixAndUnitsInBTX(fname, 1, matr, false, getcol);

            string ext = Path.GetExtension(outname).ToLower();
            // The output extension picks the converter, and anything other than ".tzs" or ".e57",
            // both ".las" and ".laz" included, goes to the LAS converter.
            if (ext == ".tzs")
                RunExtraPrograms.ConvertToTZS(fname, outname, LogWin.Default.Log);
            else if (ext == ".e57")
                RunExtraPrograms.ConvertToE57(fname, outname, LogWin.Default.Log);
            else
                RunExtraPrograms.ConvertToLAS(fname, outname, LogWin.Default.Log);
        }

        public MarkerAA[] ReadMarkers(string fname, int units, out bool definedUnits)
        {
            List<MarkerAA> res = MarkerIO.ReadFile(fname, units, out definedUnits);
            // A null list from MarkerIO passes through as null, not an empty array.
            return (res != null) ? res.ToArray() : null;
        }

        public void SaveMarkers(string fname, int units, MarkerAA[] mrks, MarkerAA[] extmrks, double[] trans)
        {
            LogWin.Default.LogEx.WriteLine("Save markers: {0}", fname);

            List<MarkerAA> mm = new List<MarkerAA>();
            if (mrks != null)
            {
                foreach (MarkerAA mrk in mrks)
                {
                    // Copies are made so the caller's markers are not changed when trans is
                    // applied with ApplyTransform in direct mode.
                    MarkerAA newmrk = new MarkerAA(mrk);
                    if (trans != null)
                        newmrk.VPoint3D = ApplyTransform(trans, newmrk.VPoint3D, true);
                    mm.Add(newmrk);
                }
            }
            if (extmrks != null)
            {
                foreach (MarkerAA mrk in extmrks)
                {
                    // An external marker is added only when no marker in mrks has the same name,
                    // and it is added without applying trans.
                    if (mrks == null || Array.FindAll(mrks, x => (x.Name == mrk.Name))
                            .Select(x => x.Name).ToArray().Length == 0)
                        mm.Add(new MarkerAA(mrk));
                }
            }
            MarkerIO.Save(mm, fname, units, Matr.FromArray12(trans));
        }

        public void SaveImageWithMarkers(MarkerAA[] _mrks, int PictureId, string fname, double ampscale, bool _fullname = false)
        {
            LogWin.Default.LogEx.WriteLine("Save image with markers: {0}", fname);
            RSPadCS res = GetRSPByPictureID(PictureId);
            if (res == null)
                return;
            Mem ba = res.RSP.GetBedArray("A");
            MemS a = ba as MemS;
            if (a == null)
                return;
            // Unlike SavePictureAndGetContext, the amplitude scale is used exactly as passed and
            // is not derived through GetAmpScale.
            Bitmap bm = SaveAmpPicture.ConvertToBMP(a, ampscale);
            AddMarkersToImage.AddMarkersToBitmapByCS(new List<MarkerAA>(_mrks), res.CS, bm, 10, _fullname);
            // The image format comes from the lower-cased extension, so fname must have one, as in
            // SavePictureAndGetContext.
            string ext = Path.GetExtension(fname).Substring(1).ToLower();
            SaveAmpPicture.SaveBitmap(bm, fname, ext);
        }

        public void SaveImageWithMarkers(MarkerAA[] _mrks, string oldname, string newname)
        {
            LogWin.Default.LogEx.WriteLine("Save image with markers from {0} to {1}", oldname, newname);

            // Markers are drawn by their stored pixel coordinates onto an image loaded from file,
            // with no picture coordinate system involved.
            Bitmap bm = new Bitmap(oldname);
            AddMarkersToImage.AddMarkersToBitmapByXY(new List<MarkerAA>(_mrks), bm);
            // save
            string ext = Path.GetExtension(newname).Substring(1).ToLower();
            SaveAmpPicture.SaveBitmap(bm, newname, ext);
        }

        public VPoint ApplyTransform(double[] trans, VPoint point, bool direct)
        {
            double X = point.X;
            double Y = point.Y;
            double Z = point.Z;
            double rx, ry, rz;
            if (direct)
            {
                // The direct transform computes r = R·p + t, taking the rotation from trans[0..8]
                // read by columns and the translation from trans[9..11]. For example, an identity
                // rotation with t = (1,2,3) maps the origin to (1,2,3).
                rx = X * trans[0] + Y * trans[3] + Z * trans[6] + trans[9];
                ry = X * trans[1] + Y * trans[4] + Z * trans[7] + trans[10];
                rz = X * trans[2] + Y * trans[5] + Z * trans[8] + trans[11];
                return new VPoint(rx, ry, rz);
            }
            // The inverse subtracts the translation and then multiplies by the transpose of the
            // 3x3 part, which reverses the direct mode only when that part is a pure rotation;
            // (1,2,3) returns to the origin in the example.
            X -= trans[9];
            Y -= trans[10];
            Z -= trans[11];
            double rx_1 = X * trans[0] + Y * trans[1] + Z * trans[2];
            double ry_1 = X * trans[3] + Y * trans[4] + Z * trans[5];
            double rz_1 = X * trans[6] + Y * trans[7] + Z * trans[8];
            return new VPoint(rx_1, ry_1, rz_1);


        }

        public PhotoInfoFromScan[] GetPhotoInfo(string _scanname)
        {
            // A null scan name falls back to the helper's scan, so an open scan is needed in that
            // case.
            return OnScannerCamera.ReadPhotoComments(_scanname??m_proj.ScanName);
        }

        public PhotoAnglePair[] FindBestPhotoPairs(string folder, PhotoInfoFromScan[] info)
        {
            return OnScannerCamera.FindBestPhotos(info, folder);
        }

        public ICamera ImproveCameraPosition(ICamera cam, string btxname, string QCfolder, bool doImprovePosition)
        {
            Matr trans;
            // The transform returned alongside the camera is discarded; only the updated camera is
            // returned.
            cam = FindOnScannerPosition.FindPosition(btxname, cam, QCfolder, out trans, doImprovePosition);
            return cam;
        }

        public ICamera CreateCamera(string xmlfile, string folder, string scanname)
        {
            // The arguments are passed on in the order folder, xmlfile, scanname.
            return CameraProcessing.CreateCamera(folder, xmlfile, scanname);
        }

        public Boolean FindCameraPosition(ICamera cam, MarkerAA[] mbase)
        {
            // All base markers are passed, and their full count is given as the number to use.
            return cam.SetLocalPosition(new List<MarkerAA>(mbase), mbase.Length, false);
        }

        void ConvertBTXByGetColor(string OutName, string OutFormat, string InputName, double Scale, double[] Transform, FGetColor getCol, bool saveinv)
        {
            double[,] m = null;
            if (Transform != null)
                m = Matr.FromArray12(Transform).ToDouble();

            // Colours are written into the input BTX only when a delegate is given, and the
            // external path is then called with null colour because they are already in the file.
            if (getCol != null)
                SaveBTXv2.ApplyColorToBTX(InputName, getCol);

            string SaveFormat = OutFormat.ToLower();
            if (IsExternal(SaveFormat))
            {
                ConvertBTX(OutName, InputName, m, null);
                return;
            }
            // IsPtx checks OutFormat as passed, not the lower-cased copy, so only a lower-case
            // "ptx" takes this branch; unlike ConvertBTX, the input file is not deleted.
            if (IsPtx(OutFormat))
            {
                SavePTX.ConvertFromBTX(OutName, InputName, m, 1.0 / Scale, null, saveinv);
                return;
            }

            Matr MM = (m == null) ? Matr.Identity : new Matr(m);
            IVertexEnumerator e = Ver3AEnum.CreateInstance(InputName, PtsExportFormat.BTX, 1, 0);
            bool ok;
            if (getCol == null)
                ok = PtbExporter.Export(e, OutName, MM.ToDouble(), 1.0 / Scale);
            else
                ok = PtbExporter.Export(e, OutName, MM, 1.0 / Scale, getCol, false);
            if (!ok)
                throw new Exception("Cloud not exported: " + OutName);
        }
    }
}
