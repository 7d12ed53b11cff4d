/*
 * Static entry points that find cross markers in an image and turn them into named 3D points. Each
 * search method takes the image's RSPadM, wraps it in a new CrossMarkerSearch and delegates to it,
 * so calls share no search state. The short overloads fill in a fixed set of default limits.
 * GetPoints then maps each found marker's pixel position through a GridRect and a radius into a
 * Cartesian MarkerAA point.
 */
using System.Collections.Generic;
using norlania.lib.math.geom;

namespace melvania.processing.markers.search
{
    public class SearchMarkersInImage
    {
        public static MarkerInPic[] FindMarkers(ImgScene _img, int _NMrk, double _R)
        {
            RSPadM MPad = _img.GetRSPadM();
            CrossMarkerSearch cms = new CrossMarkerSearch(MPad);
            // Defaults: no center use, direction limit 128, distance limit 9.0, quality limits
            // 2.5, 1.2, 1.9, 0.85, 0.6 and 0.35, maximum scale 100, test 4 off.
            return cms.FindMarkers(_NMrk, _R, false, 128, 9.0, 2.5, 1.2, 1.9, 0.85, 0.6, 0.35, 100, false);
        }
        public static MarkerInPic[] FindMarkers(ImgScene _img, int _NMrk, double _R, bool _usecenter, int _dirlimit, double _distlimit, double _quallimit_1, double _quallimit_2, double _quallimit_2_4, double _quallimit_3, double _quallimit_4, double _quallimit_5, int _maxscale, bool _test_4)
        {
            RSPadM MPad = _img.GetRSPadM();
            CrossMarkerSearch cms = new CrossMarkerSearch(MPad);
            return cms.FindMarkers(_NMrk, _R, _usecenter, _dirlimit, _distlimit, _quallimit_1, _quallimit_2, _quallimit_2_4, _quallimit_3, _quallimit_4, _quallimit_5, _maxscale, _test_4);
        }
        public static MarkerInPic[] FastFindMarkers(ImgScene _img, int _NMrk, double _R, double _distlimit, double _quallimit_1, double _quallimit_2, double _quallimit_2_4, double _quallimit_3, double _quallimit_4)
        {
            RSPadM MPad = _img.GetRSPadM();
            CrossMarkerSearch cms = new CrossMarkerSearch(MPad);
            return cms.FastFindMarkers(_NMrk, _R, _distlimit, _quallimit_1, _quallimit_2, _quallimit_2_4, _quallimit_3, _quallimit_4);
        }
        public static MarkerInPic[] FastFindMarkers(ImgScene _img, int _NMrk, double _R)
        {
            RSPadM MPad = _img.GetRSPadM();
            CrossMarkerSearch cms = new CrossMarkerSearch(MPad);
            // Uses the same distance and first five quality limits as the default FindMarkers.
            return cms.FastFindMarkers(_NMrk, _R, 9.0, 2.5, 1.2, 1.9, 0.85, 0.6);
        }
        public static List<MarkerAA> GetPoints(MarkerInPic[] _mrks, GridRect _gr, double _R)
        {
            List<MarkerAA> l = new List<MarkerAA>();
            double x, y;
            VD3 XX;

            int j = 0;
            foreach (MarkerInPic m in _mrks)
            {
                // The grid turns integer pixel indices into grid coordinates; with _R as the third
                // component, FromSpherical turns the triple into X, Y, Z.
                x = _gr.XGrid.IToD(m.X);
                y = _gr.YGrid.IToD(m.Y);
                XX = (new VD3(x, y, _R)).FromSpherical();
                // The prefix increment numbers the names from "$$1" in array order, and each point
                // is typed Rectangular.
                l.Add(new MarkerAA("$$" + ++j, XX.X, XX.Y, XX.Z, MarkerType.Rectangular));
            }
            // An empty marker array yields an empty list.
            return l;
        }        
    }
}
