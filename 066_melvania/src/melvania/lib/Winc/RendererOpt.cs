using System.Windows.Forms;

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
	}
}
