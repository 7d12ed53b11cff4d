/*
 * Provides a ProfessionalColorTable whose colors can be overridden by property name and saved to
 * or loaded from XML. It also switches the process-wide ToolStripManager renderer between this
 * table, the stock professional look and the system look. Each overridden getter calls GetColor,
 * which prefers a value stored through SetColor and otherwise reads the same-named property from a
 * stock ProfessionalColorTable. The static Table instance is the one that Load fills, Save writes
 * and SetCus hands to the renderer, so all of them share its stored colors.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Reflection;
using System.IO;
using melvania.lib.Gen;

namespace melvania.lib.Winc
{
	public class UserColorTable : ProfessionalColorTable
	{
		private Color m_ControlColor = Color.FromArgb(236, 233, 216);
	
		/// <summary>
		/// Public properties of the base color table, read once. GetColor searches them by name and
		/// Save walks them all, so the list also holds properties that are not of type Color.
		/// </summary>
		private static PropertyInfo[] props = typeof(ProfessionalColorTable).GetProperties();
		/// <summary>
		/// Shared instance used by the parameterless renderer constructor, SetCus, Load and Save.
		/// </summary>
		public static UserColorTable Table = new UserColorTable();


		/// <summary>
		/// Overrides keyed by property name; an entry here wins over the stock color in GetColor.
		/// </summary>
		private Hashtable Colors = new Hashtable();
		/// <summary>
		/// Stock table that supplies the colors for names with no entry in Colors.
		/// </summary>
		ProfessionalColorTable DefTable = new ProfessionalColorTable();
		public UserColorTable()
		{
		}

		/// <summary>
		/// Looks up a color first in Colors, then by matching the name against props and reading
		/// that property from DefTable. An exception while reading is passed to LogWin.TraceError
		/// and the search goes on. A name matching no property, such as a misspelling, yields
		/// Color.Black.
		/// </summary>
		public Color GetColor(string prop)
		{
			if (Colors.ContainsKey(prop))
				return (Color)Colors[prop];
			
			foreach (PropertyInfo pi in props)
			{
				try
				{
					if (pi.Name == prop)
					{
						// The cast throws for a matching property that is not a Color. That lands
						// in the catch, no later property has the same name, and the result is
						// Color.Black.
						Color c = (Color) pi.GetValue(DefTable, null);
						return c;
					}
				}
				catch (Exception x)
				{
					LogWin.TraceError(x);
				}
			}
			return Color.Black;
		}

		/// <summary>
		/// Adds or replaces the override for one name; names are compared exactly, case included,
		/// and need not match any property.
		/// </summary>
		public void SetColor(string prop, Color c)
		{
			if (Colors.ContainsKey(prop))
				Colors[prop] = c;
			else
				Colors.Add(prop, c);
		}

		/// <summary>
		/// Each override below routes through GetColor with its own property name, so the string
		/// must match exactly or the getter falls back to Color.Black.
		/// </summary>
		public override Color ButtonCheckedGradientBegin		{ get {return GetColor("ButtonCheckedGradientBegin");}}
		public override Color ButtonCheckedGradientEnd			{ get {return GetColor("ButtonCheckedGradientEnd");    }}
		public override Color ButtonCheckedGradientMiddle		{ get {return GetColor("ButtonCheckedGradientMiddle"); }}
		public override Color ButtonCheckedHighlight			{ get {return GetColor("ButtonCheckedHighlight");      }}
		public override Color ButtonCheckedHighlightBorder		{ get {return GetColor("ButtonCheckedHighlightBorder");}}
		public override Color ButtonPressedBorder				{ get {return GetColor("ButtonPressedBorder");         }}
		public override Color ButtonPressedGradientBegin		{ get {return GetColor("ButtonPressedGradientBegin");  }}
		public override Color ButtonPressedGradientEnd			{ get {return GetColor("ButtonPressedGradientEnd");    }}
		public override Color ButtonPressedGradientMiddle		{ get {return GetColor("ButtonPressedGradientMiddle"); }}
		public override Color ButtonPressedHighlight			{ get {return GetColor("ButtonPressedHighlight");      }}
		public override Color ButtonPressedHighlightBorder		{ get {return GetColor("ButtonPressedHighlightBorder");}}
		public override Color ButtonSelectedBorder				{ get {return GetColor("ButtonSelectedBorder");        }}
		public override Color ButtonSelectedGradientBegin		{ get {return GetColor("ButtonSelectedGradientBegin"); }}
		public override Color ButtonSelectedGradientEnd			{ get {return GetColor("ButtonSelectedGradientEnd");   }}
		public override Color ButtonSelectedGradientMiddle		{ get {return GetColor("ButtonSelectedGradientMiddle");}}
		public override Color ButtonSelectedHighlight			{ get {return GetColor("ButtonSelectedHighlight");     }}
		public override Color ButtonSelectedHighlightBorder		{ get {return GetColor("ButtonSelectedHighlightBorder");}}
		public override Color CheckBackground					{ get {return GetColor("CheckBackground");             }}
		public override Color CheckPressedBackground			{ get {return GetColor("CheckPressedBackground");      }}
		public override Color CheckSelectedBackground			{ get {return GetColor("CheckSelectedBackground");     }}
		public override Color GripDark							{ get {return GetColor("GripDark");                    }}
		public override Color GripLight							{ get {return GetColor("GripLight");                   }}
		public override Color ImageMarginGradientBegin			{ get {return GetColor("ImageMarginGradientBegin");    }}
		public override Color ImageMarginGradientEnd			{ get {return GetColor("ImageMarginGradientEnd");      }}
		public override Color ImageMarginGradientMiddle			{ get {return GetColor("ImageMarginGradientMiddle");   }}
		public override Color ImageMarginRevealedGradientBegin	{ get {return GetColor("ImageMarginRevealedGradientBegin");}}
		public override Color ImageMarginRevealedGradientEnd	{ get {return GetColor("ImageMarginRevealedGradientEnd");  }}
		public override Color ImageMarginRevealedGradientMiddle	{ get {return GetColor("ImageMarginRevealedGradientMiddle");}}
		public override Color MenuBorder						{ get {return GetColor("MenuBorder");                  }}
		public override Color MenuItemBorder					{ get {return GetColor("MenuItemBorder");              }}
		public override Color MenuItemPressedGradientBegin		{ get {return GetColor("MenuItemPressedGradientBegin");}}
		public override Color MenuItemPressedGradientEnd		{ get {return GetColor("MenuItemPressedGradientEnd");  }}
		public override Color MenuItemPressedGradientMiddle		{ get {return GetColor("MenuItemPressedGradientMiddle");}}
		public override Color MenuItemSelected					{ get {return GetColor("MenuItemSelected");            }}
		public override Color MenuItemSelectedGradientBegin		{ get {return GetColor("MenuItemSelectedGradientBegin");}}
		public override Color MenuItemSelectedGradientEnd		{ get {return GetColor("MenuItemSelectedGradientEnd"); }}
		public override Color MenuStripGradientBegin			{ get {return GetColor("MenuStripGradientBegin");      }}
		public override Color MenuStripGradientEnd				{ get {return GetColor("MenuStripGradientEnd");        }}
		public override Color OverflowButtonGradientBegin		{ get {return GetColor("OverflowButtonGradientBegin"); }}
		public override Color OverflowButtonGradientEnd			{ get {return GetColor("OverflowButtonGradientEnd");   }}
		public override Color OverflowButtonGradientMiddle		{ get {return GetColor("OverflowButtonGradientMiddle");}}
		public override Color RaftingContainerGradientBegin		{ get {return GetColor("RaftingContainerGradientBegin");}}
		public override Color RaftingContainerGradientEnd		{ get {return GetColor("RaftingContainerGradientEnd"); }}
		public override Color SeparatorDark						{ get {return GetColor("SeparatorDark");               }}
		public override Color SeparatorLight					{ get {return GetColor("SeparatorLight");              }}
		public override Color StatusStripGradientBegin			{ get {return GetColor("StatusStripGradientBegin");    }}
		public override Color StatusStripGradientEnd			{ get {return GetColor("StatusStripGradientEnd");      }}
		public override Color ToolStripBorder					{ get {return GetColor("ToolStripBorder");             }}
		public override Color ToolStripContentPanelGradientBegin{ get {return GetColor("ToolStripContentPanelGradientBegin");   }}
		public override Color ToolStripContentPanelGradientEnd	{ get {return GetColor("ToolStripContentPanelGradientEnd");     }}
		public override Color ToolStripDropDownBackground		{ get {return GetColor("ToolStripDropDownBackground"); }}
		public override Color ToolStripGradientBegin			{ get {return GetColor("ToolStripGradientBegin");      }}
		public override Color ToolStripGradientEnd				{ get {return GetColor("ToolStripGradientEnd");        }}
		public override Color ToolStripGradientMiddle			{ get {return GetColor("ToolStripGradientMiddle");     }}
		public override Color ToolStripPanelGradientBegin		{ get {return GetColor("ToolStripPanelGradientBegin"); }}
		public override Color ToolStripPanelGradientEnd			{ get {return GetColor("ToolStripPanelGradientEnd");   }}

		/// <summary>
		/// Installs a renderer over the shared Table as the ToolStripManager renderer, so later
		/// SetColor or Load calls change the very table that renderer holds; unlike SetPro and
		/// SetSys it leaves ToolStripManager.RenderMode untouched.
		/// </summary>
		public static void SetCus()
		{
			CustomToolStripProfessionalRenderer r = new CustomToolStripProfessionalRenderer(Table);
			ToolStripManager.Renderer = r;
			RendererOpt.ManagerRenderMode = ToolStripRenderMode.Custom;
		}

		/// <summary>
		/// Uses a fresh stock color table, so colors stored in Table play no part until SetCus is
		/// called again.
		/// </summary>
		public static void SetPro()
		{
			ToolStripProfessionalRenderer r = new ToolStripProfessionalRenderer(new ProfessionalColorTable());
			ToolStripManager.Renderer = r;
			RendererOpt.ManagerRenderMode = ToolStripRenderMode.Professional;
			ToolStripManager.RenderMode = ToolStripManagerRenderMode.Professional;
		}

		public static void SetSys()
		{
			ToolStripRenderer r = new ToolStripSystemRenderer();
			ToolStripManager.Renderer = r;
			RendererOpt.ManagerRenderMode = ToolStripRenderMode.System;
			ToolStripManager.RenderMode = ToolStripManagerRenderMode.System;
		}


		/// <summary>
		/// Opens the file for reading and hands the stream to the Stream overload, which closes it
		/// after parsing.
		/// </summary>
		public static void Load(string fn)
		{
			Load(File.OpenRead(fn));
		}

		/// <summary>
		/// Stores each child element of the root in Table through SetColor, using the element name
		/// as the property name; entries for names not in the file are kept.
		/// </summary>
		public static void Load(Stream instr)
		{
			XmlDocument xd = new XmlDocument();
			// With XmlResolver null the parser fetches no external resource the document refers
			// to.
			xd.XmlResolver = null;
			xd.Load(instr);
			instr.Close();
			
			XmlElement xNode = xd.DocumentElement;
			// Every child of the root is cast to XmlElement, so the root must hold only elements;
			// a comment or other node type fails the cast.
			foreach (XmlElement xn in xNode)
			{
				string str = xn.GetAttribute("col");
				// The attribute holds the signed integer Save writes from ToArgb, for example -1
				// for opaque white, which FromArgb(-1) turns back into white; a missing attribute
				// gives an empty string and int.Parse throws.
				Color col = Color.FromArgb(int.Parse(str));
				Table.SetColor(xn.Name, col);
			}
		}

		/// <summary>
		/// Writes a Colors root with one element per Color-typed property, taking each value from
		/// Table so stored and stock colors are written alike. Loading that file back puts every
		/// listed color into Colors, after which those names no longer fall back to the stock
		/// table.
		/// </summary>
		public static void Save(string fn)
		{
			XmlDocument xm = new XmlDocument();
			XmlElement xFactoryList = xm.CreateElement("Colors");
			xm.AppendChild(xFactoryList);

			foreach (PropertyInfo pi in props)
			{
				try
				{
					object obj = pi.GetValue(Table, null);

					// Skips the base table's properties that are not colors.
					if (!(obj is Color))
						continue;
					Color col = (Color)obj;

					XmlElement xfm = xm.CreateElement(pi.Name);
					XmlAttribute xfmID = xm.CreateAttribute("col");
					xfmID.Value = col.ToArgb().ToString();
					xfm.Attributes.Append(xfmID);
				
					xFactoryList.AppendChild(xfm);
				}
				catch (Exception x)
				{
					// A property that fails to read is logged and left out of the file; the rest
					// are still written.
					LogWin.TraceError(x);
				}
			}
			xm.Save(fn);
		}
	}
}
