/*
 * List row for a layer with a numeric parameter. The parameter replaces the base placeholder in
 * cell 2, and LayerParameter keeps the field and that text in step.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.lib.Layers
{
  public class LayerItemP : LayerItem
  {
    private double m_lp;

    public LayerItemP(string sname, bool vis, double par, LayerTypeR attr, Color col) : base(sname,vis,attr,col)
    {
      ListViewItem.ListViewSubItem comp=SubItems[2];
      // Uses the current culture's number format, so 0.5 may appear as "0,5".
      comp.Text=par.ToString();
      m_lp=par;
    }

    [Description("LayerType")]
    public LayerTypeR LayerType { get { return (LayerTypeR)m_lt; }
      set {m_lt=value;SubItems[3].Text=m_lt.ToString();}
    }

    [Description("LayerParameter")]
    public double LayerParameter {get {return m_lp;} set {m_lp=value;SubItems[2].Text=m_lp.ToString();}}
  }
}
