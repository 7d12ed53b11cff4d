/*
 * Hosts one spherical-scanner model as a WCF service. Scanner, processing and media events are
 * wired into a shared SPCState bit set guarded by mSpcStateLock, and scan, preview, camera, tilt,
 * parking, media and preference operations are offered to clients. A scan call passes a readiness
 * check, a free-space check, file naming and a preference save, then launches the scanner with a
 * SphericalScanData built from the current parameters; completion or interruption arrives later
 * through handlers that clear Scanning and call ThreadEnded. InitializeModel or
 * InitializeModelForID must run first, since they create the loggers, the scanner and a background
 * thread. That thread polls every second for media and logs, starts hardware init, and stops after
 * ShutDown.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.RSParm;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;
using CaldeLio;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using norlania.lib.math.scan;
using norlania.lib.system;
using norlania.valsato.ispc;
using norlania.valsato.media;
using norlania.valsato.registry;
using ICaldeLio;
using MaintLib;
using JetBrains.Annotations;

#endregion

namespace norlania.valsato.model
{
    ///<summary>
    ///Inherit model interface for common implementation
    ///</summary>

    using System.ServiceModel;
    using System.Drawing;
    using Math = System.Math;
    using CymeLia;
    using BsProcApi2D;

    /// <summary>
    /// InstanceContextMode.Single makes WCF route every client call to this one object, so all its
    /// fields, including the State bits, are shared by clients, event callbacks and the background
    /// thread.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SPCModelHost : TorsaraModelBase, ISPCModel, ITorsaraModel // For WCF
    {
        /// <summary>
        /// Sounds one blocking beep. The duration is converted to hardware ticks of 1/30 s and the
        /// sound is switched on; the calling thread then sleeps for the requested milliseconds
        /// before switching it off. Nothing happens when SoundOn is off or no audio indicator
        /// module exists.
        /// </summary>
        public void BeepOnce(int ms)
        {
            if (!MTorsaraParams.SecondaryOptions.SoundOn)
                return;
            FBAudioIndicator fba = ModuleManager.Instance.GetAudioIndicator();
            if (fba != null)
            {
                // Durations under 34 ms are raised to 34 so the tick count below is at least one:
                // 34 / 33.33 truncates to 1, while 100 ms gives 3 ticks.
                if (ms < 34)
                    ms = 34;
                double tick = 1000.0 / 30.0; // 30of second
                int msOn = (int)(ms / tick);
                // The off time is zero because a single beep does not repeat, unlike the pattern
                // set by BeepStart.
                int msOff = 0;
                fba.Station.SetParam("SND1", 6, msOn);
                fba.Station.SetParam("SND0", 7, msOff);
                fba.Station.SetParam("Sound", 10, 1);
                fba.Station.SendCmd("Sound", CBUS_CMD._flsh_, 5, 1);
                // The sleep uses the clamped milliseconds rather than the tick count, so the
                // caller is blocked for the full requested length before the off command is sent.
                Thread.Sleep(ms);
                fba.Station.SetParam("Sound", 10, 0);
                fba.Station.SendCmd("Sound", CBUS_CMD._flsh_, 5, 0);
            }
        }

        /// <summary>
        /// Starts a repeating on/off beep pattern without blocking; it keeps sounding until
        /// BeepStop sends the off command. Both phases are converted to 1/30 s ticks.
        /// </summary>
        public void BeepStart(int mson, int msoff)
        {
            if (!MTorsaraParams.SecondaryOptions.SoundOn)
                return;
            FBAudioIndicator fba = ModuleManager.Instance.GetAudioIndicator();
            if (fba != null)
            {
                // Both phases are clamped to 34 ms for the same reason as in BeepOnce; mson=200
                // and msoff=10 become 6 on-ticks and 1 off-tick.
                if (mson < 34)
                    mson = 34;
                if (msoff < 34)
                    msoff = 34;
                double tick = 1000.0 / 30.0; // 30of second
                int msOn = (int)(mson / tick);
                int msOff = (int)(msoff / tick);
                fba.Station.SetParam("SND1", 6, msOn);
                fba.Station.SetParam("SND0", 7, msOff);
                fba.Station.SetParam("Sound", 10, 1);
                fba.Station.SendCmd("Sound", CBUS_CMD._flsh_, 5, 1);
            }
        }

        /// <summary>
        /// Sends the same off sequence that ends BeepOnce. Unlike the start methods it does not
        /// check SoundOn, so a pattern started earlier can still be stopped after sound was turned
        /// off.
        /// </summary>
        public void BeepStop()
        {
            FBAudioIndicator fba = ModuleManager.Instance.GetAudioIndicator();
            if (fba != null)
            {
                fba.Station.SetParam("Sound", 10, 0);
                fba.Station.SendCmd("Sound", CBUS_CMD._flsh_, 5, 0);
            }
        }

        /// <summary>
        /// Null when the scanner field holds another scanner type or has not been created yet; many
        /// members below use it without a check and rely on InitLibrary having run.
        /// </summary>
        public SPHScanner ScannerSpherical { get { return scanner as SPHScanner; } }

        /// <summary>
        /// The battery is only reachable through a spherical scanner; GetStateDetails treats null
        /// as no battery and reports a default BatteryInfo.
        /// </summary>
        public ISmartBattery Bat { get { return (ScannerSpherical != null) ? ScannerSpherical.Battery : null; } }

        /// <summary>
        /// Used when the interface is instantiated directly. The flag decides whether the
        /// background loop keeps calling TryToConnectScanner(0) while no scanner is connected.
        /// </summary>
        public void InitializeModel(TextWriter sw, TextWriter swex, bool _act)
        {
            // this for mode where interface is explicitly instantiated
            AutoConnect = _act;
            InitLibrary(sw, swex);
        } // End of InitializeModel

        /// <summary>
        /// Turns generic auto-connect off and makes the background loop retry a connection to the
        /// given scanner ID instead; an ID of 0 means the loop makes no connection attempts.
        /// </summary>
        public void InitializeModelForID(TextWriter sw, TextWriter swex, int _id)
        {
            // this for mode where interface is explicitly instantiated
            AutoConnect = false;
            AutoConnectID = _id;
            InitLibrary(sw, swex);
        } // End of InitializeModel

        /// <summary>
        /// The order matters: loggers are attached first so every later step can log, handlers are
        /// subscribed before the scanner is created, and the background loop is running before
        /// NewScan, which may return early when no media is ready.
        /// </summary>
        void InitLibrary(TextWriter sw, TextWriter swex)
        {
            //	Attach/create loggers before anything else
            if (sw != null)
                ScannerBase.SetLog(sw, swex);
            logInf = swex;
            logX = sw;
            SPHScanner.InitializeNotifiers(false);
            InitializeNotificators();

            // Creating the SPHScanner here is what makes ScannerSpherical non-null for NewScan two
            // lines below.
            scanner = new SPHScanner();
            scanner.DetailedLog = MTorsaraParams.SecondaryOptions.DetailedLog;
            StartBackgroundWatchLoop();
            // NewScan returns without naming a file when media is not ready; _Scan names the file
            // again before each scan anyway.
            NewScan();
            updateParamsTick();
            TryToConnectScanner(0); // Automatically try connect when applicable
        } // End of InitLibrary

        /// 
        /// Events handlers
        /// 

        protected override void InitializeNotificators() // Setup event notificators
        {
            // Each handler added here must have a matching removal in Dispose. The ProcessC3D2D
            // and CaldeLio.SPHNotificator events are reached through type names, so a subscription
            // left behind keeps this instance referenced.
            base.InitializeNotificators();
            m_SPHNotificator.OnScanProgress += m_scan_OnScanProgress;
            m_SPHNotificator.OnPanMoved += m_scan_OnPanMoved;
            m_SPHNotificator.OnZeroMarkFound += m_scan_OnZeroMarkFound;
            m_SPHNotificator.OnParkingComplete += scanner_OnParkingComplete;
            ProcessC3D2D.OnProgress += m_scan_OnProcProgress;
            // The same preview-end handler is also subscribed on CaldeLio.SPHNotificator below, so
            // it can be reached from either source; it locks this object while it runs.
            ProcessC3D2D.OnProcPreviewEnd += ProcessC3D_OnProcPreviewEnd;
            // Used in scanLoop, image in single scan only
            CaldeLio.SPHNotificator.OnProcPreviewEnd += ProcessC3D_OnProcPreviewEnd;
            CaldeLio.SPHNotificator.OnScanImageUpdated += Scan_OnImageUpdate;
            CaldeLio.SPHNotificator.OnScanImageStatus += Scan_OnImageStatusChange;
        }

        /// 
        /// Constants & "static" fields
        /// 

        [NotNull] static readonly ScanOptions defaultScanOptions = new ScanOptions
                                                                       {
                                                                           MirrorDown = true,
                                                                           PreviewAutoExport = false,
                                                                           ForceFindZero = false,
                                                                           //Must be false by default
                                                                           DeletePreview = false,
                                                                           PanRet = true,
                                                                           InsertDate = true
                                                                       };

        /// <summary>
        /// Shared state for the chunked upload in Transfer: one open writer, stream and file name
        /// at a time, common to every instance. Starting a new transfer closes a writer left open.
        /// </summary>
        static BinaryWriter m_writer = null;
        static FileStream m_stream = null;
        static string m_filename = null;
        /// <summary>
        /// Set by _ShutDown and read by backgroundCommandLoop after each one-second sleep to leave
        /// its loop.
        /// </summary>
        protected static bool ShutDownRequested;

        #region Model Operations

        /// <summary>
        /// Percent done. The scan-progress handler writes it capped at 100, the processing-progress
        /// handler writes it uncapped, and Park resets it to 0.
        /// </summary>
        int Progress { get; set; }
        SPCRectangle[] Rects { get; set; }

        /// <summary>
        /// Last azimuth in degrees reported by the pan-moved event, or 0 after SetZero.
        /// </summary>
        double PanPos { get; set; }

        #region Media functions

        /// <summary>
        /// Both checks return false when no media object exists, so callers need no separate null
        /// test.
        /// </summary>
        bool mediaExist() { return media != null && media.IsMediaPresent(); }

        bool mediaReady() { return media != null && media.IsMediaReady(); }

        /// <summary>
        /// Values are in bytes and are 0 without media; scanCheckFreeSpace divides them by
        /// 1024*1024 to compare in MB.
        /// </summary>
        long mediaFreeSpace => this.media != null ? this.media.GetFreeSpace() : 0;

        long mediaTotalSpace => this.media != null ? this.media.GetTotalSize() : 0;

        #endregion

        /// <summary>
        /// Derived from scanFileName in SetScanFileNameEx; preview scans write to this name so they
        /// do not write over the main scan file.
        /// </summary>
        string previewScanFileName { get; set; }

        #region Scanner operatoin functions

        /// <summary>
        /// Joins the media's c3d directory with a bare file name; both the scan path and the
        /// preview path are built this way.
        /// </summary>
        string getScanNamePath(string scanName) => Path.Combine(GetScanDirectory(), scanName);

        /// <summary>
        /// Naming settings are read from AppConfig, with the second argument as fallback;
        /// scanNameDate is a DateTime format string appended to the prefix when InsertDate is on.
        /// </summary>
        string scanFolderName = AppConfig.GetString("SPCModel.scanDirectory", "Scan");
        string scanNamePrefix = AppConfig.GetString("SPCModel.scanNamePrefix", "Scan");
        string scanNameDate = AppConfig.GetString("SPCModel.scanNameDate", "_yy_MM_dd_HH_mm");
        string scanNameExt = AppConfig.GetString("SPCModel.scanNameExt", ".c3d");
        string scanNamePreviewExt = AppConfig.GetString("SPCModel.scanNamePreviewExt", "_Preview.c3d");

        /// <summary>
        /// Keeps scanFileName usable for the next scan while holding the MTorsaraParams lock. A new
        /// name is generated when none exists, when forced, or when a file with the current name is
        /// already on media. The result always goes through SetScanFileNameEx, so the preview name
        /// and the parameters stay in step.
        /// </summary>
        void scanNewFileName(bool force)
        {
            string fnam = "scan.c3d";
            bool lockWasTaken = false;
            // The parameters object is captured once, so finally unlocks the same instance even if
            // MTorsaraParams is replaced meanwhile; GetScanFileName and SetScanFileName lock
            // through the same property.
            var temp = MTorsaraParams;
            try
            {
                Monitor.Enter(temp, ref lockWasTaken);
                fnam = scanFileName;
                // An empty prefix is recovered from the current name ("Scan_001.c3d" gives
                // "Scan"), so generated names keep the user's stem.
                if (string.IsNullOrWhiteSpace(scanNamePrefix))
                {
                    if (!string.IsNullOrWhiteSpace(fnam))
                        scanNamePrefix = GetFilePrefix(fnam);
                    else
                        scanNamePrefix = "Scan";
                }

                if (fnam == null || force || ScanExists(fnam))
                    fnam = scanGenerateNewFileName();
                scanFileName = fnam;
                SetScanFileNameEx(fnam);
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(temp);
            }
        } // End of scanNewFileName


        /// <summary>
        /// Delegates to the media object without a null check, so a media object must exist.
        /// </summary>
        public string GetScanDirectory()
        {
            return this.media.GetC3DPath();
        } // End of GetScanDirectory

        /// Relative path of work directory related to assembly path
        public bool SetScanDirectory(string _dir)
        {
            // Embedded servers keep a fixed work folder, so the request is refused with false.
            if (IsEmbedded())
            {
                LogError("Can not change work folder for embedded server");
                return false;
            }

            if (String.IsNullOrEmpty(_dir))
            {
                LogError(String.Format("bad directory in SetScanDirectory {0}", _dir));
            }
            this.media.SetC3DPath(_dir);
            return true;
        } // End of SetScanDirectory

        /// <summary>
        /// Builds the base name from the prefix plus the formatted date when InsertDate is on, then
        /// looks on media for files already using it. With no matches the bare base name plus .c3d
        /// is returned. Otherwise one more than the highest parsed suffix is appended as three
        /// digits, so suffixes 0 and 4 lead to "_005". Any exception falls back to the bare name
        /// with .c3d.
        /// </summary>
        string scanGenerateNewFileName()
        {
            string drv = null;
            if (string.IsNullOrEmpty(scanNamePrefix))
                scanNamePrefix = "Scan";
            var prefix = scanNamePrefix;
            var result = prefix;
            if (MTorsaraParams.SecondaryOptions.InsertDate)
                result = prefix + DateTime.Now.ToString(scanNameDate);

            try
            {
                if (scanFileName == null)
                    scanFileName = MTorsaraParams.ScanFileName;
                if (scanFileName != null)
                    scanFileName = Path.GetFileName(scanFileName);
                //Check The same file does not exists
                drv = GetScanDirectory();
                if (string.IsNullOrEmpty(drv) || drv[0] == '?') // This indicates absence of removable disk
                    return result + ".c3d";
                // The pattern result + "_*.c3d" finds numbered siblings; the unnumbered result.c3d
                // does not match it, so it is added separately.
                string[] sa = Directory.GetFiles(drv, result + "_*.c3d");
                List<string> fa = sa.ToList();
                string cfn = Path.Combine(drv, result + ".c3d");
                if (File.Exists(cfn)) fa.Add(cfn);
                if (fa.Count > 0) // We have already some files
                {
                    int max = 0;
                    int prefixLen = result.Length;
                    foreach (string fn in fa)
                        max = Math.Max(max, GetFileSuffix(fn.Substring(prefixLen)) + 1);
                    // D3 pads to three digits, so 5 becomes "005"; values above 999 simply take
                    // more digits.
                    var resultFilenName = result + "_" + max.ToString("D3") + ".c3d";
                    return resultFilenName;
                }
                else
                {
                    var resultFilenName = result + ".c3d";
                    return resultFilenName;
                }
            }
            catch (Exception Ex)
            {
                LogError(string.Format("Error in scanGenerateNewFileName: drv={0}, err={1}", drv, Ex.ToString()));
                return result + ".c3d";
            }
        } // End of scanGenerateNewFileName

        public bool IsEmbedded() { return Embedded; }

        /// <summary>
        /// Parses the text between the last underscore and the last four characters, the length of
        /// ".c3d". For "_007.c3d" idx is 0, so the substring starts at 1 with length 8-5-0=3,
        /// giving "007", which is 7. Text that is not a number yields -1.
        /// </summary>
        int GetFileSuffix(string fn)
        {
            int idx = fn.LastIndexOf('_');
            int n;
            if (!int.TryParse(fn.Substring(idx + 1, fn.Length - 5 - idx), out n)) n = -1;
            return n;
        } // End of GetFileSuffix

        /// <summary>
        /// Returns the text before the first underscore. When there is no underscore past position
        /// 0, it returns the text before the first dot, or the whole name if that fails too.
        /// "Scan_001.c3d" gives "Scan" and "room.c3d" gives "room".
        /// </summary>
        string GetFilePrefix(string fn)
        {
            int suffidx = fn.IndexOf('_');
            if (suffidx <= 0)
            {
                suffidx = fn.IndexOf('.');
                if (suffidx <= 0) return fn;
            }
            return fn.Substring(0, suffidx);
        }

        /// <summary>
        /// Prepares a fresh scan: refreshes the media state, clears Scanned and Previewed, and
        /// forces a new file name. When media is not ready, or the media check throws, it returns
        /// with state and name unchanged.
        /// </summary>
        public void NewScan()
        {
            try
            {
                ChekMediaStateChange();
                if (!mediaReady())
                    return;
            }
            catch (Exception Ex)
            {
                LogError("Error in GetRemovableDrive: " + Ex.Message);
                return;
            }
            lock (mSpcStateLock) State &= ~(SPCState.Scanned | SPCState.Previewed);
            scanNewFileName(true);
            // Needs the spherical scanner, which InitLibrary creates before the first call.
            ScannerSpherical.NewScan();
        }

        /// <summary>
        /// Copies per-scan options into the scanner and the global hardware settings, then
        /// launches. A launch exception sets scanLaunchFailed, which _Scan returns negated, and
        /// clears Scanning so the model does not stay in the scanning state.
        /// </summary>
        void scan(ScanModeParams _scanPars)
        {
            scanLaunchFailed = false;
            try
            {
                scanner.ForceFindZero = MTorsaraParams.SecondaryOptions.ForceFindZero;
                scanner.ScanSound = MTorsaraParams.SecondaryOptions.SoundOn;
                HWDebugging.ContinueScanAfterCameraError = MTorsaraParams.SecondaryOptions.IgnoreCameraError;
                LogInfo("Scan Started");
                scanPolygonStart(MTorsaraParams, _scanPars);
            }
            catch (Exception Ex)
            {
                LogInfo("Scan Failed");
                HWEnv.WriteErrorLine("Exception during Scan {0}", Ex);
                scanLaunchFailed = true;
                lock (mSpcStateLock) State &= ~SPCState.Scanning;
            }
        }

        public string scanPath { get; set; }
        public ScanCalibrationOptions scanOptions { get; set; }

        /// <summary>
        /// Builds the SphericalScanData for one scan from the chosen configuration, densities,
        /// options, file path and camera settings. It converts the requested regions into scanner
        /// units, which also fills the preview region and the mask, then launches the polygon scan.
        /// _cont is passed by ref to CorrectAndSetDensity before the log lines read its densities.
        /// </summary>
        void scanPolygonStart([NotNull] TorsaraParams _pars, ScanModeParams _cont)
        {
            ConfigModeParams ccmp = ScannerEnv.OpModes.GetConfigParams(_cont.ConfigurationName);
            SphericalScanData ssd = new SphericalScanData(ccmp)
                                        {
                                            HDens = _cont.HDens,
                                            Configuration = _cont.ConfigurationName,
                                            VDens = _cont.VDens,
                                            m_ScanOptions = scanOptions,
                                            StopMirrorAfterScan = scanner.StopMirrorAfterScan,
                                            ScanFileName = scanPath,
                                            IsPreviewScan = _cont.IsPreview,
                                            ScanCameraParams = _pars.CameraOptions // Enable Camera parameters first
                                        };
            ssd.ScanDelay = MTorsaraParams.SecondaryOptions.ScanDelay;
            ssd.ScanDelayOn = MTorsaraParams.SecondaryOptions.ScanDelayOn;
            ssd.LogInf = logInf;
            ScanRegion pd;
            // ToUnits returns the region rows and passes back, through out parameters, the preview
            // region and the mask, which is stored straight into ssd.m_Mask.
            double[][] regs = SPHScanner.ToUnits(ZPolygon.FromArray(_cont.ScanRegions), out pd, out ssd.m_Mask);

            ssd.Areas.Init(regs);
            ssd.PreviewData = pd;
            ssd.UseRTImageResolution = true;
            ssd.RTImageResolution = 4;

            // On Unix, a configuration with a points rate above 0.3 drops ForceRTImage and
            // CREATE_2D_IMAGE; every other case adds CREATE_2D_IMAGE. CalibrationOptions is
            // derived afterwards, so it reflects this choice.
            if (ssd.ConfigData.PointsRate > 0.3 && Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                ssd.m_ScanOptions &= ~(ScanCalibrationOptions.ForceRTImage | ScanCalibrationOptions.CREATE_2D_IMAGE);
                HWEnv.WriteLine("***Disabling RTImage for HP Mode");
            }
            else ssd.m_ScanOptions |= ScanCalibrationOptions.CREATE_2D_IMAGE;
            ssd.CalibrationOptions = ScannerBase.ConvertCalibrOptions(ssd.m_ScanOptions);
            IScanner ss = scanner as IScanner;
            IScannerCalculator cCalc = GetCalculator();

            cCalc.CorrectAndSetDensity(ref _cont);
            ZPolygon zp = ZPolygon.FromArray(_cont.ScanRegions);
            LogInfo($"Areas {zp.NRegions} Sector {zp.Sector()}");
            LogInfo($"Configuration {_cont.HDens:F0}x{_cont.VDens:F0} [{_cont.ConfigurationName}] ");
            LogInfo($"File {scanPath}");
            // && binds tighter than ||, so tilt is forced when TiltMode is 2, or when TiltMode is
            // 1 and GetTiltValue returns -1 because there is no tilt data yet.
            if (TiltMode == 1 && GetTiltValue() == -1 || TiltMode == 2)
                (ss as SPHScanner).ForceTiltForNextScan(); //To do tilt if needed

            // The scanner logs through the same wrapper as the X log, whose open or closed state
            // DoCloseLogFiles and CanUnmount check.
            ss.LogObject = logXWrapper;
            ss.LaunchScanPolygon(ssd);
        }

        /// <summary>
        /// Ready means neither Scanning nor Aborting is set; State is read here without taking
        /// mSpcStateLock.
        /// </summary>
        bool scanReady()
        {
            if ((State & SPCState.Scanning) != 0 ||
              (State & SPCState.Aborting) != 0) return false;
            return true;
        }

        /// <summary>
        /// Estimates the scan size in MB from the scanner calculator and compares it with free
        /// space on media and with the FAT32 and FAT16 per-file limits. The last estimate and free
        /// space are cached in _spaceForScan and _spaceOnDisk; when both match the previous call,
        /// the comparisons and logs are skipped. Null parameters pass the check, while media that
        /// is not ready or a missing calculator fail it.
        /// </summary>
        bool scanCheckFreeSpace(ScanModeParams _scanPars)
        {
            if (_scanPars == null) return true; // Needed to be stored in parameters to check

            ScanModeParams scanPars = _scanPars;
            long spaceForScan = 0;
            long freeSpace = 0;
            bool passed = false;
            try
            {
                if (!mediaReady())
                    return false;
                long totalPoints = 0;
                double scanLength = 0;
                double scanDuration = 0;
                IScanner ss = scanner as IScanner;
                if (ss == null) return false;
                IScannerCalculator Calc;
                try
                {
                    Calc = ss.GetCalculator(null);
                }
                catch (Exception Ex)
                {
                    HWEnv.WriteLine("Error creating Calculator {0}", Ex);
                    return false;
                }
                Calc.GetScanEstimations(ref scanPars, out scanDuration, out totalPoints, out scanLength);
                // scanLength is divided by 1024*1024, 2 is added and the result truncated:
                // 3,145,728 gives 3 + 2 = 5.
                spaceForScan = (long)(scanLength / (1024.0 * 1024.0) + 2);
                freeSpace = mediaFreeSpace / (1024 * 1024);

                DriveFormat dFormat = this.media.GetDriveFormat();
                string drive = this.media.GetScanDrive(m_filename);

                if (_spaceOnDisk != freeSpace)
                    LogInfo(string.Format("Available space on drive {0}: {1} MB", drive, freeSpace));
                if (_spaceForScan != spaceForScan)
                {
                    LogError(string.Format("Space required to store scan data: {0} MB", spaceForScan));
                    LogError(string.Format("Scan duration estimation: {0:F0} s", scanDuration));
                    LogError(string.Format("Points:{0}", totalPoints));
                }
                if (_spaceForScan != spaceForScan || _spaceOnDisk != freeSpace)
                {
                    if (spaceForScan > freeSpace)
                    {
                        LogInfo("Warning: Disk free space may be not enough");
                        LogInfo(string.Format("Available space on drive {0}: {1} MB", drive, freeSpace));
                        LogInfo(string.Format("Total size of drive: {0} MB ", mediaTotalSpace / (1024 * 1024)));
                        return false;
                    }
                    else 
                    {
                        // FAT32 and MSDOS volumes are held to 4096 MB and FAT16 to 2048 MB for the
                        // estimate; going over fails the check even when free space would suffice.
                        if (dFormat == DriveFormat.FAT32 || dFormat == DriveFormat.MSDOS)
                        {
                            const long maxSize = 4096;
                            if (spaceForScan > maxSize)
                            {
                                LogInfo("Warning: Fat32 file size limit may be exceed");
                                LogInfo(string.Format("Estimated scan size {0}MB", spaceForScan));
                                return false;
                            }
                        }
                        else
                        {
                            if (dFormat == DriveFormat.FAT16)
                            {
                                const long maxSize = 2048;
                                if (spaceForScan > maxSize)
                                {
                                    LogInfo("Warning: Fat16 file size limit may be exceed");
                                    LogInfo(string.Format("Estimated scan size {0}MB", spaceForScan));
                                    return false;
                                }
                            }
                        }
                    }
                }
                passed = true;
            }
            catch (Exception Ex)
            {
                LogError("Error:" + Ex.Message);
            }
            finally
            {
                // Make sure next scan will try to take estimations & report errors again
                _spaceForScan = passed ? spaceForScan : -1;
                // Free space is stored either way, so the next call with an unchanged disk and a
                // previously passed estimate skips the comparisons.
                _spaceOnDisk = freeSpace;
            }
            return true;
        } // End of scanCheckFreeSpace

        /// <summary>
        /// Converts pixel rectangles to a ZPolygon in degrees. Each rectangle becomes pixel
        /// coordinates and RegionsToDegrees maps them through the converter data. Elements 0, 1, 2
        /// and 3 of each row fill Left, Right, Bottom and Top in that order, and the method always
        /// returns true.
        /// </summary>
        static bool scanFillPolygon(out ZPolygon _scanPolygon, SPCRectangle[] _Rects, ScanRectData _cvtData)
        {
            int[][] regs = (from r in _Rects select r.toPixels()).ToArray();
            double[][] rr = ScanRect.RegionsToDegrees(_cvtData, regs, true);
            _scanPolygon = new ZPolygon();
            ScanRegion sr;
            foreach (double[] ar in rr)
            {
                sr = new ScanRegion();
                sr.Left = ar[0];
                sr.Right = ar[1];
                sr.Top = ar[3];
                sr.Bottom = ar[2];
                _scanPolygon.AddRegion(sr);
            }
            return true;
        }

        /// <summary>
        /// Points are packed as x0,y0,x1,y1,... and each pair becomes a u,v pair in degrees; an odd
        /// trailing value is ignored because the pair count is Length/2.
        /// </summary>
        double[] convertPixelsToAngles(int[] points, ScanRectData rect)
        {
            int npoints = points.Length / 2;
            double[] result = new double[2 * npoints];
            for (int i = 0; i < npoints; i++)
            {
                double u, v;
                ScanRect.GetUVDeg(rect, points[2 * i], points[2 * i + 1], out u, out v);
                result[2 * i] = u;
                result[2 * i + 1] = v;
            }
            return result;
        }

        /// <summary>
        /// Inverse of convertPixelsToAngles with the same packing. A pair that GetXYDeg cannot map
        /// becomes -1,-1, so negative pixels in the result mean the point could not be mapped.
        /// </summary>
        int[] convertAnglesToPixels(double[] points, ScanRectData rect)
        {
            int npoints = points.Length / 2;
            int[] result = new int[2 * npoints];
            for (int i = 0; i < npoints; i++)
            {
                int x, y;
                bool ok = ScanRect.GetXYDeg(rect, points[2 * i], points[2 * i + 1], out x, out y);
                if (!ok)
                    x = y = -1;
                result[2 * i] = x;
                result[2 * i + 1] = y;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds scanOptions from scratch for each scan. PAN_RETURN2ORIG stays only when PanRet
        /// is on, since the XOR clears the bit just set, and CALIBR_ONCE is always added; _Scan
        /// then adds RESET_PAN_TOZERO for previews.
        /// </summary>
        void scanFillOptions()
        {
            scanOptions = ScanCalibrationOptions.PAN_RETURN2ORIG;
            if (!MTorsaraParams.SecondaryOptions.PanRet)
                scanOptions ^= ScanCalibrationOptions.PAN_RETURN2ORIG;
            scanOptions |= ScanCalibrationOptions.CALIBR_ONCE;
        }


        /// <summary>
        /// Public conversion: null input or a converter string that cannot be parsed is logged and
        /// returns null instead of throwing. The output is the polygon's flat array form.
        /// </summary>
        [CanBeNull]
        public double[] ConvertPixelsToRegions(SPCRectangle[] inr, string pixConverter)
        {
            if (inr == null)
            {
                LogError("ConvertPixelsToRegions: called with null SPCRectangle[] inr");
                return null;
            }
            var scanRect = ParseConverterString(pixConverter, nameof(ConvertPixelsToRegions));
            if (scanRect == null) return null;

            ZPolygon poly;
            scanFillPolygon(out poly, inr, scanRect.ScanRectData);

            if (poly == null)
            {
                LogError("ConvertPixelsToRegions: scanFillPolygon returned null");
                return null;
            }
            return poly.ToArray();
        }

        /// <summary>
        /// Shared by the three public converters. Null means the input was empty or
        /// ScanRect.LoadFromString rejected it; funcname only labels the log line.
        /// </summary>
        ScanRect ParseConverterString(string pixConverter, string funcname)
        {
            if (string.IsNullOrEmpty(pixConverter))
            {
                LogError($"{funcname}: called with null pixConverter");
                return null;
            }
            var answer = ScanRect.LoadFromString(pixConverter);
            if (answer == null)
            {
                LogError($"{funcname}: ScanRect.LoadFromString returned null");
                return null;
            }
            return answer;
        }

        /// <summary>
        /// Builds a comma-separated converter context for a preview image NX by NY pixels covering
        /// width degrees across. With NX=1000, NY=400 and width=360: npixX=(1000-8)/2=496,
        /// npixY=(int)(496*360/360+0.5)=496, NYZ=496/2-400=-152 and sy=504. The result is
        /// "1000,400,496,496,504,496,496,-496,-496,-152,-1".
        /// </summary>
        public string GeneratePreviewPixtureContext(int NX, int NY, double width)
        {
            //1. Insert fake scr rect
            //We need preview image to cover all width, and have a correct height
            // That's why we preserve scale x
            int Ex = 8;
            int npixX = (NX - Ex) / 2;
            // npixX*360 is computed in integers before being divided by the double width; the +0.5
            // rounds to the nearest pixel count.
            int npixY = (int)((npixX * 360 / width) + 0.5);

            var NYZ = npixY / 2- NY; // Z pixel to be shifted by this amount to bring center of the sphere to image center

            var sy = npixX+ Ex;
            var result=String.Join(",", new int[] { NX, NY, npixX, npixX, sy, npixY, npixY, -npixX, -npixX, NYZ, -1 });
            return result;
        }


        /// <summary>
        /// Same contract as ConvertPixelsToRegions but for flat point pairs; the inner conversion
        /// never returns null, so a converter that parses always yields an array.
        /// </summary>
        [CanBeNull]
        public double[] ConvertPixelsToAngles(int[] points, string pixConverter)
        {
            if (points == null)
            {
                LogError("ConvertPixelsToAngles: called with null SPCRectangle[] inr");
                return null;
            }

            var scanRect = ParseConverterString(pixConverter, nameof(ConvertPixelsToAngles));
            if (scanRect == null) return null;

            var poly = convertPixelsToAngles(points, scanRect.ScanRectData);
            if (poly== null)
            {
                LogError("ConvertPixelsToAngles: scanFillPolygon returned null");
                return null;
            }
            return poly;
        }

        /// <summary>
        /// Pairs that cannot be mapped come back as -1,-1 inside the array rather than as a null
        /// result.
        /// </summary>
        [CanBeNull]
        public int[] ConvertAnglesToPixels(double[] points, string pixConverter)
        {
            if (points == null)
            {
                LogError("ConvertAnglesToPixels: called with null SPCRectangle[] inr");
                return null;
            }

            var scanRect = ParseConverterString(pixConverter, nameof(ConvertPixelsToRegions));
            if (scanRect == null) return null;

            var pixs = convertAnglesToPixels(points, scanRect.ScanRectData);
            if (pixs == null)
            {
                LogError("ConvertAnglesToPixels: scanFillPolygon returned null");
                return null;
            }
            return pixs;
        }


        /// <summary>
        /// Public entry for a scan with explicit parameters. It returns false when the scanner is
        /// busy, space is short, file naming throws or the launch throws.
        /// </summary>
        public bool Scan(ScanModeParams _scanPars)
        {
            return _Scan(_scanPars);
        }

        /// <summary>
        /// If the removable drive holds Settings.xml, its preferences replace the current
        /// parameters and are saved before scanning with the resulting ScanParams; otherwise the
        /// current parameters are used as they are.
        /// </summary>
        public bool ScanFromPreset()
        {
            string drvDir = media.GetRemovableDrive();
            var prefsPath = Path.Combine(drvDir, "Settings.xml");
            if (File.Exists(prefsPath))
            {
                UpdateBaseParametersFromPreferencesFile(prefsPath);
                SaveCurrentPreferences();
            }
            return _Scan(MTorsaraParams.ScanParams);
        }
        /// <summary>
        /// Runs the pre-scan sequence in order: busy check, configuration into the calculator,
        /// option flags, free-space check, file name and path, Scanning flag and preference save,
        /// then launch. A failed free-space check sets NotSufficientSpace and a passed one clears
        /// it.
        /// </summary>
        private bool _Scan(ScanModeParams _scanPars)
        {
            if (!scanReady())
            {
                LogInfo("Scanner busy");
                return false;
            }

            if (_scanPars.IsPreview)
                LogInfo("Preview Scan ");
            else LogInfo("Scan");

            // m_Calc is used directly here, so a calculator must already exist; the
            // hardware-initialized handler and the preference loaders create it.
            m_Calc.SetConfiguration(_scanPars, _scanPars.ConfigurationName);
            scanFillOptions();
            if (_scanPars.IsPreview)
            {
                scanOptions |= ScanCalibrationOptions.RESET_PAN_TOZERO;
            }
            if (!scanCheckFreeSpace(_scanPars))
            {
                lock (mSpcStateLock) State &= ~SPCState.Scanning;
                lock (mSpcStateLock) State &= ~SPCState.Scanned;
                lock (mSpcStateLock) State |= SPCState.NotSufficientSpace;
                LogInfo("*****SPCState:Not enough space for scanning...");
                return false;
            }
            lock (mSpcStateLock) State &= ~SPCState.NotSufficientSpace;

            try
            {
                // Without force the name is only regenerated when it is missing or already on
                // media, so repeated calls before a scan keep the same name.
                scanNewFileName(false);
                if (_scanPars.IsPreview)
                {
                    // Previews go to the derived preview name, and an old preview file is deleted
                    // first; File.Delete does nothing when the file is absent. in_preview lets the
                    // preview-end handler find and maybe delete this file later.
                    scanPath = getScanNamePath(previewScanFileName);
                    File.Delete(scanPath);
                    in_preview = true;
                }
                else scanPath = getScanNamePath(GetScanFileName());
                lock (mSpcStateLock) State |= SPCState.Scanning;
                lock (mSpcStateLock) State &= ~SPCState.Scanned;
                LogInfo("SPCState:Start scanning...");
                // A failed preference save is only logged; the scan still goes ahead.
                try{
                    SaveCurrentPreferences();
                }
                catch(Exception ex){
                    logInf.WriteLine("Exception during preferences save " +ex.ToString());
                }
            }
            catch (Exception Ex)
            {
                logInf.WriteLine("Exception in Scan during filename generation " + Ex.ToString());
                lock (mSpcStateLock) State &= ~SPCState.Scanning;
                LogInfo("SPCState:Stopscanning...");
                return false;
            }
            // scan clears Scanning itself when the launch fails, so the flag set above does not
            // stay set.
            scan(_scanPars);
            return !scanLaunchFailed;
        }


        public int GetProgress()
        {
            return Progress;
        }

        public double GetPanPosition()
        {
            return PanPos;
        }

        #region Scan Parameters operations

        /// <summary>
        /// Each call regenerates the name from the prefix, the date and the files on media, so the
        /// returned name can change between calls, for example when a new minute changes the
        /// default date part or a matching file appears. SetScanFileNameEx runs only when the name
        /// changed, and any exception yields an empty string.
        /// </summary>
        public string GetScanFileName()
        {
            lock (MTorsaraParams)
            {
                try
                {
                    string prevfn = scanFileName;
                    scanFileName = scanGenerateNewFileName();
                    if (String.IsNullOrEmpty(prevfn) || !prevfn.Equals(scanFileName))
                        SetScanFileNameEx(scanFileName);
                    return scanFileName;
                }
                catch (Exception Ex)
                {
                    LogInfo("Exception in GetScanFileName " + Ex.ToString());
                    return "";
                }
            }
        } // End of GetScanFileName


        /// <summary>
        /// Sets the main name and derives the preview name by stripping scanNameExt and appending
        /// scanNamePreviewExt; with the defaults, "Scan_001.c3d" gives "Scan_001_Preview.c3d". The
        /// parameters receive the name and the current params tick, which is not advanced here.
        /// </summary>
        public void SetScanFileNameEx(string fileName)
        {
            previewScanFileName = scanFileName = fileName;
            if (previewScanFileName.EndsWith(scanNameExt))
                previewScanFileName = scanFileName.Substring(0, scanFileName.Length - scanNameExt.Length);
            previewScanFileName += scanNamePreviewExt;
            MTorsaraParams.ScanFileName = scanFileName;
            MTorsaraParams.TimeStampLastModified = paramsTick;
        }

        /// <summary>
        /// A name chosen by a client also resets the prefix, so later generated names follow its
        /// stem: "Room_003.c3d" sets the prefix to "Room". It uses the same locking pattern as
        /// scanNewFileName.
        /// </summary>
        public void SetScanFileName(string fileName)
        {
            bool lockWasTaken = false;
            var temp = MTorsaraParams;
           
            try
            {
                Monitor.Enter(temp, ref lockWasTaken);
                scanNamePrefix = GetFilePrefix(fileName);
                previewScanFileName = scanFileName = fileName;
                SetScanFileNameEx(fileName);
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(temp);
            }
        } // End of SetScanFileName

        /// <summary>
        /// Returns false when no directory is available or any exception occurs, so a media error
        /// counts as no existing file and the current name is kept.
        /// </summary>
        bool ScanExists(string fn)
        {
            try
            {
                string drv = GetScanDirectory();
                if (string.IsNullOrEmpty(drv))
                    return false;
                return File.Exists(Path.Combine(drv, fn));
            }
            catch (Exception Ex)
            {
                LogInfo("Exception in ScanExists " + Ex.ToString());
                return false;
            }
        }

        #endregion

        #endregion

        #endregion // Model operations
        #region Dispose support


        /// <summary>
        /// Dismounts media after the base cleanup, then removes the handlers that
        /// InitializeNotificators added.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (media != null)
                media.DismountAll();
            m_SPHNotificator.OnScanProgress -= m_scan_OnScanProgress;
            m_SPHNotificator.OnPanMoved -= m_scan_OnPanMoved;
            m_SPHNotificator.OnZeroMarkFound -= m_scan_OnZeroMarkFound;
            m_SPHNotificator.OnParkingComplete -= scanner_OnParkingComplete;
            ProcessC3D2D.OnProgress -= m_scan_OnProcProgress;
            ProcessC3D2D.OnProcPreviewEnd -= ProcessC3D_OnProcPreviewEnd;
            CaldeLio.SPHNotificator.OnProcPreviewEnd -= ProcessC3D_OnProcPreviewEnd;
            CaldeLio.SPHNotificator.OnScanImageUpdated -= Scan_OnImageUpdate;
            CaldeLio.SPHNotificator.OnScanImageStatus -= Scan_OnImageStatusChange;
        }

        #endregion Dispose support

        #region Scanner operation functions
        /// <summary>
        /// Creates the calculator on first use; the result can still be null when the scanner is
        /// not an IScanner.
        /// </summary>
        public IScannerCalculator GetCalculator() // M3 not null called from WCF
        {
            if (m_Calc == null)
                CreateCalculator();
            return m_Calc;
        } // End of GetCalculator

        /// <summary>
        /// Calling it again keeps an existing calculator, and nothing is created without an
        /// IScanner.
        /// </summary>
        public void CreateCalculator()
        {
            IScanner ss = scanner as IScanner;
            if (ss == null)
                return;
            if (m_Calc != null)
                return;
            m_Calc = ss.GetCalculator(null);
        } // End of CreateCalculator


        public bool ParkingPositionSpecified()
        {
            IScanner ss = scanner as IScanner;
            if (ss == null)
                return false;
            return ss.ParkingPositionSpecified();
        } // End of ParkingPositionSpecified

        /// <summary>
        /// Starts an azimuth parking move and sets Parking, which scanner_OnParkingComplete clears.
        /// Without a parking position only a log line is written.
        /// </summary>
        public void Park()
        {
            IScanner ss = scanner as IScanner;
            if (ss == null)
                return;
            if (!ss.ParkingPositionSpecified())
            {
                LogInfo("No Parking Position Specified for the scanner");
                return;
            }
            ss.ParkAzimuth();
            lock (mSpcStateLock) State |= SPCState.Parking;
            Progress = 0;
        } // End of Park
	
        public virtual void PowerDown()
        {

        }


        /// <summary>
        /// Starts a pan move without waiting for it; the ThreadStarted here is matched by the
        /// ThreadEnded in m_scan_OnPanMoved when the move event arrives.
        /// </summary>
        public void SetPanPosition(double ang)
        {
            IScanner ss = scanner as IScanner;
            if (ss == null)
                return;
            ss.MoveToPosition(ang);
            ThreadStarted();
        } // End of SetPanPosition

        /// <summary>
        /// Starts a zero-mark search without waiting; m_scan_OnZeroMarkFound logs the result and
        /// calls ThreadEnded unless Parking or Scanning is set.
        /// </summary>
        public void FindZero()
        {
            IScanner ss = scanner as IScanner;
            if (ss == null)
                return;
            ss.LocateZeroMark(false);
            ThreadStarted();
        } // End of FindZero

        /// <summary>
        /// Blocking variant; unlike FindZero it does not call ThreadStarted.
        /// </summary>
        public void FindZeroSync()
        {
            IScanner ss = scanner as IScanner;
            if (ss == null)
                return;
            ss.LocateZeroMarkSync(false);
        } // End of FindZero

        /// <summary>
        /// Makes the current position the zero. When a non-negative zero-mark index is stored and
        /// b_found_zero is set, the index is moved into the new frame and wrapped to [0, 360):
        /// index 10 at position 30 gives -20, then -20 - floor(-20/360)*360 = 340.
        /// </summary>
        public void SetZero()
        {
            double x = scanner.Position();
            if (b_found_zero && m_zero_idx >= 0)
            {
                m_zero_idx -= x;
                m_zero_idx -= Math.Floor(m_zero_idx / 360.0) * 360.0;
            }
            scanner.SetZeroPosition();
            PanPos = 0;
        } // End of SetZero

        #endregion Scanner operation functions

        #region Bitmap operation functions

        /// <summary>
        /// Returns no image bytes; only the converter string is handed back through s.
        /// </summary>
        public byte[] GetPreview(out string s)
        {
            s = converterString;
            return null;
        } // End of GetPreview
        
        public string GetPreviewContext()
        {
            return converterString;
        }

        public string GetPreviewAsString() // Must not use now
        {
            return string.Empty;
        } // End of GetPreviewAsString

        #endregion Bitmap operation functions


        #region Private functions

        /// <summary>
        /// Clears Parking and logs the result; it reads the args as EVParkingCompleteArgs.
        /// </summary>
        void scanner_OnParkingComplete(object ob, EventArgs _args)
        {
            lock (mSpcStateLock) State &= ~SPCState.Parking;
            EVParkingCompleteArgs ar = _args as EVParkingCompleteArgs;
            if (ar.bOk)
                LogInfo("Parking operation  successfull");
            else LogInfo("Parking operation  failed");
        } // End of scanner_OnParkingComplete

        /// <summary>
        /// An Idx above -500 counts as found, matching the -500 that m_zero_idx starts with as "no
        /// index". A cancelled search is logged as interrupted. ThreadEnded is only called when
        /// neither Parking nor Scanning is set.
        /// </summary>
        void m_scan_OnZeroMarkFound(object ob, EventArgs _args)
        {
            EVZeroMarkFoundArgs zmf = _args as EVZeroMarkFoundArgs;

            if (zmf.Cancelled)
                LogInfo("Azimuth index search interrupted by user");
            else if (zmf.Idx > -500)
            {
                HWEnv.WriteLine("Index mark found; Idx:" + zmf.Idx.ToString("F0"));
                LogInfo("Azimuth index mark located");
                scanner.ZeroMarkFound = true;
                m_zero_idx = zmf.Idx;
            }
            else
                LogInfo("Azimuth index mark not found");
            if ((State & SPCState.Parking) == 0 &&
              (State & SPCState.Scanning) == 0)
                ThreadEnded();
        } // End of m_scan_OnZeroMarkFound

        /// <summary>
        /// Stores the reported azimuth and ends the work started by SetPanPosition.
        /// </summary>
        void m_scan_OnPanMoved(object ob, EventArgs _args)
        {
            EVPanMovedArgs pm = _args as EVPanMovedArgs;
            PanPos = pm.Pos;
            LogInfo(String.Format("Azimuth moved to: {0:F0}", PanPos));
            ThreadEnded();
        } // End of m_scan_OnPanMoved

        /// <summary>
        /// Runs when hardware initialization reports back and clears HardwareInitInProgress. On
        /// success it loads constants and preferences, creates the calculator, sets
        /// HardwareInitialized and refreshes the camera flags. On failure HardwareInitialized is
        /// cleared, so the background loop calls InitHardware again on a later pass while the
        /// scanner stays connected.
        /// </summary>
        protected override void m_scan_OnHWInited(object ob, EventArgs _args)
        {
            lock (this)
            {
                lock (mSpcStateLock) State &= ~SPCState.HardwareInitInProgress;
                var fa = _args as EVHWInitedArgs;
                if (fa.bOk)
                {

                    InitParamsFromPreferences();
                    CreateCalculator();
                    lock (mSpcStateLock) State |= SPCState.HardwareInitialized;
                    UpdateCamera();
                    LogInfo("Initialize success");
                }
                else
                {
                    lock (mSpcStateLock) State &= ~SPCState.HardwareInitialized;
                    LogInfo("Initialize failed");
                }
                ThreadEnded();
            }
        }

        /// <summary>
        /// Runs only once: a positive scannerID means the constants were already built, so later
        /// calls leave the parameters untouched. The new constants are passed to
        /// UpdateBaseParametersFromPreferences.
        /// </summary>
        public void InitParamsFromPreferences()
        {
            lock (this)
            {
                if (MScannerConstants.scannerID > 0)
                    return;

                MScannerConstants = new ScannerConstants
                {
                    scannerID = GetScannerID(),
                    ScannerConfigs = GetScannerConfigs(),
                    DefaultScannerConfig = GetScannerDefaultConfig(),
                    ParkingPositionSpecified = ParkingPositionSpecified(),
                    CameraSupported = true
                };

                UpdateBaseParametersFromPreferences();
            }
        }

        public PreferencesWrapper MPrefWrapper;

        /// <summary>
        /// Reloads preferences through PreferencesWrapper and replaces MTorsaraParams as a whole;
        /// the raw XML is kept in XmlPrefs for SaveCurrentPreferences. With ConnectEveryShot set,
        /// the camera is switched off right away. A missing configuration name falls back to the
        /// scanner default and is applied through the calculator.
        /// </summary>
        private void UpdateBaseParametersFromPreferences()
        {
			MPrefWrapper = PreferencesWrapper.CreatePreferenceWrapper(logX, out m_PrefXml);
            MTorsaraParams = MPrefWrapper.ParamsFromPreferences(MScannerConstants);
            if (MTorsaraParams.CameraOptions.ConnectEveryShot)
            {
                ICameraHelper ch = ModuleManager.Instance.GetCameraHelper();
                if (ch != null)
                {
                    IHWCamera camera = ch.GetCamera();
                    if (MTorsaraParams.CameraOptions.ConnectEveryShot)
                        camera.CameraOff();
                }
            }
           
            MTorsaraParams.XmlPrefs = m_PrefXml;
            if (string.IsNullOrEmpty(MTorsaraParams.ScanParams.ConfigurationName))
            {
				MTorsaraParams.ScanParams.ConfigurationName = MScannerConstants.DefaultScannerConfig;
                CreateCalculator();
                MTorsaraParams.ScanParams = m_Calc.SetConfiguration(MTorsaraParams.ScanParams, 
                                                                      MTorsaraParams.ScanParams.ConfigurationName);
			}
        }

        /// <summary>
        /// Same steps as UpdateBaseParametersFromPreferences, but the preferences are loaded from
        /// the given file; ScanFromPreset uses this.
        /// </summary>
        void UpdateBaseParametersFromPreferencesFile(string file)
        {
            VParams prefs = ParamsHelper.LoadPrefs(logInf, file, out m_PrefXml);
            MPrefWrapper = new PreferencesWrapper(prefs, logError);
            MTorsaraParams = MPrefWrapper.ParamsFromPreferences(MScannerConstants);
            if (MTorsaraParams.CameraOptions.ConnectEveryShot)
            {
                ICameraHelper ch = ModuleManager.Instance.GetCameraHelper();
                if (ch != null)
                {
                    IHWCamera camera = ch.GetCamera();
                    if (MTorsaraParams.CameraOptions.ConnectEveryShot)
                        camera.CameraOff();
                }
            }
            MTorsaraParams.XmlPrefs = m_PrefXml;
            if (string.IsNullOrEmpty(MTorsaraParams.ScanParams.ConfigurationName))
            {
				MTorsaraParams.ScanParams.ConfigurationName = MScannerConstants.DefaultScannerConfig;
                CreateCalculator();
                MTorsaraParams.ScanParams = m_Calc.SetConfiguration(MTorsaraParams.ScanParams, 
                                                                      MTorsaraParams.ScanParams.ConfigurationName);
			}
        }
        /// <summary>
        /// Done is capped at 100; the processing-progress handler below writes its value uncapped.
        /// </summary>
        void m_scan_OnScanProgress(object ob, EventArgs args)
        {
            int p = (args as EVScanProgressArgs).Done;
            if (p > 100) p = 100;
            Progress = p;
        }

        void m_scan_OnProcProgress(object ob, EventArgs args)
        {
            Progress = (args as EVProcProgressArgs).Done;
        }

        /// <summary>
        /// Handles a stopped scan: clears Scanning and the camera-related flags, lowers the mirror
        /// if configured, deletes the partial .c3d file and its image folder, then ends the work.
        /// Deletion errors are only logged.
        /// </summary>
        protected override void m_scan_OnScanInterrupted(object ob, EventArgs args)
        {
            LogInfo("Scan Stopped");
            in_preview = false;
            lock (mSpcStateLock) State &= ~SPCState.Scanning;
            lock (mSpcStateLock) State &= ~(SPCState.NotSufficientSpace | SPCState.CameraOn | SPCState.TakingImage);
            LogInfo("SPCState: Stop scanning");

            if (MTorsaraParams.SecondaryOptions.MirrorDown)
                scanner.MirrorDown();
            LogInfo("Delete stopped files");
            try
            {

                if (File.Exists(scanPath)) File.Delete(scanPath);
            }
            catch (Exception)
            {
                LogInfo("Failed to delete aborted c3d file");
            }

            // The image folder sits beside the scan and is named after it plus "_img":
            // dir/Scan_001.c3d gives dir/Scan_001_img, which is removed with its contents.
            string scanImgPath = Path.Combine(Path.GetDirectoryName(scanPath), 
                                              Path.GetFileNameWithoutExtension(scanPath) + "_img");
            try
            {
                if (Directory.Exists(scanImgPath))
                    Directory.Delete(scanImgPath, true);
            }
            catch (Exception) { LogInfo("Failed to delete image folder for aborted c3d file"); }
            ThreadEnded();
        } // End of m_scan_OnScanInterrupted

        /// <summary>
        /// Sets Scanned, clears Scanning and the camera flags, logs the tilt value when a tilt mode
        /// is on, and lowers the mirror if configured. Unlike the interrupted case, the file is
        /// kept.
        /// </summary>
        protected override void m_scan_OnScanFinished(object ob, EventArgs args)
        {
            LogInfo("Scan completed");
            if (TiltMode > 0)
            {
                double ti = GetTiltValue();
                if (ti != -1)
                    LogInfo($"Last tilt value: {ti:F4} deg");
                else
                    LogInfo("Tilt data absent");
            }
            LogInfo("Scan is saved in file " + Path.GetFileName(scanPath));
            if (MTorsaraParams.SecondaryOptions.MirrorDown)
                scanner.MirrorDown();
            
            lock (mSpcStateLock) State |= SPCState.Scanned;
            lock (mSpcStateLock) State &= ~SPCState.Scanning;
            lock (mSpcStateLock) State &= ~(SPCState.NotSufficientSpace | SPCState.CameraOn | SPCState.TakingImage);
            LogError("SPCState:Stop scanning 2...");

            ThreadEnded();
        } // End of m_scan_OnScanFinished


        /// <summary>
        /// The image callbacks only bump their tick fields; GetStateDetails hands these ticks to
        /// clients.
        /// </summary>
        void Scan_OnImageUpdate()
        {
            updateImageChangedTick();
        } // End of Scan_OnImageUpdate

        void Scan_OnImageStatusChange()
        {
            updateImageStartedTick();
        } // End of Scan_OnImageStatusChange

        #endregion
        #region Access preview / image data

        #region New functions to access image

        /// <summary>
        /// These image accessors forward to the spherical scanner and need it to exist.
        /// </summary>
        public bool GetImageSize(out int NX, out int NY, out int idxF, out int idxB)
        {
            return ScannerSpherical.GetImageSize(out NX, out NY, out idxF, out idxB);
        }

        public string GetImageScanRect()
        {
            return ScannerSpherical.GetImageScanRect();
        }


        public bool GetImageCurrentIdx(out int ptrF, out int ptrB)
        {
            ptrF = ptrB = 0;
            return ScannerSpherical.GetImageCurrentIdx(out ptrF, out ptrB);
        }

        public short[] GetScanLine(int ptr)
        {
            return ScannerSpherical.GetScanLine(ptr);
        }

        public void GetImageCurrentNLines(out int nlines, out bool closed)
        {
            ScannerSpherical.GetImageCurrentNLines(out nlines, out closed);
        }

        public void GetRawScanLine(int idx, out double xpix, out short[] buf)
        {
            ScannerSpherical.GetRawScanLine(idx, out xpix, out buf);
        }

        /// <summary>
        /// Collects raw lines for indexes idx1 up to but not including idx2 and compresses each
        /// one. Lines the scanner returns as null are skipped, so the arrays can be shorter than
        /// idx2-idx1 and a position in them need not equal idx-idx1. An empty range gives empty
        /// arrays.
        /// </summary>
        public void GetNCompressedRawScanLines(int idx1, int idx2, out double[] xpix, out byte[][] buf)
        {
            xpix = null;
            buf = null;
            var pixes = new List<double>();
            var list = new List<byte[]>();

            for (int x = idx1; x < idx2; x++)
            {
                double cpix;
                short[] line;
                ScannerSpherical.GetRawScanLine(x, out cpix, out line);
                if (line != null)
                {
                    pixes.Add(cpix);
                    var cmpBuf= CompressAmpBuf.Compress(line);
                    list.Add(cmpBuf);
                }
            }
            xpix=pixes.ToArray();
            buf=list.ToArray();
        }
        /// <summary>
        /// Returns one line's pixel position through xpix and its compressed amplitudes through
        /// buf.
        /// </summary>
        public void GetCompressedRawScanLine(int idx, out double xpix, out byte[] buf)
        {
            short[] inLine;
            ScannerSpherical.GetRawScanLine(idx, out xpix, out inLine);
            buf=CompressAmpBuf.Compress(inLine);
        }
        #endregion

        /// <summary>
        /// Scanning is cleared in both branches. With an image, the converter is stored and its
        /// string published in the parameters with a new params tick, so clients see new context
        /// through the tick. Without one, a pending preview file is deleted when DeletePreview is
        /// on, and the work is ended.
        /// </summary>
        void ProcessC3D_OnProcPreviewEnd(object ob, EventArgs args)
        {
            lock (this)
            {
                var a = (EVProcPreviewEndArgs) args;
                lock (mSpcStateLock) State &= ~SPCState.Scanning;
                LogError("SPCState:Stop scanning 3...");

                if (a.Image != null)
                {
                    m_iregCvt = a.Converter;

                    converterString = m_iregCvt.ScanRectData.SaveToString();
                    MTorsaraParams.ConverterString = converterString;
                    updateParamsTick();
                }
                else
                {
                    if (in_preview)
                    {
                        in_preview = false;
                        string fn = getScanNamePath(previewScanFileName);
                        if (MTorsaraParams.SecondaryOptions.DeletePreview)
                            try
                            {
                                File.Delete(fn);
                                LogInfo("Preview deleted " + fn);
                            }
                            catch (Exception ex)
                            {
                                LogInfo(String.Format("Failed deleting Preview {0} : {1}", fn, ex.Message));
                            }
                    }
                    ThreadEnded();
                }
            }
        } // End of ProcessC3D_OnProcPreviewEnd

        /// <summary>
        /// Maps camera status codes to flags: 0 clears CameraFailed and sets TakingImage, 1 clears
        /// TakingImage, 2 sets CameraOn, 3 clears it, and 4 clears CameraOn and TakingImage and
        /// sets CameraFailed. Other codes change nothing.
        /// </summary>
        public override void m_cameraStatusChanged(object _obj, EVCameraStatusArgs _arg)
        {
            switch (_arg.Status)
            {
                case 0:
                    lock (mSpcStateLock) State &= ~SPCState.CameraFailed;
                    lock (mSpcStateLock) State |= SPCState.TakingImage;
                    break;
                case 1:
                    lock (mSpcStateLock) State &= ~SPCState.TakingImage;
                    break;
                case 2:
                    lock (mSpcStateLock) State |= SPCState.CameraOn;
                    break;
                case 3:
                    lock (mSpcStateLock) State &= ~SPCState.CameraOn;
                    break;
                case 4:
                    lock (mSpcStateLock) State &= ~(SPCState.CameraOn | SPCState.TakingImage);
                    lock (mSpcStateLock) State |= SPCState.CameraFailed;
                    break;
            }
        }

        #endregion
        #region Camera

        /// <summary>
        /// Media check that acts on transitions: the connected and disconnected paths each do their
        /// work once per change, tracked by ConnectedNotified and ErrorDisconnectedNotified.
        /// </summary>
        public void ChekMediaStateChange()
        {
            lock (this)
            {
                bool mediaConnected = media.IsMediaPresent();
                if (mediaConnected)
                    ProcessMediaConnected();
                else ProcessMediaDisconnected();
            }
        }

        /// <summary>
        /// On the first check that finds media missing, it marks media disconnected, stops a
        /// running scan, sets NoMediaError and closes logs. It then flips both notification flags
        /// so the next connection is handled again.
        /// </summary>
        void ProcessMediaDisconnected()
        {
            if (!ErrorDisconnectedNotified)
            {
                try
                {
                    media.SetMediaConnectionState(false);
                    Console.WriteLine("Media Disconnected");
                    LogInfo("Media Disconnected");
                    if ((State & SPCState.Scanning) != 0)
                        Stop();
                    lock (mSpcStateLock) State |= SPCState.NoMediaError;
                    DoCloseLogFiles(0);
                    ErrorDisconnectedNotified = true;
                    ConnectedNotified = false;
                }
                catch (Exception e)
                {
                    logInf.WriteLine("Error Deactivating media {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Write-protected media is reported through NotifyWriteProtected and the connected path is
        /// skipped. Otherwise, once per connection, the disk is checked, the error flags are
        /// cleared, free space is checked against the current scan parameters, and logs are flushed
        /// before the media is announced.
        /// </summary>
        void ProcessMediaConnected()
        {
            if (media.IsMediaWriteProtected())
            {
                NotifyWriteProtected();
                return;
            }
            if (!ConnectedNotified)
            {
                try
                {
                    media.CheckDisk();
                    media.SetMediaConnectionState(true);
                    lock (mSpcStateLock) State &= ~SPCState.MediaIsWriteProtected;
                    lock (mSpcStateLock) State &= ~SPCState.NoMediaError;
                    if (!scanCheckFreeSpace(MTorsaraParams.ScanParams))
                    {
                        lock (mSpcStateLock) State |= SPCState.NotSufficientSpace;
                    }
                    else
                    {
                        lock (mSpcStateLock) State &= ~SPCState.NotSufficientSpace;
                    }
                    ErrorDisconnectedNotified = false;
                    ConnectedNotified = true;
                    logX.Flush();
                    logInf.Flush();
                    logError.Flush();
                    Console.WriteLine("Media detected: " + media.GetC3DPath());
                    LogInfo("Media detected: " + media.GetC3DPath());
                    string ss = media.GetConnectionInfoString();
                    if (!string.IsNullOrEmpty(ss))
                        LogInfo(ss);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error activating media {0}", e.Message);
                    logInf.WriteLine("Error activating media {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Logs only while ErrorDisconnectedNotified is false and then sets it, so the message
        /// appears once; ConnectedNotified is left as it is.
        /// </summary>
        void NotifyWriteProtected()
        {
            lock (mSpcStateLock) State |= SPCState.MediaIsWriteProtected;
            lock (mSpcStateLock) State &= ~SPCState.NoMediaError;
            media.SetMediaConnectionState(false);
            if (!ErrorDisconnectedNotified)
                LogInfo("Media is Write Protected!");
            ErrorDisconnectedNotified = true;
        }

        /// <summary>
        /// Closes log files with no delay, which can also flush the volume; any exception is
        /// swallowed so shutdown goes on.
        /// </summary>
        protected void FlushMedia()
        {
            try
            {
                LogInfo("Saving Data...");
                DoCloseLogFiles(0);
            }
            catch{}
        }

        /// <summary>
        /// Closes each log whose idle delay has passed, but only while media is ready, and flushes
        /// the volume once after all three are closed. RemovableFlushed turns false whenever any
        /// log is open; the early return skips all work when every log is closed and the volume is
        /// already flushed.
        /// </summary>
        protected void DoCloseLogFiles(int LogClosedelay)
        {
            if (!logErrorWrapper.IsLogOpen() && !logXWrapper.IsLogOpen() && !logInfWrapper.IsLogOpen()
               && RemovableFlushed) return;
            bool inftoclose = logInfWrapper.TimeToClose(LogClosedelay);
            bool xtoclose = logXWrapper.TimeToClose(LogClosedelay);
            bool errtoclose = logErrorWrapper.TimeToClose(LogClosedelay);
            if (logErrorWrapper.IsLogOpen() || logXWrapper.IsLogOpen() || logInfWrapper.IsLogOpen())
                RemovableFlushed = false;
            if (media != null && media.IsMediaReady())
            {
                if (inftoclose) logInfWrapper.CloseLogFile();
                if (xtoclose) logXWrapper.CloseLogFile();
                if (errtoclose) logErrorWrapper.CloseLogFile();
                if (!logErrorWrapper.IsLogOpen() && !logXWrapper.IsLogOpen() && !logInfWrapper.IsLogOpen() && !RemovableFlushed)
                {
                    RemovableFlushed = true;
                    media.FlushVolume();
                    Console.WriteLine("RemovableFlushed");
                }
            }
        }

        /// <summary>
        /// Returns the removable mount point only on Unix when media is ready, nothing is scanning,
        /// the camera is off, hardware init is idle, all logs are closed and the volume is flushed.
        /// Any other case returns null, which GetStateDetails reports as not unmountable.
        /// </summary>
        string CanUnmount()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix) return null;
            if (media == null) return null;
            if (!media.IsMediaReady()) return null;
            if ((State & SPCState.Scanning) != 0) return null;
            if ((State & SPCState.CameraOn) != 0) return null;
            if ((State & SPCState.HardwareInitInProgress) != 0) return null;
            if ((logErrorWrapper.IsLogOpen() || logXWrapper.IsLogOpen() || logInfWrapper.IsLogOpen()))
                return null;
            if (!RemovableFlushed) return null;
            string mp = media.GetRemovableDrive();
            if (mp == null || mp.StartsWith("?")) return null;
            return mp;
        }

        /// <summary>
        /// Unmounts through a bash helper script with the path in double quotes and inner quotes
        /// backslash-escaped, so a path with spaces stays one argument; returns true only on exit
        /// code 0.
        /// </summary>
        public bool Unmount()
        {
            string lp = CanUnmount();
            if (lp == null) return false;
            string output = String.Empty;
            string quotedPath = "\"" + lp.Replace("\"", "\\\"") + "\"";
            int res = RunApplication.StartCommand("/bin/bash", 
                                                  "runasroot.sh umount " + quotedPath, 
                                                  ref output);
            return (res == 0);
        }

        /// <summary>
        /// Flushes all three writers before DoCloseLogFiles decides which ones to close.
        /// </summary>
        void FlushAndCloseLogs(int LogClosedelay)
        {
            logX.Flush();
            logInf.Flush();
            logError.Flush();
            DoCloseLogFiles(LogClosedelay);
        }

        /// <summary>
        /// Loops once per second until ShutDownRequested. With removable media it flushes each log
        /// idle for 3 s, closes all three when all are idle and no scan runs, then rechecks media.
        /// When connected it starts InitHardware if no init is in progress, no zendenix error is
        /// set and hardware is not yet initialized. Otherwise it tries to connect, generically or
        /// by AutoConnectID. Exceptions are printed and the loop goes on.
        /// </summary>
        void backgroundCommandLoop()
        {
            HWEnv.WriteLine("BgLoop started ");
            while (true)
            {
                try
                {
                    if (media.IsMediaRemovable())
                    {
                        bool ctrk = logInfWrapper.TimeToClose(3000);
                        if (ctrk)
                            logInf.Flush();

                        bool ctc = logXWrapper.TimeToClose(3000);
                        if (ctc)
                            logX.Flush();

                        bool cte = logErrorWrapper.TimeToClose(3000);
                        if (cte)
                            logError.Flush();

                        if (ctrk && ctc && cte)
                        {
                            if ((State & SPCState.Scanning) == 0)
                                DoCloseLogFiles(3000);
                        }

                        ChekMediaStateChange();
                    }
                    if ((State & SPCState.Connected) != 0)
                    {
                        lock(this)
                        {
                            // NoZENDENIXFileError stops these attempts until InitHardware or
                            // RegisterZendenixFile clears it; a failed InitHardware clears
                            // HardwareInitInProgress so the next pass tries again.
                            if ((State & SPCState.HardwareInitInProgress) == 0
                                && (State & SPCState.NoZENDENIXFileError) == 0
                                && (State & SPCState.HardwareInitialized) == 0)
                            {
                                lock (mSpcStateLock) State |= SPCState.HardwareInitInProgress;
                                bool b = InitHardware();
                                if (!b)
                                {
                                    lock (mSpcStateLock) State &= ~SPCState.HardwareInitInProgress;
                                }
                            }
                        }
                    }
                    else if (AutoConnect) TryToConnectScanner(0);
                    else if (AutoConnectID != 0)
                        TryToConnectScanner(AutoConnectID);
                    Thread.Sleep(1000);
                    // The flag is checked after the sleep, so shutdown can take about a second to
                    // be noticed.
                    if (ShutDownRequested)
                    {
                        HWEnv.WriteLine("Shutdown requested ");
                        break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception in bgLoop {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// In emulation with auto-connect and a positive ID, Connected is set before the thread
        /// starts, so its first pass goes straight to the hardware-init branch.
        /// </summary>
        void StartBackgroundWatchLoop()
        {
            updateThread = new Thread(backgroundCommandLoop);
            updateThread.Name = "SPCModel";
            updateThread.IsBackground = true;
            if (EmulationMode && AutoConnect && AutoConnectID > 0)
                lock (mSpcStateLock) State |= SPCState.Connected;
            updateThread.Start();
        }
        #endregion

        #region Camera /stabilization

        /// <summary>
        /// Applies the current camera options before each shot; a scanner that is not spherical
        /// makes it throw.
        /// </summary>
        public void ManualShot()
        {
            var cScanner = scanner as SPHScanner;
            if (cScanner == null)
                throw new Exception("Shot are possible only after scan");
            cScanner.SetCameraParams(_params.CameraOptions);
            cScanner.ManualShot();
        }

        public void MakeSeriesOfShots()
        {
            var cScanner = scanner as SPHScanner;
            if (cScanner == null)
                throw new Exception("Shot are possible only after scan");
            cScanner.SetCameraParams(_params.CameraOptions);
            cScanner.MakeSeriesOfShots();
        }

        public int GetPhotosNumber()
        {
            var cScanner = scanner as SPHScanner;
            return cScanner == null ? 0 : cScanner.GetPhotosNumber();
        }

        public byte[] GetPhoto(int idx)
        {
            var cScanner = scanner as SPHScanner;
            return cScanner == null ? null : cScanner.GetPhoto(idx);
        }


        public override void EraseTiltData()
        {
            var cScanner = scanner as SPHScanner;
            if (cScanner == null)
                return;
            cScanner.EraseTiltData();
        }

        /// <summary>
        /// Combines tilt components 1, 2, 4 and 5 as the square root of half their sum of squares,
        /// then divides by 130 and by 3600. -1 means no spherical scanner or no tilt data;
        /// scanPolygonStart and m_scan_OnScanFinished test for that value.
        /// </summary>
        public override double GetTiltValue()
        {
            var cScanner = scanner as SPHScanner;
            if (cScanner == null)
                return -1;
            var ss = cScanner.GetTiltData();
            if (ss == null) return -1;
            double tiltAmp = Math.Sqrt((ss[1] * ss[1] + ss[2] * ss[2] + ss[4] * ss[4] + ss[5] * ss[5]) / 2);
            return tiltAmp / 130.0/3600.0; // Temp scaling to be able to compare values
        }

        /// <summary>
        /// One-off state check that does not use the notification flags. Present, writable media
        /// clears the error flags, write-protected media sets MediaIsWriteProtected, and absent
        /// media sets NoMediaError.
        /// </summary>
        public void CheckMediaState()
        {
            var tm = media.IsMediaReady();
            if (media.IsMediaPresent())
            {
                //Check Write Protection
                bool wp = media.IsMediaWriteProtected();
                if (wp == false)
                {
                    media.CheckDisk(); //Must be called if error is enabled in driver
                    media.SetMediaConnectionState(true);
                    lock (mSpcStateLock) State &= ~SPCState.MediaIsWriteProtected;
                    lock (mSpcStateLock) State &= ~SPCState.NoMediaError;
                }
                else
                {
                    media.SetMediaConnectionState(false);
                    lock (mSpcStateLock) State |= SPCState.MediaIsWriteProtected;
                }
            }
            else lock (mSpcStateLock) State |= SPCState.NoMediaError;
        }

        /// <summary>
        /// Reads the camera status and applies it to the model flags; it reports NOCAMERA when
        /// there is no spherical scanner.
        /// </summary>
        public CameraStatus UpdateCamera()
        {
            var cScanner = scanner as SPHScanner;
            if (cScanner == null)
            {
                UpdateModelCameraStatus(CameraStatus.NOCAMERA);
                return CameraStatus.NOCAMERA;
            }
            var cameraStatus = cScanner.GetAndUpdateCameraStatus();
            UpdateModelCameraStatus(cameraStatus);
            return cameraStatus;
        }

        public bool CameraAvailable()
        {
            var cScanner = scanner as SPHScanner;
            return cScanner != null && cScanner.CameraAvailable();
        }

        /// <summary>
        /// NOCAMERA clears both flags, On sets CameraActive, and OutOfRange is treated as off; any
        /// other status leaves the flags as they are.
        /// </summary>
        protected void UpdateModelCameraStatus(CameraStatus _st)
        {
            switch (_st)
            {
                case CameraStatus.NOCAMERA:
                    lock (mSpcStateLock) State &= ~SPCState.CameraOff;
                    lock (mSpcStateLock) State &= ~SPCState.CameraActive;
                    break;
                case CameraStatus.On:
                    lock (mSpcStateLock) State &= ~SPCState.CameraOff;
                    lock (mSpcStateLock) State |= SPCState.CameraActive;
                    break;
                case CameraStatus.OutOfRange:
                case CameraStatus.CAMERAOFF:
                    lock (mSpcStateLock) State |= SPCState.CameraOff;
                    lock (mSpcStateLock) State &= ~SPCState.CameraActive;
                    break;
            }
        }

        public CameraStatus GetCameraStatus()
        {
            var cScanner = scanner as SPHScanner;
            return cScanner == null ? CameraStatus.NOCAMERA : cScanner.GetCameraStatus();
        }

        #endregion

        /// <summary>
        /// Replaces the whole State with PowerDownInProgress, clearing every other flag, then
        /// flushes and stops on a separate thread so the service call returns at once.
        /// </summary>
        public void ShutDown()
        {
            LogInfo("Service Shutdown");
            try
            {
                State = SPCState.PowerDownInProgress;
                var t = new Thread(_ShutDown) {Name = "ThreadShutDown"};
                t.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The finally block runs even when flushing throws, so ShutDownRequested and the server
        /// exit flag are set after the 200 ms and 2 s pauses.
        /// </summary>
        void _ShutDown()
        {
            try
            {
                FlushMedia();
                Thread.Sleep(200);
            }
            finally
            {
                HWEnv.WriteLine("Shutdown requested {0}", new StackTrace());
                Thread.Sleep(2000);
                ShutDownRequested = true;
                TorsaraServerHelper.ExitFlag = true;
            }
        }

        /// <summary>
        /// Writes a client message, tagged with its client ID, to the chosen log; a log type not
        /// listed is dropped.
        /// </summary>
        public void WriteToLog(string clientID, string _msg, LogType _log)
        {
            const string s = "Message From {0}: {1}";
            var logType = _log;
            switch (logType)
            {
                case LogType.UserLog:
                    logInf.WriteLine(s, clientID, _msg);
                    break;
                case LogType.XLog:
                    logX.WriteLine(s, clientID, _msg);
                    break;
                case LogType.ELog:
                    logError.WriteLine(s, clientID, _msg);
                    break;
            }
        }

        /// <summary>
        /// Without a provider, NoZENDENIXFileError is set. With one, the registered file path for
        /// the ID is kept in m_strZendenix and the whole file is read into bxml.
        /// </summary>
        public bool GetZendenixFromRegistry(int id, out byte[] bxml)
        {
            bxml = null;
            if (zendenixProvider == null)
            {
                lock (mSpcStateLock) State |= SPCState.NoZENDENIXFileError;
                return false;
            }
            string _short;
            m_strZendenix = GetZendenixX(id, out _short);
            if (m_strZendenix == null)
            {
                LogInfo("No zendenix configuration for Scanner ID: " + id);
                return false;
            }
            LogInfo(string.Format("Loading scanner configuration file: {0}", _short));
            FileStream fs = File.OpenRead(m_strZendenix);
            bxml = new byte[fs.Length];
            fs.Read(bxml, 0, (int) fs.Length);
            fs.Close();
            return true;
        }

        /// <summary>
        /// Chunked upload driven by status. 0 opens a new file in the temporary folder named by
        /// data[0..len). 1 or any other value appends len bytes, 2 appends then closes, and 3
        /// compares the RIPEMD-160 hash of the written file with data as text. Calls therefore go
        /// 0, chunks, 2, then optionally 3; errors return false.
        /// </summary>
        public bool Transfer(byte[] data, int len, int status)
        {
            try
            {
                if (status == 0)
                {
                    string name = "";
                    // Each byte becomes one char, so the name is read as single-byte text.
                    for (int i = 0; i < len; i++)
                        name += (char)data[i];
                    if (m_writer != null)
                    {
                        m_stream.Close();
                        m_writer.Close();
                    }
                    string tempFolder = ParamsHelper.SEnvironment.TemporaryFolderPath;
                    string target = Path.Combine(tempFolder, name);
                    // Names that resolve outside the temporary folder, such as ones with ../ parts
                    // or a rooted path, are refused.
                    if (!IsInsideFolder(tempFolder, target))
                    {
                        LogInfo("Error: invalid transfer file name " + name);
                        return false;
                    }
                    m_filename = target;
                    m_stream = File.Open(m_filename, FileMode.Create);
                    m_writer = new BinaryWriter(m_stream);
                    return true;
                }
                if (status == 3)
                {
                    FileStream fs = File.Open(m_filename, FileMode.Open);
                    RIPEMD160 hasher = RIPEMD160.Create();
                    byte[] hash = hasher.ComputeHash(fs);
                    fs.Close();
                    string localHash = CRC32.ByteArray2String(hash);
                    Console.WriteLine("hash of {0}, {1}", m_filename, localHash);
                    string remoteHash = CRC32.ByteArray2String(data);
                    // Both hashes go through the same string formatting, so they are compared as
                    // text.
                    return localHash == remoteHash;
                }
                // A full buffer is written in one call; a shorter count is written byte by byte up
                // to len.
                if (len == data.Length)
                    m_writer.Write(data);
                else
                {
                    for (int i = 0; i < len; i++)
                        m_writer.Write(data[i]);
                }
                if (status == 2)
                {
                    m_stream.Close();
                    m_writer.Close();
                    m_writer = null;
                    m_stream = null;
                    logInf.WriteLine("File transferred");
                }
            }
            catch (Exception ex)
            {
                LogInfo("Error:" + ex.Message);
                return false;
            }
            return true;
        }

        public string TransferedFileName()
        {
            return m_filename;
        }

        /// <summary>
        /// Compares full paths after adding a trailing separator to the base, so a sibling folder
        /// whose name merely starts with the base name is not counted as inside. The comparison is
        /// case-sensitive on Unix and ignores case elsewhere.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            StringComparison cmp = Environment.OSVersion.Platform == PlatformID.Unix
                                       ? StringComparison.Ordinal
                                       : StringComparison.OrdinalIgnoreCase;
            return full.StartsWith(baseFull, cmp);
        }

        /// <summary>
        /// Loads the scanner configuration before reinitializing the hardware. The cached m_bxml is
        /// tried first; if it is absent, or fails while registry use is allowed, the registry copy
        /// is loaded. Any failure sets NoZENDENIXFileError and returns false, and success calls
        /// ReInitHardwareX on the spherical scanner.
        /// </summary>
        public override bool InitHardware()
        {
            int id = VerifyConnection();
            if (id == -1)
            {
                LogInfo("No scanner connected to initialize");
                return false;
            }
            bool loaded = false;
            if (m_bxml != null)
            {
                loaded = ScannerBase.LoadZendenixFromByteArray(m_bxml, ScannerBase.LogWriter, m_strZendenix);
                if (!loaded)
                {
                    if (!UseRegistryForZENDENIX)
                    {
                        LogInfo(string.Format("Failed to load zendenix for {0} - can  not initialize", id));
                        lock (mSpcStateLock) State |= SPCState.NoZENDENIXFileError;
                        return false;
                    }
                    LogInfo(string.Format("Failed to load zendenix for {0} - will try to get zendenix from registry", id));
                }
            }
            if (!loaded)
            {
                if (!GetZendenixFromRegistry(id, out m_bxml))
                {
                    LogInfo(string.Format("No zendenix information available in registry for Scanner {0} - can  not initialize", id));
                    lock (mSpcStateLock) State |= SPCState.NoZENDENIXFileError;
                    return false;
                }
                LogInfo("Scanner configuration file data loaded");
                loaded = ScannerBase.LoadZendenixFromByteArray(m_bxml, ScannerBase.LogWriter, m_strZendenix);
                if (!loaded)
                {
                    m_bxml = null;
                    LogInfo(string.Format("Failed to load zendenix from registry for {0} - can  not initialize", id));
                    lock (mSpcStateLock) State |= SPCState.NoZENDENIXFileError;
                    return false;
                }
                LogInfo("Zendenix file content inited");
                lock (mSpcStateLock) State &= ~SPCState.NoZENDENIXFileError;
            }
            ((SPHScanner)scanner).ReInitHardwareX();
            return true;
        }

        /// <summary>
        /// Virtual, so a derived class can override where the configuration path comes from; _short
        /// receives the short name used in log lines.
        /// </summary>
        protected virtual string GetZendenixX(int id, out string _short)
        {
            return zendenixProvider.GetZENDENIX(id.ToString(), out _short);
        }

        public void SetWorkFolder(string path)
        {
            this.media.SetApplicationFolder(path);
        }

        /// <summary>
        /// Registers a configuration file under the connected scanner's ID, or a null ID when not
        /// connected, and clears HardwareInitialized. When connected it reloads the configuration
        /// and starts InitHardware unless an init is in progress. It returns true only when that
        /// init was started. On embedded servers the source file is deleted at the end, but the
        /// early failure returns skip that step.
        /// </summary>
        public bool RegisterZendenixFile(string path)
        {
            logInf.WriteLine("Registering " + path);
            if (!File.Exists(path))
            {
                logInf.WriteLine(path + "not exists");
                return false;
            }
            bool result = false;
            string scannerId = null;
            int id = -1;
            if ((State & SPCState.Connected) != 0 && scanner != null)
            {
                id = scanner.ScannerID();
                scannerId = id.ToString();
            }
            logInf.WriteLine("scId = " + (scannerId == null ? "null" : scannerId));
            if (zendenixProvider.SetZENDENIX(scannerId, path))
            {
                logInf.WriteLine("Zendenix registered");
                lock (mSpcStateLock) State &= ~SPCState.HardwareInitialized;
                if ((State & SPCState.Connected) != 0)
                {
                    lock (this)
                    {
                        if (!GetZendenixFromRegistry(id, out m_bxml))
                        {
                            lock (mSpcStateLock) State |= SPCState.NoZENDENIXFileError;
                            return false;
                        }
                        if (!ScannerBase.LoadZendenixFromByteArray(m_bxml, ScannerBase.LogWriter, m_strZendenix))
                        {
                            lock (mSpcStateLock) State |= SPCState.NoZENDENIXFileError;
                            return false;
                        }
                        if ((State & SPCState.HardwareInitInProgress) == 0)
                        {
                            lock (mSpcStateLock) State &= ~SPCState.NoZENDENIXFileError;
                            lock (mSpcStateLock) State |= SPCState.HardwareInitInProgress;
                            bool b = InitHardware();
                            if (!b)
                                lock (mSpcStateLock) State &= ~SPCState.HardwareInitInProgress;
                            result = true;
                        }
                    }
                }
            }
            else
                logInf.WriteLine("Registration failed");
            if (IsEmbedded() && File.Exists(path))
                File.Delete(path);
            return result;
        }

        /// <summary>
        /// Starts with the shared static defaultScanOptions instance as SecondaryOptions; SetParams
        /// assigns the same instance when a client sends none.
        /// </summary>
        TorsaraParams _params = new TorsaraParams {SecondaryOptions=defaultScanOptions};

        #region Preferences

        /// <summary>
        /// Null assignments are ignored, so MTorsaraParams stays non-null once the object exists.
        /// </summary>
        public TorsaraParams MTorsaraParams { get { return _params; } set { if (value != null) _params = value; } }

        /// <summary>
        /// Stores a deep copy of the client's parameters and stamps it with a fresh params tick,
        /// which is also returned to the caller. The client ID is kept for GetStateDetails, missing
        /// SecondaryOptions are filled with the shared defaults, and free space is checked again.
        /// </summary>
        public void SetParams(TorsaraParams torsaraParams, string _id, out long _timestamp)
        {
            updateParamsTick();
            _timestamp = paramsTick;
            changingClientGuid = _id;
            if (MTorsaraParams == null)
                MTorsaraParams = new TorsaraParams();
            MTorsaraParams = torsaraParams.DeepCopy();
            MTorsaraParams.TimeStampLastModified = paramsTick;
            if (MTorsaraParams.SecondaryOptions == null)
                MTorsaraParams.SecondaryOptions = defaultScanOptions;
            if (!scanCheckFreeSpace(torsaraParams.ScanParams))
                lock (mSpcStateLock) State |= SPCState.NotSufficientSpace;
            else lock (mSpcStateLock) State &= ~SPCState.NotSufficientSpace;
        }

        /// <summary>
        /// Returns the live parameters object, not a copy, after stamping it with the current tick.
        /// </summary>
        public TorsaraParams GetParams()
        {
            MTorsaraParams.TimeStampLastModified = paramsTick;
            return MTorsaraParams;
        }


        public bool SavePreferences(byte[] _prefs, string fn)
        {
            try
            {
                // Null input falls back to the stored XML, and then to preferences loaded through
                // ParamsHelper.
                if (_prefs == null) _prefs = MTorsaraParams.XmlPrefs;
                if (_prefs == null) {ParamsHelper.LoadPrefs (logX, out _prefs);}
                ParamsHelper.SavePreferences(logInf, _prefs, fn);
                return false;
            }
            catch (Exception ex)
            {
                logX.WriteLine("Error in SaveCurrentPreferences {0}", ex);
            }
            return false;
        }


        /// <summary>
        /// Writes the stored raw XML back through ParamsHelper; a missing XML or an exception is
        /// only logged.
        /// </summary>
        public bool SaveCurrentPreferences()
        {
            try
            {
                if (MTorsaraParams.XmlPrefs != null)
                    ParamsHelper.SavePreferences(logInf, MTorsaraParams.XmlPrefs);
                else
                    logX.WriteLine("Error in SaveCurrentPreferences - null preferences");
            }
            catch (Exception ex)
            {
                logX.WriteLine("Error in SaveCurrentPreferences {0}", ex);
            }
            return false;
        }

        /// <summary>
        /// Single polling call for clients: log text from pos, progress, change ticks, the last
        /// changing client, session ID, battery, remaining scan delay and whether unmounting is
        /// possible. BatteryLow is updated along the way: a battery in use with TimeToEmpty/60
        /// below BatteryWarningTime, such as 600/60 = 10 against 15, sets it.
        /// </summary>
        public SPCState GetStateDetails(long pos, out long newPos, out string logData, out int progress,
                                        out long _paramsTicks, out long _imageTicks, out long _imageUpdateTicks,
                                        out long _imageStartedTicks, out string _id, string oldSessionID,
                                        out string _sessionID, out BatteryInfo _bi, out int _scanDelay, out bool _umount)
        {
            if (oldSessionID != null && !oldSessionID.Equals(sessionID))
                newPos = 0;
            if (logInfWrapper != null)
                logData = logInfWrapper.GetLogData(pos, out newPos);
            else
            {
                newPos = 0;
                logData = "";
            }
            progress = Progress;
            _paramsTicks = paramsTick;
            _imageTicks = imageReadyTicks;
            _imageStartedTicks = imageStartedTicks;
            _imageUpdateTicks = imageUpdateTicks;
            _id = changingClientGuid;
            _sessionID = sessionID;
            if (Bat != null)
                _bi = Bat.FillBatteryInfo();
            else
                _bi = new BatteryInfo();
            if (_bi.InUse && _bi.TimeToEmpty / 60.0 < MTorsaraParams.BatteryWarningTime)
                lock (mSpcStateLock) State |= SPCState.BatteryLow;
            else
                lock (mSpcStateLock) State &= ~SPCState.BatteryLow;
            _scanDelay = scanner != null ? scanner.GetDelayTimeLeft() : 0;
            _umount = CanUnmount() != null;
            return GetState();
        }


        #endregion

        #region Param updaters


        /// <summary>
        /// DateTime.Now ticks are 100 ns units, so each update gives a value different from the one
        /// GetStateDetails reported earlier.
        /// </summary>
        void updateParamsTick()
        {
            paramsTick = DateTime.Now.Ticks;
        }

        void updateImageReadyTick()
        {
            imageReadyTicks = DateTime.Now.Ticks;
        }

        void updateImageChangedTick()
        {
            imageUpdateTicks = DateTime.Now.Ticks;
        }

        void updateImageStartedTick()
        {
            imageStartedTicks = DateTime.Now.Ticks;
        }

        #endregion

        #region Log keeping

        /// <summary>
        /// Client ID passed to SetParams by the last client that changed parameters;
        /// GetStateDetails returns it.
        /// </summary>
        string changingClientGuid;
        long paramsTick;
        long imageReadyTicks;
        long imageUpdateTicks;
        long imageStartedTicks;
        /// <summary>
        /// Created on first use by CreateCalculator; _Scan uses it without a null check.
        /// </summary>
        protected IScannerCalculator m_Calc;
        bool b_found_zero;
        /// <summary>
        /// -500 means no index is known; m_scan_OnZeroMarkFound uses the same value as its
        /// threshold, and SetZero only adjusts non-negative values.
        /// </summary>
        double m_zero_idx = -500; // Zero index coordinate
        string m_strZendenix;
        public ScannerConstants MScannerConstants;
        public ISPCZendenixProvider zendenixProvider;

        string scanFileName;
        /// <summary>
        /// Cache for scanCheckFreeSpace in MB; -1 in _spaceForScan makes the next check compare
        /// again.
        /// </summary>
        long _spaceOnDisk;
        long _spaceForScan;
        string converterString;
        ScanRect m_iregCvt;

        /// <summary>
        /// True from the start of a preview scan until the preview-end handler or an interruption
        /// resets it.
        /// </summary>
        bool in_preview;
        bool scanLaunchFailed;
        /// <summary>
        /// Transition flag for media, shared by the disconnected and write-protected paths; see
        /// ChekMediaStateChange.
        /// </summary>
        bool ErrorDisconnectedNotified;

        bool ConnectedNotified;
        /// <summary>
        /// True once the volume was flushed with all logs closed; CanUnmount requires it.
        /// </summary>
        bool RemovableFlushed;
        Thread updateThread;

        #endregion
    } // End of Model
} // End of Namespace norlania.valsato.model
