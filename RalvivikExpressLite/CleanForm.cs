/*
 * Dialog with one checkbox for each kind of file the delete command removes. Delete closes it with
 * OK, and the caller reads the five flags to decide what to remove. No box is checked when the
 * dialog opens, so OK without a choice yields five false flags.
 */
using System.Windows.Forms;

namespace RalvivikExpressLite
{
	/// <summary>
	/// Which of the program's files "Delete all preference settings..." removes: the scans, the
	/// registered parameter files, the logs and the user profiles.
	/// </summary>
	public class CleanForm : Form
	{
		/// <summary>
		/// C3D files, registered scanner parameters, logs, user profiles and preferences, in that
		/// order on the form.
		/// </summary>
		private CheckBox m_cbC3D, m_cbRegistry, m_cbLog, m_cbCfg, m_cbSE;

		public CleanForm()
		{
			m_cbC3D = new CheckBox() { Text = "C3D Files", Left = 10, Top = 10, Width = 250 };
			m_cbRegistry = new CheckBox() { Text = "Registered Scanner Parameters", Left = 10, Top = 35, Width = 250 };
			m_cbLog = new CheckBox() { Text = "Log Files", Left = 10, Top = 60, Width = 250 };
			m_cbCfg = new CheckBox() { Text = "User Profiles", Left = 10, Top = 85, Width = 250 };
			m_cbSE = new CheckBox() { Text = "Preferences (reset to factory defaults)", Left = 10, Top = 110, Width = 250 };
			Button btOk = new Button() { Text = "Delete", Left = 10, Top = 145, DialogResult = DialogResult.OK };
			Button btCancel = new Button() { Text = "Cancel", Left = 180, Top = 145, DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { m_cbC3D, m_cbRegistry, m_cbLog, m_cbCfg, m_cbSE, btOk, btCancel });
			AcceptButton = btOk;
			CancelButton = btCancel;
			ClientSize = new System.Drawing.Size(270, 180);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Delete Preference Settings";
		}

		/// <summary>
		/// Each flag reads its checkbox when it is called, so read them after ShowDialog returns
		/// OK.
		/// </summary>
		public bool C3DFiles { get { return m_cbC3D.Checked; } }
		public bool Registry { get { return m_cbRegistry.Checked; } }
		public bool Log { get { return m_cbLog.Checked; } }
		public bool Cfg { get { return m_cbCfg.Checked; } }
		public bool SE { get { return m_cbSE.Checked; } }
	}
}
