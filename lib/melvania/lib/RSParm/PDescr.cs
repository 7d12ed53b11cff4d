/*
 * Describes one named parameter and keeps a process-wide static registry of descriptors keyed by
 * name. Descriptors are built from deserialized XParmGroupT XML read from a file, a stream or an
 * embedded resource, and each gets a PTypeDescr made from its type item. Conversion, checking and
 * default lookups are all forwarded to that type descriptor. The first registration of a name
 * wins, and a shared Unknown descriptor covers names with no known type.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;

namespace melvania.lib.RSParm
{
  /// <summary>
  /// Класс, описывающий отдельный параметр
  /// </summary>
  public class PDescr
  {
    // class members

    protected PTypeDescr m_ptd;

    /// <summary>
    /// m_ptd is set only by RegisterPDescr and Unknown; instances made through the public
    /// constructors have none, so these forwards would throw NullReferenceException.
    /// </summary>
    public object ValueFromString( string s )
    {
      return m_ptd.ValueFromString( s );
    }
    public bool ValueCheck( object v )
    {
      return m_ptd.ValueCheck( v );
    }
    public string StringFromValue( object o )
    {
      return m_ptd.StringFromValue( o );
    }
    public bool HasDefault
    {
      get { return m_ptd.HasDefault; }
    }
    ///<summary> Значение (объект) принимаемое за значение по умолчанию </summary>
    public object Default
    {
      get { return m_ptd.Default; }
    }

    public PDescr()
    {
      m_name = null;
    }
    public PDescr(string name)
    {
      m_name = name;
    }
    public override string ToString()
    {
      return string.Format("#<{0} {1} {2}>", GetType().Name, Name, PTD);
    }

    private static System.Collections.Hashtable ms_ht =
         new System.Collections.Hashtable();

    private string m_name;
    ///<summary>Имя параметра</summary>
    public string Name
    {
      get { return m_name; }
      set { m_name = value; }
    }
    private string m_descr;
    ///<summary>Текст, описывающий параметр</summary>
    public string Description
    {
      get { return m_descr; }
    }
    private string m_render;
    ///<summary>"Подсказка"</summary>
    public string Render
    {
      get { return m_render; }
    }
    private string m_units;
    ///<summary>Единицы измерения</summary>
    public string Units
    {
      get { return m_units; }
    }

    public PTypeDescr PTD
    {
      get { return m_ptd; }
    }

    public static int RegisteredCount
    {
      get { return ms_ht.Count; }
    }

    /// <summary>
    /// Hashtable key order, not registration order, so callers iterating this, such as
    /// P3dProxy.Save, see an unspecified order.
    /// </summary>
    public static ICollection RegisteredNames
    {
      get { return ms_ht.Keys; }
    }

    public static PDescr ByName(string name)
    {
      return (PDescr)ms_ht[name];
    }

    public static void RegisteredRemoveAll()
    {
      ms_ht.Clear();
    }

    public static void RegisteredRemove(string name)
    {
      ms_ht.Remove(name);
    }

    public static void RegisterPDescr(XParmT xpt)
    {
      string name = xpt.name;
      // A duplicate name is ignored silently, so the first definition stays.
      if (ms_ht.ContainsKey (name))
        return;

      PTypeDescr ptd = PTypeDescr.FromXTypeT(xpt.Item);

      PDescr pd = new PDescr(name);
      pd.m_descr = xpt.Description;
      pd.m_render = xpt.Render;
      pd.m_units = xpt.Units;
      pd.m_ptd = ptd;
      ms_ht.Add(pd.Name, pd);
    }

    public static void ClearPDescr()
    {
      ms_ht.Clear ();
    }

    public static void RegisterFromXml(System.Xml.XmlReader xr)
    {
      XmlSerializer xmlSer = new XmlSerializer(typeof(XParmGroupT));
      XParmGroupT xmlPG = (XParmGroupT)xmlSer.Deserialize(xr);
      foreach (XParmT xptItem in xmlPG.Parm) {
        RegisterPDescr(xptItem);
      }
    }

    public static void RegisterFromXml(string fnm)
    {
      StreamReader sr = new StreamReader(fnm);
      XmlTextReader xml = new XmlTextReader(sr);
      RegisterFromXml(xml);
      xml.Close();
      sr.Close();
    }

    public static void RegisterFromResource(string resName)
    {
      RegisterFromResource(null, resName);
    }

    public static void RegisterFromResource(Assembly ra, string resName)
    {
      // A null assembly means this library's own assembly.
      if (null == ra)
        ra = typeof(PDescr).Assembly;

      Stream stm = resourceStream(ra, resName);
      if (null == stm)
        throw new Exception("resource not found: " + resName);

      Register(stm);
    }

    public static void Register(Stream stm)
    {
      XmlTextReader xtr = new XmlTextReader(stm);

      try {
        RegisterFromXml(xtr);
      } finally {
        xtr.Close();
      }
    }

    ///<summary>Общий описатель для параметров без известного типа
    /// (значение принимается как есть)
    /// </summary>
    public static PDescr Unknown
    {
      get {
        // Created lazily and shared; every name added through RegisterUnknown points at this one
        // instance, whose Name stays null unless set, and setting it affects all of them.
        if (null == ms_unkn) {
          ms_unkn = new PDescr();
          ms_unkn.m_ptd = new PTypeDescrAny();
        }
        return ms_unkn;
      }
    }
    public static void RegisterUnknown(string name)
    {
      // Unlike RegisterPDescr, Hashtable.Add throws ArgumentException when the name already
      // exists.
      ms_ht.Add(name, Unknown);
    }
    private static PDescr ms_unkn = null;
    private static Stream resourceStream(Assembly ra, string resName)
    {
      // Case-insensitive suffix match on a '.' boundary. "parms.xml" matches "Lib.Data.Parms.xml";
      // in "lib.myparms.xml", i is 5 but the nearest '.' at or before it is at 3, so that resource
      // is skipped. The first match in manifest order wins.
      resName = resName.ToLower();
      string[] res = ra.GetManifestResourceNames();
      // ищем в ресурсе возможные совпадения по окончанию строк,
      // окончание должно начинаться сразу после разделителя '.'
      foreach (string rn in res) {
        string lrn = rn.ToLower();
        if (lrn.EndsWith(resName)) {
          // проверка на границу
          if (lrn != resName) {
            int i = lrn.Length - resName.Length - 1; // длина разделителя
            int j = lrn.LastIndexOf('.', i);
            if (j != i)
              continue; // ближайший разделитель не соответствует длине
          }
          // по идее найдено окончание резнования
          // как нами ожидалось
          try {
            return ra.GetManifestResourceStream(rn);
          } catch (Exception e) {
            // A failure opening the stream ends the search with null, which RegisterFromResource
            // reports as "resource not found".
            melvania.lib.Gen.LogWin.TraceError(e);
            break;
          }
        }
      }
      return null;
    }
  }//class PDescr
}//namespace
