/*
 * Defines list-view rows that each show one layer in five cells: name, visibility, a parameter,
 * the layer type and a color swatch. The abstract LayerItem fills those cells in its constructor,
 * and every subclass reads and writes them by fixed index, so that cell order binds the
 * constructor to all properties. LayerItemB ties the swatch to a MEDTParams, LayerItemP shows a
 * numeric parameter, and LayerItemX splits strings into layer and operation lists. LayerItemTst
 * loads preferences from embedded XML into a ucLayers control on a modal form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace melvania.lib.Layers
{

 public enum LayerTypeB
 {
  BN,BA
 }

 public enum LayerTypeE 
 {
  E,A
 }
 public  enum LayerTypeR { M,} 

 public enum LayerTypeX { X,}

 public abstract class LayerItem : ListViewItem 
 { 
  protected object m_lt;
  protected string m_name;

  /// <summary>
  /// Cell 0 is the item text itself, so the added cells land at 1 visibility, 2 parameter
  /// placeholder, 3 type and 4 swatch. The swatch keeps its own color only because
  /// UseItemStyleForSubItems is switched off.
  /// </summary>
  public LayerItem(string sname,bool vis,object attr,Color col):base(sname)
  {
   m_name=sname;
   m_lt=attr;
   UseItemStyleForSubItems=false;
   this.SubItems.Add(vis.ToString());
   this.SubItems.Add("-");
   this.SubItems.Add(attr.ToString());
   this.SubItems.Add("");
   ListViewItem.ListViewSubItem lvsi = this.SubItems[4];
   lvsi.BackColor=col;
  }

  [DescriptionAttribute("LayerColor"),BrowsableAttribute(false)]
   public string Name { get { return m_name; } }

  [DescriptionAttribute("LayerColor"),BrowsableAttribute(true)]
   public Color LayerColor
   {
    get{ return SubItems[4].BackColor; }
	set{ SubItems[4].BackColor=value; }
   }
  [DescriptionAttribute("LayerVisibility"),BrowsableAttribute(true)]
   public bool LayerVisibility
   {
    // bool.Parse throws unless the cell holds text such as True or False, which the constructor
    // and the setter produce through bool.ToString.
    get{ return bool.Parse(SubItems[1].Text); }
	set{ SubItems[1].Text=value.ToString(); }
   }




  // Base implementation
  [CategoryAttribute("Misc"),DescriptionAttribute("BackColor"),BrowsableAttribute(false)] 
   public new  Color BackColor { get { return base.BackColor; } set { base.BackColor=value; } }
  /// <summary>
  /// Like BackColor above, these re-declarations only forward to the base members, and
  /// Browsable(false) keeps them out of a property grid, leaving the layer properties visible.
  /// </summary>
  [CategoryAttribute("Misc"),DescriptionAttribute("Checked"),BrowsableAttribute(false)] 
   public new  bool Checked { get { return base.Checked; } set { base.Checked=value; } }
  [CategoryAttribute("Data"),DescriptionAttribute("Checked"),BrowsableAttribute(false)] 
   public new ListViewItem.ListViewSubItemCollection SubItems { get { return base.SubItems; } }
  [CategoryAttribute("Data"),DescriptionAttribute("Checked"),BrowsableAttribute(false)] 
   public new  Font Font { get { return base.Font; } set { base.Font=value; } }
  [CategoryAttribute("Data"),DescriptionAttribute("Tag"),BrowsableAttribute(false)] 
   public new object Tag { get { return base.Tag; } set { base.Tag=value; } }
  [CategoryAttribute("Misc"),DescriptionAttribute("ForeColor"),BrowsableAttribute(false)] 
   public new Color ForeColor { get { return base.ForeColor; } set { base.ForeColor=value; } }
  [CategoryAttribute("Misc"),DescriptionAttribute("ImageIndex"),BrowsableAttribute(false)] 
   public new int ImageIndex { get { return base.ImageIndex; } set { base.ImageIndex=value; } }
  [CategoryAttribute("Misc"),DescriptionAttribute("StateImageIndex"),BrowsableAttribute(false)] 
   public new int StateImageIndex { get { return base.StateImageIndex; } set { base.StateImageIndex=value; } }
  [CategoryAttribute("Misc"),DescriptionAttribute("Text"),BrowsableAttribute(false)] 
   public new string Text { get { return base.Text; } set { base.Text=value; } }
  [CategoryAttribute("Misc"),DescriptionAttribute("Text"),BrowsableAttribute(false)] 
   public new bool UseItemStyleForSubItems { get { return base.UseItemStyleForSubItems; } set { base.UseItemStyleForSubItems=value; } }


 }

 public class LayerItemB : LayerItem 
 { 
  private MEDTParams m_edt;

  /// <summary>
  /// The MEDTParams is held by reference, and the swatch shows its MaxColor, so later edits to that
  /// object reach the row only when ColorModel is assigned again.
  /// </summary>
  public LayerItemB(string sname,bool vis,LayerTypeB attr, MEDTParams col):base(sname,vis,attr,col.MaxColor)
  {
   m_edt=col;
   ListViewItem.ListViewSubItem lvsi = this.SubItems[4];
   lvsi.BackColor=m_edt.MaxColor;
  }
  [DescriptionAttribute("LayerType") ]
   public LayerTypeB LayerType 
   { 
    get { return (LayerTypeB)m_lt; } 
	// Setting the type also rewrites cell 3, so the row's type column follows it.
	set { m_lt=value; SubItems[3].Text=m_lt.ToString(); }
   }
  [DescriptionAttribute("LayerColor"),BrowsableAttribute(false)]
   public new Color LayerColor
   {
    get{ return SubItems[4].BackColor; }
	set{ SubItems[4].BackColor=value; }
   }
   public MEDTParams ColorModel
   {
    get{ return m_edt; }
	set{ m_edt=value; SubItems[4].BackColor =m_edt.MaxColor; }
   }



  }
 public class LayerItemE : LayerItem 
 {
  public LayerItemE(string sname,bool vis,LayerTypeE attr, Color col):base(sname,vis,attr,col)
  {
  }
  [DescriptionAttribute("LayerType") ]
  public LayerTypeE LayerType 
  { 
    get { return (LayerTypeE)m_lt; } 
	set { m_lt=value; SubItems[3].Text=m_lt.ToString(); }
  }
  }

 public class LayerItemP : LayerItem 
 { 
  private double m_lp;
  public LayerItemP(string sname,bool vis,double par,LayerTypeR attr, Color col):base(sname,vis,attr,col)
  {
   ListViewItem.ListViewSubItem lvsi = this.SubItems[2];
   // The parameter replaces the placeholder in cell 2, using the default ToString form of the
   // double.
   lvsi.Text=par.ToString(); 
   m_lp=par;
  }
  [DescriptionAttribute("LayerType") ]
   public LayerTypeR LayerType 
   { 
    get { return (LayerTypeR)m_lt; } 
	set { m_lt=value; SubItems[3].Text=m_lt.ToString(); }
   }
  [DescriptionAttribute("LayerParameter")] 
   public double LayerParameter 
   { 
    get { return m_lp; }
	set { m_lp=value; SubItems[2].Text = m_lp.ToString();}
   }
  }

 public class LayerItemX : LayerItem 
 { 
  private string m_str;
  private string[] m_strs;
  private System.Collections.ArrayList m_strL= new System.Collections.ArrayList();
  private System.Collections.ArrayList m_strO = new System.Collections.ArrayList();

  public LayerItemX(string sname,bool vis,string[] str,LayerTypeX attr, Color col):base(sname,vis,attr,col)
  {
   SetLayersAndOperations(str);
  }
  [DescriptionAttribute("LayersAndOperations")]
  public string LayersAndOperations { get { return m_str; } }
  [DescriptionAttribute("LayersAndOperations"),BrowsableAttribute(false)]
   public string[] LayerAndOperations { get { return m_strs; } }
  [DescriptionAttribute("Layers"),BrowsableAttribute(false)]
   public System.Collections.ArrayList Layers { get { return m_strL; } }

  /// <summary>
  /// Each entry is appended to LayersAndOperations with no separator, then split at its last double
  /// space, so "Water  AND" gives layer "Water" and operation "AND". An entry with no double space,
  /// or with one only at position 0, goes whole into the layer list and adds no operation. The
  /// operation list can therefore be shorter than the layer list, and their indices need not match.
  /// </summary>
  public void SetLayersAndOperations(string[] str)
  {
   m_strL.Clear();
   m_strO.Clear();
   m_strs = str;
   m_str = "";
   for (int i=0; i<str.Length; i++) 
   {
    string s= str[i];
    m_str +=s;
    int ind = s.LastIndexOf("  ");
    if(ind>0) 
    {
     string a= s.Substring(ind+2);
     m_strO.Add(a);
     s=s.Substring(0,ind);
    }
    m_strL.Add(s);
   }
  }
  [DescriptionAttribute("LayerType") ]
   public LayerTypeX LayerType 
   { 
    get { return (LayerTypeX)m_lt; } 
	set { m_lt=value; }
   }
  public void Update(string[] str)
  {
   SetLayersAndOperations(str);
  }
  }

 public class LayerItemTst
 {
  public static void Tmp()
  {
   // Registers parameter descriptions from one embedded resource, then loads values from a second
   // into VParams, which SyncUp pushes into the control before the form opens.
   RSParm.PDescr.RegisterFromResource(typeof(LayerItemTst).Assembly,"PrefSEL.xml");
   System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
   System.IO.Stream s= Gen.GRes.Inst(typeof(LayerItemTst)).ResourceStream("PrefDflt.xml");
   doc.Load(s);
   RSParm.VParams vp = new RSParm.VParams();
   vp.FromXml(doc.DocumentElement);
   using (Form frm = new Form())
   {
    ucLayers ctl = new ucLayers();
    ctl.Dock= DockStyle.Fill;
    frm.Controls.Add(ctl);
    ctl.SyncUp(vp);
    // ShowDialog blocks until the form closes, and the using block then disposes the form with its
    // child control.
    frm.ShowDialog();
   }
  }

 }

}
