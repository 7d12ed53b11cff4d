/*
 * Edits four processing angles and a trim type held in the preferences. SyncUp loads the controls
 * from the preferences and SyncDown writes them back into the "Processing" section. Each row is
 * laid out 30 pixels below the last. ScanFileName and RayParams are only stored here.
 */
using System;
using System.Windows.Forms;
using melvania.lib.RelPRV;
using melvania.lib.RSParm;

namespace melvania.SdkEx.GUI
{
	/// <summary>
	/// The angles of the scan that processing keeps (the Filtering tab): the pan sector, the
	/// elevation limits of the front half and which halves are trimmed ("Processing" section of
	/// the preferences). ScanFileName and RayParams name the scan the angles apply to.
	/// </summary>
	public class ucProcAngles : UserControl
	{
		private NumericUpDown m_udFrom, m_udTo, m_udLow, m_udHigh;
		private ComboBox m_cbTrim;
		private string m_scanfn;
		private IDeflectionInfo m_rays;

		public ucProcAngles()
		{
			GroupBox gb = new GroupBox() { Text = "Processing Angles", Dock = DockStyle.Fill };
			// The row sets the vertical place: Top is 25 + row * 30, and the label sits 3 pixels
			// lower. The Trim row reuses the same formula with row 4. Pan To reaches 720, so a
			// sector past a full turn, e.g. 300 to 420, can be entered.
			m_udFrom = AddAngle(gb, "Pan From", 0, -360, 360);
			m_udTo = AddAngle(gb, "Pan To", 1, -360, 720);
			m_udLow = AddAngle(gb, "Low Front Angle", 2, -90, 90);
			m_udHigh = AddAngle(gb, "High Front Angle", 3, -90, 90);
			gb.Controls.Add(new Label() { Text = "Trim", Left = 10, Top = 28 + 4 * 30, Width = 130 });
			m_cbTrim = new ComboBox() { Left = 150, Top = 25 + 4 * 30, Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };
			m_cbTrim.Items.AddRange(new object[] { "Base", "Front", "Back" });
			gb.Controls.Add(m_cbTrim);
			Controls.Add(gb);
		}

		private static NumericUpDown AddAngle(GroupBox gb, string text, int row, int min, int max)
		{
			gb.Controls.Add(new Label() { Text = text, Left = 10, Top = 28 + row * 30, Width = 130 });
			NumericUpDown ud = new NumericUpDown() { Left = 150, Top = 25 + row * 30, Width = 100, Minimum = min, Maximum = max, DecimalPlaces = 1 };
			gb.Controls.Add(ud);
			return ud;
		}

		public string ScanFileName
		{
			get { return m_scanfn; }
			set { m_scanfn = value; }
		}

		public IDeflectionInfo RayParams
		{
			get { return m_rays; }
			set { m_rays = value; }
		}

		public void SyncUp(IVParams PrefPars)
		{
			// Each preference must be a boxed double, or the cast throws InvalidCastException. A
			// value outside the control's Minimum and Maximum makes NumericUpDown.Value throw
			// ArgumentOutOfRangeException.
			m_udFrom.Value = (decimal)(double)PrefPars["Processing/StartAngle"];
			m_udTo.Value = (decimal)(double)PrefPars["Processing/EndAngle"];
			m_udLow.Value = (decimal)(double)PrefPars["Processing/LowFrontAngle"];
			m_udHigh.Value = (decimal)(double)PrefPars["Processing/HighFrontAngle"];
			m_cbTrim.SelectedItem = PrefPars["Processing/TrimType"] as string;
		}

		public void SyncDown(IVParams PrefPars)
		{
			IVParams sec = PrefPars.GetSection("Processing");
			sec.Set("StartAngle", (double)m_udFrom.Value);
			sec.Set("EndAngle", (double)m_udTo.Value);
			sec.Set("LowFrontAngle", (double)m_udLow.Value);
			sec.Set("HighFrontAngle", (double)m_udHigh.Value);
			// TrimType is written only when an item is selected, so an empty selection keeps the
			// stored value.
			if (m_cbTrim.SelectedItem != null)
				sec.Set("TrimType", (string)m_cbTrim.SelectedItem);
		}
	}
}
