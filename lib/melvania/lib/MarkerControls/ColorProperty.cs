/*
 * Pairs a color with a separate alpha byte for property editing; each setter rebuilds the color
 * with the current alpha byte, while the constructor stores both unchanged.
 */
using System.Drawing;
using System.ComponentModel;

namespace melvania.lib.MarkerControls
{
	class ColorProperty
	{
		Color m_col;
		byte m_A;

		public ColorProperty(Color col, byte A) 
		{
			m_col = col; 
			m_A = A;
		}

		[Category("Color")]
		[Description("Set RGB Color")]
		public Color Color
		{
			get { return m_col; }
			set
			{
				m_col = value;
				m_col = Color.FromArgb(m_A, m_col);
			}
		}

		[Description("Transparency")]
		[Category("Color")]
		public byte Alpha
		{
			get { return m_A; }
			set
			{
				m_A = value;
				m_col = Color.FromArgb(m_A, m_col);
			}
		}
	}
}
