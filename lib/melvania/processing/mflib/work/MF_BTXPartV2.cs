namespace melvania.processing.mflib.work {
	/// <summary>
	/// A line of points in a BTX May need to be processed before being written on disk. 
	/// </summary>
	public class BTXLine {
		/// <summary>
		/// Number of ints in a point.
		/// </summary>
		private const int lpt = 4;
		/// <summary>
		/// Index of the point this line is based upon. 
		/// </summary>
		internal int		id;
		/// <summary>
		/// Length of the line in points.
		/// </summary>
		internal int		LPts;
		/// <summary>
		/// Array of data.
		/// </summary>
		internal int[]		Pts;

		/// <summary>
		/// Allocates a line of specified length.
		/// </summary>
		internal BTXLine(int _id, int _lpts) {
			id = _id;
			LPts = _lpts;
			Pts = new int[LPts * lpt];
		}

		/// <summary>
		/// Adds a sub line of data to this line at the specified position. 
		/// </summary>
		internal void AddLine(int y0, int[,] pts, int lpts) {
			if(y0 < 0 || y0 + lpts > LPts) {
				throw new System.Exception(string.Format("Index out of range in BTXLine: LPts={0}, y0={1}, len={2}.", LPts, y0, lpts));
			}
			int i = lpt * y0;
			for(int k = 0; k < lpts; k++) {
				for(int j = 0; j < lpt; j++) {
					Pts[i++] = pts[k, j];
				}
			}
		}

		/// <summary>
		/// Clears the entire line to have all zero points. 
		/// </summary>
		internal void Clear() {
			for(int i = 0; i < lpt * LPts; i++) {
				Pts[i] = 0;
			}
		}
	}

	/// <summary>
	/// Describes a single part of the processing - a BTX of a single defined area. 
	/// </summary>
	public class SaveBTXv2Area {
		/// <summary>
		/// Number of bytes per point in BTX.  
		/// </summary>
		private const int m_lpt = 16;
		/// <summary>
		/// Number of lines to cache in memory. 
		/// </summary>
		private const int ARR_LEN = 50;

		#region Fields/properties
		/// <summary>
		/// True if panning direction of the antenna has been inverted.
		/// </summary>
		private bool		m_PanInv;
		/// <summary>
		/// True if the BTX is to be saved in reverse direction
		/// (last scanned line will be at left of the BTX).
		/// </summary>
		private bool		m_Rev;
		/// <summary>
		/// Number of grid points in direction X.
		/// </summary>
		private int				NX;
		/// <summary>
		/// Number of grid points in direction Y.
		/// </summary>
		private int				NY;
		/// <summary>
		/// The distance between consecutive points in X direction in a BTX - azimuth angle.
		/// </summary>
		private double			DX;
		/// <summary>
		/// The distance between consecutive points in Y direction in a BTX - vertical angle.
		/// </summary>
		private double			DY;
		/// <summary>
		/// Azimuth angle corresponding to the first point (left) of the BTX. 
		/// </summary>
		private int		m_left;
		/// <summary>
		/// Vertical angle corresponding to the lower end of the BTX. 
		/// </summary>
		private int		m_btm;
		/// <summary>
		/// Vertical angle: start value in mU.
		/// </summary>
		private int		m_mstart;
		/// <summary>
		/// Vertical angle: end value in mU.
		/// </summary>
		private int		m_mend;
		/// <summary>
		/// Horizontal angle: start value in mU.
		/// </summary>
		private int		m_pstart;
		/// <summary>
		/// Horizontal angle: end value in mU.
		/// </summary>
		private int		m_pend;
		/// <summary>
		/// Parent processor.
		/// </summary>
		internal SaveBTXv2	Parent;
		/// <summary>
		/// Smaller parts of the main area - point processor. 
		/// </summary>
		public MF_BTXPartV2			MPart;
		#endregion

		#region Actual implementation
		/// <summary>
		/// Processing stream - binary.
		/// </summary>
		private System.IO.FileStream	m_fs;
		/// <summary>
		/// Position of start of BTX in the stream.
		/// </summary>
		private long			m_start; 
		/// <summary>
		/// Number of valid points processed so far. 
		/// </summary>
		public int				NPts;
		/// <summary>
		/// Range of y coords of lines holding valid data. 
		/// </summary>
		private int				YMin;
		private int				YMax;
		/// <summary>
		/// Buffer for BTX to be stored in stream. 
		/// </summary>
		private byte[]			m_outbuf;
		private int				m_loutbuf;
		/// <summary>
		/// Array of lines. 
		/// </summary>
		private BTXLine[]		m_arr;
		private int				m_lbuf;
		/// <summary>
		/// True if processing is complete and the area itself has been closed.
		/// </summary>
		private bool			m_complete;
		#endregion

		public bool Rev { get { return m_Rev; } }
		public int Left { get { return m_left; } }
		public bool IsComplete { get { return m_complete; } }


		/// <summary>
		/// Initialize new SaveBTXv2Area.
		/// </summary>
		public SaveBTXv2Area(SaveBTXv2 _prnt, int p0, int nx, double dx,
								int m0, int ny, double dy, bool qrev) {
			Parent = _prnt;
			m_PanInv = Parent.PanInv;
			m_Rev = qrev;
			NX = nx;
			NY = ny;
			DX = dx;
			DY = dy;
			m_mstart = m0;
			m_mend = m0 + (int)(ny*dy);
			m_pstart = p0;
			m_pend = p0 + (int)(nx*dx);
			m_left = p0 + Parent.PStart;
			m_btm = m0;
			YMin = NY - 1;
			YMax = 0;
			MPart = new MF_BTXPartV2(new norlania.lib.math.geom.GridRect(p0,dx,nx, m_btm,dy,ny), Parent.Rays, qrev, Parent.Parm.VOnGrid, Parent.Parm.HorSparse, this);
			m_arr = new BTXLine[ARR_LEN];
			m_lbuf = 0;
		}

		/// <summary>
		/// Opens this BTX in given output stream and saves file header. 
		/// </summary>
		public unsafe void Start(System.IO.FileStream fs) {
			m_fs = fs;
			m_start = fs.Position;
			NPts = 0;
			// Each grid point takes 16 bytes (four ints), so e.g. 1000 x 200 points gives a
			// 3,200,000 byte body after the header.
			long len = (long)NX * (long)NY * 16;
			m_loutbuf = (int)System.Math.Min(1024*1024, len);
			// The buffer must hold at least the 64-byte header even when the grid is tiny.
			m_loutbuf = System.Math.Max(m_loutbuf, 64);
			m_outbuf = new byte[m_loutbuf];
			for(int i = 0; i < 64; i++) {
				m_outbuf[i] = 0;
			}
			fixed(byte *ptr = m_outbuf) {
				// Header is 64 bytes: a long for the total file size (grid plus header), then ints
				// at offsets 8 (valid point count, patched in Close), 12 (reverse flag), 16/20
				// (rounded steps), 24/28 (grid size), 32 (left angle), 36 (bottom), and 40/44
				// (YMin/YMax, patched in Close).
				int *iptr = (int*)ptr;
				*(long*)ptr = len + 64;
				*(iptr+2) = 0;
				*(iptr+3) = m_Rev ? 1 : 0;
				*(iptr+4) = norlania.lib.math.MyMath.IRound(DX);
				*(iptr+5) = norlania.lib.math.MyMath.IRound(DY);
				*(iptr+6) = NX;
				*(iptr+7) = NY;
				*(iptr+8) = m_left;
				melvania.lib.Gen.LogWin.Default.Log.WriteLine("Left azimuth angle={0} (in degrees) Sector in side={1}",
					norlania.lib.math.Const.UnitToDeg(m_left), m_Rev?"Back":"Front");
				*(iptr+9) = m_btm;
			}
			fs.Write(m_outbuf, 0, 64);
			// Allocate a chunk of memory in the stream. 
			for(int i = 0; i < m_loutbuf; i++) {
				m_outbuf[i] = 0;
			}
			// Pre-fills the whole grid with zero points so lines can later be written at any
			// column by seeking, and unwritten columns read as empty.
			while(len > 0) {
				int l = (int)System.Math.Min(m_loutbuf, len);
				fs.Write(m_outbuf, 0, l);
				len -= l;
			}
		}

		/// <summary>
		/// Adds a line to this BTX. 
		/// </summary>
		/// <param name="x0">Index of first point of the line.</param>
		/// <param name="pts">Source data array.</param>
		/// <param name="lpts">Length of line - must be equal to NY.</param>
		public void AddLine(int x0, int[,] pts, int lpts) {
			if(x0 < 0 || x0 >= NX) {
				melvania.lib.Gen.LogWin.Default.Log.WriteLine("Illegal line id={0}, NX={1}", x0, NX);
				return;
			}
			// Cached lines are kept sorted by id; k becomes the insertion slot, defaulting to the
			// end.
			int k = m_lbuf;
			for(int i = 0; i < m_lbuf; i++) {
				// A repeated column id overwrites the cached line instead of adding a duplicate.
				if(m_arr[i].id == x0) {
					m_arr[i].AddLine(0, pts, lpts);
					return;
				}
				if(m_arr[i].id > x0) {
					k = i;
					break;
				}
			}
			// Reuses the BTXLine object parked just past the valid range (left there by FlushPart)
			// to avoid reallocating.
			BTXLine l = m_arr[m_lbuf];
			if(l == null) {
				l = new BTXLine(x0, NY);
			} else {
				l.id = x0;
			}
			for(int i = m_lbuf; i > k; i--) {
				m_arr[i] = m_arr[i-1];
			}
			m_arr[k] = l;
			m_lbuf++;
			// Clear is needed because a reused line still holds the previous column's points.
			l.Clear();
			l.AddLine(0, pts, lpts);
			// When the cache is full, half is written so the remaining half stays available for
			// neighbour flag propagation in SaveLines.
			if(m_lbuf == ARR_LEN) {
				FlushPart(false);
			}
		}

		internal void Close() {
			if(m_complete) {
				return;
			}
			melvania.lib.Gen.LogWin.Default.Log.WriteLine("MFSaveToBTX - closing");
			FlushPart(true);
			// Patches the header fields that are only known after all lines have been written;
			// FlushPart must run first so NPts, YMin and YMax are final.
			m_fs.Seek(m_start+8, System.IO.SeekOrigin.Begin);
			for(int i = 0; i < 32; i+=8) {
				m_fs.WriteByte((byte)(NPts >> i));
			}
			m_fs.Seek(m_start+40, System.IO.SeekOrigin.Begin);
			for(int i = 0; i < 32; i+=8) {
				m_fs.WriteByte((byte)(YMin >> i));
			}
			for(int i = 0; i < 32; i+=8) {
				m_fs.WriteByte((byte)(YMax >> i));
			}
			// Leaves the stream at its end so the parent can continue appending after this area.
			m_fs.Seek(0, System.IO.SeekOrigin.End);
			m_complete = true;
			Parent.Close();
		}

		/// <summary>
		/// Writes cached lines to the stream - all of them if lmax is true, otherwise half of them. 
		/// </summary>
		private void FlushPart(bool lmax) {
			if(m_lbuf == 0) {
				return;
			}
			// With inverted panning lines arrive with decreasing ids, so the oldest lines sit at
			// the high end of the sorted cache and the top half is written; the low half stays in
			// place.
			if(m_PanInv) {
				int k = lmax ? 0 : m_lbuf/2;
				SaveLines(k, m_lbuf);
				m_lbuf = k;
				return;
			}
			// Otherwise the lowest (oldest) ids are written and the rest are swapped down to the
			// front, keeping the written line objects behind them for reuse.
			int i = lmax ? m_lbuf : m_lbuf / 2;
			SaveLines(0, i);
			for(int j = i; j < m_lbuf; j++) {
				BTXLine l = m_arr[j-i];
				m_arr[j-i] = m_arr[j];
				m_arr[j] = l;
			}
			m_lbuf -= i;
		}

		/// <summary>
		/// Executed for unloading array of lines.
		/// </summary>
		private unsafe void SaveLines(int idx0, int idx1) {
			// Ints per point, taken from the parent; indexing below assumes this equals the four
			// ints each BTXLine holds per point.
			int bf = Parent.BytesPerPoint / 4;
			int am = 0x80000;
			int arm = 0x100000;
			// Runs from the last line and row backward so each point reads its neighbour's flag
			// bit before that neighbour is itself rewritten.
			for(int idx = idx1-1;idx >= idx0; idx--) {
				for(int i = NY-1; i >= 0; i--) {
					int szn = m_arr[idx].Pts[bf*i+3];
					if(m_PanInv) {
						// Under inverted panning the 0x80000 bit of each point is replaced by that
						// of the same row in the previous cached line.
						szn &= ~ am;
						if(idx != 0) {
							szn |= m_arr[idx-1].Pts[bf*i+3] & am;
						}
					}
					if(m_Rev) {
						// In reverse mode the 0x100000 bit is replaced by that of the point one
						// row below in the same line.
						szn &= ~arm;
						if(i != 0) {
							szn |= m_arr[idx].Pts[bf*(i-1)+3] & arm;
						}
					}
					m_arr[idx].Pts[bf*i+3] = szn;
				}
			}

			int x0 = m_arr[idx0].id;
			int nls = (idx1 - idx0);
			int lbuf = NY * nls * m_lpt;
			if(lbuf > m_loutbuf) {
				m_loutbuf = lbuf;
				m_outbuf = new byte[lbuf];
			}
			// Seeks to the column of the first line: header plus x0 columns of NY 16-byte points.
			m_fs.Seek(m_start + 64 + (long)x0 * NY * 16, System.IO.SeekOrigin.Begin);
			int nls2 = 0;
			for(int idx = idx0; idx < idx1; idx++) {
				int x = m_arr[idx].id;
				// A gap in ids ends the current contiguous run; it is written, and the file
				// pointer skips the missing columns, which keep their pre-filled zeros.
				if(x != x0) {
					m_fs.Write(m_outbuf, 0, nls2*NY*m_lpt);
					m_fs.Seek((x-x0) * NY * 16L, System.IO.SeekOrigin.Current);
					x0 = x;
					nls2 = 0;
				}
				if(m_arr[idx].LPts != NY) {
					throw new System.Exception("wrong line length in SaveBTX.AddLines: " + m_arr[idx].LPts + " instead of " + NY);
				}
				int[] pts = m_arr[idx].Pts;
				for(int y = 0; y < NY; y++) {
					// A point counts as valid when any of X, Y or Z is non-zero; the flag word is
					// ignored.
					if(pts[bf*y]!=0 || pts[bf*y+1]!=0 || pts[bf*y+2]!=0) {
						YMin = System.Math.Min(YMin, y);
						YMax = System.Math.Max(YMax, y);
						NPts++;
					}
				}
				fixed(byte *p0 = m_outbuf) {
					int *iptr = (int*)p0;
					int l0 = nls2 * NY * bf;
					for(int i = 0; i < NY*bf; i++) {
						iptr[i+l0] = pts[i];
					}
				}
				nls2++;
				x0++;
			}
			m_fs.Write(m_outbuf, 0, nls2*NY*4*bf);
		}

		public void Abort() {
			if(Parent != null) {
				Parent.Abort();
				Parent = null;
			}
		}
	}

	/// <summary>
	/// Point processor for single BTX part. 
	/// </summary>
	public class MF_BTXPartV2 : melvania.processing.mflib.common.MFProcessResolvedPoints {
		/// <summary>
		/// Horizontal angles range.
		/// </summary>
		private norlania.lib.math.geom.GridRect	m_Gr;
		/// <summary>
		/// Size of grid in direction X.
		/// </summary>
		private int NX;
		/// <summary>
		/// Size of grid in direction Y.
		/// </summary>
		private int NY;
		/// <summary>
		/// True if antenna rotation has been inverted.
		/// </summary>
		private bool InvPan;
		/// <summary>
		/// True if scanning is done in the reverse order (antenna is scanning in direction 180..360 degrees)
		/// </summary>
		private bool RevDir;
		/// <summary>
		/// Sparse scanning - horizontal.
		/// </summary>
		private int		m_sprs;
		/// <summary>
		/// Vertical position on grod GR at which spatial coordinates are recorded. Depends on vertical scanning decimation.
		/// </summary>
		private bool	VOnGrid;
		/// <summary>
		/// Horizontal decimation - phase counter. 
		/// </summary>
		private int				cptr;

		#region Processing/actual implementation 
		/// <summary>
		/// Index (on grid GR) of current line for writing. 
		/// </summary>
		private int				ptr;
		/// <summary>
		/// Array of points. 
		/// </summary>
		private int[,]			m_pts;
		/// <summary>
		/// Array of "last updated" values for filling in between lines. 
		/// </summary>
		private double[]		m_lastAY;
		/// <summary>
		/// Ray deflector.
		/// </summary>
		private melvania.lib.Interfaces.IRayDeflector	defl;
		/// <summary>
		/// Parent object. 
		/// </summary>
		private SaveBTXv2Area	proc;
		#endregion

		/// <summary>
		/// Initializes new MF_BTXPartV2 based on thhe given parameters.
		/// </summary>
		public MF_BTXPartV2(norlania.lib.math.geom.GridRect _gr, melvania.CorrLib.RayInfoEx _rays, bool revdir, 
			bool vongrid, int _hsprs, SaveBTXv2Area _proc) {
			m_Gr = _gr;
			defl = _rays.Deflector;
			InvPan = defl.IsPanInverted();
			RevDir = revdir;
			VOnGrid = vongrid;
			NX = m_Gr.NX;
			NY = m_Gr.NY;
			// Columns are filled from the right end when panning is inverted, otherwise from the
			// left.
			ptr = InvPan ? NX-1 : 0;
			m_pts = new int[NY,4];
			m_lastAY = new double[NY];
			proc = _proc;
			m_sprs = _hsprs;
			// Sets the phase so the first line used is roughly mid-way through a decimation
			// period, e.g. a sparsity of 4 keeps the 3rd line and then every 4th.
			cptr = _hsprs/2 + 1;
		}

		/// <summary>
		/// Processes a single line of points. 
		/// </summary>
		/// <param name="line">Line of resolved points to add.</param>
		public override void Process(melvania.processing.mflib.common.MFResolvedPtsLine line) {
			if(IsComplete) {
				return;
			}
			if(InvPan) {
				if(ptr < 0)
					return;
			} else if(ptr >= NX)
				return;
			// Horizontal decimation: only every m_sprs-th incoming line is processed.
			if(--cptr > 0)
				return;
			cptr = m_sprs;
			for(int y = 0; y < NY; y++) {
				m_pts[y,0] = 0;	
				m_pts[y,1] = 0;	
				m_pts[y,2] = 0;	
				m_pts[y,3] = 0;
				m_lastAY[y] = 0;
			}
			melvania.processing.mflib.common.MFResolvedPoint[] pts = line.Points;
			int lpoints = line.LPts;
			int y0 = -1, y0a = -1;
			bool qvalid = false;
			norlania.lib.math.geom.VD3 pt0=new norlania.lib.math.geom.VD3();
			double fa00=0, fa0a = 0;
			for(int k = 0; k < lpoints; k++) {
				int n = pts[k].Flag;
				// Bit 0x0002 marks a resolved point; an unresolved one breaks interpolation across
				// rows.
				if((n & 0x0002) == 0) {
					y0 = y0a = -1;
				} else {
					bool qhva = (n&0x0004)==0;
					qvalid = true;
					int fa = pts[k].AX;
					int fa2 = pts[k].AY;
					// Row index on the grid from the vertical angle; points outside 0..NY-1 are
					// dropped and also break interpolation.
					double fyg = (fa - m_Gr.Y0) / m_Gr.DY;
					int fyg2 = (int)System.Math.Floor(fyg);
					if(fyg2 < 0 || fyg2 >= NY) {
						y0 = y0a = -1;
						continue;
					}
					norlania.lib.math.geom.VD3 pt = defl.GetPointByFS(pts[k].AX, pts[k].AY, pts[k].Dist);
					int amp = pts[k].Amp;
					// Amplitude is compressed by a square root and capped to fit the upper 16 bits
					// of the flag word.
					amp = (int)System.Math.Min(32767, System.Math.Sqrt(System.Math.Max(amp,0) * 0.8192));
					if(amp > 0) {
						proc.Parent.m_ahist.AddPoint(amp);
					}
					m_pts[fyg2,3] = (amp << 16) | (n & 0xffff);
					// Rows skipped between two consecutive points get linearly interpolated
					// amplitudes; their flag words copy the current flags with bit 0x0010 cleared.
					if(y0 >= 0 && norlania.lib.math.MyMath.IAbs(fyg2-y0) > 1) {
						int dy = (fyg2 > y0) ? 1 : -1;
						int i = y0 + dy;
						while(i != fyg2) {
							double al = (double)(i - y0) / (fyg2 - y0);
							int ia0 = (m_pts[y0,3] >> 16) & 0xffff;
							int ia2 = (m_pts[fyg2,3] >> 16) & 0xffff;
							int ia = ia0 + (int)(al * (ia2 - ia0));
							m_pts[i,3] = (ia << 16) | (n & (~0x0010));
							i += dy;
						}
					}
					if(qhva) {
						if(!VOnGrid) {
							m_pts[fyg2,0] = norlania.lib.math.MyMath.IRound(pt.X);
							m_pts[fyg2,1] = norlania.lib.math.MyMath.IRound(pt.Y);
							m_pts[fyg2,2] = norlania.lib.math.MyMath.IRound(pt.Z);
							if(y0a >= 0 && norlania.lib.math.MyMath.IAbs(fyg2-y0a) > 1) {
								int dy = (fyg2 > y0) ? 1 : -1;
								int i = y0;
								while(i != fyg2) {
									double al = (double)(i - y0) / (fyg2 - y0);
									for(int j = 0; j < 3; j++) {
										int ia0 = m_pts[y0,j];
										int ia2 = m_pts[fyg2,j];
										m_pts[i,j] = ia0 + (int)(al * (ia2 - ia0));
									}
									i += dy;
								}
							}
						} else {
							if(y0a >= 0 && y0a != fyg2) {
								int iy0 = (int)System.Math.Min(fyg,fa0a) + 1;
								int iy1 = (int)System.Math.Max(fyg,fa0a);
								for(int y = iy0; y <= iy1; y++) {
									double aly = (double)(y - fa0a) / (fyg - fa0a);
									double ay = aly * fa2 + (1d-aly) * fa00;
									// A row already filled in this line is overwritten only by a
									// candidate with a larger interpolated vertical angle.
									if(m_lastAY[y] == 0 || ay > m_lastAY[y]) {
										m_pts[y,0] = (int)(aly * pt.X + (1d-aly) * pt0.X);
										m_pts[y,1] = (int)(aly * pt.Y + (1d-aly) * pt0.Y);
										m_pts[y,2] = (int)(aly * pt.Z + (1d-aly) * pt0.Z);
										m_lastAY[y] = ay;
									}
								}
							}
							fa0a = fyg;
							pt0 = pt;
							fa00 = fa2;
						}
						y0a = fyg2;
					} else {
						y0a = -1;
					}
					y0 = fyg2;
				}
			}
			if(qvalid) {
				if(RevDir) {
					// Rows are mirrored into a new array so row 0 becomes the top end for reverse
					// scanning.
					int[,] pts2 = new int[NY,4];
					for(int k = 0; k < NY; k++) {
						for(int j = 0; j < 4; j++) {
							pts2[k,j] = m_pts[NY-k-1,j];
						}
					}
					m_pts = pts2;
				}
				// The column pointer advances only when the line had at least one resolved point,
				// so empty lines leave no column.
				proc.AddLine(ptr, m_pts, NY);
				if(InvPan) {
					ptr--;
				} else {
					ptr++;
				}
			}
			if(proc.IsComplete)
				EndProcess();
		}

		public override void DoClose() {
			melvania.lib.Gen.LogWin.Default.Log.WriteLine("MF_BTXPart - closing");
			proc.Close();
		}


		public override void Abort() {
			if(proc != null) {
				proc.Abort();
				proc = null;
			}
		}
	}
}
