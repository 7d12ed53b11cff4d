/*
 * Builds a sparse octree of integer points in static node pools and packs it, level by level, into
 * one int array of bit streams. OctTree keeps nodes as int references. PackBits counts the nodes
 * on each level, reserves a word range per level and has one SmartPackOctree per level encode them
 * through an OutBitStream. It then closes the gaps between the ranges. Every OctTree shares the
 * pools and SumBit, so InitArrays must run before any tree is built.
 */
namespace pts2pld {
	using System;
	using System.Linq;
	using norlania.lib.math;

	public class OctTree {
		/// <summary>
		/// Node references: a negative value means empty, a value below PT_LIM indexes Points, and
		/// PT_LIM plus c is row c of Cubes.
		/// </summary>
		const int PT_LIM = 1 << 30;
		static int LPTS;
		static int LCUBS;

		/// <summary>
		/// A row holds x, y, z and amplitude. A free row instead links to the next free row in
		/// column 0, and -1 ends the list.
		/// </summary>
		static int[,] Points;
		/// <summary>
		/// Columns 0 to 7 are child references by octant number, and columns 8 to 11 are the point
		/// kept at the cube itself. Free rows link through column 0.
		/// </summary>
		static int[,] Cubes;
		static int FPt;
		static int FCub;
		public static int NPoints;
		public static int NCubes;

		int PStart;
		int Scale;
		int Size;

		/// <summary>
		/// Shared by all trees and set by each constructor, so the last tree built sets the point
		/// width for every later PackBits.
		/// </summary>
		static int SumBit;
		static int PrioBit;

		/// <summary>
		/// npt and ncb must be at least 1, since the last row is indexed directly.
		/// </summary>
		public static void InitArrays( int npt, int ncb ) {
			Points = new int[npt, 4];
			LPTS = npt;
			Cubes = new int[ncb, 12];
			LCUBS = ncb;
			FPt = 0;
			FCub = 0;
			for (int i = 0; i < npt - 1; i++) {
				Points[i, 0] = i + 1;
			}
			Points[npt - 1, 0] = -1;
			for (int i = 0; i < ncb - 1; i++) {
				Cubes[i, 0] = i + 1;
			}
			Cubes[ncb - 1, 0] = -1;
			NPoints = NCubes = 0;
		}

		public static void FreeArrays() {
			Points = null;
			Cubes = null;
		}

		static int NewPoint() {
			int p = FPt;
			if (p < 0) {
				throw new Exception( "No space in OctTree.Points" );
			}
			NPoints++;
			FPt = Points[p, 0];
			return p;
		}

		static int NewPoint( ref IntPt P ) {
			int p = NewPoint();
			Points[p, 0] = P.X;
			Points[p, 1] = P.Y;
			Points[p, 2] = P.Z;
			Points[p, 3] = P.A;
			return p;
		}

		static int NewCube() {
			int c = FCub;
			if (c < 0) {
				throw new Exception( "No space in OctTree.Cubes" );
			}
			NCubes++;
			FCub = Cubes[c, 0];
			return c;
		}

		static int NewCube( ref IntPt P ) {
			int c = NewCube();
			for (int i = 0; i < 8; i++) {
				Cubes[c, i] = -1;
			}
			Cubes[c, 8] = P.X;
			Cubes[c, 9] = P.Y;
			Cubes[c, 10] = P.Z;
			Cubes[c, 11] = P.A;
			return c;
		}

		static void FreePoint( int n ) {
			Points[n, 0] = FPt;
			FPt = n;
			NPoints--;
		}

		static void FreeCube( int n ) {
			Cubes[n, 0] = FCub;
			FCub = n;
			NCubes--;
		}

		static void _free( int k ) {
			if (k < 0) {
				return;
			}
			if (k < PT_LIM) {
				FreePoint( k );
				return;
			}
			k -= PT_LIM;
			for (int i = 0; i < 8; i++) {
				_free( Cubes[k, i] );
			}
			FreeCube( k );
		}

		public OctTree( int scale, int ampbit, int priobit ) {
			PStart = -1;
			Scale = scale;
			Size = 1 << Scale;
			SumBit = ampbit + priobit;
			PrioBit = priobit;
			// The pools are shared statics, so nodes are returned only through an explicit Free.
			GC.SuppressFinalize( this );
		}

		~OctTree() {
			Free();
		}

		public void Free() {
			_free( PStart );
			PStart = -1;
		}

		/// <summary>
		/// The uint casts make negative coordinates fail the same test as coordinates at or past
		/// Size.
		/// </summary>
		public void AddPoint( int x, int y, int z, int a ) {
			if ((uint)x >= Size || (uint)y >= Size || (uint)z >= Size) {
				throw new Exception( "Wrong Point" );
			}
			IntPt PX = new IntPt( x, y, z, a );
			IntPt C = new IntPt( 0, 0, 0, Size );
			PStart = AddPtToCube( PStart, ref PX, ref C );
		}

		/// <summary>
		/// Returns the reference that replaces PC in its parent. A point with the same x, y and z
		/// as a stored one is dropped, and the old amplitude stays. When a leaf is hit by a
		/// different point, it becomes a new cube that keeps PX as its own point and moves the old
		/// leaf into its octant. So every cube carries one point besides its children.
		/// </summary>
		static int AddPtToCube( int PC, ref IntPt PX, ref IntPt Cub ) {
			if (PC < 0) {
				return NewPoint( ref PX );
			}
			if (PC < PT_LIM) {
				if (PX.X == Points[PC, 0] && PX.Y == Points[PC, 1] && PX.Z == Points[PC, 2]) {
					return PC;
				}
				int C = NewCube( ref PX );
				IntPt Oldpt;
				IntPt oldP = new IntPt( Points[PC, 0], Points[PC, 1], Points[PC, 2], Points[PC, 3] );
				int j = GetSubCube( ref Cub, ref oldP, out Oldpt );
				Cubes[C, j] = PC;
				return C + PT_LIM;
			}
			int c = PC - PT_LIM;
			if (PX.X == Cubes[c, 8] && PX.Y == Cubes[c, 9] && PX.Z == Cubes[c, 10]) {
				return PC;
			}
			IntPt CubVal;
			int i = GetSubCube( ref Cub, ref PX, out CubVal );
			Cubes[c, i] = AddPtToCube( Cubes[c, i], ref PX, ref CubVal );
			return PC;
		}

		/// <summary>
		/// Octant bits are z = 4, y = 2 and x = 1, and res is the half-size child. Example: Cub
		/// (0,0,0,8) and Pt (5,2,6) give DX 4, j 5 and res (4,0,4,4).
		/// </summary>
		static int GetSubCube( ref IntPt Cub, ref IntPt Pt, out IntPt res ) {
			res = Cub;
			if (res.A == 1) {
				throw new Exception( "Attempt to split singular cube" );
			}
			int DX = res.A / 2;
			res.A = DX;

			int j = 0;
			if (Pt.Z >= Cub.Z + DX) {
				j += 4;
				res.Z += DX;
			}
			if (Pt.Y >= Cub.Y + DX) {
				j += 2;
				res.Y += DX;
			}
			if (Pt.X >= Cub.X + DX) {
				j++;
				res.X += DX;
			}
			return j;
		}

		public void CheckStructure() {
			IntPt C = new IntPt( 0, 0, 0, 1 << Scale );
			_CheckStr( PStart, Scale, ref C );
		}

		public void _CheckStr( int PC, int scale, ref IntPt cub ) {
			if (PC < PT_LIM) {
				return;
			}
			int c = PC - PT_LIM;
			for (int i = 0; i < 8; i++) {
				if (Cubes[c, i] >= 0) {
					IntPt nc = cub.CubeSplit( i );
					_CheckStr( Cubes[c, i], scale - 1, ref nc );
				}
			}
		}

		/// <summary>
		/// NPts returns the stored points per level, Offsets the start word of each level, BBox the
		/// min and max of x, y and z over all stored points, and LRes the words used. The array may
		/// be longer than LRes. Level MaxLev comes first and level 0 last.
		/// </summary>
		public int[] PackBits( int MaxLev, double cf, out int LRes, out int[] NPts, out int[] Offsets, out int[] BBox ) {
			CheckStructure();
			NPts = new int[MaxLev + 1];
			Offsets = new int[MaxLev + 1];
			BBox = new int[6] { Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue };
			CollectPoints( PStart, Scale, MaxLev, NPts, Offsets, BBox );
			int AOffs = 0;
			int BOffs = 0;
			// Offsets holds cube counts at this point. PC adds cubes to leaves because each cube
			// carries a point. V0 reserves 1 flag bit, SumBit bits and 3*Scale coordinate bits per
			// point, plus a 9-bit header for AOffs+1 cubes, where AOffs counts the coarser levels.
			// Example: SumBit 8, Scale 10, PC 3 and AOffs 0 give 39*3 + 9 = 126 bits, so 4 words.
			for (int i = MaxLev; i >= 0; i--) {
				int PC = NPts[i] + Offsets[i];
				NPts[i] = PC;
				int V = AOffs + Offsets[i];
				int V0 = (1 + SumBit + 3 * Scale) * PC + 9 * (AOffs + 1);
				Offsets[i] = BOffs;
				BOffs += (V0 + 31) / 32;
				AOffs = V;
			}
			LRes = BOffs;

			int[] rs = new int[LRes];
			SmartPackOctree[] OBS = new SmartPackOctree[MaxLev + 1];
			for (int i = 0; i <= MaxLev; i++) {
				OBS[i] = new SmartPackOctree( rs, Offsets[i], i == 0 ? LRes : Offsets[i - 1], Scale, SumBit );
			}
			PackPoints( PStart, Scale, MaxLev, OBS );
			BOffs = 0;
			int CurLen;
			int CurOffs;
			// Close gives an absolute end word, so CurLen becomes the number of words written.
			// Each block moves down to follow the previous one, and Offsets receives the packed
			// starts.
			for (int i = MaxLev; i >= 0; i--) {
				CurOffs = Offsets[i];
				OBS[i].Close( out CurLen );
				CurLen -= CurOffs;
				if (CurOffs != BOffs) {
					for (int j = 0; j < CurLen; j++) {
						rs[j + BOffs] = rs[j + CurOffs];
					}
				}
				Offsets[i] = BOffs;
				BOffs += CurLen;
			}
			LRes = BOffs;
			return rs;
		}
		/// <summary>
		/// scale drops by one per depth step, and every node at scale maxlev or above is counted in
		/// bucket maxlev.
		/// </summary>
		static void CollectPoints( int Pt, int scale, int maxlev, int[] NPts, int[] NCubs, int[] BBox ) {
			if (Pt < 0) {
				return;
			}
			int sc = Math.Min( scale, maxlev );

			if (Pt < PT_LIM) {
				NPts[sc]++;
				BBox[0] = Math.Min( BBox[0], Points[Pt, 0] );
				BBox[1] = Math.Max( BBox[1], Points[Pt, 0] );
				BBox[2] = Math.Min( BBox[2], Points[Pt, 1] );
				BBox[3] = Math.Max( BBox[3], Points[Pt, 1] );
				BBox[4] = Math.Min( BBox[4], Points[Pt, 2] );
				BBox[5] = Math.Max( BBox[5], Points[Pt, 2] );
				return;
			}
			NCubs[sc]++;
			int c = Pt - PT_LIM;
			BBox[0] = Math.Min( BBox[0], Cubes[c, 8] );
			BBox[1] = Math.Max( BBox[1], Cubes[c, 8] );
			BBox[2] = Math.Min( BBox[2], Cubes[c, 9] );
			BBox[3] = Math.Max( BBox[3], Cubes[c, 9] );
			BBox[4] = Math.Min( BBox[4], Cubes[c, 10] );
			BBox[5] = Math.Max( BBox[5], Cubes[c, 10] );
			for (int i = 0; i < 8; i++) {
				CollectPoints( Cubes[c, i], scale - 1, maxlev, NPts, NCubs, BBox );
			}
		}

		static int ipyth( int a, int b, int c ) {
			return (int)Math.Ceiling( Math.Sqrt( a * a + b * b + c * c ) );
		}

		/// <summary>
		/// Visits nodes in the same order as CollectPoints: a cube's own point first, then its
		/// children in octant order 0 to 7.
		/// </summary>
		void PackPoints( int Pt, int scale, int maxlev, SmartPackOctree[] OBS ) {
			if (Pt < 0) {
				return;
			}
			int sc = Math.Min( scale, maxlev );

			if (Pt < PT_LIM) {
				OBS[sc].AddPoint( Points[Pt, 0], Points[Pt, 1], Points[Pt, 2], Points[Pt, 3] );
				return;
			}
			int c = Pt - PT_LIM;
			OBS[sc].AddPoint( Cubes[c, 8], Cubes[c, 9], Cubes[c, 10], Cubes[c, 11] );
			for (int i = 0; i < 8; i++) {
				if (Cubes[c, i] >= 0) {
					PackPoints( Cubes[c, i], scale - 1, maxlev, OBS );
				}
			}
		}
	}

	/// <summary>
	/// Writes points as prefix-coded octree paths. A header is a 1 bit followed by 8 occupancy
	/// bits, octant 7 first. A leaf is a 0 bit, the lev low bits of x, y and z, then ampbit bits of
	/// amplitude. A point is written only when the next one arrives or on Close, because only then
	/// is it known how deep it goes below the level it shares with its neighbour.
	/// </summary>
	public class SmartPackOctree {
		public OutBitStream obs = null;
		int xl;
		int yl;
		int zl;
		int al;

		/// <summary>
		/// stk[l] is the bit position of the open header at level l, and lev is the level the
		/// pending point sits under.
		/// </summary>
		long[] stk;
		int lev = 0;
		bool isfirst = true;
		int scale;
		int ampbit;
		public SmartPackOctree( int[] buf, int start, int end, int _scale, int _ampbit ) {
			obs = new OutBitStream( buf, start, end );
			scale = _scale;
			ampbit = _ampbit;
			isfirst = true;
			stk = new long[scale];
			lev = scale - 1;
			stk[lev] = obs.GetPos();
			obs.Put( 1, 1 );
			obs.Put( 0, 8 );
		}

		public void AddPoint( int x, int y, int z, int a ) {
			if (!isfirst) {
				if (x == xl && y == yl && z == zl) {
					return;
				}
				int the_level;
				// Finds the highest bit, from scale-1 down to lev, where the new and pending
				// points differ. The result is lev-1 if there is none.
				for (the_level = scale; --the_level >= lev;) {
					if ((((x ^ xl) | (y ^ yl) | (z ^ zl)) & (1 << the_level)) != 0) {
						break;
					}
				}
				// Marks the pending point's octant at lev, then opens headers one level down until
				// the two points split. Example with scale 3 and lev 2: pending (1,0,0) and new
				// (5,0,0) differ on bit 2. So the bit for octant 0 (offset 8) is set and the loop
				// ends at once.
				for (int the_mask = 1 << lev; ; ) {
					int the_bit = 0;
					if ((zl & the_mask) != 0) {
						the_bit = 4;
					}
					if ((yl & the_mask) != 0) {
						the_bit += 2;
					}
					if ((xl & the_mask) != 0) {
						the_bit += 1;
					}
					obs.SetBit( stk[lev] + (8 - the_bit) );
					if (the_level >= lev) {
						break;
					}

					lev--;
					the_mask >>= 1;
					stk[lev] = obs.GetPos();
					obs.Put( 1, 1 );
					obs.Put( 0, 8 );
					// On entry the_level equals the new lev. It drops by one unless the points
					// differ on this bit, in which case the descent ends on the next pass.
					if ((((x ^ xl) | (y ^ yl) | (z ^ zl)) & the_mask) == 0) {
						the_level--;
					}
				}

				// Bits above lev are implied by the header path, so only the lev low bits are
				// stored.
				obs.Put( 0, 1 );
				if (lev != 0) {
					obs.Put( xl, lev );
					obs.Put( yl, lev );
					obs.Put( zl, lev );
				}
				obs.Put( al, ampbit );

				// The new point resumes at the header where the two points diverged, which was
				// opened earlier.
				lev = the_level;
			}

			xl = x;
			yl = y;
			zl = z;
			al = a;
			isfirst = false;
		}
		/// <summary>
		/// Flushes the pending point as if the next one differed at its current level. actlen is
		/// the absolute end word, not a length.
		/// </summary>
		public void Close( out int actlen ) {
			if (!isfirst) {
				int the_mask = 1 << lev;
				int the_bit = 0;
				if ((zl & the_mask) != 0) {
					the_bit = 4;
				}
				if ((yl & the_mask) != 0) {
					the_bit += 2;
				}
				if ((xl & the_mask) != 0) {
					the_bit += 1;
				}
				obs.SetBit( stk[lev] + (8 - the_bit) );

				obs.Put( 0, 1 );
				if (lev != 0) {
					obs.Put( xl, lev );
					obs.Put( yl, lev );
					obs.Put( zl, lev );
				}
				obs.Put( al, ampbit );
			}
			obs.Close( out actlen );
		}
		public int[] Buffer {
			get { return obs.Buffer; }
		}
	}

	public struct IntPt {
		public int X, Y, Z, A;

		public IntPt( int x, int y, int z, int a ) {
			X = x;
			Y = y;
			Z = z;
			A = a;
		}

		public bool CubeContains( int x, int y, int z ) {
			return x >= X & x < (X + A) && y >= Y & y < (Y + A) && z >= Z & z < (Z + A);
		}

		public IntPt CubeSplit( int k ) {
			IntPt res = this;
			res.A /= 2;
			if ((k & 1) != 0) {
				res.X += res.A;
			}
			if ((k & 2) != 0) {
				res.Y += res.A;
			}
			if ((k & 4) != 0) {
				res.Z += res.A;
			}
			return res;
		}
	}

	/// <summary>
	/// Packs fields most significant bit first into 32-bit words, starting at word start. last
	/// holds the unfinished word and sh its free bits, which is 32 when the word is empty.
	/// </summary>
	public class OutBitStream {
		int[] Buf;
		int ptr;
		int LBuf;

		int sh;
		int last;

		public int[] Buffer {
			get { return Buf; }
		}
		public OutBitStream( int[] buf, int start, int end ) {
			Buf = buf;
			ptr = start;
			LBuf = end;
			last = 0;
			sh = 32;
		}

		public void PutInt( int w ) {
			if (ptr < LBuf) {
				Buf[ptr++] = w;
			}
		}

		/// <summary>
		/// When nb bits don't fit, the top sh of them finish the current word and the rest start
		/// the next. Example: sh 3, nb 5 and w 10110 put 101 in the last three bits, then 10 at the
		/// top of a new word, leaving sh 30.
		/// </summary>
		public void Put( int w, int nb ) {
			w &= (1 << nb) - 1;
			if (nb >= sh) {
				last |= (w >> (nb - sh));
				// Only the end of the array makes it grow, and then all of it is copied; OctSeq
				// takes the new array from Buffer.
				if (ptr == Buf.Length) {
					int[] tb = new int[(int)(ptr * 1.2)];
					for (int i = 0; i < ptr; i++) {
						tb[i] = Buf[i];
					}
					Buf = tb;
				}
				Buf[ptr++] = last;
				last = 0;

				nb -= sh;
				w &= (1 << nb) - 1;
				sh = 32;
			}
			// Skipped for nb 0 on an empty word, since C# treats a shift by 32 as a shift by 0.
			if (sh - nb != 32) {
				last |= w << (sh - nb);
			}
			sh -= nb;
		}
		public void Close( out int L ) {
			if (sh != 32) {
				Put( 0, sh );
			}
			L = ptr;
		}

		/// <summary>
		/// Absolute bit index of the next bit, counted from word 0 of Buf.
		/// </summary>
		public long GetPos() {
			return ptr * 32L + (32 - sh);
		}

		/// <summary>
		/// A bit in the word still being filled is set in last, because Buf[ptr] has not been
		/// stored yet.
		/// </summary>
		public void SetBit( long b ) {
			int i = (int)(b >> 5);
			int k = 31 - (int)(b & 31);
			if (i != ptr) {
				Buf[i] |= 1 << k;
			} else {
				last |= 1 << k;
			}
		}
	}

}
