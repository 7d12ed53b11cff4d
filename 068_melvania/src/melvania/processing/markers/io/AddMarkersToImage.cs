/*
 * Draws markers onto a bitmap as circles with text labels, flipping y so that grid row 0 lands on
 * the bottom image row. AddMarkersToBitmapByXY and AddMarkersToBitmapByCS share one routine that
 * places each marker either by mapping its rounded PointSph X and Y through a ScanRect or by
 * reusing its stored px and py, then writes the used pixel back. DrawMarkers labels MarkerInPic
 * entries with a prefix plus their index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Imaging;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.lib.Gen;

namespace melvania.processing.markers.io {
  public class AddMarkersToImage {
    #region TARGETS
    public static void AddMarkersToBitmapByXY(List<MarkerAA> _mrks, Bitmap _bmp, int crad = 10) {
      AddMarkersToBitmapByCS(_mrks, null, _bmp, crad);
    }

    public static void AddMarkersToBitmapByCS(List<MarkerAA> _mrks, ScanRect _cs, Bitmap _bmp, int crad = 10) {
      LogWin.Default.LogEx.WriteLine("crad={0}, NM={1}", crad, _mrks.Count);
      Graphics gg = Graphics.FromImage(_bmp);
      Pen pen = new Pen(Color.Red, 1.0F);
      Brush brush = new SolidBrush(Color.Red);
      Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, 2 * crad);
      int NY1 = _bmp.Height - 1;
      foreach (MarkerAA mrk in _mrks) {
        string name = mrk.Name;
        int ix = name.IndexOf('$');
        // Text after a '$' replaces the name unless the '$' is the last character, so "grp$T7"
        // becomes "T7" while "T7$" stays whole.
        if (ix >= 0 && ix < name.Length - 1) name = name.Substring(ix + 1);
        while (name.EndsWith("^^")) {
          name = name.Substring(0, name.Length - 2);
        }
        VD3 ptXYZ = mrk.PointSph;
        int xx, yy;
        if (_cs != null) {
          if (!_cs.GetXYUnit(MyMath.IRound(ptXYZ.X), MyMath.IRound(ptXYZ.Y), out xx, out yy)) continue;
        } else {
          xx = mrk.px;
          yy = mrk.py;
          if (xx < 0 || yy < 0) continue;
        }
        // Writing the used pixel back lets a later call with a null ScanRect draw the same spot.
        mrk.px = xx;
        mrk.py = yy;
        gg.DrawEllipse(pen, xx - crad, NY1 - yy - crad, 2 * crad + 1, 2 * crad + 1);
        // Label width is estimated as font points times characters. With crad=10 the font is 20
        // points, so "T7" takes 40 and goes left of the circle when xx+51 exceeds the bitmap
        // width.
        int dx = (int)font.SizeInPoints * name.Length;
        if (dx + xx + crad + 1 > _bmp.Width)
          gg.DrawString(name, font, brush, new PointF(xx - crad - 1 - dx, NY1 - yy - crad));
        else
          gg.DrawString(name, font, brush, new PointF(xx + crad + 1, NY1 - yy - crad));
      }
      gg.Dispose();
    }
    #endregion

    #region Markers
    public static void DrawMarkers(Bitmap bmp, MarkerInPic[] mrks, string prefix, Color color, int dy) {
      for (int i = 0; i < mrks.GetLength(0); i++) DrawMarker(bmp, mrks[i].X, mrks[i].Y, prefix + i, color, dy);
    }

    private static void DrawMarker(Bitmap bmp, int x, int y, string name, Color color, int dy) {
      using (Graphics gg = Graphics.FromImage(bmp))
      using (Pen pen = new Pen(color))
      using (Brush brush = new SolidBrush(color))
      using (Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, 16)) {
        y = bmp.Height - 1 - y;
        gg.DrawEllipse(pen, x - 4, y - 4, 9, 9);
        gg.DrawString(name, font, brush, x + 6, y + dy);
      }
    }
    #endregion
  }
}
