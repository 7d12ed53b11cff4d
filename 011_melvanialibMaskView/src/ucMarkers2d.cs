using melvania.lib.MarkerControls;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// The markers page of the 2D view (uc2DView's "Markers" tool window).
	/// </summary>
	public class ucMarkers2d : ucMarkersPage
	{
	}
}
