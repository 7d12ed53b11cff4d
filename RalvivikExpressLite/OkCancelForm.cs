using System.Windows.Forms;

namespace RalvivikExpressLite
{
	/// <summary>
	/// A dialog around a control the caller puts into PanelForControl, with OK and Cancel.
	/// </summary>
	public class OkCancelForm : Form
	{
		public Panel PanelForControl;

		public OkCancelForm()
		{
			PanelForControl = new Panel() { Dock = DockStyle.Fill };
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
			Button btCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button btOk = new Button() { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.AddRange(new Control[] { btCancel, btOk });
			Controls.Add(PanelForControl);
			Controls.Add(buttons);
			AcceptButton = btOk;
			CancelButton = btCancel;
			StartPosition = FormStartPosition.CenterParent;
		}
	}
}
