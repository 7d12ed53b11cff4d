/*
 * Settings panel for processing and export, laid out top to bottom by a running y offset. SyncUp
 * loads the controls from the Processing, Filters and FILENAME/SAVEAS preference sections, and
 * SyncDown writes them back to Processing and Filters. The owner reads the other choices through
 * properties and hooks OnSelectResolution and the two regenerate delegates. Switching between
 * points and mesh swaps the format list, a format change renames the export file's extension, and
 * the photo controls follow Path2rpr.
 */
using System;
using System.IO;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using SysaVio;

namespace RalvivikExpressLite
{
	/// <summary>
	/// The Processing Modes tab: what a processing run does after a scan and what Export writes
	/// (file, format, points or mesh, forced export), the share of points shown, the picture
	/// resolution, the colouring by the scanner's photos and the transformation matrix. Its
	/// settings are the "Processing" and "Filters" values of the preferences.
	/// </summary>
	public class ucProcessingModes : UserControl
	{
		/// <summary>
		/// The order matters: the first entry is selected whenever the list is refilled, and
		/// ExportString lists the filters in this order after the current one.
		/// </summary>
		static readonly string[] PointFormats = { "ptx", "ptb", "pts", "xyz", "btx", "btxv2", "pld", "tzs", "e57" };
		static readonly string[] MeshFormats = { "ply", "obj", "stl", "dxfm", "msh" };

		private CheckBox m_cbAutoProcess, m_cbForceExport, m_cbView, m_cbPhotos, m_cbImprove, m_cbTrMatr;
		private RadioButton m_rbPoints, m_rbMesh;
		private ComboBox m_cbFormat;
		private TextBox m_tbExport, m_tbResol, m_tbTrMatr;
		private Button m_btnExport, m_btnResol, m_btnReg2D, m_btnReg3D, m_btnTrMatr;
		private NumericUpDown m_udPoints, m_udContrast, m_udSaturation;
		private string m_cameraParams, m_path2rpr, m_previewCloud, m_exportCloud;

		/// <summary>
		/// Raised by the Resolution "..." button, which starts disabled until the owner enables it
		/// through ResolutionBtn.
		/// </summary>
		public EventHandler OnSelectResolution;
		/// <summary>
		/// Called without arguments by the Regen buttons; when a delegate is null its button does
		/// nothing.
		/// </summary>
		public FVV EventHandler2DReg;
		public FVV EventHandler3DReg;

		public ucProcessingModes()
		{
			// Each row moves y down: 24 for a checkbox added through AddCheck, 28 for a row of
			// fields, and 32 after the Regen buttons.
			int y = 8;
			m_cbAutoProcess = AddCheck("Process after Scan", ref y);
			m_cbForceExport = AddCheck("Export after Processing", ref y);
			Controls.Add(new Label() { Text = "Export File", Left = 8, Top = y + 3, Width = 80 });
			m_tbExport = new TextBox() { Left = 90, Top = y, Width = 200 };
			m_btnExport = new Button() { Text = "...", Left = 295, Top = y - 1, Width = 30 };
			m_btnExport.Click += new EventHandler(m_btnExport_Click);
			Controls.AddRange(new Control[] { m_tbExport, m_btnExport });
			y += 28;
			m_rbPoints = new RadioButton() { Text = "Points", Left = 8, Top = y, Width = 80, Checked = true };
			m_rbMesh = new RadioButton() { Text = "Mesh", Left = 90, Top = y, Width = 80 };
			// Only the Points button is hooked. The two buttons share a container, so checking
			// Mesh unchecks Points, and that change fires the handler too.
			m_rbPoints.CheckedChanged += new EventHandler(FormatKindChanged);
			m_cbFormat = new ComboBox() { Left = 180, Top = y, Width = 80, DropDownStyle = ComboBoxStyle.DropDownList };
			m_cbFormat.Items.AddRange(PointFormats);
			// The index is set before the handler is attached, so the first selection doesn't
			// touch the export name.
			m_cbFormat.SelectedIndex = 0;
			m_cbFormat.SelectedIndexChanged += new EventHandler(FormatChanged);
			Controls.AddRange(new Control[] { m_rbPoints, m_rbMesh, m_cbFormat });
			y += 28;
			Controls.Add(new Label() { Text = "Points to View, %", Left = 8, Top = y + 3, Width = 120 });
			m_udPoints = new NumericUpDown() { Left = 130, Top = y, Width = 60, Minimum = 1, Maximum = 100, Value = 10 };
			Controls.Add(m_udPoints);
			y += 28;
			m_cbView = AddCheck("Show Cloud in Viewer", ref y);
			Controls.Add(new Label() { Text = "Resolution", Left = 8, Top = y + 3, Width = 80 });
			m_tbResol = new TextBox() { Left = 90, Top = y, Width = 120, ReadOnly = true };
			m_btnResol = new Button() { Text = "...", Left = 215, Top = y - 1, Width = 30, Enabled = false };
			m_btnResol.Click += delegate(object s, EventArgs e) { if (OnSelectResolution != null) OnSelectResolution(s, e); };
			Controls.AddRange(new Control[] { m_tbResol, m_btnResol });
			y += 28;
			m_btnReg2D = new Button() { Text = "Regen 2D", Left = 8, Top = y, Width = 100 };
			m_btnReg3D = new Button() { Text = "Regen 3D", Left = 115, Top = y, Width = 100 };
			m_btnReg2D.Click += delegate { if (EventHandler2DReg != null) EventHandler2DReg(); };
			m_btnReg3D.Click += delegate { if (EventHandler3DReg != null) EventHandler3DReg(); };
			Controls.AddRange(new Control[] { m_btnReg2D, m_btnReg3D });
			y += 32;
			m_cbPhotos = AddCheck("Colour by Scanner's Photos", ref y);
			m_cbImprove = AddCheck("Improve Camera Position", ref y);
			Controls.Add(new Label() { Text = "Contrast", Left = 8, Top = y + 3, Width = 80 });
			// Contrast defaults to 0 and saturation to 1, both ranging from 0 to 10 in steps of
			// 0.1.
			m_udContrast = new NumericUpDown() { Left = 90, Top = y, Width = 60, DecimalPlaces = 2, Increment = 0.1m, Maximum = 10 };
			Controls.Add(new Label() { Text = "Saturation", Left = 160, Top = y + 3, Width = 70 });
			m_udSaturation = new NumericUpDown() { Left = 235, Top = y, Width = 60, DecimalPlaces = 2, Increment = 0.1m, Maximum = 10, Value = 1 };
			Controls.AddRange(new Control[] { m_udContrast, m_udSaturation });
			y += 28;
			m_cbTrMatr = AddCheck("Transform by Matrix", ref y);
			m_tbTrMatr = new TextBox() { Left = 8, Top = y, Width = 280 };
			m_btnTrMatr = new Button() { Text = "...", Left = 295, Top = y - 1, Width = 30 };
			m_btnTrMatr.Click += new EventHandler(m_btnTrMatr_Click);
			Controls.AddRange(new Control[] { m_tbTrMatr, m_btnTrMatr });
			AutoScroll = true;
			// Path2rpr is still null at this point, so the photo controls start disabled.
			CheckCameraControls();
		}

		private CheckBox AddCheck(string text, ref int y)
		{
			CheckBox cb = new CheckBox() { Text = text, Left = 8, Top = y, Width = 300 };
			Controls.Add(cb);
			y += 24;
			return cb;
		}

		#region the controls the program enables by its state
		public Button ResolutionBtn { get { return m_btnResol; } }
		public Control Reg2D { get { return m_btnReg2D; } }
		public Control Reg3D { get { return m_btnReg3D; } }
		public Control ForceExportCB { get { return m_cbForceExport; } }
		public Control ChangeFileExportBTN { get { return m_btnExport; } }
		public NumericUpDown PointsToView { get { return m_udPoints; } }
		public string ResolTBText { set { m_tbResol.Text = value; } }
		#endregion

		public bool AutoProcess
		{
			get { return m_cbAutoProcess.Checked; }
			set { m_cbAutoProcess.Checked = value; }
		}

		#region export
		public string ExportFile
		{
			get { return m_tbExport.Text; }
			set { m_tbExport.Text = value; }
		}

		public string ExportFileTBText
		{
			get { return m_tbExport.Text; }
		}

		public string ExportFormat
		{
			// Casts the selected item, which is null if no item is selected.
			get { return (string)m_cbFormat.SelectedItem; }
		}

		/// <summary>
		/// 1 exports points, 2 a mesh (as SingleScan.SavePoints takes it).
		/// </summary>
		public int ExportFormatType
		{
			get { return m_rbMesh.Checked ? 2 : 1; }
		}

		/// <summary>
		/// The export file of a scan: beside it, in the export format.
		/// </summary>
		public void ChangeExportName(string fn)
		{
			// A null name keeps the current export file. For example, with format ptx, scan\a.c3d
			// becomes scan\a.ptx.
			if (fn != null)
				ExportFile = Path.ChangeExtension(fn, ExportFormat);
		}

		/// <summary>
		/// A save dialog filter of the formats of the kind chosen, the current format first.
		/// </summary>
		public string ExportString()
		{
			// Example: with points and format pts, the result starts "PTS file (*.pts)|*.pts|PTX
			// file (*.ptx)|*.ptx|PTB file", followed by the remaining formats in list order,
			// leaving out pts.
			string s = Filter(ExportFormat);
			foreach (string f in m_rbMesh.Checked ? MeshFormats : PointFormats)
				if (f != ExportFormat)
					s += "|" + Filter(f);
			return s;
		}

		private static string Filter(string f)
		{
			// Each filter is a description and a pattern joined by "|", so a filter string has
			// descriptions at even indexes and patterns at odd ones.
			return string.Format("{0} file (*.{1})|*.{1}", f.ToUpper(), f);
		}

		/// <summary>
		/// The 1-based index of the filter whose pattern is the file's extension (1 if none is).
		/// </summary>
		public int ExportStringIdx(string filter, string fname)
		{
			// Patterns sit at odd indexes 1, 3, 5 and so on, so the pattern at i belongs to filter
			// i / 2 + 1: "*.pts" at index 1 gives 1, and at index 3 gives 2. A name without an
			// extension gives "*", which matches nothing, so the result is 1.
			string[] parts = filter.Split('|');
			string ext = "*" + Path.GetExtension(fname).ToLower();
			for (int i = 1; i < parts.Length; i += 2)
				if (parts[i] == ext)
					return i / 2 + 1;
			return 1;
		}

		private void FormatKindChanged(object sender, EventArgs e)
		{
			// Clearing leaves no selection, so setting index 0 fires FormatChanged, and the export
			// file takes the extension of the new kind's first format.
			m_cbFormat.Items.Clear();
			m_cbFormat.Items.AddRange(m_rbMesh.Checked ? MeshFormats : PointFormats);
			m_cbFormat.SelectedIndex = 0;
		}

		private void FormatChanged(object sender, EventArgs e)
		{
			// Only a named export file is renamed; for example, out.ptx becomes out.xyz when xyz
			// is chosen.
			if (!string.IsNullOrEmpty(ExportFile))
				ExportFile = Path.ChangeExtension(ExportFile, ExportFormat);
		}

		private void m_btnExport_Click(object sender, EventArgs e)
		{
			// The dialog opens in the export file's folder when that folder exists, with the file
			// name filled in; Cancel keeps the current name.
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = ExportString();
			dlg.FileName = Path.GetFileName(ExportFile);
			if (!string.IsNullOrEmpty(ExportFile) && Directory.Exists(Path.GetDirectoryName(ExportFile)))
				dlg.InitialDirectory = Path.GetDirectoryName(ExportFile);
			if (dlg.ShowDialog(this) == DialogResult.OK)
				ExportFile = dlg.FileName;
		}
		#endregion

		#region clouds written by processing and export
		public void SetPreviewCloudName(string fn, bool show)
		{
			m_previewCloud = fn;
		}

		public void SetExportCloudName(string fn)
		{
			m_exportCloud = fn;
		}

		/// <summary>
		/// Whether processing writes the preview cloud (the share of points to view).
		/// </summary>
		public bool CheckRalvivikView()
		{
			return m_cbView.Checked;
		}
		#endregion

		#region photos
		/// <summary>
		/// The parameter file that holds the scanner camera's calibration, when one does.
		/// </summary>
		public string Path2rpr
		{
			get { return m_path2rpr; }
			set { m_path2rpr = value; }
		}

		/// <summary>
		/// Colouring by photos is offered only with camera calibration at hand.
		/// </summary>
		public void CheckCameraControls()
		{
			// An empty or null path counts as no calibration. In that case photo colouring is also
			// unchecked, so ApplyPhotos is false, while Improve, contrast and saturation keep
			// their values but are disabled.
			bool cam = !string.IsNullOrEmpty(m_path2rpr);
			m_cbPhotos.Enabled = m_cbImprove.Enabled = m_udContrast.Enabled = m_udSaturation.Enabled = cam;
			if (!cam)
				m_cbPhotos.Checked = false;
		}

		public bool ApplyPhotos { get { return m_cbPhotos.Checked; } }
		public string CameraParams { get { return m_cameraParams; } }
		public bool CameraImprovePosition { get { return m_cbImprove.Checked; } }
		public double CameraContrast { get { return (double)m_udContrast.Value; } }
		public double CameraSaturation { get { return (double)m_udSaturation.Value; } }
		#endregion

		#region transformation matrix
		public bool UseTrMatr { get { return m_cbTrMatr.Checked; } }
		public string TrMatr { get { return m_tbTrMatr.Text; } }

		public void SetTranfName(string fn)
		{
			m_tbTrMatr.Text = fn;
			// A null name unchecks the matrix; any other name, even an empty one, checks it.
			m_cbTrMatr.Checked = fn != null;
		}

		private void m_btnTrMatr_Click(object sender, EventArgs e)
		{
			// Cancel keeps the current matrix; choosing a file fills in its name and checks the
			// box.
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Transformation (*.tra)|*.tra|All Files (*.*)|*.*";
			if (dlg.ShowDialog(this) == DialogResult.OK)
				SetTranfName(dlg.FileName);
		}
		#endregion

		public void SyncUp(ProjectParameters filters, IVParams processPrefs, IVParams scanPrefs)
		{
			IVParams p = processPrefs.GetSection("Processing");
			// Defaults for missing values: process after scan on, points, the current format, the
			// other switches off, contrast 0, saturation 1 and 10% of points. Stored values
			// outside the control ranges make NumericUpDown throw.
			m_cbAutoProcess.Checked = p.GetBool("AutoProcess", true);
			// Any stored kind other than "Points" checks Mesh, which fires the Points handler and
			// refills the format list before the format below is restored.
			m_rbMesh.Checked = p.GetString("ExportPointsOrMesh", "Points") != "Points";
			m_cbFormat.SelectedItem = p.GetString("ExportFormat", ExportFormat);
			m_cbView.Checked = p.GetBool("ShowInViewer", false);
			m_cbPhotos.Checked = p.GetBool("ApplyPhotos", false);
			m_cbImprove.Checked = p.GetBool("CameraImprovePosition", false);
			m_udContrast.Value = (decimal)p.GetDouble("CameraContrast", 0);
			m_udSaturation.Value = (decimal)p.GetDouble("CameraSaturation", 1);
			m_cbTrMatr.Checked = p.GetBool("UseTrMatr", false);
			m_tbTrMatr.Text = p.GetString("TrMatr", "");
			IVParams f = processPrefs.GetSection("Filters");
			m_cbForceExport.Checked = f.GetBool("PF_ForceExport", false);
			m_udPoints.Value = f.GetInt("PF_Points", 10);
			IVParams files = processPrefs.GetSection("FILENAME/SAVEAS");
			// The export file comes only from FILENAME/SAVEAS, and only when C3DFileName is
			// present; SyncDown never writes it back.
			if (files != null && files.Has("C3DFileName"))
				ExportFile = files.GetString("C3DFileName");
			// Runs last, so a loaded photo choice is cleared again when no calibration path is
			// set.
			CheckCameraControls();
		}

		public void SyncDown(ProjectParameters filters, IVParams processPrefs, IVParams scanPrefs)
		{
			IVParams p = processPrefs.GetSection("Processing");
			p.Set("AutoProcess", m_cbAutoProcess.Checked);
			// Writes "Mesh" or "Points", which SyncUp maps back to the radio buttons.
			p.Set("ExportPointsOrMesh", m_rbMesh.Checked ? "Mesh" : "Points");
			p.Set("ExportFormat", ExportFormat);
			p.Set("ShowInViewer", m_cbView.Checked);
			p.Set("ApplyPhotos", m_cbPhotos.Checked);
			p.Set("CameraImprovePosition", m_cbImprove.Checked);
			// Saved as doubles converted from the control's decimals; SyncUp converts them back to
			// decimal.
			p.Set("CameraContrast", CameraContrast);
			p.Set("CameraSaturation", CameraSaturation);
			p.Set("UseTrMatr", m_cbTrMatr.Checked);
			p.Set("TrMatr", m_tbTrMatr.Text);
			IVParams f = processPrefs.GetSection("Filters");
			f.Set("PF_ForceExport", m_cbForceExport.Checked);
			f.Set("PF_Points", (int)m_udPoints.Value);
		}
	}
}
