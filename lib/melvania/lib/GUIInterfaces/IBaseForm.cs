/*
 * Declares a host form that shows status text, exposes its form, toolbar and panels, and accepts
 * inserted controls.
 */
using System.Windows.Forms;
using melvania.lib.HWEnv;

namespace melvania.lib.GUIInterfaces {

	public interface IBaseForm : IStatusText {
		bool IsMultyPanel { get; }
		Form Form { get; }
		ToolBar ToolBar { get; }
		Form AddPanel();
		void InsertControl(Control co);
	}
}
