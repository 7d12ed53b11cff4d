
/*
 * Parameter subtype that passes its constructor arguments to the base and always converts to zero.
 */
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
	public class CBUSDummy : CBUSHParameter
	{
		public CBUSDummy(CBUSParams _id, CBUSStation _st)
				: base(_id, _st)
		{
		}
		protected override int _ConvertValue()
		{
			return 0;
		}
	}
}
