/*
 * Models one calibrated picture as a mapping between pixels and 3D directions. Pixels are
 * normalised by the half-size m_hsize and corrected by centre, scale and skew values. They then
 * pass through a radial polynomial and an orientation flip, and are lifted to the unit sphere by
 * inverse stereographic projection with the optical axis on -Z. RevApplyCamera and GetXY run this
 * chain backwards. LoadPicture must run before projection, since it sets the half sizes, the
 * weight maps and the radius limit in m_params[8]. GetPoint and SmartGetXY keep a per-pixel depth
 * map to reject points hidden behind ones already seen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using melvania.processing.markers;
using melvania.processing.markers.io;
using melvania.processing.markers.search;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace melvania.processing.camera
{
    public class SingleCamera:IDisposable
    {
        
        
        /// <summary>
        /// At most this many input parameters are copied; slot 8 of m_params is reserved for the
        /// radius limit computed on load.
        /// </summary>
        private const int NCameraParams = 8;
        private const int DiffPxl = 4;
        

        internal string m_id;
        /// <summary>
        /// Indices 0 and 1 shift the centre, 2 scales y, 3 skews y by x, 4 to 7 are the radial
        /// polynomial coefficients, and 8 is the squared undistorted radius of the image corner.
        /// </summary>
        internal double[] m_params;
        /// <summary>
        /// Slope and intercept of a straight-line fit to the polynomial inverse; used only when
        /// m_useApproxCoefs is set.
        /// </summary>
        internal double[] m_distorCurveApproxCoefs;
        internal bool m_useApproxCoefs;
        /// <summary>
        /// Orientation code read from the image. It stays 0 until LoadPicture runs and is 1 when
        /// the property is absent.
        /// </summary>
        internal int m_ort;
        internal Matr m_position;
        /// <summary>
        /// Length of VD3.Zero mapped by ApplyInv1 of the position. The depth tests use it as the
        /// margin by which a point must lie beyond its neighbours to count as hidden.
        /// </summary>
        internal double m_distBetweenCamScan;

        internal string m_picFile;
        internal Bitmap m_bmp;
        /// <summary>
        /// Distance from the camera of the last accepted point at each pixel, where zero means
        /// empty. LoadPicture and Update recreate it, which clears it.
        /// </summary>
        internal double[,] m_depthMap;

        internal bool m_loaded = false;
        #region Properties

        private int m_hheight;
        private int m_hwidth;
        private int m_hsize;
        /// <summary>
        /// Two linear maps that send a column or row to about -1 at the first pixel, 0 at the
        /// centre and 1 at the last; see GetPoint.
        /// </summary>
        private double[] m_scale;

        public int ImgHeight
        {
            get
            {
                return 2*m_hheight;
            }
        }

        public int ImgWidth
        {
            get
            {
                return 2*m_hwidth;
            }
        }

        public bool Active = true;
        #endregion

        #region Initialization
        /// <summary>
        /// Fits the line approximation once from parameters 4 to 7 and uses it only if its RMS
        /// error is below 0.01.
        /// </summary>
        public SingleCamera( string _id, double[] _pars, Matr _matr, string _file )
        {
            m_id = _id;
            m_params = new double[9];
            int i;
            for ( i=0; i < NCameraParams && i < _pars.Length; i++ )
                m_params[i] = _pars[i];
            double a = ApproxSolvePol( m_params[4], m_params[5], m_params[6], m_params[7], out m_distorCurveApproxCoefs );
            const double accuracyThreshold = 1e-2; //approximate solving give result with inacc. more then threshold
            if ( a < accuracyThreshold )
                m_useApproxCoefs = true;
            m_position = _matr;
            m_picFile = _file;
            m_distBetweenCamScan = m_position.ApplyInv1( VD3.Zero ).Length();
        }

        /// <summary>
        /// Reloads the picture if needed and starts an empty depth map, so the occlusion tests
        /// begin afresh.
        /// </summary>
        public void Update()
        {
            if ( !m_loaded || m_bmp == null )
                LoadPicture();
            if ( m_bmp == null )
                return;
            m_depthMap = new double[m_bmp.Width,m_bmp.Height];
        }

        /// <summary>
        /// Only the first eight parameters carry over; the radius limit is recomputed when the copy
        /// loads its picture.
        /// </summary>
        public SingleCamera Copy()
        {
            return new SingleCamera( m_id, m_params, m_position, m_picFile );
        }

        /// <summary>
        /// m_loaded is set even when the file is missing, so GetXY will not try again. An existing
        /// bitmap is reused, but the depth map is always replaced.
        /// </summary>
        public bool LoadPicture()
        {
            m_loaded = true;
            if ( !File.Exists( m_picFile ) )
                return false;
            if ( m_bmp==null )
                m_bmp = new Bitmap( m_picFile );
            
            m_depthMap = new double[m_bmp.Width, m_bmp.Height];
            m_hwidth = m_bmp.Width/2;
            m_hheight = m_bmp.Height/2;
            m_hsize = Math.Max(m_hwidth,m_hheight);

            // For a width of 2000, m_hwidth is 1000 and the x map is (ix - 1000) / 999. Column 0
            // then gives about -1.001 and column 1999 gives exactly 1.
            m_scale = new double[] { 1.0 / (m_hwidth - 1), m_hwidth / (1.0 - m_hwidth), 1.0 / (m_hheight - 1), m_hheight / (1.0 - m_hheight) };
            m_params[8] = GetMaxRad();

            m_ort = 1;
            // Reads the first byte of property 274 as the orientation code.
            foreach ( var prop in m_bmp.PropertyItems )
            {
                if (prop.Id == 274)
                {
                    m_ort = prop.Value[0];
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the normalised corner radius, inverts it through the polynomial and squares it.
        /// For 4000 by 3000 pixels, cc is 1 and cd is 0.75, so y is 1.25.
        /// </summary>
        double GetMaxRad()
        {
            double cd = m_hheight/(double) m_hsize;
            double cc = m_hwidth / (double)m_hsize;
            double y = Math.Sqrt(cc*cc+cd*cd);
            double x = SolvePol( m_params[4], m_params[5], m_params[6], m_params[7], y );
            return x*x;
        }
        #endregion

        #region Aux.
        /// <summary>
        /// Newton iteration for x in cf1·x + cf2·x³ + cf3·x⁵ + cf4·x⁷ = y, starting from y / cf1.
        /// It stops once a step is below 1e-6. If that does not happen within 20 steps, it returns
        /// 10 as the radius.
        /// </summary>
        private static double SolvePol(double cf1, double cf2, double cf3, double cf4, double y)
        {
            double x = y/cf1;
            for ( int i = 0; i < 20; i++ )
            {
                double x2 = x*x;
                double f = x*(cf1+x2*(cf2+x2*(cf3+x2*cf4)))-y;
                double df = cf1+x2*(3*cf2+x2*(5*cf3+x2*7*cf4));

                f = f/df;

                if ( Math.Abs( f ) < 1e-6 )
                    return x;
                x -= f;
            }
            return 10;
        }

        /// <summary>
        /// Samples the inverse at y = 0, 0.01, ..., 1 (101 points) and fits r ≈ a·y + b by least
        /// squares. It returns the RMS residual, and res holds a and b.
        /// </summary>
        private static double ApproxSolvePol(double cf1, double cf2, double cf3, double cf4, out double[] res )
        {
            Func<double,double> func = x => SolvePol(cf1,cf2,cf3,cf4,x);
            const int nSteps = 100;
            double dx = 1.0/nSteps;
            var xr = new List<double>(nSteps);
            for ( int i = 0; i <= nSteps; i++ )
                xr.Add( i * dx );
            var yr = xr.ConvertAll( new Converter<double, double>( func ) );
            double a00=0;
            double a01=0;
            double a10=0;
            double a11=0;
            int count = xr.Count;
            for(int i=0;i<count;i++)
            {
                a00 += xr[i]*yr[i];
                a01 += xr[i];
                a10 += yr[i];
                a11 += xr[i]*xr[i];
            }
            // Least-squares slope, where a00 is Σxy, a01 is Σx, a10 is Σy and a11 is Σx². Here x
            // is the sample input and y the solved radius.
            double a = ( count*a00-a01*a10 )/( count*a11-a01*a01 );
            double b = ( a10-a*a01 )/count;

            Func<double,double> fk = r_=>a*r_+b;
            double err = 0;
            for ( int j = 0; j < count; j++ )
                err+= MyMath.sqr(fk(xr[j])-yr[j]);
            err = Math.Sqrt( err / count );
            res = new double[2] { a, b };
            return err;
        }

        #endregion
        /// <summary>
        /// m_loaded stays true, so GetXY returns false until LoadPicture or Update brings the
        /// bitmap back.
        /// </summary>
        public void ClosePicture()
        {
            if ( m_bmp == null )
                return;
            m_bmp.Dispose();
            m_bmp = null;
        }

        /// <summary>
        /// Same mapping as the four-argument overload, but without orientation and with a tolerance
        /// test for the centre.
        /// </summary>
        public static VD3 ApplyCamera(double x0, double y0, double[] pars)
        {
            double x = x0 - pars[0];
            double y0a = y0 - pars[1];
            double y = y0a * pars[2] + x * pars[3];

            if ( Math.Abs( x )<=double.Epsilon && Math.Abs( y )<=double.Epsilon )
                return new VD3( 0, 0, -1 );

            double  r = Math.Sqrt(x*x+y*y);
            r = SolvePol( pars[4],pars[5],pars[6],pars[7],r );

            double  r2 = r*r;
            // Inverse stereographic projection: z = (r² - 1) / (r² + 1) and the planar length r(1
            // - z) equals 2r / (r² + 1), which gives a unit vector. r = 0 yields (0, 0, -1) and r
            // = 1 yields z = 0.
            double x1 = (r2-1)/(r2+1);
            r = r*(1-x1)/Math.Sqrt(x*x+y*y);
            return  new VD3(x*r, y*r, x1);
        }

        /// <summary>
        /// Projects the four image corners to directions, then divides the image size by the wider
        /// angular span along each axis, giving pixels per radian.
        /// </summary>
        public VD2 GetPPR()
        {
            int x0 = 0;
            int x1 = ImgWidth - 1;

            int y0 = 0;
            int y1 = ImgHeight - 1;

            double z = 1 / (double)(m_hsize);
            double px0 = (x0 - m_hwidth) * z;
            double px1 = (x1 - m_hwidth) * z;

            double py0 = (y0 - m_hheight) * z;
            double py1 = (y1 - m_hheight) * z;
            VD3 p00 = ApplyCamera( px0, py0, m_params, m_ort );
            VD3 p01 = ApplyCamera( px1, py0, m_params, m_ort );
            VD3 p10 = ApplyCamera( px0, py1, m_params, m_ort );
            VD3 p11 = ApplyCamera( px1, py1, m_params, m_ort );

            double angx = ImgWidth / Math.Max( p00.Angle( p01 ), p10.Angle( p11 ) );
            double angy = ImgHeight / Math.Max( p00.Angle( p10 ), p01.Angle( p11 ) );
            return new VD2( angx, angy );
        }

        public VD2 GetPPD()
        {
            VD2 ppr = GetPPR();
            // Scaling pixels per radian by π/180 gives pixels per degree; for example, 1000
            // becomes about 17.45.
            return new VD2( ppr.X*Math.PI/180.0, ppr.Y*Math.PI/180.0 );
        }

        public double GetPoint(VD3 _pt, out Color _color)
        {
            int xy,yy;
            return GetPoint( _pt, out xy, out yy, out _color );
        }

        /// <summary>
        /// Returns -1 when the point is off the image or hidden. Otherwise it returns the edge
        /// weight, 1 at the centre and falling to 0 at the borders, and reads the colour only when
        /// that weight is positive.
        /// </summary>
        public double GetPoint( VD3 _pt, out int ix, out int iy, out Color _color )
        {
            _color = Color.Black;
            if ( !GetXY( _pt, out ix, out iy ) )
                return -1;


            // With a width of 2000, column 500 maps to about -0.5, so w is about 0.5 if the row
            // lies nearer the centre.
            double w = 1 - Math.Max( Math.Abs( m_scale[0] * ix + m_scale[1] ), Math.Abs( m_scale[2] * iy + m_scale[3] ) );
            if ( w > 0 )
            {
                double xplen = m_position.ApplyInv( ref _pt ).Length();
                m_depthMap[ ix, iy ] = xplen;
                int dw = ImgWidth-1;
                int dh=ImgHeight-1;
                // Votes over the 9 by 9 window: each filled neighbour nearer by more than the
                // margin counts for hidden, and any other counts against. A point's outcome
                // therefore depends on which points were tested before it.
                int cnt = 0;
                for(int dx=-4;dx<=+4;dx++)
                    for ( int dy = -4; dy <= +4; dy++ )
                    {
                        int ix2 = ix + dx;
                        int iy2 = iy + dy;
                        if (ix2 < 0 || ix2 > dw || iy2 < 0 || iy2 > dh) continue;
                        if ( dx == 0 && dy == 0 ) continue;
                        if ( m_depthMap[ix2, iy2] < double.Epsilon ) continue;

                        if(m_depthMap[ix, iy] > m_depthMap[ix2,iy2]+m_distBetweenCamScan)
                            cnt++;
                        else
                            cnt--;
                    }

                if (cnt>0)
                {
                    // The hidden point's depth is cleared so it does not vote against later
                    // points.
                    m_depthMap[ix, iy] = 0;
                    return -1;
                }
                _color = m_bmp.GetPixel( ix, iy );
            }
            return w;
        }

        public Color GetColor(int ix, int iy)
        {
            if ( ix >= ImgWidth || ix < 0 || iy >= ImgHeight || iy < 0 )
                return Color.Gray;
            return m_bmp.GetPixel( ix, iy );
        }

        /// <summary>
        /// Points with positive Z in camera coordinates lie behind the camera and are rejected
        /// before the picture is touched.
        /// </summary>
        public bool GetXY(VD3 _pt, out int _ix, out int _iy)
        {
            _ix = _iy = -1;

            _pt = m_position.ApplyInv( ref _pt );
            if ( _pt.Z > 0 )
                return false;



            if ( !m_loaded )
                LoadPicture();

            if ( m_bmp == null )
                return false;

            VD2 pp;
            if (!RevApplyCamera( _pt, m_params, out pp, m_ort ) )
                return false;

            double dx = pp.X  * m_hsize;
            // Rows run opposite to y, with an extra one-pixel shift: pp = (0, 0) lands on column
            // m_hwidth, row m_hheight - 1.
            double dy = -1 - pp.Y * m_hsize;

            _ix = (int) Math.Round( dx ) + m_hwidth;
            _iy = (int)Math.Round(dy) + m_hheight;
            return _ix >= 0 && _ix < ImgWidth && _iy >= 0 && _iy < ImgHeight;
        }

        /// <summary>
        /// Same depth vote as GetPoint but without weight or colour. The accepted depth stays in
        /// the map and affects later calls.
        /// </summary>
        public bool SmartGetXY( VD3 pt, out int ix, out int iy )
        {
            if ( !GetXY( pt, out ix, out iy ) )
                return false;
            double xplen = m_position.ApplyInv( ref pt ).Length();
            m_depthMap[ ix, iy ] = xplen;
            int dw = ImgWidth - 1;
            int dh = ImgHeight - 1;
            int cnt = 0;
            
            for ( int dx = -4; dx <= +4; dx++ )
                for ( int dy = -4; dy <= +4; dy++ )
                {
                    int ix2 = ix + dx;
                    int iy2 = iy + dy;
                    if ( ix2 < 0 || ix2 > dw || iy2 < 0 || iy2 > dh ) continue;
                    if ( dx == 0 && dy == 0 ) continue;
                    if ( m_depthMap[ix2, iy2] < double.Epsilon ) continue;

                    if ( m_depthMap[ix, iy] > m_depthMap[ix2, iy2] + m_distBetweenCamScan)
                        cnt++;
                    else
                        cnt--;
                }

            if ( cnt > 0 )
            {
                m_depthMap[ix, iy] = 0;
                return false;
            }

            return true;
        }

        // returns markers in the image.
        // true - markers in local coordinates
        internal unsafe VD3[] FindMarkers(int _nmrk, out VD3 _ctr, bool local = false)
        {
            // The marker file beside the picture serves as a cache of normalised 2D positions;
            // when it reads back, the bitmap is not searched.
            _ctr = m_position.Displacement;
            string basename = IO.GetFullNameWithoutExtension( m_picFile );
            string orfname = basename + "_mrk.txt";
            if ( File.Exists( orfname ) )
            {
                var mr = MarkerIO.ReadVD2Markers(orfname, 1.0);
                if ( mr != null )
                    return mr.ConvertAll( x =>
                    {
                        VD3 pt = ApplyCamera( x.X, x.Y, m_params, m_ort );
                        return local ? pt : m_position.ApplyToVector( ref pt );
                    } ).ToArray();
            }
            if ( m_bmp == null )
                return null;
            ImgScene bmp = new ImgScene( m_bmp );
            MarkerInPic[] mrks = SearchMarkersInImage.FindMarkers( bmp, _nmrk, 7.0 );
            // Stores positions relative to the centre in units of m_hsize, the same form the
            // cached branch feeds to ApplyCamera.
            MarkerIO.SaveVD2Markers( mrks.ToList().ConvertAll( x => new VD2( ( x.X - m_hwidth ) / (double)m_hsize, ( x.Y - m_hheight ) / (double)m_hsize ) ), orfname );
            // The annotated copy is written only when pointers are wider than 4 bytes, that is, in
            // a 64-bit process.
            if ( sizeof( void* ) > 4 )
            {
                Bitmap b = new Bitmap( m_bmp );
                AddMarkersToImage.DrawMarkers( b, mrks, "P", Color.Red, -5 );
                b.Save( basename + "_mrk.jpg", ImageFormat.Jpeg );
                b.Dispose();
            }
            return Array.ConvertAll(mrks, x => PointToVD3(x.X, x.Y, local ));
        }

        internal VD3[] GetLocalDirections( IDX[] pts )
        {
            // Row J counted from the top becomes Height - 2 - J; with a height of 1000, row 0 maps
            // to 998.
            int h = m_bmp.Height - 1;
            return Array.ConvertAll( pts, x => PointToVD3( x.I, h - 1 - x.J, true ) );
        }

        internal VD3[] GetPoints( IDX[] pts, out VD3 _ctr )
        {
            int h = m_bmp.Height-1;
            _ctr = m_position.Apply1( VD3.Zero );
            return Array.ConvertAll( pts, x => PointToVD3( x.I, h - 1 - x.J ) );
        }

        /// <summary>
        /// Normalises a pixel by m_hsize around the half-size centre. Returns the local direction,
        /// or that direction mapped by ApplyToVector of the position.
        /// </summary>
        VD3 PointToVD3(int ptx, int pty, bool local=false)
        {
            double px = (ptx - m_hwidth) / (double)m_hsize;
            double py = (pty - m_hheight) / (double)m_hsize;
            VD3 pt = ApplyCamera( px, py, m_params, m_ort );
            if ( !local )
                return m_position.ApplyToVector( ref pt );
            return pt;
        }

        public static VD3 ApplyCamera(double x0, double y0, double[] pars, int _ort )
        {
            double x = x0 - pars[0];
            double y0a = y0 - pars[1];
            double y = y0a * pars[2] + x * pars[3];

            if ( x == 0 && y == 0 )
                return new VD3( 0, 0, -1 );
            //Cartesian to Polar coordinates
            double r = Math.Sqrt( x * x + y * y );
            // The polynomial is inverted on the radius before orientation. The flips and swap keep
            // the length, so the later division by √(x² + y²) is unaffected.
            r = SolvePol( pars[4], pars[5], pars[6], pars[7], r );
            ApplyOrient( _ort, ref x, ref y );

            // direction to spherical orientation
            double r2 = r * r;
            double x1 = ( r2 - 1 ) / ( r2 + 1 );
            
            
            r = r * ( 1 - x1 ) / Math.Sqrt( x * x + y * y );
            return new VD3( x * r, y * r, x1 );
        }


        /// <summary>
        /// Instance form that uses the line fit instead of Newton iteration when the constructor
        /// accepted that fit.
        /// </summary>
        public VD3 ApplyCamera( double x0, double y0, int _ort )
        {
            double x = x0 - m_params[0];
            double y0a = y0 - m_params[1];
            double y = y0a*m_params[2] + x*m_params[3];

            if ( x == 0 && y == 0 )
                return new VD3( 0, 0, -1 );
            double r = Math.Sqrt( x*x+y*y );
            r = m_useApproxCoefs
                    ? r*m_distorCurveApproxCoefs[0] + m_distorCurveApproxCoefs[1]
                    : SolvePol( m_params[4], m_params[5], m_params[6], m_params[7], r );
            ApplyOrient( _ort, ref x, ref y );

            double r2 = r*r;
            double x1 = ( r2 - 1 )/( r2 + 1 );
            r = r*( 1 - x1 )/Math.Sqrt( x*x + y*y );
            return new VD3( x*r, y*r, x1 );
        }

        /// <summary>
        /// Runs the projection backwards. Since z = (r² - 1)/(r² + 1), r² = (1 + z)/(1 - z), and
        /// directions beyond the corner limit in P[8] fail. The polynomial divided by r gives the
        /// distorted radius, and then orientation, skew, scale and centre shift are undone. pt =
        /// (0, 0, -1) gives r² = 0 and lands on (P[0], P[1]).
        /// </summary>
        public static bool RevApplyCamera( VD3 pt, double[] P, out VD2 _res, int _ort )
        {
            _res = new VD2();
            double xy1 = pt.Length();
            double zr = pt.Z / xy1;

            double r2 = ( 1 + zr ) / ( 1 - zr );

            if ( r2 > P[8] ) return false;
            double r = P[4] + r2 * ( P[5] + r2 * ( P[6] + r2 * P[7] ) );
            double xy = r / ( 1 - zr ) / xy1;
            double x = pt.X * xy;
            double y = pt.Y * xy;

            RevApplyOrient( _ort, ref x, ref y );
            _res = new VD2( x + P[0], ( ( y - P[3] * x ) / P[2] ) + P[1] );
            return true;
        }

        /// <summary>
        /// For codes above 4, swaps the axes as (dx, dy) → (-dy, -dx). It then flips y when (code -
        /// 1) has the 2 bit set, and flips x when the code has it. Code 3 flips both, a half turn;
        /// code 2 flips x only; code 0 flips y.
        /// </summary>
        private static void ApplyOrient( int _ort, ref double dx, ref double dy )
        {
            if ( _ort > 4 )
            {
                double t = -dx;
                dx = -dy;
                dy = t;
            }
            if ( ( ( _ort - 1 ) & 2 ) != 0 )
                dy = -dy;
            if ( ( _ort & 2 ) != 0 )
                dx = -dx;
        }

        /// <summary>
        /// Undoes ApplyOrient: each step is its own inverse, and the flips come first, so the swap
        /// comes last.
        /// </summary>
        private static void RevApplyOrient( int _ort, ref double dx, ref double dy )
        {
            if ( ( ( _ort - 1 ) & 2 ) != 0 )
                dy = -dy;
            if ( ( _ort & 2 ) != 0 )
                dx = -dx;
            if ( _ort > 4 )
            {
                double t = -dx;
                dx = -dy;
                dy = t;
            }
        }



        #region IDisposable Members

        public void Dispose()
        {
            if (m_bmp != null)
            {
                m_bmp.Dispose();
                m_bmp = null;
            }
        }

        #endregion

        internal void SavePositionToFile()
        {
            // Writes to the picture path with the extension "tra", replacing any existing file.
            string fileName = Path.ChangeExtension( m_picFile, "tra" );
            StreamWriter writer = new StreamWriter( fileName );
            writer.WriteLine( m_position.ToString() );
            writer.Close();
        }

        /// <summary>
        /// Fills the panorama columns between angles ang0 and ang1, wrapping past 2π. Column j and
        /// row k use the angle (index + 0.5)·2π/width, so the rows cover a half turn when height is
        /// width / 2. Each direction is placed 1e7 units from the camera centre and coloured by
        /// GetPoint, so hidden or unseen points stay black. Columns are written mirrored.
        /// </summary>
        internal void DrawSphericalPicture( Bitmap bmp, double ang0, double ang1 )
        {
            int width = bmp.Width;
            int height = bmp.Height;
            double deltaAng = ( 2*Math.PI )/width;

            // With a width of 3600, each step is 0.1 degree, and ang0 = π/2 starts at column 900.
            int ix0 = (int) Math.Ceiling( ang0/deltaAng );
            int ix1 = (int) Math.Floor( ang1/deltaAng );
            int nw = MyMath.Mod((ix1-ix0),width);

            VD3 ccpos = m_position.Displacement;
            const double dd = 10000000;
            for ( int i = 0; i <= nw; i++ )
            {
                int j = MyMath.Mod( i + ix0, width );
                double a0 = (j+0.5)*deltaAng;
                double z = -Math.Cos( a0 );
                double y = Math.Sin( a0 );

                for ( int k = 0; k < height; k++ )
                {
                    double a1 = ( k + 0.5 ) * deltaAng;
                    double r0 = Math.Sin( a1 ) * dd;
                    //position of point in 3d space
                    VD3 m0 = new VD3( y * r0, z * r0, Math.Cos( a1 ) * dd ) + ccpos;

                    Color c;
                    GetPoint( m0, out c );
                    bmp.SetPixel( width - 1 - j, k, c );
                }
            }            
        }
        /// <summary>
        /// Gets normal and two vectors in tangent plane by coordinates of pixel in camera image
        /// Т.е возвращает локальный трехгранник видовой системы камеры в точке ( _ix, _iy )
        /// </summary>
        /// <param name="_useOrt">Use or not camera orientation</param>
        public VD3[] GetGrad( int _ix, int _iy, bool _global, bool _useOrt )
        {
            // With _useOrt false, code 0 is passed, which ApplyOrient still treats as a y flip.
            int ort = _useOrt ? this.m_ort : 0;
            _iy = m_bmp.Height-1-_iy;
            double dx = (_ix - m_hwidth)/(double) m_hsize;
            double dy = (_iy - m_hheight)/(double)m_hsize;
            // One pixel in normalised units. gx and gy are central differences across two pixels,
            // halved.
            double dn = 1/((double) m_hsize);

            VD3 dp0 = ApplyCamera( dx, dy, ort );
            VD3 np = dp0.Normalize();
            VD3 gx = ( ApplyCamera( dx + dn, dy, ort ) - ApplyCamera( dx - dn, dy, ort ) )*0.5;
            VD3 gy = ( ApplyCamera( dx, dy - dn, ort ) - ApplyCamera( dx, dy + dn, ort ) )*0.5;
            if ( _global )
            {
                np = m_position.ApplyToVector( ref np );
                gx = m_position.ApplyToVector( ref gx );
                gy = m_position.ApplyToVector( ref gy );
            }
            return new VD3[3] { np, gx, gy };
        }

        /// <summary>
        /// Builds a matrix from where ApplyOrient sends (1, 0) and (0, 1), with 1 in slot 8, and
        /// conjugates rt by it.
        /// </summary>
        internal Matr ApplyOrientation(Matr rt)
        {
            double[] data = new double[12];
            data[8] = 1;
            double o0 = 1, o1 = 0;
            double o2 = 0, o3 = 1;
            ApplyOrient( m_ort, ref o0, ref o1 );
            ApplyOrient( m_ort, ref o2, ref o3 );
            data[0] = o0;
            data[1] = o1;
            data[3] = o2;
            data[4] = o3;
            Matr om = Matr.FromArray12( data );
            return om.Inverse()*rt*om;
        }

        public string PicFile
        {
            get { return m_picFile; }
        }

        public Matr Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public double[] Params
        {
            get { return m_params; }
        }

        public void ApplyPictureShift( Matr rot )
        {
            // Pre-multiplies, so rot acts after the current pose.
            m_position = rot * m_position;
        }
    }
}
