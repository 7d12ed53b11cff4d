/*
 * Carries a string, a Color and a ToScreen flag together as one value-type record.
 */
using System.Drawing;

namespace QuabeVel
{
	public struct OutTextRequest
	{
		public string Text;
		public Color ForeColor;
		public bool ToScreen;

		public OutTextRequest(string x, Color forecolor, bool bToScreen)
		{
			Text = x;
			ForeColor = forecolor;
			ToScreen = bToScreen;
		}
	}
}
