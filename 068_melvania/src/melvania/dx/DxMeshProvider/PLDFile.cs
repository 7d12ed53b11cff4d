/*
 * Reads a PLD point-cloud file. The constructor checks the tag and header, loads every area's
 * fixed-length record into the shared HAreas table, and wraps each record in a PLDArea. Each
 * PLDArea reads its bounding volume and its per-level offsets and point counts from that table. It
 * decodes points by walking an octree whose coordinates and sample values are packed
 * high-bit-first into 32-bit words and read through InpStr. Point counts are cumulative, so level
 * 0 holds all points of an area. PLDFile also enumerates every point, loading one area at a time.
 */
using System;
using System.IO;
using System.Collections;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Device = Microsoft.DirectX.Direct3D.Device;
using melvania.DxExport;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.dx.DxMeshProvider
{
	/// <summary>
	/// Bit reader over an int buffer. sh counts the bits of the current word last already consumed,
	/// and 32 means a fresh word must be loaded. Bits are taken from the high end of each word
	/// first.
	/// </summary>
	internal class InpStr
	{
		unsafe int* buf; int ptr, sh;
		int len;
		uint last;
		void Restart()
		{
			ptr = 0; sh = 32; last = 0;
		}
		public unsafe InpStr( int* _buf, int _len )
		{
			len = _len;
			buf = _buf;
			ptr = 0; sh = 32; last = 0;
		}
		/// <summary>
		/// Returns the next nb bits as an unsigned value, joining the tail of the current word with
		/// the head of the next when needed.
		/// </summary>
		public unsafe int Read(int nb)
		{
			// Zero must return early because C# masks shift counts to five bits, so >>32 would act
			// as >>0 and return the whole word.
			if( nb == 0 ) return 0;
			// nbsh is how many bits are missing from the current word. For example, sh 30 and nb 4
			// give 2: the low 2 bits of last become the top of the result, and the top 2 bits of
			// the next word fill the rest.
			int nbsh = nb + sh - 32;
			int res = 0;
			if( nbsh > 0 )
			{
				// With sh at 32 nothing is left in last, and skipping this step also avoids
				// last<<32, which C# treats as <<0.
				if( sh != 32 )
					res = (int) ((last<<sh) >> (32-nb));
				nb = nbsh;
				last = (uint) buf[ptr++];
				sh = 0;
				// At the end of the buffer the pointer steps back, so further reads reload the
				// last word instead of indexing past len.
				if( ptr == len ) ptr--;
			}
			int shnb = sh;
			sh += nb;
			res += (int) ((last<<shnb) >> (32-nb));
			return res;
		}
	}

	public class PLDFile:IVertexEnumerator, IEnumerator
	{
		public const int BBOX_SPHERE = 0;
		public const int BBOX_ALIGNEDBOX = 1;
		// box and oriented (only for modcards)
		public const int BBOX_COMMONBOX = 2;

		FileStream fs;
		BinaryReader br;
		public int NAreas, MaxLOD, Scale;
		public double ScaleStep;
		public int OutUnit, format;
		public int x0, y0, z0;
		public int BitSum, BitPrio;
		public int LHArea;
		public uint[] HAreas;
		public PLDArea[] Areas;
		bool m_rgb;
		/// <summary>
		/// m_num indexes m_pts, the loaded points of area m_narea, and m_inseg is that area's point
		/// count.
		/// </summary>
		int m_num;
		FPointA[] m_pts;
		int m_inseg;

		public PLDFile( string fn )
		{
			fs = new FileStream( fn, FileMode.Open, FileAccess.Read );
			br = new BinaryReader(fs);
			int tag = br.ReadInt32();
			// The low three bytes must spell P, L, D in little-endian order, and bits 24 to 30 of
			// the tag carry the format number.
			int mask = 0x7f<<24;	// format bits
			if( (tag & ~mask) != ( 'P' + ('L'<<8) + ('D'<<16) ) )
				throw new Exception( "Wrong PLD File tag" );
			format = (tag>>24) & 0x7f;

			// The first block must have id 0 and hold 8 int parameters, or 10 from format 3 on;
			// hlen is its byte length.
			int nheader = br.ReadInt32();
			int hlen = br.ReadInt32();
			if( nheader != 0 )
				throw new Exception( "PLD File header is missing" );
			int nhpars = hlen/4;
			int hpars = (format>=3)?10:8;
			if( nhpars != hpars )
				throw new Exception( "PLD File header is corrupted" );
			int[] hd = new int[nhpars];
			for( int i=0; i<nhpars; i++ )
				hd[i] = br.ReadInt32();
			OutUnit = hd[0];
			x0 = hd[1];
			y0 = hd[2];
			z0 = hd[3];
			Scale = hd[4];
			NAreas = hd[5];
			// A 15-bit sample field is treated as packed RGB with 5 bits per channel. BitSum is
			// the full width of each point's sample, including the BitPrio bits.
			m_rgb = hd[6] == 15;
			BitSum = hd[6] + hd[7];
			BitPrio = hd[7];
			if( format >= 3 )
			{
				MaxLOD = hd[8];
				// hd[9] is 16.16 fixed point, so 131072 gives a ScaleStep of 2.0, the value older
				// formats use.
				ScaleStep = hd[9]/65536.0;
			}
			else
			{
				MaxLOD = Scale;
				ScaleStep = 2.0;
			}

			// wbb is the number of bounding-volume words per area record. From format 2 on this is
			// a type word plus twelve values; before that it is a four-word sphere.
			int wbb = (format>=2)?13:4;
			// The MaxLOD bound keeps LHArea from overflowing int.
			if( NAreas < 0 || MaxLOD < 0 || MaxLOD > (int.MaxValue - wbb - 3)/2 )
				throw new Exception( "PLD File header is corrupted" );
			// An area record holds the bounding words, one extra word, MaxLOD+1 offsets and
			// MaxLOD+1 point counts. For example, format 3 with MaxLOD 5 gives 13+3+10 = 26 uints.
			LHArea = wbb + 3 + 2*MaxLOD;
			int nAreas = br.ReadInt32();
			int lAreas = br.ReadInt32();
			// The size is computed as long so the check cannot overflow. The table must be exactly
			// one block whose byte length matches and fits in the rest of the file.
			long nAreaInts = (long)LHArea*NAreas;
			if( nAreas != 1 || lAreas != 4*nAreaInts || 4*nAreaInts > fs.Length - fs.Position )
				throw new Exception( "PLD Areas header is missing or corrupted" );
			HAreas = new uint[ LHArea*NAreas ];
			for( int i=0; i<LHArea*NAreas; i++ )
				HAreas[i] = br.ReadUInt32();
			Areas = new PLDArea[NAreas];
			for( int i=0; i<NAreas; i++ )
				Areas[i] = new PLDArea(this, i );
		}
		public PLDArea GetArea( int n )
		{
			return Areas[n];
		}

		/// <summary>
		/// Returns the ints between byte offsets up0 and up1, dropping a trailing partial int; for
		/// example, 10 bytes give 2 ints.
		/// </summary>
		public int[] ReadPart(uint up0, uint up1)
		{
			if( up1 < up0 || up1 > br.BaseStream.Length )
				throw new Exception( "PLD Area offsets are corrupted" );
			int nInts = (int)((up1-up0)/4);
			int[] res = new int[nInts];
			br.BaseStream.Seek( up0, SeekOrigin.Begin );
			for( int i=0; i<nInts; i++ )
				res[i] = br.ReadInt32();
			return res;
		}

		public void Close()
		{
			br.Close();
			fs.Close();
		}
		int m_npt = -1;
		int m_narea = -1;
		/// <summary>
		/// Sums each area's level-0 count, which is the area's total, and caches the result in
		/// m_npt, where -1 means not yet computed.
		/// </summary>
		public int NPoints()
		{
			if( m_npt != -1 )
				return m_npt;
			int res = 0;
			foreach( PLDArea area in Areas )
				res += area.GetNP(0);
			m_npt = res;
			return res;
		}
		public int Count
		{
			get { return NPoints(); }
		}
		public int Segments
		{
			get { return 1; }
		}
		public bool IsFirst
		{
			get { return m_num == 0; }
		}
		public virtual bool HasA
		{
			get { return true; }
		}
		// If some points have no A, but with RGB ( colored points ) then
		// more properties should be defined
		public virtual bool HasRGB
		{
			get { return m_rgb; }
		}
		public int GetCount( int s )
		{
			// Segment indices above 1 return -1.
			if( s > 1 ) return -1;
			return NPoints();
		}
		public void Free()	{}
		#region IVertexEnumerator
		public int Length()
		{
			return NPoints();
		}

		#region IEnumerator Members
		public object Current
		{
			get { return m_pts[m_num]; 
			}
		}
		/// <summary>
		/// Positions the enumerator before the first point. The field initialisers give an
		/// equivalent start, so MoveNext also works without a prior Reset.
		/// </summary>
		public void Reset()
		{
			m_num = -1;
			m_narea = -1;
			m_pts = null;
			m_inseg = 0;
		}
		/// <summary>
		/// Advances within the loaded area. When the area is exhausted, it skips areas with no
		/// points, reads the next area's full level-0 point set into a fresh array and restarts at
		/// index 0. It returns false once every area is used.
		/// </summary>
		public bool MoveNext()
		{
			m_num ++;
			if( m_num >= m_inseg )
			{
				do
				{
					m_narea ++;
					if( m_narea >= Areas.Length )
						return false;
					m_inseg = Areas[m_narea].GetNP(0);
				}while( m_inseg == 0 );
				m_pts = new FPointA[ m_inseg ];
				Areas[m_narea].ReadPoints( m_pts, 0 );
				m_num = 0;
			}
			return true;
		}
		#endregion
		#endregion
	}
	public partial class PLDArea
	{
		/// <summary>
		/// cind is where this area's record starts in the shared HAreas table.
		/// </summary>
		PLDFile pld; int num, cind;
		uint[] HAreas;
		int OutUnit;
		/// <summary>
		/// BBox[0] is the volume type: 0 is a sphere (centre in 1 to 3, radius in 4) and 1 is an
		/// axis-aligned box (min/max pairs 1-2, 3-4, 5-6). Coordinates are already multiplied by
		/// OutUnit.
		/// </summary>
		public int[] BBox;
		int IndOffset, IndNPoints;
		int BitSum;
		int[] SavedBuf;
		public int MaxLCache;
		/// <summary>
		/// Recursion limits for the octree readers: descent stops at level lod0, and points are
		/// stored only at levels up to lod1.
		/// </summary>
		int lod0, lod1;
		int Scale
		{
			get {return pld.Scale;}
		}
		int MaxLOD
		{
			get {return pld.MaxLOD;}
		}
		double ScaleStep
		{
			get {return pld.ScaleStep;}
		}
		int format
		{
			get {return pld.format;}
		}

		/// <summary>
		/// Any non-sphere type uses the midpoint of its first min/max pair, and a sphere uses its
		/// centre; Y and Z follow the same rule.
		/// </summary>
		public int X
		{
			get
			{
				if( BBox[0] != 0 )
					return (BBox[1]+BBox[2])/2;
				return BBox[1];
			}
		}
		public int Y
		{
			get
			{
				if( BBox[0] != 0 )
					return (BBox[3]+BBox[4])/2;
				return BBox[2];
			}
		}
		public int Z
		{
			get
			{
				if( BBox[0] != 0 )
					return (BBox[5]+BBox[6])/2;
				return BBox[3];
			}
		}
		/// <summary>
		/// For a box, this is half the diagonal, with halves taken by integer division; for
		/// example, extents 6, 8 and 0 give sqrt(9+16) = 5.
		/// </summary>
		public int R
		{
			get
			{
				if( BBox[0] == 0 )
					return BBox[4];
				double rx = (BBox[2]-BBox[1])/2;
				double ry = (BBox[4]-BBox[3])/2;
				double rz = (BBox[6]-BBox[5])/2;
				return (int) System.Math.Sqrt(rx*rx+ry*ry+rz*rz);
			}
		}
		public PLDArea( PLDFile r, int n )
		{
			pld = r; num = n;
			OutUnit = pld.OutUnit;
			cind = pld.LHArea*num;
			HAreas = pld.HAreas;
			BitSum = pld.BitSum;
			int format = pld.format;
			int wbb = (format>=2)?13:4;

			BBox = new int[13];
			// From format 2 on, the type word is copied raw and the other twelve words are scaled.
			// Older files only store a sphere, so the type is 0 and four words fill BBox[1..4].
			if( format >= 2 )
			{
				BBox[0] = (int) HAreas[cind];
				for( int i=1; i<wbb; i++ )
					BBox[i] = (int) HAreas[cind+i]*OutUnit;
			}
			else
			{
				BBox[0] = 0;
				for( int i=0; i<4; i++ )
					BBox[i+1] = (int) HAreas[cind+i]*OutUnit;
			}
			// IndOffset skips the bounding words and one extra word, which LCache reads as
			// IndOffset-1. IndNPoints follows the MaxLOD+1 offsets.
			IndOffset = cind + 1 + wbb;
			IndNPoints = cind + 2 + wbb + MaxLOD;
		}

		/// <summary>
		/// Returns the lowest level whose cumulative count is at most np. With counts [100,40,10],
		/// np 30 gives 2, np 5 gives 3 (past MaxLOD, where GetNP yields 0), and np 100 gives 0.
		/// </summary>
		public int GetLODbyNP(int np)
		{
			if( np <= 1 )	// all points in this area
				return MaxLOD;
			for( int i=MaxLOD; i>=0; i-- )
				if( HAreas[IndNPoints+i] > np )
					return i+1;
			return 0;
		}
		/// <summary>
		/// The level is the rounded logarithm of dist/OutUnit in base ScaleStep, clamped to
		/// 0..MaxLOD; with OutUnit 1 and ScaleStep 2, dist 8 gives 3.
		/// </summary>
		public int GetLODbyDist(int dist)
		{
			if( dist <= 0 )	// all points in this area
				return 0;
			int zres = MyMath.Round( System.Math.Log( dist/(double)OutUnit )/System.Math.Log(ScaleStep) );
			return Math.Max(0, Math.Min(zres, MaxLOD) );
		}
		static double sqr( double x )
		{
			return x*x;
		}
		/// <summary>
		/// Distance from a point to this area's bounding volume, or 0 inside it. Types other than
		/// sphere and box report 0, so GetLODbyPOV then returns level 0.
		/// </summary>
		public double DistToArea( int x, int y, int z )
		{
			switch( BBox[0] )
			{
				case 0:
					double sph = Math.Sqrt(sqr(x-BBox[1])+sqr(y-BBox[2])+sqr(z-BBox[3]) )-BBox[4];
					return Math.Max(sph, 0.0);
				case 1:
					double xarea = Math.Max(0, Math.Max(x-BBox[2], BBox[1]-x));
					double yarea = Math.Max(0, Math.Max(y-BBox[4], BBox[3]-y));
					double zarea = Math.Max(0, Math.Max(z-BBox[6], BBox[5]-z));
					return System.Math.Sqrt(xarea*xarea+yarea*yarea+zarea*zarea);
				default:
					return 0;
			}
		}
		/// <summary>
		/// eps scales the distance before it is turned into a level. Points inside the volume get
		/// level 0, the level holding every point.
		/// </summary>
		public int GetLODbyPOV(int x, int y, int z, double eps)
		{
			double distToPoint = DistToArea(x, y, z);
			if( distToPoint <= 0 )
				return 0;
			return GetLODbyDist( (int)(distToPoint*eps) );
		}
		public int GetNP( int lod )
		{
			// Levels past MaxLOD hold no points.
			if( lod > MaxLOD ) return 0;
			return (int)HAreas[IndNPoints+lod];
		}
		/// <summary>
		/// Counts points in levels _lod0 to _lod1 inclusive as a difference of cumulative counts.
		/// With [100,40,10], (0,0) gives 60 and (1,2) gives 40.
		/// </summary>
		public int GetNP( int _lod0, int _lod1 )
		{
			_lod1++;
			if( _lod0 >= _lod1 || lod0 > MaxLOD )
				return 0;
			uint np1=(_lod1>MaxLOD)?(uint)0:HAreas[IndNPoints+_lod1];
			return (int)(HAreas[IndNPoints+_lod0]-np1);
		}
		/// <summary>
		/// Size of SavedBuf in bytes. The setter only shrinks the buffer. It converts the byte
		/// count to ints and, if positive, lowers it to the first offset difference from the entry
		/// at MaxLOD (scanning from IndOffset-1) that fits. A result of 0 drops the buffer.
		/// </summary>
		public int LCache
		{
			get
			{
				if( SavedBuf != null ) return SavedBuf.Length*4;
				return 0;
			}
			set
			{
				int newl = value/4;
				if( this.SavedBuf == null || this.SavedBuf.Length <= newl )
					return;
				if( newl > 0 )
				{
					uint addr0 = HAreas[IndOffset+MaxLOD];
					for( int i=-1; i<=MaxLOD; i++ )
						if( HAreas[IndOffset+i]-addr0 <= newl )
						{
							newl = (int) (HAreas[IndOffset+i]-addr0);
							break;
						}
					}
				if( newl == 0 )
				{
					SavedBuf = null;
					return;
				}
				int[] buf = new int[newl];
				for( int i=0; i<newl; i++ )
					buf[i] = SavedBuf[i];
				SavedBuf = buf;
			}
		}
		/// <summary>
		/// Decodes one node of the layered octree. cub is the node's cube, and each level reads
		/// from its own stream iss[scale] and writes through its own cursor ind[scale].
		/// </summary>
		void ReadPoints( FPointA[] _Pts, int scale, ref IntPt cub )
		{
			int fl = cub.A-1;
			int x = cub.X; int y = cub.Y; int z = cub.Z;
			InpStr ins = iss[scale];
			if( scale > 0 )	// cut bits of children
			{
				// The offset inside the cube uses scale bits per axis, masked to the cube edge;
				// for example, an edge of 4 keeps the low 2 bits.
				x += ins.Read(scale)&fl;
				y += ins.Read(scale)&fl;
				z += ins.Read(scale)&fl;
			}
			int w = ins.Read(BitSum);
			int Max = (1<<BitSum)-1;
			w &= Max;
			// Formats below 4 toggle the top bit of the BitSum-bit code, and all formats but 5
			// then multiply by 5. For example, BitSum 8 and code 0 give 128*5 = 640. Format 5 maps
			// the code through exp(w*dcf+dc1).
			if( format != 5 )
			{
				if( format < 4 )
					w ^= ((Max+1)>>1);
				w *= 5;
			}
			else
				w = (int) Math.Exp( w*dcf + dc1 );
			// Nodes above lod1 are still parsed so that the streams stay aligned, but their points
			// are not stored.
			if( scale <= lod1 )
			{
				_Pts[ind[scale]].X = x*OutUnit;
				_Pts[ind[scale]].Y = y*OutUnit;
				_Pts[ind[scale]].Z = z*OutUnit;
				_Pts[ind[scale]].A = w;
				ind[scale] ++;
			}
			int hasp = ins.Read(1);
			if( hasp == 0 ) return;
			if( pld.format == 2 ) ins.Read(1);	// bad format
			int chmask = ins.Read(8);
			// The child mask is read before this check, so this level's stream is positioned at
			// its next node.
			if( scale == lod0 ) return;
			// Children are visited in mask-bit order, one level further down.
			for( int i=0; i<8; i++ )
				if( (chmask&(1<<i)) != 0 )
				{
					IntPt new_cub = cub.SubCube(i);
					ReadPoints( _Pts, scale-1, ref new_cub );
				}
		}
		/// <summary>
		/// Single-stream octree decoding. A 0 bit marks a leaf carrying one point, and a 1 bit
		/// marks an inner node followed by an 8-bit child mask. Every point is written through
		/// ind[0].
		/// </summary>
		void ReadPoints3( FPointA[] _Pts, int scale, ref IntPt cub )
		{
			InpStr ins = iss[0];	// scale=0 always
			int has = ins.Read(1);
			if( has == 0 )
			{
				int fl = cub.A-1;
				int x = cub.X; int y = cub.Y; int z = cub.Z;
				if( scale > 0 )	// cut bits of children
				{
					x += ins.Read(scale)&fl;
					y += ins.Read(scale)&fl;
					z += ins.Read(scale)&fl;
				}
				int w = ins.Read(BitSum);
				if( !pld.HasRGB )
				{
					int Max = (1<<BitSum)-1;
					w &= Max;
					if( format != 5 )
					{
						if( format < 4 )
							w ^= ((Max+1)>>1);
						w *= 5;
					}
					else
						w = (int) Math.Exp( w*this.dcf + this.dc1 );
				}
				int ia = ind[0];
				_Pts[ia].X = x*OutUnit;
				_Pts[ia].Y = y*OutUnit;
				_Pts[ia].Z = z*OutUnit;
				if( pld.HasRGB )
				{
					// RGB samples have 5 bits per channel, widened by *8+4 to the middle of each
					// 8-bit step; for example, 0x7FFF gives 252 for every channel.
					short r = (short)( ((w&0x7C00)>>10)*8+4 );
					short g = (short)( ((w&0x03E0)>>5)*8+4 );
					short b = (short)( ((w&0x001F))*8+4 );
					_Pts[ia].SetRGB( (byte)r, (byte)g, (byte)b );
				}
				else
					_Pts[ia].A = w;
				ind[0] ++;
				return;
			}
			int chmask = ins.Read(8);
			for( int i=0; i<8; i++ )
				if( (chmask&(1<<i)) != 0 )
				{
					IntPt new_cub = cub.SubCube(i);
					ReadPoints3( _Pts, scale-1, ref new_cub );
				}
		}
		public void ReadPoints( FPointA[] _Pts, int _lod0 )
		{
			ReadPoints( _Pts, _lod0, MaxLOD );
		}

		/// <summary>
		/// Per-level write cursors into the output array, advanced by the recursive readers.
		/// </summary>
		int[] ind;
		/// <summary>
		/// Per-level bit streams for the layered decoders; the single-stream decoders use only
		/// iss[0].
		/// </summary>
		InpStr[] iss;
		Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[] Pts;
		/// <summary>
		/// Per-channel factors applied to the sample value above mincol when coloring points, with
		/// each channel capped by fgcolor.
		/// </summary>
		float r_mlt, g_mlt, b_mlt;
		System.Drawing.Color fgcolor;
		/// <summary>
		/// Format 5 decoding constants: a code w becomes exp(w*dcf+dc1).
		/// </summary>
		double dc1, dcf;
		/// <summary>
		/// Separate level bounds, cursors and streams for ReadPoints3A, so its pass leaves ind and
		/// iss untouched.
		/// </summary>
		int lod0A, lod1A;
		int[] indA;
		InpStr[] issA;
		public void ReadPoints( 
			Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[] _Pts, int Ind, int _lod0,
			System.Drawing.Color fgcolor, int mincol, int maxcol )
		{
			ReadPoints(_Pts, Ind, _lod0, MaxLOD, fgcolor, mincol, maxcol );
		}
		/// <summary>
		/// Walks the same single-stream octree as ReadPoints3 on issA[0] without storing points. It
		/// returns the smallest and largest decoded sample values in the subtree; a node with an
		/// empty child mask returns int.MaxValue and int.MinValue.
		/// </summary>
		void ReadPoints3A( out int min, out int max, int scale, ref IntPt cub )
		{
			min = int.MaxValue;
			max = int.MinValue;
			InpStr ins = issA[0];	// scale=0 always
			int has = ins.Read(1);
			if( has == 0 )
			{
				min = int.MaxValue;
				max = int.MinValue;
				int fl = cub.A-1;
				int x = cub.X; int y = cub.Y; int z = cub.Z;
				if( scale > 0 )	// cut bits of children
				{
					x += ins.Read(scale)&fl;
					y += ins.Read(scale)&fl;
					z += ins.Read(scale)&fl;
				}
				int w = ins.Read(pld.BitSum);
				int Max = (1<<BitSum)-1;
				w &= Max;
				if( format != 5 )
				{
					if( format < 4 )
						w ^= ((Max+1)>>1);
					w *= 5;
				}
				else
					w = (int) Math.Exp( w*this.dcf + this.dc1 );
                if(w<min)min=w;if(w>max)max=w;
				indA[0] ++;
				return;
			}
			int chmask = ins.Read(8);
			for( int i=0; i<8; i++ )
				if( (chmask&(1<<i)) != 0 )
				{
					IntPt new_cub = cub.SubCube(i);
					int mi=int.MaxValue, ma=int.MinValue;
					ReadPoints3A( out mi, out ma, scale-1, ref new_cub );
                    if(mi<min)min=mi;if(ma>max)max=ma;
				}
		}

		/// <summary>
		/// Layered decoder that writes colored vertices into Pts. It uses the same bit layout as
		/// the FPointA version, but turns each sample into a color.
		/// </summary>
		void ReadPoints( int scale, ref IntPt cub, int mincol )
		{
			int fl = cub.A-1;
			int x = cub.X; int y = cub.Y; int z = cub.Z;
			InpStr ins = iss[scale];
			if( scale > 0 )	// cut bits of children
			{
				x += ins.Read(scale)&fl;
				y += ins.Read(scale)&fl;
				z += ins.Read(scale)&fl;
			}
			int w = ins.Read(BitSum);
			int Max = (1<<BitSum)-1;
			w &= Max;
			if( format != 5 )
			{
				if( format < 4 )
					w ^= ((Max+1)>>1);
				w *= 5;
			}
			else
				w = (int) Math.Exp( w*this.dcf + this.dc1 );
			if( scale <= lod1 )
			{
				Pts[ind[scale]].X = x*OutUnit;
				Pts[ind[scale]].Y = y*OutUnit;
				Pts[ind[scale]].Z = z*OutUnit;
				// Each channel is its factor times the sample above mincol, capped at fgcolor. For
				// example, sample 300, mincol 100, r_mlt 0.5 and fgcolor.R 200 give red 100.
				w -= mincol; if(w<0)w=0;
								  int rw = (int)(this.r_mlt*w);
								  int gw = (int)(this.g_mlt*w);
								  int bw = (int)(this.b_mlt*w);
				short r = System.Math.Min( (short)this.fgcolor.R, (short)rw);
				short g = System.Math.Min( (short)this.fgcolor.G, (short)gw);
				short b = System.Math.Min( (short)this.fgcolor.B, (short)bw);
				Pts[ind[scale]].Color = System.Drawing.Color.FromArgb(r,g,b).ToArgb();
				this.ind[scale] ++;
			}
			int hasp = ins.Read(1);
			if( hasp == 0 ) return;
			if( pld.format == 2 ) ins.Read(1);	// bad format
			int chmask = ins.Read(8);
			if( scale == lod0 ) return;
			for( int i=0; i<8; i++ )
				if( (chmask&(1<<i)) != 0 )
				{
					IntPt new_cub = cub.SubCube(i);
					ReadPoints( scale-1, ref new_cub, mincol );
				}
		}
		/// <summary>
		/// Single-stream colored decoder. RGB samples keep their packed color, and other samples
		/// are scaled from mincol as in the layered version.
		/// </summary>
		void ReadPoints3( int scale, ref IntPt cub, int mincol )
		{
			InpStr ins = iss[0];	// scale=0 always
			int has = ins.Read(1);
			if( has == 0 )
			{
				int fl = cub.A-1;
				int x = cub.X; int y = cub.Y; int z = cub.Z;
				if( scale > 0 )	// cut bits of children
				{
					x += ins.Read(scale)&fl;
					y += ins.Read(scale)&fl;
					z += ins.Read(scale)&fl;
				}
				int w = ins.Read(pld.BitSum);
				if( !pld.HasRGB )
				{
					int Max = (1<<BitSum)-1;
					w &= Max;
					if( format != 5 )
					{
						if( format < 4 )
							w ^= ((Max+1)>>1);
						w *= 5;
					}
					else
						w = (int) Math.Exp( w*this.dcf + this.dc1 );
				}
				int ia = ind[0];
				Pts[ia].X = x*OutUnit;
				Pts[ia].Y = y*OutUnit;
				Pts[ia].Z = z*OutUnit;
				short r, g, b;
				if( pld.HasRGB )
				{
					r = (short)( ((w&0x7C00)>>10)*8+4 );
					g = (short)( ((w&0x03E0)>>5)*8+4 );
					b = (short)( ((w&0x001F))*8+4 );
				}
				else
				{
					w -= mincol; if(w<0)w=0;
					int rw = (int)(this.r_mlt*w);
					int gw = (int)(this.g_mlt*w);
					int bw = (int)(this.b_mlt*w);
					r = System.Math.Min( (short)this.fgcolor.R, (short)rw);
					g = System.Math.Min( (short)this.fgcolor.G, (short)gw);
					b = System.Math.Min( (short)this.fgcolor.B, (short)bw);
				}
				Pts[ia].Color = System.Drawing.Color.FromArgb(r,g,b).ToArgb();
				ind[0] ++;
				return;
			}
			int chmask = ins.Read(8);
			for( int i=0; i<8; i++ )
				if( (chmask&(1<<i)) != 0 )
				{
					IntPt new_cub = cub.SubCube(i);
					ReadPoints3( scale-1, ref new_cub, mincol );
				}
		}
	}
	/// <summary>
	/// Octree cube with corner X, Y, Z and edge length A. The edge is expected to be a power of
	/// two, so A-1 masks offsets inside it.
	/// </summary>
	internal struct IntPt
	{
		public int X, Y, Z, A;
		public IntPt( int x, int y, int z, int a )
		{
			X = x; Y = y; Z = z; A = a;
		}

		/// <summary>
		/// Child n halves the edge and moves the corner by the new edge along X, Y or Z for bits 0,
		/// 1 and 2; for example, (0,0,0,8) with n 5 gives (4,0,4,4).
		/// </summary>
		public IntPt SubCube( int n )
		{
			IntPt res = this;
			res.A >>= 1;
			if( (n&1) != 0 ) res.X += res.A;
			if( (n&2) != 0 ) res.Y += res.A;
			if( (n&4) != 0 ) res.Z += res.A;
			return res;
		}
	}
}
