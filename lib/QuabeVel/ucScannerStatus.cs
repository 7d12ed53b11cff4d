using System.Windows.Forms;

namespace QuabeVel
{
    /// <summary>
    /// One line in the Scan tab's info box telling the scanner's state, e.g. "Scanner 5010 is On".
    /// </summary>
    public class ucScannerStatus : UserControl
    {
        Label m_label = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };

        public ucScannerStatus()
        {
            Controls.Add(m_label);
        }

        public string ScannerStatus
        {
            set { m_label.Text = "Scanner " + value; }
        }
    }
}
