/*
 * List row for a layer colored by an MEDTParams. The color cell shows the model's MaxColor, and
 * assigning ColorModel updates that cell.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.Layers;
using melvania.lib.RSParm;
using norlania.lib.math;
using norlania.lib.system;
using norlania.lib.xml;

namespace melvania.lib.Layers
{
  public class LayerItemB : LayerItem
  {
    private MEDTParams m_edt;

    /// <summary>
    /// col.MaxColor is read before the body runs, so a null col throws NullReferenceException.
    /// </summary>
    public LayerItemB(string sname, bool vis, LayerTypeB attr, MEDTParams col) : base(sname,vis,attr,col.MaxColor)
    {
      m_edt=col;
      ListViewItem.ListViewSubItem comp=SubItems[4];
      comp.BackColor=m_edt.MaxColor;
    }

    [Description("LayerType")]
    public LayerTypeB LayerType { get { return (LayerTypeB)m_lt; }
      // Also rewrites the type text in cell 3 so the list shows the new type.
      set {m_lt=value;SubItems[3].Text=m_lt.ToString();}
    }

    /// <summary>
    /// Changes only the cell color; ColorModel.MaxColor is not updated.
    /// </summary>
    [Browsable(false)]
    [Description("LayerColor")]
    public new Color LayerColor {get {return SubItems[4].BackColor;} set{SubItems[4].BackColor=value;} }

    public MEDTParams ColorModel
    {
      get { return m_edt;}
      set
      {
        m_edt=value;
        SubItems[4].BackColor=m_edt.MaxColor;  
      }
    }
  }
}
