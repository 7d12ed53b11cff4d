/*
 * Drives a spherical laser scan: a pan (azimuth) axis and a spinning mirror, data streamed per
 * azimuth segment into a record file, with optional camera series and tilt measurement. Run is the
 * entry point. It builds the segment table m_PanAngles, optionally measures tilt, takes photos,
 * starts the motors, then calls RunLoop once per pass. RunLoop calls ScanSection for each segment.
 * ScanSection registers OnStartIso as the stream-start callback, and that callback reads m_idx and
 * m_iarea to start the pan sweep. GetScanStarter and _CreateStarter build the instance and must
 * set ScanInfo and ScanData before Run.
 */
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.Streaming;
using melvania.sc.Deflection;
using melvania.sc.HWCameras;
using melvania.sc.ScanLib;
using norlania.lib.math;
using melvania.sc.ScanStreaming;
using System;
using System.Collections.Generic;
using System.IO;
using melvania.sc.RalvivikBridge;

using melvania.scanProc.ScanRTProcess;
using norlania.lib.math.scan;
using melvania.sc.HWCore;
using System.Threading;
using System.Xml.Serialization;
using norlania.lib.math.io;
using norlania.valsato.ispc;

namespace melvania.sc.ScanDeflection
{
	//*******************************************************************
	/// <summary>
	/// Управляет непрерывным циклом сканирования с заранее упакованными данными,
	/// с возможностью установки монитора
	/// </summary>
	//*******************************************************************
	public class ScanSphericalStarter : ScanMirrorStarter
	{
        //! Extra angle needed to gather last pulses range
		const double extraAngle = 3; //degrees: extra space to gather all the pulses data
        public const double RequiredPrepositionAccuracy = 1.0; //degrees

        FBCameraHelper m_cameraHelper;
        List<string> m_photoFiles;

        IGetLogData m_mlog;

        /// <summary>
        /// Azimuth segments as [start, end] pairs in degrees, one per scanned segment, built by
        /// GenerateAngleAreas. An end below its start is read as wrapping through 360 by
        /// GetAreaPart.
        /// </summary>
        double[][] m_PanAngles;
        /// <summary>
        /// Pan position read at the start of Run; EndScan returns the pan here when PAN_RETURN2ORIG
        /// is set and the scan was not cancelled.
        /// </summary>
        double m_start_pos;
        /// <summary>
        /// Pass index stored by ScanSection so that OnStartIso, which has no parameters, can pass
        /// it on to StartAzimuthSector.
        /// </summary>
        protected int m_idx;

        /// <summary>
        /// Stores the tilt values as one comma-joined parameter with no decimals; for example
        /// [12.6, -3.2] becomes "13,-3".
        /// </summary>
        private void WriteTiltData(double[] arr)
        {
            string[] r = Array.ConvertAll(arr, x => x.ToString("F0"));
            string str = String.Join(",", r);
            ScanWriter.AddParam("TiltData", str);
        }

        private void GoToPosition(double ang)
        {
            // Half-second pauses surround the move, and the axis is powered only for the duration
            // of MovePanTo.
            Thread.Sleep(500);
            IAzimuthAxis _pan = modules.GetPanAxis();
            _pan.PowerUp();
            _pan.MovePanTo(ang);
            _pan.PowerDown();
            Thread.Sleep(500);
        }

        /// <summary>
        /// Takes a camera series starting from the scan start angle, with the pan powered up only
        /// while the series runs. A null file list from the helper counts as failure, and then no
        /// comments are written.
        /// </summary>
        private bool FMakePreScanShots(bool _inScan, double[][] _angles)
        {
            double ang1;

            ang1 = ScanInfo.StartAngle;

            IAzimuthAxis _pan = Scan.Modules.GetPanAxis();
            _pan.PowerUp();

            List<string> dateTimes;
            List<string> files = m_cameraHelper.MakeSeries(ang1, _angles, out dateTimes);

            _pan.PowerDown();
            if (files == null) return false;
            AddPhotoComments(_inScan, files, dateTimes);
            return true;
        }

        /// <summary>
        /// Records shot times as "ShotTime=" comments. During a scan they go through the open
        /// record writer, and the photo list is replaced. Otherwise the finished scan file is
        /// reopened for writing and the comments are appended at its end, and the new files are
        /// added to the existing photo list.
        /// </summary>
        private void AddPhotoComments(bool _inScan, List<string> angles, List<string> files)
        {
            if (_inScan)
            {
                m_photoFiles = files;
                foreach (string angle in angles)
                {
                    string str = "ShotTime=" + angle;
                    ScanWriter.recfile.AddComment(str);
                }
            }
            else
            {
                if (m_photoFiles == null) m_photoFiles = new List<string>();
                m_photoFiles.AddRange(files);
                using (FileStream stream = new FileStream(m_scanData.ScanFileName,
                                FileMode.Open, FileAccess.Write))
                {
                    // Seeks to the end so the comments are appended after the existing records
                    // rather than overwriting the start of the file.
                    stream.Seek(0, SeekOrigin.End);
                    foreach (string angle in angles)
                    {
                        string str = "ShotTime=" + angle;
                        RecFile.AddCommentToStream(stream, str);
                    }
                }
            }
        }

        public override void SetStopRequest()
        {
            HWEnv.WriteLine("**STOP** ScanSphericalStarter SetStopRequest() start");
            // The base stop runs first, then the camera helper is told to stop so that a series in
            // progress can end as well.
            base.SetStopRequest();
            if (m_cameraHelper != null) m_cameraHelper.SetStopRequest();
            HWEnv.WriteLine("**STOP** ScanSphericalStarter SetStopRequest() end");
        }

        /// <summary>
        /// Конструктор для случая, когда есть вычисление угла наклона сканера
        /// </summary>
        public ScanSphericalStarter(IGetLogData _mlog)
            : base()
		{
            // Keeps the log provider for AttachLogToScan and resets the operating-mode frequency
            // index, so each new starter begins from the first index.
            m_mlog = _mlog;
            Scan.OpModes.ResetFreqIdx();
		}

        public override SphericalScanData ScanData
        {
            set
            {
                m_scanData = value;
                // Caches the area rectangles; CheckAreaAngles_Degs and LogScanAreas read m_areas
                // rows as [hStart, hEnd, vStart, vEnd].
                m_areas = value.Areas.GetRectangles();
            }
        }
		
        public override FBCameraHelper Camera
        {
            set { m_cameraHelper = value; }
	}

        public override string[] GetPhotoFiles()
        {
            // Returns null rather than an empty array when no photos were taken.
            if (m_photoFiles != null)
                return m_photoFiles.ToArray();
            return null;
        }

        private double Position()  // in degrees
        {
            IAzimuthAxis pan = modules.GetPanAxis();
            return pan.GetPosition();
        }

        protected void Preposition()
        {
            IAzimuthAxis pan = modules.GetPanAxis();
            // In emulation the axis is fetched but not moved; otherwise MovePanTo goes to the scan
            // start angle and WaitAxisReady blocks until the axis settles.
            if (HWDebugging.EmulationMode) return;
            pan.MovePanTo(ScanInfo.StartAngle);
            Env.WriteLine("Scan prepositioned to {0:F3} degrees",
                pan.GetPosition());
            pan.WaitAxisReady();
        }

        /// <summary>
        /// Sends command to the controller and then reads data
        /// </summary>
        //=======================================================================
        public bool ScanSection(int idx, int iarea, StreamScanHelper _Helper)
        {
			TextWriter w = LogWin.Default.Log;
			
			DateTime t0 = DateTime.Now;
            if (HWDebugging.EmulationMode == false)
            {
                Preposition(iarea);
            }
            w.WriteLine("Preposition Area {0} {1:F3} sec",
                                iarea, ElapsedSeconds(t0));

			TextWriter lw = LogWin.Default.LogEx;

			try
			{
				LaserScan();
                double ar1, ar2;
                // ar1 and ar2 give the segment's position within the whole sweep as fractions of
                // the total segment length; they are passed below as percentages (times 100).
                GetAreaPart(iarea, out ar1, out ar2);

                double a1 = m_PanAngles[iarea][0];
                double a2 = m_PanAngles[iarea][1];
                double lseg = a2 - a1;
                double time; long len;
                // lseg is taken from the raw table here; for a wrapped segment such as [350, 20]
                // it is negative, unlike in GetAreaPart.
                GetDataVolume(lseg, out time, out len);
                Env.WriteLine("Start pass {0}, area {1} expected time {2:F3} s, expected length {3}",
                    idx, iarea, time, len);

                Env.WriteLine("Segment: [{0:F3},{1:F3}], part:[{2:F4},{3:F4}]",
                    a1, a2, ar1, ar2);

                double[][] aao = GetAreasArray(0);
				FBCommunicationModule cm = Scan.Modules.GetCommunicationModule();
                IMCBspModule d0 = cm.m_digital;
                RecType stream_name = RecTypes.WorkTypeMFC(idx);
                if (SavePrecomputedStream)
                {
                    // Precomputed streams are written under a different record type but with the
                    // same pass index.
                    stream_name = RecTypes.WorkPrecomputed(idx);
                }
				try
				{
                    if (m_Cancel) return false;
                    // The start callback triggers StartAzimuthSector through OnStartIso, so m_idx
                    // and m_iarea must be set before streaming begins; they are assigned right
                    // after, still before StreamingReceive.
                    CommunicationModuleHelper.OnIsoStartCall = OnStartIso;
                    CommunicationModuleHelper.OnIsoStopCall = OnStopIso;
                    m_idx = idx;
                    m_iarea = iarea;
                    string sFromFile = null;
                    if (HWDebugging.EmulationMode)
                    {
                        if (HWDebugging.UseFileForStreaming())
                        {
                            sFromFile = HWDebugging.EmulationC3DFile;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    // The time is in seconds scaled by 1e7, that is 100-nanosecond units, and
                    // termination is by time. PanStart and PanEnd carry the raw segment bounds.
                    ScanRecordParams _params = new ScanRecordParams
                    {
                        len = (ulong)len,
                        time = (long)(time * 1.0e7),
                        rFile = ScanWriter.recfile,
                        rType = stream_name,
                        prStart = ar1 * 100,
                        prEnd = ar2 * 100,
                        areaNumber = iarea,
                        VRes = ScanInfo.VRes,
                        HRes = ScanInfo.HRes,
                        SlowProcess = ProcBuf,
                        PanStart = a1,
                        PanEnd = a2,
                        areas = aao,
                        ScanTermination = ScanTerminationOptions.CheckTime,
                        IsMaint = IsMaint,
                        CheckPanOptions = ScanInfo.CheckPan,
                        UseAbsoluteAzimuth = ScanInfo.UseAbsoluteAzimuth,
                        sFromFile = sFromFile,
                        sToFile = HWDebugging.StreamDatFile
                    };
                    StreamingReceive(_params, _Helper, true);
                    double posAfter = modules.GetPanAxis().GetPosition();
                    // The logged expected end adds the same 3 degrees as extraAngle, since the pan
                    // sweep is lengthened by that tail.
                    HWEnv.Log.WriteLine("After StreamingReceive Expected End angle {0:F2} observed {1:F2}",
                        _params.PanEnd + 3, posAfter);
                    // A diagnostic dump is written when the stream reports a non-OK status; the
                    // section still counts as done unless cancelled.
                    if (_params.ScanStatus.ScanStatus != ScanStatusData.STATUS_OK)
                    {
                        FBDspController.DiagDump();
                    }
                    PrintLVDS(Scan.Modules.GetCommunicationModule().m_digital);

                    if (m_Cancel) return false;
                }
                finally
                {
                    // Only the start callback is cleared here, so a later section or other scan
                    // cannot start an azimuth sweep with stale indices.
                    CommunicationModuleHelper.OnIsoStartCall = null;
                }
            }
            finally
            {
                OnAfterScanSection(idx, iarea);
            }
            RaiseEventScanSectionCompleted(new ScanPhaseEventArgs(ScanPhaseEvent.Work, "Work section completed: " + idx, m_scanData.ScanFileName));
            Env.WriteLine("End pass {0} area {1}", idx, iarea);
            // Reset after each completed section so the next calibration is not treated as the
            // first one.
            FirstCalibr = 0;
            return (!(m_Cancel == true));
        }

        /// <summary>
        /// Computes the cumulative fraction of the total sweep at which segment idx starts and
        /// ends. Lengths below zero gain 360 to handle wraps. For example, with segments [10, 40]
        /// and [100, 160] (lengths 30 and 60, total 90), idx 1 gives v1 = 30/90 ≈ 0.333 and v2 = 1.
        /// With a zero total the values stay at 0 and 1.
        /// </summary>
        void GetAreaPart(int idx, out double v1, out double v2)
        {
            int npart = m_PanAngles.Length;
            double vl = 0;
            v1 = 0;
            v2 = 1;
            for (int i = 0; i < npart; ++i)
            {
                if (i == idx)
                {
                    v1 = vl;
                }
                double _vl1 = m_PanAngles[i][1] - m_PanAngles[i][0];
                if (_vl1 < 0) _vl1 += 360;
                vl += _vl1;
                if (i == idx)
                {
                    v2 = vl;
                }
            }
            if (vl == 0)
            {
                v2 = 1; return;
            }
            v1 /= vl;
            v2 /= vl;
        }

        /// <summary>
        /// Estimates the segment duration and stream size. The default is lseg divided by degrees
        /// per second (HSpeed × 360): 90 degrees at HSpeed 0.25 gives 1 second, and the length is
        /// lseg × RawStreamSizePerDeg. When the module manager has a spherical deflection with a
        /// pan axis, the axis time estimate replaces this and the length becomes time ×
        /// BytesPerSec. Both lengths are rounded up to 1024 bytes.
        /// </summary>
        void GetDataVolume(double lseg, out double _time, out long _len)
        {
            double bytesPerDeg = m_scanData.RawStreamSizePerDeg;
            _len = (long)(lseg * bytesPerDeg);
            _len = RoundUp(_len);
            double speed = m_scanData.HSpeed;
            _time = lseg / (speed * 360);

            DeflectionModuleManager fbm = modules as DeflectionModuleManager;
            if (fbm == null) return;
            IDeflectionSpherical defl = fbm.DeflectionSystem() as IDeflectionSpherical;
            if (defl == null) return;
            IAzimuthAxis pan = defl.PanAxis;
            if (pan == null) return;
            _time = pan.GetTimeEstimate(lseg, speed);
            _len = RoundUp((long)(_time * m_scanData.BytesPerSec));
        }

        long RoundUp(long x)
        {
            // Rounds up to the next multiple of 1024: 1500 → (1499 | 1023) + 1 = 2048; 1024 stays
            // 1024; 0 gives 0.
            return ((((x - 1) | 0x3FF) + 1));
        }

        /// <summary>
        /// Checks where the pan stopped after a section and makes sure the azimuth motion is
        /// finished. It is skipped when streaming is from a file, when the USB device is absent or
        /// not ready, when the deflection is not spherical, and in emulation.
        /// </summary>
        public override void OnAfterScanSection(int idx, int iarea)
        {
            bool hd = HWDebugging.UseFileForStreaming();
            if (hd == false)
            {
                IUSBDevice hd_dev = melvania.sc.HWCore.USBDevice.Instance;
                if (hd_dev == null || hd_dev.Ready == false) return;
            }


			DeflectionModuleManager fbm = modules as DeflectionModuleManager;
			if(fbm == null) return;
			IDeflectionSpherical defl = fbm.DeflectionSystem() as IDeflectionSpherical;
            if (defl != null && HWDebugging.EmulationMode == false)
            {
                double actual_value = defl.PanAxis.GetPosition();
                double expected_end_angle = m_PanAngles[iarea][1];
                // The deviation from the segment end is reduced modulo 360 by RFraction. Overshoot
                // up to 8 degrees is accepted because the sweep runs extraAngle past the end,
                // while falling short by more than 1 degree is reported.
                double err = MyMath.RFraction(actual_value -
                expected_end_angle, 360.0);
                if (err < -1 || err > 8)
                {
                    if (HWDebugging.EmulationMode == false && m_Cancel == false)
                    {
                        string strerror = String.Format(
"Bad pan position accuracy {0:F3} degrees for Pass: {1} Segment: {2},\r\n" +
"\t expected angle {3:F3} actual angle {4:F3}",
err,
idx, iarea, expected_end_angle, actual_value);
                        LogWin.Default.LogEx.WriteLine(strerror);
                        FBDspController.DiagDump();
                    }
                }
                Env.WriteLine("End Segment {0} pass {1} at position {2:F3} degrees " +
                    "user position {3:F3} expected position {4:F3}",
                    iarea, idx, actual_value, actual_value, expected_end_angle);

                // Wait for arrive
                IAzimuthAxis ax = defl.PanAxis;
                // Waits for the pan to complete its pass with the value 5 passed to
                // TryToCompletePass; if that fails the axis is stopped explicitly.
                if (ax != null && ax.TryToCompletePass(5) == false)
                {
                    // Stop the azimuth
                    Env.WriteLine("Azimuth not stopped. Trying to stop");
                    ax.Stop();
                }
            }
        }

        //----------------------------------------------------------------
        public override bool Run(SphericalScanData _spd)
        {
            TextWriter w = LogWin.Default.Log;
            DateTime t0 = DateTime.Now;

            DateTime tInit = DateTime.Now;

            try
            {
                Env.WriteLine("Memory usage before the scan");
                foreach (string s in MemInfo.Summary())
                {
                    w.WriteLine(s);
                }
                // Memory is logged before and after a forced collection, so the logs show how much
                // was reclaimable before scanning starts.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Env.WriteLine("Memory usage before the scan after GC");
                foreach (string s in MemInfo.Summary())
                {
                    w.WriteLine(s);
                }

                // v3.7 add option to reset zero position
                if ((_spd.m_ScanOptions & ScanCalibrationOptions.RESET_PAN_TOZERO) != 0)
                {
                    IAzimuthAxis ax = modules.GetPanAxis();
                    if (ax != null)
                    {
                        ax.SetZeroPositionEx();
                    }
                }

                if (HWDebugging.EmulationMode == false)
                    m_start_pos = Position();
                else
                    m_start_pos = 0;
                m_Cancel = false;
                // The current thread is kept in m_tread for the duration of the scan and cleared
                // in the finally block.
                m_tread = Thread.CurrentThread;

                // it must be here!
                GenerateAngleAreas();

                RaiseEventOnStartScan();
                ChkMirrorIndexErrors();
                tInit = DateTime.Now;
                string NewLogHeader;
                int passes = ExtractConfigurationInformation(out NewLogHeader);

                if (m_TiltData != null)
                {
                    if (m_TiltData.ForceFind)
                    {
                        CalcTiltData td = ScanTilt(OpManager.Helper);
                        // On a failed tilt scan the data is cleared and ForceFind stays set, so
                        // the next Run tries again; on success ForceFind is cleared.
                        m_TiltData.Data = (td == null) ? null : td.TiltData;
                        m_TiltData.ForceFind = (td == null);
                    }

                    if (m_TiltData.Data != null)
                    {
                        WriteTiltData(m_TiltData.Data);
                    }
                }

                // Save anyway since ScanTilt could have advanced parameters
                ScanWriter.SaveParameters();

                // Checks for cancellation after the tilt scan, which moves the pan a full turn and
                // can be stopped.
                if (m_Cancel == true)
                    return false;

                // Perform all measurements
                if (m_cameraHelper == null)
                {
                    // Falls back to the camera helper registered in the module blocks when no
                    // camera was assigned through the Camera property.
                    m_cameraHelper = (FBCameraHelper)Scan.Modules.Fblocks[FBRole.FBCameraHelper];
                }

                // Photos are taken only when camera parameters exist, the scan is not a preview,
                // and the camera is not out of range. Images go into a folder named after the scan
                // file with an "_img" suffix.
                if (m_cameraHelper != null && _spd.ScanCameraParams != null &&
                    _spd.IsPreviewScan == false &&
                    m_cameraHelper.CameraStatus != CameraStatus.OutOfRange)
                {
                    m_cameraHelper.SetCameraScanParams(_spd.ScanCameraParams);
                    //! Set new dir name
                    string dirName = IO.GetFullNameWithoutExtension(_spd.ScanFileName)
                        + "_img";
                    m_cameraHelper.NewScan(dirName);
                    LogWin.Default.Log.WriteLine("Use camera set to {0}",
                                    _spd.ScanCameraParams.MakeSeriesBeforeScan);
                    if (_spd.ScanCameraParams.MakeSeriesBeforeScan)
                    {
                        if (!Directory.Exists(dirName)) Directory.CreateDirectory(dirName);
                        bool fTakeSeries = FMakePreScanShots(true, _spd.Areas.GetRectangles());
                        // Camera failure aborts the scan unless ContinueScanAfterCameraError is
                        // set; a cancel during the series always aborts.
                        if (fTakeSeries == false)
                        {
                            LogWin.Default.LogEx.Write("***Failed to obtain color images. ");
                            if (HWDebugging.ContinueScanAfterCameraError == false
                                || m_Cancel == true)
                            {
                                LogWin.Default.LogEx.WriteLine("Aborting Scan");
                                return false;
                            }
                            else
                            {
                                LogWin.Default.LogEx.WriteLine("Continue Scan");
                            }
                        }
                    }
                }

                StartMotorsWithTemperatureCheck();

                if (m_Cancel == true)
                    return false;

                t0 = DateTime.Now;

                if (ProcBuf == null)
                {
                    // A processing buffer is created once and then reused by later runs of the
                    // same starter.
                    ProcBuf = new C7ProcBuffersV2(1);
                }

                int n_par = m_PanAngles.Length;
                LogWin.Default.LogEx.WriteLine("HDens: {0} VDens: {1}",
                    _spd.m_dens.HDens, _spd.m_dens.VDens);
                LogScanAreas();

                for (int pass_idx = 0; pass_idx < passes; pass_idx++)
                {
                    DateTime t1 = DateTime.Now;
                    if (m_Cancel)
                        break;

                    // 1. Prepose pan to starting position
                    Preposition();
                    w.WriteLine("Preposition {0:F3} sec", ElapsedSeconds(t1));

                    // 2. Prepare hardware for scan start
                    OpManager.SetPassIdx(pass_idx);
                    t1 = DateTime.Now;
                    TimeStamp tsPrep = OpManager.PrepareForScanStart();
                    w.WriteLine("PrepareForScanStart {0:F3} sec", ElapsedSeconds(t1));

                    StreamScanHelper _helper = OpManager.Helper;
                    Env.WriteLine("Start pass {0} expected time {1}", pass_idx + 1, ScanInfo.Time0);
                    RTProcessScan.PointSpeed = _spd.ConfigData.PointsRate;

				    // RunLoop returns true when the pass was cancelled or a calibration failed;
				    // either ends the pass loop.
				    m_Cancel = RunLoop(_spd.CalibrationOptions, pass_idx, tsPrep, n_par, _helper);

                    if (m_Cancel)
                        break;
                }
            }
            catch (Exception e)
            {
                HWEnv.WriteErrorLine("Error: " + e.Message + "\n" + e.StackTrace);
                LogWin.Default.LogEx.WriteLine("Error: " + e.Message);
                LogWin.Default.LogEx.Flush();
                return false;
            }
            finally
            {
                DateTime tScan = DateTime.Now;

                if (m_cameraHelper != null)
                {
                    // The camera stop flag is cleared so that a stop request from this scan does
                    // not block the next series.
                    m_cameraHelper.m_StopRequest = false;
                }

                if (m_Cancel == false)
                {
                    SavePostScanData();
                }

                try
                {
                    if (HWDebugging.EmulationMode == false)
                        EndScan();
                    Env.WriteLine("Memory usage after the scan");
                    LogPostScanData(t0, tInit, tScan);
                    if (m_Cancel == false)
                        OnEndScan();
                    FileClose();
                    m_tread = null;

                    Env.WriteLine("Memory usage after the scan");
                    foreach (string s in MemInfo.Summary())
                    {
                        w.WriteLine(s);
                    }
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Env.WriteLine("Memory usage after the scan and GC");
                    foreach (string s in MemInfo.Summary())
                    {
                        w.WriteLine(s);
                    }
                }
                catch (Exception EndScanEx)
                {
                    Env.WriteLine("Error in EndScan: {0}", EndScanEx);
                }
            }
            return (m_Cancel == false);
        }

		/// <summary>
		/// Builds m_PanAngles from the area pan segments. The margin is DPanMargin converted with
		/// degrees per second (HSpeed × 360) and capped at 0.5 degree; for example HSpeed 0.1 gives
		/// 36 deg/s, and DPanMargin 0.02 gives 0.72, capped to 0.5. The minimum gap is converted
		/// the same way but not capped, and segments closer than it may be merged.
		/// </summary>
		protected void GenerateAngleAreas()
		{
            double m_speed = m_scanData.HSpeed; // deg/ сек. 
            double deg_per_sec = m_speed * 360; // deg/ сек. 
            double extra_margin = Math.Min(m_scanData.Extra.DPanMargin * deg_per_sec, 0.5);
            bool SegmentExtended;
            SphericalAreas segs = m_scanData.Areas;

            m_PanAngles = SphericalAreas.GetPanSegments(
                            segs.m_PanSegs,
                            extra_margin,
                            m_scanData.Extra.DPanMinGap * deg_per_sec,
                            out SegmentExtended).ToArray();

            if (SegmentExtended)
            {
                LogWin.Default.LogEx.WriteLine("Some azimuth segments are combined together");
            }
		}

        /// <summary>
        /// Checks that the sector is not reversed and that every area lies within [start, start +
        /// sector] with a 0.001-degree tolerance and has start ≤ end. For example, start 0 and
        /// sector 360 accept [-0.0005, 360.0008] but reject [20, 10]. Returns false at the first
        /// bad area, after logging it.
        /// </summary>
        public bool CheckAreaAngles_Degs()
        {
            ISphericalInfoProvider spInfo = scaninfo;
            double begin = spInfo.StartAngle;
            double inc = spInfo.Sector;
            double end = inc + begin;
            if (begin > end)
            {
                LogWin.Default.LogEx.WriteLine("Wrong area: ScanStart={0:F4}, ScanEnd={1:F4}",
                    begin, end);
                return false;
            }
            const double eps = 0.001;
            for (int ar_i = 0; ar_i < m_areas.GetLength(0); ar_i++)
            {
                double ar1 = m_areas[ar_i][0];
                double ar2 = m_areas[ar_i][1];
                if (ar1 < (begin - eps) || ar1 > ar2 || ar2 > (end + eps))
                {
                    LogWin.Default.LogEx.WriteLine("Wrong area: ScanStart={0:F4}, ScanEnd={1:F4}, ArStart={2:F4}, ArEnd={3:F4}",
                        begin, end, ar1, ar2);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Logs the horizontal and vertical bounds of each area and then each azimuth segment. The
        /// area check runs first only for its log output; its result does not stop the scan.
        /// </summary>
        void LogScanAreas()
        {
            CheckAreaAngles_Degs();
            int nareas = m_areas.GetLength(0);

            TextWriter w_log = LogWin.Default.LogEx;
            w_log.WriteLine("===== Scanning {0} areas ========", nareas);
            int i;
            double ar_start, ar_end;
            //---areas
            for (i = 0; i < nareas; i++)
            {
                ar_start = m_areas[i][0];
                ar_end = m_areas[i][1];
                w_log.WriteLine("Hor. Area {0}: Start={1:F3}, End={2:F3}", i, ar_start, ar_end);

                ar_start = m_areas[i][2];
                ar_end = m_areas[i][3];
                w_log.WriteLine("Ver. Area {0}: Start={1:F3}, End={2:F3}", i, ar_start, ar_end);
            }

            //---segments
            int n_par = m_PanAngles.Length;
            w_log.WriteLine("Scanning areas in {0} azimuth segments", n_par);
            for (i = 0; i < n_par; i++)
            {
                double a1 = m_PanAngles[i][0];
                double a2 = m_PanAngles[i][1];
                w_log.WriteLine("Azimuth Segment {0}: Start={1:F3}, End={2:F3}", i, a1, a2);
            }
        }

        /// <summary>
        /// Spins the mirror up and starts the pan sweep from its current position to the segment
        /// end plus extraAngle. For example, a segment [10, 100] with the pan at 10.4 gives a sweep
        /// of 89.6 + 3 = 92.6 degrees. The position is mapped near the segment start with RFraction
        /// before the difference is taken, and a start more than 1 degree off is only warned about.
        /// The returned time stamp is always zero, so the wait in OnStartIso does not delay the
        /// start.
        /// </summary>
        protected TimeStamp StartAzimuthSector(int idx, int iarea)
        {
			IDeflectionSpherical _defl = (IDeflectionSpherical)((DeflectionModuleManager)modules).DeflectionSystem();

			ISphericalInfoProvider val = ScanInfo;
            double mirr_speed = val.MirrorSpeed;
            _defl.MirrorAxis.SpeedUp(mirr_speed);

            double pos = _defl.PanAxis.GetPosition();
            Env.WriteLine("Start pass {1} from position {0:F3} degrees, segment {2}",
                                        pos, idx, iarea);

            TextWriter lw = LogWin.Default.LogEx;
            double a1 = m_PanAngles[iarea][0];
            double a2 = m_PanAngles[iarea][1];
            pos = MyMath.RFraction(pos, a1, 360);
            double err = Math.Abs(pos - a1);
            double lseg = a2 - pos;
            if (err > 1)
            {
                lw.WriteLine("Warning: bad pan position accuracy before section start {0:F3} degrees",
                    err);
            }
            lw.WriteLine("Scanning pass {0} segment {3} from {1:F3} degrees sector length {2:F3} degrees",
                idx, pos, lseg, iarea);
            lw.WriteLine(cstrLogFmt,
                idx, mirr_speed, val.PanSpeed * 60,
                a2 - a1);
            lw.Flush();

            lseg += extraAngle; // tail: to gather last pulses
            _defl.StartAzimuthSector(ScanInfo, lseg);
            return TimeStamp.Zero;
        }

        /// <summary>
        /// Moves through the deflection system to the segment start, unlike the parameterless
        /// overload which uses the scan start angle and waits for the axis.
        /// </summary>
        protected void Preposition(int iarea)
        {
            IDeflectionSpherical defl = (IDeflectionSpherical)modules.DeflectionSystem();
            double v = m_PanAngles[iarea][0];
            defl.MovePanTo(v);
            Env.WriteLine("Scan prepositioned to {0} degrees", defl.PanAxis.GetPosition());
        }

        //********************************************************************************
        protected override void EndScan()
        {
			IUSBDevice dev = USBDevice.Instance;
			bool ready = dev.Ready;
			if(ready)
			{
				ChkMirrorIndexErrors();
				StopMirrorMotor();
				IDeflectionSpherical defl = (IDeflectionSpherical)modules.DeflectionSystem();
                if ((m_scanData.m_ScanOptions & ScanCalibrationOptions.PAN_RETURN2ORIG) != 0
                    && m_Cancel == false)
                {
                    defl.MovePanTo(m_start_pos);
                }
                defl.PanAxis.PowerDown();
                Env.WriteLine("EndScan: Arrived to {0:F3} degrees", defl.PanAxis.GetPosition());
                Scan.Modules.GetPanAxis().ResetCancel();
                Scan.Modules.GetMirrorAxis().ResetCancel();
            }
        }

        /// <summary>
        /// Runs one pass over all segments and returns true when the caller should stop.
        /// Calibration runs before the first segment when calibration is configured before the
        /// scan, except in emulation; its "first" flag is set when calibration is not configured
        /// before the scan. After the segments, calibration runs after every segment when
        /// calibration is configured for all sections, or after the last one when it is configured
        /// after the scan. A failed calibration counts as a stop.
        /// </summary>
        protected bool RunLoop(CalibrSect cse, int idx, TimeStamp st, int n_par, StreamScanHelper _Helper)
        {
            bool cse_first = CalSecH.Before(cse);
                if (!HWDebugging.EmulationMode)
                {
                    if (DoCalibration(0, cse, true, !cse_first, st) == false)
                    {
                        return true;
                    }
                }

                for (int iarea = 0; iarea < n_par; ++iarea)
                {
			ScanSection(idx, iarea, _Helper);

			if(m_Cancel)
				return true;

                    if (CalSecH.All(cse) ||
                        (iarea == n_par - 1 && CalSecH.After(cse)))
					{
                    if (DoCalibration(idx, cse, false, false, st) == false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Provided to be overwritten
        /// </summary>
        protected override void OnStartIso()
        {
            TimeStamp tsStartOfIso = StartAzimuthSector(m_idx, m_iarea);
            tsStartOfIso.Wait();
        }

        /// <summary>
        /// Registered as the stream-stop callback; it only logs the pan position at that moment.
        /// </summary>
        protected void OnStopIso()
        {
            IAzimuthAxis pan = ModuleManager.Instance.GetPanAxis();
            if (pan != null)
            {
                melvania.lib.HWEnv.HWEnv.Log.WriteLine("StopIso at position {0} ",
                    pan.GetPosition());
            }
        }

        /// <summary>
        /// Powers up the axes and, when needed, finds the pan zero mark, then spins the mirror up,
        /// turns the emitter on and calls CMEAS. Each later step is skipped if a cancel arrives
        /// first. Throws when the deflection is not a spherical deflection.
        /// </summary>
        protected override TimeStamp StartMotors()
        {
            FBSphericalDeflection _defl = modules.DeflectionSystem()
                    as FBSphericalDeflection;
            if (_defl == null)
                throw new ApplicationException("Null deflection system in StartMotors");

            // The mirror's cancel state is reset and the mirror powered up only when the mirror is
            // stopped after each scan.
            if (StopMirrorAfterScan == true)
            {
                _defl.MirrorAxis.ResetCancel();
                _defl.MirrorAxis.PowerUp();
            }
            _defl.PowerUp();

            if(_defl.PanAxis.GetZeroPanIndexFound() == false)
                _defl.PanAxis.LocateZeroMarkFun(true);

            if (m_Cancel == false)
            {
                _defl.MirrorSpeedUp(scaninfo.MirrorSpeed);
                if (m_Cancel == false)
                {
                    // Emitter on
                    LaserScan();
                    melvania.sc.RalvivikBridge.OperationModeManager.CMEAS();
                }
            }
            return TimeStamp.Zero;
        }

        public bool MakeExtraPhotosSeries()
        {
            // Refuses when the record file is still open for writing or the scan file does not
            // exist, because the photos are appended to the finished file.
            if ((ScanWriter != null)
                 && (ScanWriter.recfile != null)
                 && !(ScanWriter.recfile.Closed())
                 || !File.Exists(m_scanData.ScanFileName))
                return false;

            return FMakePreScanShots(false, m_areas);
        }

        public bool MakeSinglePhoto()
        {
            if ((ScanWriter != null)
                 && (ScanWriter.recfile != null)
                 && !(ScanWriter.recfile.Closed())
                 || !File.Exists(m_scanData.ScanFileName))
                return false;

            // The position is read but not used; the pan is powered down so the single shot is
            // taken at rest.
            double ang1 = Position();
            IAzimuthAxis _pan = modules.GetPanAxis();
            _pan.PowerDown();
            List<string> dateTimes;
            List<string> files = m_cameraHelper.MakeSingleShot(out dateTimes);
            if (files == null)
                return false;

            AddPhotoComments(false, files, dateTimes);
            return true;
        }

        /// <summary>
        /// Measures tilt by turning the pan 363 degrees at 80% of its maximum speed while a tilt
        /// chain collects data. MaxTime is that angle divided by the speed and by 360; for example,
        /// a maximum speed of 0.5 gives 0.4, and 363 / 0.4 / 360 ≈ 2.52. The pan is stopped and
        /// then moved back to the position read just after the turn started, and cancellation
        /// returns null. The chain reference is always cleared.
        /// </summary>
        public CalcTiltData ScanTilt(StreamScanHelper _Helper)
		{
			CalcTiltData td = new CalcTiltData();
            try
            {
                #region restore deflection in an AQP for next chain to start
    			Cygnal.DumpAll();
    			ModuleManager.Instance.m_TSManager.DumpAll(Env.log);
                #endregion

                ScanChainBuilderBase cb = new ScanChainBuilderBase(modules.GetCommunicationModule());
                m_ch = cb.BuildCalcTiltChain(td, this, _Helper);
                IAzimuthAxis pan = modules.GetPanAxis();

                double _circle = 363;
                double _balls = pan.GetMaximumSpeed() * 0.8;
                td.MaxTime = _circle / _balls / 360;

                pan.StartAzimuthRelative(_circle, _balls, pan.Acceleration);
                double _pos = pan.GetPosition();
                m_ch.RunSync();

                pan.Stop();
                if (m_Cancel == true)
                    return null; //------------>

                pan.MovePanTo(_pos);

                CalcTiltChainSegment c = m_ch as CalcTiltChainSegment;
                c.CalcTiltFilter?.Close();     // built only when the chain ran (in emulation only file chains run)
                double[] x; x = td.TiltData;
                if (x != null)
                {
                    double d;
                    // Combines four of the tilt values into one figure; the log treats it as
                    // arcseconds and divides by 3600 for degrees.
                    d = Math.Sqrt((x[1] * x[1] + x[2] * x[2] + x[5] * x[5] + x[4] * x[4]) / 2) / 130;
                    LogWin.Default.LogEx.WriteLine("Tilt value: {0:F4} deg = {1:F0} arcsec", d / 3600, d);
                }
                else
                {
                    LogWin.Default.LogEx.WriteLine("No Tilt Data");
                }
            }
            finally
            {
                m_ch = null;
            }
            return td;
		}

        /// <summary>
        /// Only a spherical deflection system is supported; any other type throws. ScanInfo is set
        /// before ScanData, and the header info comes from the same scan data.
        /// </summary>
        protected static ScanSphericalStarter _CreateStarter(SphericalScanData _spd,
                        out ScanHeaderInfo sh, IGetLogData _mlog)
        {
            sh = CreateScanHeaderInfo(_spd);
            ScanSphericalStarter ss;
            IDeflectionScan defl = ((DeflectionModuleManager)Scan.Modules).DeflectionSystem();
            if (defl is FBSphericalDeflection)
                ss = new ScanSphericalStarter(_mlog);
            else
                throw new Exception("Internal error: Deflection system not supported");

            ss.ScanInfo = new SphericalScanInfoEx(_spd);
            ss.ScanData = _spd;
			
            return ss;
        }

        /// <summary>
        /// Creates the starter, wraps the given record file in a new writer that carries the header
        /// parameters, and prepares the scanner run before returning it.
        /// </summary>
        public static ISphericalScannerRun GetScanStarter(SphericalScanData _spd, IRecFile _rf,
                    IGetLogData _mlog = null)
        {
            ScanHeaderInfo sh;
            var _starter = _CreateStarter(_spd, out sh, _mlog);
            _starter.ScanWriter = new ScanWriterN(_rf);
            _starter.ScanWriter.Params = sh;
            PrepareScannerRun(_spd);
            return _starter;
        }

		/// <summary>
		/// The log is attached only when a log file name was set, using the log provider given to
		/// the constructor.
		/// </summary>
		protected override void AttachLogToScan()
        {
            if (m_LogFileName != null)
            {
                LogWin.Default.Log.WriteLine("Attaching Log file to the scan");
                _scanWriter.SaveLogFileText(m_mlog, m_LogFileName);
            }
        }
    }
}
