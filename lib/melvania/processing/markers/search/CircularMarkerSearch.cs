/*
 * Finds circular markers in an amplitude grid and turns them into 3D markers. FindMarkers
 * thresholds the grid into m_bin and labels connected domains with a DomainCounter that uses this
 * object's Check as its size filter. It keeps domains whose edge points fit a circle and converts
 * each centre and radius through the distance grid and RSPadCS.GetPoint. CreateBin must run before
 * FindDomains; ToMarker reads m_Dis, m_RSP and m_cf, which only the RSPadCS constructor sets.
 * ConvertToBMP renders grids as grey bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.processing.markers.search
{
    public class CircularMarkerSearch : IDomainFilter
    {
        /// <summary>
        /// Sets the IsCircle tolerance: the mean radial deviation may reach 5% of the mean
        /// diameter, but the limit is never below 0.5 pixels.
        /// </summary>
        private static float minAcceptableDistortion = 0.5f;
        private static float relativeDistortionLimit = 0.05f;

        // sizes & thresholds
        public static int MinWidth = 10;
        /// <summary>
        /// These public statics are shared by all instances; FindDomains copies them into the
        /// counter and Check applies them inclusively.
        /// </summary>
        public static int MaxWidth = 250;
        public static int MinHeight = 10;
        public static int MaxHeight = 250;
        public static int ThresholdVal = 4000;

        /// <summary>
        /// These are the values stored in the binary image m_bin.
        /// </summary>
        const byte T = 1;
        const byte F = 0;

        RSPadCS m_RSP;
        MemS m_Amp;
        MemI m_Dis;        
        int m_NX, m_NY;
        double m_cf;
        MemB m_bin;

        public bool Check(Domain blob)
        {
            int width, height;
            System.Drawing.Rectangle r = blob.Rectangle;
            width = r.Width;
            height = blob.Rectangle.Height;
            // The bounds are inclusive: a domain 10 wide passes and one 9 wide fails.
            if (width < MinWidth || height < MinHeight || width > MaxWidth || height > MaxHeight)
                return false;
            return true;
        }

        DomainCounter m_Counter = new DomainCounter();

        public CircularMarkerSearch(RSPadCS _rsp)
        {
            m_RSP = _rsp;
            m_NX = _rsp.RSP.Grid.NX;
            m_NY = _rsp.RSP.Grid.NY;
            m_Amp = (MemS)_rsp.RSP.GetBedArray("A");
            m_Dis = (MemI)m_RSP.RSP.GetBedArray("D");
            // Grid step DX divided by Const.UNITS_PER_RADIAN; ToMarker scales the pixel radius by
            // it and by the distance.
            m_cf = m_RSP.CS.GridRect.DX / Const.UNITS_PER_RADIAN;
        }

        public CircularMarkerSearch(MemS _amp)
        {
            m_RSP = null;
            m_NX = _amp.NX;
            m_NY = _amp.NY;
            m_Amp = _amp;
        }

        /// <summary>
        /// Rebuilds m_bin at the given threshold and returns it as a black-and-white bitmap.
        /// </summary>
        public Bitmap SetThreshold(int thresholdVal)
        {
            CreateBin(thresholdVal);
            return ConvertToBMP(m_bin);
        }

        public int FindDomains()
        {
            m_Counter = new DomainCounter() { DomainsFilter = this };
            m_Counter.FilterDomains = true;
            m_Counter.MinWidth = MinWidth;  
            m_Counter.MinHeight = MinHeight;

            m_Counter.MaxWidth = MaxWidth;
            m_Counter.MaxHeight = MaxHeight;
            m_Counter.CoupledSizeFiltering = true;
            m_Counter.ProcessImage(m_bin);

            LogWin.Default.Log.WriteLine(String.Format("Found domains (min width={0},height={1}): {2}",
                                  MinWidth, MinHeight, m_Counter.ObjectsCount));
            return m_Counter.ObjectsCount;
        }

        public Domain[] GetObjectsInformation()
        {
            if (m_Counter == null)
                return null;
            return m_Counter.GetObjectsInformation();
        }

        internal DomainCounter GetDomainCounter()
        {
            return m_Counter;
        }

        public static void GetBoundingRectangle(IEnumerable<Point> cloud, out System.Drawing.Point minXY, out Point maxXY)
        {
            // With these sentinels an empty cloud leaves minX > maxX, which triggers the exception
            // below.
            int minX = Int32.MaxValue;
            int maxX = Int32.MinValue;

            int minY = Int32.MaxValue;
            int maxY = Int32.MinValue;

            foreach (System.Drawing.Point Point in cloud)
            {
                int x = Point.X, y = Point.Y;


                if (x < minX)
                    minX = x;

                if (x > maxX)
                    maxX = x;

                if (y < minY)
                    minY = y;

                if (y > maxY)
                    maxY = y;
            }

            if (minX > maxX)
            {
                throw new ArgumentException("List of points can not be empty.");
            }

            minXY = new System.Drawing.Point(minX, minY);
            maxXY = new System.Drawing.Point(maxX, maxY);
        }

        public static Point Minus(Point point1, Point point2)
        {
            return new Point(point1.X - point2.X, point1.Y - point2.Y);
        }

        public static float DistanceTo(Point P1, Point P2)
        {
            int dx = P1.X - P2.X, dy = P1.Y - P2.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public static bool IsCircle(List<Point> edgePoints, out Point center, out float radius)
        {
            center = new Point(0, 0);
            if (edgePoints.Count < 8)
            {
                radius = 0;
                return false;
            }

            Point leftCorner, rightCorner;

            GetBoundingRectangle(edgePoints, out leftCorner, out rightCorner);

            Point size = Minus(rightCorner, leftCorner);

            // The centre is the bounding-box midpoint (integer halves truncate) and the radius is
            // the mean of the half extents. Size is max minus min, so a square box 41 pixels wide
            // gives size 40, radius 20 and tolerance max(0.5, 40 * 0.05) = 2.
            center.X = leftCorner.X + size.X / 2;
            center.Y = leftCorner.Y + size.Y / 2;

            radius = (float)(size.X + size.Y) / 4;

            // checking - whether the edge points are far away from the approximated circle
            float distortion = 0;

            for (int i = 0, n = edgePoints.Count; i < n; i++)
            {
                // Sums the absolute gaps between each point's centre distance and the radius;
                // dividing by the count below gives the mean deviation.
                distortion += (float)Math.Abs(DistanceTo(center, edgePoints[i]) - radius);
            }
            distortion /= edgePoints.Count;

            float acceptableDistortion = Math.Max(minAcceptableDistortion, (float)(size.X + size.Y) / 2 * relativeDistortionLimit);
            return (distortion <= acceptableDistortion);
        }

        public static unsafe Bitmap ConvertToBMP(MemS Amp, double AmpScale)
        {
            int nx = Amp.NX;
            int ny = Amp.NY;

            var res = new Bitmap(nx, ny, PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData d = res.LockBits(new Rectangle(0, 0, nx, ny), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            var ptr = d.Scan0;
            // Uses square-root scaling: pixel = min(255, round(sqrt(A * q))) with q = 255²/(20000
            // * AmpScale). At AmpScale 1, A = 20000 gives 255, A = 5000 gives 128, and negative
            // amplitudes give 0.
            double q = 1 / AmpScale * 255 * 255 / 20000;

            for (int i = 0; i < ny; i++)
            {
                // Rows are addressed through Stride to skip padding, and bitmap row i reads grid
                // row ny-1-i, so the image is flipped vertically.
                var ty = (byte*)(ptr + d.Stride * i);
                for (int j = 0; j < nx; j++)
                {
                    int q1 = Amp[j, ny - 1 - i];
                    q1 = Math.Min(255, (int)(Math.Sqrt(Math.Max(0, q1) * q) + 0.5));
                    var tx = ty + 3 * j;
                    *tx = *(ty + 3 * j + 1) = *(ty + 3 * j + 2) = (byte)(q1);
                }
            }
            res.UnlockBits(d);
            return res;
        }

        public static unsafe Bitmap ConvertToBMP(MemB Amp)
        {
            int nx = Amp.NX;
            int ny = Amp.NY;
            var res = new Bitmap(nx, ny, PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData d = res.LockBits(new Rectangle(0, 0, nx, ny), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            var ptr = d.Scan0;
            for (int i = 0; i < ny; i++)
            {
                var ty = (byte*)(ptr + d.Stride * i);
                for (int j = 0; j < nx; j++)
                {
                    // The image is flipped vertically like the amplitude version; any nonzero cell
                    // becomes white and zero becomes black.
                    byte q1 = Amp[j, ny - 1 - i];
                    var tx = ty + 3 * j;
                    *tx = *(ty + 3 * j + 1) = *(ty + 3 * j + 2) = (byte)((q1 != 0) ? 255 : 0);
                }
            }
            res.UnlockBits(d);
            return res;
        }

        void CreateBin(int thresholdVal)
        {
            m_bin = new MemB(m_NX, m_NY);

            for (int i = 0; i < m_NX; i++)
            {
                for (int j = 0; j < m_NY; j++)
                {
                    // Only values strictly above the threshold count as foreground.
                    m_bin[i, j] = (m_Amp[i, j] > thresholdVal) ? T : F;
                }
            }
        }

        public MarkerAA[] FindMarkers()
        {
            CreateBin(ThresholdVal);

            int domainsCount = FindDomains();
            // No domains gives null, while domains without a circle give an empty array.
            if (domainsCount == 0)
            {
                return null;
            }

            var domains = GetObjectsInformation();
            LogWin.Default.Log.WriteLine(String.Format("Found {0} domains", domains.Length));

            int numberOfCircles = 0;

            var res = new List<MarkerAA>();
            foreach (var domain in domains)
            {
                List<System.Drawing.Point> edgePoints = m_Counter.GetDomainsEdgePoints(domain);
                System.Drawing.Point center;
                float radius;
                if (IsCircle(edgePoints, out center, out radius))
                {
                    numberOfCircles++;
                    res.Add(ToMarker(center, radius));
                    LogWin.Default.Log.WriteLine(String.Format("  {0}: center = ({1}, {2}), radius = {3}",
                                          numberOfCircles, center.X, center.Y, radius));
                }
            }
            LogWin.Default.Log.WriteLine(String.Format("Found circles: " + numberOfCircles));
            return res.ToArray();
        }

        public MarkerAA ToMarker(System.Drawing.Point p, float r)
        {
            // Reads the distance at the circle's centre pixel; zero or negative values are lifted
            // by 2^32, which treats the int as unsigned (-1 becomes 4294967295).
            double D = m_Dis[p.X, p.Y];
            if (D <= 0) D += 4294967296.0;
            var P = m_RSP.GetPoint(p.X, p.Y, D);
            // p1 is the pixel radius times m_cf times D, px and py keep the pixel centre, and the
            // name starts empty.
            var mrk = new MarkerAA("", P.X, P.Y, P.Z, MarkerType.Circular)
            {
                p1 = r * D * m_cf,
                px = p.X,
                py = p.Y,
            };
            LogWin.Default.Log.WriteLine("Found Marker: {0:F0} {1:F0} {2:F0}", P.X, P.Y, P.Z);
            return mrk;
        }
    }
}
