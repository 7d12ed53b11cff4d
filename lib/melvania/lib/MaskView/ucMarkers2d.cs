using melvania.lib.MarkerControls;
using melvania.processing.markers;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// The markers page of the 2D view (uc2DView's "Markers" tool window). With AutoNextNumber the
	/// name for the next marker goes on by one each time the current one is added.
	/// </summary>
	public class ucMarkers2d : ucMarkersPage
	{
		public bool AutoNextNumber;

		public override bool OnMarkerAdded(Marker m)
		{
			if (!base.OnMarkerAdded(m))
				return false;
			if (AutoNextNumber && m.Name == textCurrentMarker.Text)
				textCurrentMarker.Text = NextNumber(m.Name);
			return true;
		}
	}
}
