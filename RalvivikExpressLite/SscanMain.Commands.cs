/*
 * Command handlers of the main scanner form cover preference import and export through XML files,
 * test mode with an emulated scanner, calibration scan sets, a queued command interpreter, and
 * registry, WMI and driver diagnostics. Each calibration click handler starts CSet on a new STA
 * thread. CSet chains ScanCfg calls, and each call resets the scan, applies a configuration and
 * density, names the output, then blocks on m_process.Wait, so the scans run one after another.
 * Commands are enqueued with the static PutCommand and executed one at a time by DoCmd once
 * m_process is no longer in process. The handlers share m_scanTab, m_ScanPreferencesData and
 * m_OutFilenameManager.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using melvania.lib.Winc;
using melvania.SdkEx.Processing;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Streaming;
using System.Collections;
using System.Collections.Generic;
using melvania.sc.ScanLib;
using melvania.SdkEx.GUI;
using melvania.lib.RSParm;
using System.Management;
using melvania.lib.Resources;
using melvania.sc.Deflection;
using norlania.lib.math;
using melvania.lib.Layers;
using melvania.sc.RalvivikBridge;
using SLBridge;



namespace RalvivikExpressLite
{
	public partial class SscanMain : Form, ISyncDown, IProcess, IShowCommonDialog
	{
		#region Preferences im/eksport

		
		/// <summary>
		/// Loads the file into a fresh RootVParams and applies it only when loading succeeds and
		/// the file has a "PreView" section; otherwise it reports error 52 or 53 and leaves the
		/// current preferences as they were.
		/// </summary>
		void ImportPrefs(string fn)
		{
            // A null name returns without any message.
            if (fn == null) return;
            RootVParams loaded = null;
			try
			{
				loaded = new RootVParams();
				(loaded as VParams).Load(fn);
                if((loaded as VParams).GetSection("PreView") == null)
                {
                    MsgErr.Err(52, "Wrong preferences file");
                    return;
                }
			}
            catch (Exception )
			{
                MsgErr.Err(53, "Error loading the file");
                return;
            }
			// Applies the loaded values to the 3D parameters first, then refreshes the processor's
			// preferences when m_scp exists, and finally pushes the values back to the GUI.
			m_3DPars.SetPrefs(loaded);
            if(m_scp != null) m_scp.ResetPrefParams(ProcPrefParams);
            SyncUpParams();
		}

		private void m_miImportPrefs_Click(object sender, EventArgs e)
		{
            // Import and export share the "FILENAME/ExportPrefs" key, so each dialog opens at
            // whichever file either of them used last.
            string props = GetFileName("FILENAME/ExportPrefs");
            string fn = Shell.ChooseFile("Choose file to import", "xml files (*.xml)|*.xml", props);
			if (fn == null) return;
            SaveFileName("FILENAME/ExportPrefs", fn);

            ImportPrefs(fn);
		}

		/// <summary>
		/// Save failures are reported as error 54 and not rethrown.
		/// </summary>
		void ExportPrefs(string fn)
		{
			try
			{
				m_3DPars.SaveGUIParams(fn);
			}
            catch (System.Exception )
			{
                MsgErr.Err(54, "Error saving the file");
                return;
            }
		}

		private void m_miExportPrefs_Click(object sender, EventArgs e)
		{
            string props = GetFileName("FILENAME/ExportPrefs");
            string fn = Shell.ChooseFileForSave("Choose file to export", "xml files (*.xml)|*.xml", props);
			if (fn == null) return;

            SaveFileName("FILENAME/ExportPrefs", fn);
            ExportPrefs(fn);
		}

		#endregion


		private void m_miTestScParams_Click(object sender, EventArgs e)
		{
            string props = GetFileName("FILENAME/Registry");
            string sPrmFl = Shell.ChooseFile("Choose description file for scanner", "Scanner parameters files(*.zendenix)|*.zendenix|XML files (*.xml)|*.xml", props);
            if (sPrmFl == null) return;

            // The chosen file's path is remembered under "FILENAME/Registry" before test mode is
            // entered.
            SaveFileName("FILENAME/Registry", sPrmFl);
            CreateEmulationModeScanner(sPrmFl);
        }

        
        
        /// <summary>
        /// Builds a scanner in emulation mode from a parameters file. It refuses while a scanner is
        /// powered, and it stops early when the file loads to null, when no scanner is created, or
        /// when the user declines after a reported error.
        /// </summary>
        private void CreateEmulationModeScanner(string sPrmFl)
        {
            if (ScannerSpherical.Powered)
            {
                MsgErr.Err(58, this, "Cannot Enter Test Mode while scanner is connected", MessageBoxButtons.OK);
                return;
            }
            ScannerEnv.PrvContent = LoadParamsFiles(sPrmFl, false);
            ScannerEnv.Log = m_LogUC.Log;
            if (ScannerEnv.PrvContent == null)
            {
                return;
            }
            // Emulation is switched on before the scanner is created.
            HWDebugging.EmulationMode = true;

            
            var scanner = ScannerHelper.CreateScanner(AutoConnect);
            // Preferences are loaded before the null check. The structure is filled once the new
            // scanner has been assigned to m_scanner.
            ScanPrefParams = ScannerHelper.LoadPrefs(m_LogUC.Log);
            if (scanner == null)
            {
                MsgErr.Err(55, this, string.Format("Operations for scanner {0} disabled", ScannerEnv.PrvContent.ScannerIdentification().ScannerLabel), "Init Error", MessageBoxButtons.OK);
                return;
            }
            scanner.ProgressEvt = m_progressh;
            m_scanner = scanner;
            CreateScanPreferencesStructure();

            m_OutFilenameManager.Update(new OFManagerSource(m_ScanPreferencesData));
			m_plugMan.Update(ScanPrefParams);

			SetGlobalScannerParams();
			
			// A scanner named "Abstract" skips the error prompt, the scan-area setup, the GUI sync
			// and the hand-over to m_process.
			if (m_scanner.Name == "Abstract") return;
			// On No, the new scanner stays in m_scanner, but m_process.Scanner keeps its previous
			// value.
			if (m_scanner.ErrorNumber > 0)
			{
                string msg = string.Format(cstrPrvOrHardwareError, m_LogUC.LogFileName);
                msg += "\n continue operations?";
                if (MsgErr.Err(56, this, msg, "Error", MessageBoxButtons.YesNo) ==  DialogResult.No)
				{
					return;
				}
			}
            InitScanAreasByPrefs();
			SyncUpParams();	
            m_process.Scanner = m_scanner;
        }

        #region GUIScanParameters
        /// <summary>
        /// Does nothing until both a scanner and its preference parameters exist;
        /// StoreScanPreferencesStructure writes back under the same condition.
        /// </summary>
        void CreateScanPreferencesStructure()
        {
            if (m_scanner != null && ScanPrefParams != null)
                m_ScanPreferencesData.LoadParameters(ScanPrefParams);
        }

        void StoreScanPreferencesStructure()
        {
            if (m_scanner != null && ScanPrefParams != null)
                m_ScanPreferencesData.StoreParameters(ScanPrefParams);
        }
        #endregion

        #region CalibrationScansSetCommands
        private void m_CalibrationScansSetFastTest_Click(object sender, EventArgs e)
        {
            // Each calibration handler runs CSet on its own thread, so the scan sequence runs off
            // the form's thread. STA is required because CSet shows a FolderBrowserDialog.
            Thread work = new Thread(CSet);
            work.SetApartmentState(ApartmentState.STA);
            work.Start(CalibSetType.FAST_TEST);

        }
        private void m_CalibrationScansSetArrive_Click(object sender, EventArgs e)
        {
            Thread work = new Thread(CSet);
            work.SetApartmentState(ApartmentState.STA);
            work.Start(CalibSetType.ARRIVE);

        }

		private void m_CalibrationScansSetCalibFull_Click(object sender, EventArgs e)
		{
			Thread work = new Thread(CSet);
			work.SetApartmentState(ApartmentState.STA);
			work.Start(CalibSetType.CALIB_FULL);

		}

		private void m_CalibrationScansSetCalibExtra_Click(object sender, EventArgs e)
		{
			Thread work = new Thread(CSet);
			work.SetApartmentState(ApartmentState.STA);
			work.Start(CalibSetType.CALIB_USR);

		}

		private void m_CalibrationScansSetCalibShort_Click(object sender, EventArgs e)
		{
			Thread work = new Thread(CSet);
			work.SetApartmentState(ApartmentState.STA);
			work.Start(CalibSetType.CALIB_SHORT);

		}

		private void m_CalibrationScansSetQCFull_Click(object sender, EventArgs e)
		{
			Thread work = new Thread(CSet);
			work.SetApartmentState(ApartmentState.STA);
			work.Start(CalibSetType.QC_FULL);

		}

		private void m_CalibrationScansSetQCShort_Click(object sender, EventArgs e)
		{
			Thread work = new Thread(CSet);
			work.SetApartmentState(ApartmentState.STA);
			work.Start(CalibSetType.QC_SHORT);

		}

		private void m_CalibrationScansSetAmpOnly_Click(object sender, EventArgs e)
		{
			Thread work = new Thread(CSet);
			work.SetApartmentState(ApartmentState.STA);
			work.Start(CalibSetType.AMP_ONLY);
		}

		private void m_CalibrationScansSetSend_Click(object sender, EventArgs e)
		{
			Thread work = new Thread(CSet);
			work.SetApartmentState(ApartmentState.STA);
			work.Start(CalibSetType.SEND);
		}

		/// <summary>
		/// True when the second-to-last character is 'M'. For example, "X-M1" gives true and "X-20"
		/// gives false; a string shorter than two characters throws.
		/// </summary>
		static bool IsMPt(string x)
		{
			return x[x.Length - 2] == 'M';
		}

		/// <summary>
		/// Runs the scan set for calType into a chosen folder. Amplitude scans come first, at high
		/// resolution for CALIB_FULL, QC_FULL and AMP_ONLY and at low resolution for CALIB_USR.
		/// Except for AMP_ONLY, the default configuration then gets sector scans: ARRIVE 30x30
		/// only, FAST_TEST 20x20 only, otherwise 20x40 plus 40x20, the latter skipped for 'M'
		/// configurations. SEND stops there. The other kinds add 20x20 of every other
		/// configuration, and CALIB_FULL, CALIB_SHORT and CALIB_USR repeat 20x40 at the end. Any
		/// exception is traced and ends the set.
		/// </summary>
		private void CSet(Object _calType)
		{
			CalibSetType calType = (CalibSetType)_calType;
			try
			{


			string dir = SelectScanFolder(m_OutFilenameManager.WorkDirectory);
			// Cancelling the folder dialog ends the set before anything is changed.
			if (dir == null) return;

			ucScanParameters sp = m_scanTab;
			sp.SetBothSides();

			FindZeroFun(true);
			if (m_ucCamera != null)
				m_ucCamera.TurnOff();

			string sid = ScannerEnv.PrvContent.ScannerIdentification().ScannerId;
			string scPrFl = ScannerHelper.GetScannerParamsFile(sid, TextWriter.Null);
			string tgtFl = Path.Combine(dir, Path.GetFileName(scPrFl));

			// The parameters file is copied into the scan folder, overwriting a file of the same
			// name; the copy is skipped when the source does not exist.
			if (File.Exists(scPrFl))
				File.Copy(scPrFl, tgtFl, true);

			double hd, vd;
			// The user's densities and EqDensity are captured before the scans change them, and
			// EqDensity stays off for the whole set.
			sp.ucViParams1.GetUserDensity(out hd, out vd);
			bool saveEt = sp.ucViParams1.EqDensity;
			sp.ucViParams1.EqDensity = false;
			try
			{
			string[] CL = Inst.ConfigHelper.GetConfigList();


			switch (calType)
			{
				case CalibSetType.CALIB_FULL:
				case CalibSetType.QC_FULL:
				case CalibSetType.AMP_ONLY:
                    MakeAmpScans(dir, CL, "AMP", true);
					break;
				case CalibSetType.CALIB_USR: MakeAmpScans(dir, CL, "AMP", false); break;
			}


			if (calType != CalibSetType.AMP_ONLY)
			{
				string cft = Inst.ConfigHelper.GetDefaultConfigName();

				if (calType == CalibSetType.ARRIVE)
				{
					ScanCfg(cft, dir, 30, 30, false, "357");
				}
				else if (calType == CalibSetType.FAST_TEST)
				{
					ScanCfg(cft, dir, 20, 20, false, "357");
				}
				else
				{
					ScanCfg(cft, dir, 20, 40, false, "357");

					if (!IsMPt(cft))
						ScanCfg(cft, dir, 40, 20, false, "357");

					if ((calType != CalibSetType.SEND))
					{
						foreach (string x in CL)
							if (x != cft)
								ScanCfg(x, dir, 20, 20, false, "357");

						if (calType == CalibSetType.CALIB_FULL || calType == CalibSetType.CALIB_SHORT ||
							calType == CalibSetType.CALIB_USR)
						{
							ScanCfg(cft, dir, 20, 40, false, "357");
						}
					}
				}
			}

			}
			finally
			{
			// Restores the user's settings in the reverse order they were saved, even if a scan
			// throws.
			sp.ucViParams1.EqDensity = saveEt;
			sp.ucViParams1.SetUserDensity(hd, vd);
			}
			}
			catch (Exception ex)
			{
				LogWin.TraceError(ex);
			}
		}

		/// <summary>
		/// Runs a field-of-view preview and waits for it, then runs a preview-mode scan of each
		/// configuration, tagged with AMP. 'M' configurations use 70x93 (hres) or 30x93; the others
		/// use 80x80 or 30x30.
		/// </summary>
		private void MakeAmpScans(string dir, string[] confs, string AMP, bool hres)
		{
            m_ScanPreferencesData.PreviewFOV = true;
        
			ScanPreview();
			m_process.Wait();
        
			foreach (string s in confs)
			{
				if (IsMPt(s))
				{
					ScanCfg(s, dir, hres ? 70 : 30, 93, true, AMP);
				}
				else
				{
					int a;
					a = hres ? 80 : 30;
					ScanCfg(s, dir, a, a, true, AMP);
				}
			}
		}

		/// <summary>
		/// Returns the selected path, or null on cancel; the dialog starts at _dir only if that
		/// folder exists.
		/// </summary>
		string SelectScanFolder(string _dir)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.Description = "Select directory to store calibration scans";
			if (Directory.Exists(_dir))
				dlg.SelectedPath = _dir;
			if (dlg.ShowDialog() == DialogResult.OK)
				return dlg.SelectedPath;
			return null;
		}

        internal void SetTransfName(string fn)
        {
           m_ucProcessingModes.SetTranfName(fn);
        }

        /// <summary>
        /// Each value selects a scan sequence in CSet.
        /// </summary>
        enum CalibSetType
		{
			ARRIVE, AMP_ONLY, CALIB_SHORT, CALIB_FULL, CALIB_USR,
			QC_SHORT, QC_FULL, SEND, FAST_TEST
		};

        #endregion


        /// <summary>
        /// Performs one complete scan and returns only after m_process.Wait does. The density is
        /// read back after it is set, so the generated file name carries the values as
        /// GetUserDensity reports them.
        /// </summary>
        void ScanCfg(string _cfg, string _path, double _hres, double _vres, bool _prev, string _type)
        {

            NewScan();
            ApplyConfig2Scan(_cfg);
            var sp = m_scanTab;
            sp.ucViParams1.SetUserDensity(_hres, _vres);
            sp.ucViParams1.GetUserDensity(out _hres, out _vres);
           
            m_OutFilenameManager.WorkPath = ScanNameDialog.GenName(_path, m_ScanPreferencesData.ScannerId, _cfg, _hres, _vres, _type);


            if (_prev)
            {
                sp.SetPreviewMode();
            }
            else
            {
                // Scans that are not previews cover a sector from 0 to 357.
                sp.SetSectorScanMode();
                SafeSetUDValue(sp.mb_Left, 0);
                SafeSetUDValue(sp.mb_Right, 357);
            }
            m_ucProcessingModes.AutoProcess = false;
            RegularScan();
            m_process.Wait();
        }

        /// <summary>
        /// Sets the value on the control's own thread, invoking synchronously when called from
        /// another thread such as the CSet worker.
        /// </summary>
        void SafeSetUDValue(NumericUpDown ctrl, decimal val)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(new Action(() => ctrl.Value = val));
                return;
            }
            ctrl.Value = val;
        }

        public void LoadPos()
        {
            ASingleScan.LoadToolBarPosition(toolStripContainer1);
        }
        public void SavePos()
        {
            ASingleScan.SaveToolBarPosition(toolStripContainer1);
        }


        /// <summary>
        /// Copies the GUI values into the parameters, then passes the processing preferences to
        /// m_scp, which must be non-null here.
        /// </summary>
        public void SyncDown()
		{
            SyncDownParams();
            m_scp.UpdateParameters(ProcPrefParams);
		}

        /// <summary>
        /// Starts pr with message msg through m_process, passing null for every other argument.
        /// </summary>
        public void DoProcess(Proc pr, string msg)
        {
            m_process.StartProcess(null, null, null, null, pr, msg);
        }

        /// <summary>
        /// Writes the registry quota, then every non-null property of five WMI classes. Each step
        /// catches its own failure, so one error does not stop the rest.
        /// </summary>
        static void ListAllWin32Info(TextWriter tw)
        {
            try
            {
                int a;
                int b;
                GetSystemRegistryQuota(out a, out b);
                tw.WriteLine("Registry Quota Allowed: {0}, Used: {1}", a, b);
            }
            catch (Exception )
            {
                tw.WriteLine("Failed to get info on Registry-Quota");
            }


            ListWin32("Win32_OperatingSystem", tw);


            ListWin32("Win32_ComputerSystem", tw);


            ListWin32("Win32_Processor", tw);


            ListWin32("Win32_DiskDrive", tw);


            ListWin32("Win32_LogicalDisk", tw);
        }

        /// <summary>
        /// A failure is traced, so the output for a class can stop part way through.
        /// </summary>
        static void ListWin32(string cName, TextWriter tw)
        {
            try
            {
                ManagementClass wmi = new ManagementClass(cName);

                // Get all objects from the collection and display the value of the
                // properties maintained by the class
                ManagementObjectCollection col = wmi.GetInstances();
                tw.WriteLine(" ============== Information on {0}", cName);
                foreach (ManagementObject obj in col)
                {
                    tw.WriteLine("== Object {0} properties", obj);
                    foreach (PropertyData data in obj.Properties)
                    {
                        if (data.Value != null)
                            tw.WriteLine("{0} = {1}", data.Name, data.Value);
                    }

                }
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }

        #region Output Command Queue
        /// <summary>
        /// Static, so every form instance shares one queue; PutCommand only enqueues, and DoCmd
        /// consumes at most one entry per call.
        /// </summary>
        protected static Queue<CmdArg> m_outq = new Queue<CmdArg>();

		public static void PutCommand(CmdArg ca)
		{
			m_outq.Enqueue(ca);
		}
		/// <summary>
		/// Sleeps for m_DT minutes on whatever thread m_process runs it on; for example, m_DT = 5
		/// gives 00:05:00.
		/// </summary>
		private bool WAIT()
		{
			TimeSpan ts = new TimeSpan(0, m_DT, 0);
			LogWin.Default.LogEx.WriteLine("Waiting: {0}", ts.ToString());
			Thread.Sleep(ts);
			return true;
		}

		/// <summary>
		/// Polls once a second until m_process.InProc is false, then executes at most one queued
		/// command; an empty queue returns at once. Arguments are unboxed with exact casts, so a
		/// ROTATE angle must be a boxed int rather than a long or double, or the cast throws and
		/// the message is shown in a box.
		/// </summary>
		private void DoCmd()
		{
			while (m_process.InProc) Thread.Sleep(1000);
			try
			{
				if (m_outq.Count == 0) return;
				CmdArg ca = m_outq.Dequeue();
				LogWin.Default.LogEx.WriteLine("CMD: " + ca.Cmd.ToString());

				switch (ca.Cmd)
				{
					case SELCMD.ROTATE:
						ucScanParameters sp = m_scanTab;
						ucPanMotor pc = sp.PanCtrl;
						pc.RotAngNUD.Value = (decimal)(int)ca.Arg[0];
						OnPanRotate();
						break;

					case SELCMD.SCAN:
						sp = m_scanTab;
						pc = sp.PanCtrl;
						{
							// Arg[0] chooses sector scanning; when it is true, Arg[1] and Arg[2]
							// are the left and right bounds.
							bool b = (bool)ca.Arg[0];
							sp.mr_Sector_Scan.Checked = b;
							if (b)
							{
								int l = (int)ca.Arg[1];
								int r = (int)ca.Arg[2];
								sp.mb_Left.Value = 0;
								sp.mb_Right.Value = r;
								sp.mb_Left.Value = l;
							}
						}
						RegularScan();
						break;

					case SELCMD.WAIT:
						// m_DT carries the minutes to the WAIT method, which runs as an m_process
						// job.
						m_DT = (int)ca.Arg[0];
						m_process.StartProcess(null, null, null, null, new Proc(this.WAIT), null);
						break;

					case SELCMD.SIMPLESCAN:
						// The mirror stop flag is set when no argument is given or the first one
						// is true; CmdArg(SELCMD.SIMPLESCAN) passes an empty array, so it sets the
						// flag.
						m_scanner.m_stopMirror = ca.Arg == null || ca.Arg.Length == 0 ||  (bool)ca.Arg[0];
						RegularScan();
						break;

                    // Clears the stop flag and powers down the mirror axis, then calls MirrorDown,
                    // which has its own conditions for acting.
                    case SELCMD.RESETMIRRORFLAG:
                        m_scanner.m_stopMirror = false;
                        melvania.lib.Interfaces.IMotorAxis mAxis = ((ModuleManager)melvania.sc.RalvivikBridge.Scan.Modules).GetMirrorAxis();
                        mAxis.PowerDown();
                        MirrorDown();
                        break;

					case SELCMD.NEWSCAN:
						NewScan();
						break;

					case SELCMD.LOADSCAN:
						string p = (string)ca.Arg[0];
						_LoadScan(p, false);
						// Preprocessing of the loaded scan runs as an m_process job.
						m_process.StartProcess(null, null, null, null, new Proc(PreProcessScan), null);
						break;

					case SELCMD.PROCESS:
						m_processItem_Click(null, null);
						break;

					case SELCMD.SETCFG:
						ApplyConfig2Scan((string)ca.Arg[0]);
						break;

					case SELCMD.SETPATH:
						m_OutFilenameManager.WorkPath = (string)ca.Arg[0];
						break;

					case SELCMD.SETHDENS:
						m_ScanPreferencesData.ScanData.HDens = (double)ca.Arg[0];
						// Each density change is followed by CorrectDens(false).
						m_ScanPreferencesData.ScanData.CorrectDens(false);
						break;

					case SELCMD.SETVDENS:
						m_ScanPreferencesData.ScanData.VDens = (double)ca.Arg[0];
						m_ScanPreferencesData.ScanData.CorrectDens(false);
						break;
					case SELCMD.UPDATENAME:
						// Regenerates the output path from the current directory, scanner id,
						// selected configuration and densities, with Arg[0] as the type tag.
						m_OutFilenameManager.WorkPath = ScanNameDialog.GenName(m_OutFilenameManager.WorkDirectory, ScannerEnv.PrvContent.ScannerIdentification().ScannerId, m_ucChooseConfig.CCControl.Config, m_ScanPreferencesData.ScanData.HDens, m_ScanPreferencesData.ScanData.VDens, (string)ca.Arg[0]);
						break;

					case SELCMD.USEPREVIEW:
						sp = m_scanTab;
						if ((bool)ca.Arg[0])
						{
							sp.SetPreviewMode();
						}
						else
						{
							sp.SetSectorScanMode();
						}
						break;

					case SELCMD.PREVIEW:
						ScanPreview();
						break;
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(this, e.Message, "Error");
			}

		}

        #endregion

        
        #region IO
        
        static string m_file_to_export = null;
        static string m_format_to_export = null;
        static string m_userpref = null;
        static string m_userfilter = null;
        static string m_fnc3d = null;
        static double m_scale = 0;
        static bool m_close_on_exit = false;

        public static bool ProcessOnly = false;
        static string SessionErrorID = "";
        static string SessionErrorLog = "";

        /// <summary>
        /// Subkey for the USB device class GUID, written in braces under
        /// SYSTEM\CurrentControlSet\Control\Class.
        /// </summary>
        private static string RegUSBDRVSubKey = @"SYSTEM\CurrentControlSet\Control\Class\{" + melvania.sc.HWCore.UsbCom.m_ClassGUID.ToString() + "}";

        public static bool m_zf = false;

        /// <summary>
        /// True when RegSubKey exists under HKEY_LOCAL_MACHINE.
        /// </summary>
        public static bool CheckRegistry()
        {
            Microsoft.Win32.RegistryKey sectionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegSubKey);
            return (sectionKey != null);
        }

        /// <summary>
        /// Searches the subkeys of the class key for one whose DriverDesc equals USBDrvDesc,
        /// skipping "Properties" and any subkey that cannot be opened. On a match it logs the
        /// DriverVersion and returns true. A missing class key, no match, or a registry error gives
        /// false.
        /// </summary>
        public bool CheckUSBDrvRegistry()
        { 
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegUSBDRVSubKey);
                if (key == null)
                {
                    return false;
                }
                string DRVName = "DriverDesc";
                
                foreach (var sub in key.GetSubKeyNames())
                {
                    if (sub == "Properties") continue;
                    Microsoft.Win32.RegistryKey sectionKey = null;
                    try
                    {
                        sectionKey = key.OpenSubKey(sub);
                    }
                    catch (Exception )
                    {
                        continue;
                    }
                    string s = sectionKey.GetValue(DRVName) as string;
                    if (s != null && s == USBDrvDesc)
                    {
                        s = sectionKey.GetValue("DriverVersion") as string;
						m_LogUC.Log.WriteLine("WinUsb driver version: "+s);
                        return true;
                    }
                }
            }
            catch (Exception )
            {
                m_LogUC.LogEx.WriteLine("Error to get driver info from registry");
            }
            return false;
        }

        public bool IsMaint1()
        {
            // True in maintenance mode or when the "ShowMaintMenu" flag is set.
            return IsMaint() || MaintGet("ShowMaintMenu");
        }

        static public bool IsMaint()
        {
            return ASingleScan.IsMaint();
        }

        /// <summary>
        /// Runs the CBUS diagnostic on the shared module manager and logs its result between banner
        /// lines, stamped with the scanner id and the current time; exceptions are traced.
        /// </summary>
        void RunCBUSDiag()
        {
            string scID = m_scanner.Id;
            try
            {
                m_LogUC.Log.WriteLine("============ Start CBUS station checks ===================");
                CBUSDiagnostic diag = new CBUSDiagnostic();
                diag.manager = melvania.sc.RalvivikBridge.Scan.Modules;
                diag.RunDiagnostic(diag.manager);

                DiagWriter cbusDiagPass = new DiagWriter()
                {
                    scID = scID,
                    dateTime = DateTime.Now
                };

                cbusDiagPass.Log(m_LogUC.Log, diag.GetResult());

                m_LogUC.Log.WriteLine("============ End CBUS station checks =====================");
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }


        #endregion

        
        
        /// <summary>
        /// Lowers the mirror only when not emulating, when a mirror axis exists with mirror-down
        /// enabled, and when the "MirrorDown" preference in "ViPreferences" is on, with true passed
        /// as its default.
        /// </summary>
        public static void MirrorDown()
        {
            if (HWDebugging.EmulationMode) return;
            melvania.lib.Interfaces.IMirrorAxis axis = melvania.sc.RalvivikBridge.Scan.Modules.GetMirrorAxis();
            if (axis == null || !axis.MirrorDownEnabled) return;

            IVParams prefs = Inst.ScanPrefParams;
            bool _MirrorDown = prefs.GetSection("ViPreferences").GetBool("MirrorDown", true);
            if(!_MirrorDown) return;
            axis.MirrorDown();
        }

        object ShowCD(params object[] list)
        {
            CommonDialog dlg = list[0] as CommonDialog;
            return dlg.ShowDialog( this );
        }

        /// <summary>
        /// Runs ShowCD through InvHelper.CallR with this form and the dialog; ShowCD shows the
        /// dialog owned by this form, and the boxed result is cast back to DialogResult.
        /// </summary>
        public DialogResult ShowCommonDialog(CommonDialog cd)
        {
            return (DialogResult)InvHelper.CallR(this, ShowCD, cd);
        }
    }
}
