/*
 * Looks up the maximum value of the background whose bed name is "A" and returns it as an int, or
 * 20000 when no background has that name.
 */
using System.Windows.Forms;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// Summary description for MaskViewParms.
	/// </summary>
	public class MaskViewParms
	{
		public static int GetMaxAmpl(MaskViewParams _mvp)
		{
			foreach(MaskViewParamsBackgroundsBackground b in _mvp.Backgrounds.Background)
			{
				if( "A" ==  b.BedName)
				{
					return (int) b.MaxValue;
				}
			}
			return 20000;
		}
	}
}
