/*
 * Maps between 8-bit channel values and an integer scale on which 4096 to 12287 stands for 0 to
 * 255 through a square-root curve, using two tables filled once by the static constructor; Amp2HDR
 * places a 16-bit amplitude on the same scale.
 */
using System;

namespace melvania.DxExport
{
	public class HDRColorConvertor
	{
		static byte [] m_HDR2RGB;
		static int [] m_RGB2HDR;

		static HDRColorConvertor ()
		{
			const int MAX = 8192;
			m_HDR2RGB = new byte [MAX];
			for (int n = 0; n < MAX; n++)
			{
				m_HDR2RGB [n] = (byte)Math.Round (255.0 * Math.Sqrt (n / (double)MAX));
			}
			m_RGB2HDR = new int [256];
			for (int n = 0; n < 256; n++)
			{
				double hx = (n / 255.0);
				m_RGB2HDR [n] = (int)Math.Round (hx * hx * MAX + MAX / 2);
			}
		}
		/// <summary>
		/// Values below 4096 give 0, and 12288 and up give 255.
		/// </summary>
		public static byte HDR2RGB (int h)
		{
			int res;
			if (h >= 4096)
			{
				if (h < 8192 + 4096)
				{
					res = m_HDR2RGB [h - 4096];
				}
				else
				{
					res = 255;
				}
			}
			else
			{
				res = 0;
			}
			return (byte)res;
		}
		/// <summary>
		/// Squares the normalised value: 128 gives 6160, which HDR2RGB maps back to 128, and 255
		/// gives 12288.
		/// </summary>
		public static int RGB2HDR (int h)
		{
			if (h < 0)
			{
				return 4096;
			}
			if (h >= 256)
			{
				return 12288;
			}
			return m_RGB2HDR [h];
		}
		public static int  Amp2HDR (int h)
		{
			// 0 maps to 4096 and 32767 to 12288.
			double amph = h / 32767.0;
			return (int)Math.Round (amph * amph * 8192.0 + 4096.0);
		}
	}
}
