/*
 * Shows a modal test form hosting a ucLayers control. It first registers the PrefSEL.xml
 * descriptions, then loads embedded PrefDflt.xml into a VParams and syncs the control from it.
 */
using System.Windows.Forms;
using System.Xml;
using melvania.lib.Gen;
using melvania.lib.RSParm;

namespace melvania.lib.Layers
{
  public class LayerItemTst
  {
    public static void Tmp()
    {
      PDescr.RegisterFromResource(typeof(LayerItemTst).Assembly, "PrefSEL.xml");
      XmlDocument doc=new XmlDocument();
      System.IO.Stream strm=GRes.Inst(typeof(LayerItemTst)).ResourceStream("PrefDflt.xml");
      doc.Load(strm);
      VParams set=new VParams();

      set.FromXml(doc.DocumentElement);
      using (Form f=new Form())
      {
        ucLayers ctrl=new ucLayers();
        ctrl.Dock =DockStyle.Fill;
        f.Controls.Add(ctrl);
        ctrl.SyncUp(set);
        f.ShowDialog();
      }
    }
  }
}
