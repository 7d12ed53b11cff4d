/*
 * Lets the application choose its own ToolStrip and menu colors. A single shared color table
 * answers each overridden color property from a map of overrides keyed by property name. When a
 * name has no override, it falls back to the stock professional color found by reflection. Static
 * methods install a global renderer that draws with this table, or switch back to the stock
 * professional or system look. Save writes every Color property of the shared table to XML as ARGB
 * integers, and Load feeds such a file back in as overrides, so a saved file round-trips through
 * SetColor.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace melvania.lib.Winc
{
    public class UserColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// The one instance that Load, Save and SetCus all work on. Colors set here appear in any
        /// renderer built by SetCus, because that renderer is handed this same object rather than a
        /// new table.
        /// </summary>
        public static UserColorTable Table = new UserColorTable();

        /// <summary>
        /// Public properties of the base ProfessionalColorTable, read once for the type. GetColor
        /// searches them by name for fallback defaults, and Save walks them to decide which values
        /// to write.
        /// </summary>
        static System.Reflection.PropertyInfo[] props =
            typeof(System.Windows.Forms.ProfessionalColorTable).GetProperties();

        Color m_ControlColor = Color.FromArgb((int)255, (int)236, (int)233, (int)216);
        /// <summary>
        /// Overrides keyed by the exact, case-sensitive property name string. It starts empty, so
        /// every property reports its stock default until SetColor or Load adds an entry.
        /// </summary>
        System.Collections.Hashtable Colors = new System.Collections.Hashtable();
        /// <summary>
        /// A plain base-class table that is never changed. It supplies the default value for any
        /// name that has no override.
        /// </summary>
        ProfessionalColorTable DefTable = new ProfessionalColorTable();
        public UserColorTable()
        {

        }
        /// <summary>
        /// Resolves a color in three steps: an override for the name, else the same-named property
        /// read from DefTable, else Color.Black. The name must match a ProfessionalColorTable
        /// property exactly. For example, "MenuBorder" with no override returns
        /// DefTable.MenuBorder, while "menuborder" matches nothing and yields Black. A name that
        /// matches a non-Color property fails the cast, is logged, and also ends as Black.
        /// </summary>
        public Color GetColor(string prop)
        {
            if (Colors.ContainsKey(prop))
                return (Color)Colors[prop];
            foreach (System.Reflection.PropertyInfo p in props)
            {
                try
                {
                    // Only the property with the matching name is read, so at most one reflection
                    // read happens per call.
                    if (p.Name == prop)
                    {
                        Color c = (Color)p.GetValue(DefTable, null);
                        return c;
                    }
                }
                catch (System.Exception ex)
                {
                    // The failure is logged and the loop carries on to the remaining properties.
                    // No other property has the same name, so the method then returns Black.
                    melvania.lib.Gen.LogWin.TraceError(ex);
                }
            }
            return Color.Black;
        }
        /// <summary>
        /// Adds or replaces the override for a name, so a later call for the same name wins. Keys
        /// need not be real property names. Such entries are stored but only reachable through
        /// GetColor.
        /// </summary>
        public void SetColor(string prop, Color c)
        {
            if (Colors.ContainsKey(prop))
            {
                Colors[prop] = c;
                return;
            }
            Colors.Add(prop, c);
        }

        /// <summary>
        /// Each override below passes its own property name to GetColor, so it returns the user
        /// override when one is set and the stock professional color otherwise. The string must
        /// stay identical to the property name, or the fallback lookup finds nothing and the
        /// property draws as Black.
        /// </summary>
        public override Color ButtonCheckedGradientBegin
        {
            get
            {
                return GetColor("ButtonCheckedGradientBegin");
            }
        }
        public override Color ButtonCheckedGradientEnd
        {
            get
            {
                return GetColor("ButtonCheckedGradientEnd");
            }
        }
        public override Color ButtonCheckedGradientMiddle
        {
            get
            {
                return GetColor("ButtonCheckedGradientMiddle");
            }
        }
        public override Color ButtonCheckedHighlight
        {
            get
            {
                return GetColor("ButtonCheckedHighlight");
            }
        }
        public override Color ButtonCheckedHighlightBorder
        {
            get
            {
                return GetColor("ButtonCheckedHighlightBorder");
            }
        }
        public override Color ButtonPressedBorder
        {
            get
            {
                return GetColor("ButtonPressedBorder");
            }
        }
        public override Color ButtonPressedGradientBegin
        {
            get
            {
                return GetColor("ButtonPressedGradientBegin");
            }
        }
        public override Color ButtonPressedGradientEnd
        {
            get
            {
                return GetColor("ButtonPressedGradientEnd");
            }
        }
        public override Color ButtonPressedGradientMiddle
        {
            get
            {
                return GetColor("ButtonPressedGradientMiddle");
            }
        }
        public override Color ButtonPressedHighlight
        {
            get
            {
                return GetColor("ButtonPressedHighlight");
            }
        }
        public override Color ButtonPressedHighlightBorder
        {
            get
            {
                return GetColor("ButtonPressedHighlightBorder");
            }
        }
        public override Color ButtonSelectedBorder
        {
            get
            {
                return GetColor("ButtonSelectedBorder");
            }
        }
        public override Color ButtonSelectedGradientBegin
        {
            get
            {
                return GetColor("ButtonSelectedGradientBegin");
            }
        }
        public override Color ButtonSelectedGradientEnd
        {
            get
            {
                return GetColor("ButtonSelectedGradientEnd");
            }
        }
        public override Color ButtonSelectedGradientMiddle
        {
            get
            {
                return GetColor("ButtonSelectedGradientMiddle");
            }
        }
        public override Color ButtonSelectedHighlight
        {
            get
            {
                return GetColor("ButtonSelectedHighlight");
            }
        }
        public override Color ButtonSelectedHighlightBorder
        {
            get
            {
                return GetColor("ButtonSelectedHighlightBorder");
            }
        }
        public override Color CheckBackground
        {
            get
            {
                return GetColor("CheckBackground");
            }
        }
        public override Color CheckPressedBackground
        {
            get
            {
                return GetColor("CheckPressedBackground");
            }
        }
        public override Color CheckSelectedBackground
        {
            get
            {
                return GetColor("CheckSelectedBackground");
            }
        }
        public override Color GripDark
        {
            get
            {
                return GetColor("GripDark");
            }
        }
        public override Color GripLight
        {
            get
            {
                return GetColor("GripLight");
            }
        }
        public override Color ImageMarginGradientBegin
        {
            get
            {
                return GetColor("ImageMarginGradientBegin");
            }
        }
        public override Color ImageMarginGradientEnd
        {
            get
            {
                return GetColor("ImageMarginGradientEnd");
            }
        }
        public override Color ImageMarginGradientMiddle
        {
            get
            {
                return GetColor("ImageMarginGradientMiddle");
            }
        }
        public override Color ImageMarginRevealedGradientBegin
        {
            get
            {
                return GetColor("ImageMarginRevealedGradientBegin");
            }
        }
        public override Color ImageMarginRevealedGradientEnd
        {
            get
            {
                return GetColor("ImageMarginRevealedGradientEnd");
            }
        }
        public override Color ImageMarginRevealedGradientMiddle
        {
            get
            {
                return GetColor("ImageMarginRevealedGradientMiddle");
            }
        }
        public override Color MenuBorder
        {
            get
            {
                return GetColor("MenuBorder");
            }
        }
        public override Color MenuItemBorder
        {
            get
            {
                return GetColor("MenuItemBorder");
            }
        }
        public override Color MenuItemPressedGradientBegin
        {
            get
            {
                return GetColor("MenuItemPressedGradientBegin");
            }
        }
        public override Color MenuItemPressedGradientEnd
        {
            get
            {
                return GetColor("MenuItemPressedGradientEnd");
            }
        }
        public override Color MenuItemPressedGradientMiddle
        {
            get
            {
                return GetColor("MenuItemPressedGradientMiddle");
            }
        }
        public override Color MenuItemSelected
        {
            get
            {
                return GetColor("MenuItemSelected");
            }
        }
        public override Color MenuItemSelectedGradientBegin
        {
            get
            {
                return GetColor("MenuItemSelectedGradientBegin");
            }
        }
        public override Color MenuItemSelectedGradientEnd
        {
            get
            {
                return GetColor("MenuItemSelectedGradientEnd");
            }
        }
        public override Color MenuStripGradientBegin
        {
            get
            {
                return GetColor("MenuStripGradientBegin");
            }
        }
        public override Color MenuStripGradientEnd
        {
            get
            {
                return GetColor("MenuStripGradientEnd");
            }
        }
        public override Color OverflowButtonGradientBegin
        {
            get
            {
                return GetColor("OverflowButtonGradientBegin");
            }
        }
        public override Color OverflowButtonGradientEnd
        {
            get
            {
                return GetColor("OverflowButtonGradientEnd");
            }
        }
        public override Color OverflowButtonGradientMiddle
        {
            get
            {
                return GetColor("OverflowButtonGradientMiddle");
            }
        }
        /// <summary>
        /// The rafting and tool-strip-panel entries follow the same pattern. Their strings name
        /// base properties, so with no override they report DefTable's values.
        /// </summary>
        public override Color RaftingContainerGradientBegin
        {
            get
            {
                return GetColor("RaftingContainerGradientBegin");
            }
        }
        public override Color RaftingContainerGradientEnd
        {
            get
            {
                return GetColor("RaftingContainerGradientEnd");
            }
        }
        public override Color SeparatorDark
        {
            get
            {
                return GetColor("SeparatorDark");
            }
        }
        public override Color SeparatorLight
        {
            get
            {
                return GetColor("SeparatorLight");
            }
        }
        public override Color StatusStripGradientBegin
        {
            get
            {
                return GetColor("StatusStripGradientBegin");
            }
        }
        public override Color StatusStripGradientEnd
        {
            get
            {
                return GetColor("StatusStripGradientEnd");
            }
        }
        public override Color ToolStripBorder
        {
            get
            {
                return GetColor("ToolStripBorder");
            }
        }
        public override Color ToolStripContentPanelGradientBegin
        {
            get
            {
                return GetColor("ToolStripContentPanelGradientBegin");
            }
        }
        public override Color ToolStripContentPanelGradientEnd
        {
            get
            {
                return GetColor("ToolStripContentPanelGradientEnd");
            }
        }
        public override Color ToolStripDropDownBackground
        {
            get
            {
                return GetColor("ToolStripDropDownBackground");
            }
        }
        public override Color ToolStripGradientBegin
        {
            get
            {
                return GetColor("ToolStripGradientBegin");
            }
        }
        public override Color ToolStripGradientEnd
        {
            get
            {
                return GetColor("ToolStripGradientEnd");
            }
        }
        public override Color ToolStripGradientMiddle
        {
            get
            {
                return GetColor("ToolStripGradientMiddle");
            }
        }
        public override Color ToolStripPanelGradientBegin
        {
            get
            {
                return GetColor("ToolStripPanelGradientBegin");
            }
        }
        public override Color ToolStripPanelGradientEnd
        {
            get
            {
                return GetColor("ToolStripPanelGradientEnd");
            }
        }

        /// <summary>
        /// Installs a professional-style renderer over the shared Table as the global
        /// ToolStripManager renderer, then records the custom mode in RendererOpt. User overrides
        /// therefore show only after this call; SetPro and SetSys do not use Table.
        /// </summary>
        static public void SetCus()
        {
            CustomToolStripProfessionalRenderer cust =
                new CustomToolStripProfessionalRenderer(Table);
            ToolStripManager.Renderer = cust;
            RendererOpt.ManagerRenderMode = ToolStripRenderMode.Custom;
        }
        /// <summary>
        /// Uses a fresh stock ProfessionalColorTable, so overrides held in Table are ignored while
        /// this renderer is active. They are not cleared, though, and a later SetCus shows them
        /// again.
        /// </summary>
        static public void SetPro()
        {
            ToolStripProfessionalRenderer prof =
                new ToolStripProfessionalRenderer(new ProfessionalColorTable());
            ToolStripManager.Renderer = prof;
            RendererOpt.ManagerRenderMode = ToolStripRenderMode.Professional;
            ToolStripManager.RenderMode = ToolStripManagerRenderMode.Professional;
        }
        /// <summary>
        /// Switches to the system renderer, which draws without any professional color table, and
        /// records the system mode both in RendererOpt and in ToolStripManager.RenderMode.
        /// </summary>
        static public void SetSys()
        {
            ToolStripSystemRenderer sys = new ToolStripSystemRenderer();
            ToolStripManager.Renderer = sys;
            RendererOpt.ManagerRenderMode = ToolStripRenderMode.System;
            ToolStripManager.RenderMode = ToolStripManagerRenderMode.System;
        }
        /// <summary>
        /// Opens the file for reading and delegates to the stream overload. The using block
        /// releases the file handle even if parsing throws.
        /// </summary>
        static public void Load(string fn)
        {
            using (System.IO.Stream instr = System.IO.File.OpenRead(fn))
            {
                Load(instr);
            }
        }
        /// <summary>
        /// Each child element of the root becomes one override. The element's name is used as the
        /// property name and its "col" attribute as a signed decimal ARGB integer. The root
        /// element's own name is not checked. Entries are applied one at a time, so a failure
        /// partway leaves the earlier elements already set in Table.
        /// </summary>
        static public void Load(System.IO.Stream instr)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, the document's external references are not fetched while it is
            // loaded.
            doc.XmlResolver = null;
            doc.Load(instr);
            instr.Close();
            System.Xml.XmlElement root = doc.DocumentElement;
            foreach (System.Xml.XmlElement e in root)
            {
                string sCol = e.GetAttribute("col");

                // int.Parse throws when "col" is missing or not an integer, which aborts the rest
                // of the load. As an example, "-1250856" is 0xFFECE9D8 as a signed int, which is
                // alpha 255, red 236, green 233, blue 216.
                Color col = Color.FromArgb(int.Parse(sCol));
                // Duplicate element names are harmless, because SetColor lets the last one in the
                // file win.
                UserColorTable.Table.SetColor(e.Name, col);
            }
        }
        /// <summary>
        /// Builds a root element named Colors with one child per Color-valued property. Each child
        /// is named after the property and carries "col" as ToArgb in decimal, the same shape Load
        /// expects. The value is read through Table's virtual getters, so the file holds the
        /// resolved color: the override if one is set, otherwise the default. Loading such a file
        /// therefore turns every default into an explicit override.
        /// </summary>
        static public void Save(string fn)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement root = doc.CreateElement("Colors");
            doc.AppendChild(root);
            // find all the colors.
            foreach (System.Reflection.PropertyInfo p in props)
            {
                try
                {
                    // Reading through the base PropertyInfo still dispatches to the overrides in
                    // this class, because the properties are virtual.
                    object objCol = p.GetValue(UserColorTable.Table, null);
                    // Properties that do not hold a Color are skipped, so only colors reach the
                    // file.
                    if (!(objCol is Color))
                        continue;
                    Color c = (Color)objCol;
                    System.Xml.XmlElement e = doc.CreateElement(p.Name);
                    System.Xml.XmlAttribute a = doc.CreateAttribute("col");
                    a.Value = c.ToArgb().ToString();
                    e.Attributes.Append(a);
                    root.AppendChild(e);

                }
                catch (System.Exception ex)
                {
                    // A property that throws on read is logged and left out of the file, and the
                    // remaining properties are still written.
                    melvania.lib.Gen.LogWin.TraceError(ex);
                }
            }
            // Overwrites any existing file at fn.
            doc.Save(fn);
        }
    } // end of class UserColorTable

    /// <summary>
    /// Professional renderer whose color table is chosen by the caller. SetCus passes the shared
    /// Table, so its drawing follows whatever overrides are set there.
    /// </summary>
    public class CustomToolStripProfessionalRenderer : ToolStripProfessionalRenderer
    {
        /// using the global user color table.
        public CustomToolStripProfessionalRenderer()
            : base(UserColorTable.Table)
        {
        }
        /// <summary>
        /// Accepts any professional table. Passing UserColorTable.Table here gives the same result
        /// as the parameterless constructor.
        /// </summary>
        public CustomToolStripProfessionalRenderer(ProfessionalColorTable t)
            : base(t)
        {
        }
    }
}
