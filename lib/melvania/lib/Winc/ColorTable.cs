/*
 * Provides a ToolStrip color table whose colors can be changed one at a time at run time, plus
 * static helpers that switch the global ToolStrip renderer and save the colors to XML or load them
 * back. Every overridden color property passes its own name to GetColor. GetColor returns the
 * value set through SetColor if there is one, and otherwise the value the stock
 * ProfessionalColorTable gives for that name. The shared Table instance is the one SetCus hands to
 * the renderer, Load fills and Save reads, so colors loaded or set on it reach toolstrips drawn
 * with the custom renderer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Xml;
using sys=System.Windows.Forms;
using melvania.lib.Gen;
namespace melvania.lib.Winc
{
    /// <summary>
    /// 用户可自定义颜色的颜色表
    /// </summary>

    public class UserColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// 当前使用的系统颜色表
        /// </summary>
        public static UserColorTable Table = new UserColorTable();
        private Color m_ControlColor = Color.FromArgb(255, 236, 233, 216);
        /// <summary>
        /// Public properties of the base ProfessionalColorTable, read once for the whole type;
        /// besides the Color properties the list includes non-Color ones such as UseSystemColors,
        /// which GetColor and Save have to tolerate.
        /// </summary>
        private static PropertyInfo[] props = typeof(ProfessionalColorTable).GetProperties();

        /// <summary>
        /// Per-instance overrides keyed by property name; a key present here wins over the default
        /// table in GetColor.
        /// </summary>
        private Hashtable Colors = new Hashtable();
        /// <summary>
        /// Unmodified stock table that supplies the fallback value for any name not found in
        /// Colors.
        /// </summary>
        private ProfessionalColorTable DefTable = new ProfessionalColorTable();


        public UserColorTable() { }

        //获得颜色
        public Color GetColor(string prop)
        {
            // An override set through SetColor or Load takes priority; the key must match the
            // property name exactly, case included, because Hashtable compares strings by default
            // this way.
            if (Colors.ContainsKey(prop))
                return ((Color)(Colors[prop]));
            // Finds the base-class property of the same name by a linear scan and reads it from
            // DefTable rather than from this instance, so the lookup never calls back into this
            // class's own overriding getter.
            foreach (PropertyInfo p in props)
            {
                // A name that matches a non-Color property fails the cast to Color; the exception
                // is logged and the scan goes on.
                try
                {
                    if (p.Name == prop)
                        return ((Color)(p.GetValue(DefTable, null)));
                }
                catch (Exception e)
                {
                    LogWin.TraceError(e);
                }
            }
            // Reached when no Color property has that name, so both GetColor("NoSuchColor") and
            // GetColor("UseSystemColors") give Black.
            return Color.Black;
        }

        //设置颜色
        public void SetColor(string prop, Color c)
        {
            // Adds or replaces the override; nothing removes an entry, so once a name is set it no
            // longer falls back to the default table.
            if (Colors.ContainsKey(prop))
                Colors[prop] = c;
            else
                Colors.Add(prop, c);
        }
        /// <summary>
        /// Each override here and below passes its own property name to GetColor. That string must
        /// stay equal to the property name: Save and Load use PropertyInfo names, and with a
        /// mismatch a loaded value would be stored under one key but read under another.
        /// </summary>
        public override Color ButtonCheckedGradientBegin
        {
            get { return GetColor("ButtonCheckedGradientBegin"); }
        }

        public override Color ButtonCheckedGradientEnd
        {
            get { return GetColor("ButtonCheckedGradientEnd"); }
        }

        public override Color ButtonCheckedGradientMiddle
        {
            get { return GetColor("ButtonCheckedGradientMiddle"); }
        }

        public override Color ButtonCheckedHighlight
        {
            get { return GetColor("ButtonCheckedHighlight"); }
        }

        public override Color ButtonCheckedHighlightBorder
        {
            get { return GetColor("ButtonCheckedHighlightBorder"); }
        }

        public override Color ButtonPressedBorder
        {
            get { return GetColor("ButtonPressedBorder"); }
        }

        public override Color ButtonPressedGradientBegin
        {
            get { return GetColor("ButtonPressedGradientBegin"); }
        }

        public override Color ButtonPressedGradientEnd
        {
            get { return GetColor("ButtonPressedGradientEnd"); }
        }

        public override Color ButtonPressedGradientMiddle
        {
            get { return GetColor("ButtonPressedGradientMiddle"); }
        }

        public override Color ButtonPressedHighlight
        {
            get { return GetColor("ButtonPressedHighlight"); }
        }

        public override Color ButtonPressedHighlightBorder
        {
            get { return GetColor("ButtonPressedHighlightBorder"); }
        }

        public override Color ButtonSelectedBorder
        {
            get { return GetColor("ButtonSelectedBorder"); }
        }

        public override Color ButtonSelectedGradientBegin
        {
            get { return GetColor("ButtonSelectedGradientBegin"); }
        }

        public override Color ButtonSelectedGradientEnd
        {
            get { return GetColor("ButtonSelectedGradientEnd"); }
        }

        public override Color ButtonSelectedGradientMiddle
        {
            get { return GetColor("ButtonSelectedGradientMiddle"); }
        }

        public override Color ButtonSelectedHighlight
        {
            get { return GetColor("ButtonSelectedHighlight"); }
        }

        public override Color ButtonSelectedHighlightBorder
        {
            get { return GetColor("ButtonSelectedHighlightBorder"); }
        }

        public override Color CheckBackground
        {
            get { return GetColor("CheckBackground"); }
        }

        public override Color CheckPressedBackground
        {
            get { return GetColor("CheckPressedBackground"); }
        }

        public override Color CheckSelectedBackground
        {
            get { return GetColor("CheckSelectedBackground"); }
        }

        public override Color GripDark
        {
            get { return GetColor("GripDark"); }
        }

        public override Color GripLight
        {
            get { return GetColor("GripLight"); }
        }

        public override Color ImageMarginGradientBegin
        {
            get { return GetColor("ImageMarginGradientBegin"); }
        }

        public override Color ImageMarginGradientEnd
        {
            get { return GetColor("ImageMarginGradientEnd"); }
        }

        public override Color ImageMarginGradientMiddle
        {
            get { return GetColor("ImageMarginGradientMiddle"); }
        }

        public override Color ImageMarginRevealedGradientBegin
        {
            get { return GetColor("ImageMarginRevealedGradientBegin"); }
        }

        public override Color ImageMarginRevealedGradientEnd
        {
            get { return GetColor("ImageMarginRevealedGradientEnd"); }
        }

        public override Color ImageMarginRevealedGradientMiddle
        {
            get { return GetColor("ImageMarginRevealedGradientMiddle"); }
        }

        public override Color MenuBorder
        {
            get { return GetColor("MenuBorder"); }
        }

        public override Color MenuItemBorder
        {
            get { return GetColor("MenuItemBorder"); }
        }

        public override Color MenuItemPressedGradientBegin
        {
            get { return GetColor("MenuItemPressedGradientBegin"); }
        }

        public override Color MenuItemPressedGradientEnd
        {
            get { return GetColor("MenuItemPressedGradientEnd"); }
        }

        public override Color MenuItemPressedGradientMiddle
        {
            get { return GetColor("MenuItemPressedGradientMiddle"); }
        }

        public override Color MenuItemSelected
        {
            get { return GetColor("MenuItemSelected"); }
        }

        public override Color MenuItemSelectedGradientBegin
        {
            get { return GetColor("MenuItemSelectedGradientBegin"); }
        }

        public override Color MenuItemSelectedGradientEnd
        {
            get { return GetColor("MenuItemSelectedGradientEnd"); }
        }

        public override Color MenuStripGradientBegin
        {
            get { return GetColor("MenuStripGradientBegin"); }
        }

        public override Color MenuStripGradientEnd
        {
            get { return GetColor("MenuStripGradientEnd"); }
        }

        public override Color OverflowButtonGradientBegin
        {
            get { return GetColor("OverflowButtonGradientBegin"); }
        }

        public override Color OverflowButtonGradientEnd
        {
            get { return GetColor("OverflowButtonGradientEnd"); }
        }

        public override Color OverflowButtonGradientMiddle
        {
            get { return GetColor("OverflowButtonGradientMiddle"); }
        }

        public override Color RaftingContainerGradientBegin
        {
            get { return GetColor("RaftingContainerGradientBegin"); }
        }

        public override Color RaftingContainerGradientEnd
        {
            get { return GetColor("RaftingContainerGradientEnd"); }
        }

        public override Color SeparatorDark
        {
            get { return GetColor("SeparatorDark"); }
        }

        public override Color SeparatorLight
        {
            get { return GetColor("SeparatorLight"); }
        }

        public override Color StatusStripGradientBegin
        {
            get { return GetColor("StatusStripGradientBegin"); }
        }

        public override Color StatusStripGradientEnd
        {
            get { return GetColor("StatusStripGradientEnd"); }
        }

        public override Color ToolStripBorder
        {
            get { return GetColor("ToolStripBorder"); }
        }

        public override Color ToolStripContentPanelGradientBegin
        {
            get { return GetColor("ToolStripContentPanelGradientBegin"); }
        }

        public override Color ToolStripContentPanelGradientEnd
        {
            get { return GetColor("ToolStripContentPanelGradientEnd"); }
        }

        public override Color ToolStripDropDownBackground
        {
            get { return GetColor("ToolStripDropDownBackground"); }
        }

        public override Color ToolStripGradientBegin
        {
            get { return GetColor("ToolStripGradientBegin"); }
        }

        public override Color ToolStripGradientEnd
        {
            get { return GetColor("ToolStripGradientEnd"); }
        }

        public override Color ToolStripGradientMiddle
        {
            get { return GetColor("ToolStripGradientMiddle"); }
        }

        public override Color ToolStripPanelGradientBegin
        {
            get { return GetColor("ToolStripPanelGradientBegin"); }
        }

        public override Color ToolStripPanelGradientEnd
        {
            get { return GetColor("ToolStripPanelGradientEnd"); }
        }

        /// <summary>
        /// 设置为自定义配色方案
        /// </summary>
        public static void SetCus()
        {
            // Binds a new custom renderer to the shared Table and installs it as the manager
            // renderer. Each getter reads Table on every call, so later SetColor or Load calls
            // change the colors this renderer is given.
            CustomToolStripProfessionalRenderer r = new CustomToolStripProfessionalRenderer(Table);
            ToolStripManager.Renderer = r;
            // Unlike SetPro and SetSys, this method does not assign ToolStripManager.RenderMode;
            // only the renderer object and the RendererOpt value are set.
            RendererOpt.ManagerRenderMode = ToolStripRenderMode.Custom;
        }
        /// <summary>设置为Office配色
        /// 
        /// </summary>
        public static void SetPro()
        {
            // Uses a fresh stock ProfessionalColorTable, so the overrides stored in Table have no
            // effect while this renderer is installed.
            ToolStripProfessionalRenderer r = new ToolStripProfessionalRenderer(new ProfessionalColorTable());
            ToolStripManager.Renderer = r;
            RendererOpt.ManagerRenderMode = ToolStripRenderMode.Professional;
            ToolStripManager.RenderMode = ToolStripManagerRenderMode.Professional;
        }

        /// <summary>设置系统配色
        /// 
        /// </summary>
        public static void SetSys()
        {
            // The system renderer draws with system colors and reads no ProfessionalColorTable, so
            // Table is ignored in this mode.
            ToolStripRenderer r = new ToolStripSystemRenderer();
            ToolStripManager.Renderer = r;
            RendererOpt.ManagerRenderMode = ToolStripRenderMode.System;
            ToolStripManager.RenderMode = ToolStripManagerRenderMode.System;
        }
        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="fn"></param>
        public static void Load(string fn)
        {
            // Opens the file for reading and passes the stream on; the overload below closes it
            // after parsing.
            Load(File.OpenRead(fn));
        }
        /// <summary>
        /// 从流中加载
        /// </summary>
        /// <param name="instr"></param>
        public static void Load(Stream instr)
        {
            XmlDocument d = new XmlDocument();
            // With no resolver, the parser fetches no DTDs or other external resources that the
            // document refers to.
            d.XmlResolver = null;
            d.Load(instr);
            // The stream is closed right after parsing and before any color is applied, so the
            // caller must not use it again.
            instr.Close();
            XmlElement e = d.DocumentElement;
            // Each child element of the root is one color: the element name becomes the override
            // key and the col attribute holds a signed 32-bit ARGB integer. For example,
            // col="-65536" is 0xFFFF0000, which is opaque red. The name of the root element is not
            // checked.
            foreach (XmlElement el in e)
            {
                string s = el.GetAttribute("col");
                // int.Parse throws on a missing or non-numeric value and nothing here catches it,
                // so colors applied by earlier elements stay set.
                Color c = Color.FromArgb(int.Parse(s));
                Table.SetColor(el.Name, c);
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="fn"></param>
        public static void Save(string fn)
        {
            XmlDocument d = new XmlDocument();
            XmlElement root = d.CreateElement("Colors");
            d.AppendChild(root);
            // Writes one element per property of the base table and reads each value through
            // Table, so a set override is written if there is one and the stock color otherwise;
            // the result has the format Load expects.
            foreach (PropertyInfo p in props)
            {
                try
                {
                    object o = p.GetValue(Table, null);
                    // Non-Color properties such as UseSystemColors are skipped.
                    if (!(o is Color)) continue;
                    Color c = (Color)o;
                    XmlElement el = d.CreateElement(p.Name);
                    XmlAttribute a = d.CreateAttribute("col");
                    // ToArgb gives a signed int, for example -1 for opaque white, which int.Parse
                    // in Load accepts again.
                    a.Value = c.ToArgb().ToString();
                    el.Attributes.Append(a);
                    root.AppendChild(el);
                }
                catch (Exception e)
                {
                    // A property whose getter throws is logged and left out, and the remaining
                    // properties are still written.
                    LogWin.TraceError(e);
                }
            }
            // XmlDocument.Save overwrites any existing file at fn.
            d.Save(fn);
        }
    }
    /// <summary>
    /// ToolStrip renderer that draws from a given color table; the parameterless constructor uses
    /// the shared UserColorTable.Table.
    /// </summary>
    public class CustomToolStripProfessionalRenderer : ToolStripProfessionalRenderer
    {
        public CustomToolStripProfessionalRenderer() : base(UserColorTable.Table) { }
        public CustomToolStripProfessionalRenderer(ProfessionalColorTable t) : base(t) { }
    }
}
