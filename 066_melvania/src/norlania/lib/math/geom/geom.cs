/*
 * Provides integer 2-D indices and uniform grids that convert between real coordinates and node
 * indices. IDX holds an (I, J) pair with arithmetic, quarter-turn rotations and the offsets
 * between vertices and the facets around them. Grid stores an origin V0 and a spacing DV, GridCut
 * adds a node count NV and the last node VE, and GridRect pairs an X and a Y GridCut and passes
 * each query to the matching axis. Equality on every grid class compares stored values, not
 * references. GridRect.Save and LoadIn share one field order, so a stream written by one can only
 * be read back by the other.
 */
using System;
using System.IO;

namespace norlania.lib.math.geom
{
    public struct IDX
    {
        #region Members

        public int I;
        public int J;

        #endregion
        
        #region Special Values

        public static readonly IDX Zero = new IDX(0, 0);

        public static readonly IDX X1P = new IDX(1, 0);
        public static readonly IDX X1M = new IDX(-1, 0);
        public static readonly IDX Y1P = new IDX(0, 1);
        public static readonly IDX Y1M = new IDX(0, -1);

        /// <summary>
        /// Sentinel meaning no index. It is compared with == like any other value, so int.MinValue
        /// in both components must never be a real index.
        /// </summary>
        public static readonly IDX Null = new IDX(int.MinValue, int.MinValue);

        #endregion

        #region Constructors

        public IDX(int i, int j)
        {
            I = i;
            J = j;
        }

        /// <summary>
        /// Flattens the pair to a row-major offset, with _ny as the length of the J axis: I=2, J=3,
        /// _ny=10 gives 23.
        /// </summary>
        public int ToInt(int _ny)
        {
            return I * _ny + J;
        }

        /// <summary>
        /// Inverse of ToInt. It reads nothing from the instance, so any IDX can call it. For 23 and
        /// _ny=10, i=2 and j=23-20=3. Integer division truncates toward zero, so -3 gives (0, -3):
        /// that still maps back to -3 through ToInt, but J falls outside [0, _ny). A _ny of zero
        /// throws DivideByZeroException.
        /// </summary>
        public IDX FromInt(int _idx, int _ny) {
            int i = _idx / _ny;
            int j = _idx - i * _ny;
            return new IDX(i, j);
        }






        #endregion

        #region Operators

        public static bool operator ==(IDX x, IDX y)
        {
            return x.I == y.I && x.J == y.J;
        }

        public static bool operator !=(IDX x, IDX y)
        {
            return x.I != y.I || x.J != y.J;
        }

        /// <summary>
        /// Combines the pairs component-wise with bitwise OR, so [1, 0] | [0, 2] gives [1, 2].
        /// </summary>
        public static IDX operator |(IDX x, IDX y)
        {
            return new IDX(x.I | y.I, x.J | y.J);
        }

        public static IDX operator +(IDX x, IDX y)
        {
            return new IDX(x.I + y.I, x.J + y.J);
        }

        public static IDX operator -(IDX x, IDX y)
        {
            return new IDX(x.I - y.I, x.J - y.J);
        }

        public bool Equals(IDX idx)
        {
            return this == idx;
        }

        public override bool Equals(object x)
        {
            return x is IDX && this == (IDX)x;
        }

        /// <summary>
        /// Mixes both components with XOR, so pairs that are equal under == always give equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return I.GetHashCode() ^ J.GetHashCode();
        }

        public override string ToString()
        {
            return "["+I+", "+J+"]";
        }

#endregion

        #region Directional IDXs

        public IDX DirRight 
        {
            get { return new IDX( J, -I); } 
        } 

        /// <summary>
        /// Turns the other way from DirRight: X1P.DirLeft is Y1P, and DirLeft of DirRight gives
        /// back the original.
        /// </summary>
        public IDX DirLeft 
        {
            get { return new IDX(-J,  I); } 
        } 

        /// <summary>
        /// Negates both components, which equals two DirRight or two DirLeft turns.
        /// </summary>
        public IDX DirBack 
        {
            get { return new IDX(-I, -J); } 
        } 

        #endregion

        #region a few more operators for computing

        public static IDX operator*(IDX x, int y) 
        {
            return new IDX(x.I*y, x.J*y);
        } 

        /// <summary>
        /// Divides each component with integer truncation toward zero: [-3, 5] / 2 gives [-1, 2]. A
        /// zero divisor throws DivideByZeroException.
        /// </summary>
        public static IDX operator/(IDX x, int y) 
        {
            return new IDX(x.I/y, x.J/y);
        }

        #endregion

        #region facet corners in lr sys

        public IDX V2F0 { get { return this;              } }
        public IDX V2F1 { get { return new IDX(I-1,   J); } }
        public IDX V2F2 { get { return new IDX(I-1, J-1); } }
        public IDX V2F3 { get { return new IDX(I  , J-1); } }

        /// <summary>
        /// For facet (I, J), F2V0..F2V3 give its corner vertices. The two sets invert each other:
        /// V2Fk followed by F2V((k+2) mod 4) returns the vertex. For example, vertex [2, 2].V2F2 is
        /// facet [1, 1], and its F2V0 is [2, 2] again.
        /// </summary>
        public IDX F2V0 { get { return new IDX(I+1, J+1); } }
        public IDX F2V1 { get { return new IDX(I,   J+1); } }
        public IDX F2V2 { get { return this;              } }
        public IDX F2V3 { get { return new IDX(I+1,   J); } }
	

        #endregion

        public enum DIR { LEFT, RIGHT, UP, DOWN };

	}

    /// <summary>
    /// One-dimensional uniform lattice in which node i sits at V0 + i * DV. DV divides every
    /// conversion to an index, so it must be non-zero.
    /// </summary>
    public class Grid
    {
        #region Access Methods

        public double V0 { get { return m_v0; } }

        public double DV { get { return m_dv; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected, so only derived classes can call it. It leaves both origin and spacing at
        /// zero.
        /// </summary>
        protected Grid()
        {
            m_v0 = m_dv = 0.0;
        }

        public Grid(double v0, double dv)
        {
            m_v0 = v0;
            m_dv = dv;
        }

        #endregion

        #region Operators

        /// <summary>
        /// Casting to object stops this operator from calling itself. Two nulls are equal and a
        /// null never equals a non-null; otherwise Equals(Grid) compares the stored values.
        /// </summary>
        public static bool operator ==(Grid ga, Grid gb)
        {
            if ((object)ga == null)
                return null == (object)gb;
            return ga.Equals(gb);
        }

        public static bool operator !=(Grid ga, Grid gb)
        {
            return !(ga == gb);
        }

        public override bool Equals(object x)
        {
            return x is Grid && Equals((Grid)x);
        }

        public override int GetHashCode()
        {
            return V0.GetHashCode() ^ DV.GetHashCode();
        }

        /// <summary>
        /// Value part of ToString. Subclasses override it so that ToString and GridRect.ToString
        /// print their own fields.
        /// </summary>
        public virtual string _ToString()
        {
            return String.Format("#@{0}, {1}", V0, DV);
        }

        public override string ToString()
        {
            return "#<" + GetType().Name + " " + _ToString() + ">";
        }

        /// <summary>
        /// The null test goes through operator ==, which takes its object-cast branch and so does
        /// not call back into this method.
        /// </summary>
        public bool Equals(Grid g)
        {
            if ((Grid)null == g)
                return false;
            return m_v0 == g.m_v0 && m_dv == g.m_dv;
        }

        #endregion

        #region Reclines

        /// <summary>
        /// Maps a value to a node index by rounding its fractional position (v - V0) / DV with
        /// MyMath.Round. It is the counterpart of IToD and checks no range.
        /// </summary>
        public int DToI(double v)
        {
            return MyMath.Round((v - m_v0) / m_dv);
        }

        public double IToD(int i)
        {
            return m_v0 + i * m_dv;
        }

        /// <summary>
        /// This overload lets fractional indices, such as those from DInd, map back to coordinates:
        /// with V0=1 and DV=0.5, i=2.5 gives 2.25.
        /// </summary>
        public double IToD(double i)
        {
            return m_v0 + i * m_dv;
        }

        /// <summary>
        /// Splits the fractional position into the cell to its left, found by floor, and the offset
        /// within that cell, so cdx lies in [0, 1) up to floating-point rounding. With V0=0 and
        /// DV=0.5, v=1.3 gives 2.6, index 2 and cdx about 0.6; v=-0.2 gives -0.4, index -1 and cdx
        /// about 0.6.
        /// </summary>
        public int SubCell(double v, out double cdx)
        {
            double fidx = (v - m_v0) / m_dv;
            int iidx = (int)Math.Floor(fidx);
            cdx = fidx - iidx;

            return iidx;
        }

        /// <summary>
        /// Unrounded fractional index: the same quantity that DToI rounds and SubCell floors.
        /// </summary>
        public double DInd(double v)
        {
            return (v - m_v0) / m_dv;
        }
        #endregion

        #region Members
        protected double m_v0;
        protected double m_dv;
        #endregion
    }

    public class GridCut : Grid
    {
        #region Access Methods
		public int NV { get { return m_nv; } }
        public double VE { get { return mc_ve; } }	
        #endregion

        #region Constructors

        public GridCut(double v0, double dv, int nv)
            : base(v0, dv)
        {
            m_nv = nv;
            // VE is the last node, not one past it: V0=0, DV=0.5 and NV=5 give VE=2.0. The value
            // is cached here, so a subclass that changes m_v0, m_dv or m_nv must recompute mc_ve.
            mc_ve = V0 + (NV - 1) * DV;
        }

        #endregion

        #region Operators

        public static bool operator ==(GridCut ga, GridCut gb)
        {
            if ((object)ga == null)
                return null == (object)gb;
            return ga.Equals(gb);
        }

        public static bool operator !=(GridCut ga, GridCut gb)
        {
            return !(ga == gb);
        }

        public override bool Equals(object x)
        {
            // Goes through GridCut's operator ==, which ends in Equals(GridCut) and compares V0,
            // DV and NV.
            return x is GridCut && this == (GridCut)x;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ NV.GetHashCode();
        }

        public override string _ToString()
        {
            return String.Format("#[{0:0.00000}, {1:0.00000}], {2}x{3:0.000000}", V0, VE, NV, DV);
        }

        public bool Equals(GridCut gc)
        {
            // base.Equals returns false for null, and the && stops before gc.m_nv is read.
            return base.Equals(gc) && m_nv == gc.m_nv;
        }

        #endregion



        #region Reclines

        /// <summary>
        /// Returns the rounded index even when it is out of range; the bool tells whether it lies
        /// in [0, NV).
        /// </summary>
        public bool DToI(double val, out int idx)
        {
            idx = DToI(val);
            return 0 <= idx && idx < NV;
        }

        /// <summary>
        /// Membership depends on the index from DToI, not on the interval [V0, VE], so the result
        /// depends on how MyMath.Round treats positions just outside 0 and NV-1. BSubCell floors
        /// instead, so it rejects any value below V0.
        /// </summary>
        public bool Contains(double val)
        {
            int i = DToI(val);
            return 0 <= i && i < NV;
        }

        /// <summary>
        /// idx is the left node and cdx the offset from it. A value exactly at VE floors to NV-1
        /// and passes, but its right neighbour NV is out of range.
        /// </summary>
        public bool BSubCell(double v, out int idx, out double cdx)
        {
            idx = SubCell(v, out cdx);
            return idx >= 0 && idx < NV;
        }

        #endregion

        #region Members and Properties
        protected int m_nv;
        protected double mc_ve;
        #endregion
    }

    public class GridRect
    {
        #region Constructors

        protected GridRect() 
        {
            // Leaves both axes null. LoadIn must fill them before any other member is used, since
            // every accessor dereferences them.
            m_xbg = m_ybg = null;
        }

        public GridRect(GridCut xbg, GridCut ybg)
        {
            m_xbg = xbg;
            m_ybg = ybg;
        }

        public GridRect(double x0, double dx, int nx, double y0, double dy, int ny)
        {
            m_xbg = new GridCut(x0, dx, nx);
            m_ybg = new GridCut(y0, dy, ny);
        }

        /// <summary>
        /// Multiplies the origins and spacings by _cf and keeps the node counts. With _cf=2, X0=1
        /// and DX=0.5 become 2 and 1, so each node moves to twice its coordinates.
        /// </summary>
        public GridRect Scale(double _cf)
        {
            return new GridRect(X0 * _cf, DX * _cf, NX, Y0 * _cf, DY * _cf, NY);
        }

        #endregion

        #region Access Methods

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

        #endregion

        #region Operators

        public static bool operator ==(GridRect ga, GridRect gb)
        {
            if ((object)ga == null)
                return null == (object)gb;
            return ga.Equals(gb);
        }

        public static bool operator !=(GridRect ga, GridRect gb)
        {
            return !(ga == gb);
        }

        public override bool Equals(object x)
        {
            return x is GridRect && Equals((GridRect)x);
        }

        public override int GetHashCode()
        {
            return XGrid.GetHashCode() ^ YGrid.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("<GR {0}; {1}>", XGrid._ToString(), YGrid._ToString());
        }

        public bool Equals(GridRect gr)
        {
            if ((object)gr == null)
                return false;

            // Compares the axes with GridCut's operator ==, which is value equality on origin,
            // spacing and count for each axis.
            return XGrid == gr.XGrid && YGrid == gr.YGrid;
        }

        #endregion

        #region Reclines

        public bool ContainsX(double xv)
        {
            return m_xbg.Contains(xv);
        }

        public bool ContainsY(double yv)
        {
            return m_ybg.Contains(yv);
        }

        public bool Contains(double xv, double yv)
        {
            return m_xbg.Contains(xv) && m_ybg.Contains(yv);
        }

        public int XDToI(double xval)
        {
            return m_xbg.DToI(xval);
        }

        public int YDToI(double yval)
        {
            return m_ybg.DToI(yval);
        }

        public bool XSubCell(double v, out int idx, out double cdx)
        {
            return m_xbg.BSubCell(v, out idx, out cdx);
        }

        public bool YSubCell(double v, out int idx, out double cdx)
        {
            return m_ybg.BSubCell(v, out idx, out cdx);
        }

        public bool DToI(double xv, double yv, out int ix, out int iy)
        {
            // Both axes are converted even when the X index is out of range, so ix and iy are
            // always set for the caller.
            bool xr = m_xbg.DToI(xv, out ix);
            bool yr = m_ybg.DToI(yv, out iy);
            return xr && yr;
        }

        public bool IToD(double ix, double iy, out double xv, out double yv)
        {
            // The coordinates are computed and returned whatever the result. The range test uses
            // the fractional index, so ix = NV - 0.5 passes and ix = NV fails.
            xv = m_xbg.IToD(ix);
            yv = m_ybg.IToD(iy);
            return m_xbg.NV > ix && ix >= 0 && m_ybg.NV > iy && iy >= 0;
        }

        public void GetDInd(double xv, double yv, out double ix, out double iy)
        {
            ix = m_xbg.DInd(xv);
            iy = m_ybg.DInd(yv);
        }

        public void Save(BinaryWriter bw)
        {
            // Writes each axis, X then Y, as count, origin and spacing. BinaryWriter stores them
            // as one little-endian Int32 and two doubles, 20 bytes per axis and 40 in all.
            bw.Write(m_xbg.NV);
            bw.Write(m_xbg.V0);
            bw.Write(m_xbg.DV);
            bw.Write(m_ybg.NV);
            bw.Write(m_ybg.V0);
            bw.Write(m_ybg.DV);
        }

        public void LoadIn(BinaryReader br)
        {
            // Reads the values in exactly the order Save writes them. A stream shorter than 40
            // bytes makes BinaryReader throw EndOfStreamException.
            int nv = br.ReadInt32();
            double v0 = br.ReadDouble();
            double dv = br.ReadDouble();
            
            // The X axis is replaced before the Y values are read, so a failure partway through
            // leaves the new X axis paired with the old Y axis.
            m_xbg = new GridCut(v0, dv, nv);

            nv = br.ReadInt32();
            v0 = br.ReadDouble();
            dv = br.ReadDouble();

            m_ybg = new GridCut(v0, dv, nv);
        }

        #endregion

        #region Members
        protected GridCut m_xbg;
        protected GridCut m_ybg;
        #endregion
    }
}
