/*
 * Writes mesh and texture records into a binary file, and reads areas of points from a PLD file.
 * SepMeshSaver writes an eight-int header with zero placeholders, then appends records that each
 * start with a type code and a byte length. Close seeks back to fill in the running totals, so it
 * must be the last call. InpStr reads bit fields of any width from an int buffer, high bits first.
 * PLDFile validates and loads the PLD headers in its constructor and builds one PLDArea per area.
 * It then enumerates vertices area by area, optionally passing each one through a transform.
 */
using System;

namespace melvania.DxExport
{
	public class SepMeshSaver
	{
		string FileName;
		System.IO.BinaryWriter m_bw;
		int NV;
		int NF;
		int NMesh;
		int NText;
		int NTextImg;

		public SepMeshSaver(string fn)
		{
			FileName = fn;
			System.IO.FileStream fs = new System.IO.FileStream(fn, System.IO.FileMode.Create);
			m_bw = new System.IO.BinaryWriter(fs);
			// The header takes 32 bytes. The 20 equals the byte size of the five zero words from
			// offset 12 that Close overwrites.
			int[] h = new int[8] { 0x0348534D, 0, 20, 0, 0, 0, 0, 0 };
			for (int i = 0; i < 8; i++)
				m_bw.Write(h[i]);
			NV = NF = NMesh = NText = 0;
			NTextImg = 0;
		}

		public int AddTexturePart(int tp, int fn, int[] H, int nH)
		{
			NText++;
			m_bw.Write(1);
			// Byte length of the record body: NText, tp and fn plus nH extra words, so nH = 2
			// gives 20.
			m_bw.Write((nH + 3) * 4);
			m_bw.Write(NText);
			m_bw.Write(tp);
			m_bw.Write(fn);
			for (int i = 0; i < nH; i++)
				m_bw.Write(H[i]);
			// NTextImg ends as one past the largest image index, so fn values 0 and 4 leave it at
			// 5.
			NTextImg = Math.Max(NTextImg, fn + 1);
			return NText;
		}

		public void AddMeshPart(int nv, MemFPT V, int nf, norlania.lib.math.geom.MemIF F, int TP, int nn, norlania.lib.math.MemI Norm)
		{
			// Record size in ints after the type and length words: six header ints, three per
			// vertex and face, and two per normal. With nv=4, nf=2 and nn=0 that is 24 ints,
			// written as 96 bytes.
			int size = 6 + 3 * (nv + nf) + 2 * nn;
			// NMesh is written before it is incremented, so meshes are numbered from 0 while
			// textures are numbered from 1.
			int[] h = new int[8] { 2, size * 4, NMesh, 4, nv, nf, TP, nn };
			for (int i = 0; i < 8; i++)
				m_bw.Write(h[i]);
			for (int i = 0; i < nv; i++)
			{
				// Coordinates are truncated to int by the cast.
				m_bw.Write((int)V[i].X);
				m_bw.Write((int)V[i].Y);
				m_bw.Write((int)V[i].Z);
			}
			for (int i = 0; i < nf; i++)
			{
				m_bw.Write(F[i].v1);
				m_bw.Write(F[i].v2);
				m_bw.Write(F[i].v3);
			}
			for (int i = 0; i < 2 * nn; i++)
				m_bw.Write(Norm[i]);
			NMesh++;
			NV += nv;
			NF += nf;
		}

		public void Close()
		{
			m_bw.BaseStream.Seek(12, System.IO.SeekOrigin.Begin); // size of std. header
			m_bw.Write(NV);
			m_bw.Write(NF);
			m_bw.Write(NMesh);
			m_bw.Write(NTextImg);
			m_bw.Write(NText);
			m_bw.BaseStream.Seek(0, System.IO.SeekOrigin.End);
			m_bw.Close();
		}
	}

	internal unsafe class InpStr
	{
		int* buf;
		int ptr;
		int sh;
		int len;
		uint last;

		void Restart()
		{
			ptr = 0;
			sh = 32;
			last = 0;
		}
		public InpStr(int* _buf, int _len)
		{
			len = _len;
			buf = _buf;
			ptr = 0;
			sh = 32;
			last = 0;
		}
		public
		int Read(int nb)
		{
			if (nb == 0)
				return 0;
			// sh counts bits already taken from last, and 32 means none are left. A positive nb2
			// means the request runs past the current word. With sh=28 and nb=8, the low 4 bits of
			// the old word become the high half of r and the top 4 bits of the next word the low
			// half.
			int nb2 = nb + sh - 32;
			int r = 0;
			if (nb2 > 0)
			{
				if (sh != 32)
					r = (int)(last << sh >> (32 - nb));
				nb = nb2;
				last = (uint)buf[ptr++];
				sh = 0;
				// At the buffer end ptr stays on the last word, so further reads reuse it instead
				// of passing len.
				if (ptr == len)
					ptr--;
			}
			nb2 = sh;
			sh += nb;
			r += (int)(last << nb2 >> (32 - nb));
			return r;
		}
	}


	/// <summary>
	/// Input file in PLD format.
	/// Contains areas with their points.
	/// </summary>
	public class PLDFile : IVertexEnumerator, System.Collections.IEnumerator
	{
		System.IO.FileStream fs;
		System.IO.BinaryReader br;
		public const int BBOX_SPHERE = 0;
		public const int BBOX_ALIGNEDBOX = 1;
		public const int BBOX_COMMONBOX = 2;
		public int NAreas;
		public int MaxLOD;// Maximal LOD of areas
		public int Scale;
		public double ScaleStep; // Scale discreteness
		public int OutUnit; // Units : 0 - Angles, 1 - m, 2 - mm
		public int format; // Version of file
		// Coordinates of point with minimal X, Y, Z values
		public int x0, y0, z0; // in millimeters
		public int BitSum;
		public int BitPrio;
		public int LHArea;
		public int[] HAreas; // Headers of areas
		public PLDArea[] Areas; // Areas in a file
		double[,] m_matr; // preliminary transformation
		bool m_rgb;
		internal double ScaleFactor = 1;

		public PLDFile(string fn, double[,] matr, double scale)
		{
			m_matr = matr;
			ScaleFactor = scale;
			fs = new System.IO.FileStream(fn, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			br = new System.IO.BinaryReader(fs);
			int t = br.ReadInt32(); // "tag" of file
			int t1 = unchecked((int)0xff000000); // mask to test formats
			if ((t & ~t1) != 0x444c50) // test tag "PLD"
				throw new System.Exception("Wrong PLD File tag");
			// The version is the tag's top byte without its highest bit.
			format = (int)((uint)t >> 24) & 0x7f;
			t = br.ReadInt32(); // header tag
			int len = br.ReadInt32();
			if (t != 0) // header tag
				throw new System.Exception("PLD File header is missing");
			int n = len / 4;
			int n0 = format >= 3 ? 10 : 8; // size of complete header
			if (n != n0)
				throw new System.Exception("PLD File header is corrupted");
			int[] head = new int[n];
			for (int i = 0; i < n; i++)
				head[i] = br.ReadInt32();
			OutUnit = head[0];
			x0 = head[1];
			y0 = head[2];
			z0 = head[3];
			Scale = head[4];
			NAreas = head[5];
			BitSum = head[6] + head[7];
			BitPrio = head[7];
			m_rgb = head[6] == 15;
			if (format >= 3) // Version 3 only
			{
				MaxLOD = head[8];
				ScaleStep = head[9] / 65536.0;
			}
			else
			{
				MaxLOD = Scale;
				ScaleStep = 2;
			}
			int h = format >= 2 ? 13 : 4;
			// For format 2 or later with MaxLOD 4, each area header is 13+3+8 = 24 words.
			LHArea = h + 3 + MaxLOD * 2; // length of AREA header

			t = br.ReadInt32(); // "Areas" tag
			len = br.ReadInt32();
			// Long arithmetic keeps the size check from overflowing. The Areas block must hold
			// exactly NAreas headers and fit in the rest of the file.
			long lh = h + 3 + 2L * MaxLOD;
			bool sizeOk = NAreas == 0 ? len == 0 :
				(NAreas > 0 && lh >= 0 && lh <= int.MaxValue && len >= 0 && len % 4 == 0
				&& lh * NAreas == len / 4 && len <= fs.Length - fs.Position);
			if (t != 0x01 || !sizeOk)
				throw new System.Exception("PLD Areas header is missing or corrupted");
			HAreas = new int[LHArea * NAreas];
			for (int i = 0; i < LHArea * NAreas; i++)
			{
				HAreas[i] = br.ReadInt32();
			}
			Areas = new PLDArea[NAreas];
			for (int i = 0; i < NAreas; i++)
			{
				Areas[i] = new PLDArea(this, i);
			}
		}

		public PLDFile(string fn, double scale)
			: this(fn, null, scale)
		{
		}

		public PLDArea GetArea(int n)
		{
			return (PLDArea)Areas[n];
		}

		public int[] ReadPart(int p0, int p1)
		{
			if (p0 < 0 || p1 < p0 || p1 > br.BaseStream.Length)
				throw new System.Exception("PLD File part is out of range");
			// p0 and p1 are byte offsets, and a trailing partial word is dropped.
			int len = (p1 - p0) / 4;
			int[] V = new int[len];
			br.BaseStream.Seek(p0, System.IO.SeekOrigin.Begin);
			for (int i = 0; i < len; i++)
			{
				V[i] = br.ReadInt32();
			}
			return V;
		}

		public void Close()
		{
			br.Close();
			fs.Close();
		}

		int m_npt = -1;
		int m_narea = -1;



		public int NPoints()
		{
			// The total is computed once and cached, summing GetNP(0) over all areas.
			if (m_npt != -1)
				return m_npt;
			int n = 0;
			foreach (PLDArea ar in Areas)
			{
				n += ar.GetNP(0);
			}
			m_npt = n;
			return n;
		}


		public int Count
		{
			get { return NPoints(); }
		}

		public int Segments
		{
			get { return 1; }
		}

		public
		bool IsFirst
		{ get { return m_num == 0; } }

		public virtual bool HasA
		{ get { return true; } }
		public virtual
		bool HasRGB
		{ get { return m_rgb; } }

		public int GetCount(int s)
		{
			// Segment 0 and segment 1 both report the full point count.
			if (s > 1)
				return -1;
			return NPoints();
		}

		public void Free()
		{
		}

		public int Length()
		{ return NPoints(); }

		int m_num;
		FPointA[] m_pts;
		int m_inseg;

		public object Current
		{
			get
			{
				// The transform is applied to a local copy returned to the caller.
				if (m_matr == null)
					return m_pts[m_num];
				FPointA x = m_pts[m_num];
				Trform(ref x);
				return x;
			}
		}

		void Trform(ref FPointA pt)
		{
			double x = pt.X;
			double y = pt.Y;
			double z = pt.Z;

			// Row 3 of the matrix is the origin, subtracted first. Rows 0 to 2 then rotate the
			// offset, and the result is narrowed to float.
			x -= m_matr[3, 0];
			y -= m_matr[3, 1];
			z -= m_matr[3, 2];

			double u = x * m_matr[0, 0] + y * m_matr[0, 1] + z * m_matr[0, 2];
			double v = x * m_matr[1, 0] + y * m_matr[1, 1] + z * m_matr[1, 2];
			double w = x * m_matr[2, 0] + y * m_matr[2, 1] + z * m_matr[2, 2];

			pt.X = (float)u;
			pt.Y = (float)v;
			pt.Z = (float)w;
		}
		public void Reset()
		{
			m_num = -1;
			m_narea = -1;
			m_pts = null;
			m_inseg = 0;
		}

		public bool MoveNext()
		{
			m_num++;
			if (m_num >= m_inseg)
			// Go to next area
			{
				// Areas with no vertices are skipped. Each non-empty area's points are read into a
				// fresh array when the enumerator enters it.
				do
				{
					m_narea++;
					if (m_narea >= Areas.Length)
						return false;
					m_inseg = Areas[m_narea].GetNP(0); // only vertices
				}
				while (m_inseg == 0);
				m_pts = new FPointA[m_inseg];
				Areas[m_narea].ReadPoints(m_pts, 0);
				m_num = 0;
			}
			return true;
		}
	}

	}
