/*
 * A ToolStripProfessionalRenderer that paints with the shared UserColorTable.Table by default, or
 * with whatever color table is passed in.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace melvania.lib.Winc
{
	public class CustomToolStripProfessionalRenderer : ToolStripProfessionalRenderer
	{
		public CustomToolStripProfessionalRenderer() : base(UserColorTable.Table)
		{
		}

		public CustomToolStripProfessionalRenderer(ProfessionalColorTable t) : base(t)
		{

		}
	}
}
