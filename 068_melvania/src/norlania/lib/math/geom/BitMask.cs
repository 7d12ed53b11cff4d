/*
 * Stores a 2D grid of bits in one MyBitArray, with cell (ix, iy) at flat index ix*NY+iy, and runs
 * binary-image operations on it. Neighbor-based methods take an array of IDX offsets (the static
 * K* tables), add each offset to a cell and skip results outside the grid via HasIndex. NearCount
 * and SampleMatch are the shared probes behind single-pixel removal, dilation, erosion and
 * hit-or-miss. The flood fills and SplitMap spread from a seed with a queue or stack, and
 * SplitArea and the static BoundBox build on SplitMap's labels. Save and LoadIn write and read the
 * dimensions followed by the bits packed in 32-bit words.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using norlania.lib.math.io;
namespace norlania.lib.math.geom
{

   /// <summary>
   /// obj: 가로 세로 2차원 bit Map;
   /// 4연결 7x7 또는 14x14 까지의 kernel에 근거한 image processing 기능 지원;
   /// ----------------------------------------------
   /// 정의: NC- non center (include self bit);
   /// ----------------------------------------------
   /// XP-> X plus; XM-> X Minus (less than zero); 
   /// YP-> Y plus; YM-> Y Minus (less than zero); 
   /// ----------------------------------------------
   /// </summary>
   public class BitMask
   {
      /// <summary>
      /// Unit step offsets; the tables below combine them pairwise into the neighbor lists passed
      /// to the kernel methods.
      /// </summary>
      private static readonly IDX KXP = IDX.X1P;
      private static readonly IDX KXM = IDX.X1M;
      private static readonly IDX KYP = IDX.Y1P;
      private static readonly IDX KYM = IDX.Y1M;
      /// <summary>
      /// Nine entries, IDX.Zero among them, laid out as a 3x3 block; public so callers can pass it
      /// to the kernel methods.
      /// </summary>
      public static readonly IDX[] K38 = { (KXM | KYM), KYM, (KXP | KYM),
                                            KXM,     IDX.Zero,  KXP,
                                          (KXM | KYP), KYP,   (KXP | KYP) };
      /// <summary>
      /// The same eight entries as K38 without IDX.Zero, so a cell is not counted as its own
      /// neighbor; RemoveSP() uses it by default.
      /// </summary>
      private static readonly IDX[] K38NC = { (KXM | KYM), KYM, (KXP | KYM),
                                               KXM,             KXP,
                                             (KXM | KYP), KYP,   (KXP | KYP) };
      //
      private static readonly IDX[] K34   = { (KYM), (KXM),    IDX.Zero, KXP, KYP     };
      /// <summary>
      /// K34 without IDX.Zero. Contour8Next tries these entries before any diagonal, and FillRegion
      /// walks out from a cell along each of its four entries in order.
      /// </summary>
      private static readonly IDX[] K34NC = { (KYM), (KXM),   KXP,      KYP     };
      //
      private static readonly IDX[] K34DNC = { (KXM | KYM), (KXP | KYM), (KXM | KYP), (KXP | KYP)   };

      /// --------------------------------------------------
      /// members
      //super "MyBitArray"
      protected int m_nx, m_ny;
      /// <summary>
      /// Flat storage ordered by ix first: index ix*m_ny+iy. Its Length can exceed m_nx*m_ny when
      /// an array was passed in without copying.
      /// </summary>
      protected MyBitArray m_bits;

      public int NX { get { return (m_nx); } }
      public int NY { get { return (m_ny); } }
      public int Count { get { return (m_nx * m_ny); } }
      public MyBitArray MyBitArray { get { return (m_bits); } }

   /// --------------------------------------------------
   /// misc
   /// --------------------------------------------------

   /// 2D array index> 1D bit array's index
      public int aIdx(int ix, int iy) { return (ix * m_ny + iy); }
      public int aIdx(IDX xy) { return (xy.I * m_ny + xy.J); }
      /// <summary>
      /// Inverse of aIdx: with NY=3, flat index 7 gives (2, 1).
      /// </summary>
      public IDX I2IDX(int i) { return (new IDX(i / m_ny, i % m_ny)); }

      public bool MoveToNext(ref IDX ii)
      {
         int ja = 1 + ii.J;
         if (ja < m_ny) { ii.J = (short)ja; return (true); }
         int ia = 1 + ii.I;
         if (ia < m_nx)
         {
            // With no columns there is no cell (ia, 0) to move to.
            if (m_ny == 0) return (false);
            ii.I = (short)ia;
            ii.J = 0;
            return (true);
         }
         return (false);
      }

      /// --------------------------------------------------
      /// constructors
      /// --------------------------------------------------

      /// create
      protected BitMask()
      {
         m_nx = 0;
         m_ny = 0;
         m_bits = null;
      }

      /// <summary>
      /// A null array gets a fresh nx*ny array. With bCopy the given array is copied and its Length
      /// set to nx*ny, which trims or extends it. Otherwise the given array is stored as is, with
      /// no Length change.
      /// </summary>
      protected void initNew(int nx,int ny,MyBitArray ba,bool bCopy)
      {
         if(ba == null) ba = new MyBitArray(nx * ny); 
         else if(bCopy) 
         { 
            ba = new MyBitArray(ba); 
            ba.Length = (nx * ny);
         }
         m_nx = nx;
         m_ny = ny;
         m_bits = ba;
      }

      public BitMask(int nx,int ny) { initNew(nx,ny,null,false); }
      /// <summary>
      /// Stores ba itself (bCopy false), without adjusting its Length.
      /// </summary>
      protected BitMask(int nx,int ny,MyBitArray ba) { initNew(nx,ny,ba,false); }

      //copy input ba&nx,ny, 
      // NOTE: "input.ba.Lenght == input.nx*input.ny" is not true always.
      //       so in adjustment "Lenght" is needed.
      public BitMask(BitMask bm) { initNew(bm.NX,bm.NY,bm.MyBitArray,true); }

      //bit value compare
      public bool IsSameDim(BitMask bm)
      {
         // Null or a differing NX/NY gives false; a 2x3 mask and a 3x2 mask differ here even
         // though both hold six bits.
         if (bm != null) if (NX == bm.NX) if (NY == bm.NY) return (true);
         return (false);
      }

      public override bool Equals(object x)
      {
         if (x is BitMask) return (Equals((BitMask)x));
         return (false);
      }

      public override int GetHashCode()
      {
         // Hashes the dimensions and the first NX*NY bits, matching what Equals compares.
         int h = NX.GetHashCode() ^ NY.GetHashCode();
         int n = Count;
         unchecked { for (int i = 0; i < n; i++) h = (h * 31) + (m_bits[i] ? 1 : 0); }
         return (h);
      }

      /// <summary>
      /// Compares only the first NX*NY bits, so extra trailing Length in either array does not
      /// affect equality.
      /// </summary>
      public bool Equals(BitMask x)
      {
         if (!IsSameDim(x)) return (false);

         int n = Count;
         for (int i = 0; i < n; i++) if (m_bits[i] != x.m_bits[i]) return (false);
         return (true);
      }

      public bool HasIndex(int x, int y)
      {
         if ((0 <= x) && (x < NX) && (0 <= y)) return (y < NY);
         return (false);
      }

      public bool HasIndex(IDX xy)
      {
         if ((0 <= xy.I) && (xy.I < NX) && (0 <= xy.J)) return (xy.J < NY);
         return (false);
      }

      /// <summary>
      /// Compiled out unless DEBUG is defined, so calls to it vanish in release builds; the
      /// indexers below do not call it.
      /// </summary>
      [Conditional("DEBUG")]
      protected void checkIdx(int ix, int iy)
      {
         Debug.Assert(HasIndex(ix,iy),"INDEX out of bound");
      }

      [Conditional("DEBUG")]
      protected void checkIdx(IDX xy)
      {
         Debug.Assert(HasIndex(xy),"INDEX out of bound");
      }

      /// <summary>
      /// There is no bounds check: an out-of-range iy lands on another cell, e.g. (0, NY) addresses
      /// the same bit as (1, 0).
      /// </summary>
      public bool this[int ix,int iy] { get { return (m_bits.Get(aIdx(ix,iy))); } set { m_bits.Set(aIdx(ix,iy),value); } }
      public bool GetBit(int ix,int iy) { return (m_bits.Get(aIdx(ix,iy))); }
      public void SetBit(int ix,int iy) { m_bits.Set(aIdx(ix,iy),true);  }
      public void ClearBit(int ix,int iy) { m_bits.Set(aIdx(ix,iy),false); }

      public bool IsEmpty { get { for (int i = 0; i < NX; i++) for (int j = 0; j < NY; j++) if (this[i, j]) return (false); return (true); } }

      #region bool this[IDX xy]

      public bool this[IDX xy] { get { return (m_bits.Get(aIdx(xy))); } set { m_bits.Set(aIdx(xy),value); } }

      /// <summary>
      /// Out-of-grid reads return defval and out-of-grid writes are ignored, so neighbor code can
      /// probe past the edges.
      /// </summary>
      public bool this[IDX xy, bool defval]
      {
         get { return (HasIndex(xy) ? m_bits.Get(aIdx(xy)) : defval); }
         set { if (HasIndex(xy)) m_bits.Set(aIdx(xy), value); }
      }

      #endregion bool this[IDX xy]

      public bool GetBit(IDX ii) { return (m_bits.Get(aIdx(ii.I,ii.J))); }
      public void SetBit(IDX ii) { m_bits.Set(aIdx(ii.I,ii.J),true);  }
      public void ClearBit(IDX ii) { m_bits.Set(aIdx(ii.I,ii.J),false); }

      /// 1d index
      public bool GetBit(int bi) { return (m_bits.Get(bi)); }
      public void SetBit(int bi) { m_bits.Set(bi,true);  }
      public void ClearBit(int bi) { m_bits.Set(bi,false); }
      public bool this[int bi] { get { return (m_bits.Get(bi)); } set { m_bits.Set(bi,value); } }

      //count bits equal to 'val'
      public int CountBit(bool val)
      {
         int c = 0;
         // Counts over the first Count bits only, ignoring any extra Length.
         int i = Count;
         while (i-- > 0) if (val == m_bits[i]) c++;
         return (c);
      }

      //find 'val' position, if search failed(null status), it returns null IDX
      public IDX FindBit(bool val)
      {
         // Scans downward from the last flat index, so the match returned has the largest I, then
         // the largest J. With no match, including a 0-size mask, IDX.Null is returned.
         int i = Count;
         while (i-- > 0) if (val == m_bits[i]) return I2IDX(i);
         return (IDX.Null);
      }

      //copy all same
      public void AllSame(bool val) { m_bits.SetAll(val); }
      /// <summary>
      /// Reads bm through bm's own layout over this mask's NX x NY range, so bm needs at least
      /// these dimensions.
      /// </summary>
      public void AllSame(BitMask bm) { for (int i = 0; i < NX; i++) for (int j = 0; j < NY; j++) this[i, j] = bm[i, j]; }

      //bit complement all same
      public void AllNot() { m_bits = m_bits.Not(); }

      /// <summary>
      /// The arrays are combined by flat index, so both masks should share NX and NY; the returned
      /// array replaces m_bits.
      /// </summary>
      public void AllAnd(BitMask bm) { m_bits = m_bits.And(bm.MyBitArray); }
      public void AllOr(BitMask bm) { m_bits = m_bits.Or(bm.MyBitArray); }
      public void AllXor(BitMask bm) { m_bits = m_bits.Xor(bm.MyBitArray); }
      /// <summary>
      /// Leaves bits set only where this mask is set and bm is clear, i.e. this AND NOT bm.
      /// </summary>
      public void AllSubtract(BitMask bm) { MyBitArray ba = new MyBitArray(bm.MyBitArray); ba = ba.Not(); m_bits = m_bits.And(ba); }


      /// --------------------------------------------------
      /// image processing
      /// --------------------------------------------------

      /// 8-connectivity - any contours(closed by 4-connectivity)
      public IDX Contour8Next(IDX curr,IDX prev)
      {
         // Finds the next set cell after curr when tracing an outline, and never returns prev. The
         // K34NC neighbors are tried first and the first set one in range wins; diagonals are
         // tried only if none of them is set. dirP is prev's offset from curr.
         IDX dirP = prev - curr;

         // try NC(non-center) first
         IDX[] kern = K34NC;

         int kc = kern.Length;
         for (int i = 0; i < kc; i++)
         {
            IDX ck = curr + kern[i];
            if (ck == prev) continue;
            if (!HasIndex(ck)) continue;
            if (m_bits[aIdx(ck)]) return (ck);
         }

         //try dir NC(non-center)
         bool bdir = (dirP != IDX.Zero) && ((dirP.I == 0) || (dirP.J == 0));

         kern = K34DNC;
         kc = kern.Length;
         for (int i = 0; i < kc; i++)
         {
            IDX ck = curr + kern[i];
            if (ck == prev) continue;
            if (bdir) if (ck.I == prev.I) continue; if (bdir) if (ck.J == prev.J) continue;
            if (!HasIndex(ck)) continue;
            if (m_bits[aIdx(ck)]) return (ck);
         }

         // Returned when no in-range set neighbor other than prev exists.
         return (IDX.Null);
      }

      /// <summary>
      /// Counts in-range cells kernc+offset whose bit equals val and stops early at maxC; neighbors
      /// outside the grid never count. With maxC 1 it returns 1 at the first match, else 0. A
      /// negative maxC is returned at the first match.
      /// </summary>
      public int NearCount(IDX kernc,IDX[] kernii,bool val,int maxC)
      {
         // if maxC is Zero, it return 0;
         if (maxC == 0) return (0);

         int i = kernii.Length;
         int c = 0;
         while (i-- > 0)
         {
            IDX ix = kernc + kernii[i];
            if (!HasIndex(ix)) continue;
            if (m_bits[aIdx(ix)] != val) continue;
            if ((++c) >= maxC) return (maxC);
         }
         return (c);
      }

      /// remove single pixel
      public int RemoveSP() { return (RemoveSP(K38NC)); }

      /// <summary>
      /// Flips each cell that has no in-range neighbor with its own value and returns the number
      /// flipped. It works in place in scan order, so a cell flipped earlier counts with its new
      /// value for cells visited later. A cell with no in-range neighbors at all, as in a 1x1 mask,
      /// is always flipped.
      /// </summary>
      public int RemoveSP(IDX[] kernii)
      {
         int c = 0;
         for (int i = 0; i < m_nx; i++)
            for (int j = 0; j < m_ny; j++)
            {
               int bi = aIdx(i,j);
               bool bv = m_bits[bi];
               // if maxC is 1, it must be same to first
               IDX ix = new IDX(i,j);
               if (NearCount(ix,kernii,bv,1) <= 0)
               {
                  m_bits[bi] = !bv;
                  c++;
               }
            }
         return (c);
      }

      public BitMask Dilation(IDX[] kernii,out int nChanged)
      {
         // Reads neighbors from this mask and writes into a copy, so one call grows set regions by
         // a single kernel step instead of cascading along the scan. nChanged is the number of
         // cells newly set.
         BitMask BMR = new BitMask(this);
         int c = 0;
         for (int i = 0; i < m_nx; i++)
            for (int j = 0; j < m_ny; j++)
            {
               int bi = aIdx(i,j);
               if (m_bits[bi]) continue;
               IDX ix = new IDX(i,j);
               if (NearCount(ix,kernii,true,1) >= 1) { BMR.SetBit(bi); c++; }
            }
         nChanged = c;
         return (BMR);
      }

      // external segment from object
      public BitMask Erosion(IDX[] kernii,out int nChanged)
      {
         // Clears, in a copy, each set cell with at least one clear in-range neighbor. Off-grid
         // neighbors do not count as clear, so the grid edge does not erode a shape.
         BitMask BMR = new BitMask(this);
         int c = 0;
         for (int i = 0; i < m_nx; i++) for (int j = 0; j < m_ny; j++)
            {
               int bi = aIdx(i,j);
               if (!m_bits[bi]) continue;
               IDX ix = new IDX(i,j);
               if (NearCount(ix,kernii,false,1) >= 1) { BMR.ClearBit(bi); c++; }
            }
         nChanged = c;
         return (BMR);
      }

      public BitMask Opening(IDX[] kernii,out int nChanged)
      {
         int nc1;
         BitMask BMR = Erosion(kernii,out nc1);

         int nc2;
         BMR = BMR.Dilation(kernii,out nc2);

         // Net cells removed: for example, 10 cells cleared by erosion and 7 restored by dilation
         // gives 3.
         nChanged = nc1 - nc2;

         return (BMR);
      }

      public BitMask Closing(IDX[] kernii,out int nChanged)
      {
         int nc1;
         BitMask BMR = Dilation(kernii,out nc1);
         int nc2;
         BMR = BMR.Erosion(kernii,out nc2);
         // Net cells added: the dilation count minus the cells that erosion clears again.
         nChanged = nc1 - nc2;
         return (BMR);
      }

      /// fill within picross segmant
      public int FillRegionS(IDX pii)
      {
         // Flood-fills the 4-connected region of cells sharing pii's value, flips each to bv and
         // returns the number flipped. A cell may be queued more than once; the check after
         // dequeue skips copies that are already flipped. pii must lie inside the grid.
         bool bv = !GetBit(pii);
         Queue iiQ = new Queue();
         iiQ.Enqueue(pii);

         int c = 0;
         int maxq = 1;

         while (iiQ.Count > 0)
         {
            IDX ix = (IDX)iiQ.Dequeue();

            int bi = aIdx(ix);
            if (bv == m_bits[bi]) continue;

            c++;
            m_bits[bi] = bv;

            IDX it = ix + IDX.X1M;
            if (HasIndex(it)) if (bv != m_bits[aIdx(it)]) iiQ.Enqueue(it);
            it = ix + IDX.X1P;
            if (HasIndex(it)) if (bv != m_bits[aIdx(it)]) iiQ.Enqueue(it);
            it = ix + IDX.Y1M;
            if (HasIndex(it)) if (bv != m_bits[aIdx(it)]) iiQ.Enqueue(it);
            it = ix + IDX.Y1P;
            if (HasIndex(it)) if (bv != m_bits[aIdx(it)]) iiQ.Enqueue(it);

            maxq = Math.Max(iiQ.Count,maxq);
         }
         return (c);
      }

      /// modified from<<graphics Gems1->Geometric search>> 
      public int FillRegion(IDX pii)
      {
         // Fills the same region as FillRegionS, but walks out along lines. From each dequeued
         // cell it flips runs in each K34NC direction until it reaches the edge or a cell already
         // at bv.
         bool bv = !GetBit(pii);
         Queue iiQ = new Queue();
         iiQ.Enqueue(pii);

         int c = 0;
         int maxq = 1;

         while (iiQ.Count > 0)
         {
            IDX ix = (IDX)iiQ.Dequeue();

            int bi = aIdx(ix);
            if (bv == m_bits[bi]) continue;

            c++;
            m_bits[bi] = bv;
            for (int i = 0; i < 4; i++)
            {
               IDX itp = K34NC[i];
               IDX itpr = itp.DirRight;
               IDX itpl = itp.DirLeft;
               // A side cell beside the run is queued only at the start of each stretch not yet at
               // bv. The flag goes false after an enqueue and back to true when a cell at bv is
               // passed, so one seed stands for each stretch.
               bool bStackR = true;
               bool bStackL = true;
               IDX ix2 = ix + itp;
               while (HasIndex(ix2))
               {
                  bi = aIdx(ix2);
                  if (m_bits[bi] == bv) break;
                  c++;
                  m_bits[bi] = bv;
                  IDX irs;
                  irs = ix2 + itpr;
                  if (HasIndex(irs))
                  {
                     if (bv == m_bits[aIdx(irs)]) bStackR = true;
                     else if (bStackR) { bStackR = false; iiQ.Enqueue(irs); }
                  }
                  irs = ix2 + itpl;
                  if (HasIndex(irs))
                  {
                     if (bv == m_bits[aIdx(irs)]) bStackL = true;
                     else if (bStackL) { bStackL = false; iiQ.Enqueue(irs); }
                  }
                  ix2 += itp;
               }
            }
            maxq = Math.Max(iiQ.Count,maxq);
         }
         return (c);
      }

      #region Maybe Dangerous member functions

      /// assignment index between 1 ~ n;
      /// return 'n' for SplitMap
      /// count and assign number on picross segment, '0' whithin background region
      public MemI SplitMap(out int NArea)
      {
         // Labels 4-connected set regions 1..n in order of each region's lowest flat index; clear
         // cells stay 0. bmap is a working copy whose bits are cleared as cells are labeled. idx
         // is a stack sized NX*NY, which is enough because each cell is pushed at most once.
         BitMask bmap = new BitMask(this);
         MemI BMR = new MemI(NX,NY);
         int[] idx = new int[NX * NY];

         //clear map
         int nx,ny;
         for (nx = 0; nx < NX; nx++) for (ny = 0; ny < NY; ny++) BMR[nx, ny] = 0;

         int cnt = 0;
         for (int i = 0; i < NX * NY; i++) if (bmap[i])
            {
               ++cnt;
               int idx1 = 0;
               idx[idx1++] = i;
               bmap.ClearBit(i);
               BMR[i / NY,i % NY] = cnt;
               while (idx1 > 0)
               {
                  int ii = idx[--idx1];
                  int iix = ii / NY;
                  int iiy = ii % NY;
                  // ii - NY is the cell (iix-1, iiy); the coordinate checks keep the flat ±1 moves
                  // from wrapping onto another x.
                  if (iix > 0) if (bmap[ii - NY])
                     {
                        BMR[iix - 1,iiy] = cnt;
                        bmap.ClearBit(ii - NY);
                        idx[idx1++] = ii - NY;
                     }
                  if (iix < (NX - 1)) if (bmap[ii + NY])
                     {
                        BMR[iix + 1,iiy] = cnt;
                        bmap.ClearBit(ii + NY);
                        idx[idx1++] = ii + NY;
                     }
                  if (iiy > 0) if (bmap[ii - 1])
                     {
                        BMR[iix,iiy - 1] = cnt;
                        bmap.ClearBit(ii - 1);
                        idx[idx1++] = ii - 1;
                     }
                  if (iiy < (NY - 1)) if (bmap[ii + 1])
                     {
                        BMR[iix,iiy + 1] = cnt;
                        bmap.ClearBit(ii + 1);
                        idx[idx1++] = ii + 1;
                     }
               }
            }
         NArea = cnt;
         return (BMR);
      }

      // separate integrated picross
      // NOTE) if result length is 1, it is same for origin obj
      public BitMask[] SplitArea()
      {
         // Each region gets its own full NX x NY mask; an all-clear mask yields an empty array.
         BitMask[] BMR = null;

         int icnt;
         MemI cmap = SplitMap(out icnt);
         BMR = new BitMask[icnt];
         for (int ic = 0; ic < icnt; ic++) BMR[ic] = new BitMask(NX,NY);

         for (int i = 0; i < NX; i++) for (int j = 0; j < NY; j++)
            {
               int ic = cmap[i,j] - 1;
               if (ic >= 0) BMR[ic].SetBit(i,j);
            }
         return (BMR);
      }

      /// <summary>
      /// Returns {minX, maxX+1, minY, maxY+1} over cells labeled _area, with exclusive upper
      /// bounds. For example, labeled cells at x 2..4 and y 1 give {2, 5, 1, 2}.
      /// </summary>
      public static int[] BoundBox(MemI _map,int _area)
      {
         int nx = _map.NX;
         int ny = _map.NY;

         int min_nx, max_nx, min_ny, max_ny;
         min_nx = nx;
         max_nx = 0;
         min_ny = ny;
         max_ny = 0;

         for (int ix = 0; ix < nx; ix++) for (int iy = 0; iy < ny; iy++) if (_map[ix,iy] == _area)
               {
                  min_nx = Math.Min(min_nx,ix);
                  max_nx = Math.Max(max_nx,ix);
                  min_ny = Math.Min(min_ny,iy);
                  max_ny = Math.Max(max_ny,iy);
               }
         // min above max means no cell matched, so every entry becomes 0.
         if (min_nx > max_nx) { max_nx = max_ny = min_nx = min_ny = 0; }
         else { ++max_nx; ++max_ny; }
         int[] BMR = new int[4];
         BMR[0] = min_nx;
         BMR[1] = max_nx;
         BMR[2] = min_ny;
         BMR[3] = max_ny;

         return (BMR);
      }

      /// 자료를 감싸는 사각형의 좌상 x,y 와 우하 x,y 값을 반환
      public int[] BoundBox()
      {
         // The array order is {minX, maxX+1, minY, maxY+1} over set bits, with exclusive upper
         // bounds; every entry is 0 when no bit is set.
         int min_nx, max_nx, min_ny, max_ny;
         min_nx = NX;
         max_nx = 0;
         min_ny = NY;
         max_ny = 0;

         for (int ix = 0; ix < NX; ix++) for (int iy = 0; iy < NY; iy++) if (this[ix, iy])
               {
                  min_nx = Math.Min(min_nx,ix);
                  max_nx = Math.Max(max_nx,ix);
                  min_ny = Math.Min(min_ny,iy);
                  max_ny = Math.Max(max_ny,iy);
               }
         if (min_nx > max_nx) { max_nx = max_ny = min_nx = min_ny = 0; }
         else { ++max_nx; ++max_ny; }
         int[] BMR = new int[4];
         BMR[0] = min_nx;
         BMR[1] = max_nx;
         BMR[2] = min_ny;
         BMR[3] = max_ny;

         return (BMR);
      }

      /// set bits along a line
      public void AddLine(int x1,int y1,int x2,int y2)
      {
         // xm_inc/ym_inc are the step taken on every iteration along the longer axis.
         // xp_inc/yp_inc are the extra step along the shorter axis when the error term overflows.
         // The swap below makes y the long axis when |dy| > |dx|.
         int xm_inc, xp_inc, ym_inc, yp_inc;
         xm_inc = yp_inc = 1;
         ym_inc = xp_inc = 0;
         int ddx = x2 - x1;
         int ddy = y2 - y1;
         if (ddx < 0) { xm_inc = -1; ddx = -ddx; }
         if (ddy < 0) { yp_inc = -1; ddy = -ddy; }

         if (ddx < ddy)
         {
            ym_inc = yp_inc;
            xp_inc = xm_inc;
            xm_inc = yp_inc = 0;
            int r = ddx;
            ddx = ddy;
            ddy = r;
         }
         // Trace (0,0) to (4,2): ddx 4, ddy 2, error starts at 2. The loop sets (0,0), (1,1),
         // (2,1), (3,2), and (4,2) is set after it. This gives ddx+1 bits, or one bit for a
         // zero-length line. There is no bounds check, so both ends must lie inside the grid.
         int erro = ddx / 2;
         for (int i = 0; i < ddx; i++)
         {
            SetBit(x1,y1);
            erro += ddy;
            if (erro >= ddx) { x1 += xp_inc; y1 += yp_inc; erro = erro - ddx; }
            x1 += xm_inc; y1 += ym_inc;
         }
         SetBit(x1,y1);
      }


      /// --------------------------------------------------
      /// Hit&Miss + 기타
      /// --------------------------------------------------

      public bool SampleMatch(IDX kernc,IDX[] kernii,bool[] kvals)
      {
         // True only when every offset lands inside the grid and its bit equals kvals at the same
         // position. kvals needs at least kernii.Length entries, and an empty kernel matches
         // anywhere.
         int i = kernii.Length;
         while (i-- > 0)
         {
            IDX ix = kernc + kernii[i];
            if (!HasIndex(ix)) return (false);
            if (kvals[i] != m_bits[aIdx(ix)]) return (false);
         }
         return (true);
      }

      public void HitMiss(BitMask bmRes,IDX[] kernii,bool[] kvals,bool bMatchVal)
      {
         // Writes every cell of bmRes by this mask's flat index, so bmRes needs the same
         // dimensions.
         for (int i = 0; i < m_nx; i++)
            for (int j = 0; j < m_ny; j++)
            {
               int bi = aIdx(i,j);
               IDX xy = new IDX(i,j);
               if (SampleMatch(xy,kernii,kvals)) bmRes.m_bits[bi] = bMatchVal;
               else bmRes.m_bits[bi] = !bMatchVal;
            }
      }

      protected bool[] mkSampleVals(IDX[] kernii,bool val) { int c = kernii.Length; bool[] BMR = new bool[c]; while (c-- > 0) BMR[c] = val; return (BMR); }

      public BitMask MaskBorder()
      {
         BitMask BMR = new BitMask(NX,NY);

         // basic cuve extract kernel
         bool[] kvs = mkSampleVals(K34,true);
         // Cells whose K34 samples (IDX.Zero among them) are all in range and set get false, and
         // all others get true. The AND then keeps set cells that lie on the grid edge or have a
         // clear K34 neighbor.
         HitMiss(BMR,K34,kvs,false);
         BMR.AllAnd(this);

         return (BMR);
      }

      #endregion 

      /// --------------------------------------------------
      /// filse I/O
      /// --------------------------------------------------

      public void Save(BinaryWriter bw)
      {
         // The word count rounds up: 10x10 = 100 bits needs (100+31)/32 = 4 ints. The layout is
         // NX, NY, the word count, then the words via MFIO.CprWrite32, and LoadIn reads them in
         // the same order.
         int nsz = (Count + 31) / 32;

         bw.Write(NX);
         bw.Write(NY);
         bw.Write(nsz);

         int[] mbs = new int[nsz];
         MyBitArray.CopyTo(mbs,0);
         MFIO.CprWrite32(bw,mbs,nsz);
         mbs = null;
      }

      public void LoadIn(BinaryReader br)
      {
         int nx = br.ReadInt32();
         int ny = br.ReadInt32();
         int nsz = br.ReadInt32();
         // Every header check and the word read happen before any field is assigned, so a throw
         // leaves this mask's previous state.
         if (nx < 0 || ny < 0) throw new IOException("corrupted input in BitMask.Load");
         long nbits = (long)nx * ny;
         if (nbits > int.MaxValue) throw new IOException("corrupted input in BitMask.Load");
         if (nsz != (int)((nbits + 31) / 32)) throw new IOException("corrupted input in BitMask.Load");
         int[] mbs = new int[nsz];
         if (MFIO.CprRead32(br,mbs,nsz) != nsz) throw new IOException("corrupted input in BitMask.Load");
         MyBitArray ba = new MyBitArray(mbs);
         mbs = null;

         m_nx = nx;
         m_ny = ny;
         m_bits = ba;
         // Trims the padded word array back to nx*ny bits; for example, 128 bits read for a 10x10
         // mask become 100.
         m_bits.Length = (nx * ny);
      }

      /// <summary>
      /// Uses the protected empty constructor, then fills the fields from the stream.
      /// </summary>
      public static BitMask Load(BinaryReader br) { BitMask BMR = new BitMask(); BMR.LoadIn(br); return (BMR); }
   }
}
