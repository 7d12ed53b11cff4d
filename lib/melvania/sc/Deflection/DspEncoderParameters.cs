/*
 * Copies encoder counts and dividers from interface parameters into CommonEncoderParameters; the
 * DSP variant also copies the Xilinx divider and the secondary-encoder flag.
 */
using melvania.lib.Interfaces;

namespace melvania.sc.Deflection
{
	public class EncoderParametersSetter : CommonEncoderParameters
	{
		public EncoderParametersSetter(IEncoderParameters ipr)
		{
			EncoderDivider = ipr.EncoderDivider;
			// The count is cast to uint, so a negative count does not stay negative.
			EncCircle = (uint)ipr.EncoderCount ;
		}
	}
	public class DspEncoderParametersSetter : EncoderParametersSetter
	{
		public DspEncoderParametersSetter(IDspParameters ipr)
			: base(ipr)
		{
			// Cast to ushort, so only the low 16 bits of the divider are kept.
			XilDivider = (ushort)ipr.XilDivider ;
			SecondaryEncoderEnabled = ipr.SecondaryEncoderEnabled;
		}
	}
}
