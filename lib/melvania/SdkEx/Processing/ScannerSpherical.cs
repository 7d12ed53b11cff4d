/*
 * Drives a spherical scanner. The constructor initializes the scanner library, error handler,
 * parameters and device, and subscribes to scanner state changes. Scan checks disk space, opens
 * the output file and builds a scan starter from the scan data. It configures that starter from
 * this object's fields (tilt data, overheat, zero pan angle, progress handler, calibration
 * length), runs it, and closes its writer. The starter is kept in m_ScanStarter, so Abort, ErrList
 * and the photo methods do nothing, or return null, until one has been created.
 */
namespace melvania.SdkEx.Processing
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using melvania.lib.Gen;
	using melvania.lib.HWEnv;
	using melvania.lib.RelPRV;
	using melvania.lib.RSParm;
	using melvania.lib.Streaming;
	using melvania.lib.Winc;
	using melvania.scanProc.calibrationLib;
	using melvania.sc.Deflection;
	using melvania.sc.HWCameras;
	using melvania.sc.HWCore;
	using melvania.sc.InitModules;
	using melvania.sc.ScanDeflection;
	using melvania.sc.RalvivikBridge;
	using norlania.lib.math;
	using norlania.lib.math.scan;
	using norlania.valsato.ispc;
	using CaldeLio;
	using melvania.sc.ScanLib;
	

	public class ScannerSpherical
	{
		#region section private variables and construction
		protected ISphericalScannerRun m_ScanStarter;
		protected OnPowerOnEvent m_onEvt;
		protected OnPowerOffEvent m_offEvt;
		public bool SavePrecomputedStream, IsMaint;
		/// <summary>
		/// Static, so it is shared by all instances. When non-null, a Ready state from a scanner
		/// with a different id ends the process; null disables that check.
		/// </summary>
		static string m_foundScannerID;
		protected OverheatInfo overheat;
		protected string fn;
		protected int step;
		protected ScanListener phaseEvt;
		protected IncrementEventHandler m_progressEvt;
		/// <summary>
		/// Defaults to true. Scan adds PAN_RETURN2ORIG when this is set or when the scan is a
		/// preview.
		/// </summary>
		protected bool m_returnPanToOrigin = true;
		/// <summary>
		/// 1 &lt;&lt; 20 = 1048576, passed to the starter's CalibLength on each scan.
		/// </summary>
		protected int m_CalibLen = (1 << 20);
		/// <summary>
		/// The same object is handed to every starter. ClearTilt drops its data and SetScanTilt
		/// sets ForceFind on it.
		/// </summary>
		CollectedTiltData m_TiltResults = new CollectedTiltData();
		/// <summary>
		/// When true, Scan sets the starter's StopMirrorAfterScan to false.
		/// </summary>
		public bool m_stopMirror;

		public static string FoundScannerID
		{
			get { return ScannerSpherical.m_foundScannerID; }
		}

		public OverheatInfo Overheat
		{
			get { return this.overheat; }
			set { this.overheat = value; }
		}
		/// <summary>
		/// Starts as Waiting, so the first Off or Ready notification fires its callback.
		/// </summary>
		ScannerState m_statePrev = ScannerState.Waiting;
		/// <summary>
		/// -500 acts as "not set". Only values above it make Scan write ZeroPanIndex and update the
		/// deflection system's pan zero index.
		/// </summary>
		public double m_ZeroPanAngle = -500.0;

		public string Name
		{
			get { return "TorsaraHS"; }
		}

		public OnPowerOnEvent OnPowerOn
		{
			set
			{
				m_onEvt = value;
			}
		}
		public OnPowerOffEvent OnPowerOff
		{
			set
			{
				m_offEvt = value;
			}
		}
		

		public string ScanFileName
		{
			get { return fn; }
			set { fn = value; }
		}
		/// <summary>
		/// 
		/// Allows to check the state of the powering on the scanner.
		/// 
		/// </summary>
		public static bool Powered
		{
			get { return ScannerBase.Powered; }
		}

		public string Id
		{
			get
			{
				string id = "Unknown";
				// Falls back to "Unknown" when the parameter content, its identification or the id
				// is null.
				if (ScannerEnv.PrvContent != null && ScannerEnv.PrvContent.ScannerIdentification() != null
					&& ScannerEnv.PrvContent.ScannerIdentification().ScannerId != null)
					id = ScannerEnv.PrvContent.ScannerIdentification().ScannerId;
				return id;
			}
		}

		public static string Config
		{
			get { return ScannerEnv.Config; }
			set { ScannerEnv.Config = value; }
		}

		public string ErrList
		{
			get
			{
				if (m_ScanStarter != null)
					return m_ScanStarter.ErrListString;
				return null;
			}
		}

		public void Abort()
		{
			try
			{
				if (m_ScanStarter != null)
					m_ScanStarter.AbortScan();
			}
			catch (Exception ex)
			{
				LogWin.TraceError(ex);
			}
		}

		public int ErrorNumber
		{
			// Counts Error-level entries across the parameter file, hardware, processing,
			// preferences and other locations.
			get { return ScannerLibBase.InitErrorHandler.GetErrorsNumber(ErrorLevel.Error, ErrorLocation.ParameterFile | ErrorLocation.Hardware | ErrorLocation.Processing | ErrorLocation.Preferences | ErrorLocation.Other); }
		}

		public void SetPanReturnOptions(bool _ReturnPanAfterScan)
		{
			m_returnPanToOrigin = _ReturnPanAfterScan;
		}

		/// <summary>
		/// Constructor initializes the scanner library and the device.
		/// </summary>
		/// <param name="bauto">Initialize even when no scanner identification is available.
		/// </param>
		public ScannerSpherical(bool bauto = true)
		{
			ScannerIdentification si = (ScannerEnv.PrvContent != null) ? ScannerEnv.PrvContent.ScannerIdentification() : null;
			// Without an id and with bauto false, nothing is initialized and no state listener is
			// registered.
			if ((si == null || si.ScannerId == null) && !bauto)
				return;

			ScannerLibBase.InitScannerLib();
			try
			{
				ScannerNotifier.ScannerStateChanged += new ScannerStateListener(StateListner);
				ScannerLibBase.InitErrorHandler = new ErrorHandler();
				ScannerLibBase lb = new ScannerLibBase();
				// With parameter content, parameters are loaded and the device is initialized.
				// Otherwise only the notifier is initialized.
				if (ScannerEnv.PrvContent != null)
				{
					lb.InitParameters(new DeflectionModuleManagerBuilder());
					ScannerLibBase.DeviceInit();
				}
				else
					ScannerNotifier.InitNotifier(true);
			}
			catch (Exception ex)
			{
				Env.WriteLine("Device initialization exception: {0}", ex.Message);
				throw ex;
			}

		}

		public static void Display(params object[] _val)
		{
			// Expects _val[0] to be a Control used as owner and _val[1] the message text. It is
			// invoked through InvHelper.Call with the first open form.
			MessageBox.Show((Control)_val[0], (string)_val[1],"Warning");
		}

		protected void PhaseEvt(ScanPhaseEventArgs evt)
		{
			// Work ends a step and advances the counter that Scan resets to 0. Failed or finished
			// scans check power, and a non-null message from ChkPower is shown on the first open
			// form's thread.
			switch (evt.phaseEvt)
			{
				case ScanPhaseEvent.Work:
					LogWin.Default.LogEx.WriteLine("Step {0} finished", step);
					LogWin.Default.LogEx.Flush();
					step++;
					break;
				case ScanPhaseEvent.FailScan:
				case ScanPhaseEvent.EndScan:
					string s;
					if ((s = Cygnal.ChkPower()) != null)
					{
						Control c = Application.OpenForms[0];
						InvHelper.Call(c, new Thread2ThreadCall(Display), c, s);
					}
					break;
			}
		}

		#endregion

		/// <summary>
		/// 
		/// Gets or sets the progress event handler passed to the scan.
		/// 
		/// </summary>
		public virtual IncrementEventHandler ProgressEvt
		{
			get { return m_progressEvt; }
			set { m_progressEvt = value; }
		}

		public bool PanInverted
		{
			get
			{
				// Reads the deflection info for the current configuration, so PrvContent must be
				// non-null here.
				IDeflectionInfo par = ScannerEnv.PrvContent.GetDeflectionInfo(ScannerEnv.PrvContent.Config);
				return par.PanInverted;
			}
		}
		public void ClearTilt()
		{
			this.m_TiltResults.Data = null;
		}
		public void SetScanTilt()
		{
			this.m_TiltResults.ForceFind = true;
		}
		protected void StateListner(ScannerState n)
		{
			// Callbacks fire only on a change from the previous state, and m_statePrev is updated
			// only when a callback is registered.
			if (n == ScannerState.Off)
				if (m_offEvt != null)
					if (m_statePrev != n)
					{
						m_statePrev = n;
						m_offEvt(this);
					}
			if (n == ScannerState.Ready)
			{
				if (m_foundScannerID != null)
				{
					string curScannerId = ScannerLibBase.ScannerId;
					if (m_foundScannerID != curScannerId)
					{
						// The mismatch is logged, then the process exits with code -1.
						string message = string.Format("Fatal Error: Can't change scanner {0} to {1}, exiting application...",
							m_foundScannerID, curScannerId);
						MsgErr.Err(2, Env.log, message);
						Environment.Exit(-1);
					}
				}

				if (m_onEvt != null)
					if (m_statePrev != n)
					{
						m_statePrev = n;
						m_onEvt(this);
					}
			}
		}

		protected static bool CheckFreeSpace(SphericalScanData _scanData)
		{
			try
			{

				// Bytes are converted to whole megabytes plus one. For example, 5,000,000 >> 20 =
				// 4, so the estimate is 5 MB. An exact 4 MB file also gives 5.
				long cprFilecSize = ((long)_scanData.CprFileSize >> 20) + 1;
				DriveInfo di = new DriveInfo(_scanData.ScanFileName);
				// Free space available to the current user, in MB, on the drive of the scan file
				// path.
				long avail = di.AvailableFreeSpace / (1024 * 1024);

				TextWriter tw = LogWin.Default.LogEx;
				if (cprFilecSize > avail)
				{
					tw.WriteLine("Warning: Disk free space may be not enough");
					tw.WriteLine("Space needed:{0}MB", cprFilecSize);
					tw.WriteLine("Available space to current user on drive {0}: {1}MB", di.Name, avail);
					tw.WriteLine("Total size of drive: {0}MB ", di.TotalSize / (1024 * 1024));
					return false;
				}
				tw.WriteLine("Available space to current user on drive {0}: {1}MB", di.Name, avail);
				string fs = di.DriveFormat;
				// FAT32 rejects estimates over 4096 MB and FAT16 over 2048 MB. Other formats only
				// get the free-space check.
				if (fs != null && fs.ToUpper() == "FAT32")
				{
					const long limit = 4096;
					if (cprFilecSize > limit)
					{
						tw.WriteLine("Warning: Fat32 file size limit may be exceed");
						tw.WriteLine(string.Format("Estimated scan size {0}MB", cprFilecSize));
						return false;
					}
				}
				else if (fs != null && fs.ToUpper() == "FAT16")
				{
					const long limit = 2048;
					if (cprFilecSize > limit)
					{
						tw.WriteLine("Warning: Fat16 file size limit may be exceed");
						tw.WriteLine(string.Format("Estimated scan size {0}MB", cprFilecSize));
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is only logged, and the method still returns true, so the scan
				// proceeds.
				LogWin.Default.Log.WriteLine("Error:" + ex.Message);
			}
			return true;
		}

		public bool Scan(SphericalScanData _scanData, IGetLogData _mlog, object _proc = null, bool _preview = false)
		{
			LogWin.Default.LogEx.WriteLine("{0} = {1:F0}", "HDens", _scanData.HDens);
			LogWin.Default.LogEx.WriteLine("{0} = {1:F0}", "VDens", _scanData.VDens);
			LogWin.Default.Log.WriteLine("{0} = {1:F3}", "ImgDens", _scanData.ImgDens);
			LogWin.Default.LogEx.WriteLine("{0} = {1}", "FOVSector",
					SphericalScanData.FOVSector(_scanData.m_areas.m_PanSegs) );
			step = 0;
			
			// The listener is created once and then subscribed to each new starter's
			// ScanSectionCompleted.
			if (phaseEvt == null) phaseEvt = new ScanListener(PhaseEvt);
			bool bok = false;
			IRecFile rf;
			try
			{
				// Closes the previous starter's file before a new file is opened.
				if (m_ScanStarter != null) m_ScanStarter.FileClose();
				// check free space before scan
				if (!CheckFreeSpace(_scanData))
				{
					MessageBox.Show("Not enough disk free space for c3d file");
					// The finally block still runs and closes the writer of any previously stored
					// starter.
					return false;
				}
				rf = ScanWriterN.OpenDiskC3DFile(_scanData.ScanFileName);

				if (_preview || m_returnPanToOrigin)
				{
					_scanData.m_ScanOptions |= ScanCalibrationOptions.PAN_RETURN2ORIG;
				}
				m_ScanStarter = ScanSphericalStarter.GetScanStarter(_scanData, rf, _mlog);
				m_ScanStarter.UseFastScan = true;
				// A null _proc stays null. An object of another type throws InvalidCastException.
				m_ScanStarter.ProcBuf = (IC7ProcBuffers)_proc;
				m_ScanStarter.SavePrecomputedStream = this.SavePrecomputedStream;
				m_ScanStarter.TiltData = this.m_TiltResults;
				// The concrete type gives access to StopMirrorAfterScan, ScanSectionCompleted and
				// CalibLength, which the interface does not expose.
				ScanSphericalStarter scanner = m_ScanStarter as ScanSphericalStarter;
				if (this.m_stopMirror)
					scanner.StopMirrorAfterScan = false;

				if (m_ZeroPanAngle > -500)
				{
					// Writes 0 only when absolute azimuth is used and the precomputed stream is
					// saved. For example, with angle 12.5, UseAbsoluteAzimuth true and
					// SavePrecomputedStream false, 12.5 is written.
					double zeroPan = 0.0;
					if (!_scanData.UseAbsoluteAzimuth || !SavePrecomputedStream)
						zeroPan = m_ZeroPanAngle;
					m_ScanStarter.ScanWriter.AddParam("ZeroPanIndex", InvDouble.toString(zeroPan, "F4"));
					((IDeflectionSpherical)global::melvania.sc.RalvivikBridge.Scan.Modules.DeflectionSystem()).UpdatePanZeroIndex();
				}

				m_ScanStarter.Overheat = this.overheat;
				m_ScanStarter.LogFileName = ASingleScan.LogFileName;
				scanner.ScanSectionCompleted += phaseEvt;
				if (m_progressEvt != null)
					m_ScanStarter.ScanProgress = m_progressEvt;
				scanner.CalibLength = m_CalibLen;
				((IProgress)LogWin.Default).SetText("Scan Started ...");
				// The starter's Run result becomes the return value. It stays false if anything
				// before this throws.
				bok = m_ScanStarter.Run(_scanData);
			}
			finally
			{
				// Runs even when Run throws. If GetScanStarter failed, this closes the writer of
				// the starter from the earlier scan.
				ScanWriterN wr = m_ScanStarter != null ? m_ScanStarter.ScanWriter : null;
				if(wr!=null)
					wr.Close();
			}
			return bok;
		}


		public static string PreviewFileName(string nm)
		{
			string dir = Path.GetDirectoryName(nm);
			string fn = Path.GetFileNameWithoutExtension(nm);
			string ext = Path.GetExtension(nm);
			// For example, "C:\scans\a.c3d" becomes "C:\scans\a_preview.c3d".
			return dir + "\\" + fn + "_preview" + ext;
		}


		public void MakeSinglePhoto()
		{
			// No-op until Scan has stored a ScanSphericalStarter.
			ScanSphericalStarter scanner = m_ScanStarter as ScanSphericalStarter;
			if (scanner == null) return;
			scanner.MakeSinglePhoto();
		}
		public void MakeExtraPhotosSeries()
		{
			// Same guard as MakeSinglePhoto: nothing happens without a stored spherical starter.
			ScanSphericalStarter scanner = m_ScanStarter as ScanSphericalStarter;
			if (scanner == null) return;
			scanner.MakeExtraPhotosSeries();
		}
	}
}
