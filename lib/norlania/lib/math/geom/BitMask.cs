/*
 * Holds a two-dimensional grid of NX by NY bits in a MyBitArray, with cell (ix, iy) at linear
 * index ix * NY + iy. On that grid it offers per-cell access, whole-mask logic, binary morphology,
 * flood fills, connected-area labelling, bounding boxes, line drawing and binary save and load.
 * Loops that step by NY for x neighbours and by 1 for y neighbours rely on this same layout.
 * Dilation, Erosion, Opening and Closing read this mask and return a copy, while RemoveSP, the
 * fills and the All... logic methods change the mask itself. LoadIn reads back the header and
 * words that Save writes.
 */
using System;
using Int_32 = System.Int32;
using Int_32_P = System.Int32[];
using Int_16 = System.Int16;
using Bits_32 = System.Int32;
using norlania.lib.math.io;

namespace norlania.lib.math.geom {

  public class BitMask
  {

    /// <summary>
    /// Width and height of the grid; only initNew and LoadIn assign them.
    /// </summary>
    protected Int_32 m_nx;
    protected Int_32 m_ny;
    /// <summary>
    /// Packed cells; when built through the protected constructor this is the caller's own array
    /// until a logic method replaces it.
    /// </summary>
    protected MyBitArray m_bits;

    public int NX { get { return m_nx; } }
    public int NY { get { return m_ny; } }

    public int Count { get { return m_nx * m_ny; } }

    /// <summary>
    /// Returns the live storage, not a copy, so writes through it change this mask.
    /// </summary>
    public MyBitArray MyBitArray { get { return m_bits; } }
    
    /// <summary>
    /// Example with NY = 4: cell (2, 1) maps to 2 * 4 + 1 = 9, and I2IDX (9) gives back (2, 1); no
    /// range check is made.
    /// </summary>
    public int aIdx (int ix, int iy) { return (ix * m_ny + iy); }
    public int aIdx (IDX xy) { return (xy.I * m_ny + xy.J); }

    public IDX I2IDX (int i) { return new IDX (i / m_ny, i % m_ny); }

    /// <summary>
    /// Steps through cells in linear order with J fastest: with NY = 4, (0, 3) becomes (1, 0), and
    /// at the last cell (NX - 1, NY - 1) it returns false and leaves ii unchanged.
    /// </summary>
    public bool MoveToNext (ref IDX ii) {
      unchecked {
        Int_32 nw = 1 + ii.J;
        if (nw < m_ny) {
          ii.J = nw;
          return true;
        }
        nw = 1 + ii.I;
        if (nw < m_nx) {
          if (m_ny == 0)
            return false;    // to avoid infinite loop in caller
          ii.I = (Int_16) nw;
          ii.J = 0;
          return true;
        }
      }
      return false;
    }
    
    protected BitMask () { m_nx = m_ny = 0;  m_bits = null; }
    /// <summary>
    /// With ba null a new array of nx * ny bits is made; with bCopy the words are duplicated and
    /// the copy's Length set to nx * ny; otherwise ba itself becomes the storage and stays shared
    /// with the caller.
    /// </summary>
    protected void initNew (Int_32 nx, Int_32 ny, MyBitArray ba, bool bCopy) {
      if (ba == null)
        ba = new MyBitArray (nx * ny);
      else if (bCopy) {
        ba = new MyBitArray (ba);
        ba.Length = nx * ny;
      }
      m_nx = nx;
      m_ny = ny;
      m_bits = ba;
    }

    public BitMask (int nx, int ny) { initNew (nx, ny, null, false); }
    protected BitMask (int nx, int ny, MyBitArray ba) { initNew (nx, ny, ba, false); }
    /// <summary>
    /// The new mask gets its own copy of the words, so later changes to either mask leave the other
    /// as it is.
    /// </summary>
    public BitMask (BitMask bm) { initNew (bm.NX, bm.NY, bm.MyBitArray, true); }


    /// <summary>
    /// A null argument gives false.
    /// </summary>
    public bool IsSameDim (BitMask bm) { return (bm != null) && NX == bm.NX && NY == bm.NY; }

    public override bool Equals (Object x) { return (x is BitMask) && Equals ((BitMask) x); }

    /// <summary>
    /// The hash uses the dimensions and the first NX * NY bits, so equal masks hash alike.
    /// </summary>
    public override int GetHashCode () {
      int h = NX.GetHashCode () ^ NY.GetHashCode ();
      unchecked {
        for (Int_32 count = Count, ind = 0; ind < count; ind ++)
          h = h * 31 + (m_bits [ind] ? 1 : 0);
      }
      return h;
    }

    /// <summary>
    /// Different dimensions give false before any bit is read; otherwise only the first Count bits
    /// are compared.
    /// </summary>
    public bool Equals (BitMask x) {
      if (! IsSameDim (x))
        return false;
      for (Int_32 count = Count, ind = 0; ind < count; ind ++)
        if (m_bits [ind] != x.m_bits [ind])
          return false;
      return true;
    }

    public bool HasIndex (int x, int y) { return (0 <= x) && (x < NX) && (0 <= y) && (y < NY); }
    public bool HasIndex (IDX xy) { return (0 <= xy.I) && (xy.I < NX) && (0 <= xy.J) && (xy.J < NY); }

    [System.Diagnostics.Conditional ("DEBUG")]
    protected void checkIdx (int ix, int iy) { }
    [System.Diagnostics.Conditional ("DEBUG")]
    protected void checkIdx (IDX xy) { }
    
    /// <summary>
    /// None of the plain indexers or the Get/Set/ClearBit overloads check bounds; an out-of-grid
    /// pair still maps to some linear index, so (0, NY) reads cell (1, 0).
    /// </summary>
    public bool this [int ix, int iy] {
      get { return m_bits.Get (aIdx (ix, iy)); }
      set { m_bits.Set (aIdx (ix, iy), value); }
    }
    public bool GetBit (int ix, int iy) { return m_bits.Get (aIdx (ix, iy)); }
    public void SetBit (int ix, int iy) { m_bits.Set (aIdx (ix, iy), true); }
    public void ClearBit (int ix, int iy) { m_bits.Set (aIdx (ix, iy), false); }

    /// <summary>
    /// Stops at the first set cell; an NX or NY of zero gives true.
    /// </summary>
    public bool IsEmpty {
      get {
        for (int ix=0; ix<NX; ix++)
          for (int iy=0; iy<NY; iy++)
            if (this [ix, iy])
              return false;
        return true;
      }
    }

    public bool this [IDX xy] {
      get { return m_bits.Get (aIdx (xy)); }
      set { m_bits.Set (aIdx (xy), value); }
    }

    /// <summary>
    /// Outside the grid the getter yields defval and the setter does nothing, so kernel code can
    /// read past the edges without its own checks.
    /// </summary>
    public bool this [IDX xy, bool defval] {
      get { return HasIndex (xy) ? m_bits.Get (aIdx (xy)) : defval; }
      set { if (HasIndex (xy)) m_bits.Set (aIdx (xy), value); }
    }
    
    public bool GetBit (IDX ii) { return m_bits.Get (aIdx (ii.I, ii.J)); }
    public void SetBit (IDX ii) { m_bits.Set (aIdx (ii.I, ii.J), true); }
    public void ClearBit (IDX ii) { m_bits.Set (aIdx (ii.I, ii.J), false); }

    /// <summary>
    /// These overloads address the packed array directly; the meaningful range is 0 to Count - 1.
    /// </summary>
    public bool GetBit (int bi) { return m_bits.Get (bi); }
    public void SetBit (int bi) { m_bits.Set (bi, true); }
    public void ClearBit (int bi) { m_bits.Set (bi, false); }
    public bool this [int bi] {
      get { return m_bits.Get (bi); }
      set { m_bits.Set (bi, value); }
    }

    /// <summary>
    /// Counts over the first Count bits only, so CountBit (true) + CountBit (false) equals Count.
    /// </summary>
    public int CountBit (bool val) {
      int nw = 0;
      for (int ind = Count; ind-- > 0; ) {
        if (val == m_bits [ind])
          nw ++;
      }
      return nw;
    }
    
    /// <summary>
    /// Scans from the highest linear index down, so it returns the match with the largest ix, and
    /// the largest iy within that ix; IDX.Null if nothing matches.
    /// </summary>
    public IDX FindBit (bool val) {
      for (int ind = Count; ind-- > 0; ) {
        if (val == m_bits [ind])
          return I2IDX (ind);
      }
      return IDX.Null;
    }

    /// <summary>
    /// Fills whole words, so bits past Count in the last word change too.
    /// </summary>
    public void AllSame (bool val) { m_bits.SetAll (val); }
    /// <summary>
    /// Loops over this mask's NX and NY, so bm must be at least as large in both dimensions.
    /// </summary>
    public void AllSame (BitMask bm) {
      for (int ix=0; ix<NX; ix++) 
        for (int iy=0; iy<NY; iy++) 
          this [ix, iy] = bm [ix, iy];
    }
    /// <summary>
    /// Each logic method builds a new array and replaces m_bits, so any array obtained earlier
    /// through MyBitArray or passed to the protected constructor is no longer this mask's storage.
    /// </summary>
    public void AllNot () { m_bits = m_bits.Not (); }
    public void AllAnd (BitMask bm) { m_bits = m_bits.And (bm.MyBitArray); }
    public void AllOr (BitMask bm) { m_bits = m_bits.Or (bm.MyBitArray); }
    public void AllXor (BitMask bm) { m_bits = m_bits.Xor (bm.MyBitArray); }
    /// <summary>
    /// Computes this AND NOT bm, clearing every cell set in bm; bm keeps its bits because Not works
    /// on a copy.
    /// </summary>
    public void AllSubtract (BitMask bm) {
      MyBitArray tmp = new MyBitArray (bm.MyBitArray);
      tmp = tmp.Not ();
      m_bits = m_bits.And (tmp);
    }

    private static readonly IDX KXP = IDX.X1P;
    private static readonly IDX KXM = IDX.X1M;
    private static readonly IDX KYP = IDX.Y1P;
    private static readonly IDX KYM = IDX.Y1M;

    /// <summary>
    /// K38 lists nine offsets and K34 five, each with IDX.Zero in the middle; the NC arrays are the
    /// same lists without IDX.Zero, and K34DNC holds the four combined offsets of K38NC that K34NC
    /// lacks.
    /// </summary>
    public static readonly IDX [] K38 = new [] { KXM|KYM, KYM, KXP|KYM, KXM, IDX.Zero, KXP, KXM|KYP, KYP, KXP|KYP };
    private static readonly IDX [] K38NC = new [] { KXM|KYM, KYM, KXP|KYM, KXM, KXP, KXM|KYP, KYP, KXP|KYP };
    private static readonly IDX [] K34 = new [] { KYM, KXM, IDX.Zero, KXP, KYP };
    private static readonly IDX [] K34NC = new [] { KYM, KXM, KXP, KYP };
    private static readonly IDX [] K34DNC = new [] { KXM|KYM, KXP|KYM, KXM|KYP, KXP|KYP };

    /// <summary>
    /// Looks for the next cell from curr, trying the K34NC offsets first and then the K34DNC
    /// offsets. It skips prev, cells outside the grid and clear cells, and returns the first set
    /// cell it finds, or IDX.Null if there is none.
    /// </summary>
    public IDX Contour8Next (IDX curr, IDX prev) {
      IDX dir = prev - curr;
      foreach (IDX d in K34NC) {
        IDX casse = curr + d;
        if (casse == prev)
          continue;
        if (! HasIndex (casse))
          continue;
        if (m_bits [aIdx (casse)])
          return casse;
      }
      bool bHalfPlane = (dir != IDX.Zero) && ((dir.I == 0) || (0 == dir.J));
      foreach (IDX d in K34DNC) {
        IDX casse = curr + d;
        if (casse == prev)
          continue;
        if (bHalfPlane && (casse.I == prev.I || casse.J == prev.J))
          continue;
        if (! HasIndex (casse))
          continue;
        if (m_bits [aIdx (casse)])
          return casse;
      }
      return IDX.Null;
    }

    /// <summary>
    /// Counts in-grid cells kernc + offset whose bit equals val, stopping as soon as maxC is
    /// reached; cells outside the grid never count. With maxC = 1 the result is 0 or 1, telling
    /// whether any such cell exists.
    /// </summary>
    public int NearCount (IDX kernc, IDX [] kernii, bool val, int maxC) {
      if (maxC == 0)  return 0;
      int p4 = kernii.Length;
      int nw = 0;
      while (p4-- > 0) {
        IDX casse = kernc + kernii [p4];
        if (! HasIndex (casse))
          continue;
        if (m_bits [aIdx (casse)] != val)
          continue;
        if (++ nw >= maxC)
          return maxC;
      }
      return nw;
    }

    public int RemoveSP () { return RemoveSP (K38NC); }
    /// <summary>
    /// Flips each cell that has no in-grid kernel cell of its own value, by default over the eight
    /// K38NC offsets. Cells change in place in ix-then-iy order, so later cells see earlier flips.
    /// A cell whose kernel lies wholly outside the grid, as in a 1 by 1 mask, is always flipped.
    /// Returns the number of flips.
    /// </summary>
    public int RemoveSP (IDX [] kernii) {
      int nw = 0;
      for (int ix=0; ix<m_nx; ix++)
        for (int iy=0; iy<m_ny; iy++) {
          int aidx = aIdx (ix, iy);
          bool pix = m_bits [aidx];
          if (NearCount (new IDX (ix, iy), kernii, pix, 1) <= 0) {
            m_bits [aidx] = ! pix;
            nw ++;
          }
        }
      return nw;
    }

    /// <summary>
    /// Reads only this mask and writes into a copy, so newly set cells don't spread further within
    /// one call. A clear cell becomes set if any in-grid kernel cell is set, and nChanged counts
    /// these cells.
    /// </summary>
    public BitMask Dilation (IDX [] kernii, out int nChanged) {
      BitMask bmRes = new BitMask (this);
      int nc = 0;
      for (int ix=0; ix<m_nx; ix++) 
        for (int iy=0; iy<m_ny; iy++) {
          int aidx = aIdx (ix, iy);
          if ((! m_bits [aidx])
          && NearCount (new IDX (ix, iy), kernii, true, 1) >= 1) {
            bmRes.SetBit (aidx);
            nc ++;
          }
        }
      nChanged = nc;
      return bmRes;
    }
    /// <summary>
    /// A set cell is cleared if any in-grid kernel cell is clear; cells beyond the edge count as
    /// neither, so a completely full mask stays full.
    /// </summary>
    public BitMask Erosion (IDX [] kernii, out int nChanged) {
      BitMask bmRes = new BitMask (this);
      int nc = 0;
      for (int ix=0; ix<m_nx; ix++) 
        for (int iy=0; iy<m_ny; iy++) {
          int aidx = aIdx (ix, iy);
          if (m_bits [aidx]
          && NearCount (new IDX (ix, iy), kernii, false, 1) >= 1) {
            bmRes.ClearBit (aidx);
            nc ++;
          }
        }
      nChanged = nc;
      return bmRes;
    }

    /// <summary>
    /// nChanged is the net number of cells cleared: if erosion clears 10 and dilation then sets 7,
    /// it is 3.
    /// </summary>
    public BitMask Opening (IDX [] kernii, out int nChanged) {
      int n1; BitMask bmt;
      bmt = Erosion (kernii, out n1);
      int n2;  bmt = bmt.Dilation (kernii, out n2);
      nChanged = n1 - n2;
      return bmt;
    }
    /// <summary>
    /// nChanged is the net number of cells set: the cells dilation sets minus those erosion clears
    /// again.
    /// </summary>
    public BitMask Closing (IDX [] kernii, out int nChanged) {
      int n1; BitMask bmt;
      bmt = Dilation (kernii, out n1);
      int n2;  bmt = bmt.Erosion (kernii, out n2);
      nChanged = n1 - n2;
      return bmt;
    }

    /// <summary>
    /// Flood fill from pii, which must lie in the grid, flipping the seed's value over the area
    /// reached through the offsets X1M, X1P, Y1M and Y1P. A cell can be queued twice, but the check
    /// on dequeue skips it once it is flipped. Returns the number of cells flipped.
    /// </summary>
    public int FillRegionS (IDX pii) {
      bool val = ! GetBit (pii);
      System.Collections.Queue q = new System.Collections.Queue ();
      q.Enqueue (pii);
      int nw = 0, mq = 1;
      while (q.Count > 0) {
        IDX cit = (IDX) q.Dequeue ();
        if (val != this [aIdx (cit)]) {
          nw ++;
          this [aIdx (cit)] = val;
          IDX nit = cit + IDX.X1M;
          if (HasIndex (nit) && val != this [aIdx (nit)])
            q.Enqueue (nit);
          nit = cit + IDX.X1P;
          if (HasIndex (nit) && val != this [aIdx (nit)])
            q.Enqueue (nit);
          nit = cit + IDX.Y1M;
          if (HasIndex (nit) && val != this [aIdx (nit)])
            q.Enqueue (nit);
          nit = cit + IDX.Y1P;
          if (HasIndex (nit) && val != this [aIdx (nit)])
            q.Enqueue (nit);
          mq = Math.Max (q.Count, mq);
        }
      }
      return nw;
    }
    /// <summary>
    /// Fills like FillRegionS but with fewer queue entries. Each dequeued cell flips straight runs
    /// in the four K34NC directions, stopping at the edge or at a cell already at val. Along each
    /// run it queues only the first unflipped cell of each stretch on the DirRight and DirLeft
    /// sides.
    /// </summary>
    public int FillRegion (IDX pii) {
      bool val = ! GetBit (pii);
      System.Collections.Queue q = new System.Collections.Queue ();
      q.Enqueue (pii);
      int nw = 0, mq = 1;
      while (q.Count > 0) {
        IDX cit = (IDX) q.Dequeue ();
        if (val != this [aIdx (cit)]) {
          nw ++;
          this [aIdx (cit)] = val;
          for (int iDir=0; iDir<4; iDir++) {
            IDX dir = K34NC [iDir];
            IDX dr1 = dir.DirRight;
            IDX dl1 = dir.DirLeft;
            bool bQR = true, bQL = true;
            IDX nit = cit + dir;
            while (HasIndex (nit)) {
              if (this [aIdx (nit)] == val)  break;
              nw ++;  this [aIdx (nit)] = val;
              IDX dit = nit + dr1;
              if (HasIndex (dit)) {
                // bQR and bQL are set again when a side cell already holds val, so the next
                // unflipped stretch on that side gets its own queue entry.
                if (val == this [aIdx (dit)])   bQR = true;
                else if (bQR) { bQR = false;  q.Enqueue (dit); }
              }
              dit = nit + dl1;
              if (HasIndex (dit)) {
                if (val == this [aIdx (dit)])   bQL = true;
                else if (bQL) { bQL = false;  q.Enqueue (dit); }
              }
              nit = nit + dir;
            }
          }
          mq = Math.Max (q.Count, mq);
        }
      }
      return nw;
    }

    // returns the array of same dimensions as this mask
    // with cluster indices given by id codes > 0
    // contacting areas with id=0 (empty)
    public MemI SplitMap (out int NArea) {
      // Labels on a copy that is cleared as cells are taken, so this mask keeps its bits.
      BitMask mask = new BitMask (this);
      MemI _map = new MemI (NX, NY);
      // work is a stack of linear indices; each cell is cleared when pushed, so it is pushed at
      // most once and NX * NY entries are enough.
      int [] work = new int [NX * NY];
      int ix, iy;
      for (ix=0; ix<NX; ix++)
        for (iy=0; iy<NY; iy++)
          _map [ix, iy] = 0;
      int nw = 0;
      // Areas are numbered 1, 2, ... in the order of their lowest linear index. Here u - NY and u
      // + NY are the x neighbours and u - 1 and u + 1 the y neighbours, so areas join along x or y
      // but not diagonally.
      for (int ia = 0; ia < NX * NY; ia ++) {
        if (mask [ia]) {
          nw ++;
          int q = 0;
          work [q ++] = ia;
          mask.ClearBit (ia);
          _map [ia / NY, ia % NY] = nw;
          while (q > 0) {
            int u = work [-- q];
            int ix1 
            = u / NY
              ;
            int iy1 = u % NY;
            if (ix1 > 0 && mask [u - NY]) {
              _map [ix1- 1, iy1] = nw;
              mask.ClearBit (u - NY);
              work [q++] = u - NY;
            }
            if (ix1 < NX - 1 && mask [u + NY]) {
              _map [ix1+1, iy1] = nw;
              mask.ClearBit (u + NY);
              work [q++] = u + NY;
            }
            if (iy1 > 0 && mask [u - 1]) {
              _map [ix1, iy1- 1] = nw;
              mask.ClearBit (u - 1);
              work [q++] = u - 1;
            }
            if (iy1 < NY - 1 && mask [u + 1]) {
              _map [ix1, iy1+1] = nw;
              mask.ClearBit (u + 1);
              work [q++] = u + 1;
            }
          }
        }
      }
      NArea = nw;
      return _map;
    }

    /// <summary>
    /// Area label k from SplitMap goes to a_res [k - 1]; a mask with no set cell yields an empty
    /// array.
    /// </summary>
    public BitMask [] SplitArea () {
      BitMask [] a_res = null;
      int nArea;
      MemI _map = SplitMap (out nArea);
      a_res = new BitMask [nArea];
      for (int ix=0; ix<nArea;ix++)
        a_res [ix] = new BitMask (NX, NY);
      for (int ix=0; ix<NX;ix++)
        for (int iy=0; iy<NY;iy++) {
          int rgn = _map [ix,iy] - 1;
          if (rgn >= 0)
            a_res [rgn].SetBit (ix, iy);
        }
      return a_res;
    }

    /// <summary>
    /// Returns { x0, x1, y0, y1 } as half-open ranges over the cells labelled _area: cells at ix 2
    /// to 4 give x0 = 2 and x1 = 5. If no cell matches, all four values are 0.
    /// </summary>
    public static int [] BoundBox (MemI _map, int _area) {
      int nx = _map.NX, ny = _map.NY;
      int x0 = nx, x1 = 0;
      int y0 = ny, y1 = 0;
      for (int ix=0; ix<nx; ix++)
        for (int iy=0; iy<ny; iy++)
          if (_map [ix, iy] == _area) {
            x0 = Math.Min (x0, ix);
            x1 = Math.Max (x1, ix);
            y0 = Math.Min (y0, iy);
            y1 = Math.Max (y1, iy);
          }
      if (x0 > x1)
        x0 = y0 = x1 = y1 = 0;
      else {
        x1 ++;  y1 ++;
      }
      return new int [] { x0, x1, y0, y1 };
    }

    /// <summary>
    /// Same half-open bounds, taken over the set cells of this mask.
    /// </summary>
    public int [] BoundBox () {
      int x0 = NX, x1 = 0;
      int y0 = NY, y1 = 0;
      for (int ix=0; ix<NX; ix++)
        for (int iy=0; iy<NY; iy++)
          if (this [ix, iy]) {
            x0 = Math.Min (x0, ix);
            x1 = Math.Max (x1, ix);
            y0 = Math.Min (y0, iy);
            y1 = Math.Max (y1, iy);
          }
      if (x0 > x1)
        x0 = y0 = x1 = y1 = 0;
      else {
        x1 ++;  y1 ++;
      }
      return new int [] { x0, x1, y0, y1 };
    }

    /// <summary>
    /// Draws a line by integer error stepping. After the swap below, ix is the longer span; each of
    /// the ix steps moves one cell along it, and one cell along the shorter span whenever fm
    /// reaches ix, and then the end cell is set. From (0, 0) to (4, 2) it sets (0, 0), (1, 1), (2,
    /// 1), (3, 2) and (4, 2). There is no bounds check, so both ends must lie in the grid.
    /// </summary>
    public void AddLine (int x1, int y1, int x2, int y2) {
      int iax = 1, iay = 1, dx = 0, dy = 0;
      int ix = x2 - x1;
      int iy = y2 - y1;
      if (ix < 0) {
        iax = -1;
        ix = - ix;
      }
      if (iy < 0) {
        iay = -1;
        iy = - iy;
      }
      // For steep lines the roles swap: dx and dy carry the signs and iax and iay become 0, so y
      // moves on every step and x only when fm overflows.
      if (ix < iy) {
        dy = iay;
        dx = iax;
        iax = iay = 0;
        int jx = ix;
        ix = iy;
        iy = jx;
      }
      // Starting fm at half of ix rounds the shorter axis to the nearest cell.
      int fm = ix >> 1;
      for (int ip = 0; ip < ix; ip ++) {
        SetBit (x1, y1);
        fm += iy;
        if (fm >= ix) {
          x1 += dx;
          y1 += iay;
          fm -= ix;
        }
        x1  += iax;
        y1  += dy ;
      }
      SetBit (x1, y1);
    }

    /// <summary>
    /// True only if every kernel cell lies in the grid and equals kvals at the same index; a kernel
    /// cell beyond the edge fails the match.
    /// </summary>
    public bool SampleMatch (IDX kernc, IDX [] kernii, bool [] kvals) {
      int p4 = kernii.Length;
      while (p4-- > 0) {
        IDX mg = kernc + kernii [p4];
        if (! HasIndex (mg))
          return false;
        if (kvals [p4] != m_bits [aIdx (mg)])
          return false;
      }
      return true;
    }
    /// <summary>
    /// Writes bMatchVal where the kernel matches and its inverse elsewhere, addressed by this
    /// mask's linear index, so bmRes must have the same dimensions.
    /// </summary>
    public void HitMiss (BitMask bmRes, IDX [] kernii, bool [] kvals, bool bMatchVal) {
      for (int ix=0; ix<m_nx; ix++) 
        for (int iy=0; iy<m_ny; iy++) {
          int aidx = aIdx (ix, iy);
          IDX mg = new IDX (ix, iy);
          if (SampleMatch (mg, kernii, kvals))
            bmRes.m_bits [aidx] = bMatchVal;
          else
            bmRes.m_bits [aidx] = ! bMatchVal;
        }
    }

    protected bool [] mkSampleVals (IDX [] kernii, bool val) {
      int p4 = kernii.Length;
      bool [] v_res = new bool [p4];
      while (p4-- > 0)
        v_res [p4] = val;
      return v_res;
    }
    /// <summary>
    /// Hit-miss with all five K34 cells required set marks every cell where they are not all set,
    /// edge cells included; the AND keeps only set cells, giving each area's boundary.
    /// </summary>
    public BitMask MaskBorder () {
      BitMask bmRes = new BitMask (NX, NY);
      bool [] kvals = mkSampleVals (K34, true);
      HitMiss (bmRes, K34, kvals, false);
      bmRes.AllAnd (this);
      return bmRes;
    }

    /// <summary>
    /// Writes NX, NY, the word count and the packed words through MFIO.CprWrite32; 100 cells, for
    /// example, take (100 + 31) / 32 = 4 words.
    /// </summary>
    public void Save (System.IO.BinaryWriter bw) {
      Int_32 nb32 = (Count + 31) / 32;
      bw.Write (NX);
      bw.Write (NY);
      bw.Write (nb32);
      Int_32 [] va32 = new Int_32 [nb32];
      MyBitArray.CopyTo (va32, 0);
      MFIO.CprWrite32 (bw, va32, nb32);
      va32 = null;
    }

    /// <summary>
    /// Checks the header before allocating. Negative sizes, a cell count above Int32.MaxValue
    /// (computed as long so the product can't overflow) or a word count other than the rounded-up
    /// bit count all throw IOException. Fields are assigned only after every word is read, so a
    /// failed load leaves the mask unchanged.
    /// </summary>
    public void LoadIn (System.IO.BinaryReader br) {
      Int_32 nx = br.ReadInt32 ();
      Int_32 ny = br.ReadInt32 ();
      Int_32 nb32 = br.ReadInt32 ();
      long nbits = (long) nx * ny;
      if (nx < 0 || ny < 0 || nbits > Int_32.MaxValue || nb32 != (nbits + 31) / 32)
        throw new System.IO.IOException ("corrupted input in BitMask.Load");
      Int_32_P va32 = new int [nb32];
      if (MFIO.CprRead32 (br, va32, nb32) != nb32)
        throw new System.IO.IOException ("corrupted input in BitMask.Load");
      MyBitArray ba = new MyBitArray (va32);
      va32 = null;
      m_nx = nx;  m_ny = ny;  m_bits = ba;
      // The int [] constructor gives 32 bits per word, so the length is cut back to nx * ny.
      m_bits.Length = nx * ny;
    }

    /// <summary>
    /// Starts from the protected empty constructor, so all of the result's state comes from LoadIn.
    /// </summary>
    public static BitMask Load (System.IO.BinaryReader br) {
      BitMask v_res = new BitMask ();
      v_res.LoadIn (br);
      return v_res;
    }

  }
}
