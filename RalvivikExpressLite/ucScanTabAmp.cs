using System.Windows.Forms;

namespace RalvivikExpressLite
{
	/// <summary>
	/// The head of the Scan tab: the scanner's state and the configuration scanned with, and the
	/// button that chooses another configuration.
	/// </summary>
	public class ucScanTabAmp : UserControl
	{
		private Label m_lbStatus, m_lbCfg;
		public Button m_btnCfg;

		public ucScanTabAmp()
		{
			m_lbStatus = new Label() { Left = 8, Top = 8, Width = 260, Text = "Scanner is Off" };
			Controls.Add(new Label() { Text = "Configuration", Left = 8, Top = 33, Width = 90 });
			m_lbCfg = new Label() { Left = 100, Top = 33, Width = 140 };
			m_btnCfg = new Button() { Text = "...", Left = 245, Top = 28, Width = 30 };
			Controls.AddRange(new Control[] { m_lbStatus, m_lbCfg, m_btnCfg });
		}

		public string ScannerStatus
		{
			set { m_lbStatus.Text = value; }
		}

		public string ScannerCfg
		{
			set { m_lbCfg.Text = value; }
		}
	}
}
