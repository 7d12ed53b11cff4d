/*
 * Shows a dialog with the resolution calculator filled from the scan parameters by SyncUp. OK
 * calls SyncDown before its dialog result closes the form, while Cancel closes without it.
 */
using System.Windows.Forms;
using melvania.SdkEx.GUI;
using melvania.SdkEx.Processing;

namespace RalvivikExpressLite
{
	/// <summary>
	/// The picture resolution of processing (Processing Modes "..."): the resolution calculator on
	/// the scan settings, taken into them on OK.
	/// </summary>
	public class ViResolForm : Form
	{
		private ucResCalculator m_calc;

		public ViResolForm(GUIScanParameters pars)
		{
			m_calc = new ucResCalculator(pars) { Dock = DockStyle.Fill };
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
			Button btCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button btOk = new Button() { Text = "OK", DialogResult = DialogResult.OK };
			// Cancel has no handler, so closing with it leaves the parameters untouched.
			btOk.Click += delegate { m_calc.SyncDown(); };
			buttons.Controls.AddRange(new Control[] { btCancel, btOk });
			// m_calc is added before the button strip so the strip docks first and Fill takes only
			// the space above it.
			Controls.Add(m_calc);
			Controls.Add(buttons);
			AcceptButton = btOk;
			CancelButton = btCancel;
			ClientSize = new System.Drawing.Size(m_calc.Width, m_calc.Height + 34);
			StartPosition = FormStartPosition.CenterParent;
			Text = "Resolution";
			m_calc.SyncUp();
		}
	}
}
