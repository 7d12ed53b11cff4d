/*
 * Builds the intensity table as the square root of the normalized value times a coefficient. The
 * coefficient is stepped by the fourth root of 2 and kept between 0.1 and 10, and the table is
 * rebuilt only on change.
 */
using System;

namespace BmpView
{
	public class LinearCorrector : BrightnessCorrector
	{
		public LinearCorrector() : base()
		{
			m_coeff = 1.0;
			CorrectTable();
		}		
		public override bool BrighnessLevelAdjust(bool pls)
		{
			double c;
			c = pls ? m_coeff * c_coeffStep : m_coeff / c_coeffStep;
			c = Math.Max(c_coeffMin, Math.Min(c_coeffMax, c));
			if (c != m_coeff)
			{
				m_coeff = c;
				CorrectTable();
				return false;
			}
			return true;
		}
		private void CorrectTable()
		{
			for(int i=0; i<=maxshort; i++)
			{
				double x = i / (double)maxshort;
				// With a coefficient of 2, every input from a quarter of maxshort upward saturates
				// at 255.
				x = Math.Sqrt(x) * m_coeff;
				m_shortcvt[i] = (byte)Math.Min(255.0, Math.Max(0.0,Math.Round(x * 255.0)));
			}
		}

		private const double c_coeffMin = 0.1;
		private const double c_coeffMax = 10.0;
		private double m_coeff = 1.0;
		private double c_coeffStep = Math.Sqrt(Math.Sqrt(2));
	}
}
