/*
 * List row for a layer typed by LayerTypeE; setting LayerType also rewrites the type text in cell
 * 3.
 */
using System.Drawing;
using System.ComponentModel;

namespace melvania.lib.Layers
{
  public class LayerItemE : LayerItem
  {
    public LayerItemE(string sname, bool vis, LayerTypeE attr, Color col) : base(sname,vis,attr,col)
    {
    }

    [Description("LayerType")]
    public LayerTypeE LayerType { get { return (LayerTypeE)m_lt; }
      set {m_lt=value;SubItems[3].Text=m_lt.ToString();}
    }
  }
}
