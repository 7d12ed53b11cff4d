/*
 * Holds a colour scheme made of four colours, for the negative and positive minimum and maximum,
 * plus flags for periodic repetition and saturation, a step and a range of colour change. Each
 * value is a read-write property whose Category and Description attributes group it when the
 * object is shown in a property-grid style editor.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;

using melvania.lib.Gen;
using melvania.dx.DxControl;

namespace melvania.dx.DxProvider
{
	/// <summary>
	/// Содержит информацию о привязке цвета к перечислителю точечного облака
	/// </summary>
	public class ColorObject
	{
		private Color m_negMin; // Цвет отрицательного минимума
		private Color m_negMax; // Цвет отрицательного максимума
		private Color m_posMin; // Цвет положительного минимума 
		private Color m_posMax; // Цвет положительного максимума
		private bool m_bPeriodic; // Периодическое ли повторение цвета
		private bool m_bSat; // Насыщение цвета
		private double m_dStep; // Шаг
		private double m_dMaxVal; // Диапазон изменений цвета

		/// <summary>
		/// Stores all eight values exactly as given; unlike the Step and MaxValue setters, it does
		/// not reject a zero or negative step or range.
		/// </summary>
		public ColorObject(Color negMin, Color negMax, Color posMin, Color posMax, bool bPeriodic, bool bSat, double dStep, double dMaxVal)
		{
			m_negMin = negMin;
			m_negMax = negMax;
			m_posMin = posMin;
			m_posMax = posMax;
			m_bPeriodic = bPeriodic;
			m_dStep = dStep;
			m_bSat = bSat;
			m_dMaxVal = dMaxVal;
		}

		[Category("Negative Shift"), Description("Set Color")]
		public Color NegativeMin
		{
			set
			{
				m_negMin = value;
			}
			get
			{
				return m_negMin;
			}
		}

		[Category("Negative Shift"), Description("Set Color")]
		public Color NegativeMax
		{
			set
			{
				m_negMax = value;
			}
			get
			{
				return m_negMax;
			}
		}
		
		[Category("Positive Shift"), Description("Set Color")]
		public Color PositiveMin
		{
			set
			{
				m_posMin = value;
			}
			get
			{
				return m_posMin;
			}
		}

		[Category("Positive Shift"), Description("Set Color")]
		public Color PositiveMax
		{
			set
			{
				m_posMax = value;
			}
			get
			{
				return m_posMax;
			}
		}

		[Category("Use Periodic"), Description("Set Color")]
		public bool Periodic
		{
			set
			{
				m_bPeriodic = value;
			}
			get
			{
				return m_bPeriodic;
			}
		}

		[Category("Use Periodic"), Description("Set Color")]
		public bool Saturate
		{
			set
			{
				m_bSat = value;
			}
			get
			{
				return m_bSat;
			}
		}


		[Category("Use Periodic"), Description("Set Color")]
		public double Step
		{
			set
			{
				// Zero or negative values are silently ignored and the old step is kept: setting
				// -1 after 0.5 leaves Step at 0.5.
				if (value > 0)
					m_dStep = value;
			}
			get
			{
				return m_dStep;
			}
		}


		[Category("Use Periodic"), Description("Set Color")]
		public double MaxValue
		{
			set
			{
				// Same rule as Step: only positive values replace the stored range.
				if (value > 0)
					m_dMaxVal = value;
			}
			get
			{
				return m_dMaxVal;
			}
		}	
	}
}
