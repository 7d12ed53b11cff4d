/*
 * Maps between 8-bit colour values and an integer HDR range from 0x1000 to 0x3000: values are
 * squared on the way in and square-rooted on the way out, through tables built once.
 */
using System;

namespace melvania.DxExport {
	/// <summary>
	/// Summary description for HDRColorConvertor.
	/// </summary>
	public class HDRColorConvertor	{
		private static byte[]	m_HDR2RGB;
		private static int[]	m_RGB2HDR;
		static HDRColorConvertor() {
			m_HDR2RGB = new byte[0x2000];
			for(int i = 0; i < 0x2000; i++) {
				m_HDR2RGB[i] = (byte)Math.Round(255*Math.Sqrt((double)i/0x2000));
			}
			m_RGB2HDR = new int[256];
			for(int i = 0; i < 256; i++) {
				double d = (double)i / 255.0;
				m_RGB2HDR[i] = (int)Math.Round(d*d*0x2000 + 0x1000);
			}
		}
		/// <summary>
		/// Input below 0x1000 gives 0 and input from 0x3000 up gives 255; e.g. 6160 reads table
		/// index 2064, and sqrt(2064/8192)*255 ≈ 128.
		/// </summary>
		public static byte HDR2RGB(int h) {
			return h >= 0x1000 
				? (h < 0x3000 ? m_HDR2RGB[h - 0x1000] : (byte)0xFF) 
				: (byte)0x00;
		}
		public static int RGB2HDR(int h) {
			return h < 0 
				? 0x1000 
				: (h < 0x100 ? m_RGB2HDR[h] : 0x3000);
		}
		public static int Amp2HDR(int h) {
			double v = (double)h / 0x7FFF;
			return (int)Math.Round(v*v*0x2000 + 0x1000);
		}
	}
}
