/*
 * Finds plugin DLLs in the Plugin folder under the application's startup directory and loads them
 * by reflection. Each plugin is wired to the host log, main form and parameters, can add its
 * control as a tab, and is recorded in a static registry keyed by its Name. Update pushes new
 * parameters to every registered IPluginEx plugin. The registry is static, so every PluginManager
 * instance sees the same set of plugins.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.lib.GUIInterfaces;
using melvania.SdkEx.GUI;

namespace melvania.SdkEx.Processing
{
	// =========================================================
	// Managment Plugins Collections
	// =========================================================
	public class PluginManager
	{
		/// <summary>
		/// Holds the current parameters, so plugins loaded later receive the latest set passed to
		/// Update.
		/// </summary>
		IVParams m_ivpars;								
		/// <summary>
		/// Set MainForm and PlugTab before calling LoadPlugin; if PlugTab is null, no tab is
		/// created.
		/// </summary>
		public Form MainForm;							
    public TabControl PlugTab;               
		
		public PluginManager(IVParams pars)
		{
			m_ivpars = pars;
		}

		public void Update(IVParams pars)
		{
			m_ivpars = pars;
			foreach(string n in PluginRegistry.LoadedNames())
			{
				IPlugin plg = PluginRegistry.PluginMain(n);
				if (plg is IPluginEx)
					((IPluginEx)plg).Params = m_ivpars;
			}
		}

    public string PluginPath {
      get {
        return Path.Combine(Application.StartupPath, "Plugin");
      }
    }

    /// <summary>
    /// Returns file names without extension, which is the form LoadPlugin expects; a missing folder
    /// or any IO error gives an empty array.
    /// </summary>
    public string[] ListPlugins()
    {
      try
      {
        if(!Directory.Exists(PluginPath))
          return new string[0];
        string[] names = Directory.GetFiles(PluginPath, "*.dll");
        string[] res = new string[names.Length];
        for(int i=0; i<names.Length; i++)
        {
          res[i] = Path.GetFileNameWithoutExtension(names[i]);
        }
        return res;
      }
      catch
      {
        return new string[0];
      }
    }
		
     /// <summary>
     /// Read lazily from the executable's file version on the first LoadPlugin call and reused
     /// afterwards.
     /// </summary>
     Version appVersion;

     public void LoadPlugin(string name)
     {
       if (appVersion == null)
         appVersion = new Version(FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion);
       string pluginName = System.IO.Path.Combine(PluginPath, name + ".dll");
       try
       {
         FileVersionInfo PluginVersion = FileVersionInfo.GetVersionInfo(pluginName);
         Version appVersion2 = new Version(PluginVersion.FileVersion);
         // Only major and minor are compared, so 2.3.x against 2.4.x logs the message; loading
         // continues either way.
         if (appVersion2.Major != appVersion.Major || appVersion2.Minor != appVersion.Minor)  //manual check every 0.1 version. otherwise new version isn't loaded for 4 versions (plugins depend only on structure of params.dll)
           Env.WriteLine("{0} SL-plugin has improper version", name);
         Assembly prog = Assembly.LoadFile(pluginName);
         // The DLL must contain a type named name.name, so Foo.dll needs class Foo in namespace
         // Foo; CreateInstance returns null when that type is absent, and the check below reports
         // it.
         object obj = prog.CreateInstance(name+"."+name);
         IPlugin plugReference = obj as IPlugin;
         if(plugReference == null)
         {
           Env.WriteLine("{0} is not a SL-plugin", name);
           return;
         }
         //for plugin starting here self uses standart LogWindow. this call turns logging to RalvivikExpress
         plugReference.Log = LogWin.Default.LogEx;
         plugReference.MainForm = this.MainForm;
         if (plugReference is IPluginEx)
           ((IPluginEx)plugReference).Params = m_ivpars;
			  
         // The plugin's control fills a new tab captioned with its Caption; a plugin that returns
         // a null control gets no tab.
         if(PlugTab != null)
         {
            Control ctr = plugReference.CreateControl();
            if(ctr != null)
            {
              TabPage page = new TabPage();
              page.Text = plugReference.Caption;
              ctr.Dock = DockStyle.Fill;
              page.Controls.Add(ctr);
              PlugTab.TabPages.Add(page);
            }
         }
         // Registration is keyed by plugin.Name, not by file name, and a second plugin with the
         // same Name is rejected.
         if(!PluginRegistry.RegisterPlugin(plugReference))
         {
           Env.WriteLine("Plugin {0} is not loaded", plugReference.Name);
         }
       }
       catch(Exception x)
       {
        // Any failure while reading the version, loading the assembly or initializing the plugin
        // is logged here and is not rethrown.
        Env.WriteLine("Failed to load plugin {0} from path {1}", name, pluginName);
        Env.WriteLine("Catched error is: {0}", x.Message);
       }
    }
	}

  public sealed class PluginRegistry
  {
    /// <summary>
    /// Shared by all instances; maps each plugin Name to its IPlugin.
    /// </summary>
    static System.Collections.Hashtable m_PluginTable = new System.Collections.Hashtable();

    public PluginRegistry()
    {
    }

    public static bool IsLoaded(string name)
    {
      return m_PluginTable.Contains(name);
    }

    public static IPlugin PluginMain(string name)
    {
      // Returns null when the name has not been registered.
      return (IPlugin) m_PluginTable[name];
    }

    public static bool RegisterPlugin(IPlugin plugin)
    {
      if(IsLoaded(plugin.Name))
        return false;
      m_PluginTable.Add(plugin.Name, plugin);
      return true;
    }

    /// <summary>
    /// Returns a sorted copy of the keys, so callers iterating it are not affected by later
    /// registrations.
    /// </summary>
    public static string[] LoadedNames()
    {
      System.Collections.ICollection coll = m_PluginTable.Keys;
      string[] res = new string[coll.Count];
      coll.CopyTo(res, 0);
      Array.Sort(res);
      return res;
    }
  }
}
