/*
 * A Windows Forms front end that binds a tabbed settings panel to a ProcessC3DFormModel and starts
 * batch runs over the scans in a chosen folder. On startup, GetModelParams copies the model's
 * stored values into the controls. Before any run, export or close, SetModelParams copies the
 * controls back into the model. The four action buttons each gather the selected scans, or every
 * scan when none is selected, and call ProcessFiles with a mode number from 0 to 3. The model
 * reports progress through three callbacks set in the constructor, and these marshal list-box
 * updates onto the UI thread with Invoke.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using melvania.ProcessC3DModel;
using melvania.lib.Gen;
using norlania.lib.math.io;
using melvania.processing.camera;

namespace ProcessC3DForm {
	public partial class ProcC3DForm : Form {
		/// <summary>
		/// Owns every processing setting and the scan list; the index of m_lbFiles items is used
		/// directly as an index into m_model.Scans.
		/// </summary>
		private ProcessC3DFormModel m_model;

		/// <summary>
		/// Path of the ZENDENIX file used for camera calibration; it is not shown in any control
		/// and reaches the model only through SetModelParams.
		/// </summary>
		private string m_zendenixName;
		/// <summary>
		/// GetModelParams must run before FillScansList, because it puts the saved LastScanFolder
		/// into m_lScanFolderName, which FillScansList reads.
		/// </summary>
		public ProcC3DForm() {
			InitializeComponent();
			m_model = new ProcessC3DFormModel();
			// The callbacks are attached before any processing can start, so every update the
			// model sends back reaches this form.
			m_model.m_updateScan = _UpdateScanLine;
			m_model.AskZENDENIX = AskZENDENIX;
			m_model.m_callback = SetQueueStatus;
			GetModelParams();
			FillScansList();
			// Runs each time the message queue empties, so the Cloud Export group follows the
			// Search Markers box without a CheckedChanged handler.
			Application.Idle += Application_Idle;
		}

		void Application_Idle(object sender, EventArgs e) {
			groupBox4.Enabled = m_cbSearchMarkers.Checked;
		}

		string GetScanName(string fn) {
			// Joins the folder shown in the label with a file name; for example, folder C:\scans
			// and "a.c3d" give C:\scans\a.c3d.
			string ret = Path.Combine(m_lScanFolderName.Text, fn);
			return ret;
		}

		void listBox1_MouseDown(object sender, MouseEventArgs e) {
			// Only a right click over an item opens its info log; IndexFromPoint returns -1 over
			// empty space, and in that case nothing happens.
			if (e.Button == MouseButtons.Right) {
				int idx = m_lbFiles.IndexFromPoint(e.Location);
				if (idx != -1) {
					string log = m_model.GetInfo(m_model.Scans[idx]);
					ShowLog(log);
				}
			}
		}

		/// <summary>
		/// Also passed to the model as its AskZENDENIX callback. It returns null on Cancel, and id,
		/// when given, is added to the dialog title.
		/// </summary>
		private string AskZENDENIX(string id) {
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = "Select ZENDENIX File" +
				(id == null ? "" : " for ID=" + id);
			ofd.Filter = "ZENDENIX file (*.zendenix)|*.zendenix";
			ofd.FilterIndex = 1;
			ofd.RestoreDirectory = true;
			if (ofd.ShowDialog() != DialogResult.OK)
				return null;
			return ofd.FileName;
		}

		private void m_btnSelectAll_Click(object sender, EventArgs e) {
			int nfiles = m_lbFiles.Items.Count;
			for (int i = 0; i < nfiles; i++)
				m_lbFiles.SetSelected(i, true);
		}

		private void m_btnSelectUnprocessed_Click(object sender, EventArgs e) {
			// Current control values are pushed first so the model's IsProcessed check runs with
			// the settings now on screen.
			SetModelParams(-1);
			int nfiles = m_lbFiles.Items.Count;

			for (int i = 0; i < nfiles; i++) {
				bool ready = m_model.IsProcessed(m_model.Scans[i]);
				// Sets the selection state of every row, so scans that are already processed are
				// deselected rather than left as they were.
				m_lbFiles.SetSelected(i, !ready);
			}
		}

		private void m_btnAddScans_Click(object sender, EventArgs e) {

			FolderBrowserDialog fbd = new FolderBrowserDialog();
			// The dialog opens at the last used folder only when one is stored; a null or empty
			// value leaves the default start folder.
			string scrDir = m_model.LastScanFolder;
			if (scrDir != null && scrDir != "")
				fbd.SelectedPath = scrDir;

			if (fbd.ShowDialog() != DialogResult.OK)
				return;
			string filename = fbd.SelectedPath;

			m_lScanFolderName.Text = filename;
			m_model.LastScanFolder = filename;

			FillScansList();
		}

		void FillScansList() {
			// An empty label means no folder has been chosen yet, so the model is not pointed at
			// any folder.
			if (m_lScanFolderName.Text == "")
				return;
			m_model.SetFolder(m_lScanFolderName.Text);
			UpdateScanList();
		}

		private void m_btnProcess_Click(object sender, EventArgs e) {
			ProcessC3DLog.WriteToLog("Process Pressed");
			// Mode 0 is a plain processing run; with nothing selected, all scans are processed.
			List<ScanData> list = GetSelectedFiles(true);
			SetModelParams(-1);
			m_model.ProcessFiles(list, 0, false);
		}

		private void m_btnClose_Click(object sender, EventArgs e) {
			this.Close();
		}

		List<ScanData> GetSelectedFiles(bool _allByDefault) {
			var ret = new List<ScanData>();
			var idxs = m_lbFiles.SelectedIndices;
			foreach (int idx in idxs) {
				ret.Add(m_model.Scans[idx]);
			}
			// When nothing is selected, this returns the model's own Scans list rather than a new
			// list, so callers receive the same list object.
			if (_allByDefault && ret.Count == 0)
				return m_model.Scans;
			return ret;
		}

		List<string> GetFilesList() {
			var ret = new List<string>();
			foreach (var item in m_lbFiles.Items) 
				ret.Add(item as string);
			return ret;
		}

		/// <summary>
		/// The mode argument matters only for the value 2, which forces SearchMarkers off; every
		/// caller in this form passes -1.
		/// </summary>
		void SetModelParams(int mode = -1) //-1-process
		{
			m_model.HideWindow = m_cbHideWindow.Checked;
			m_model.ReProcess = m_cbReProcess.Checked;
			m_model.NKernels = (int)m_udNKernels.Value;
			m_model.WaitForUser = m_cbWaitForUser.Checked;
			m_model.DeleteTempFiles = m_cbDelTempFiles.Checked;

			m_model.AbsPan = m_cbAbsPan.Checked;
			m_model.UseTilt = m_cbUseTilt.Checked;
			m_model.ZUp = m_cbZUp.Checked;
			m_model.AltCoord = m_cbAltCoord.Checked;
			m_model.UseTransFiles = m_cbUseTraFiles.Checked;
			m_model.Units = m_cmbUnits.Text;
			// With marker search off, both base flags are cleared, but the base file names already
			// in the model are left unchanged.
			if (m_cbSearchMarkers.Checked) {
				m_model.UseTargetsBase = m_cbUseBase.Checked;
				m_model.TargetsBase = m_tbBaseName.Text;
				m_model.UseTargetsBaseEx = m_cbUseBaseEx.Checked;
				m_model.TargetsBaseEx = m_tbBaseExName.Text;
			} else {
				m_model.UseTargetsBase = false;
				m_model.UseTargetsBaseEx = false;
			}
			m_model.Unmatched = m_cbUnmatched.Checked;
			m_model.BaseUnits = m_cmbBaseUnits.Text; ;
			m_model.UseOldTraFiles = m_cbUseOldTraFiles.Checked;

			m_model.ZENDENIXFromScan = m_cbZENDENIXFromScan.Checked;
			m_model.CDist = (double)m_udCDist.Value;
			m_model.Altitude = (double)m_nudAltitude.Value;
			m_model.LFSmooth = (int)m_udLFSmooth.Value;

			m_model.UseSector = m_cbUseSector.Checked;
			// Maps the radio group to 1 for Front, 2 for Back and 3 for Both, which is also the
			// value used when no button is checked.
			m_model.ScanSide = m_rbFront.Checked ? 1 : m_rbBack.Checked ? 2 : 3;
			m_model.SectorBottom = (double)m_udBottom.Value;
			m_model.SectorTop = (double)m_udTop.Value;
			m_model.SectorLeft = (double)m_udLeft.Value;
			m_model.SectorRight = (double)m_udRight.Value;

			m_model.SavePointCloud = m_cbPointCloud.Checked;
			m_model.CloudFormat = m_cmbOutFormat.Text;
			m_model.XYZDensity = (double)m_udDensity.Value;
			// 0 means no grid, 1 a 1D grid and 2 a 2D grid; the 2D button is disabled in the
			// designer.
			m_model.GridPoints = m_rb1DGrid.Checked ? 1 : (m_rb2DGrid.Checked ? 2 : 0);
			m_model.PTXEqResol = m_cbUniformResol.Checked;
			m_model.AdjAmp = m_AdjAmp.Checked;
			m_model.NormAmp = m_cbNormAmp.Checked;
			m_model.NormAmpPercent = (double)m_udNormAmpPercent.Value;

			m_model.SaveImage = m_cbSaveImage.Checked;
			m_model.ImgFormat = m_cmbImgFormat.Text;
			m_model.Res2D = (double)m_ud2DRes.Value;
			m_model.SphericalImg = m_cbSphImage.Checked;

			if (mode != 2)
				m_model.SearchMarkers = m_cbSearchMarkers.Checked;
			else
				m_model.SearchMarkers = false;
			m_model.MaxNMarkers = (int)m_udMarkersMaxNumber.Value;
			m_model.MarkersFormat = m_cmbMarkersFormat.Text;
			m_model.RectangularMarkers = m_cbRectangular.Checked;
			m_model.SphericalMarkers = m_cbSpherical.Checked;
			m_model.CircularMarkers = m_cbCircular.Checked;
			m_model.MarkersRMin = (double)m_udMinRad.Value;
			m_model.MarkersRMax = (double)m_udMaxRad.Value;

			m_model.RectangularQual = (double)m_nudRectQual.Value;
			m_model.SphericalQual = (double)m_nudSphQual.Value;

			m_model.Threshold = (int)m_nudThreshold.Value;
			m_model.MarkersMaxDist = (int)m_nudMaxDist.Value;
			m_model.MarkersMinDist = (int)m_nudMinDist.Value;
			m_model.MarkersSSize = (double)m_nudSSize.Value;

			m_model.UseGap = m_cbUseGap.Checked;
			m_model.UseIncAngle = m_cbUseIncAngle.Checked;
			m_model.UseMaxDist = m_cbUseMaxDist.Checked;
			m_model.UseMinAmp = m_cbUseMinIntensity.Checked;
			m_model.UseMaxAmp = m_cbUseMaxIntensity.Checked;
			m_model.UseMinDist = m_cbUseMinDist.Checked;
			m_model.UseSmallAreas = m_cbUseSmallAreas.Checked;

			m_model.Gap = (double)m_udGap.Value;
			m_model.IncAngle = (double)m_udIncAngle.Value;
			m_model.MaxDist = (double)m_udMaxDist.Value;
			m_model.MinAmp = (double)m_udMinAmp.Value;
			m_model.MaxAmp = (double)m_udMaxAmp.Value;
			m_model.MinDist = (double)m_udMinDist.Value;
			m_model.SmallAreas = (double)m_udSmallAreas.Value;

			// A camera config path is passed only when the separate-file source is chosen; the ZENDENIX
			// source sends an empty string.
			m_model.CameraConfig = m_rdBtnFromXML.Checked == true ? m_tbCameraConfig.Text : "";
			m_model.UseCamera = m_cbUseCamera.Checked;
			m_model.ImproveCameraForOnScanner = m_cbImproveCameraPosition.Checked;
			m_model.CameraSaveDiffPictures = m_cbSaveDiffPics.Checked;
			// The spin boxes hold percentages and the model stores factors, so a Saturation of 100
			// becomes 1.0 and a Contrast of -50 becomes -0.5.
			m_model.Contrast = (double)m_udContrast.Value / 100.0;
			m_model.Saturation = (double)m_udSaturation.Value / 100.0;

			// m_zendenixName holds the last file picked through Update ZENDENIX, or the value restored in
			// GetModelParams.
			m_model.ZENDENIXFolder = m_zendenixName;

		}

		void GetModelParams() {
			m_cbHideWindow.Checked = m_model.HideWindow;
			m_cbReProcess.Checked = m_model.ReProcess;
			// Setting Value raises m_udNKernels_ValueChanged, which writes the same count back to
			// the model.
			m_udNKernels.Value = m_model.NKernels;
			m_cbWaitForUser.Checked = m_model.WaitForUser;
			m_cbDelTempFiles.Checked = m_model.DeleteTempFiles;

			m_lScanFolderName.Text = m_model.LastScanFolder;

			m_cbAbsPan.Checked = m_model.AbsPan;
			m_cbUseTilt.Checked = m_model.UseTilt;
			m_cbZUp.Checked = m_model.ZUp;
			m_cbAltCoord.Checked = m_model.AltCoord;
			m_cbUseTraFiles.Checked = m_model.UseTransFiles;
			m_cmbUnits.Text = m_model.Units;
			m_cbUseBase.Checked = m_model.UseTargetsBase;
			m_tbBaseName.Text = (m_model.TargetsBase == null) ? "" : m_model.TargetsBase;
			m_cbUseBaseEx.Checked = m_model.UseTargetsBaseEx;
			m_tbBaseExName.Text = (m_model.TargetsBaseEx == null) ? "" : m_model.TargetsBaseEx;
			m_cbUnmatched.Checked = m_model.Unmatched;
			m_cmbBaseUnits.Text = m_model.BaseUnits; ;
			m_cbUseOldTraFiles.Checked = m_model.UseOldTraFiles;

			m_cbZENDENIXFromScan.Checked = m_model.ZENDENIXFromScan;
			// NumericUpDown.Value throws ArgumentOutOfRangeException for values outside the
			// control's Minimum and Maximum, so stored values must fit the ranges set in the
			// designer.
			m_udCDist.Value = (decimal)m_model.CDist;
			m_nudAltitude.Value = (decimal)m_model.Altitude;
			m_udLFSmooth.Value = (decimal)m_model.LFSmooth;

			m_cbUseSector.Checked = m_model.UseSector;
			// If ScanSide is none of 1, 2 or 3, all three buttons end up unchecked.
			m_rbFront.Checked = m_model.ScanSide == 1;
			m_rbBack.Checked = m_model.ScanSide == 2;
			m_rbBoth.Checked = m_model.ScanSide == 3;
			m_udBottom.Value = (decimal)m_model.SectorBottom;
			m_udTop.Value = (decimal)m_model.SectorTop;
			m_udLeft.Value = (decimal)m_model.SectorLeft;
			m_udRight.Value = (decimal)m_model.SectorRight;


			m_cbPointCloud.Checked = m_model.SavePointCloud;
			m_cmbOutFormat.Text = m_model.CloudFormat;
			m_udDensity.Value = (decimal)m_model.XYZDensity;
			m_rbNone.Checked = m_model.GridPoints == 0;
			m_rb1DGrid.Checked = m_model.GridPoints == 1; ;
			m_rb2DGrid.Checked = m_model.GridPoints == 2;
			m_cbUniformResol.Checked = m_model.PTXEqResol;
			m_AdjAmp.Checked = m_model.AdjAmp;
			m_cbNormAmp.Checked = m_model.NormAmp;
			m_udNormAmpPercent.Value = (decimal)m_model.NormAmpPercent;

			m_cbSaveImage.Checked = m_model.SaveImage;
			m_cmbImgFormat.Text = m_model.ImgFormat;
			m_ud2DRes.Value = (decimal)m_model.Res2D;
			m_cbSphImage.Checked = m_model.SphericalImg;

			m_cbSearchMarkers.Checked = m_model.SearchMarkers;
			m_udMarkersMaxNumber.Value = m_model.MaxNMarkers;
			// Only the two marker distances are clamped into range. For example, a stored 500
			// becomes 1000, the minimum for Max Dist, and a stored 200000 becomes 100000.
			m_nudMaxDist.Value = Math.Min(m_nudMaxDist.Maximum, Math.Max(m_nudMaxDist.Minimum, m_model.MarkersMaxDist));
			m_nudMinDist.Value = Math.Min(m_nudMinDist.Maximum, Math.Max(m_nudMinDist.Minimum, m_model.MarkersMinDist));
			m_nudSSize.Value = (decimal)m_model.MarkersSSize;
			m_cmbMarkersFormat.Text = m_model.MarkersFormat;
			m_cbSpherical.Checked = m_model.SphericalMarkers;
			m_cbCircular.Checked = m_model.CircularMarkers;
			// Rectangular stays checked whenever Spherical and Circular are both off, so at least one
			// marker type is always checked after loading.
			m_cbRectangular.Checked = m_model.RectangularMarkers || (!m_model.SphericalMarkers && !m_model.CircularMarkers);
			m_udMinRad.Value = (decimal)m_model.MarkersRMin;
			m_udMaxRad.Value = (decimal)m_model.MarkersRMax;
			m_nudRectQual.Value = (decimal)m_model.RectangularQual;
			m_nudSphQual.Value = (decimal)m_model.SphericalQual;
			m_nudThreshold.Value = m_model.Threshold;

			m_cbUseGap.Checked = m_model.UseGap;
			m_cbUseIncAngle.Checked = m_model.UseIncAngle;
			m_cbUseMaxDist.Checked = m_model.UseMaxDist;
			m_cbUseMinIntensity.Checked = m_model.UseMinAmp;
			m_cbUseMaxIntensity.Checked = m_model.UseMaxAmp;
			m_cbUseMinDist.Checked = m_model.UseMinDist;
			m_cbUseSmallAreas.Checked = m_model.UseSmallAreas;

			m_udGap.Value = (decimal)m_model.Gap;
			m_udIncAngle.Value = (decimal)m_model.IncAngle;
			m_udMaxDist.Value = (decimal)m_model.MaxDist;
			m_udMinAmp.Value = (decimal)m_model.MinAmp;
			m_udMaxAmp.Value = (decimal)m_model.MaxAmp;
			m_udMinDist.Value = (decimal)m_model.MinDist;
			m_udSmallAreas.Value = (decimal)m_model.SmallAreas;

			// These two values are exclusive: with the XML source the ZENDENIX name is cleared,
			// otherwise the config path is cleared.
			m_tbCameraConfig.Text = m_model.GetCameraParamsFromXML == true ? m_model.CameraConfig : "";
			m_zendenixName = m_model.GetCameraParamsFromXML == true ? "" : m_model.ZENDENIXFolder;
			m_cbUseCamera.Checked = m_model.UseCamera;
			m_cbImproveCameraPosition.Checked = m_model.ImproveCameraForOnScanner;
			m_cbSaveDiffPics.Checked = m_model.CameraSaveDiffPictures;
			// Reverses the percentage scaling in SetModelParams: a factor of 1.0 becomes 100 in
			// the spin box.
			m_udContrast.Value = (decimal)(m_model.Contrast*100);
			m_udSaturation.Value = (decimal)(m_model.Saturation*100);
		}

		void ShowLog(string log) {
			// Shown modally with this form as owner, so the main window is blocked until the log
			// is closed.
			var lw = new norlania.lib.guicontrols.LogWindow(log);
			lw.ShowDialog(this);
		}

		private void ProcC3DForm_FormClosing(object sender, FormClosingEventArgs e) {
			// The current control values are written into the model before Close runs, so the
			// model's closing step sees the latest settings.
			SetModelParams(-1);
			m_model.Close();
		}

		private void m_btnUpdateZENDENIX_Click(object sender, EventArgs e) {
			// Passing null leaves the ID part out of the dialog title.
			string zendenix = AskZENDENIX(null);
			if (zendenix == null)
				return;
			m_zendenixName = zendenix;
			try {
				// This reports "no parameters" also when the ZENDENIX file does not exist.
				string tt = CheckCamParamsFromZENDENIX() ? "Camera calibration parameters uploaded from " + m_zendenixName : "The zendenix-file used does not contain camera calibration parameters";
				LogWin.Default.Log.WriteLine(tt);

				// m_zendenixName is already replaced before this call, so it keeps the new path even if
				// registration throws.
				m_model.RegisterZENDENIX(m_zendenixName);
			} catch (Exception ex) {
				// Any exception from the check or from registration is reported in a warning box
				// and is not rethrown.
				MessageBox.Show(this, "Can't register ZENDENIX file " + m_zendenixName + "\r\n" + ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// A one-argument delegate for Invoke; _SetQueueStatus takes object so that it fits this
		/// signature.
		/// </summary>
		delegate void Set1Arg(object o);
		/// <summary>
		/// The model may call this from a worker thread, so InvokeRequired sends the update to the
		/// UI thread; Invoke blocks the caller until the list is rebuilt.
		/// </summary>
		void SetQueueStatus(List<string> str) {
			if (InvokeRequired) {
				Invoke(new Set1Arg(_SetQueueStatus), str);
				return;
			}
			_SetQueueStatus(str);
		}
		void _SetQueueStatus(object _str) {
			var str = (List<string>)_str;
			// Rebuilds the queue list from scratch each time; an empty list leaves it blank.
			m_lbQueue.Items.Clear();
			foreach (string s in str)
				m_lbQueue.Items.Add(s);
		}

		private void m_udNKernels_ValueChanged(object sender, EventArgs e) {
			// Pushed immediately, so a change in the process count reaches the model without
			// waiting for the next SetModelParams.
			m_model.NKernels = (int)m_udNKernels.Value;
		}

		private void m_btnClearQueue_Click(object sender, EventArgs e) {
			m_model.ClearQueue();
		}

		void UpdateScanList() {
			if (InvokeRequired) {
				Invoke(new System.Action(_UpdateScanList));
				return;
			}
			_UpdateScanList();
		}
		void _UpdateScanList() {
			// Rebuilds every row in Scans order, which keeps row indices matched to m_model.Scans.
			m_lbFiles.Items.Clear();
			foreach (var scan in m_model.Scans) 
				m_lbFiles.Items.Add(scan.GetString());
		}
		void UpdateString(ScanData sd) {
			int idx = m_model.Scans.IndexOf(sd);
			// A scan that is no longer in the model's list is ignored rather than causing an index
			// error.
			if (idx < 0) return;
			// Replaces only the text of that one row, leaving the selection of other rows
			// untouched.
			m_lbFiles.Items[idx] = sd.GetString();
		}
		void _UpdateString(object obj) {
			UpdateString(obj as ScanData);
		}

		void _UpdateScanLine(ScanData sd) {
			// A null scan is the signal to redraw the whole list; UpdateScanList handles its own
			// thread marshaling.
			if (sd == null) {
				UpdateScanList();
				return;
			}

			if (InvokeRequired) {
				Invoke(new Action<object>(_UpdateString), sd);
				return;
			}
			UpdateString(sd);
		}


		private void Refresh_Click(object sender, EventArgs e) {
			FillScansList();
		}

		private void m_monitorFolder_CheckedChanged(object sender, EventArgs e) {
			// Folder monitoring is switched on or off in the model at once, with no need for
			// SetModelParams.
			m_model.MonitorFolder = m_monitorFolder.Checked;
		}

		private void m_btnAskBase_Click(object sender, EventArgs e) {
			var ofd = new OpenFileDialog();
			ofd.Title = "Select Targets Base:";
			ofd.Filter = "Targets file (*.mrk,*.xyz,*.txt)|*.mrk;*.xyz;*.txt";
			ofd.FilterIndex = 1;
			ofd.RestoreDirectory = true;

			string scrDir = m_model.LastScanFolder;
			if (scrDir != null && scrDir != "")
				ofd.InitialDirectory = scrDir;

			// Cancel also unchecks Align by base, so the box is checked only after a file has been
			// picked.
			if (ofd.ShowDialog() != DialogResult.OK) {
				m_cbUseBase.Checked = false;
				return;
			}
			m_tbBaseName.Text = ofd.FileName;
			m_cbUseBase.Checked = true;

		}
		private void m_btnAskCameraConfig_Click(object sender, EventArgs e) {
			var ofd = new OpenFileDialog();
			ofd.Title = "Select Camera Configuration:";
			ofd.Filter = "Config file (*.xml)|*.xml|iStar image (*.nctri)|*.nctri";
			ofd.FilterIndex = 1;
			ofd.RestoreDirectory = true;

			string scrDir = m_model.LastScanFolder;
			if (scrDir != null && scrDir != "")
				ofd.InitialDirectory = scrDir;

			// Unlike the base pickers, Cancel here leaves the Apply Color box as it was.
			if (ofd.ShowDialog() != DialogResult.OK) {
				return;
			}
			// Setting the text raises TextChanged, and through it CheckCameraTabs.
			m_tbCameraConfig.Text = ofd.FileName;
			// Checking the box fires m_cbUseCamera_CheckedChanged, which enables every camera
			// control. The CheckCameraTabs call that follows then disables them again if the file
			// is missing.
			m_cbUseCamera.Checked = true;
			CheckCameraTabs();
		}

		void m_CameraControls_Changed(object sender, EventArgs e) {
			CheckCameraTabs();
		}

		void CheckCameraTabs() {
			// The dependent controls are enabled only when the config path is an existing file and
			// Apply Color is checked; the calibration group and the picker button are not changed
			// here.
			bool bFile = IO.FileExists(m_tbCameraConfig.Text);
			bool bEnable = bFile && m_cbUseCamera.Checked;
			m_cbImproveCameraPosition.Enabled = bEnable;
			m_cbSaveDiffPics.Enabled = bEnable;
			m_udContrast.Enabled = bEnable;
			m_udSaturation.Enabled = bEnable;
			m_btnImportPhotos.Enabled = bEnable;
			m_lblCam1.Enabled = m_lblCam2.Enabled = m_lblCam3.Enabled = m_lblCam4.Enabled = bEnable;
		}


		/// <summary>
		/// Attached to the Spherical check box; the radius inputs and their labels are enabled only
		/// while Spherical markers are selected.
		/// </summary>
		private void m_rbRectMarkers_CheckedChanged(object sender, EventArgs e) {
			bool bSpher = m_cbSpherical.Checked;
			label19.Enabled = label20.Enabled = label21.Enabled = label22.Enabled = bSpher;
			m_udMinRad.Enabled = m_udMaxRad.Enabled = bSpher;
		}

		private void m_btnPreAlign_Click(object sender, EventArgs e) {
			ProcessC3DLog.WriteToLog("Pre Align Pressed");
			List<ScanData> list = GetSelectedFiles(true);
			SetModelParams(-1);
			// Mode 1 runs the pre-alignment pass over the selected scans.
			m_model.ProcessFiles(list, 1, false);
		}

		private void m_btnPostAlign_Click(object sender, EventArgs e) {
			ProcessC3DLog.WriteToLog("Post Align Pressed");
			List<ScanData> list = GetSelectedFiles(true);
			SetModelParams(-1);
			// Mode 2 exports aligned clouds. SetModelParams is still called with -1 here, so
			// SearchMarkers keeps the check box value.
			m_model.ProcessFiles(list, 2, false);
		}

		private void m_btnImportPhotos_Click(object sender, EventArgs e) {
			ProcessC3DLog.WriteToLog("Import Photos Pressed");
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.Description = "Select folder with photos";
			string scrDir = m_model.LastScanFolder;
			if (scrDir != null && scrDir != "")
				fbd.SelectedPath = scrDir;

			if (fbd.ShowDialog() != DialogResult.OK) {
				return;
			}
			List<ScanData> sdList = GetSelectedFiles(true);
			// Each selected scan is sent as the full path of its C3D file, in selection order.
			string[] scanList = sdList.ConvertAll<string>(x => Path.GetFullPath(x.GetC3D())).ToArray();
			int numPhotosUsed;
			var bSuccess = OnScannerCamera.SortPhotosByScans(fbd.SelectedPath, scanList, out numPhotosUsed);
			// On failure, no photos are sorted; an empty "<scan name>_img" folder is created for
			// each scan that lacks one.
			if (!bSuccess) {
				string photoSubfolder;
				foreach (var sd in sdList) {
					// create empty subfolder for manual import
					photoSubfolder = sd.FName + "_img";
					if (!Directory.Exists(photoSubfolder))
						Directory.CreateDirectory(photoSubfolder);
				}
				MessageBox.Show("Cannot import photos: timestamps are not valid" + "\r\n" + "Folders for photos are created" + "\r\n" + "Manual import required");
			} else {
				MessageBox.Show(numPhotosUsed + " photos imported successfully");
			}
		}

		private void m_btnExportSettings_Click(object sender, EventArgs e) {
			var ofd = new SaveFileDialog();
			ofd.Title = "Export Settings:";
			ofd.Filter = "Settings file (*.xml)|*.xml";
			ofd.FilterIndex = 1;
			ofd.RestoreDirectory = true;

			string scrDir = m_model.LastScanFolder;
			if (scrDir != null && scrDir != "")
				ofd.InitialDirectory = scrDir;

			if (ofd.ShowDialog() != DialogResult.OK)
				return;

			// Settings are copied from the controls only after the user confirms, so a cancelled
			// export leaves the model unchanged.
			SetModelParams(-1);
			m_model.ExportSettings(ofd.FileName);
		}

		private void m_cbUseOldTraFiles_CheckedChanged(object sender, EventArgs e) {
			// Writes this single flag to the model as soon as the box changes.
			m_model.UseOldTraFiles = m_cbUseOldTraFiles.Checked;
		}

		private void m_btnAskBaseEx_Click(object sender, EventArgs e) {
			var ofd = new OpenFileDialog();
			ofd.Title = "Select Optional Targets Base:";
			ofd.Filter = "Targets file (*.mrk,*.xyz,*.txt)|*.mrk;*.xyz;*.txt";
			ofd.FilterIndex = 1;
			ofd.RestoreDirectory = true;

			string scrDir = m_model.LastScanFolder;
			if (scrDir != null && scrDir != "")
				ofd.InitialDirectory = scrDir;

			// As with the main base, Cancel clears the Use optional base box.
			if (ofd.ShowDialog() != DialogResult.OK) {
				m_cbUseBaseEx.Checked = false;
				return;
			}
			m_tbBaseExName.Text = ofd.FileName;
			m_cbUseBaseEx.Checked = true;

		}


		private void m_btnCsv_Click(object sender, EventArgs e) {
			ProcessC3DLog.WriteToLog("Csv Statistic Pressed");
			List<ScanData> list = GetSelectedFiles(true);
			SetModelParams(-1);
			// Mode 3 produces the CSV statistics for the selected scans, or for all scans when
			// none is selected.
			m_model.ProcessFiles(list, 3, false);
		}

		private void m_btnImportSettings_Click(object sender, EventArgs e) {
			var ofd = new OpenFileDialog();
			ofd.Title = "Import Settings:";
			ofd.Filter = "Settings file (*.xml)|*.xml";
			ofd.FilterIndex = 1;
			ofd.RestoreDirectory = true;

			string scrDir = m_model.LastScanFolder;
			if (scrDir != null && scrDir != "")
				ofd.InitialDirectory = scrDir;

			if (ofd.ShowDialog() != DialogResult.OK)
				return;

			m_model.ImportSettings(ofd.FileName);
			// Controls are refreshed from the imported values; this updates the folder label but
			// does not reload the scan list.
			GetModelParams();
		}

		bool CheckCamParamsFromZENDENIX() {
			bool res = false;
			// A missing or null path gives false without asking the model.
			if (IO.FileExists(m_zendenixName)) {
				res = m_model.CheckCameraParamsInZENDENIX(m_zendenixName);
			}
			return res;
		}

		private void m_cbZENDENIXFromScan_CheckedChanged(object sender, EventArgs e) {
			if (m_cbZENDENIXFromScan.Checked == true) {
				m_btnUpdateZENDENIX.Enabled = false;
				var scanData = m_model.Scans;
				// With no scans loaded, the box stays checked and nothing is checked or logged.
				if (scanData == null || scanData.Count == 0) return;
				var oneData = scanData[0];//any(1st) cloud in the list
				// Only the first scan in the list is checked, and only when it has a C3D file; a
				// failed check is logged but does not clear the box.
				if (oneData.HasC3D && !m_model.CheckCameraParamsInC3D(oneData.FName + ".c3d")) {
					LogWin.Default.Log.WriteLine("The c3d-file used does not contain camera's calibration parameters");
					return;
				}
			} else m_btnUpdateZENDENIX.Enabled = true;
		}

		private void m_rdBtnFromXML_CheckedChanged(object sender, EventArgs e) {
			// The config file picker is usable only while the separate-file source is selected.
			m_btnAskCameraConfig.Enabled = m_rdBtnFromXML.Checked;
		}

		private void m_cbUseCamera_CheckedChanged(object sender, EventArgs e) {
			if (m_cbUseCamera.Checked == true) {
				m_grBoxCamParams.Enabled = true;
				m_btnImportPhotos.Enabled = true;
				m_cbImproveCameraPosition.Enabled = true;
				m_cbSaveDiffPics.Enabled = true;
				m_udContrast.Enabled = true;
				m_lblCam1.Enabled = true;
				m_lblCam3.Enabled = true;
				m_udSaturation.Enabled = true;
				m_lblCam2.Enabled = true;
				m_lblCam4.Enabled = true;
				// The picker button is enabled here even if the ZENDENIX source is selected, until
				// the radio button's own handler runs again.
				m_btnAskCameraConfig.Enabled = true;
			} else {
				m_grBoxCamParams.Enabled = false;
				m_btnImportPhotos.Enabled = false;
				m_cbImproveCameraPosition.Enabled = false;
				m_cbSaveDiffPics.Enabled = false;
				m_udContrast.Enabled = false;
				m_lblCam1.Enabled = false;
				m_lblCam3.Enabled = false;
				m_udSaturation.Enabled = false;
				m_lblCam2.Enabled = false;
				m_lblCam4.Enabled = false;
				m_btnAskCameraConfig.Enabled = false;
			}
		}

	}
}
