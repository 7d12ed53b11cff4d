using System.IO;
using System.Windows.Forms;
using melvania.lib.RSParm;

namespace melvania.lib.Winc
{
	/// <summary>
	/// Renderer options of the tool strips. UserColorTable.SetCus/SetPro/SetSys record here which
	/// renderer they installed. The custom colours go with the mode into a colour table file; as a
	/// dialog (System Options) it chooses the mode.
	/// </summary>
	public class RendererOpt : Form
	{
		static ToolStripRenderMode ms_mode = ToolStripRenderMode.ManagerRenderMode;
		public static ToolStripRenderMode ManagerRenderMode
		{
			get { return ms_mode; }
			set { ms_mode = value; }
		}

		private ComboBox m_cbMode;

		public RendererOpt()
		{
			m_cbMode = new ComboBox() { Left = 10, Top = 10, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
			m_cbMode.Items.AddRange(new object[] { ToolStripRenderMode.Professional, ToolStripRenderMode.System, ToolStripRenderMode.ManagerRenderMode });
			m_cbMode.SelectedItem = ms_mode;
			Button btOk = new Button() { Text = "OK", Left = 10, Top = 45, DialogResult = DialogResult.OK };
			Button btCancel = new Button() { Text = "Cancel", Left = 135, Top = 45, DialogResult = DialogResult.Cancel };
			btOk.Click += delegate
			{
				if (m_cbMode.SelectedItem != null)
					ms_mode = (ToolStripRenderMode)m_cbMode.SelectedItem;
				Set();
			};
			Controls.AddRange(new Control[] { m_cbMode, btOk, btCancel });
			AcceptButton = btOk;
			CancelButton = btCancel;
			ClientSize = new System.Drawing.Size(220, 80);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			Text = "System Options";
		}

		public static void SyncUp(IParams pars)
		{
			ms_mode = (ToolStripRenderMode)pars.GetInt("ToolStripRenderMode", (int)ms_mode);
		}

		/// <summary>
		/// With the custom colours read from a colour table.
		/// </summary>
		public static void SyncUp(IParams pars, Stream colors)
		{
			SyncUp(pars);
			UserColorTable.Load(colors);
		}

		public static void SyncDown(IParams pars)
		{
			pars.Set("ToolStripRenderMode", (int)ms_mode);
		}

		public static void SyncDown(IParams pars, string colorsFile)
		{
			SyncDown(pars);
			UserColorTable.Save(colorsFile);
		}

		/// <summary>Draws the tool strips with the chosen renderer (a custom one is installed by UserColorTable).</summary>
		public static void Set()
		{
			if (ms_mode != ToolStripRenderMode.Custom && ms_mode != ToolStripRenderMode.ManagerRenderMode)
				ToolStripManager.RenderMode = (ToolStripManagerRenderMode)ms_mode;
		}
	}
}
