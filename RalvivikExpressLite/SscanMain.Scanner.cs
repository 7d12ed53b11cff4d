/*
 * Connects the main form to the scanner hardware and drives the work on loaded scans. Power-on
 * events from device threads are posted to the UI thread and then run on the m_process worker
 * through _OnPowerOnEvent. That method checks the microcode, finds and loads the ZENDENIX
 * parameter file, creates the scanner and fills the status controls. Menu handlers hand jobs to
 * m_process: processing, refreshing the 2D image or 3D view, parking, finding zero and rotating
 * the pan. Remembered file names and window layout are kept in the ProcPrefParams tree through the
 * small parameter helpers near the end.
 */
namespace RalvivikExpressLite
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Threading;
	using melvania.lib.Gen;
	using melvania.lib.RSParm;
	using melvania.lib.RelPRV;
	using melvania.lib.Streaming ;
	using melvania.lib.Winc;
	using melvania.lib.Interfaces;
	
	using melvania.sc.RalvivikBridge;
	using melvania.sc.HWCore;
	using melvania.sc.ScanLib;
	using melvania.sc.video;
	
	using melvania.lib.HWEnv;
	using melvania.sc.Deflection;
	using melvania.SdkEx.GUI; 
	using melvania.SdkEx.Processing;    


	public partial class SscanMain : System.Windows.Forms.Form, melvania.SdkEx.Processing.ISyncDown, IProcess, melvania.SdkEx.Processing.IShowCommonDialog
	{         
		void m_view2DRangeItem_Click(object sender, System.EventArgs e)
		{
			m_ViewsTabCtrl.SelectedTab = view2D;
		}
		
		void m_regularScanItem_Click(
			object sender,  System.EventArgs e)
		{
			RegularScan();
		}


		void m_processItem_Click(object sender, System.EventArgs e)
		{   
			// Pulls the UI values into the parameters and saves the scan preferences before
			// processing starts, so the settings used are also the ones on disk.
			SyncDownParams();
			StoreScanPreferencesStructure();
			ScannerHelper.SavePreferences(ScanPrefParams);

			IVParams prefs = ProcPrefParams;
			// With forced export, the export name must be set first; a cancelled name stops
			// processing. When the transform matrix is switched off, null is passed to clear any
			// earlier matrix.
			if ((bool)prefs["Filters/PF_ForceExport"])
            {
				if (!SetExportFileName(false)) return ;
				
				bool useTransform = m_ucProcessingModes.UseTrMatr;
				string matFilename = useTransform ? m_ucProcessingModes.TrMatr : null;
				m_scp.SetExtMatr(matFilename);
            }
			// Hands ProcessScan and RefreshMesh, each with its completion message, to the shared
			// process object rather than running them on the UI thread.
			m_process.StartProcess(null, null, ProcessScan, "Process Complete",RefreshMesh, "Regen Complete");
	    }
		  
		/// <summary>
		/// ApplyFilters, ApplyTo3D and ApplyToImage differ only in the callback and message passed
		/// to the process object.
		/// </summary>
		void ApplyFilters()
		{
			m_process.StartProcess(null, null, null, null, RefreshMesh, "Regen Complete");
		}
		void ApplyTo3D()
		{
			m_process.StartProcess(null, null, null, null, Refresh3D, "ShowPoints Complete");
		}
		void ApplyToImage()
		{
			m_process.StartProcess(null, null, null, null, Refresh2D, "ShowImage Complete");
		}
		
		void ExportTo3D()
		{
			m_saveAsItem_Click(null, null);
		}

		/// <summary>
		/// This function is being invoked by a 
		/// thread that tries to process updated data
		/// read from user interface 
		/// by function  SyncDownParams
		/// </summary>
		bool Refresh3D()
		{
			// Parameters are synced before the null check, so UI values are kept even when no scan
			// is loaded.
			SyncDownParams(); 	// extract all param values from UI
			if (m_scp == null)   return false;
			m_scp.Compute(m_LogUC as ILogWin, false, true);
			m_LogUC.SetText("Ready");
			// The first count is marked approximate ("~="); the second is the number of points
			// left after filtering, as shown in the filter panel.
			m_ucFilters.Info1Text = "Points in Scan ~= " + m_scp.NumberOfPointsInScan();
			m_ucFilters.Info2Text = "Points to view = " + m_scp.NumberOfFilteredPoints();
			return true;
		}

		/// <summary>
		/// This function is being invoked by a 
		/// thread that tries to process updated data
		/// read from user interface 
		/// by function  SyncDownParams
		/// </summary>
		bool Refresh2D()
		{
			// Image memory tied to view2D is freed before the parameters are resynced and the
			// image is drawn again.
			if (m_scp != null)
				m_scp.ClearMemory(view2D, null)	; 

			SyncDownParams(); 	// extract all param values from UI
			if (m_scp== null)   return false;
			m_scp.UpdateParameters(ProcPrefParams);
			m_scp.ShowImage(true);
			return true;
		}
	     
		/// <param name="sid">Scanner id</param>
		private string GetParamFile(string sid, TextWriter tw)
		{
			return GetParamFile(sid, tw, true);
		}
		private string GetParamFile(string sid, TextWriter tw, bool bforce)
		{
			var result = ScannerHelper.GetScannerParamsFile(sid, tw);
			// With bforce false, a missing file is returned as null and the user is not asked.
			if (result != null || !bforce) return result;
			// get description file
			string descrFn = Path.Combine(
				Path.GetDirectoryName(Application.ExecutablePath), 
				"DescriptionFile.xml");

			// read previous desription file
			var pars   = ProcPrefParams;
			// The file picker starts from the last chosen description file, or else from
			// DescriptionFile.xml next to the executable.
			var filenames = pars.GetSection("FILENAME");
			if (filenames != null && filenames.Has("DescriptionFileName"))
			{
				descrFn = filenames.GetString("DescriptionFileName");
			}

			// pick the file
			descrFn = Shell.ChooseFile(
				"Choose description file for scanner ID=" + sid,
				"Scanner parameters files(*.zendenix)|*.zendenix|XML files (*.xml)|*.xml",
				descrFn);
			if (descrFn == null) return null;
			pars["FILENAME/DescriptionFileName"] = descrFn;

			// Registers the chosen file. The returned scanner ID is used to check the file against
			// the connected scanner and to look up its parameter file.
			string foundScannerID = ScannerHelper.SetScannerParamsFiles(descrFn, tw, !IsMaint());

			// A null sid skips the check, so any registered file is accepted when the hardware ID
			// could not be read.
			if (sid != null && foundScannerID != sid)
			  {
			      MsgErr.Err(38, 
			          string.Format("Incorrect regestry file:  \nScanner id = {0} Regestry id = {1}", sid, foundScannerID), 
			          "Error");
			      return null;
			  }

			result = ScannerHelper.GetScannerParamsFile(foundScannerID, tw);
			return result;
		}
		
        private string Bytes2String(byte[] b)
        {	
			string s = "";
			// Casts each byte straight to a char, so byte values 0–255 become code points
			// U+0000–U+00FF with no text decoding.
			for(int i = 0 ; i < b.Length ; i++)
				s = s + (char)b[i] ;
			return s;
        }

		private string TryToGetID()
		{
			string strId = null;
			try
			{
				// Any exception, including one from a null m_scanner, is swallowed, and the next
				// source is tried.
				strId = m_scanner.Id;
			}
			catch (Exception)
			{
			}

			// "Unknown" counts as no ID, just like null.
			if (strId != null && strId != "Unknown")
				return strId;

			try
			{
				// Falls back to the numeric ID from the USB layer; zero or negative means not
				// found, and null is returned.
				int idN = melvania.sc.HWCore.BYUSB0.ScannerIdN;
				if (idN > 0)
					return idN.ToString();
			}
			catch (Exception)
			{
			}

			return null;
		}
		
		bool _OnPowerOnEvent()
		{
			// With AutoConnect off, power-on handling does nothing and reports failure.
			if (!AutoConnect) return false; 

			if (m_scanner != null && m_scanner.Name != "Abstract" && ScannerSpherical.Powered && XLINIXLoaded())
			{
				stMonitor.ScannerReady = true;
			}

			// Loaded microcode means the hardware is already set up, so the rest is skipped. The
			// check itself may reset the USB device once and wait.
			if (XLINIXLoaded()) 
			{
			   return true;
			}

			// Only warns after a power loss; the reload below still goes ahead.
			if (m_scaner_switched_off)
			{
				MsgErr.War(39, "To Operate Scaner please Exit RalvivikExpress and start it again");
			}

			string scanId = null;
			try
			{
				scanId = TryToGetID();

				int nId = 0;
				// The error log path is set per scanner only when the ID is numeric, for example
				// "1234".
				bool b = int.TryParse(scanId, out nId);
				if (b) HWEnv.SetErrorLogPath(ASingleScan.ErrFileName, nId);
			}
			catch (Exception)
			{
				MsgErr.Err(40, "Failed to get scanner Id", "Init Error");
				return false;
			}
			
			notifyIcon1.Icon = m_cIcon_On;
			ScannerIdentification sscid = (melvania.sc.RalvivikBridge.ScannerEnv.PrvContent != null)
				? melvania.sc.RalvivikBridge.ScannerEnv.PrvContent.ScannerIdentification()
				: null;
			string strLabel = "";
			// The scanner is rebuilt when no identification is loaded or when it names a different
			// scanner than the one found on the bus.
			if (sscid == null || sscid.ScannerId == null || ScannerSpherical.FoundScannerID != sscid.ScannerId )
		    {
				if (!HWDebugging.EmulationMode && !USBDevice.Instance.Ready)
				{
					ScannerLibBase.DeviceClose();
					return false;
				}

				if (HWDebugging.EmulationMode)
				{
					if (melvania.sc.RalvivikBridge.ScannerEnv.PrvContent == null)
					{
						m_LogUC.LogEx.WriteLine("Failed to load ZENDENIX file in Emulation Modde");
						return false;
					}
				}
				else
				{
					// find parameters files (zendenix and xml)
					string scanZENDENIXName	= GetParamFile(scanId, m_LogUC.Log);
					if (scanZENDENIXName == null)
					{
						MsgErr.Err(41, this, "Operations for scanner " + scanId + " disabled", "Init Error");
						return false;
					}

					// Publishes the loaded parameters globally, where the identification checks
					// below and in later power-on events read them.
					melvania.sc.RalvivikBridge.ScannerEnv.PrvContent = LoadParamsFiles(scanZENDENIXName, false);
					melvania.sc.RalvivikBridge.ScannerEnv.Log = m_LogUC.Log;

					if (melvania.sc.RalvivikBridge.ScannerEnv.PrvContent == null)
						return false;

					m_LogUC.LogEx.WriteLine("ZENDENIX file: {0}", scanZENDENIXName);
					m_LogUC.Log.WriteLine("ZENDENIX Creation Time UTC: {0}, Last Access Time UTC: {1}",File.GetCreationTimeUtc(scanZENDENIXName), File.GetLastAccessTimeUtc(scanZENDENIXName));

					int repairNumCyg = BYUSB0.ScannerRepairNum;
					int repairNumZendenix = melvania.sc.RalvivikBridge.ScannerEnv.PrvContent.ScannerIdentification().ScannerRepairSeq;

					// The check runs only when the hardware reports a positive repair number. A
					// mismatch, such as 3 on the device and 2 in the file, ends the whole process.
					if (repairNumCyg > 0 && repairNumCyg != repairNumZendenix)
					{
						MsgErr.Err(100, "Zendenix ScannerRepairSeq " + repairNumZendenix + " mismatch(" + repairNumCyg + ")" , "Init Error");
						System.Diagnostics.Process.GetCurrentProcess().Kill();
						return false;
					}
				}
				
				// While m_inreload is set, OnPowerOffEvent returns early and OnPowerOnEvent() does
				// not start another power-on job.
				m_inreload = true;
				m_LogUC.Log.WriteLine("Creating scanner begin");  
				ScannerSpherical scanner = ScannerHelper.CreateScanner(AutoConnect);				
				// Preferences are reloaded with the new scanner, and the preference structure is
				// rebuilt from them before any of its values are used.
				ScanPrefParams = ScannerHelper.LoadPrefs(m_LogUC.Log);
				CreateScanPreferencesStructure();
				m_LogUC.Log.WriteLine("Creating scanner end");
				if (scanner == null)
				{
					MsgErr.Err(42, this, "Operations for scanner " + scanId + " disabled", "Init Error");
					return false;
				}
				m_scanner = scanner;

				SetGlobalScannerParams();
				RunCBUSDiag();
				
				m_inreload = false;

				string strId = scanner.Id;
				strLabel    = melvania.sc.RalvivikBridge.ScannerEnv.PrvContent.ScannerIdentification().ScannerLabel;
				scanner.ProgressEvt = m_progressh;
				m_OutFilenameManager.Update(new OFManagerSource(m_ScanPreferencesData));
				m_plugMan.Update(ScanPrefParams);

				// An "Abstract" scanner means no real device was created, so setup stops after the
				// shared fields are updated.
				if (m_scanner.Name == "Abstract")
				{
					return false;
				}

				if (m_scanner.ErrorNumber  > 0)
				{
					string emsg = string.Format(cstrPrvOrHardwareError, m_LogUC.LogFileName);
					emsg += "\n continue operations?";

					// A hardware or parameter error does not stop setup unless the user answers
					// No.
					if (MsgErr.Err(43, this, emsg, "Error", MessageBoxButtons.YesNo) == DialogResult.No)
					{
						return false;
					}
				}
				
				InitScanAreasByPrefs();
				SyncUpParams();
				m_process.Scanner = m_scanner;
				// Power handlers are attached only after a successful creation, so later power
				// changes reach this form.
				m_scanner.OnPowerOn  = OnPowerOnEvent; 
				m_scanner.OnPowerOff = OnPowerOffEvent;

				// Runs InitScannerTypedControls, with false, through InvHelper because this method
				// runs on the process worker and not the UI thread.
				InvHelper.Call(this, new Thread2ThreadCall(InitScannerTypedControls), new object[] { false });

				if (ScannerSpherical.Powered)
				{
					bool bSoundOn = ScanPrefParams.GetSection("ViPreferences").GetBool("SoundOn", false);
					melvania.sc.RalvivikBridge.Scan.OpModes.SoundOn(bSoundOn);
					melvania.sc.RalvivikBridge.Scan.OpModes.PrepareForScan();
					
					if (!HWDebugging.EmulationMode)
					{
						melvania.sc.RalvivikBridge.OperationModeManager.CMEAS(); // Initializing Cygnals for proper detection of the Scanner state (powered)

						string str= melvania.sc.HWCore.Cygnal.ChkPower();
						if (str!=null)
						{
							Control ct = Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle);
							MsgErr.Err(100, this, str, "Warning");
						}
					}

					IVParams camPrf = ProcPrefParams.GetSection("Camera");
					// With ConnectEveryShot set, cameras are disconnected now, leaving each shot
					// to connect its own.
					if (camPrf.GetBool("ConnectEveryShot", false))
					{
						UsbCamera.DisconnectCameras();
					}
				}
			
				MirrorDown();
				melvania.sc.RalvivikBridge.OperationModeManager.CMEAS(); // BugFix 6.8.135
			}

			// Reached both after a full reload and when the loaded identification already matches
			// the scanner found, so the status is refreshed either way.
			stMonitor.ScannerReady = true;
			m_LogUC.SetText("Scanner " + strLabel + " is On");  
			LogWin.Default.LogEx.WriteLine("Scanner " + strLabel + " is On");
			m_scanTab.ScannerStatus = strLabel + " is On";
			// The monitor state combines hwReady with the current SCST flags.
			stMonitor.State = (melvania.SdkEx.Processing.ST)(melvania.SdkEx.Processing.ST.hwReady | SCST);
			m_OutFilenameManager.WorkPath = m_OutFilenameManager.NewFilename();
			// Drops any processed scan; later code tests m_scp for null before it uses a scan.
			m_scp = null;
			m_FansState.Init();
			if (ScannerSpherical.Powered)
            {
				m_FansState.Write();
            }
			
			if (!HWDebugging.EmulationMode)
			{
				melvania.sc.HWCore.Cygnal.DumpAll();
				ModuleManager.Instance.m_TSManager.DumpAll(melvania.lib.Gen.Env.log);
			}
			IEMB mb = OperationModeManager.Modules.GetCommunicationModule().Emb;
			if (!HWDebugging.EmulationMode)
			{
				// USB errors counted by the communication module are only read and logged, and do
				// not stop start-up.
				uint numErrs = mb.Errors;
				if (numErrs != 0)
				{
					mb.ReadEmb(EMB.USBERR);
					string errs = string.Format(" USB error count: {0}", numErrs);
					m_LogUC.Log.WriteLine(errs);
				}
			}

			return true;
		}

		private void OnPowerOnEvent()
		{
			if (!AutoConnect) return; 

			// No new power-on job is started while the scanner is being rebuilt or while another
			// process job is running.
			if (!m_inreload && !m_process.IsWorking())  // This condition fills maintenance parameter PSM
			{
				m_LogUC.SetText("Initializing hardware");
				m_process.StartProcess(null, null, null, null, _OnPowerOnEvent, "Initializing hardware Complete");
			}
		}

		void OnPowerOnEvent(ScannerSpherical s)
		{
			// The lock makes the check and set of m_PowerOnInProgress one step for power events
			// that arrive on several threads at once.
			lock(this)
			{
				if (!AutoConnect) return; 

				// While the flag is set, any later power-on event returns here without posting new
				// work.
				if (m_PowerOnInProgress) return ;
				m_PowerOnInProgress = true ;
				// BeginInvoke posts the call to the UI thread and does not wait, so the device
				// thread is not blocked.
				if (InvokeRequired)
					BeginInvoke((FVV)OnPowerOnEvent);	// to Main thread from power threads
				else
					OnPowerOnEvent();
			}
		}

		static public bool XLINIXLoaded(bool reset = true)
        {
			ModuleManager modMngr = melvania.sc.RalvivikBridge.Scan.Modules;
			if (modMngr == null) return false;
			
			// The version can be read only when the ADC chain's parent is an LVDS module;
			// otherwise the result is false.
			melvania.sc.ScanLib.FBADCChainBuilder adc = modMngr.GetADC() as melvania.sc.ScanLib.FBADCChainBuilder;
			LVDSModule lvdsModule = null;
			if (adc != null &&  adc.parent is LVDSModule)
			{ 
				lvdsModule = adc.parent as LVDSModule; 
			}
			else return false;

			uint uVERh = 0;
			uint uVERl = 0;
			// A failed read leaves both bytes at 0, which counts as no code.
			try
			{
				uVERh = lvdsModule.MicroCodeVERh();
				uVERl = lvdsModule.MicroCodeVERl();
			}
			catch (Exception)
            {
            }
			// Both bytes being 0 or 0xff counts as no code. Other values count as loaded, such as
			// 0x12 and 0x34, unless both bytes are 0x87.
			bool bNoCode = (uVERh == 0 || uVERh == 0xff) && (uVERl == 0 || uVERl == 0xff);
			if (!bNoCode && (uVERh != 0x87 || uVERl != 0x87)) return true;

			// reset not a "static master" status reset, and if error, "dead" microcode can not use reset command (in IsReady()) 

			if (!reset) return false;
			bool bReady = true;
			if (!HWDebugging.EmulationMode)
			{
				USBDevice.Instance.Reset();
				bReady = USBDevice.Instance.Ready;
			}
			if (bReady)
			{
				// Waits five seconds after the reset before the version is read again.
				Thread.Sleep(5000);	// WaitFor ser up v6.8-38
				return XLINIXLoaded(false);
			}
			return false;
        }

        private void OnPowerOffEvent(ScannerSpherical s)
		{
			// No power-off message is shown while the scanner is being rebuilt or before the USB
			// device exists.
			if (m_inreload || USBDevice.Instance == null) return ;
			if (USBDevice.Instance.Ready && XLINIXLoaded()) return; // do not issue power off message if device is ready and has proper microcode and is not "static master"

			notifyIcon1.Icon = m_cIcon_Off;
			// Pumps messages so the tray icon change shows before the blocking warning dialog.
			// The power events come from the device's poll thread, which has no window queue
			// of its own to pump (under Mono it would take the window thread's events).
			if (!InvokeRequired)
				Application.DoEvents();
			// Ready is cleared even with AutoConnect off; only the messages below depend on it.
			stMonitor.ScannerReady = false;
			if (!AutoConnect) return; 

			m_LogUC.SetText("Scanner is Off");  
			LogWin.Default.LogEx.WriteLine("Scanner is Off");
			// The status text and warning appear only once the scan tab exists. The switched-off
			// flag set here makes the next power-on show a restart warning.
			if (m_scanTab != null)
			{				
				m_scanTab.ScannerStatus = m_scanner.Id + " is Off";	
				MsgErr.War(18, 
					"WARNING - POWER FAILURE: Scanner disconnected/power lost. Please exit STD program.");
				
				m_scaner_switched_off = true ;
			}
		}

		#region Params methods

		/// <summary>
		/// retrieves the file name stored in a section
		/// </summary>
		string GetFileName(string sect)
		{
			// Every remembered file, whether C3D, bitmap or registry, is stored under the key
			// C3DFileName in its own section.
			IVParams pars = ProcPrefParams;
			IParams files = pars.GetSection(sect);

			string res = null ;
			if (files != null && files.Has("C3DFileName"))
			{
				res = files.GetString("C3DFileName");
			}
			return res;
		}

		// sets file name with no validation
		void SaveFileName(string sect, string val)
		{
			// For example, "FILENAME/C3D" becomes "FILENAME/C3D/C3DFileName", which GetFileName
			// reads back.
			sect	+= "/C3DFileName";
			IVParams pars= ProcPrefParams;
			SetParamSValue(pars, sect, val);
		}

		/// <summary>
		/// Builds tree of values
		/// </summary>
		void SetParamSValue(IVParams spars, string path, string s)
		{
			// For "FILENAME/C3D/C3DFileName", the walk goes into the FILENAME section, then C3D,
			// creating each one if missing, and sets C3DFileName there.
			string[] labls		= path.Split("/".ToCharArray());

			// A path with no slash sets the value directly on the given section.
			if (labls.Length < 2)
			{
			   spars[labls[0]] = s;
			   return ;
			}

			for (int i = 0 ; i < labls.Length - 1; i ++)
			{
				IVParams sub_pars = spars.GetSection(labls[i], true);
				if (sub_pars == null)
				{	
					spars.SubSections.NAdd(labls[i], null);
					sub_pars	 = spars.GetSection(labls[i]);
				} 
				spars = sub_pars;
			}
			spars[labls[labls.Length - 1]] = s;
		}
		#endregion

		///-------------- Open file utility -----------------

		private bool _LoadScan(string fnc3d, bool force_choose)
		{
			m_LogUC.SetText("");
			
			// A null name, as from a cancelled dialog, fails before any state is cleared.
			if (fnc3d == null) return false;
			fileNametoProcess = fnc3d;		// name of file from where to upload data
			m_OutFilenameManager.WorkPath = fnc3d;
			m_ucProcessingModes.ChangeExportName(fnc3d);
			
			m_ucMainMarkers.NewScan();
			m_ucFilters.ProcAnglesGB.ScanFileName = null;
			m_ucProcessingModes.SetExportCloudName(null);
			m_ucProcessingModes.SetPreviewCloudName(null, false);

			// The previous scan's 2D image memory and its data are freed before the reference is
			// dropped.
			if (m_scp != null)
			{
				m_scp.ClearMemory(view2D, null)	; 
				m_scp.Clean(true);
			}
			m_scp = null;
			m_scanner.ScanFileName = null;
			SyncDownParams();
			InitScanAreasByPrefs(); 

			// The load counts as done once the parameter files for the new work path are set up.
			// The data itself is read later by PreProcessScan.
			bool bStart =InitParamFiles(m_OutFilenameManager.WorkPath, true, force_choose);
			if(!bStart)
			{
				MsgErr.Err(45, "Failed to load file: " + m_OutFilenameManager.WorkPath);
				return false;
			}
			
			return true;
		}

		private bool LoadScan(bool force_choose)
		{ 
			string path	= GetFileName("FILENAME/C3D");
			// The first time, the dialog starts at c3dfile.c3d in the preferences files directory.
			if (path == null) 
				path = Path.Combine(Preferences.FilesDirectory, "c3dfile.c3d");
			string fnc	= Shell.ChooseFile("Choose C3D file", "C3D files (*.c3d)|*.c3d",	path);
			fnc3d = fnc;
			if (fnc3d != null)
			{
				SaveFileName("FILENAME/C3D", fnc3d);
			   string strOldExt = Path.GetExtension(m_ucProcessingModes.ExportFile);
			   // The export file follows the new scan name but keeps its old extension; for
			   // example, scan1.c3d with export out.ptx gives scan1.ptx.
			   m_ucProcessingModes.ExportFile = Path.ChangeExtension(fnc3d, strOldExt);
			}
			fileNametoProcess = fnc3d;
			return _LoadScan(fnc3d, force_choose);
		}
		
		private void m_LoadScan_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (!LoadScan(false)) return;
			}
			catch (Exception ex)
			{
				LogWin.TraceError(ex);
				return ;
			}  
			// Preprocessing runs on the process worker only after the load succeeded without
			// exceptions.
			m_process.StartProcess(null, null, null, null, PreProcessScan, null);

			m_ucFilters.HideTorsaraHSControls(false);
		}
		
		private void m_tab1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		
		private  void m_ViewsTabCtrl_SelectedIndexChanged(object sender, System.EventArgs e)
		{    
			// b3d stays false in this method, so Paint, Zoom and Undo are enabled and the 3D
			// toolbars are disabled; toolbars with other names are left alone.
			bool b3d = false ; 
			try
			{
				ToolStripPanel[] tspanels ={ toolStripContainer1.TopToolStripPanel, 
							toolStripContainer1.BottomToolStripPanel, 
							toolStripContainer1.LeftToolStripPanel,
							toolStripContainer1.RightToolStripPanel }; 
			
				foreach(ToolStripPanel tsp in tspanels)
				{
					foreach(ToolStrip tstrip in tsp.Controls)
					{
						string strName = tstrip.Name;
						bool bEnable =true;
						bool bFind = true;
						switch(strName)
						{
							case ("Paint"):   bEnable = !b3d; break;
							case ("Zoom"):    bEnable = !b3d; break;
							case ("Undo"):    bEnable = !b3d; break;
					   
							case ("Show"):             bEnable = b3d; break;
							case ("Metric"):           bEnable = b3d; break;
							case ("Central point"):    bEnable = b3d; break;
							case ("Camera positions"): bEnable = b3d; break;
							case ("Brightness"):       bEnable = b3d; break;
							case ("Axis"):             bEnable = b3d; break;
											
							default:          bFind = false; break;
						}
						if(bFind)
						{
							foreach(ToolStripItem tsi in tstrip.Items)
							{
								tsi.Enabled = bEnable;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ASingleScan.TraceError(ex);
				return ;
			}

		}    
	
		private void m_miReReg_Click(object sender, System.EventArgs e)
		{
			try
			{
				m_LogUC.SetText("");  
				
				string path	= GetFileName("FILENAME/Registry");

				// pick the file
				string fn = Shell.ChooseFile(
				"Choose description file for scanner", 
				"Scanner parameters files(*.zendenix)|*.zendenix|XML files (*.xml)|*.xml", path);

				if (fn == null) return ; // cancel by user
				SaveFileName("FILENAME/Registry", fn);

				string error = null;
				// The returned string is shown as the registered scanner's identifier; a null
				// result skips the message and the power-on step.
				error = ScannerHelper.SetScannerParamsFiles(fn, m_LogUC.LogEx, !IsMaint());

				if (error != null)
				{
					ucProcessingModes ucPM = m_ucProcessingModes;
					// The camera path becomes the chosen file only when that file holds camera
					// parameters; otherwise it is cleared.
					ucPM.Path2rpr = SingleScan.CheckCameraParamsInZENDENIX(fn) ? m_ucProcessingModes.Path2rpr = fn : null;
					m_ucProcessingModes.CheckCameraControls();

					string CamParStr = "\n Camera's parameters" +
						(string.IsNullOrEmpty(m_ucProcessingModes.Path2rpr) ? " not uploaded ..." : " uploaded from " + m_ucProcessingModes.Path2rpr);

					MsgErr.Err(46, Form.ActiveForm,
	                    "Scaner " + error + " registered" + CamParStr, "", 
	                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
	                
	               
	                // When power is already on, start-up runs again at once so the new
	                // registration takes effect.
	                if (ScannerSpherical.Powered)
	                        OnPowerOnEvent();
	            }

				}
				catch (Exception ex)
				{
				  // The second handler shows the same message even if tracing itself fails.
				  try
				  {
				      ASingleScan.TraceError(ex);
					  System.Windows.Forms.MessageBox.Show("Failed to register the scanner, more info in log file");

				  }
				  catch (Exception ex1)
				  {
				      System.Windows.Forms.MessageBox.Show("Failed to register the scanner, more info in log file");
				  }
				}
		}

		protected bool PanRotate()
		{
			// Runs on the process worker; OnPanRotateStop halts the motor and then stops the
			// process.
			m_scanTab.PanCtrl.RotateMotor();
			return true;
		}
		protected void OnPanRotate()
		{
			m_process.StartProcess(null, null, null, null, PanRotate, null);
		}

		protected void OnPanRotateStop()
		{
			m_scanTab.PanMotor.Stop();
			m_process.Stop();
		}


		protected void FindZero(object obj, System.EventArgs args)
		{
			m_process.StartProcess(null, null, null, null, FindZeroFun, null);
		}

		protected bool FindZeroFun()
		{
			return FindZeroFun(true);
		}
		protected bool FindZeroFun(bool qret)
		{
			IAzimuthAxis axImpl = melvania.sc.RalvivikBridge.Scan.Modules.GetPanAxis();
			// Returns at once when the zero index is already known, so no motor movement is
			// needed.
			if	(axImpl.GetZeroPanIndexFound())
			{
				m_LogUC.LogEx.WriteLine("Zero index already located");
				return true;
			}
			double col = axImpl.LocateZeroMarkFun(qret);
			// A result at or below -500 is logged as a failure. True is still returned, and the
			// displayed angle is refreshed anyway.
			if (col <= -500)
            {
				HWEnv.WriteErrorLine("Failed to locate zero mark");

			}
			m_scanTab.PanCtrl.SetCurAngle();
			return true;
		}
		
		
		

		protected void ParkScanner(object obj, System.EventArgs args)
		{
			m_process.StartProcess(null, null, null, null, ParkScannerFun, null);
		}
		protected bool ParkScannerFun()
		{
			IAzimuthAxis axImpl = melvania.sc.RalvivikBridge.Scan.Modules.GetPanAxis();
			m_LogUC.LogEx.WriteLine("Park button pressed. ");
			try
			{
				// The finally block updates the shown angle even when parking throws; the
				// exception still passes to the process object.
				axImpl.ParkScanner();
			}
			finally
			{
				m_scanTab.PanCtrl.SetCurAngle();
			}
			return true;
		}

		public virtual void SyncUp(IVParams pars)
		{
			// Without a SELWindow section the saved layout is ignored. Any state other than
			// "Maximized" restores a normal window.
			IParams sp = pars.GetSection("SELWindow");
			if(sp == null) return ;
			this.Width	= sp.GetInt("WindowWidth");
			this.Height	= sp.GetInt("WindowHeight");
			this.Top	= sp.GetInt("WindowTop");
			this.Left	= sp.GetInt("WindowLeft");
			string ws	= sp.GetString("WindowState");

			if(ws == "Maximized")
			{  
				WindowState = FormWindowState.Maximized;
			}  
			else
			{
				WindowState = FormWindowState.Normal;
			}
			
			int split	= sp.GetInt("SplitPosition");
			SetMagicWidth(split);

			IParams lt_prefs	= pars.GetSection("LogTab"); 
			// Expects the LogTab section to exist whenever SELWindow does.
			split				= lt_prefs.GetInt("SplitPosition");
			m_tab1.Height		= split;
		}

		public virtual void SyncDown(IVParams pars)
		{						
			IParams sp = pars.GetSection("SELWindow");
			if(sp == null)
			{
				pars.SubSections.NAdd("SELWindow", null);
				sp = pars.GetSection("SELWindow");
			} 
			string ws = WindowState.ToString();
			sp[ "WindowState"]	= ws;
			// Saves the fields m_w, m_h, m_t and m_l, not the live Width and Height, so the values
			// come from those fields.
			sp["WindowWidth" ]	= m_w;
			sp["WindowHeight"]	= m_h;
			sp["WindowTop"   ]	= m_t;
			sp["WindowLeft"  ]	= m_l;
			sp["SplitPosition"] = panel2.Width;

			IParams lt_prefs	= pars.GetSection("LogTab"); 
			lt_prefs["SplitPosition"]	= m_tab1.Height;			

			sp = pars.GetSection("2DTabWindow");
			int msz = SingleScan.m_uc2d.ToolsWindow.restoreSize;
			int cwx = SingleScan.m_uc2d.ToolsWindow.Width;
			// Keeps the larger of the restore size and the current width; for example, 300 and 250
			// give 300.
			sp["WindowWidth"] = (msz > cwx) ? msz : cwx;

			sp = pars.GetSection("FMaskViewToolWindow");
			sp["WindowWidth"] = melvania.lib.MaskView.FMaskView.ToolWinWidth;
		}
		#region Image save part
		public static string BmpDialog(string defn)
		{
			string bmpname = Shell.ChooseFileForSave(
				"Choose Bitmap file", 
				"Bitmap files (*.bmp)|*.bmp" +
				"|Graphics Interchange (*.gif)|*.gif" +
				"|W3C Portable Network Graphics (*.png)|*.png" +
				"|Tag Image (*.tif)|*.tif" +
				"|Joint Photographic Experts Group (.jpg)|*.jpg", defn);
			return bmpname;
		}

		public static bool BmpSave(Bitmap _bmp, string _fn)
		{
			System.Drawing.Imaging.ImageFormat fmt;
			string ext;
			try
			{
				ext = Path.GetExtension(_fn).ToLower();
				// The extension is lower-cased before matching; any other extension, .png and .tif
				// included, gets the PNG encoder.
				switch(ext)
				{
					case ".bmp": fmt= System.Drawing.Imaging.ImageFormat.Bmp; break;
					case ".gif": fmt= System.Drawing.Imaging.ImageFormat.Gif; break;
					case ".jpg": fmt= System.Drawing.Imaging.ImageFormat.Jpeg; break;
					default    : fmt= System.Drawing.Imaging.ImageFormat.Png; break;
				}
				_bmp.Save(_fn, fmt);

			}
			catch (Exception e)
			{
				// Any failure, such as a null name or a write error, is traced and reported as
				// false rather than thrown.
				LogWin.TraceError(e);
				return false;
			}
			return true;
		}

		private bool bmpname()
		{
			// fnc3d is reused for the bitmap name, and with no processed scan no dialog is shown.
			fnc3d = null;
			if (m_scp != null)
			{
				string path	= GetFileName("FILENAME/Bitmap");
				fnc3d = BmpDialog(path);
			}
			if (fnc3d != null)
			{
				SaveFileName("FILENAME/Bitmap", fnc3d);
			}
			return fnc3d != null;
		}    

		private bool bmpsave()
		{
			bool res = false;
			// The using block disposes the picture after saving. With no picture, the name is
			// cleared and false is returned.
			using (Bitmap bmp = m_scp.Amp_picture)
			{
				if (bmp == null)   fnc3d = null;
				else res = BmpSave(bmp, fnc3d);
			}
			return res;
		}
		#endregion Image save part     

	}
}
