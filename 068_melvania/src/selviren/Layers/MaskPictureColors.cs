/*
 * Table of colors by name, backed by a Hashtable. Unknown names get a semi-transparent red
 * fallback with alpha 0x5c, and the default entry is whichever key enumeration yields first.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.Layers;
using melvania.lib.RSParm;
using norlania.lib.math;
using norlania.lib.system;
using norlania.lib.xml;
using melvania.lib;
using melvania.lib.HWEnv;
using melvania.sc.ScanLib;

namespace melvania.lib.Layers
{
  public class MaskPictureColors
  {
    public MaskPictureColors() { }
    private Hashtable m_h = new Hashtable();


    public Color GetColor(string key)
    {
      if (m_h.ContainsKey(key)) return (Color) m_h[key];
      return Color.FromArgb(0x5c, 255, 0, 0); 
    }

    public void PutColor(string key, Color val)
    {
      // Hashtable.Add throws ArgumentException if the key is already present, so each name can be
      // stored only once.
      m_h.Add(key,val);
    }

    /// <summary>
    /// On an empty table DefaultKey returns null, and the Hashtable indexer throws
    /// ArgumentNullException for a null key.
    /// </summary>
    public Color DefaultColor() { return (Color)m_h[DefaultKey()]; }

    public virtual string DefaultKey()
    {
      // Hashtable enumeration order is not insertion order, so the first key returned is not
      // necessarily the first one added.
      foreach (string key in m_h.Keys) return key; 
      return null; 
    }


    public string[] Keys()
    {
      string[] res=new string[m_h.Keys.Count];
      int i=0;
      foreach (string key in m_h.Keys) res[i++]=key;
      return res;
    }

    public bool ContainsKey(string name) { return m_h.ContainsKey(name); }
  }
}
