using System.Windows.Forms;
using melvania.lib.RSParm;

namespace melvania.lib.Winc
{
	/// <summary>
	/// Renderer options of the tool strips. UserColorTable.SetCus/SetPro/SetSys record here which
	/// renderer they installed.
	/// </summary>
	public class RendererOpt : Form
	{
		static ToolStripRenderMode ms_mode = ToolStripRenderMode.ManagerRenderMode;
		public static ToolStripRenderMode ManagerRenderMode
		{
			get { return ms_mode; }
			set { ms_mode = value; }
		}

		public static void SyncUp(IParams pars)
		{
			ms_mode = (ToolStripRenderMode)pars.GetInt("ToolStripRenderMode", (int)ms_mode);
		}

		public static void SyncDown(IParams pars)
		{
			pars.Set("ToolStripRenderMode", (int)ms_mode);
		}

		/// <summary>Draws the tool strips with the chosen renderer (a custom one is installed by UserColorTable).</summary>
		public static void Set()
		{
			if (ms_mode != ToolStripRenderMode.Custom && ms_mode != ToolStripRenderMode.ManagerRenderMode)
				ToolStripManager.RenderMode = (ToolStripManagerRenderMode)ms_mode;
		}
	}
}
