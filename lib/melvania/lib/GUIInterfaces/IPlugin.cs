/*
 * Declares a plugin that builds a UserControl and is given a log writer, a main form and,
 * optionally, parameters.
 */
using System.IO;
using System.Windows.Forms;
using melvania.lib.RSParm;

namespace melvania.lib.GUIInterfaces {

    public interface IPlugin {
        string Name { get; }
        string Caption { get; }
        UserControl CreateControl();

        TextWriter Log { get; set; }
        Form MainForm { get; set; }
	}

	public interface IPluginEx : IPlugin {
		IVParams Params { get; set; }
	}
}
