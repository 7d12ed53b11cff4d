/*
 * Holds the settings and scan list behind C3D processing and hands work to a ProcessC3DAsyncTasks
 * queue. Settings live in a C3DProcType object that the constructor loads from an XML file and
 * Close writes back, and most properties read and write straight through to it. SetFolder lists
 * the .c3d scans of a folder and opens the log for it. ProcessFiles turns chosen scans into queued
 * tasks for a mode. When monitoring is on, CheckNewC3D picks up new scans whose size and times
 * stay the same over two polls and queues them in the last used mode. m_lockObj guards the scan
 * lists and the queue across ProcessFiles, the monitor poll and ClearQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.processing.camera;
using melvania.processing.mflib.helper;
using melvania.sc.registry;
using norlania.lib.math.io;
using norlania.lib.math.scan;

namespace melvania.ProcessC3DModel
{
    /// <summary>
    /// Represents the model part of the ProcessC3D solution
    /// </summary>
    public partial class ProcessC3DFormModel
    {
        #region constants
        /// <summary>
        /// make ptx from c3d
        /// </summary>
        public const int PROCESS_SINGLE = 0;
        /// <summary>
        /// prealign
        /// </summary>
        public const int PROCESS_PREALIGN = 1;

        /// <summary>
        /// postalign ptx files
        /// </summary>
        public const int PROCESS_POSTALIGN = 2;

        /// <summary>
        /// make ptx from c3d and collect csv statistics
        /// </summary>
        public const int PROCESS_SINGLE_STAT = 3;
        #endregion

        #region Fields
        /// <summary>
        /// Settings tree loaded from and saved to m_infFile. The constructor and ImportSettings
        /// create Filters and Photos when a loaded file lacks them; the other groups are used as
        /// loaded.
        /// </summary>
        private C3DProcType m_info;

        /// <summary>
        /// Path of the settings file. Close saves back to it, while ExportSettings writes to
        /// another path without changing it.
        /// </summary>
        private string m_infFile;
        /// <summary>
        /// Set through MonitorFolder. When true, ProcessFiles widens user-started single and
        /// prealign runs to the whole folder, and CheckNewC3D is allowed to poll.
        /// </summary>
        private bool m_MonitorFolder;
        /// <summary>
        /// Mode of the last single, prealign or single-stat run, which the monitor reuses for new
        /// scans. -1 means no mode, and CheckNewC3D then returns false. SetFolder and turning
        /// monitoring off reset it to -1.
        /// </summary>
        private int m_ProcessModeHit;
        /// <summary>
        /// Scans of the current folder, one per base name, with FName holding the folder plus the
        /// name without extension. SetFolder replaces it and the monitor poll adds to it; it is
        /// null until SetFolder runs.
        /// </summary>
        private List<ScanData> m_scans;
        #endregion

        #region async callback

        /// <summary>
        /// Receives the output lines passed to UpdateChanges. It is called there without a null
        /// check, so it must be set first.
        /// </summary>
        public Action<List<string>> m_callback;

        /// <summary>
        /// callback for updating info about scan
        /// </summary>
        public Action<ScanData> m_updateScan;
        #endregion

        #region callback functions


        /// <summary>
        /// Returns the live list, not a copy, so callers also see scans the monitor adds later.
        /// </summary>
        public List<ScanData> Scans
        {
            get { return m_scans; }
        }


        #region delegates

        /// <summary>
        /// callback for registering unknown zendenix file
        /// </summary>
        public Func<string, string> AskZENDENIX;
        #endregion

        /// <summary>
        /// Uses FormPrefs.xml in the application directory as the settings file.
        /// </summary>
        public ProcessC3DFormModel()
            : this(Path.Combine(AppDirs.ApplicationDirectory, "FormPrefs.xml"))
        {
        }
        #endregion

        /// <summary>
        /// Folder last given to SetFolder. Photo folder lookups and the monitor poll resolve paths
        /// against it.
        /// </summary>
        private string m_curFolder;

        /// <summary>
        /// Task queue, built at the end of the constructor with a reference back to this model.
        /// </summary>
        private ProcessC3DAsyncTasks m_async;

        #region constructors
        /// <summary>
        /// Serialises ProcessFiles, the monitor poll and ClearQueue. The poll calls ProcessFiles
        /// while holding it, which works because a C# lock is re-entrant on the same thread.
        /// </summary>
        private object m_lockObj = new object();
        /// <summary>
        /// Files the monitor poll has seen but not yet accepted, with their size and times.
        /// ProcessFiles creates it on its first call.
        /// </summary>
        private List<NewScanData> m_newscans;

        /// <summary>
        /// Loads settings from the file. When the file is missing or does not load as C3DProcType,
        /// a default object is built with every group created.
        /// </summary>
        public ProcessC3DFormModel(string fname)
        {
            m_infFile = fname;
            if (File.Exists(m_infFile))
                m_info = XmlClassHelper.LoadXML(m_infFile, typeof (C3DProcType)) as C3DProcType;
            if (m_info == null)
            {
                // defaults
                m_info = new C3DProcType();
                m_info.Cloud = new C3DCloudType();
                m_info.Markers = new C3DMarkersType();
                m_info.Picture = new C3DPictureType();
                m_info.ProcPars = new C3DProcessType();
                m_info.Sector = new C3DSectorType();
                m_info.System = new C3DSystemType();
                m_info.UCS = new C3DUCSType();
                m_info.Filters = new C3DFiltersType();
                m_info.Photos = new C3DPhotosType();
            }
            else
            {
                // A loaded file may lack these two groups. They are created so that the Filters
                // and Photos properties have an object to read.
                if (m_info.Filters == null)
                    m_info.Filters = new C3DFiltersType();
                if (m_info.Photos == null)
                    m_info.Photos = new C3DPhotosType();
            }
            // A remembered scan folder that no longer exists is replaced by an empty string.
            if (!string.IsNullOrEmpty(LastScanFolder) && !Directory.Exists(LastScanFolder))
                LastScanFolder = "";
            // Built after m_info is ready, because the queue is given this model.
            m_async = new ProcessC3DAsyncTasks(this);
        }

        #endregion

        /// <summary>
        /// shutting down. store options and shut down processes
        /// </summary>
        public void Close()
        {
            // Settings are saved before the queue is closed.
            Save();
            m_async.Close();
        }


        private void Save()
        {
            // Writes the whole settings tree, including every value set through the option
            // properties, to m_infFile.
            XmlClassHelper.XMLSave(m_info, typeof(C3DProcType), m_infFile);
        }

        #region Options

        /// <summary>
        /// The option properties from here on pass straight through to groups of m_info. Their
        /// values are therefore written by Save and carried by ExportSettings and ImportSettings.
        /// </summary>
        public bool ReProcess
        {
            get { return m_info.System.ReProcess; }
            set { m_info.System.ReProcess = value; }
        }

        public bool HideWindow
        {
            get { return m_info.System.HideWindow; }
            set { m_info.System.HideWindow = value; }
        }

        public int NKernels
        {
            get { return m_info.System.NKernel; }
            set
            {
                // The new kernel count reaches the queue at once. ProcessFiles also pushes it
                // again before each run.
                m_info.System.NKernel = value;
                if (m_async != null)
                    m_async.SetNKern(NKernels);
            }
        }

        public bool WaitForUser
        {
            get { return m_info.System.WaitForUser; }
            set { m_info.System.WaitForUser = value; }
        }

        public bool DeleteTempFiles
        {
            get { return m_info.System.DeleteTempFiles; }
            set { m_info.System.DeleteTempFiles = value; }
        }

        public string LastScanFolder
        {
            get { return m_info.System.LastScanFolder; }
            set { m_info.System.LastScanFolder = value; }
        }

        public bool MonitorFolder
        {
            get { return m_MonitorFolder; }
            set
            {
                // Turning monitoring off also drops the remembered mode. CheckNewC3D then returns
                // false until ProcessFiles sets a mode again.
                m_MonitorFolder = value;
                if (!value)
                    m_ProcessModeHit = -1;
            }
        }


        #region affects prealign

        public bool AbsPan
        {
            get { return m_info.UCS.AbsPan; }
            set { m_info.UCS.AbsPan = value; }
        }


        public bool UseTilt
        {
            get { return m_info.UCS.UseTilt; }
            set { m_info.UCS.UseTilt = value; }
        }

        public bool ZUp
        {
            get { return m_info.UCS.ZUp; }
            set { m_info.UCS.ZUp = value; }
        }

        public bool AltCoord
        {
            get { return m_info.UCS.AltCoord; }
            set { m_info.UCS.AltCoord = value; }
        }

        public bool UseTransFiles
        {
            get { return m_info.UCS.UseTransFiles; }
            set { m_info.UCS.UseTransFiles = value; }
        }

        public string Units
        {
            get { return m_info.UCS.Units; }
            set { m_info.UCS.Units = value; }
        }


        public bool UseTargetsBase
        {
            get { return m_info.UCS.UseTargetsBase; }
            set { m_info.UCS.UseTargetsBase = value; }
        }

        public string TargetsBase
        {
            get { return m_info.UCS.TargetsBase; }
            set { m_info.UCS.TargetsBase = value; }
        }

        public bool UseTargetsBaseEx
        {
            get { return m_info.UCS.UseTargetsBaseEx; }
            set { m_info.UCS.UseTargetsBaseEx = value; }
        }

        public string TargetsBaseEx
        {
            get { return m_info.UCS.TargetsBaseEx; }
            set { m_info.UCS.TargetsBaseEx = value; }
        }

        public bool Unmatched
        {
            get { return m_info.UCS.Unmatched; }
            set { m_info.UCS.Unmatched = value; }
        }


        public string BaseUnits
        {
            get { return m_info.UCS.BaseUnits; }
            set { m_info.UCS.BaseUnits = value; }
        }

        public bool ChangeMarkersFromBase
        {
            get { return m_info.UCS.ChangeMarkersFromBase; }
            set { m_info.UCS.ChangeMarkersFromBase = value; }
        }

        public bool UseOldTraFiles
        {
            get { return m_info.UCS.UseOldTraFiles; }
            set { m_info.UCS.UseOldTraFiles = value; }
        }
        #endregion

        public bool ZENDENIXFromScan
        {
            get { return m_info.ProcPars.ZENDENIXFromScan; }
            set { m_info.ProcPars.ZENDENIXFromScan = value; }
        }

        /// <summary>
        /// folder from ifwere should be searched zendenix file by id
        /// </summary>
        public string ZENDENIXFolder
        {
            get { return m_info.ProcPars.ZENDENIXFolder; }
            set { m_info.ProcPars.ZENDENIXFolder = value; }
        }


        public double CDist
        {
            get { return m_info.ProcPars.CDist; }
            set { m_info.ProcPars.CDist = value; }
        }


        #region affect postalign, mat

        public double Altitude
        {
            get { return m_info.ProcPars.Altitude; }
            set { m_info.ProcPars.Altitude = value; }
        }

        public int LFSmooth
        {
            get { return m_info.ProcPars.LFSmooth; }
            set { m_info.ProcPars.LFSmooth = value; }
        }


        public bool UseSector
        {
            get { return m_info.Sector.UseSector; }
            set { m_info.Sector.UseSector = value; }
        }

        public int ScanSide
        {
            get { return m_info.Sector.ScanSide; }
            set { m_info.Sector.ScanSide = value; }
        }

        public double SectorBottom
        {
            get { return m_info.Sector.SectorBottom; }
            set { m_info.Sector.SectorBottom = value; }
        }

        public double SectorTop
        {
            get { return m_info.Sector.SectorTop; }
            set { m_info.Sector.SectorTop = value; }
        }

        public double SectorLeft
        {
            get { return m_info.Sector.SectorLeft; }
            set { m_info.Sector.SectorLeft = value; }
        }

        public double SectorRight
        {
            get { return m_info.Sector.SectorRight; }
            set { m_info.Sector.SectorRight = value; }
        }
        #endregion

        #region Cloud

        public bool SavePointCloud
        {
            get { return m_info.Cloud.SavePointCloud; }
            set { m_info.Cloud.SavePointCloud = value; }
        }

        public string CloudFormat
        {
            get { return m_info.Cloud.CloudFormat; }
            set { m_info.Cloud.CloudFormat = value; }
        }

        public double XYZDensity
        {
            get { return m_info.Cloud.XYZDensity; }
            set { m_info.Cloud.XYZDensity = value; }
        }


        public bool AdjAmp
        {
            get { return m_info.Cloud.AdjAmp; }
            set { m_info.Cloud.AdjAmp = value; }
        }

        public bool NormAmp
        {
            get { return m_info.Cloud.NormAmp; }
            set { m_info.Cloud.NormAmp = value; }
        }

        public double NormAmpPercent
        {
            get { return m_info.Cloud.NormAmpPercent; }
            set { m_info.Cloud.NormAmpPercent = value; }
        }

        public int GridPoints
        {
            get { return m_info.Cloud.GridPoints; }
            set { m_info.Cloud.GridPoints = value; }
        }


        public bool PTXEqResol
        {
            get { return m_info.Cloud.PTXEqResol; }
            set { m_info.Cloud.PTXEqResol = value; }
        }
        #endregion

        #region picture

        public bool SaveImage
        {
            get { return m_info.Picture.SaveImage; }
            set { m_info.Picture.SaveImage = value; }
        }
        public string ImgFormat
        {
            get { return m_info.Picture.ImgFormat; }
            set { m_info.Picture.ImgFormat = value; }
        }
        public double Res2D
        {
            get { return m_info.Picture.Res2D; }
            set { m_info.Picture.Res2D = value; }
        }

        public bool SphericalImg
        {
            get { return m_info.Picture.SphericalImg; }
            set { m_info.Picture.SphericalImg = value; }
        }
        #endregion


        #region markers

        public bool SearchMarkers
        {
            get { return m_info.Markers.SearchMarkers; }
            set { m_info.Markers.SearchMarkers = value; }
        }

        public string MarkersFormat
        {
            get { return m_info.Markers.MarkersFormat; }
            set { m_info.Markers.MarkersFormat = value; }
        }

        public int MaxNMarkers
        {
            get { return m_info.Markers.MaxNMarkers; }
            set { m_info.Markers.MaxNMarkers = value; }
        }


        public bool RectangularMarkers
        {
            get { return m_info.Markers.Rectangular; }
            set { m_info.Markers.Rectangular = value; }
        }

        public bool SphericalMarkers
        {
            get { return m_info.Markers.Spherical; }
            set { m_info.Markers.Spherical = value; }
        }

        public bool CircularMarkers
        {
            get { return m_info.Markers.Circular; }
            set { m_info.Markers.Circular = value; }
        }


        public int Threshold
        {
            get { return m_info.Markers.Threshold; }
            set { m_info.Markers.Threshold = value; }
        }

        public double MarkersRMin
        {
            get { return m_info.Markers.RMin; }
            set { m_info.Markers.RMin = value; }
        }

        public double MarkersRMax
        {
            get { return m_info.Markers.RMax; }
            set { m_info.Markers.RMax = value; }
        }

        public double RectangularQual
        {
            get { return m_info.Markers.RectangularQual; }
            set { m_info.Markers.RectangularQual = value; }
        }

        public double SphericalQual
        {
            get { return m_info.Markers.SphericalQual; }
            set { m_info.Markers.SphericalQual = value; }
        }


        public int MarkersMaxDist
        {
            get { return m_info.Markers.MarkersMaxDist; }
            set { m_info.Markers.MarkersMaxDist = value; }
        }

        public int MarkersMinDist
        {
            get { return m_info.Markers.MarkersMinDist; }
            set { m_info.Markers.MarkersMinDist = value; }
        }


        public double MarkersSSize
        {
            get { return m_info.Markers.SSize; }
            set { m_info.Markers.SSize = value; }
        }
        #endregion

        #endregion

        #region Filters


        public bool UseMinAmp
        {
            get { return m_info.Filters.UseMinAmp; }
            set { m_info.Filters.UseMinAmp = value; }
        }

        public bool UseMaxAmp
        {
            get { return m_info.Filters.UseMaxAmp; }
            set { m_info.Filters.UseMaxAmp = value; }
        }

        public bool UseSmallAreas
        {
            get { return m_info.Filters.UseSmallAreas; }
            set { m_info.Filters.UseSmallAreas = value; }
        }

        public bool UseIncAngle
        {
            get { return m_info.Filters.UseIncAngle; }
            set { m_info.Filters.UseIncAngle = value; }
        }

        public bool UseGap
        {
            get { return m_info.Filters.UseGap; }
            set { m_info.Filters.UseGap = value; }
        }

        public bool UseMinDist
        {
            get { return m_info.Filters.UseMinDist; }
            set { m_info.Filters.UseMinDist = value; }
        }

        public bool UseMaxDist
        {
            get { return m_info.Filters.UseMaxDist; }
            set { m_info.Filters.UseMaxDist = value; }
        }



        public double MinAmp
        {
            get { return m_info.Filters.MinAmp; }
            set { m_info.Filters.MinAmp = value; }
        }

        public double MaxAmp
        {
            get { return m_info.Filters.MaxAmp; }
            set { m_info.Filters.MaxAmp = value; }
        }

        public double SmallAreas
        {
            get { return m_info.Filters.SmallAreas; }
            set { m_info.Filters.SmallAreas = value; }
        }

        public double IncAngle
        {
            get { return m_info.Filters.IncAngle; }
            set { m_info.Filters.IncAngle = value; }
        }

        public double Gap
        {
            get { return m_info.Filters.Gap; }
            set { m_info.Filters.Gap = value; }
        }

        public double MinDist
        {
            get { return m_info.Filters.MinDist; }
            set { m_info.Filters.MinDist = value; }
        }

        public double MaxDist
        {
            get { return m_info.Filters.MaxDist; }
            set { m_info.Filters.MaxDist = value; }
        }
        #endregion

        #region Photos


        public bool UseCamera
        {
            get { return m_info.Photos.UseCamera; }
            set { m_info.Photos.UseCamera = value; }
        }

        public bool GetCameraParamsFromXML
        {
            get { return m_info.Photos.GetCameraParamsFromXML; }
            set { m_info.Photos.GetCameraParamsFromXML = value; }
        }

        public string CameraConfig
        {
            get { return m_info.Photos.CameraConfig; }
            set { m_info.Photos.CameraConfig = value; }
        }

        public bool ImproveCameraForOnScanner
        {
            get { return m_info.Photos.ImproveCameraForOnScanner; }
            set { m_info.Photos.ImproveCameraForOnScanner = value; }
        }

        public bool CameraSaveDiffPictures
        {
            get { return m_info.Photos.SaveDiffPictures; }
            set { m_info.Photos.SaveDiffPictures = value; }
        }

        public double Contrast
        {
            get { return m_info.Photos.Contrast; }
            set { m_info.Photos.Contrast = value; }
        }

        public double Saturation
        {
            get { return m_info.Photos.Saturation; }
            set { m_info.Photos.Saturation = value; }
        }
        #endregion


        /// <summary>
        /// Extension for the current cloud format, mapped by ExtensionByCloudFormat.
        /// </summary>
        public string CurrentExt
        {
            get { return ExtensionByCloudFormat(CloudFormat); }
        }


        /// <summary>
        /// Maps a cloud format name to a file extension. btxv2 and btxv6 give btx and xyzt gives
        /// xyz; any other value, e.g. ptx, comes back unchanged, null included.
        /// </summary>
        public static string ExtensionByCloudFormat(string fmt)
        {
            if (fmt == "btxv2" || fmt == "btxv6")
                return "btx";
            if (fmt == "xyzt")
                return "xyz";
            return fmt;
        }

        /// <summary>
        /// Rebuilds the scan list from the .c3d files in a folder and refreshes each scan. Example:
        /// scan02.c3d, scan01.c3d and scan01_tr.c3d give two scans, dir\scan01 then dir\scan02,
        /// because _tr files are skipped and names are sorted.
        /// </summary>
        public void SetFolder(string _dir)
        {
            var result = new List<string>();
            AddFiles(result, _dir, "c3d");
            result.Sort(); // name ascending;
            m_scans = result.ConvertAll(
                a =>
                    new ScanData
                        {
                            FName = Path.Combine(_dir, a)
                        }
                );
            m_curFolder = _dir;
            UpdateAll();
            // Choosing a folder drops the mode remembered for monitoring, so new files are not
            // queued automatically until the next run.
            m_ProcessModeHit = -1;
            // The log is reopened only when the folder differs from the one being logged. Choosing
            // the same folder again keeps the current log.
            if (string.IsNullOrEmpty(ProcessC3DLog.m_ScanFolder) || !String.Equals(ProcessC3DLog.m_ScanFolder, m_curFolder))
            {
                ProcessC3DLog.CloseLog();
                ProcessC3DLog.m_ScanFolder = m_curFolder;
                ProcessC3DLog.OpenLog();
                ProcessC3DLog.WriteToLog("ProcessC3DShell v"+melvania.c3d2ptx.ScannerHelper.sEnvironment.FullVersion);
            }

        }


        /// <summary>
        /// Calls Update on each scan in m_scans, so SetFolder must have filled the list first.
        /// </summary>
        public void UpdateAll()
        {
            foreach (var xx in m_scans)
                UpdateOne(xx);
        }

        public void UpdateOne(ScanData _sd)
        {
            _sd.Update();
        }

        /// <summary>
        /// Per-scan photo folder name: the file name of FName plus _img. For example, FName
        /// dir\scan01 gives scan01_img.
        /// </summary>
        private string GetPhotoFolderName(ScanData s)
        {
            return Path.GetFileName(s.FName) + "_img";
        }

        /// <summary>
        /// Picks a photo folder in this order. With x null, it takes the first scan in list order
        /// whose _img folder qualifies; otherwise it tries x's own _img folder. Then it tries
        /// Photos, then Images, all under m_curFolder. It returns null when none of them holds a
        /// .jpg or .tif file.
        /// </summary>
        private string SelectPhotoFolder(ScanData x)
        {
            var wraith =
                     null as string;
            if (x == null)
            {
                foreach (var xx in m_scans)
                    if (SetGoodPhotoFolder(GetPhotoFolderName(xx), ref wraith))
                        return wraith;
            }
            else if (SetGoodPhotoFolder(GetPhotoFolderName(x), ref wraith))
                return wraith;
            if (SetGoodPhotoFolder("Photos", ref wraith))
                return wraith;
            if (SetGoodPhotoFolder("Images", ref wraith))
                return wraith;
            return null;
        }

        /// <summary>
        /// Sets res and returns true only when the folder under m_curFolder qualifies; otherwise
        /// res is left as it was.
        /// </summary>
        private bool SetGoodPhotoFolder(string fn, ref string res)
        {
            var pth = Path.Combine(m_curFolder, fn);
            if (!GoodPhotoFolder(pth))
                return false;
            res = pth;
            return true;
        }

        /// <summary>
        /// A folder qualifies when it exists and directly holds at least one .jpg or .tif file;
        /// subfolders are not searched.
        /// </summary>
        private bool GoodPhotoFolder(string path)
        {
            if (!Directory.Exists(path))
                return false;
            return Directory.GetFiles(path, "*.jpg").Length > 0 ||
                   Directory.GetFiles(path, "*.tif").Length > 0;
        }

        /// <summary>
        /// Adds the base names of files with the given extension, skipping names that end in _tr
        /// and names already in the list.
        /// </summary>
        private void AddFiles(List<string> _flist, string _dir, string _ext)
        {
            foreach (var f in Directory.GetFiles(_dir, "*." + _ext))
            {
                var fne = Path.GetFileNameWithoutExtension(f);
                if (!fne.EndsWith("_tr") && !_flist.Contains(fne))
                    _flist.Add(fne);
            }
        }

        /// <summary>
        /// Builds the text report for a scan: header fields from its C3D file, then each line of a
        /// neighbouring _stat.txt indented by four spaces, then one line per expected result file.
        /// Update is called before HasC3D and GetC3D are read.
        /// </summary>
        public string GetInfo(ScanData _sdat)
        {
            _sdat.Update();
            var c3d = _sdat.GetC3D();
            var info = "";

            if (_sdat.HasC3D)
            {
                var header = MFHelper.ReadScanHeader(c3d);
                info += String.Format("Scan: {0}\r\n", c3d);
                info += String.Format("  Created: {0}\r\n", header.ScanTime);
                info += String.Format("  Scanner Id: {0}\r\n", header.ScannerId);
                info += String.Format("  Configuration: {0}\r\n", header.ConfigName);
                info += String.Format("  ZENDENIX Name: {0}\r\n", header.PrvName);
                info += String.Format("  Scan Sector: {0}..{1}\r\n", header.AngleStart, header.AngleEnd);
                info += String.Format("  HDens: {0} PPD\r\n", header.HDens);
                info += String.Format("  VDens: {0} PPD\r\n", header.VDens);
                info += String.Format("  Scan Areas: {0}\r\n", header.ScanAreas);

                // The stat file name is the scan's full name without its extension plus _stat.txt.
                var scanXX = IO.GetFullNameWithoutExtension(c3d);
                var scanStat = scanXX + "_stat.txt";
                if (File.Exists(scanStat))
                    using (StreamReader str = new StreamReader(scanStat))
                    {
                        while (true)
                        {
                            var line = str.ReadLine();
                            if (line == null) break;
                            info += "    " + line + "\r\n";
                        }
                    }
            }
            else
                info += "No Scan\r\n";
            // Result lines are added even when there is no scan, one per output switched on in the
            // settings.
            foreach (var pair in GetResultFiles(_sdat))
                info += String.Format("{0}: {1}\r\n", pair.Key, pair.Value);

            return info;
        }

        /// <summary>
        /// Returns the parameters file that FindZENDENIX finds, or null when it gives null or an
        /// empty string.
        /// </summary>
        private string GetZENDENIXName(string c3d)
        {
            string id;
            var zendenix = FindZENDENIX(c3d, out id);
            if (string.IsNullOrEmpty(zendenix))
                return null;
            return zendenix;
        }

        /// <summary>
        /// True only when the camera is on, its config file exists and is non-empty, and
        /// CameraProcessing reports an iStar image for it.
        /// </summary>
        private bool IsIStarCamera()
        {
            if (!UseCamera)
                return false;
            if (!CheckFile(CameraConfig))
                return false;
            return CameraProcessing.IsIStarImage(CameraConfig);
        }

        /// <summary>
        /// True when the camera is on with a usable config that is not iStar, and its camera type
        /// is known and, compared in lower case, is not onscanner.
        /// </summary>
        private bool CameraNeedMarkers()
        {
            if (!UseCamera)
                return false;
            if (!CheckFile(CameraConfig))
                return false;
            if (IsIStarCamera())
                return false;
            var tp = CameraProcessing.GetCameraType(CameraConfig);
            return tp != null && tp.ToLower() != "onscanner";
        }

        private string GetPhotoFolder(ScanData x)
        {
            return SelectPhotoFolder(x);
        }

        /// <summary>
        /// A scan counts as processed when every result file switched on in the settings exists and
        /// is non-empty. With no outputs switched on the list is empty, so the result is true.
        /// </summary>
        public bool IsProcessed(ScanData _sdat)
        {
            var flist = GetResultFiles(_sdat);
            foreach (var xx in flist.Values)
                if (!CheckFile(xx))
                    return false;
            return true;
        }

        /// <summary>
        /// Keys are Cloud, Image and Markers, each added only when its output is switched on. Image
        /// and marker names come from GetResName with their own format.
        /// </summary>
        private Dictionary<string, string> GetResultFiles(ScanData _sdat)
        {
            var flist = new Dictionary<string, string>();
            if (SavePointCloud)
                flist.Add("Cloud", _sdat.GetPTS(CloudFormat));
            if (SaveImage)
                flist.Add("Image", _sdat.GetResName(ImgFormat));
            if (SearchMarkers)
                flist.Add("Markers", _sdat.GetResName(MarkersFormat));
            return flist;
        }

        /// <summary>
        /// A file passes when the name is set, the file exists and its length is not zero. The
        /// stream is opened only to read that length.
        /// </summary>
        static private bool CheckFile(string s)
        {
            if (s == null || s == "" || !File.Exists(s))
                return false;
            var f = new FileStream(s, FileMode.Open, FileAccess.Read);
            var res = f.Length != 0;
            f.Close();
            return res;
        }

        /// <summary>
        /// Queues work for the given scans in one of the PROCESS_ modes. The kernel count and the
        /// sector limits are applied first, then the task list is built under the lock. The monitor
        /// poll passes true for _fromMonitor along with just its new scan.
        /// </summary>
        public void ProcessFiles(List<ScanData> files, int mode, bool _fromMonitor = false)
        {
            m_async.SetNKern(NKernels);
            CheckSector();
            lock (m_lockObj)
            {
                if (m_newscans == null)
                    m_newscans = new List<NewScanData>();
                // With monitoring on, a user-started single or prealign run covers the whole
                // folder list instead of the chosen scans. Monitor calls keep their single scan.
                if (!_fromMonitor && m_MonitorFolder)
                {
                    if (mode == PROCESS_SINGLE || mode == PROCESS_PREALIGN)
                        files = Scans;
                }
                // Each ScanData becomes a ProcessScanData through BuildProcessScanData, and the
                // switch then picks which derived tasks to queue.
                var fproc = files.ConvertAll(BuildProcessScanData);
                switch (mode)
                {
                    case PROCESS_SINGLE:
                        m_async.AddTasks(fproc, ReProcess);
                        // Remembering the mode lets the monitor queue new scans the same way.
                        m_ProcessModeHit = mode;
                        break;
                    case PROCESS_PREALIGN:
                        m_async.AddTasks(fproc.ConvertAll(x => x.GetPreAlign()), ReProcess);
                        m_ProcessModeHit = mode;
                        break;
                    // Postalign queues prealign tasks without reprocessing, then the align task
                    // over their marker files, then the postalign tasks. It leaves the remembered
                    // mode unchanged, so the monitor never repeats it.
                    case PROCESS_POSTALIGN:

                        m_async.AddTasks(fproc.ConvertAll(x => x.GetPreAlign()), false);
                        AddAlignTask(fproc);
                        m_async.AddPostAlignTasks(fproc.ConvertAll(x => x.GetPostAlign()));
                        break;
                    case PROCESS_SINGLE_STAT:
                        // The same tasks as PROCESS_SINGLE, plus a csv statistics task for the
                        // folder.
                        m_async.AddTasks(fproc, ReProcess);
                        AddCsvStatTask(fproc);
                        m_ProcessModeHit = mode;
                        break;
                }
            }
        }
        #region Tasks

        /// <summary>
        /// Builds the align task from each scan's marker file. With a targets base, its file, its
        /// units and the marker-change flag are passed; without one, nulls and false are passed.
        /// The fourth argument is always the inverse of UseOldTraFiles.
        /// </summary>
        private void AddAlignTask(List<ProcessScanData> fproc)
        {
            var flist = fproc.ConvertAll(x => x.GetMrkName());
            if (UseTargetsBase)
                m_async.AddAlignTask(flist, TargetsBase, BaseUnits, !UseOldTraFiles, ChangeMarkersFromBase);
            else m_async.AddAlignTask(flist, null, null, !UseOldTraFiles, false);
        }

        /// <summary>
        /// Needs at least one scan, because the folder is taken from the first scan's name.
        /// </summary>
        private void AddCsvStatTask(List<ProcessScanData> fproc)
        {
            m_async.AddCsvStatTask(Path.GetDirectoryName(fproc[0].ScanName));
        }
        #endregion

        /// <summary>
        /// Returns true if parameters are found, or if no id is needed. Otherwise it keeps asking
        /// through AskZENDENIX until the chosen file carries the same scanner id, then registers it. It
        /// returns false if there is no callback or the user cancels by returning null.
        /// </summary>
        private bool RegisterZENDENIX(ScanData fn1)
        {
            var c3d = fn1.GetC3D();
            string id;
            if (FindZENDENIX(c3d, out id) != null)
                return true;
            if (id == null)
                return true;
            if (AskZENDENIX == null)
                return false;
            string fn;
            do
            {
                fn = AskZENDENIX(id);
                if (fn == null)
                    return false;
            }
            while (GetZENDENIXId(fn) != id);
            // fn is a string, so this calls the public overload that registers the file, not this
            // method again.
            RegisterZENDENIX(fn);
            return true;
        }



        /// <summary>
        /// Builds the angular region to process. Without UseSector, left and right are -2520 and
        /// 2520, and bottom and top are 45 and 180. Bit 1 of ScanSide adds the region bottom..top,
        /// and bit 2 adds its mirror -top..-bottom. For example, ScanSide 3 with 45 and 180 gives
        /// 45..180 and -180..-45, while ScanSide 0 gives an empty polygon.
        /// </summary>
        private ZPolygon GetSector()
        {
            var sect = new ZPolygon();
            double l, r, t, b;
            if (UseSector)
            {
                l = SectorLeft;
                r = SectorRight;
                t = SectorTop;
                b = SectorBottom;
            }
            else
            {
                l = -180 * 14;
                r = +180 * 14;
                b = 45;
                t = 180;
            }
            if ((ScanSide & 1) != 0)
                sect.AddRegion(l, r, b, t);
            if ((ScanSide & 2) != 0)
                sect.AddRegion(l, r, -t, -b);
            return sect;
        }

        /// <summary>
        /// True when the folder name is set, the folder exists and it holds at least one file
        /// matching the pattern.
        /// </summary>
        private bool CheckFolder(string _FolderName, string _pattern)
        {
            if (_FolderName == "" || _FolderName == null || !Directory.Exists(_FolderName))
                return false;
            return Directory.GetFiles(_FolderName, _pattern).Length > 0;
        }

        /// <summary>
        /// Units for output. The formats ptb, pld, btx, btxv2 and msh always give um, and a setting
        /// of µm is written as um; any other setting passes through unchanged.
        /// </summary>
        private string GetUnits()
        {
            if (Array.IndexOf(new[] { "ptb", "pld", "btx", "btxv2", "msh" }, CloudFormat) >= 0)
                return "um";
            if (Units == "µm")
                return "um";
            return Units;
        }

        public string FindZENDENIX(string x, out string id)
        {
            // When ZENDENIXFromScan is set, no lookup is done and id comes back null, so RegisterZENDENIX
            // treats the scan as needing nothing.
            if (ZENDENIXFromScan)
            {
                id = null;
                return null;
            }
            // Reads the scanner id from the scan file and asks GetScannerParamsFile for the file
            // registered under it, discarding that call's text output through TextWriter.Null. A
            // non-null result counts as found in RegisterZENDENIX.
            var id1 = MFHelper.GetScannerIdFromFile(x);
            id = id1;
            return getrpr.GetScannerParamsFile(id, TextWriter.Null);
        }

        /// <summary>
        /// Makes the sector limits usable before a run. Bottom and top go back to 45 and 180 when
        /// bottom is below 0, top is above 180, or bottom is not below top. Right is raised by 360
        /// until it exceeds left; for example, left 100 and right -50 gives right 310. The
        /// corrected values are stored in the settings.
        /// </summary>
        private void CheckSector()
        {
            if (SectorBottom < 0 || SectorTop > 180 || SectorBottom >= SectorTop)
            {
                SectorBottom = 45;
                SectorTop = 180;
            }
            while (SectorRight <= SectorLeft)
                SectorRight += 360;
        }
        #region helpers for tests

        /// <summary>
        /// helper for tests only. Check camera parameters in zendenix file
        /// </summary>
        public bool CheckCameraParamsInZENDENIX(string zendenixName)
        {
            // Loads the file through Crunch.Load and checks the text for a corr:CameraSet element.
            var zendenix = Crunch.Load(zendenixName, "<?xml");
            return zendenix.Contains("<corr:CameraSet>");
        }

        /// <summary>
        /// helper for tests only. Check camera parameters for c3d file
        /// </summary>
        public bool CheckCameraParamsInC3D(string c3dName)
        {
            // Reads the parameters text held in the scan file and looks for corr:CameraSet.
            var zendenix = getrpr.GetScannerZendenixFromFile(c3dName);
            return zendenix.Contains("<corr:CameraSet>");
        }

        /// <summary>
        /// helper for tests only. Check camera parameters for c3d file
        /// </summary>
        public bool CheckCameraParamsInC3D(string c3dName, out string zendenixFromC3D)
        {
            zendenixFromC3D = null;
            var res = false;
            var zendenix = getrpr.GetScannerZendenixFromFile(c3dName);
            if (zendenix.Contains("<corr:CameraSet>"))
            {
                res = true;
                // Writes "<name>_c3d.zendenix" next to the scan, cutting the name at its last dot. The
                // name must contain a dot.
                zendenixFromC3D = c3dName.Substring(0, c3dName.LastIndexOf('.')) + "_c3d.zendenix";
                using (var stream = new StreamWriter(zendenixFromC3D))
                    stream.Write(zendenix);
            }
            return res;
        }

        /// <summary>
        /// helper for tests only
        /// </summary>
        public string GetZENDENIXId(string zendenixName)
        {
            // Reads the scanner id from the file's scanner identification content.
            var rel = new RelPrvContent(zendenixName, true);
            return rel.Content.ScannerIdentification.ScannerId;
        }

        /// <summary>
        /// helper for tests only. Register zendenix file
        /// </summary>
        public string RegisterZENDENIX(string zendenixName)
        {
            // Registers the file through SetScannerParamsFiles with its text output discarded, and
            // returns that call's result.
            return getrpr.SetScannerParamsFiles(zendenixName,TextWriter.Null,true);
        }
        #endregion

        #region  Monitor Scan folder for incoming files

        #region C3DChecker

        /// <summary>
        /// One monitor poll, ignoring files that end in _tr. A .c3d file not yet in m_scans is
        /// recorded on first sight with its size, creation time and write time. If all three are
        /// unchanged on the next poll, the file is taken as complete, added to m_scans and queued
        /// in the remembered mode. If any of them changed, the record is replaced and the check
        /// starts over. For example, a file seen at 10 MB and then at 12 MB is recorded again, and
        /// seen at 12 MB twice it is queued.
        /// </summary>
        private bool _CheckNewC3D()
        {
            var hasNew = false;
            foreach (var c3dFile in Directory.GetFiles(m_curFolder, "*.c3d"))
            {
                if (Path.GetFileNameWithoutExtension(c3dFile).EndsWith("_tr"))
                    continue;
                // Paths are compared in lower case, so a file that differs only in case from a
                // listed scan is treated as present. A new scan also gets this lower-cased path as
                // its FName.
                var fn = Path.Combine(m_curFolder, Path.GetFileNameWithoutExtension(c3dFile)).ToLower();
                lock (m_lockObj)
                {
                    if (m_scans.Any(x => x.FName.ToLower() == fn))
                        continue;
                    var fi = new FileInfo(c3dFile);
                    var cre = fi.CreationTimeUtc;
                    var mod = fi.LastWriteTimeUtc;
                    var siz = fi.Length;
                    var c1 = c3dFile.ToLower();
                    var newsca = m_newscans.Find(x => x.Name.ToLower() == c1);
                    if (newsca != null)
                    {
                        // The old record is removed in both cases. A changed file gets a fresh
                        // record below.
                        m_newscans.Remove(newsca);
                        if (newsca.CreTime == cre && newsca.ModTime == mod && newsca.Size == siz)
                        {
                            var n = new ScanData
                                        {
                                            FName = fn
                                        };
                            UpdateOne(n);
                            m_scans.Add(n);
                            hasNew = true;
                            // Passing true keeps ProcessFiles from widening this call to the whole
                            // folder.
                            ProcessFiles(new[]
                         {n}.ToList(), m_ProcessModeHit, true);
                            continue;
                        }
                    }
                    m_newscans.Add(new NewScanData
                        {
                            Name = c3dFile,
                            Size = siz,
                            ModTime = mod,
                            CreTime = cre
                        });
                }
            }

            // m_updateScan is called with null once for each poll that added scans, not once per
            // scan.
            if (hasNew && m_updateScan != null)
                m_updateScan(null);
            return hasNew;
        }

        /// <summary>
        /// Clears queued tasks under the lock, so it cannot interleave with ProcessFiles or a
        /// monitor poll.
        /// </summary>
        public void ClearQueue()
        {
            lock (m_lockObj)
            {
                m_async.ClearQueue();
            }
        }

        /// <summary>
        /// Polls only while monitoring is on and a mode is remembered. Returns true when at least
        /// one scan was added.
        /// </summary>
        public bool CheckNewC3D()
        {
            if (!m_MonitorFolder || m_ProcessModeHit < 0)
                return false;
            return _CheckNewC3D();
        }

        #endregion

        public void UpdateChanges(List<string> output, List<string> m_modscans)
        {
            // Forwards the output lines first. Then each changed file name, without its extension
            // and in lower case, is matched against scan keys; for example, dir\Scan01.ptx matches
            // the key scan01. Names with no matching scan are skipped.
            m_callback(output);
            if (m_modscans != null && m_scans != null)
            {
                foreach (var x in m_modscans)
                {
                    var xx = Path.GetFileNameWithoutExtension(x).ToLower();
                    var ss = m_scans.FirstOrDefault(a => a.GetKey() == xx);
                    if (ss != null)
                        UpdateOne(ss);
                }
            }
        }
        #endregion

        public bool ProcessSomething()
        {
            // Delegates to the queue and returns its result.
            return m_async.ProcessSomething();
        }

        public void ExportSettings(string fname)
        {
            // Writes the current settings to another file; m_infFile stays the target of Save.
            XmlClassHelper.XMLSave(m_info, typeof(C3DProcType), fname);
        }

        /// <summary>
        /// Replaces the settings from a file. If the file is missing, the current settings stay and
        /// only absent Filters and Photos groups are created. If the file does not load as
        /// C3DProcType, a fresh default object is built.
        /// </summary>
        public void ImportSettings(string fname)
        {
            if (File.Exists(fname))
                m_info = XmlClassHelper.LoadXML(fname, typeof(C3DProcType)) as C3DProcType;
            if (m_info == null)
            {
                // defaults
                m_info = new C3DProcType();
                m_info.Cloud = new C3DCloudType();
                m_info.Markers = new C3DMarkersType();
                m_info.Picture = new C3DPictureType();
                m_info.ProcPars = new C3DProcessType();
                m_info.Sector = new C3DSectorType();
                m_info.System = new C3DSystemType();
                m_info.UCS = new C3DUCSType();
                m_info.Filters = new C3DFiltersType();
                m_info.Photos = new C3DPhotosType();
            }
            else
            {
                if (m_info.Filters == null)
                    m_info.Filters = new C3DFiltersType();
                if (m_info.Photos == null)
                    m_info.Photos = new C3DPhotosType();
            }
        }
    }
}
