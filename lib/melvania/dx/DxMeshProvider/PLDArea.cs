/*
 * Decodes one area of a level-of-detail point file into vertex arrays, and answers the distance
 * and size queries used to choose a level. The constructor reads the area's bounding data and the
 * positions of its per-level offsets and point counts from the file's shared header table HAreas.
 * Each ReadPoints overload caches the bytes of the requested levels in SavedBuf and splits them
 * into bit streams. It walks the octree coded in those streams and writes positions plus an
 * intensity or colour, then trims the cache through LCache. Higher level numbers hold fewer,
 * coarser points, and their stream data comes first.
 */
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using norlania.lib.math;
using melvania.DxExport;

namespace melvania.dx.DxMeshProvider {
	// *********************** Inner structire ******************

	internal struct IntPt {
		/// <summary>
		/// Corner of a cube in grid units; A is the side length, a power of two when the cube is
		/// built from 1&lt;&lt;Scale.
		/// </summary>
		public int X,Y,Z;
		public int A;

		public IntPt(int x, int y, int z, int a) {
			X=x; Y=y; Z=z; A=a;
		}

		/// <summary>
		/// Halves the side and moves the corner by bit 0 (x), bit 1 (y) and bit 2 (z) of n: the
		/// cube (0,0,0,8) with n=5 gives (4,0,4,4).
		/// </summary>
		public IntPt SubCube(int n) {
			IntPt cs=this;
			cs.A=cs.A>>1;
			if ((n&1)!=0)
				cs.X+=cs.A;
			if ((n&2)!=0)
				cs.Y+=cs.A;
			if ((n&4)!=0)
				cs.Z+=cs.A;
			return cs;
		}
	}

	/// <summary>
	/// Per-call decode state such as lod0, lod1, ind, iss, Pts and the colour multipliers lives in
	/// fields, so calls on one instance must not overlap.
	/// </summary>
	public class PLDArea {
		PLDFile pld;
		int num;
		int cind;
		/// <summary>
		/// Header table of the whole file; this area's record starts at cind = LHArea*num.
		/// </summary>
		uint[] HAreas;
		int OutUnit;

		/// <summary>
		/// BBox[0] selects the shape: 0 is a sphere with its centre in 1..3 and radius in 4; 1 is a
		/// box with min/max pairs in 1..6.
		/// </summary>
		public int[] BBox; // [PL_BOXA] or [PL_RAD] minX,maxX,minY,maxY,minZ,maxZ

		/// <summary>
		/// Level i's stream starts at byte offset HAreas[IndOffset+i] and ends at
		/// HAreas[IndOffset+i-1].
		/// </summary>
		int IndOffset; // [PL_INDW]
		/// <summary>
		/// HAreas[IndNPoints+i] is treated as the number of points in level i and all coarser
		/// levels; GetNP subtracts two entries to count a range of levels.
		/// </summary>
		int IndNPoints; // [PL_INDS]
		int BitSum; // PLDInfo.BitSum 

		/// <summary>
		/// Cached file ints from the start of level MaxLOD onward; index 0 matches byte offset
		/// HAreas[IndOffset+MaxLOD].
		/// </summary>
		int[] SavedBuf; 
		public int MaxLCache; // asked memory

		// Temporary variables
		int Scale {	get {return pld.Scale;}  }
		int MaxLOD { get { return pld.MaxLOD; } }
		double ScaleStep { get { return pld.ScaleStep; } }
		int lod0,lod1;
		int format { get { return pld.format; } }

		/// <summary>
		/// Next write index per level, advanced by each stored point.
		/// </summary>
		int[] ind;
		/// <summary>
		/// One bit stream per level for formats 0 and 2, a single one for formats 3 to 5; each
		/// points into the pinned SavedBuf.
		/// </summary>
		InpStr[] iss;

		// param for ReadPoints2
		CustomVertex.PositionColored[] Pts;
		float r_mlt,g_mlt,b_mlt;
		Color fgcolor;
		// parameters to decompress 3
		double dc1,dcf;

		// param for ReadPointsA
		int lod0A,lod1A;
		int[] indA;
		InpStr[] issA;


		// *********************** Construction ******************
		public PLDArea(PLDFile r,int n) {
			pld=r; num=n;
			OutUnit=pld.OutUnit;

			cind=pld.LHArea*num;
			HAreas=pld.HAreas;
			BitSum=pld.BitSum;

			int fmt=pld.format;

			// initialize BBox
			int bbcnt=(fmt>=2) ? 13 : 4;
			// Always 13 entries, so the box indexes 1..6 are valid for both layouts.
			BBox=new int[13];

			if (fmt>=2) {
				// Entry 0 is the shape flag and stays raw; the other entries are scaled by OutUnit
				// in long before narrowing.
				BBox[0]=(int)HAreas[cind];
				for (int i=1; i<bbcnt; i++)
					BBox[i]=(int)((long)HAreas[cind+i]*OutUnit);
			} else {
				// Formats below 2 store only a sphere, so the flag is 0 followed by the centre and
				// radius.
				BBox[0]=0;
				for (int i=0; i<4; i++)
					BBox[i+1]=(int)((long)HAreas[cind+i]*OutUnit);
			}

			// The entry at IndOffset-1 is the end offset of level 0, and point counts begin right
			// after the MaxLOD+1 level offsets.
			IndOffset=cind+1+bbcnt; // [PL_INDW]
			IndNPoints=cind+2+bbcnt+MaxLOD; // [PL_INDS]
		}

		// bit stream over the part [start,stop) of the cached block starting at beg
		unsafe InpStr SubStream(int* pBuf, uint beg, uint start, uint stop) {
			// Example: beg=100, start=140, stop=200 gives a stream starting 10 ints into the
			// buffer and 15 ints long.
			if (start<beg || stop<start || (stop-beg)/4>(uint)SavedBuf.Length)
				throw new System.IO.InvalidDataException("Stream offsets exceed the data block");
			return new InpStr(pBuf+(start-beg)/4,(int)((stop-start)/4));
		}

		// 
		// *********************** ReadPoints ******************
		// 

		// 4.A. Reading points 
		#region Reading Points
		void ReadPoints(FPointA[] _Pts,int scale,ref IntPt cub) {
			// Decodes one node for formats 0 and 2. At this scale the cube side is 2^scale, and
			// the point's offset inside the cube takes scale bits per axis from this level's own
			// stream.
			int radius=cub.A-1;
			int x=cub.X;
			int y=cub.Y;
			int z=cub.Z;
			InpStr rd=iss[scale];

			if (scale>0) {
				x+=(rd.Read(scale) & radius);
				y+=(rd.Read(scale) & radius);
				z+=(rd.Read(scale) & radius);
			}

			int attr=rd.Read(BitSum);

			int mask=(1<<BitSum)-1; // Mask for correct (!) sign transform
			attr&=mask;

			// Below format 4 the xor flips the top bit; with BitSum 8, raw 0 becomes 128 and raw
			// 255 becomes 127, and times 5 these give 640 and 635. Format 5 yields
			// 2^(32·a/2^BitSum − 1) with the constants set in ReadPoints.
			if (format!=5) {
				if (format<4)
					attr^=((mask+1)>>1);
				attr=attr*5;
			} else {
				attr=(int)System.Math.Exp(attr*dcf+dc1);
			}

			int addr;
			// Points of levels coarser than lod1 are still decoded, which keeps their streams in
			// step, but they are not stored.
			if (scale<=lod1) {
				ref int v=ref ind[scale];
				addr=v++;

				_Pts[addr].X=x*OutUnit;
				_Pts[addr].Y=y*OutUnit;
				_Pts[addr].Z=z*OutUnit;
				_Pts[addr].A=attr;
			}

			// Read subcubes
			int f_subcube=rd.Read(1);
			if (f_subcube==0)
				return;

			if (pld.format==2)
				rd.Read(1); // skip 0

			// The child mask is read even at lod0, so the node is fully consumed before recursion
			// stops.
			int sl=rd.Read(8);
			if (scale==lod0)
				return;

			// else
			for (int i=0; i<8; i++) {
				// Children are visited in bit order 0..7, matching SubCube's numbering.
				if ((sl & (1<<i))!=0) {
					IntPt sc=cub.SubCube(i);
					ReadPoints(_Pts,scale-1,ref sc);
				}
			}
		}

		/// <summary>
		/// For formats 3 to 5, each level is a whole tree from the root in one stream. A 0 bit
		/// marks a point leaf and a 1 bit marks a node followed by an 8-bit child mask; every point
		/// goes to the next slot ind[0].
		/// </summary>
		void ReadPoints3(FPointA[] _Pts,int scale,ref IntPt cub) {
			InpStr rd=iss[0];

			int emp=rd.Read(1);
			if (emp==0) { // bins point
				int radius=cub.A-1;
				int x=cub.X;
				int y=cub.Y;
				int z=cub.Z;
				if (scale>0) {
					x+=(rd.Read(scale) & radius);
					y+=(rd.Read(scale) & radius);
					z+=(rd.Read(scale) & radius);
				}
				int attr=rd.Read(BitSum);

				// uncompress intensity
				if (!pld.HasRGB) {
					int mask=(1<<BitSum)-1; // Mask for correct (!) sign transform
					attr&=mask;

					if (format!=5) {
						if (format<4)
							attr^=((mask+1)>>1);
						attr=attr*5;
					} else {
						attr=(int)System.Math.Exp(attr*dcf+dc1);
					}
				}


				ref int j=ref ind[0];
				int addr=j++;
				_Pts[addr].X=x*OutUnit;
				_Pts[addr].Y=y*OutUnit;
				_Pts[addr].Z=z*OutUnit;

				// save attr
				if (pld.HasRGB) {
					// With RGB the attribute holds three 5-bit fields, each mapped to v*8+4, so 0
					// gives 4 and 31 gives 252.
					short attr_r=(short)(((attr & 0x7C00)>>10)*8+4);
					short attr_g=(short)(((attr & 0x3E0)>>5)*8+4);
					short attr_b=(short)((attr & 0x1F)*8+4);

					_Pts[addr].SetRGB((byte)attr_r,(byte)attr_g,(byte)attr_b);
				} else
					_Pts[addr].A=attr;

			} else { // expand cube 
				int sl=rd.Read(8);
				for (int i=0; i<8; i++) {
					if ((sl & (1<<i))!=0) {
						IntPt sc=cub.SubCube(i);
						ReadPoints3(_Pts,scale-1,ref sc);
					}
				}
			}
		}

		public void ReadPoints(FPointA[] _Pts,int _lod0) {
			ReadPoints(_Pts,_lod0,MaxLOD);
		}

		public unsafe void ReadPoints(FPointA[] _Pts,int _lod0,int _lod1) {
			lod0=_lod0; lod1=_lod1;
			// The range runs from the start of level MaxLOD to the end of level lod0, covering
			// every level from lod0 to MaxLOD.
			uint beg=HAreas[IndOffset+MaxLOD]; 
			uint end=HAreas[IndOffset+lod0-1]; 

			// Initialize cache buffer
			if (SavedBuf==null || SavedBuf.Length<((end-beg)/4)) {
				SavedBuf=pld.ReadPart(beg,end);
			}

			// Select and initialize [ind] array - first addr for lods
			switch(format) {
				case 0:
				case 2:
					// Coarsest wanted level first. With per-level counts L2=1, L1=7, L0=50
					// (cumulative 1, 8, 58) and lod0=0, lod1=2, ind is {8, 1, 0}, so L2 fills slot
					// 0, L1 slots 1..7 and L0 slots 8..57.
					ind=new int[lod1+1];
					int n=(lod1<MaxLOD) ? (int)HAreas[IndNPoints+lod1+1] : 0;
					ind[lod1]=0;
					for (int i=lod0; i<lod1; i++)
						ind[i]=(int)HAreas[IndNPoints+i+1]-n;
					break;
			}

			// Select read-process and init
			switch(format) {
				case 0: // [PLD_INDS] - find experimental
				case 2: // [PLD_INDS] - find experimental
					// The streams hold raw pointers into SavedBuf, valid only while it is pinned
					// here.
					fixed(int *pSavedBuf=SavedBuf) {
						// init iss
						iss=new InpStr[MaxLOD+1];
						uint s_start;
						for (int i=lod0; i<=MaxLOD; i++) {
							s_start=HAreas[IndOffset+i];
							iss[i]=SubStream(pSavedBuf,beg,s_start,
								HAreas[IndOffset+i-1]);
						}

						// The root cube starts at the file origin with side 2^Scale.
						IntPt xyzs=new IntPt(pld.x0,pld.y0,pld.z0,1<<Scale);
						ReadPoints(_Pts,Scale,ref xyzs);
						iss=null;
					}

					break; // end SELECT 

				case 1: // points in order z,y,x
					// Format 1 stores 16-byte records of x, y, z and attribute ints; coordinates
					// are offset by the file origin and scaled by OutUnit.
					uint HA=HAreas[IndOffset+lod1];

					int num=(int)((end-HA)/16);
					int mask=(1<<BitSum)-1;
					for (int i=0; i<num; i++) {
						int attr=SavedBuf[4*i+3] & mask;
						attr^=((mask+1)>>1);
						attr=attr*5;
						if (attr<0) attr=0;

						_Pts[i].X=(float)((SavedBuf[4*i+0]+pld.x0)*OutUnit);
						_Pts[i].Y=(float)((SavedBuf[4*i+1]+pld.y0)*OutUnit);
						_Pts[i].Z=(float)((SavedBuf[4*i+2]+pld.z0)*OutUnit);
						_Pts[i].A=attr;
					}
					break;

				case 3:
				case 4:
				case 5:
					if (format==5) {
						// compute values
						double c2=System.Math.Log(2);
						dc1=-4*4*c2;
						dcf=c2*32/((1<<BitSum));
						dc1=-c2;
					}

					ind=new int[1];
					ind[0]=0;

					iss=new InpStr[1];
					// Each level from lod1 down to lod0 restarts at the root cube, so coarser
					// points are written first.
					if (lod1>=lod0) {
						fixed(int *pSavedBuf=SavedBuf) {
							for (int l=lod1; l>=lod0; l--) { // between lods
								uint s_start=HAreas[IndOffset+l];
								iss[0]=SubStream(pSavedBuf,beg,s_start,
									HAreas[IndOffset+l-1]);
								IntPt xyzs=new IntPt(pld.x0,pld.y0,pld.z0,
									1<<Scale); // initial division

								ReadPoints3(_Pts,Scale,ref xyzs);
							}
						}
					}
					iss=null;

					break;
			}

			// Per-call references are dropped, then the cache is trimmed to MaxLCache bytes.
			Pts=null;
			ind=null; 
			iss=null;

			LCache=MaxLCache;
		}
		#endregion

		// 4.B. Reading points with colormapping
		#region Reading points with colormapping
		public void ReadPoints(CustomVertex.PositionColored[] _Pts,
			int Ind,int _lod0,
			Color fgcolor,int mincol,int maxcol) {

			ReadPoints(_Pts,Ind,_lod0,MaxLOD,fgcolor,mincol,maxcol);
		}

		/// <summary>
		/// Same decoding as the FPointA overload, but it writes PositionColored vertices from index
		/// Ind on and maps intensity through a colour ramp.
		/// </summary>
		public unsafe void ReadPoints(
			CustomVertex.PositionColored[] _Pts,
			int Ind,int _lod0,int _lod1,
			Color fg,int mincol,int maxcol) {
			lod0=_lod0; lod1=_lod1;

			// init color params
			int range=(maxcol!=mincol) ? maxcol-mincol : 1;
			// Linear colour ramp: attr-mincol from 0 to range scales fg from black to full. range
			// equal to zero is taken as one, so products above mincol are then clamped to fg
			// below.
			r_mlt=fg.R/(float)range;
			g_mlt=fg.G/(float)range;
			b_mlt=fg.B/(float)range;
			fgcolor=fg;
			Pts=_Pts;

			uint beg=HAreas[IndOffset+MaxLOD]; 
			uint end=HAreas[IndOffset+lod0-1]; 

			// Initialize cache buffer
			if (SavedBuf==null || SavedBuf.Length<((end-beg)/4)) {
				SavedBuf=pld.ReadPart(beg,end);
			}

			// Select and initialize [ind] array - first addr for lods
			switch(format) {
				case 0:
				case 2:
					ind=new int[lod1+1];
					int n=(lod1<MaxLOD) ? (int)HAreas[IndNPoints+lod1+1] : 0;
					// Each level's start is shifted by Ind, the first vertex index this call may
					// write.
					ind[lod1]=Ind;
					for (int i=lod0; i<lod1; i++)
						ind[i]=Ind+(int)HAreas[IndNPoints+i+1]-n;
					break;
			}

			// Select read-process and init
			switch(format) {
				case 0: // [PLD_INDS] - find experimental
				case 2: // [PLD_INDS] - find experimental
					fixed(int *pSavedBuf=SavedBuf) {
						// init iss
						iss=new InpStr[MaxLOD+1];
						for (int i=lod0; i<=MaxLOD; i++) {
							uint s_start=HAreas[IndOffset+i];
							iss[i]=SubStream(pSavedBuf,beg,s_start,
								HAreas[IndOffset+i-1]);
						}

						IntPt xyzs=new IntPt(pld.x0,pld.y0,pld.z0,1<<Scale);
						ReadPoints(Scale,ref xyzs,mincol);
						iss=null;
					}
					break; // end SELECT 

				case 1: // points in order z,y,x
					uint HA=HAreas[IndOffset+lod1];
					int num=(int)((end-HA)/16);
					int mask=(1<<BitSum)-1;
					for (int i=0; i<num; i++) {
						int attr=SavedBuf[4*i+3] & mask;
						attr^=((mask+1)>>1);
						attr=attr*5;
						attr-=mincol;
						if (attr<0) attr=0;

						Pts[i].X=(SavedBuf[4*i+0]+pld.x0)*OutUnit;
						Pts[i].Y=(SavedBuf[4*i+1]+pld.y0)*OutUnit;
						Pts[i].Z=(SavedBuf[4*i+2]+pld.z0)*OutUnit;

						int _r=(int)(r_mlt*attr);
						int _g=(int)(g_mlt*attr);
						int _b=(int)(b_mlt*attr);

						// Example: fg R 200, mincol 100, maxcol 300 gives r_mlt 1; an attribute of
						// 250 gives red 150, and 400 gives 300, clamped to 200.
						short rd=(short)System.Math.Min(fgcolor.R,_r);
						short gn=(short)System.Math.Min(fgcolor.G,_g);
						short bl=(short)System.Math.Min(fgcolor.B,_b);
						Pts[i].Color=Color.FromArgb(rd,gn,bl).ToArgb();
					}
					break;

				case 3:
				case 4:
				case 5:
					if (format==5) {
						// compute values
						double c2=System.Math.Log(2);
						dc1=-4*4*c2;
						dcf=c2*32/(1<<BitSum);
						dc1=-c2;
					}

					ind=new int[1];
					ind[0]=Ind;

					iss=new InpStr[1];
					if (lod1>=lod0) {
						fixed(int *pSavedBuf=SavedBuf) {
							for (int l=lod1; l>=lod0; l--) { // between lods
								uint s_start=HAreas[IndOffset+l];
								iss[0]=SubStream(pSavedBuf,beg,s_start,
									HAreas[IndOffset+l-1]);
								IntPt xyzs=new IntPt(pld.x0,pld.y0,pld.z0,
									1<<Scale); // initial division
								ReadPoints3(Scale,ref xyzs,mincol);
							}
						}}

					break;
			}

			Pts=null;
			ind=null; 
			iss=null;

			LCache=MaxLCache;
		}
		#endregion

		// 4.C. Reading points with colormapping
		#region Reading points with colormapping
		public unsafe void ReadPointsA(out int min, out int max,
			int Ind,int _lod0, int _lod1) {

			// Finds the smallest and largest decoded intensity over levels lod1..lod0 without
			// storing points; only formats 3 to 5 are scanned, and any other format returns
			// int.MaxValue and int.MinValue.
			min=int.MaxValue;
			max=int.MinValue;

			// Uses its own lod, index and stream fields, separate from those of ReadPoints.
			lod0A=_lod0; lod1A=_lod1;

			uint beg=HAreas[IndOffset+MaxLOD]; 
			uint end=HAreas[IndOffset+lod0A-1]; 

			// Initialize cache buffer
			if (SavedBuf==null || SavedBuf.Length<((end-beg)/4))
				SavedBuf=pld.ReadPart(beg,end);

			// Select read-process and init
			switch(format) {
				case 3:
				case 4:
				case 5:
					if (format==5) { // compute values
						double c2=System.Math.Log(2);
						dc1=-4*4*c2;
						dcf=c2*32/(1<<BitSum);
						dc1=-c2;
					}

					indA=new int[1];
					indA[0]=Ind;

					issA=new InpStr[1];
					if (lod1A>=lod0A)
						fixed(int *pSavedBuf=SavedBuf) {
							for (int l=lod1A; l>=lod0A; l--) { // between lods
								uint s_start=HAreas[IndOffset+l];
								issA[0]=SubStream(pSavedBuf,beg,s_start,
									HAreas[IndOffset+l-1]);
								IntPt xyzs=new IntPt(pld.x0,pld.y0,pld.z0,
									1<<Scale); // initial division

								int _min=int.MaxValue;
								int _max=int.MinValue;
								ReadPoints3A(out _min, out _max,
									Scale,ref xyzs);
								if (_min<min) min=_min;
								if (_max>max) max=_max;
							}
						}

					issA=null;

					break;
			}

			indA=null;
			issA=null;
		}

		/// <summary>
		/// Returns the extremes of one subtree; an empty child mask leaves int.MaxValue and
		/// int.MinValue, which the callers' comparisons pass over.
		/// </summary>
		void ReadPoints3A(out int min, out int max, int scale,ref IntPt cub) {
			min=int.MaxValue;
			max=int.MinValue;

			InpStr rd=issA[0];
			int emp=rd.Read(1);
			if (emp==0) { // bins point
				min=int.MaxValue;
				max=int.MinValue;
				int radius=cub.A-1;
				int x=cub.X;
				int y=cub.Y;
				int z=cub.Z;
				if (scale>0) {
					x+=(rd.Read(scale) & radius);
					y+=(rd.Read(scale) & radius);
					z+=(rd.Read(scale) & radius);
				}
				int attr=rd.Read(BitSum);

				// uncompress intensity
				int mask=(1<<BitSum)-1; // Mask for correct (!) sign transform
				attr&=mask;

				if (format!=5) {
					if (format<4)
						attr^=((mask+1)>>1);
					attr=attr*5;
				} else {
					attr=(int)System.Math.Exp(attr*dcf+dc1);
				}

				if (attr<min) min=attr;
				if (attr>max) max=attr;

				// Counts the point without storing it.
				indA[0]++;

			} else { // expand cube 
				int sl=rd.Read(8);
				for (int i=0; i<8; i++) {
					if ((sl & (1<<i))!=0) {
						IntPt sc=cub.SubCube(i);
						int _min=int.MaxValue;
						int _max=int.MinValue;
						ReadPoints3A(out _min, out _max,
							scale-1, ref sc);
						if (_min<min) min=_min;
						if (_max>max) max=_max;
					}
				}
			}
		}


		/// <summary>
		/// Coloured counterpart of the FPointA tree walk: the per-level streams, the lod1 storing
		/// rule and the stop at lod0 are the same.
		/// </summary>
		unsafe void ReadPoints(int scale, ref IntPt cub, int mincol) {
			int radius=cub.A-1;
			int x=cub.X;
			int y=cub.Y;
			int z=cub.Z;
			InpStr rd=iss[scale];

			if (scale>0) {
				x+=(rd.Read(scale) & radius);
				y+=(rd.Read(scale) & radius);
				z+=(rd.Read(scale) & radius);
			}

			int attr=rd.Read(BitSum);
			int mask=(1<<BitSum)-1; // Mask for correct (!) sign transform
			attr&=mask;

			if (format!=5) {
				if (format<4)
					attr^=((mask+1)>>1);
				attr=attr*5;
			} else {
				attr=(int)System.Math.Exp(attr*dcf+dc1);
			}

			// save point
			int addr;
			if (scale<=lod1) {
				ref int c=ref ind[scale];
				addr=c++;
				Pts[addr].X=x*OutUnit;
				Pts[addr].Y=y*OutUnit;
				Pts[addr].Z=z*OutUnit;

				// Write color
				attr-=mincol;
				if (attr<0) attr=0;

				float _r,_g,_b; int r,g,b;
				_r=r_mlt*attr; _g=g_mlt*attr; _b=b_mlt*attr;
				r=(int)System.Math.Min(fgcolor.R,_r);
				g=(int)System.Math.Min(fgcolor.G,_g);
				b=(int)System.Math.Min(fgcolor.B,_b);

				Pts[addr].Color=Color.FromArgb(r,g,b).ToArgb();
			}


			// SUBCUBES
			int f_subcube=rd.Read(1);
			if (f_subcube==0)
				return;

			if (pld.format==2)
				rd.Read(1); // skip 0
			int sl=rd.Read(8);
			if (scale==lod0)
				return;

			// go into subcube
			for (int i=0; i<8; i++) {
				if ((sl & (1<<i))!=0) {
					IntPt sc=cub.SubCube(i);
					ReadPoints(scale-1,ref sc,mincol);
				}
			}
		}

		/// <summary>
		/// Coloured counterpart of ReadPoints3; with RGB the 5-bit channels become the colour
		/// directly and mincol is not applied.
		/// </summary>
		void ReadPoints3(int scale,ref IntPt cub, int mincol) {
			InpStr rd=iss[0]; // Read from level lod0 is used!

			int emp=rd.Read(1);
			if (emp==0) { // bins point
				int radius=cub.A-1;
				int x=cub.X;
				int y=cub.Y;
				int z=cub.Z;
				if (scale>0) {
					x+=(rd.Read(scale) & radius);
					y+=(rd.Read(scale) & radius);
					z+=(rd.Read(scale) & radius);
				}
				int attr=rd.Read(BitSum);

				// uncompress intensity
				if (!pld.HasRGB) {
					int mask=(1<<BitSum)-1; // Mask for correct (!) sign transform
					attr&=mask;
					if (format!=5) {
						if (format<4)
							attr^=((mask+1)>>1);
						attr=attr*5;
					} else {
						attr=(int)System.Math.Exp(attr*dcf+dc1);
					}
				}


				ref int c=ref ind[0];
				int addr=c++;
				Pts[addr].X=x*OutUnit;
				Pts[addr].Y=y*OutUnit;
				Pts[addr].Z=z*OutUnit;
				if (pld.HasRGB) {
					short attr_r=(short)(((attr & 0x7C00)>>10)*8+4);
					short attr_g=(short)(((attr & 0x3E0)>>5)*8+4);
					short attr_b=(short)((attr & 0x1F)*8+4);
					Pts[addr].Color=Color.FromArgb(attr_r,attr_g,attr_b).ToArgb();
				} else {
					// save color
					attr-=mincol;
					if (attr<0) attr=0;

					float _r,_g,_b; int r,g,b;
					_r=r_mlt*attr; _g=g_mlt*attr; _b=b_mlt*attr;
					r=(int)System.Math.Min(fgcolor.R,_r);
					g=(int)System.Math.Min(fgcolor.G,_g);
					b=(int)System.Math.Min(fgcolor.B,_b);

					Pts[addr].Color=Color.FromArgb(r,g,b).ToArgb();
				}
			} else { // expand cube 
				int sl=rd.Read(8);
				for (int i=0; i<8; i++) {
					if ((sl & (1<<i))!=0) {
						IntPt sc=cub.SubCube(i);
						ReadPoints3(scale-1,ref sc,mincol);
					}
				}
			}
		}
		#endregion

		// 5. Interface part
		#region Interface part
		public int X { get {
						 // A box gives the midpoint of its range on each axis; a sphere stores the
						 // centre directly.
						 if (BBox[0]!=0)
							 return (BBox[1]+BBox[2])/2;
						 return BBox[1];
					} }
		public int Y { get {
						 if (BBox[0]!=0)
							 return (BBox[3]+BBox[4])/2;
						 return BBox[2];
					} }
		public int Z { get {
						 if (BBox[0]!=0)
							 return (BBox[5]+BBox[6])/2;
						 return BBox[3];
					} }

		/// <summary>
		/// For a box the radius is half the diagonal: extents 6, 8 and 0 give half-extents 3, 4 and
		/// 0, so R is 5.
		/// </summary>
		public int R { get {
						 if (BBox[0]==0)
							 return BBox[4];
						 double x,y,z;
						 x=(BBox[2]-BBox[1])/2;
						 y=(BBox[4]-BBox[3])/2;
						 z=(BBox[6]-BBox[5])/2;
						 return (int)System.Math.Sqrt(x*x+y*y+z*z);
					} }

		/// <summary>
		/// Returns the finest level whose cumulative count fits np. With counts 58, 8, 1 for levels
		/// 0..2, np=10 returns 1; if even the coarsest level exceeds np the result is MaxLOD+1.
		/// </summary>
		public int GetLODbyNP(int np) {
			if (np<=1)
				return MaxLOD;
			for (int i=MaxLOD; i>=0; i--) {
				if (HAreas[IndNPoints+i]>np)
					return i+1;
			}
			return 0;
		}

		public int GetLODbyDist(int dist) {
			if (dist<=0) return 0;
			// Rounds the base-ScaleStep logarithm of the distance in file units and clamps it to
			// 0..MaxLOD; with OutUnit 1, ScaleStep 2 and dist 8 the level is 3.
			double e2=System.Math.Log(dist/(double)OutUnit);
			double e3=System.Math.Log(ScaleStep);
			double ready=e2/e3;
			int i_ready=norlania.lib.math.MyMath.Round(ready);
			i_ready=System.Math.Max(0,System.Math.Min(i_ready,MaxLOD));
			return i_ready;
		}

		static double sqr(double x) { return x*x; }

		/// <summary>
		/// A sphere gives the centre distance minus the radius, floored at 0. A box adds up the
		/// per-axis overshoot outside its range, so a box x 0..10 and x=15 gives 5. Any other flag
		/// gives 0.
		/// </summary>
		public double DistToArea(int x, int y, int z) {
			switch (BBox[0]) {
				case 0:
					double d=System.Math.Sqrt(
						sqr(x-BBox[1])+sqr(y-BBox[2])+sqr(z-BBox[3]))-BBox[4];
					return System.Math.Max(d,0);
				case 1:			 
					double dx=System.Math.Max(0,System.Math.Max(x-BBox[2],BBox[1]-x));
					double dy=System.Math.Max(0,System.Math.Max(y-BBox[4],BBox[3]-y));
					double dz=System.Math.Max(0,System.Math.Max(z-BBox[6],BBox[5]-z));
					return System.Math.Sqrt(dx*dx+dy*dy+dz*dz);
			}
			return 0;
		}

		public int GetLODbyPOV(int x, int y, int z, double eps) {
			// A viewpoint inside or touching the area gets level 0, the finest; eps scales the
			// distance before the level lookup.
			double d=DistToArea(x,y,z);
			if (d<=0) return 0;
			return GetLODbyDist((int)(d*eps));
		}

		// get number points for lod0
		public int GetNP(int lod) {
			// Levels above MaxLOD hold no points.
			if (lod>MaxLOD) return 0;
			return (int)HAreas[IndNPoints+lod];
		}

		// get number points for level from lod0 to lod1
		public int GetNP(int _lod0,int _lod1) {
			// Counts levels _lod0.._lod1 inclusive; with cumulative counts 58, 8, 1, GetNP(0,1) is
			// 58-1=57.
			_lod1++;
			if (_lod0>=_lod1 || _lod0>MaxLOD) return 0;
			return (int)(HAreas[IndNPoints+_lod0]-
				((_lod1>MaxLOD) ? 0 : HAreas[IndNPoints+_lod1]));
		}

		// access to cache
		public int LCache {
			// Cache size in bytes.
			get { return (SavedBuf!=null) ? SavedBuf.Length*4 : 0; }
			set {
				// Shrinks the cache to at most value/4 ints, cut at a level boundary so the kept
				// prefix holds whole coarse levels; a value at or above the current size changes
				// nothing.
				int mem=value/4;
				if (SavedBuf==null || SavedBuf.Length<=mem) return;
				if (mem>0) {
					uint offs=HAreas[IndOffset+MaxLOD];
					for (int ind=-1; ind<=MaxLOD; ind++) {
						// ind -1 is the end of level 0 and ind MaxLOD is the cache start at
						// distance 0, so the scan from the finest end always stops.
						if (HAreas[IndOffset+ind]-offs <= mem) {
							mem=(int)(HAreas[IndOffset+ind]-offs);
							break;
						}
					}
				}
				// With nothing to keep the buffer is released, and the next read fetches it again.
				if (mem==0) {
					SavedBuf=null;
					return;
				}
				int[] tmp=new int[mem];
				for (int i=0; i<mem; i++)
					tmp[i]=SavedBuf[i];
				SavedBuf=tmp;
			}
		}
		#endregion

	}
}
