/*
 * Declares an internal class FindDotMarkers whose only member is an empty constructor.
 */
namespace melvania.processing.markers.search
{
	class FindDotMarkers
	{
		public FindDotMarkers() {}

	}
}
