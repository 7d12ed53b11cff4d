using System.Windows.Forms;

namespace melvania.SdkEx.Processing
{
	/// <summary>
	/// Shows a common dialog
	/// </summary>
	public interface IShowCommonDialog
	{
		/// <summary>
		/// Shows cd and returns the user's choice, letting the caller decide which window owns the
		/// dialog.
		/// </summary>
		DialogResult ShowCommonDialog(CommonDialog cd);
	}
}
