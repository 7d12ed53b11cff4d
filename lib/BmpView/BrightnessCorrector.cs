/*
 * Maps a short intensity to a gray RGB pixel by reading a byte table of maxshort+1 entries, which
 * subclasses fill and refill when brightness changes.
 */
namespace BmpView
{
	public abstract class BrightnessCorrector : IBrightnessCorrector
	{
		public abstract bool BrighnessLevelAdjust (bool pls);
		public struct RGB
		{
			public byte Red;
			public byte Green;
			public byte Blue;
		};
		protected BrightnessCorrector()
		{
			m_shortcvt = new byte[BrightnessCorrector.maxshort+1];
		}

		public BrightnessCorrector.RGB ConvertIntensityToPixel(short val)
		{
			BrightnessCorrector.RGB c;
			// Negative values become cyan (0,255,255); values above maxshort are clamped to the
			// last table entry.
			if (val < 0)
			{
				c.Red = 0;
				c.Green = 255;
				c.Blue = 255;
			}
			else
			{
				if (val > maxshort) val = maxshort;
				c.Red = c.Blue = c.Green = m_shortcvt[val];
			}
			return c;
		}
		protected const int maxshort = 20000;
		protected readonly byte[] m_shortcvt;
	}
}
