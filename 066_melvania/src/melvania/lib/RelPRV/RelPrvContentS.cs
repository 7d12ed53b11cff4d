/*
 * A thin subclass that only forwards the file name and flag to RelPrvContent and is hidden from
 * COM.
 */
using System.Runtime.InteropServices;

namespace melvania.lib.RelPRV
{
	using CONV_METH = PRV_Defs.CONV_METH;
	using Interfaces;

	[ComVisible(false)]
	public class RelPrvContentS : RelPrvContent
	{
		public RelPrvContentS(string fname, bool bchk) : base(fname, bchk) { }
	}
}
