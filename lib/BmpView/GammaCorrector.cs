/*
 * Builds the intensity table from a power curve with exponent 0.5/gamma, and steps gamma by the
 * fourth root of 2, kept between 0.5 and 4.
 */
using System;

namespace BmpView
{
	public class GammaCorrector : BrightnessCorrector
	{
		public GammaCorrector() : base()
		{
			m_gamma = 1.0;
			CorrectTable();
		}		
		public override bool BrighnessLevelAdjust(bool pls)
		{
			double gam;
			if (pls)
			{
				gam = m_gamma * c_GammaStep;
				if (gam > c_GammaMax) gam = c_GammaMax;
			}else
			{
				gam = m_gamma / c_GammaStep;
				if (gam < c_GammaMin) gam = c_GammaMin;
			}
			// Returns true only when clamping left gamma unchanged, in which case the table is not
			// rebuilt.
			if (gam != m_gamma)
			{
				m_gamma = gam;
				CorrectTable();
				return false;
			}
			return true;
		}
		private void CorrectTable()
		{
			int eps = 10;
			for(int i=0; i<=maxshort; i++)
			{
				// The input is shifted down by eps and floored at 1. For example, with gamma 1,
				// i=10010 gives 0.5^0.5 and an entry of about 180.
				double x = (System.Math.Max(i - eps,1))/(double)maxshort;
				x = Math.Pow(x, 0.5/m_gamma);
				m_shortcvt[i]=(byte)Math.Min(255.0, Math.Max(0.0,Math.Round(x * 255.0)));
			}
		}
		private const double c_GammaMin = 0.5;
		private const double c_GammaMax = 4.0;
		private double m_gamma = 1.0;
		private double c_GammaStep = Math.Sqrt(Math.Sqrt(2));
	}
}
