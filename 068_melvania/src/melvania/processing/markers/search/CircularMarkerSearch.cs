/*
 * Finds circular markers in an amplitude image. CreateBin thresholds it into a binary mask, and
 * DomainCounter labels connected domains, using this class as its size filter. Each domain's edge
 * points are then tested for roundness, and each accepted circle's pixel center becomes a 3D
 * marker through the distance array and the RSPadCS point mapping. CreateBin must precede
 * FindDomains, which must precede GetObjectsInformation; FindMarkers runs the whole chain with
 * ThresholdVal. The static size and threshold fields are shared by every instance.
 */
using System.Drawing;
using System.Collections.Generic;
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.processing.markers.search
{
    public partial class CircularMarkerSearch: IDomainFilter
    {
        #region Fields
        /// <summary>
        /// Inclusive pixel size limits, given both to DomainCounter and to Check.
        /// </summary>
        public static int MinWidth = 10;    public static int MaxWidth = 250;
        public static int MinHeight = 10;   public static int MaxHeight = 250;
        public static int ThresholdVal = 4000;
        /// <summary>
        /// Roundness tolerance: the mean radial deviation may be 5% of the mean diameter, but the
        /// limit never drops below 0.5 pixel.
        /// </summary>
        private static float minAcceptableDistortion = 0.5f;
        private static float relativeDistortionLimit = 0.05f;
        private const byte T = 1, F = 0;
        private RSPadCS m_RSP;
        private MemS m_Amp;
        private MemI m_Dis;
        private int m_NX, m_NY;
        private double m_cf;
        private MemB m_bin;
        private DomainCounter m_Counter = new DomainCounter();
        #endregion Fields

        #region Constructors
        public CircularMarkerSearch ( RSPadCS _rsp )
        {
            m_RSP = _rsp;
            m_NX = _rsp.RSP.Grid.NX;
            m_NY = _rsp.RSP.Grid.NY;
            m_Amp = (MemS)(_rsp).RSP.GetBedArray ( "A" );
            m_Dis = (MemI)m_RSP.RSP.GetBedArray ( "D" );
            // Scale used by ToMarker to turn pixel radius times distance into the marker size p1.
            m_cf = m_RSP.CS.GridRect.DX / 42722829.72352698;
        }

        /// <summary>
        /// Enough for thresholding and domain search. ToMarker reads m_RSP, m_Dis and m_cf, which
        /// only the other constructor sets.
        /// </summary>
        public CircularMarkerSearch ( MemS _amp )
        {
            m_RSP = null;
            m_NX = _amp.NX;
            m_NY = _amp.NY;
            m_Amp = _amp;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Filter callback for DomainCounter; it rejects blobs outside the same limits that
        /// FindDomains passes to the counter.
        /// </summary>
        public bool Check ( Domain blob )
        {
            int w = blob.Rectangle.Width, h = blob.Rectangle.Height;
            if ( w < MinWidth || h < MinHeight || w > MaxWidth || h > MaxHeight )
                return false;
            return true;
        }

        public Bitmap SetThreshold ( int thresholdVal )
        {
            CreateBin ( thresholdVal );
            return ConvertToBMP ( m_bin );
        }

        public int FindDomains ()
        {
            // A fresh counter on each call, so results from an earlier search are dropped.
            m_Counter = new DomainCounter ();
            m_Counter.DomainsFilter = this;
            m_Counter.FilterDomains = true;
            m_Counter.MinWidth = MinWidth;
            m_Counter.MinHeight = MinHeight;
            m_Counter.MaxWidth = MaxWidth;
            m_Counter.MaxHeight = MaxHeight;
            m_Counter.CoupledSizeFiltering = true;
            m_Counter.ProcessImage ( m_bin );
            LogWin.Default.Log.WriteLine ( string.Format ( "Found domains (min width={0},height={1}): {2}",
                MinWidth, MinHeight, m_Counter.ObjectsCount ) );
            return m_Counter.ObjectsCount;
        }

        public Domain[] GetObjectsInformation ()
        {
            if ( m_Counter == null ) return null;
            return m_Counter.GetObjectsInformation ();
        }

        internal DomainCounter GetDomainCounter ()
        {
            return m_Counter;
        }

        /// <summary>
        /// Single pass over the points. Empty input leaves minX above maxX, which triggers the
        /// exception.
        /// </summary>
        public static void GetBoundingRectangle ( IEnumerable<Point> cloud, out Point minXY, out Point maxXY )
        {
            int minX = int.MaxValue;
            int maxX = int.MinValue;
            int minY = int.MaxValue;
            int maxY = int.MinValue;
            foreach ( Point point in cloud )
            {
                int _X = point.X;
                int _Y = point.Y;
                if ( _X < minX ) minX = _X;
                if ( _X > maxX ) maxX = _X;
                if ( _Y < minY ) minY = _Y;
                if ( _Y > maxY ) maxY = _Y;
            }
            if ( minX > maxX ) throw new ArgumentException ( "List of points can not be empty." );
            minXY = new Point ( minX, minY );
            maxXY = new Point ( maxX, maxY );
        }

        public static Point Minus ( Point point1, Point point2 )
        {
            return new Point ( point1.X - point2.X, point1.Y - point2.Y );
        }

        public static float DistanceTo ( Point P1, Point P2 )
        {
            int dX = P1.X - P2.X, dY = P1.Y - P2.Y;
            return (float) System.Math.Sqrt ( dX * dX + dY * dY );
        }

        /// <summary>
        /// The center is the bounding-box middle, using integer halves, and the radius is the mean
        /// of the half-width and half-height. Distortion is the mean of |distance - radius| over
        /// the edge points. Example: a 20x20 box gives radius 10 and a limit of max(0.5, 20*0.05) =
        /// 1.0 pixel. Fewer than 8 edge points are rejected outright.
        /// </summary>
        public static bool IsCircle ( List<Point> edgePoints, out Point center, out float radius )
        {
            center = new Point ( 0, 0 );
            if ( edgePoints.Count < 8 )
            {
                radius = 0;
                return false;
            }

            Point min, max;
            GetBoundingRectangle ( edgePoints, out min, out max );
            Point diff = Minus ( max, min );
            center.X = min.X + diff.X / 2;
            center.Y = min.Y + diff.Y / 2;
            radius = (diff.X + diff.Y) / 4.0f;
            float distortion = 0;
            for ( int i = 0, n = edgePoints.Count; i < n; ++i )
                distortion += (float) System.Math.Abs ( DistanceTo ( center, edgePoints[i] ) - radius );
            distortion /= edgePoints.Count;
            float maximalAcceptableDistortion = System.Math.Max ( minAcceptableDistortion, (diff.X + diff.Y) / 2f * relativeDistortionLimit );
            return distortion <= maximalAcceptableDistortion;
        }
        #endregion Methods

        #region Implementation
        private void CreateBin ( int thresholdVal )
        {
            m_bin = new MemB ( m_NX, m_NY );
            for ( int ix = 0; ix < m_NX; ++ix )
            {
                for ( int iy = 0; iy < m_NY; ++iy )
                    m_bin[ix, iy] = m_Amp[ix, iy] > thresholdVal ? T : F;
            }
        }

        /// <summary>
        /// Returns null when no domain is found, but an empty array when domains exist and none is
        /// round.
        /// </summary>
        public MarkerAA[] FindMarkers ()
        {
            CreateBin ( ThresholdVal );
            int n = FindDomains ();
            if ( n == 0 )
                return null;
            Domain[] objects = GetObjectsInformation ();
            LogWin.Default.Log.WriteLine ( String.Format ( "Found {0} domains", objects.Length ) );
            int ind = 0;
            List<MarkerAA> Cloud = new List<MarkerAA> ();
            foreach ( Domain obj in objects )
            {
                List<Point> edge_points = m_Counter.GetDomainsEdgePoints ( obj );
                Point center;
                float radius;
                if ( IsCircle ( edge_points, out center, out radius ) )
                {
                    ind++;
                    Cloud.Add ( ToMarker ( center, radius ) );
                    LogWin.Default.Log.WriteLine ( string.Format ( "  {0}: center = ({1}, {2}), radius = {3}",
                        ind, center.X, center.Y, radius ) );
                }
            }
            LogWin.Default.Log.WriteLine ( string.Format ( "Found circles: " + ind ) );
            MarkerAA[] res = Cloud.ToArray ();
            return res;
        }

        public MarkerAA ToMarker ( Point p, float r )
        {
            // A non-positive distance is raised by 2^32, reading the stored int as unsigned.
            // GetPoint then maps the pixel and that distance to 3D.
            double d1 = m_Dis[p.X, p.Y];
            if ( d1 <= 0 ) d1 += 4294967296;
            VD3 pos = m_RSP.GetPoint ( p.X, p.Y, d1 );

            MarkerAA m = new MarkerAA ( "", pos.X, pos.Y, pos.Z , MarkerType.Circular );
            m.p1 = r * d1 * m_cf;
            m.px = p.X; m.py = p.Y;
            LogWin.Default.Log.WriteLine ( "Found Marker: {0:F0} {1:F0} {2:F0}",
                pos.X, pos.Y, pos.Z );
            return m;
        }
        #endregion Implementation
    }
}
