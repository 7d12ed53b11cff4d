using System.Collections.Generic;
using melvania.lib.HWEnv;

namespace melvania.lib.GUIInterfaces
{
  /// <summary>
  /// Keeps one MI per mesh in a Hashtable keyed by MI.Key.
  /// </summary>
  public class MLVInfoProvider : IMLVInfoProvider
  {
    /// <summary>
    /// Mechanism for argument passing
    /// </summary>
    protected System.Collections.Hashtable m_ht;
    /// <summary>
    /// Add an extra mesh information
    /// </summary>
    /// <param name="mi"></param>
    protected void addMI(MI mi)
    {
      // Hashtable.Add throws on a duplicate key.
      m_ht.Add(mi.Key, mi);
    }
    /// <summary>
    /// Retrive a mesh information by its name
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    protected MI getMI(string key)
    {
      // Returns null for an unknown key. The members below dereference the result, so an unknown
      // key throws there.
      return m_ht[key] as MI;

    }

    /// <summary>
    /// Customizable class for viewing meshes
    /// </summary>
    public MLVInfoProvider()
    {
      m_ht = new System.Collections.Hashtable();
    }

    /// <summary>
    /// Tabular header
    /// </summary>
    public virtual string[] DataColumns
    {
      get
      {
        return null;
      }
    }
    /// <summary>
    /// Tabular meshes
    /// </summary>
    public virtual string[] MeshKeys
    {
      get
      {
        int n = m_ht.Count;
        // Sorted with the default comparer; every key must be a string for the copy below.
        System.Collections.ArrayList keys = new System.Collections.ArrayList(m_ht.Keys);
        keys.Sort();
        string[] ar = new string[n];
        n = 0;
        foreach (string s in keys) ar[n++] = s;
        return ar;
      }
    }
    /// <summary>
    /// Statue accessoer
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public virtual MeshStatus GetStatus(string key)
    {
      return getMI(key).Status;
    }
    /// <summary>
    /// Mesh visibility
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public virtual bool IsVisible(string key)
    {
      return getMI(key).IsVisible;
    }
    /// <summary>
    /// To be substituted by a customized function
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public virtual string GetToolTip(string key)
    {
      MI mi = getMI(key);
      return mi.Name;
    }
    /// <summary>
    /// Mesh context menu handler
    /// </summary>
    /// <param name="keys"></param>
    /// <returns></returns>
    public virtual System.Windows.Forms.MenuItem[] OnContextMenu(params string[] keys)
    {
      return null;
    }
    /// <summary>
    /// Set a name set for special mesh-based renderings
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public virtual string[] OnSceneSubstitute(string key)
    {
      // Current name first, then four numbered names skipping it. For example, key "mesh-01" with
      // Name "mesh-01.001" gives .001, .000, .002, .003, .004.
      MI mi=getMI(key);
      string n0 = mi.Name;
      string[] ar = new string[5];
      ar[0]=n0;
      int ii=0;
      for(int i=1; i<ar.Length;  )
      {
          string name = key + "."+ ii.ToString("000");
          ii++;
          if(name==n0)
            continue;
          ar[i++]=name;
      }
      return ar;
    }

    /// <summary>
    /// Toggles visibility pr mesh and fires GUI
    /// </summary>
    public virtual bool UserChangeVisible(string key)
    {
      MI mi = getMI(key);
      return mi.IsVisible = !mi.IsVisible;
    }
    /// <summary>
    /// Sets visibility pr mesh and fires GUI
    /// </summary>
    public virtual bool UserSetVisible(string key, bool newVis)
    {
      MI mi = getMI(key);
      return mi.IsVisible = newVis;
    }
    /// <summary>
    /// Toggles status pr mesh and fires GUI
    /// </summary>
    /// <returns></returns>
    public virtual MeshStatus UserChangeStatus(string key)
    {
      // ideal status sequence: Excl->Fixed, Fixed->Movable, Movable->Excl, Unknown->Excl
      MI mi = getMI(key);
      // Any value outside the four cases becomes Unknown.
      MeshStatus ns = MeshStatus.Unknown;
      switch (mi.Status)
      {
        case MeshStatus.Fixed:
          ns = MeshStatus.Movable;
          break;
        case MeshStatus.Movable:
          ns = MeshStatus.Excluded;
          break;
        case MeshStatus.Excluded:
          ns = MeshStatus.Fixed;
          break;
        case MeshStatus.Unknown:
          ns = MeshStatus.Excluded;
          break;
      }
      return mi.Status = ns;
    }
    /// <summary>
    /// Sets status pr mesh and fires GUI
    /// </summary>
    /// <returns></returns>
    public virtual MeshStatus UserSetStatus(string key, MeshStatus newSta)
    {
      MI mi = getMI(key);
      MeshStatus ns = mi.Status;
      // Unknown is refused; the current status is left and returned.
      if (newSta == MeshStatus.Unknown)
        return ns;
      return mi.Status = newSta;
    }
    /// <summary>
    /// Removes one mesh and fires GUI
    /// </summary>
    /// <returns></returns>
    public virtual bool UserMeshRemove(string key)
    {
      // Removing a missing key does nothing; the result is always true.
      m_ht.Remove(key);
      return true;
    }
    /// <summary>
    /// Adds one mesh and fires GUI if "key!=string.empty"
    /// </summary>
    /// <returns></returns>
    public virtual string UserMeshAdd()
    {
      int n = m_ht.Count;
      string key;
      // The search starts at the current count. For example, keys mesh-00 and mesh-02 give count
      // 2; mesh-02 is taken, so the new key is mesh-03.
      for (; m_ht.ContainsKey(key = "mesh-" + n.ToString("00")); n++) ;
      // New meshes start hidden and excluded, with Name key + ".000".
      MI mi = new MI(key, false, MeshStatus.Excluded);
      mi.Name = key + ".000";
      addMI(mi);
      return key;
    }
    /// <summary>
    /// Change of scene
    /// </summary>
    /// <param name="key"></param>
    /// <param name="newName"></param>
    /// <returns></returns>
    public virtual bool UserSceneChange(string key, string newName)
    {
      // Accepts only names beginning with the key. For "mesh-01", both "mesh-01.002" and
      // "mesh-010" pass.
      if (newName.StartsWith(key))
      {
        MI mi = getMI(key);
        mi.Name = newName;
        return true;
      }
      return false;
    }


    /// <summary>
    /// Gui-SDK mesh information data structure
    /// </summary>
    public class MI
    {
      /// <summary>
      /// m_name stays null until Name is set.
      /// </summary>
      string m_key, m_name;
      /// <summary>
      /// To be used in derived classes
      /// </summary>
      protected bool m_bVis;
      MeshStatus m_sta;

      /// <summary>
      /// Set keys with default settings
      /// </summary>
      /// <param name="key"></param>
      public MI(string key)
        : this(key, false, MeshStatus.Unknown)
      {
      }
      /// <summary>
      /// Set keys with visibility settings and state
      /// </summary>
      /// <param name="key"></param>
      /// <param name="bVis"></param>
      public MI(string key, bool bVis, MeshStatus sta)
      {
        m_key = key;
        m_bVis = bVis;
        m_sta = sta;
      }

      /// <summary>
      ///Look up name 
      /// </summary>
      public string Key { get { return m_key; } }
      /// <summary>
      /// Substitute name
      /// </summary>
      public string Name
      {
        get { return m_name; }
        set { m_name = value; }
      }
      /// <summary>
      /// Default visible condition. Overload for different meaning
      /// </summary>
      public virtual bool IsVisible
      {
        get { return m_bVis; }
        set { m_bVis = value; }
      }
      /// <summary>
      /// Store the mesh state as to the GUI
      /// </summary>
      public MeshStatus Status
      {
        get { return m_sta; }
        set { m_sta = value; }
      }
    }
  }
}
