/*
 * Base ListView row for a layer. Cell 0 holds the name, 1 the visibility as text, 2 a placeholder,
 * 3 the attribute text and 4 an empty cell colored with the layer color. Subclasses read and write
 * these cells by index. Many inherited ListViewItem members are hidden with new and marked not
 * browsable, so a property grid shows mainly the layer properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.lib.Layers
{
  public abstract class LayerItem : ListViewItem
  {

    /// <summary>
    /// Layer type object; each subclass casts it to its own type enum.
    /// </summary>
    protected object m_lt;
    protected string m_name;


    public LayerItem(string sname, bool vis, object attr, Color col) : base(sname)
    {
      m_name=sname;
      m_lt=attr;
      // Must be false, or the row style overrides the per-cell BackColor that shows the layer
      // color in cell 4.
      this.UseItemStyleForSubItems=false;
      SubItems.Add(vis.ToString());
      SubItems.Add("-");
      SubItems.Add(attr.ToString());
      SubItems.Add("");
      // Index 4 is the last of four added cells, after the item text at index 0.
      ListViewItem.ListViewSubItem comp=SubItems[4];
      comp.BackColor=col;
    }


    [Description("LayerColor")]
    [Browsable(false)]
    public string Name  {get {return m_name;}}

    [Browsable(true)]
    [Description("LayerColor")]
    public Color LayerColor {get {return SubItems[4].BackColor;} set{SubItems[4].BackColor=value;} }

    [Browsable(true)]
    [Description("LayerVisibility")]
    public bool LayerVisibility {get {return Boolean.Parse(SubItems[1].Text);} set {SubItems[1].Text=value.ToString();}  }

    /// <summary>
    /// These new members only hide the base ones when accessed through a LayerItem-typed reference;
    /// through ListViewItem the base members are used.
    /// </summary>
    [Category("Misc")]
    [Description("BackColor")]
    [Browsable(false)]
    public new Color BackColor
    {
      get { return base.BackColor; }
      set { base.BackColor = value; }
    }

    [Category("Misc")]
    [Description("Checked")]
    [Browsable(false)]
    public new bool Checked
    {
      get { return base.Checked;}
      set {base.Checked =value;}
    }

    [Category("Data")]
    [Description("Checked")]
    [Browsable(false)]
    public new ListViewItem.ListViewSubItemCollection SubItems {get {return base.SubItems;}}
    
    [Category("Data")]
    [Description("Checked")]
    [Browsable(false)]
    public new Font Font {get {return base.Font;} set { base.Font=value;}}

    [Category("Data")]
    [Description("Tag")]
    [Browsable(false)]
    public new Object Tag {get {return base.Tag;} set {base.Tag =value;}}

    [Category("Misc")]
    [Description("ForeColor")]
    [Browsable(false)]
    public new Color ForeColor{get {return base.ForeColor;} set {base.ForeColor =value;}}

    [Category("Misc")]
    [Description("ImageIndex")]
    [Browsable(false)]
    public new int ImageIndex {get {return base.ImageIndex;} set {base.ImageIndex =value;}}

    [Category("Misc")]
    [Description("StateImageIndex")]
    [Browsable(false)]
    public new int StateImageIndex {get {return base.StateImageIndex ;} set {base.StateImageIndex =value;}}

    [Category("Misc")]
    [Description("Text")]
    [Browsable(false)]
    public new string Text {get {return base.Text;} set { base.Text=value;}}

    [Category("Misc")]
    [Description("Text")]
    [Browsable(false)]
    public new bool UseItemStyleForSubItems {get {return base.UseItemStyleForSubItems;} set {base.UseItemStyleForSubItems =value;}}
  }
}
