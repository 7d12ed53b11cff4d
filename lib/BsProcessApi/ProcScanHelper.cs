/*
 * Turns command lines into processing or export runs on a ProcScanInt. ProcessLine normalises each
 * line to "-name:value" and hands it to ProcessScanData, to ExportCloudAndMarkers, or to both when
 * the name is in both grammars. "execute" calls ExecuteTasks, which opens a fresh ProcScanInt for
 * each run and picks the export path when a source cloud or markers file is set, else the
 * processing path. Both paths finish through SaveCloud, CloudSource and GetColor. Temporary BTX
 * files accumulate in m_temps until DeleteTempFiles. The ProcScanInt stays open after a run, so
 * GetPictureFiveArrays can read it until the next run or Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.camera;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using norlania.lib.math.scan;

namespace BsProcessApi
{
    /// <summary>
    /// The command interpreter of ProcessScans. ProcessLine takes one command, as an argument
    /// ("-name:value") or as typed ("name value"), in the grammar of ProcessScanData and
    /// ExportCloudAndMarkers; ExecuteTasks runs the queued work on ProcScanInt: the processing of a
    /// scan (cloud, image, markers, alignment to a base) or, when srccloud or srcmarkers are given,
    /// the export of an already processed cloud and its markers onto a base.
    /// </summary>
    public class ProcScanHelper : IProcScanHelper
    {
        /// <summary>
        /// Replaced whole by SetProcessScanData; ClearTasks only calls its own ClearTasks.
        /// </summary>
        ProcessScanData m_sd = new ProcessScanData();
        /// <summary>
        /// Set to a new empty instance by ClearTasks, so export settings never carry over into the
        /// next run.
        /// </summary>
        ExportCloudAndMarkers m_et = new ExportCloudAndMarkers();
        ProcScanInt m_ps;
        /// <summary>
        /// Index of the exported picture in the current ProcScanInt, or -1 when the run exports
        /// none; GetPictureFiveArrays passes it on.
        /// </summary>
        int m_pic = -1;
        bool m_logToFile = true;
        /// <summary>
        /// Paths of temporary BTX files from CloudSource, each kept once, deleted by
        /// DeleteTempFiles.
        /// </summary>
        readonly List<string> m_temps = new List<string>();

        /// <summary>Commands of the grammar; srccloud, srcmarkers and scanname belong to the export.</summary>
        static readonly string[] s_cmds = { "scan", "areas", "brightness", "lfsmooth", "altitude", "dcorr", "cdist", "base",
            "baseex", "unmatched", "camera", "filters", "coords", "transform", "mrkmode", "markers", "image", "cloud", "trace" };
        /// <summary>
        /// The export grammar shares base, camera, transform, markers and cloud with s_cmds; such
        /// commands are applied to both objects.
        /// </summary>
        static readonly string[] s_export = { "srccloud", "srcmarkers", "scanname", "base", "camera", "transform", "markers", "cloud" };

        /// <summary>
        /// Blank lines are ignored. Unknown names and rejected values are reported on the console
        /// instead of thrown.
        /// </summary>
        public void ProcessLine(string line)
        {
            line = line.Trim();
            if (line == "")
                return;
            // typed form "name value" -> "-name:value"
            if (line[0] != '-')
            {
                int k = line.IndexOf(' ');
                // "base a.txt" has its space at 4 and becomes "-base:a.txt"; "execute" has no
                // space and becomes "-execute".
                line = "-" + (k < 0 ? line : line.Substring(0, k) + ":" + line.Substring(k + 1).Trim());
            }
            // Only the text before the first ':' is the name; the full line, including later
            // colons such as in "C:\x", goes to ApplyString.
            string cmd = line.Substring(1).Split(':')[0];
            if (cmd == "execute")
            {
                // An exception from the run is printed, so ProcessLine never throws from
                // "execute".
                try { ExecuteTasks(); }
                catch (Exception e) { Console.WriteLine("Failed: " + e.Message); }
                return;
            }
            // The non-short-circuit | below makes both objects see a shared command; "Wrong
            // parameters" appears only when every object asked rejects it.
            bool sd = Array.IndexOf(s_cmds, cmd) >= 0, et = Array.IndexOf(s_export, cmd) >= 0;
            if (!sd && !et)
                Console.WriteLine("Unknown command: " + cmd);
            else if (!((sd && m_sd.ApplyString(line)) | (et && m_et.ApplyString(line))))
                Console.WriteLine("Wrong parameters: " + line);
        }

        /// <summary>
        /// Each run closes the previous ProcScanInt and starts a new one with the log reset. After
        /// the run, the tasks are cleared, so the next run needs its commands again.
        /// </summary>
        public ProcStatus ExecuteTasks()
        {
            if (m_ps != null)
                m_ps.Close();
            // the log of the last run is closed with it
            LogWin.Default = LogWin.Null;
            m_ps = new ProcScanInt();
            m_pic = -1;
            // Any export source switches the whole run to ExportAligned; processing settings are
            // then not used.
            bool post = m_et.CloudName != null || m_et.MrkName != null;
            string name = post ? (m_et.CloudName ?? m_et.MrkName) : m_sd.ScanName;
            ProcStatus res = post ? ExportAligned() : Process();
            Console.WriteLine("{0}: {1}", name, res);
            ClearTasks();
            return res;
        }

        /// <summary>Processes the scan: cloud, image and markers, aligned to the base when there is one.</summary>
        ProcStatus Process()
        {
            ProcessScanData sd = m_sd;
            m_ps.SetScanName(sd.ScanName, sd.ZENDENIXName);
            if (m_logToFile)
                m_ps.SetLogName(sd.ScanName, "");
            PScanInfo info = m_ps.GetScanInfo();
            ProcScanParams prm = m_ps.CreateParameters();
            prm.Areas = sd.Areas.ToArray();
            ProcessScanFilters f = sd.Filters;
            prm.UseAMin = f.UseMinAmp; prm.AMin = (int)f.MinAmp;
            prm.UseAMax = f.UseMaxAmp; prm.AMax = (int)f.MaxAmp;
            // distances are given in m
            prm.UseDMin = f.UseMinDist; prm.DMin = (int)(f.MinDist * 1e6);
            prm.UseDMax = f.UseMaxDist; prm.DMax = (int)(f.MaxDist * 1e6);
            prm.UseIncAngle = f.UseIncAngle; prm.IncidenceAngle = f.IncidenceAngle;
            prm.UseGaps = f.UseGapWidth; prm.GapWidth = f.GapWidth;
            prm.UseMinArea = f.UseMinAreaSize; prm.MinArea = f.MinAreaSize;
            prm.CorrectIntensityByDist = sd.AdjustBrightness;
            prm.CentralDistance = sd.CentralDistance;
            prm.LFSmooth = sd.LFSmooth;
            prm.Altitude = sd.Altitude;
            prm.DCorr = sd.DistCorr;

            CloudExportParams cl = sd.CloudParams;
            if (cl.FileName != null && !ProcScanInt.IsMesh(cl.Format))
            {
                int hs;
                double vs;
                // The point fraction is capped by MaxNPoints: a 90x90 degree scan at 10 points per
                // degree has 810000 points, so a limit of 405000 gives 0.5, and Percent 0.8 is cut
                // to 0.5. Mesh formats skip this step; SaveCloud passes them to CreateMesh with
                // the areas.
                m_ps.FindBestDensity(Math.Min(cl.Percent, cl.MaxNPoints / info.GetNPts()), cl.EqRes, out hs, out vs);
                m_ps.SetBTXExport(CloudSource(cl), hs, vs, cl.OnGrid, sd.ExportBrightness);
            }
            PictureExportParams pp = sd.PicParams;
            if (pp.FileName != null)
                m_pic = m_ps.SetPictureExport(Math.Min(pp.Resolution, Math.Sqrt(pp.MaxNPoints / info.GetPictureArea())), pp.Spherical, false);
            // markers are searched on a picture of their own, as for the markers of the converter
            bool needrect;
            bool search = sd.NeedMarkersSearch(out needrect);
            // The marker picture is set up when markers are searched, exported or aligned to a
            // base; otherwise mpic is -1 and the marker block below is skipped.
            int mpic = search || sd.MrkExportParams.FileName != null || sd.BaseMrkData.BaseMrkFile != null || sd.BaseMrkDataEx.BaseMrkFile != null
                ? m_ps.SetPictureExport(35, false, true) : -1;

            ProcStatus res = m_ps.ExecuteTasks(prm);
            // On failure nothing is saved and the status is returned as is.
            if (res != ProcStatus.READY)
                return res;

            // This transformation is the default; a successful base alignment below replaces it.
            double[] trans = m_ps.GetTransformMatrix(sd.CoordSystem, sd.ExtraTransform == null ? null : Matr.LoadMatr(sd.ExtraTransform).ToArray12());
            MarkerAA[] mrks = null, ext = null;
            if (mpic >= 0)
            {
                MarkerSearchParams mp = sd.MrkSearchParams;
                var opt = new MFMarkersOptions();
                // Without SearchMarkers the options stay at their defaults and the limit is 32
                // markers.
                if (sd.SearchMarkers)
                {
                    opt.SSize = (int)(mp.SSize * 745654.0444444445);
                    opt.RMin = mp.RMin * 1000;
                    opt.RMax = mp.RMax * 1000;
                    opt.RectQLim = mp.RectangularQual;
                    opt.SphQLim = mp.SphericalQual;
                    opt.SearchRect = needrect;
                    opt.SearchSph = mp.FindSph;
                    opt.SearchCirc = mp.FindCircular;
                    opt.Threshold = mp.Threshold;
                    opt.MarkersMaxDist = mp.MarkersMaxDist;
                    opt.MarkersMinDist = mp.MarkersMinDist;
                }
                mrks = m_ps.GetMarkers(mpic, sd.SearchMarkers ? mp.MaxNMarkers : 32, opt);
                // the base, else the optional base
                foreach (BaseMarkersData b in new[] { sd.BaseMrkData, sd.BaseMrkDataEx })
                {
                    // The optional base is tried only when the main base is absent or fails to
                    // align. The first success wins and, with ExpandBase, its markers go to
                    // SaveMarkers as extras. If both fail, trans stays as computed above.
                    if (b.BaseMrkFile == null)
                        continue;
                    bool defined;
                    MarkerAA[] bm = m_ps.ReadMarkers(b.BaseMrkFile, DistUnits.GetUnit(b.BaseMrkUnits, 0), out defined);
                    AlignResult ar = m_ps.AlignMarkers(bm, mrks, defined, 50000, 0, b.UseOnlySph, b.FixedOrigin);
                    if (ar.Success)
                    {
                        trans = ar.Transform;
                        ext = b.ExpandBase ? bm : null;
                        break;
                    }
                    Console.WriteLine("Can't align markers to {0}", b.BaseMrkFile);
                }
            }
            // Colours are computed after the markers, because the camera may be placed by them.
            FGetColor col = GetColor(sd.CameraData, sd.ScanName, CloudSource(cl), mrks);

            if (m_pic >= 0)
                m_ps.SavePictureAndGetContext(m_pic, pp.FileName, sd.ExportBrightness);
            if (cl.FileName != null)
                SaveCloud(cl, trans, col, Array.ConvertAll(prm.Areas, SphericalAngle.FromDeg));
            if (sd.MrkExportParams.FileName != null)
                m_ps.SaveMarkers(sd.MrkExportParams.FileName, DistUnits.GetUnit(sd.MrkExportParams.Units, 1000000), mrks, ext, trans);
            return res;
        }

        /// <summary>
        /// Exports a processed cloud and its markers (in scan units) with the transformation given,
        /// else with the one that aligns the markers to the base.
        /// </summary>
        ProcStatus ExportAligned()
        {
            ExportCloudAndMarkers et = m_et;
            // A transform file takes precedence: markers are aligned to the base only when none is
            // given.
            et.CheckFiles();
            double[] trans = et.ExtraTransform == null ? null : Matr.LoadMatr(et.ExtraTransform).ToArray12();
            MarkerAA[] mrks = null;
            bool defined;
            if (et.MrkName != null)
            {
                // The markers are read with unit 1, since they are in scan units; the base is read
                // with unit 0.
                mrks = m_ps.ReadMarkers(et.MrkName, 1, out defined);
                if (trans == null && et.BaseName != null)
                {
                    AlignResult ar = m_ps.AlignMarkers(m_ps.ReadMarkers(et.BaseName, 0, out defined), mrks, defined, 50000, 0);
                    // A failed alignment stops the export before any file is written.
                    if (!ar.Success)
                        return ProcStatus.FAILED;
                    trans = ar.Transform;
                }
            }
            CloudExportParams cl = et.CloudParams;
            if (cl.FileName != null)
            {
                // The processed cloud is copied over the BTX source, overwriting it. For BTX
                // formats this is the output itself, changed in place by SaveCloud; otherwise it
                // is a temporary that is converted.
                File.Copy(et.CloudName, CloudSource(cl), true);
                SaveCloud(cl, trans, GetColor(et.CameraData, et.ScanName, CloudSource(cl), mrks), null);
            }
            if (et.MrkExportParams.FileName != null)
                m_ps.SaveMarkers(et.MrkExportParams.FileName, DistUnits.GetUnit(et.MrkExportParams.Units, 1000000), mrks, null, trans);
            return ProcStatus.READY;
        }

        /// <summary>The BTX the cloud is made from: the cloud itself for the BTX formats, else a temporary.</summary>
        string CloudSource(CloudExportParams cl)
        {
            // Both "btx" and "btxv2" start with "btx". A null file name is returned unchanged.
            if (cl.FileName == null || cl.Format.StartsWith("btx"))
                return cl.FileName;
            // "out/scan.ply" gives "out/scan_$$.btx", as a full path.
            string tmp = IO.GetFullNameWithoutExtension(cl.FileName) + "_$$.btx";
            if (!m_temps.Contains(tmp))
                m_temps.Add(tmp);
            return tmp;
        }

        void SaveCloud(CloudExportParams cl, double[] trans, FGetColor col, SphericalAngle[] angles)
        {
            // GetUnit is passed 1000000 as its second argument.
            double scale = DistUnits.GetUnit(cl.Units, 1000000);
            if (ProcScanInt.IsMesh(cl.Format))
                m_ps.CreateMesh(cl.FileName, cl.Format, scale, trans, angles, col, cl.Percent * 100);
            else if (cl.Format.StartsWith("btx"))
                m_ps.ChangeBTXInPlace(cl.FileName, cl.Format == "btxv2", (int)scale, trans, col);
            else
                m_ps.ConvertBTX(cl.FileName, cl.Format, CloudSource(cl), scale, trans, col, true);
        }

        /// <summary>Colours of the points from the photos of the camera, placed by the markers or the cloud.</summary>
        FGetColor GetColor(ProcessCameraInfo cd, string scan, string btx, MarkerAA[] mrks)
        {
            // Returns null when no camera is described or none can be created.
            if (!cd.HasCamera())
                return null;
            ICamera cam = m_ps.CreateCamera(cd.CameraParameters, cd.PhotoFolder, scan);
            if (cam == null)
                return null;
            // The camera is placed by the markers only when asked and when markers exist. It is
            // refined from the cloud only when a BTX path is known.
            if (cd.NeedMarkers && mrks != null)
                m_ps.FindCameraPosition(cam, mrks);
            if (cd.ImprovePosition && btx != null)
                cam = m_ps.ImproveCameraPosition(cam, btx, cd.PhotoFolder, true);
            // without contrast and saturation the colours of the photos
            return cd.Contrast == 0 && cd.Saturation == 0 ? (FGetColor)cam.GetColor : new AdjustColor(cd.Contrast, cd.Saturation).SetSource(cam.GetColor);
        }

        /// <summary>
        /// Only files that exist are deleted, but every path is forgotten.
        /// </summary>
        public void DeleteTempFiles()
        {
            foreach (string f in m_temps)
                if (File.Exists(f))
                    File.Delete(f);
            m_temps.Clear();
        }

        public void ClearTasks()
        {
            m_sd.ClearTasks();
            m_et = new ExportCloudAndMarkers();
        }

        /// <summary>
        /// After Close, GetPictureFiveArrays returns null until the next run.
        /// </summary>
        public void Close()
        {
            if (m_ps != null)
                m_ps.Close();
            m_ps = null;
            LogWin.Default = LogWin.Null;
        }

        public string GetMainName()
        {
            // The processing scan name wins; the export's name is used when it is null.
            return m_sd.ScanName ?? m_et.ScanName;
        }

        public bool LogToFile
        {
            set { m_logToFile = value; }
        }

        public void SetExportCloudData(ExportCloudAndMarkers _et)
        {
            m_et = _et;
        }

        public void SetProcessScanData(ProcessScanData _sd)
        {
            m_sd = _sd;
        }

        public FiveArrays GetPictureFiveArrays(bool longJump = true)
        {
            // Returns null before the first run and after Close.
            return m_ps == null ? null : m_ps.GetPictureFiveArrays(m_pic, longJump);
        }
    }
}
