/*
 * Declares an internal FindDotMarkers class whose only member is an empty constructor.
 */
using System.Drawing;
using melvania.processing;
using melvania.lib;
using Point = System.Drawing.Point;
using System.Drawing.Imaging;

namespace melvania.processing.markers.search
{
    internal class FindDotMarkers
    {
        public FindDotMarkers()
        {

        }

    }
}
