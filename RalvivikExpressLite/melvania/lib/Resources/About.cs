/*
 * About window showing a version line, a text below it set through LabelText, and an OK button.
 * The caption becomes the window title.
 */
using System.Windows.Forms;

namespace melvania.lib.Resources
{
	/// <summary>
	/// The Help / About window: the program's name and version and a text under them.
	/// </summary>
	public class About : Form
	{
		private Label m_text;

		public About(string caption, string version)
		{
			Text = caption;
			Label ver = new Label() { Text = version, Left = 10, Top = 10, Width = 320 };
			m_text = new Label() { Left = 10, Top = 35, Width = 320, Height = 60 };
			Button btOk = new Button() { Text = "OK", Left = 255, Top = 100, DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { ver, m_text, btOk });
			// One button serves as both accept and cancel button, so Enter and Escape both close
			// the window with OK.
			AcceptButton = CancelButton = btOk;
			ClientSize = new System.Drawing.Size(340, 135);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		public string LabelText
		{
			get { return m_text.Text; }
			set { m_text.Text = value; }
		}
	}
}
