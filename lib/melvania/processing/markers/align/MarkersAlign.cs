/*
 * Finds, by weighted least squares, the rotation and translation that carry one set of 3D points
 * onto paired points of another, then uses the fit to reject outlying pairs and classify marker
 * correspondences. DoAlign builds a fresh MarkersAlign on each pass and fills it through AddPair.
 * GetTransform centres the pairs and solves a rotation: from orthonormal frames on the first pass,
 * by a linearized small-rotation fit afterwards. It returns the combined matrix. DoSmartAlign
 * wraps DoAlign in a shrinking threshold on relative squared error, and the MarkersCorrSet methods
 * write transforms and statuses back to each MarkerCorr.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math.geom;
using norlania.lib.math;

namespace melvania.processing.markers.align
{
    public class MarkersAlign
    {
        /// <summary>
        /// GetTransform subtracts the centres from these pairs in place, so their coordinates stay
        /// centred afterwards.
        /// </summary>
        List<VecPair> Points;
        int NPoints;
        /// <summary>
        /// Working 3x6 matrix: columns 0-2 and 3-5 each hold a 3x3 block that QOrt turns into an
        /// orthonormal frame.
        /// </summary>
        double[,] XM;
        /// <summary>
        /// When set, GetTransform uses m_ctr as the fixed centre and leaves the moving points
        /// uncentred, so it solves only a rotation about that point.
        /// </summary>
        bool m_savectr = false;
        VD3 m_ctr;

        public static Matr DoAlign( VD3[] mbase, VD3[] mset, bool UseDist )
        {
            double sderr;
            return DoAlign( mbase, mset, UseDist, out sderr );
        }
        public static Matr DoAlign( VD3[] mbase, VD3[] mset, bool UseDist, Matr ctr )
        {
            double sderr;
            return DoAlign( mbase, mset, UseDist, ctr, true, out sderr );
        }
        public static Matr DoAlign( VD3[] mbase, VD3[] mset, bool UseDist, out double sderr )
        {
            return DoAlign( mbase, mset, UseDist, null, false, out sderr );
        }
        /// <summary>
        /// mset points are the moving side and mbase points the fixed side, paired by index, so
        /// mset needs at least mbase.Length entries. M starts at ctr when savectr is set, otherwise
        /// at identity, and each pass composes one more correction onto it.
        /// </summary>
        public static Matr DoAlign( VD3[] mbase, VD3[] mset, bool UseDist, Matr ctr, bool savectr, out double sderr )
        {
            sderr = 0;
            Matr M = savectr ? ctr : Matr.Identity;

            // 8 iterations of centering and aligning 
            MarkersAlign MA;
            int N = mbase.Length;
            // Each pass re-applies the accumulated M to the original set points and fits the
            // remaining correction. Without savectr, the first pass uses the coarse frame fit.
            // Later passes use the linearized fit, which assumes the remaining rotation is small.
            for( int kiter = 0; kiter < 8; kiter++ )
            {
                // arrange pairs
                MA = savectr ? new MarkersAlign( new VD3() ) : new MarkersAlign();
                for( int k = 0; k < N; k++ )
                {
                    VD3 fix = mset[k];
                    VD3 mov = M.Apply( ref fix );
                    // With UseDist each pair is weighted by its set point's distance from the
                    // origin divided by 1000000, so a point at 2000 counts twice as much as one at
                    // 1000.
                    double W = UseDist ? MyMath.pyth( fix.X, fix.Y, fix.Z ) / 1000000 : 1;
                    VD3 pm = mbase[k];
                    MA.AddPair( ref pm, ref mov, W );
                }

                // get transformation matrix
                Matr Transform = MA.GetTransform( !savectr && kiter == 0 );

                M = M * Transform;
            }

            // get sqaverage error
            MA = savectr ? new MarkersAlign( new VD3() ) : new MarkersAlign();
            Matr M1 = savectr ? ctr : Matr.Identity;
            for( int k = 0; k < N; k++ )
            {
                VD3 fix = mset[k];
                VD3 mov = M1.Apply( ref fix );
                double W = UseDist ? MyMath.pyth( fix.X, fix.Y, fix.Z ) / 1000000 : 1;
                VD3 pm = mbase[k];
                MA.AddPair( ref pm, ref mov, W );
            }
            double dd1 = 0, sw = 0, ddc;
            foreach( VecPair vpi in MA.Points )
            {
                VD3 mm = M.Apply( ref vpi.mov );
                ddc = vpi.fix.Dist2( mm );
                dd1 += ddc * vpi.W;
                sw += vpi.W;
            }
            // sw is 0 when mbase is empty, which makes sderr NaN.
            sderr = Math.Sqrt( dd1 / sw );
            return M;
        }

        /// <summary>
        /// With savect, both sets are reduced to unit directions and only a rotation about the
        /// origin is fitted. Otherwise set points keep their directions but take their ranges from
        /// the base points: each pass fits M, moves every set point through M, rescales it to
        /// length mb[k] and moves it back.
        /// </summary>
        public static Matr DoAlignUseOnlySph( VD3[] mbase, VD3[] mset, bool UseDist, bool savect, out double sderr )
        {
            if( savect )
            {
                VD3[] mbasen = Array.ConvertAll<VD3, VD3>( mbase, x => x.Normalize() );
                VD3[] msetn = Array.ConvertAll<VD3, VD3>( mset, x=> x.Normalize() );
                return DoAlign( mbasen, msetn, false, Matr.Identity, true, out sderr );
            }
            double[] mb = Array.ConvertAll<VD3, double>( mbase, x=> x.Length() );
            List<Matr> res = new List<Matr>( 1000 );
            List<double> dres = new List<double>( 1000 );
            int NM = mset.GetLength( 0 );
            VD3[] mbasenn = new VD3[ NM ];
            Array.Copy( mset, mbasenn, NM );
            sderr = Double.MaxValue;
            Matr M = null;
            for( int iter = 0; iter < 1000; iter++ )
            {
                double sderr1;
                M = DoAlign( mbase, mbasenn, UseDist, out sderr1 );
                VD3[] newcrd = Array.ConvertAll<VD3, VD3>( mbasenn, pt => M.Apply1( pt ).Normalize() );
                for( int k = 0; k < NM; k++ )
                {
                    newcrd[ k ] = M.ApplyInv1( newcrd[ k ] * mb[ k ] );
                }
                Array.Copy( newcrd, mbasenn, NM );
                res.Add( M );
                dres.Add( sderr1 );
                // Stops when the error changes by less than 0.000001 between passes; the first
                // pass can't stop, since sderr starts at Double.MaxValue. After 1000 passes the
                // matrix with the smallest error is returned.
                if( Math.Abs( sderr1 - sderr ) < 0.000001 )
                {
                    sderr = dres[ iter ];
                    return res[iter];
                }
                sderr = sderr1;
            }
            double ddmin = dres.Min();
            int imin = dres.IndexOf( ddmin );
            return res[imin];
        }

        public MarkersAlign()
        {
            Points = new List<VecPair>();
            m_savectr = false;
        }
        public MarkersAlign( VD3 _ctr )
        {
            Points = new List<VecPair>();
            m_ctr = _ctr;
            m_savectr = true;
        }

        public Int32 NMrk
        {
            get
            {
                return Points.Count;
            }
        }

        public void AddPair( ref VD3 fix, ref VD3 mov, double W )
        {
            VecPair vp = new VecPair();
            vp.fix = fix;
            vp.mov = mov;
            vp.W = W;
            Points.Add( vp );
        }

        /// <summary>
        /// Any c outside 0..2 gives 0.
        /// </summary>
        static double Coord( ref VD3 v, Int32 c )
        {
            switch( c )
            {
                case 0: return v.X;
                case 1: return v.Y;
                case 2: return v.Z;
            }
            return 0;
        }

        static void VAddMul( ref VD3 v, ref VD3 w, double W )
        {
            v.X += w.X * W;
            v.Y += w.Y * W;
            v.Z += w.Z * W;
        }

        static void VMul( ref VD3 v, double w )
        {
            v.X *= w;
            v.Y *= w;
            v.Z *= w;
        }

        public Matr GetTransform( bool qfirst )
        {
            double sderr;
            return GetTransform( qfirst, out sderr );
        }
        /// <summary>
        /// The result translates by -movc, rotates, then translates by fixc. sderr is the weighted
        /// RMS residual over Points as they are then stored, which is centred.
        /// </summary>
        public Matr GetTransform( bool qfirst, out double sderr )
        {
            NPoints = Points.Count;

            VD3 fixc = new VD3( 0, 0, 0 );
            VD3 movc = new VD3( 0, 0, 0 );
            if( m_savectr )
            {
                fixc = m_ctr;
            }
            else
            {
                // Centres are weighted means; a total weight of zero makes them non-finite.
                double sw0 = 0;
                foreach( VecPair vpi in Points )
                {
                    VAddMul( ref fixc, ref vpi.fix, vpi.W );
                    VAddMul( ref movc, ref vpi.mov, vpi.W );
                    sw0 += vpi.W;
                }
                VMul( ref fixc, 1 / sw0 );
                VMul( ref movc, 1 / sw0 );
            }
            foreach( VecPair vpi in Points )
            {
                VAddMul( ref vpi.fix, ref fixc, -1 );
                VAddMul( ref vpi.mov, ref movc, -1 );
            }
            Matr Transform = Matr.Identity;
            XM = new double[ 3, 6 ];
            double mx;
            // Coarse fit: row c of XM holds the weighted sums of fix_c times each fix coordinate
            // (columns 0-2) and times each mov coordinate (columns 3-5), divided by the weighted
            // sum of fix_c squared.
            if( qfirst )
            {
                mx = GetAvPoint( 0 );
                double my = GetAvPoint( 1 );
                double mz = GetAvPoint( 2 );
                // Rows are sorted by that sum, largest first, because QOrt keeps row 0's
                // direction, adjusts row 1 and overwrites row 2 with a cross product, so the
                // weakest axis is the one discarded. If every fix point has Z = 0, the Z row is
                // 0/0 but sorts last and gets overwritten.
                if( mx < my )
                {
                    Xch( 0, 1, ref mx, ref my );
                }
                if( mx < mz )
                {
                    Xch( 0, 2, ref mx, ref mz );
                }
                if( my < mz )
                {
                    Xch( 1, 2, ref my, ref mz );
                }
                QOrt( 0 );
                QOrt( 3 );
                // Entry [i,j] is the dot product, over the three rows, of column j of the fix
                // frame with column i of the mov frame, combining the two frames into one
                // rotation; index 3 makes it a homogeneous 4x4.
                double[,] mm = new double[ 4, 4 ];
                mm[ 0, 0 ] = XM[ 0, 0 ] * XM[ 0, 3 ] + XM[ 1, 0 ] * XM[ 1, 3 ] + XM[ 2, 0 ] * XM[ 2, 3 ];
                mm[ 1, 0 ] = XM[ 0, 0 ] * XM[ 0, 4 ] + XM[ 1, 0 ] * XM[ 1, 4 ] + XM[ 2, 0 ] * XM[ 2, 4 ];
                mm[ 2, 0 ] = XM[ 0, 0 ] * XM[ 0, 5 ] + XM[ 1, 0 ] * XM[ 1, 5 ] + XM[ 2, 0 ] * XM[ 2, 5 ];
                mm[ 0, 1 ] = XM[ 0, 1 ] * XM[ 0, 3 ] + XM[ 1, 1 ] * XM[ 1, 3 ] + XM[ 2, 1 ] * XM[ 2, 3 ];
                mm[ 1, 1 ] = XM[ 0, 1 ] * XM[ 0, 4 ] + XM[ 1, 1 ] * XM[ 1, 4 ] + XM[ 2, 1 ] * XM[ 2, 4 ];
                mm[ 2, 1 ] = XM[ 0, 1 ] * XM[ 0, 5 ] + XM[ 1, 1 ] * XM[ 1, 5 ] + XM[ 2, 1 ] * XM[ 2, 5 ];
                mm[ 0, 2 ] = XM[ 0, 2 ] * XM[ 0, 3 ] + XM[ 1, 2 ] * XM[ 1, 3 ] + XM[ 2, 2 ] * XM[ 2, 3 ];
                mm[ 1, 2 ] = XM[ 0, 2 ] * XM[ 0, 4 ] + XM[ 1, 2 ] * XM[ 1, 4 ] + XM[ 2, 2 ] * XM[ 2, 4 ];
                mm[ 2, 2 ] = XM[ 0, 2 ] * XM[ 0, 5 ] + XM[ 1, 2 ] * XM[ 1, 5 ] + XM[ 2, 2 ] * XM[ 2, 5 ];
                mm[ 3, 3 ] = 1;
                Transform = new Matr( mm );
            }
            else
            {
                // Refinement: each pair adds three weighted rows stating that the cross product of
                // an unknown small rotation vector w with fix equals fix - mov; the X row is Z*w1
                // - Y*w2 = fix.X - mov.X. The values GetBest leaves in line[0..2] are read as w.
                SQMatr sqm = new SQMatr( 3 );
                double[] line = new double[ 4 ];
                foreach( VecPair vpi in Points )
                {
                    VD3 fix = vpi.fix;
                    VD3 mov = vpi.mov;
                    line[ 0 ] = 0;
                    line[ 1 ] = fix.Z;
                    line[ 2 ] = -fix.Y;
                    line[ 3 ] = fix.X - mov.X;
                    sqm.AddLine( line, vpi.W );
                    line[ 0 ] = -fix.Z;
                    line[ 1 ] = 0;
                    line[ 2 ] = fix.X;
                    line[ 3 ] = fix.Y - mov.Y;
                    sqm.AddLine( line, vpi.W );
                    line[ 0 ] = fix.Y;
                    line[ 1 ] = -fix.X;
                    line[ 2 ] = 0;
                    line[ 3 ] = fix.Z - mov.Z;
                    sqm.AddLine( line, vpi.W );
                    VAddMul( ref fix, ref mov, -1 );
                }
                sqm.GetBest( line );
                // Identity plus the skew matrix of w, a first-order rotation that QOrt then turns
                // into an exact one.
                XM[ 0, 0 ] = 1;
                XM[ 0, 1 ] = line[ 2 ];
                XM[ 0, 2 ] = -line[ 1 ];
                XM[ 1, 0 ] = -line[ 2 ];
                XM[ 1, 1 ] = 1;
                XM[ 1, 2 ] = line[ 0 ];
                XM[ 2, 0 ] = line[ 1 ];
                XM[ 2, 1 ] = -line[ 0 ];
                XM[ 2, 2 ] = 1;
                QOrt( 0 );
                double[,] mm = new double[ 4, 4 ];
                for( int i = 0; i < 3; i++ )
                {
                    for( int j = 0; j < 3; j++ )
                    {
                        mm[ i, j ] = XM[ i, j ];
                    }
                }
                mm[ 3, 3 ] = 1;
                Transform = new Matr( mm );
            }
            Matr M = Matr.Translation( -movc.X, -movc.Y, -movc.Z );
            Matr MC = Matr.Translation( fixc.X, fixc.Y, fixc.Z );
            M *= Transform;
            M *= MC;
            double dd1 = 0, sw = 0, ddc;
            foreach( VecPair vpi in Points )
            {
                VD3 mm = M.Apply( ref vpi.mov );
                ddc = vpi.fix.Dist2( mm );
                dd1 += ddc * vpi.W;
                sw += vpi.W;
            }
            sderr = Math.Sqrt( dd1 / sw );
            return M;
        }

        /// <summary>
        /// Returns the unnormalized weighted sum of squares of coordinate c, used as the row's sort
        /// key; a zero sum makes the row NaN.
        /// </summary>
        double GetAvPoint( Int32 c )
        {
            double Dist2 = 0;
            for( int k = 0; k < 6; k++ )
            {
                XM[ c, k ] = 0;
            }
            foreach( VecPair vpi in Points )
            {
                VD3 fix = vpi.fix;
                VD3 mov = vpi.mov;
                double v = Coord( ref fix, c );
                for( int i = 0; i < 3; i++ )
                {
                    XM[ c, i ] += v * Coord( ref fix, i ) * vpi.W;
                    XM[ c, 3 + i ] += v * Coord( ref mov, i ) * vpi.W;
                }
                Dist2 += v * v * vpi.W;
            }
            for( int k = 0; k < 6; k++ )
            {
                XM[ c, k ] /= Dist2;
            }
            return Dist2;
        }

        /// <summary>
        /// Gram-Schmidt on the 3-column block starting at k: row 0 is normalized, row 1 loses its
        /// row-0 part and is normalized, and row 2 becomes row0 × row1, making the block
        /// right-handed whatever row 2 held. A zero row 0 or 1 divides by zero.
        /// </summary>
        void QOrt( Int32 k )
        {
            double ss;
            for( Int32 i = 0; i < 2; i++ )
            {
                for( Int32 j = 0; j < i; j++ )
                {
                    ss = XM[ i, k ] * XM[ j, k ] + XM[ i, k + 1 ] * XM[ j, k + 1 ] + XM[ i, k + 2 ] * XM[ j, k + 2 ];
                    for( Int32 s = 0; s < 3; s++ )
                    {
                        XM[ i, k + s ] -= ss * XM[ j, k + s ];
                    }
                }
                ss = Math.Sqrt( XM[ i, k ] * XM[ i, k ] + XM[ i, k + 1 ] * XM[ i, k + 1 ] + XM[ i, k + 2 ] * XM[ i, k + 2 ] );
                XM[ i, k ] /= ss;
                XM[ i, k + 1 ] /= ss;
                XM[ i, k + 2 ] /= ss;
            }
            XM[ 2, k ] = XM[ 0, k + 1 ] * XM[ 1, k + 2 ] - XM[ 0, k + 2 ] * XM[ 1, k + 1 ];
            XM[ 2, k + 1 ] = XM[ 0, k + 2 ] * XM[ 1, k ] - XM[ 0, k ] * XM[ 1, k + 2 ];
            XM[ 2, k + 2 ] = XM[ 0, k ] * XM[ 1, k + 1 ] - XM[ 0, k + 1 ] * XM[ 1, k ];
        }

        /// <summary>
        /// Swaps rows a and b of XM together with their sort keys.
        /// </summary>
        void Xch( Int32 a, Int32 b, ref double a1, ref double a2 )
        {
            Double t = a1;
            a1 = a2;
            a2 = t;
            for( int k = 0; k < 6; k++ )
            {
                t = XM[ a, k ];
                XM[ a, k ] = XM[ b, k ];
                XM[ b, k ] = t;
            }
        }

        public static Matr DoSmartAlign( VD3[] mbase, VD3[] mset, bool UseDist, out int nmr, out double dxmax )
        {
            return DoSmartAlign( mbase, mset, UseDist, new VD3(), false, out nmr, out dxmax );
        }
        /// <summary>
        /// Keeps only pairs whose relative squared error is below a threshold and refits until the
        /// threshold stops shrinking. The error is the squared distance from the base point moved
        /// through M's inverse to the set point, divided by the moved point's squared length. The
        /// first threshold, 10, admits relative distances up to about 3.16.
        /// </summary>
        public static Matr DoSmartAlign( VD3[] mbase, VD3[] mset, bool UseDist, VD3 ctr, bool savectr, out int nmr, out double dxmax )
        {
            int N = mbase.Length;
            // This first fit weights by distance whatever UseDist says.
            Matr M = DoAlign( mbase, mset, true );
            if( savectr )
            {
                M.SetDisplacement( ctr );
            }
            dxmax = 10;
            nmr = N;
            while( true )
            {
                // nmr is the count kept by the last pass that tightened the threshold.
                if( nmr < 3 )
                {
                    return null;
                }
                ArrayList mb = new ArrayList();
                ArrayList ms = new ArrayList();
                Int32 ng = 0;
                for( int ks = 0; ks < N; ks++ )
                {
                    VD3 mm = mbase[ ks ];
                    VD3 mm1 = M.ApplyInv( ref mm );
                    double v = mm1.Dist2( mset[ ks ] ) / mm1.Dist2( VD3.Zero );
                    if( v < dxmax )
                    {
                        mb.Add( mbase[ ks ] );
                        ms.Add( mset[ ks ] );
                        ng++;
                    }
                }
                if( ng == 0 )
                {
                    return null;
                }
                VD3[] mbm = ( VD3[] )mb.ToArray( typeof( VD3 ) );
                VD3[] mse = ( VD3[] )ms.ToArray( typeof( VD3 ) );
                if( savectr )
                {
                    M = DoAlign( mbm, mse, UseDist, M );
                }
                else
                {
                    M = DoAlign( mbm, mse, UseDist );
                }
                List<double> vs = new List<double>();
                double dmax = 0;
                for( int ks = 0; ks < ng; ks++ )
                {
                    VD3 mm = mbm[ ks ];
                    VD3 mm1 = M.ApplyInv( ref mm );
                    double v = mm1.Dist2( mse[ ks ] ) / mm1.Dist2( VD3.Zero );
                    vs.Add( v );
                    if( dmax < v )
                    {
                        dmax = v;
                    }
                }
                if( vs.Count == 0 )
                {
                    return null;
                }
                // The new threshold comes from the median error. Below 0.001 it is 16 times the
                // median, i.e. 4 times the median relative distance (median 1e-6 gives 1.6e-5);
                // otherwise it is 0.9 times the largest error. The loop ends once the new value
                // isn't below dxmax, which stays the threshold that chose the returned fit's
                // pairs.
                vs.Sort();
                double dx1 = vs[ vs.Count / 2 ];
                if( dx1 < 0.0000000001 )
                    dx1 = 0.0000000001;
                dx1 = dx1 < 0.001 ? 16 * dx1 : dmax * 0.9;
                if( dx1 >= dxmax )
                    break;
                dxmax = dx1;
                nmr = ng;
            }
            return M;
        }

        /// <summary>
        /// Fits on accepted markers whose base name doesn't start with '&amp;' (an empty name
        /// throws). Trans is the inverse fit, carrying base points toward the found points, and
        /// ddmax is the square root of the final threshold, a relative distance.
        /// </summary>
        static public bool DoSmartAlign( MarkersCorrSet mset, bool UseDist, bool LimitNorm )
        {
            if( LimitNorm )
            {
                mset.SetBadNormals();
            }
            List<VD3> mfound = new List<VD3>();
            List<VD3> mbase = new List<VD3>();
            foreach( MarkerCorr mk in mset.Markers )
            {
                if( (mk.status == MarkerCorr.STATUS.STATUS_ACCEPTED) && (mk.MBase.Name[ 0 ] != '&') )
                {
                    mfound.Add( mk.MFound.Point3D );
                    mbase.Add( mk.MBase.Point3D );
                }
            }
            int nM;
            double dxmax;
            Matr M = DoSmartAlign( mbase.ToArray(), mfound.ToArray(), UseDist, out nM, out dxmax );
            if( M == null )
            {
                return false;
            }
            M = M.Inverse();
            mset.ddmax = Math.Sqrt( dxmax );
            mset.Trans = M;
            foreach( MarkerCorr mk in mset.Markers )
            {
                // Statuses are compared by enum order. From STATUS_BADNORMAL up, the given point
                // and distance are refreshed; from STATUS_FARDIST up, the marker is re-judged
                // against ddmax, including markers left out of the fit.
                if( mk.status >= MarkerCorr.STATUS.STATUS_BADNORMAL )
                {
                    VD3 mgiv = mk.MBase.Point3D;
                    mk.MGiven.Point3D = M.Apply( ref mgiv );
                    mk.SetDist();
                    if( mk.status >= MarkerCorr.STATUS.STATUS_FARDIST )
                    {
                        if( mk.dist > mset.ddmax )
                        {
                            mk.status = MarkerCorr.STATUS.STATUS_FARDIST;
                        }
                        else
                        {
                            mk.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Classifies markers without a fit: MGiven copies MBase, and dist is the base-to-found
        /// distance relative to the found point's distance from the origin; every STATUS_FARDIST
        /// marker starts accepted again.
        /// </summary>
        public static void Select3Sigma( MarkersCorrSet mset )
        {
            double d2 = 1e+100;
            double d2c;
            int n;
            List<double> d2l;
            double d2m;
            foreach( MarkerCorr mk in mset.Markers )
            {
                if( mk.status == MarkerCorr.STATUS.STATUS_FARDIST )
                {
                    mk.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
                }
                mk.MGiven = new MarkerAA( mk.MBase );
                VD3 mb = mk.MBase.Point3D;
                d2c = mb.Dist2( mk.MFound.Point3D ) / mk.MFound.Point3D.Dist2( VD3.Zero );
                mk.dist = Math.Sqrt( d2c );
            }
            // Repeatedly takes the median squared relative distance of accepted markers that are
            // within 16 times the current median, or within absolute distance 1000, until it stops
            // falling. The first pass, with d2 at 1e+100, takes every accepted marker; with none
            // the list is empty and indexing it throws.
            while( true )
            {
                n = 0;
                d2l = new List<double>();
                foreach( MarkerCorr mk in mset.Markers )
                {
                    if( mk.status == MarkerCorr.STATUS.STATUS_ACCEPTED )
                    {
                        double dd2 = MyMath.sqr( mk.dist );
                        double dd11 = mk.MBase.Point3D.Dist2( mk.MFound.Point3D );
                        if( dd2 < 16.0 * d2 || dd11 < 1000000 )
                        {
                            d2l.Add( dd2 );
                            n++;
                        }
                    }
                }
                d2l.Sort();
                d2m = d2l[ n / 2 ];
                if( d2m >= d2 )
                {
                    break;
                }
                d2 = d2m;
            }
            // The cut is 4 times the median relative distance: a median of 0.002 gives ddmax
            // 0.008, and accepted markers beyond it become STATUS_FARDIST.
            mset.ddmax = d2 = 4.0 * Math.Sqrt( d2 );
            foreach( MarkerCorr mk in mset.Markers )
            {
                if( (mk.status == MarkerCorr.STATUS.STATUS_ACCEPTED) && (mk.dist > d2) )
                {
                    mk.status = MarkerCorr.STATUS.STATUS_FARDIST;
                }
            }
        }
    }
}
