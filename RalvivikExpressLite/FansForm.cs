/*
 * Dialog with a single Fans On checkbox. Init takes the fans' state object, and OK copies the
 * checkbox into it and writes it to the fans when the scanner is powered.
 */
using System.Windows.Forms;

namespace RalvivikExpressLite
{
	/// <summary>
	/// Scan Options / Fans "Modify...": switches the scanner's fans on or off.
	/// </summary>
	public class FansForm : Form
	{
		private FansState m_fs;
		private CheckBox m_cbOn;

		public FansForm()
		{
			m_cbOn = new CheckBox() { Text = "Fans On", Left = 10, Top = 10, Width = 150 };
			Button btOk = new Button() { Text = "OK", Left = 10, Top = 40, DialogResult = DialogResult.OK };
			Button btCancel = new Button() { Text = "Cancel", Left = 95, Top = 40, DialogResult = DialogResult.Cancel };
			// Init must run first, because this handler writes into the state object Init
			// received. When the scanner is unpowered, only that object changes.
			btOk.Click += delegate
			{
				m_fs.On = m_cbOn.Checked;
				if (melvania.SdkEx.Processing.ScannerSpherical.Powered)
					m_fs.Write();
			};
			Controls.AddRange(new Control[] { m_cbOn, btOk, btCancel });
			AcceptButton = btOk;
			CancelButton = btCancel;
			ClientSize = new System.Drawing.Size(180, 75);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Fans";
		}

		public void Init(FansState fs)
		{
			m_fs = fs;
			m_cbOn.Checked = fs.On;
		}
	}
}
