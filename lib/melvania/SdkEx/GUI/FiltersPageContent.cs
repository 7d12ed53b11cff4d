/*
 * Holds scan filter settings and shows them in a list view and a property grid. A PFilter stores a
 * display name, the mask layer name looked up from that name, a 2D visibility flag, a 3D use flag
 * and a color. Setting ViewIn2D or Color also updates the mask view reached through SingleScan,
 * but only when both the view and its content exist. PFilterEx and PFilterExD add an int or a
 * double value. FilterItem turns a filter into a five-column row and can build a new filter back
 * from that row's text. ParamsCaptionHelper builds resolution captions from scan parameters.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;

using melvania.lib;
using melvania.lib.MaskView;

using norlania.lib.math;
using norlania.valsato.ispc;

using melvania.SdkEx.Processing;

namespace melvania.SdkEx.GUI
{
    public class PFilter
    {
        string m_name;
        string m_mask_name;

        bool m_bview2D;
        bool m_buse3D;
        Color m_col;

        public PFilter(string name, bool b2d, bool b3d, Color col)
        {
            m_name = name;
            // Finds the display name in m_names and takes the entry at the same index in
            // m_mask_names, so "Gaps(Arc Min)" at index 4 gives "bFilms". A name with no match is
            // used as the layer name itself.
            for (int i = 0; i < m_names.Length; i++)
                if (m_names[i] == name)
                {
                    m_mask_name = m_mask_names[i];
                    break;
                }
            if (m_mask_name == null) m_mask_name = name;
            m_bview2D = b2d; 
            m_buse3D = b3d;
            m_col = col;
        }

        /// <summary>
        /// Parallel to m_mask_names, so both arrays must keep the same length and order.
        /// </summary>
        static string[] m_names = new string[] { 
            "Distance High(mm)",
            "Distance Low(mm)",
            "Intensity High(IU 0-20000)",
            "Intensity Low(IU 0-20000)",
            "Gaps(Arc Min)",
            "Contradictory data",
            "Contradictory Passes",
            "Export Mask", "User Mask"};
        static string[] m_mask_names = new string[] { 
            "DistanceMax",
            "DistanceMin",
            "IntensityMax",
            "IntensityMin",
            "bFilms",
            "bWrong",
            "bContrAmp",
            "ExportMask",
            "UserMask"};

        /// <summary>
        /// Browsable(false) hides Name and MaskName from a PropertyGrid, so they cannot be edited
        /// there.
        /// </summary>
        [Browsable(false)]
        [Description("Filter name")]
        [Category("Filter Values")]
        public string Name { get { return m_name; } }

        [Description("Filter Mask name")]
        [Category("Filter Values")]
        [Browsable(false)]
        public string MaskName { get { return m_mask_name; } }

        [Category("Filter Values")]
        [Description("View in 2D")]
        public bool ViewIn2D
        {
            set
            {
                // The flag is stored before the view check, so the value is kept even when no mask
                // view is open.
                m_bview2D = value;

                MaskView mv = SingleScan.MaskView;
                melvania.lib.Layers.IMaskViewContent mvc = SingleScan.IMaskViewContent;

                if (mv != null && mvc != null)
                {
                    mvc.SetVisible(m_mask_name, m_bview2D);
                    // When this filter's layer is the active one, the view's own active-layer
                    // visibility flag must change too.
                    if (m_mask_name == mv.ActiveLayer)
                        mv.ActiveLayerVisible = m_bview2D;
                    // Invalidate makes the view redraw with the new visibility.
                    mv.Invalidate();
                }
            }
            get { return m_bview2D; }
        }

        [Description("Use in 3D")]
        [Category("Filter Values")]
        public bool UseIn3D
        {
            set
            {
                // Only stored; unlike ViewIn2D and Color, this setter does not touch the mask
                // view.
                m_buse3D = value;
            }
            get { return m_buse3D; }
        }

        [Category("Filter Values")]
        [Description("Color")]
        public Color Color
        {
            set
            {
                m_col = value;

                MaskView mv = SingleScan.MaskView;
                melvania.lib.Layers.IMaskViewContent mvc = SingleScan.IMaskViewContent;

                if (mv != null && mvc != null)
                {
                    // Sends the color to the layer wrapped in a Val2ColorConst. If the layer is
                    // active, ActiveColor is also set before the view is redrawn.
                    mvc.SetColor(m_mask_name, new melvania.lib.Gen.Val2ColorConst(m_col));
                    if (m_mask_name == mv.ActiveLayer)
                        mv.ActiveColor = m_col;
                    mv.Invalidate();
                }
            }
            get { return m_col; }
        }
    }


    public class PFilterEx : PFilter
    {

        int m_val;

        public PFilterEx(string name, int val, bool b2d, bool b3d, Color col)
            : base(name, b2d, b3d, col)
        {
            m_val = val;
        }

        [Description("Filter Value")]
        [Category("Filter Values")]
        public int Value
        {
            set { m_val = value; }
            get { return m_val; }
        }
    }


    public class PFilterExD : PFilter
    {

        double m_val;

        public PFilterExD(string name, double val, bool b2d, bool b3d, Color col)
            : base(name, b2d, b3d, col)
        {
            m_val = val;
        }

        [Category("Filter Values")]
        [Description("Filter Value")]
        public double Value
        {
            set { m_val = value; }
            get { return m_val; }
        }
    }


    class FilterItem : ListViewItem
    {
        /// <summary>
        /// Records which kind of filter built the row: 0 for plain, 1 for int value, 2 for double
        /// value. ToFilter uses it to choose the type to rebuild and how to parse the value column.
        /// </summary>
        short m_t = 0;

        public FilterItem(PFilter pf)
            : base(pf.Name)
        {
            // With this set to true, the row's style would apply to every sub-item and the color
            // swatch's BackColor would not show.
            UseItemStyleForSubItems = false;

            if (pf is PFilterEx)
            {
                m_t = 1;
                SubItems.Add(((PFilterEx)pf).Value.ToString());
            }
            else
                if (pf is PFilterExD)
                {
                    m_t = 2;
                    SubItems.Add(((PFilterExD)pf).Value.ToString());
                }
                else
                {
                    m_t = 0;
                    // Filters without a value show "-". ToFilter ignores this column when m_t is
                    // 0.
                    SubItems.Add("-");
                }

            // bool.ToString writes "True" or "False", which bool.Parse in ToFilter reads back.
            SubItems.Add(pf.ViewIn2D.ToString());
            SubItems.Add(pf.UseIn3D.ToString());

            // An empty cell acts as the color swatch. Its index is 4 because SubItems[0] is the
            // item's own text.
            SubItems.Add("");
            ListViewSubItem lvsi = SubItems[4];
            lvsi.BackColor = pf.Color;
        }

        /// <summary>
        /// Builds a plain row from loose values instead of a PFilter. It has the same column
        /// layout, so ToFilter works the same way on it.
        /// </summary>
        public FilterItem(string sname, bool b2D, bool b3D, Color col)
            : base(sname)
        {
            m_t = 0;

            UseItemStyleForSubItems = false;
            SubItems.Add("-");
            SubItems.Add(b2D.ToString());
            SubItems.Add(b3D.ToString());

            SubItems.Add("");
            ListViewSubItem lvsi = SubItems[4];
            lvsi.BackColor = col;
        }

        public FilterItem(string sname, int val, bool b2D, bool b3D, Color col)
            : base(sname)
        {
            m_t = 1;

            UseItemStyleForSubItems = false;
            SubItems.Add(val.ToString());
            SubItems.Add(b2D.ToString());
            SubItems.Add(b3D.ToString());

            SubItems.Add("");
            ListViewSubItem lvsi = SubItems[4];
            lvsi.BackColor = col;
        }

        public FilterItem(string sname, double val, bool b2D, bool b3D, Color col)
            : base(sname)
        {
            m_t = 2;

            UseItemStyleForSubItems = false;
            SubItems.Add(val.ToString());
            SubItems.Add(b2D.ToString());
            SubItems.Add(b3D.ToString());

            SubItems.Add("");
            ListViewSubItem lvsi = SubItems[4];
            lvsi.BackColor = col;
        }



        /// <summary>
        /// Refreshes the row in place and leaves m_t unchanged. The value column is rewritten only
        /// when pf carries a value.
        /// </summary>
        public void Update(PFilter pf)
        {
            Text = pf.Name;
            SubItems[2].Text = pf.ViewIn2D.ToString();
            SubItems[3].Text = pf.UseIn3D.ToString();

            ListViewSubItem lvsi = SubItems[4];
            lvsi.BackColor = pf.Color;
            if (pf is PFilterEx)
                SubItems[1].Text = ((PFilterEx)pf).Value.ToString();
            else
                if (pf is PFilterExD)
                SubItems[1].Text = ((PFilterExD)pf).Value.ToString();
        }

        /// <summary>
        /// Builds a new filter from the row text, so the constructor works out the mask layer name
        /// again from column 0. The constructor only stores the flags and color and does not call
        /// the setters, so the mask view is not updated.
        /// </summary>
        public PFilter ToFilter()
        {
            string sName = SubItems[0].Text;
            string sVal = SubItems[1].Text;
            string sViewIn = SubItems[2].Text;
            string sUseIn = SubItems[3].Text;
            Color col = SubItems[4].BackColor;

            switch (m_t)
            {
                case 0:
                    return new PFilter(sName, bool.Parse(sViewIn), bool.Parse(sUseIn), col);
                case 1:
                    return new PFilterEx(sName, int.Parse(sVal), bool.Parse(sViewIn), bool.Parse(sUseIn), col);
                default:
                    // The default branch covers m_t 2, double-valued rows.
                    return new PFilterExD(sName, InvDouble.Parse(sVal), bool.Parse(sViewIn), bool.Parse(sUseIn), col);
            }
        }
    }


    public class ParamsCaptionHelper
    {
        /// <summary>
        /// Stays null with the parameterless constructor. Then only the PointPerDegree captions can
        /// be built, because the PPI captions read CentralDistance.
        /// </summary>
        private GUIScanParameters m_data;
        private double CentralDistance
        {
            get { return m_data.CDist; }
        }

        private string Units
        {
            get { return m_data.Units; }
        }

        /// <summary>
        /// Each caption array keeps the PPI format, with a {0} slot for the distance, at index 0
        /// and the per-degree caption at index 1. ResCaption depends on this order.
        /// </summary>
        private string[] VResCaptions = new string[] { "PPI at {0}", 
                                                            "PPD"};

        private string[] HResCaptions = new string[] { "LPI at {0}", 
                                                            "LPD"};

        private string[] ImageResCaptions = new string[] { "Pixels per inch(PPI) at {0}", 
                                                            "Pixels per degree" };

        public ParamsCaptionHelper()
        {
        }
        public ParamsCaptionHelper(GUIScanParameters _sp)
        {
            m_data = _sp;
        }

        /// <summary>
        /// For PPI, fills slot {0} with the formatted central distance, so "PPI at {0}" becomes
        /// "PPI at " followed by that string. For PointPerDegree it returns index 1 as it is, and
        /// for any other mode it returns null.
        /// </summary>
        public string ResCaption(ShowResolutionMode vmode, string[] captions)
        {
            switch (vmode)
            {
                case ShowResolutionMode.PPI:
                    return string.Format(captions[0], GetCentralDistanceString());
                case ShowResolutionMode.PointPerDegree:
                    return captions[1];
            }

            return null;
        }

        public string VCaption(ShowResolutionMode vmode)
        {
            return ResCaption(vmode, VResCaptions);
        }

        public string HCaption(ShowResolutionMode hmode)
        {
            return ResCaption(hmode, HResCaptions);
        }

        public string ImgResCaption(ShowResolutionMode mode)
        {
            return ResCaption(mode, ImageResCaptions);
        }

        public string GetCentralDistanceString()
        {
            // CDist is divided by 1000 before it is formatted with the unit string. A CDist of
            // 5000 is passed as 5.0.
            return PrettyPrint.Distance_mm2String(CentralDistance / 1000.0, Units);
        }

    }
}
