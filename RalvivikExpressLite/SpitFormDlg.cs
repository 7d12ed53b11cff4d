/*
 * Dialog for splitting an output file. The caller sets FileName, which is shown read-only, and may
 * set Prefix; after OK it reads Prefix and NumPts, the points per part in millions.
 */
using System.Windows.Forms;

namespace RalvivikExpressLite
{
	/// <summary>
	/// "Split Output File...": the file to split, the prefix of the parts and the points of a
	/// part in millions.
	/// </summary>
	public class SpitFormDlg : Form
	{
		private TextBox m_tbFile, m_tbPrefix;
		private NumericUpDown m_udNumPts;

		public SpitFormDlg()
		{
			Controls.Add(new Label() { Text = "File", Left = 10, Top = 13, Width = 80 });
			m_tbFile = new TextBox() { Left = 100, Top = 10, Width = 250, ReadOnly = true };
			Controls.Add(new Label() { Text = "Prefix", Left = 10, Top = 43, Width = 80 });
			m_tbPrefix = new TextBox() { Left = 100, Top = 40, Width = 250 };
			Controls.Add(new Label() { Text = "Points, millions", Left = 10, Top = 73, Width = 90 });
			// The top value still fits an int once multiplied out: 2147 million is 2,147,000,000,
			// below 2,147,483,647, while 2148 million would not fit.
			m_udNumPts = new NumericUpDown() { Left = 100, Top = 70, Width = 80, Minimum = 1, Maximum = 2147, Value = 10 };
			Button btOk = new Button() { Text = "OK", Left = 100, Top = 105, DialogResult = DialogResult.OK };
			Button btCancel = new Button() { Text = "Cancel", Left = 275, Top = 105, DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { m_tbFile, m_tbPrefix, m_udNumPts, btOk, btCancel });
			AcceptButton = btOk;
			CancelButton = btCancel;
			ClientSize = new System.Drawing.Size(360, 140);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Split Output File";
		}

		public string FileName { get { return m_tbFile.Text; } set { m_tbFile.Text = value; } }
		public string Prefix { get { return m_tbPrefix.Text; } set { m_tbPrefix.Text = value; } }
		/// <summary>
		/// The count in millions as entered, 10 by default.
		/// </summary>
		public int NumPts { get { return (int)m_udNumPts.Value; } }
	}
}
