/*
 * Maps between real coordinates and integer indices on uniform axes, and provides a small
 * two-component index type. Grid turns a value v into an index by (v - V0) / DV, rounding in DToI
 * and flooring in SubCell. GridCut adds a point count NV and a cached end value VE so indices can
 * be range-checked. GridRect pairs one GridCut per axis and forwards each query to both. IDX
 * offers vector arithmetic, quarter turns and fixed neighbour offsets, and GridRect can be saved
 * to and reloaded from a binary stream.
 */
using System;
using System.IO;

//===============================================================
namespace norlania.lib.math.geom
//===============================================================
{
    //---------------------------------------------------------------
    public struct IDX
    //---------------------------------------------------------------
    {
        #region Basics
        public int I;
        public int J;
        public IDX( int i, int j ) { I = i; J = j; }

        static public readonly IDX Zero = new IDX( 0, 0 );
        static public readonly IDX X1P = new IDX( 1, 0 );
        static public readonly IDX X1M = new IDX( -1, 0 );
        static public readonly IDX Y1P = new IDX( 0, 1 );
        static public readonly IDX Y1M = new IDX( 0, -1 );
        /// <summary>
        /// Null uses int.MinValue in both components as a marker for no index.
        /// </summary>
        static public readonly IDX Null = new IDX( int.MinValue, int.MinValue );
        #endregion

        /// <summary>
        /// Row-major flattening: IDX(2,3) with _ny 5 gives 13, and FromInt(13, 5) returns IDX(2,3)
        /// again. The round trip holds only when 0 &lt;= J &lt; _ny, since IDX(0,7) with _ny 5
        /// gives 7, which FromInt turns into IDX(1,2).
        /// </summary>
        public int ToInt( int _ny ) { return I * _ny + J; } // ok for all legit inds
        public IDX FromInt( int _idx, int _ny )
        {
            int i = _idx / _ny; // I * maxJ
            int j = _idx - i * _ny; // remainder
            return new IDX( i, j );
        }

        // Correct for standard CS-Grids:
        public static bool operator ==( IDX x, IDX y ) { return x.I == y.I && x.J == y.J; }
        /// <summary>
        /// Written as the exact negation of ==, so the two operators never disagree.
        /// </summary>
        public static bool operator !=( IDX x, IDX y ) { return x.I != y.I || !(x.J == y.J); }
        /// <summary>
        /// Combines components with bitwise OR, e.g. IDX(1,0) | IDX(0,2) gives IDX(1,2).
        /// </summary>
        public static IDX operator |( IDX x, IDX y ) { return new IDX( x.I | y.I, x.J | y.J ); }
        public static IDX operator +( IDX x, IDX y ) { return new IDX( x.I + y.I, x.J + y.J ); }
        public static IDX operator -( IDX x, IDX y ) { return new IDX( x.I - y.I, x.J - y.J ); }
        public static IDX operator *( IDX x, int y ) { return new IDX( x.I * y, x.J * y ); }
        public static IDX operator /( IDX x, int y ) { return new IDX( x.I / y, x.J / y ); }

        public bool Equals( IDX idx ) { return this == idx; }
        public override bool Equals( object x ) { return (x is IDX) && this == (IDX)x; }
        public override int GetHashCode() { return I.GetHashCode() ^ J.GetHashCode(); }
        public override string ToString() { return "[" + I + ", " + J + "]"; }

        /// <summary>
        /// Quarter turns of the offset: DirRight maps X1P (1,0) to Y1M (0,-1), DirLeft maps it to
        /// Y1P (0,1), and DirBack negates both parts.
        /// </summary>
        public IDX DirRight { get { return new IDX( J, -I ); } }
        public IDX DirLeft { get { return new IDX( -J, I ); } }
        public IDX DirBack { get { return new IDX( -I, -J ); } }

        #region DIR
        // Up vs. Left swapped because Y down
        public enum DIR { LEFT, RIGHT, UP, DOWN };
        #endregion DIR
        #region V2F
        public IDX V2F0 { get { return this; } }
        public IDX V2F1 { get { return new IDX( I - 1, J ); } }
        public IDX V2F2 { get { return new IDX( I - 1, J - 1 ); } }
        public IDX V2F3 { get { return new IDX( I, J - 1 ); } }
        #endregion V2F
        #region F2V
        /// <summary>
        /// Each F2Vk undoes V2F of index (k+2) mod 4: V2F2 subtracts (1,1) and F2V0 adds it back,
        /// V2F1 pairs with F2V3, V2F3 with F2V1 and V2F0 with F2V2.
        /// </summary>
        public IDX F2V0 { get { return new IDX( I + 1, J + 1 ); } }
        public IDX F2V1 { get { return new IDX( I /*+ 0*/, J + 1 ); } }
        public IDX F2V2 { get { return new IDX( I /*+ 0*/, J /*+ 0*/ ); } }
        public IDX F2V3 { get { return new IDX( I + 1, J /*+ 0*/ ); } }
        #endregion F2V
    }
    #region Grid
    //---------------------------------------------------------------
    public class Grid
    //---------------------------------------------------------------
    {
        #region v0+dv
        /// <summary>
        /// Origin value at index 0; m_dv is the step between neighbouring indices and divides every
        /// value-to-index conversion.
        /// </summary>
        protected double m_v0;
        protected double m_dv;
        //---------------------------------------
        public double V0 { get { return m_v0; } }
        public double DV { get { return m_dv; } }
        #endregion v0+dv
        //---------------------------------------
        protected Grid() { m_v0 = m_dv = 0.0; }
        public Grid( double v0, double dv ) { m_v0 = v0; m_dv = dv; }

        #region standard
        /// <summary>
        /// Casting to object compares references, so this null check does not re-enter the
        /// operator; two nulls are equal, while null and a grid are not.
        /// </summary>
        public static bool operator ==( Grid ga, Grid gb ) {
            if( null == (object)ga ) return null == (object)gb;
            return ga.Equals( gb );
        }
        public static bool operator !=( Grid ga, Grid gb ) { return !(ga==gb); }
        public override bool Equals( object x ) { return (x is Grid) && Equals((Grid)x); }
        public override int GetHashCode() { double v = this.V0; return v.GetHashCode() ^ this.DV.GetHashCode(); }
        #endregion standard
        #region debug/dump
        public virtual string _ToString() 
        {
            return string.Format( "#@{0}, {1}", V0, DV );
        }
        public override string ToString()
        {
            return "#<" + GetType().Name + " " + _ToString() + ">";
        }
        #endregion debug/dump
        //---------------------------------------
        public bool Equals( Grid g )
        {
            // (Grid)null == g calls the operator above with ga null, which returns true only when
            // g is null, so a null argument yields false.
            if( (Grid)null == g ) return false;
            return m_v0 == g.m_v0 && m_dv == g.m_dv;
        }
        #region DtoI, IToD, SubCell
        /// <summary>
        /// Value to index via MyMath.Round of the scaled index; IToD goes back as V0 + i * DV, and
        /// its double overload accepts fractional indices.
        /// </summary>
        public int DToI( double v ) { return MyMath.Round( ( v - m_v0 ) / m_dv ); }
        public double IToD( int i ) { return m_v0 + i * m_dv; }
        public double IToD( double i ) { return m_v0 + i * m_dv; }
        /// <summary>
        /// Floors instead of rounding and returns the fraction in cdx: with V0 0 and DV 0.5, v 1.3
        /// gives index 2 and cdx 0.6, and v -0.2 gives index -1 and cdx 0.6.
        /// </summary>
        public int SubCell( double v, out double cdx )
        {
            double fdx = ( v - m_v0 ) / m_dv; int idx = (int)Math.Floor( fdx ); cdx =  fdx - idx;
            return idx;
        }
        public double DInd( double v ) { return ( v - m_v0 ) / m_dv; } // scaled index (fractional)
        #endregion DtoI,...
    };
    #endregion Grid
    #region GridCut
    //---------------------------------------------------------------
    public class GridCut : Grid
    //---------------------------------------------------------------
    {
        protected int m_nv;
        protected double mc_ve; // cached final coord
        //---------------------------------------
        public int NV { get { return m_nv; } }
        public double VE { get { return mc_ve; } }
        //---------------------------------------
        public GridCut( double v0, double dv, int nv )
          : base( v0, dv )
        {
            // VE is the value at the last index NV - 1, computed once here: V0 10, DV 2 and NV 5
            // give VE 18.
            m_nv = nv; mc_ve = V0 + ( NV - 1 ) * DV;
        }

        //---------------------------------------
        #region standard
        public static bool operator ==( GridCut ga, GridCut gb ) {
            if( null == (object)ga ) return null == (object)gb;
            return ga.Equals( gb );
        }
        public static bool operator !=( GridCut ga, GridCut gb ) { return !(ga==gb); }
        public override bool Equals( object x ) { return (x is GridCut) && this == ((GridCut)x); }
        public override int GetHashCode() { return base.GetHashCode() ^ this.NV.GetHashCode(); }
        #endregion standard
        #region debug/dump
        public override string _ToString()
        {
            return string.Format( "#[{0:0.00000}, {1:0.00000}], {2}x{3:0.000000}",
              V0, VE, NV, DV );
        }
        #endregion debug/dump
        //---------------------------------------
        public bool Equals( GridCut gc )
        {
            // base.Equals returns false for null, and && then skips gc.m_nv, so a null argument
            // gives false without a dereference.
            return base.Equals(gc) && m_nv == gc.m_nv;
        }
        #region DtoI, Q
        /// <summary>
        /// Returns whether the rounded index lies in 0..NV-1; idx is assigned even when it falls
        /// outside that range.
        /// </summary>
        public bool DToI( double val, out int idx )
        {
            idx = DToI( val );
            return 0 <= idx && idx < NV;
        }
        /// <summary>
        /// Uses the same rounded index as DToI; BSubCell below instead range-checks the floored
        /// index from SubCell and also returns the fraction.
        /// </summary>
        public bool Contains( double val )
        {
            int idx = DToI( val );
            return 0 <= idx && idx < NV;
        }
        // CS-inspired: if true, out-vars are valid
        public bool BSubCell( double v, out int idx, out double cdx )
        { idx = SubCell( v, out cdx ); return idx >= 0 && idx < NV; }
        #endregion DtoI, Q
    };
    #endregion GridCut
    #region GridRect
    //===============================================
    public class GridRect
    //===============================================
    {
        /// <summary>
        /// The protected constructor leaves both axes null until LoadIn assigns them, and every
        /// property and query dereferences them.
        /// </summary>
        protected GridCut m_xbg;
        protected GridCut m_ybg;
        public GridCut XGrid { get { return m_xbg; } }
        public GridCut YGrid { get { return m_ybg; } }
        public double X0 { get { return XGrid.V0; } }
        public double Y0 { get { return YGrid.V0; } }
        public double DX { get { return XGrid.DV; } }
        public double DY { get { return YGrid.DV; } }
        public double XE { get { return XGrid.VE; } }
        public double YE { get { return YGrid.VE; } }
        public int NX { get { return XGrid.NV; } }
        public int NY { get { return YGrid.NV; } }
        protected GridRect() { m_xbg = m_ybg = null; }
        public GridRect( GridCut xbg, GridCut ybg ) { m_xbg = xbg; m_ybg = ybg; }
        public GridRect( double x0, double dx, int nx, double y0, double dy, int ny )
          {   m_xbg = new GridCut( x0, dx, nx );
              m_ybg = new GridCut( y0, dy, ny ); }
        /// <summary>
        /// Scales origins and steps by _cf but keeps the counts; with _cf 2, X0 1 and DX 0.5 become
        /// 2 and 1.
        /// </summary>
        public GridRect Scale( double _cf )
        {
            return new GridRect( X0*_cf, DX*_cf, NX, Y0*_cf, DY*_cf, NY );
        }

        //---------------------------------------
        #region standard
        public static bool operator ==( GridRect ga, GridRect gb ) {
            if( null == (object)ga ) return null == (object)gb;
            return ga.Equals( gb );
        }
        public static bool operator !=( GridRect ga, GridRect gb ) { return !(ga==gb); }
        public override bool Equals( object x ) { return (x is GridRect) && Equals((GridRect)x); }
        public override int GetHashCode() { return XGrid.GetHashCode() ^ YGrid.GetHashCode(); }
        #endregion standard
        #region debug/dump/save
        public override String ToString()
        {
            return string.Format("<GR {0}; {1}>", XGrid._ToString(), YGrid._ToString());
        }
        #endregion debug/dump/save
        //---------------------------------------
        public bool Equals( GridRect gr )
        {
            if( (object)gr == null ) return false;
            // Uses GridCut ==, so the axes compare by V0, DV and NV rather than by reference.
            return m_xbg == gr.m_xbg && m_ybg == gr.m_ybg;
        }
        #region DtoI, IToD
        public bool ContainsX( double xv ) { return m_xbg.Contains( xv ); }
        public bool ContainsY( double yv ) { return m_ybg.Contains( yv ); }
        public bool Contains( double xv, double yv )
          {   return m_xbg.Contains( xv ) && m_ybg.Contains( yv ); }
        public int XDToI( double xval ) { return m_xbg.DToI( xval ); }
        public int YDToI( double yval ) { return m_ybg.DToI( yval ); }
        public bool XSubCell( double v, out int idx, out double cdx ) { return m_xbg.BSubCell( v, out idx, out cdx ); }
        public bool YSubCell( double v, out int idx, out double cdx ) { return m_ybg.BSubCell( v, out idx, out cdx ); }
        public bool DToI( double xv, double yv, out int ix, out int iy )
        {
            // Combining the calls with && would skip the y call when x fails and leave iy
            // unassigned, which out parameters forbid.
            bool bx = m_xbg.DToI( xv, out ix ); // must be executed always
            bool by = m_ybg.DToI( yv, out iy );
            return bx && by;
        }
        public bool IToD( double ix, double iy, out double xv, out double yv )
        {
            xv = m_xbg.IToD( ix ); yv = m_ybg.IToD( iy );
            // Both values are produced even when the indices are outside; the range test works on
            // fractional indices, so ix NV - 0.5 still counts as inside.
            return m_xbg.NV > ix && 0 <= ix && m_ybg.NV > iy && 0 <= iy;
        }
        public void GetDInd( double xv, double yv, out double ix, out double iy )
        {
            ix = m_xbg.DInd( xv ); iy = m_ybg.DInd( yv );
        }
        #endregion DtoI, IToD
        //---------------------------------------
        public void Save( BinaryWriter bw )
        {
            // The layout per axis is an Int32 count, then origin and step as doubles, x axis
            // first, 40 bytes in all; LoadIn must read in this order.
            bw.Write( m_xbg.NV ); bw.Write( (double)m_xbg.V0 );bw.Write((double)m_xbg.DV );
            bw.Write( m_ybg.NV ) ;bw.Write( (double)m_ybg.V0 );bw.Write((double)m_ybg.DV );
        }
        public void LoadIn( BinaryReader br )
        {
            int n; double v0, dv;
            n = br.ReadInt32();v0 = br.ReadDouble();dv = br.ReadDouble();
            // Builds new GridCut objects, replacing both axes and recomputing VE from the loaded
            // values.
            m_xbg = new GridCut( v0, dv, n );
            n = br.ReadInt32();v0 = br.ReadDouble();dv = br.ReadDouble();
            m_ybg = new GridCut( v0, dv, n );
        }
    };
    #endregion GridRect
}
