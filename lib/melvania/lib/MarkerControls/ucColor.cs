using System.Drawing;
using System.Windows.Forms;

namespace melvania.lib.MarkerControls
{
	/// <summary>
	/// Colour chooser: a property grid showing a ColorProperty (RGB colour and transparency).
	/// </summary>
	public class ucColor : UserControl
	{
		PropertyGrid m_grid;
		ColorProperty m_prop;

		public ucColor()
		{
			m_grid = new PropertyGrid();
			m_grid.Dock = DockStyle.Fill;
			m_grid.HelpVisible = false;
			m_grid.ToolbarVisible = false;
			Controls.Add(m_grid);
			Color = Color.White;
		}

		public Color Color
		{
			get { return m_prop.Color; }
			set
			{
				m_prop = new ColorProperty(value, value.A);
				m_grid.SelectedObject = m_prop;
			}
		}
	}
}
