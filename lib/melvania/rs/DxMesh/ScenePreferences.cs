/*
 * Scene preferences whose file path is the name given to the constructor. Load merges that file's
 * parameters into m_spars only if the file exists.
 */
using System.IO;
using System.Windows.Forms;
using melvania.lib.Winc;
using melvania.lib.RSParm;

namespace melvania.rs.DxMesh
{
  public class ScenePreferences : Preferences
  {
    string m_Name;

    public ScenePreferences(string name):base(typeof(ScenePreferences),"ScenePrefDescr.xml")
    {
      m_Name = name;
      m_spars.SubSections.NAdd("DxScene",null);
    }
    public bool Load()
    {
      // A missing file is not an error: Load returns false and adds nothing.
      if(File.Exists(this.PreferencesFilePath))
      {
        // private Preferences!
        RootVParams fs = new RootVParams();
        fs.Load(this.PreferencesFilePath);
        m_spars.Add(fs);
        return true;
      }
      return false;
    }
    public override string PreferencesFilePath
    {
      get { return m_Name; }
    }
  }
}
