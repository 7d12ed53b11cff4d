/*
 * Shows one Marker as a list row of short name, name prefix, type, status and quality to four
 * decimals, with the status cell tinted. SyncUp(Marker) copies name, type, quality and a
 * colour-derived status from the marker, then the parameterless SyncUp rebuilds the cells from
 * those fields. SyncDown(Marker) writes type and status colour back to a marker, and SyncDown()
 * reads the type back from the type cell's text. Status is held only as two flags, worked out from
 * the marker's red and green channels and turned back into one fixed colour each.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using melvania.processing.markers;
using norlania.lib.math.geom;

namespace RalvivikExpressLite
{
    /// <summary>
    /// Inherited members are hidden with new and marked non-browsable, so a property grid shows
    /// mainly the Parameters category.
    /// </summary>
    class MarkerListViewItem : ListViewItem
    {
        // Fields
        public Marker m_mar;
        private string m_name;

        private bool m_improved;
        private bool m_base;
        private double m_quality;
        private MarkerType m_t;

        public MarkerDrawing m_log;

        #region Type Hider
        [Category("Appearance")]
        [Browsable(false)]
        public new string ToolTipText
        {
            get { return base.ToolTipText; }
            set { base.ToolTipText = value; }
        }
        [Category("Behavior")]
        [Browsable(false)]
        public new ListViewGroup Group
        {
            get { return base.Group; }
            set { base.Group = value; }
        }
        [Browsable(false)]
        [Category("Behavior")]
        public new String ImageKey
        {
            get { return base.ImageKey; }
            set { base.ImageKey = value; }
        }
        [Category("Display")]
        [Browsable(false)]
        public new int IndentCount
        {
            get { return base.IndentCount; }
            set { base.IndentCount = value; }
        }

        [Browsable(false)]
        [Category("Filter Values")]
        public new object Tag
        {
            get { return base.Tag; }
            set { base.Tag = value; }
        }

        [Category("Filter Values")]
        [Browsable(false)]
        public new ListViewItem.ListViewSubItemCollection SubItems
        {
            get { return base.SubItems; }
        }

        [Browsable(false)]
        [Category("Filter Values")]
        public new Font Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        [Category("Filter Values")]
        [Browsable(false)]
        public new Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        [Category("Filter Values")]
        [Browsable(false)]
        public new Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [Category("Filter Values")]
        [Browsable(false)]
        public new bool Checked
        {
            get { return base.Checked; }
            set { base.Checked = value; }
        }

        [Category("Filter Values")]
        [Browsable(false)]
        public new int ImageIndex
        {
            get { return base.ImageIndex; }
            set { base.ImageIndex = value; }
        }

        [Category("Filter Values")]
        [Browsable(false)]
        public new int StateImageIndex
        {
            get { return base.StateImageIndex; }
            set { base.StateImageIndex = value; }
        }

        [Category("Filter Values")]
        [Browsable(false)]
        public new string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        [Category("Filter Values")]
        [Browsable(false)]
        public new bool UseItemStyleForSubItems
        {
            get { return base.UseItemStyleForSubItems; }
            set { base.UseItemStyleForSubItems = value; }
        }
        #endregion

        /// <summary>
        /// The base constructor sets the item text to the short name; SyncUp then rebuilds every
        /// cell and fills the fields from the marker.
        /// </summary>
        public MarkerListViewItem(Marker ma):base(ma.ShortName())
        {
            SyncUp(ma); 
        }

        [Description("Name")]
        [Category("Parameters")]
        [Browsable(true)]
        public string Name
        {
            get { return m_name; }
        }

        [Category("Parameters")]
        [Description("Type")]
        public MarkerType Type
        {
            get { return m_t; }
            // Setting Type changes only the field; the row text and the marker update on the next
            // SyncUp or SyncDown.
            set { m_t = value; }
        }

        [Category("Parameters")]
        [Description("Status")]
        public string Status
        {
            get
            {
                if (m_base) return "From Base";
                if (m_improved) return "Improved";
                return "Normal";
            }
        }

        [Description("Quality")]
        [Category("Parameters")]
        public double Quality { get { return m_quality; } }
        /// <summary>
        /// Changes only the field; the shown value changes on the next parameterless SyncUp.
        /// </summary>
        public void SetQuality ( double q )  { m_quality = q; }

        public void SyncUp( Marker ma )
        {
            m_name = ma.ShortName();
            m_mar = ma;
            m_t = ma.Type;
            SetColor ( ma.Color );
            m_quality = ma.qual;
            SyncUp();
        }
  
        /// <summary>
        /// Blue is ignored; one channel must be more than twice the other. For example (200,50) is
        /// Improved, (40,100) is From Base and (100,60) or equal channels are Normal. Both flags
        /// are cleared first, so a neutral colour resets the status.
        /// </summary>
        public void SetColor ( Color x )
        {
            m_improved = m_base = false;
            int r = x.R;
            int g = x.G;
            if ( r > 2*g ) { m_improved = true; return; }
            if ( g > 2*r ) { m_base = true; return; }
        }

        /// <summary>
        /// These colours map back to the same status through SetColor: red (255,0) gives Improved,
        /// green (0,128) gives From Base and yellow (255,255) gives Normal. So SyncDown followed by
        /// SyncUp keeps the status.
        /// </summary>
        public Color GetColor()
        {
            if ( m_improved ) return Color.Red;
            if (m_base) return Color.Green;
            return Color.Yellow;
        }

        public string FullName { get { return m_mar.Name; } }

       public virtual void SyncUp()
        {
            // Cells are rebuilt in column order: 0 short name, 1 prefix, 2 type, 3 status, 4
            // quality. SyncDown() and the colouring below depend on these positions.
            SubItems.Clear();
            // Must be false, or the per-cell BackColor set on the status cell is not shown.
            UseItemStyleForSubItems = false;
            SubItems[0].Text = m_mar.ShortName();
            SubItems.Add(m_mar.NamePrefix());
           SubItems.Add( m_t.ToString() );
           SubItems.Add( Status );
           SubItems.Add( m_quality.ToString("F4") );
           SubItems[3].BackColor = GetColor();
        }

        public void SyncDown ( Marker ma )
        {
            // The status goes back to the marker only as a colour, stored as an ARGB int.
            ma.Type = m_t;
            ma.IColor = GetColor().ToArgb();
        }

        public void SyncDown()
        {
           // The type cell must hold a MarkerType name as written by SyncUp; Enum.Parse throws for
           // any other text.
           m_t = (MarkerType)Enum.Parse(typeof(MarkerType), SubItems[2].Text);
        }

        public MarkerDrawing Log
        {
            get { return m_log; }
            // The value must not be null, since its Draw is read and passed to the marker.
            set { m_log = value; m_mar.SetDrawUV( value.Draw ); }
        }
    }
}
