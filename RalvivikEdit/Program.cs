using System;
using System.Windows.Forms;
using melvania.lib.RSParm;
using melvania.lib.Winc;
using melvania.rs.DxMesh;

namespace RalvivikEdit
{
	static class Program
	{
		/// <summary>
		/// Opens the RalvivikEdit window (its settings start empty, in the sections the window reads);
		/// files named on the command line are opened in it.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			PDescr.RegisterFromResource(typeof(DxEditMain).Assembly, "PrefDescr.xml");
			RootVParams prefs = new RootVParams();
			prefs.SubSections.NAdd("DxEdit", null);
			prefs.SubSections.NAdd("DxControl", null);
			prefs.GetSection("DxControl").SubSections.NAdd("3DTabWindow", null);
			prefs.GetSection("DxControl/3DTabWindow").Set("WindowWidth", 270);
			Preferences.Prefs = prefs;
			DxEditMain form = new DxEditMain();
			if (args.Length > 0)
				form.Shown += delegate { form.addfiles(args); };
			Application.Run(form);
		}
	}
}
