using System.Reflection;
using System.Windows.Forms;

namespace melvania.lib.Resources
{
	/// <summary>The About box of a program: its name and version.</summary>
	public class About : Form
	{
		public About(string program)
		{
			Text = "About " + program;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new System.Drawing.Size(280, 90);
			// GetEntryAssembly can return null; the ?. then leaves the version text empty instead
			// of throwing.
			Controls.Add(new Label { Text = program + "\nVersion " + Assembly.GetEntryAssembly()?.GetName().Version, Left = 12, Top = 12, Width = 256, Height = 40 });
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 100, Top = 56 };
			Controls.Add(ok);
			// With DialogResult.OK on the button, Enter closes the dialog when it is shown
			// modally.
			AcceptButton = ok;
		}
	}
}
