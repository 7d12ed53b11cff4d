/*
 * Draws markers onto a bitmap as circles with text labels. A marker's pixel position comes from
 * its stored px and py or, when a ScanRect is given and the marker's spherical point is set, from
 * mapping that point through the ScanRect, and the result is then stored back in px and py. Marker
 * y counts from the bottom of the image, so drawing flips it using the height. Labels go to the
 * right of the circle unless their estimated width would pass the right edge.
 */
using System;
using System.Collections.Generic;
using norlania.lib.math.geom;
using norlania.lib.math;
using System.Drawing;

namespace melvania.processing.markers.io
{
    public class AddMarkersToImage
    {
        public static void AddMarkersToBitmapByXY(List<MarkerAA> _mrks, Bitmap _bmp)
        {
            AddMarkersToBitmapByCS(_mrks, null, _bmp, 10);
        }
        /// <summary>
        /// Draws one list in red and returns the markers actually drawn; markers the ScanRect
        /// cannot map, or with negative stored coordinates, are skipped. When _fullname is false a
        /// label keeps only the text after the first '$', with trailing '^^' pairs removed, so
        /// 'A$12^^' becomes '12'.
        /// </summary>
        public static MarkerAA[] AddMarkersToBitmapByCS(List<MarkerAA> _mrks, ScanRect _cs, Bitmap _bmp,int crad=10,bool _fullname=true)
        {
            Graphics gr = Graphics.FromImage(_bmp);
            List<MarkerAA> _lmrks = new List<MarkerAA>();
            Pen _redPen = new Pen(Color.Red, 1);
            Brush _Brush = new SolidBrush(Color.Red);
            Font TextFont = new Font(FontFamily.GenericSansSerif, 2 * crad);
            int NY = _bmp.Height - 1;
            int tl, xi, yi, x, y;
            string name;
            foreach (MarkerAA m in _mrks)
            {
                name = m.Name;
                if (!_fullname)
                {
                    int j = name.IndexOf('$');
                    if (j >= 0 && j < name.Length - 1) name = name.Substring(j + 1);
                    while (name.EndsWith("^^")) name = name.Substring(0, name.Length - 2);
                }
                VD3 pgu= m.PointSph;
                x = m.px; y =  m.py;
                // A zero spherical point counts as unset, so the stored pixel position is used
                // instead.
                if (_cs != null && pgu!= VD3.Zero)
                {
                    if (!_cs.GetXYUnit(MyMath.IRound(pgu.X ), MyMath.IRound(pgu.Y), out x, out y)) continue;
                    m.px = x;m.py = y;
                }
                else if (x < 0 || y < 0) continue;
                // The box starts crad to the left of and above the point and has size 2*crad+1,
                // which centres the circle on the pixel; crad 10 at x 100 spans 90 to 110.
                gr.DrawEllipse(_redPen, x - crad, NY - y - crad, 2 * crad + 1, 2 * crad + 1);
                // Label width is estimated as point size times character count, a rough figure
                // used only for the right-edge test.
                tl = (int)TextFont.SizeInPoints * name.Length;
                xi = tl + x + crad + 1 > _bmp.Width ? x - crad - 1 - tl : x + crad + 1;
                yi = NY - y - crad;
                gr.DrawString(name, TextFont, _Brush, new PointF(xi, yi));
                _lmrks.Add(m);
            }
            gr.Dispose();
            return _lmrks.ToArray();
        }
        /// <summary>
        /// Same drawing for two lists, the first in red and the second in yellow; the horizontal
        /// angle is normalized before mapping, and short labels are the default here.
        /// </summary>
        public static void AddMarkersToBitmapByCS(List<MarkerAA> _mrks1, List<MarkerAA> _mrks2, ScanRect _cs, Bitmap _bmp,
            int crad = 10, bool _fullname=false)
        {
            Graphics gr = Graphics.FromImage(_bmp);
            Font TextFont = new Font(FontFamily.GenericSansSerif, 2 * crad);
            int NY = _bmp.Height - 1;
            int tl, xi, yi,x,y;
            string name;
            // The delegate shares x, y and name with the enclosing method; each list is drawn
            // completely before the next one starts.
            Action<List<MarkerAA>, Color> _doMarks = delegate(List<MarkerAA> _mrks, Color col) 
            {
                foreach (MarkerAA m in _mrks)
                {
                    name = m.Name;
                    if (!_fullname)
                    {
                        int j = name.IndexOf('$');
                        if (j >= 0 && j < name.Length - 1) name = name.Substring(j + 1);
                        while (name.EndsWith("^^")) name = name.Substring(0, name.Length - 2);
                    }
                    VD3 pgu = m.PointSph;
                    x = m.px; y = m.py;
                    if (_cs != null && pgu != VD3.Zero)
                    {
                        if (!_cs.GetXYUnit(Const.NormalizeUnitsAngle(MyMath.IRound(pgu.X)), MyMath.IRound(pgu.Y), out x, out y)) continue;
                        m.px = x; m.py = y;
                    }
                    else if (x < 0 || y < 0) continue;
                    gr.DrawEllipse(new Pen(col, 1), x - crad, NY - y - crad, 2 * crad + 1, 2 * crad + 1);
                    tl = (int)TextFont.SizeInPoints * name.Length;
                    xi = tl + x + crad + 1 > _bmp.Width ? x - crad - 1 - tl : x + crad + 1;
                    yi = NY - y - crad;
                    gr.DrawString(name, TextFont, new SolidBrush(col), new PointF(xi, yi));
                }
            };
            _doMarks(_mrks1,Color.Red);
            _doMarks(_mrks2,Color.Yellow);
            gr.Dispose();
        }

        #region Draw markers in image
        //--------------------------draw markers in image----------------
        public static void DrawMarkers(Bitmap bmp, MarkerInPic[] mrks, string prefix, Color color, int dy)
        {
            // Each label is the prefix followed by the array index.
            for (int i = 0; i < mrks.GetLength(0); i++)
                DrawMarker(bmp, mrks[i].X, mrks[i].Y, prefix + i.ToString(), color, dy);
        }
        /// <summary>
        /// Marks one point with a 9-pixel circle centred on it and the name 6 pixels to its right,
        /// shifted vertically by dy; y is flipped to count from the bottom, and the drawing objects
        /// are disposed on each call.
        /// </summary>
        static void DrawMarker(Bitmap bmp, int x, int y, string name, Color color, int dy)
        {
            Graphics graph = Graphics.FromImage(bmp);
            Pen pen = new Pen(color);
            Brush brush = new SolidBrush(color);
            Font font = new Font(FontFamily.GenericSansSerif, 16, System.Drawing.FontStyle.Regular);

            y = bmp.Height - 1 - y;
            graph.DrawEllipse(pen, x - 4, y - 4, 9, 9);
            graph.DrawString(name, font,
                 brush, (float)(x + 6), (float)(y + dy));
            font.Dispose();
            brush.Dispose();
            pen.Dispose();
            graph.Dispose();
        }
        #endregion

    }
}
