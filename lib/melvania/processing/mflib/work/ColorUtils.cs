/*
 * Maps the high 16 bits of fa to a squared gray level capped at 255, packed into the top three
 * bytes.
 */
using System;




namespace melvania.processing.mflib.work
{
	public class ColorUtils
	{
		public static int GetColor(int fa)
		{
			fa>>=16;
			double tfa16=fa*fa/0.8192+0.5;
			double tmf16=Math.Min(1,tfa16/1.31072e+09);
			int tgray8=Math.Min(255,(int)(tmf16*255));
			return tgray8<<24 | tgray8 <<16 | tgray8<<8;
		}
	}
}
