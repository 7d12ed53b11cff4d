/*
 * List row for a layer built from other layers. Each input string is a layer name, optionally
 * followed by two spaces and an operation. SetLayersAndOperations rebuilds the joined text, the
 * name list and the operation list together.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using melvania.lib.Gen;

namespace melvania.lib.Layers
{
  public class LayerItemX : LayerItem
  {
    private string m_str;
    private string[] m_strs;
    private ArrayList m_strL=new ArrayList();
    private ArrayList m_strO=new ArrayList();

    public LayerItemX(string sname, bool vis, string[] str, LayerTypeX attr, Color col) : base(sname, vis, attr, col)
    {
      SetLayersAndOperations(str);
    }

    [Description("LayersAndOperations")]
    public string LayersAndOperations {get {return m_str;}}

    [Browsable(false)]
    [Description("LayersAndOperations")]
    public string[] LayerAndOperations {get { return m_strs;}}


    [Browsable(false)]
    [Description("Layers")]
    public ArrayList Layers {get {return m_strL;}}

    /// <summary>
    /// Clears both lists first, so a call replaces the previous content rather than appending to
    /// it.
    /// </summary>
    public void SetLayersAndOperations(string[] str)
    {
      m_strL.Clear();
      m_strO.Clear();
      m_strs=str;
      m_str="";
      for (int i=0; i<str.Length; ++i)
      {
        string s=str[i];
        // Strings are joined with no separator, so the text keeps each string's own spacing.
        m_str+=s;
        int im=s.LastIndexOf("  ");
        // For "A  +", LastIndexOf gives 1, so the operation is "+" and the layer is "A". A string
        // without two spaces, or with them only at index 0, is kept whole and adds no operation,
        // so the two lists can differ in length.
        if (im>0)
        {
          string s1=s.Substring(im+2);
          m_strO.Add(s1);
          s=s.Substring(0,im);
        }
        m_strL.Add(s);
      }
    }

    [Description("LayerType")]
    public LayerTypeX LayerType { get { return (LayerTypeX)m_lt; } set { m_lt=value;}}


    /// <summary>
    /// Same as SetLayersAndOperations.
    /// </summary>
    public void Update(string[] str)
    {
      SetLayersAndOperations(str);
    }
  }
}
