/*
 * Reads point clouds from many file formats and serves them as vertex enumerators. Ver3AEnum does
 * all reading in its constructor. It picks a reader by file extension, and each reader parses
 * records, applies any per-scan matrix and then Trform (input scale and matrix), tracks the
 * intensity range in MinA/MaxA and hands each point to AddPoint. CreateInstance maps an export
 * format to Ver3AEnum, Ver3Enum, PLDFile, or a Vert3EnumT built from the scene XML read by
 * ParseScene. Ver3AEnumFiltered copies only the points that pass an ITestPoint, and Vert3EnumP
 * passes on every n-th point of another enumerator. Long reads report progress through LogWin,
 * bracketed by InitProgress and EndProgress.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.IO;
using melvania.lib.Gen;


namespace melvania.DxExport
	{
	/// <summary>
	/// Зто класс для чтения точек из файла .PTS/.PTB/.PTS/.PTX/.BTX/.SC/.PLD
	/// </summary>
	public class Ver3AEnum:FPointAFEnumerator, IVertexEnumeratorEx
		{
		/// <summary>
		/// Starts as identity and is exposed through Matrix; no shown code changes it.
		/// </summary>
		protected Matr m_matr = Matr.Identity;
		public Matr Matrix { get { return m_matr;} }
		/// <summary>
		/// Set by the XYA reader, by the BTX reader from the file, by a PTX line with 7 values and
		/// by PTB format code 3; reported through HasRGB.
		/// </summary>
		private bool m_rgb;
		/// <summary>
		/// MinA and MaxA start at opposite extremes, so the first ChkPt sets both. They keep those
		/// extremes if no point passes through ChkPt, and the VX reader never calls it.
		/// </summary>
		public int MinA = int.MaxValue;
		public int MaxA = int.MinValue;
		/// <summary>
		/// Every reader's Trform divides coordinates by this value, so 1000 turns 1500 into 1.5.
		/// </summary>
		protected double m_inpScale = 1.0;
		private string m_fn;
		/// <summary>
		/// A 4x4 matrix with the translation in row 3, or null for scaling only. The first
		/// constructor leaves it null.
		/// </summary>
		protected double[,] m_inpMatr;
		/// <summary>
		/// Upper limit on points, used only by the BTX reader; 0 means no limit.
		/// </summary>
		protected double m_maxNPt;
		private int old_progmax = 100;
		/// <summary>
		/// Points or lines between progress updates. InitProgress sets it, and the PTX and PTB
		/// readers use it as a modulus, so InitProgress must run before their loops.
		/// </summary>
		private int m_delta;
		/// <summary>
		/// The xya, vx and mns extensions are read here, and every other extension goes to
		/// InitFromPts, which dispatches further.
		/// </summary>
		public Ver3AEnum(string fn, double scale, double maxnpt)
			{
			m_fn = fn;
			m_inpScale = scale;
			m_maxNPt = maxnpt;
			string ext = Path.GetExtension(fn).ToLower().TrimStart('.');
			switch (ext)
				{
			case "xya":
				InitFromXYA(fn); return;
			case "vx":
				InitFromVX(fn); return;
			case "mns":
				InitFromMNS(fn); return;
				}
			InitFromPts(fn);
			}
		/// <summary>
		/// The extension, not fmt, chooses the reader.
		/// </summary>
		public Ver3AEnum(string fn, PtsExportFormat fmt, double[,] matr, double scale, double maxnpt)
			{
			m_fn = fn;
			m_inpMatr = matr;
			m_inpScale = scale;
			m_maxNPt = maxnpt;
			string ext = Path.GetExtension(fn).ToLower().TrimStart('.');
			switch (ext)
				{
			case "xya":
				InitFromXYA(fn); return;
			case "vx":
				InitFromVX(fn); return;
			case "mns":
				InitFromMNS(fn); return;
				}
			InitFromPts(fn);
			}
		/// <summary>
		/// Returns null for UNKNOWN and for any format not listed. MaxNPt reaches only Ver3AEnum
		/// and Ver3Enum, and SC files become a Vert3EnumT over the scene's point files.
		/// </summary>
		public static IVertexEnumerator CreateInstance(string fileName, PtsExportFormat fmt, double scale, double MaxNPt = 0)
			{
			if (fmt == PtsExportFormat.UNKNOWN)
				return null;
			IVertexEnumerator e = null;
			switch (fmt)
				{
			case PtsExportFormat.PTB:
			case PtsExportFormat.XYZRGB:
			case PtsExportFormat.VX:
			case PtsExportFormat.GPD:
			case PtsExportFormat.MNS:
			case PtsExportFormat.PTS:
			case PtsExportFormat.PTX:
			case PtsExportFormat.BTX:
			case PtsExportFormat.BTXV2:
			case PtsExportFormat.SPT:
			case PtsExportFormat.PIF:
				e = new Ver3AEnum(fileName, fmt, null, scale, MaxNPt);
				break;
			case PtsExportFormat.XYZ:
			case PtsExportFormat.DXF:
			case PtsExportFormat.DXFLINE:
			case PtsExportFormat.XYZT:
				e = new Ver3Enum(fileName, fmt, null, scale, MaxNPt);
				break;
			case PtsExportFormat.SC:
				{
				Hashtable ht = ParseScene(fileName);
				e = new Vert3EnumT(ht, null, scale);
				break;
				}
			case PtsExportFormat.PLD:
				e = new PLDFile(fileName, null, scale);
				break;
				}
			return e;
			}
		/// <summary>
		/// With this matrix, Trform maps (x,y,z) to (x,z,-y), so (1,2,3) becomes (1,3,-2); SwapZ
		/// maps it back to (1,2,3). Passing false gives null, which means no rotation.
		/// </summary>
		public static double[,] GetMatrByZUp(bool zup)
			{
			if (!zup)
				return null;
			double[,] rv = new double[4, 4];
			rv[0, 0] = rv[3, 3] = 1;
			rv[1, 2] = 1.0;
			rv[2, 1] = -1.0;
			return rv;
			}
		/// <summary>
		/// Для объединения скана и поверхности, которые сохранены
		/// при помощи команды dxexport, выдающей сцену
		/// </summary>
		public static Hashtable ParseScene(string fileName)
			{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external references in the file are not fetched.
			doc.XmlResolver = null;
			doc.Load(fileName);
			XmlElement root = doc.DocumentElement;
			Hashtable ht = new Hashtable();
			// Only top-level elements whose NAME starts with "dxsc", in any case, are read. Inside
			// each one, the children named PtFilePath and WM give the file path and its world
			// matrix.
			foreach (XmlNode elem in root)
				{
				XmlElement e1 = elem as XmlElement;
				if (e1 == null)
					continue;
				string nm = e1.GetAttribute("NAME");
				if (!nm.ToLower().StartsWith("dxsc"))
					continue;
				string fln = null;
				string wm = null;
				foreach (XmlNode n1 in e1)
					{
					XmlElement e2 = n1 as XmlElement;
					if (e2 == null)
						continue;
					nm = e2.GetAttribute("NAME");
					if (nm == "PtFilePath")
						fln = e2.InnerText;
					else if (nm == "WM")
						wm = e2.InnerText;
					}
				// Entries that lack either value are dropped. Hashtable.Add throws if the same
				// path occurs twice.
				if (wm != null && fln != null)
					ht.Add(fln, ParseMatr(wm));
				}
			return ht;
			}
		/// <summary>
		/// Reads 16 numbers in row-major order, with i/4 as the row and i%4 as the column, so the
		/// sixth value (i=5) lands at [1,1]. Fewer than 16 values, or a parse exception (which is
		/// logged), gives identity.
		/// </summary>
		private static Matr ParseMatr(string src)
			{
			Matr m = Matr.Identity;
			try
				{
				List<double> ld = InvDouble.StringToDoubleList(src, 16, ' ');
				if (ld.Count < 16)
					{
					m = Matr.Identity;
					return m;
					}
				double[,] md = new double[4, 4];
				for (int i = 0; i < 16; i++)
					md[i / 4, i % 4] = ld[i];
				m = new Matr(md);
				}
			catch (Exception er)
				{
				LogWin.TraceError(er);
				return Matr.Identity;
				}
			return m;
			}
		protected void ChkPt(ref FPointA p)
			{
			if (p.A < MinA)
				MinA = p.A;
			if (p.A > MaxA)
				MaxA = p.A;
			}
		public virtual bool HasRGB { get { return m_rgb; } }
		/// <summary>
		/// Sums the counts of blocks in which a count line is followed by that many lines. It stops
		/// at end of file or at the first line that is not an integer. For the lines "2",a,b,"1",c
		/// it returns 3.
		/// </summary>
		private int NumPts(string fn)
			{
			int ptn = 0;
			StreamReader sr = new StreamReader(fn);
			string str = sr.ReadLine();
			while (str != null)
				{
				int np;
				try
					{
					np = int.Parse(str);
					}
				catch (Exception)
					{
					// Это был не заголовок, а координаты и нам ничего не делать
					break;
					}
				ptn += np;
				while ((--np) >= 0)
					sr.ReadLine();
				str = sr.ReadLine();
				}
			sr.Close();
			return ptn;
			}
		/// <summary>
		/// Uses row vectors: the point times the upper 3x3, plus row 3 as a translation. A null
		/// matrix leaves the point unchanged apart from rounding to float.
		/// </summary>
		private void ApplyMatr(ref FPointA pt, double[,] _mat)
			{
			double x = pt.X;
			double y = pt.Y;
			double z = pt.Z;
			if (_mat != null)
				{
				double nx = x * _mat[0, 0] + y * _mat[1, 0] + z * _mat[2, 0];
				double ny = x * _mat[0, 1] + y * _mat[1, 1] + z * _mat[2, 1];
				double nz = x * _mat[0, 2] + y * _mat[1, 2] + z * _mat[2, 2];
				x = nx + _mat[3, 0];
				y = ny + _mat[3, 1];
				z = nz + _mat[3, 2];
				}
			pt.X = (float)x;
			pt.Y = (float)y;
			pt.Z = (float)z;
			}
		/// <summary>
		/// Divides by the scale, subtracts the row 3 translation, then multiplies by the transposed
		/// 3x3. For a pure rotation with translation, this undoes ApplyMatr with the same matrix.
		/// </summary>
		private void Trform(ref FPointA pt, ref double[,] _mat)
			{
			double x = pt.X / m_inpScale;
			double y = pt.Y / m_inpScale;
			double z = pt.Z / m_inpScale;
			if (_mat != null)
				{
				x -= _mat[3, 0];
				y -= _mat[3, 1];
				z -= _mat[3, 2];
				double nx = x * _mat[0, 0] + y * _mat[0, 1] + z * _mat[0, 2];
				double ny = x * _mat[1, 0] + y * _mat[1, 1] + z * _mat[1, 2];
				double nz = x * _mat[2, 0] + y * _mat[2, 1] + z * _mat[2, 2];
				x = nx;
				y = ny;
				z = nz;
				}
			pt.X = (float)x;
			pt.Y = (float)y;
			pt.Z = (float)z;
			}
		private void Trform(ref FPointA pt)
			{
			Trform(ref pt, ref m_inpMatr);
			}
		public static void SwapZ(ref FPointA pt)
			{
			float t = pt.Y;
			pt.Y = -pt.Z;
			pt.Z = t;
			}
		/// <summary>
		/// Reads up to 7 numbers separated by spaces or tabs into r, copying no more than r.Length
		/// of them. It returns the count parsed, or 0 when fewer than 3 were found so the caller
		/// skips the line. The PTX reader treats a count of 7 as an RGB line.
		/// </summary>
		private static int ParseLine(string s, float[] r)
			{
			List<double> ld = InvDouble.StringToDoubleList(s, 7, ' ', '\t');
			int cnt = ld.Count;
			if (cnt < 3)
				return 0;
			for (int i = 0; i < cnt && i < r.Length; i++)
				r[i] = (float)ld[i];
			return cnt;
			}
		private void InitFromPts(string fn)
			{
			FPointA pt = new FPointA();
			// Нас пытаются обмануть - PTB,СPTB,PTX часто имеют PTS
			switch (System.IO.Path.GetExtension(fn.ToLower()))
				{
			case ".ptb":
			case ".spt":
				InitFromPtb(fn);
				return;
			case ".ptx":
			case ".sptx":
				InitFromPtx(fn);
				return;
			case ".btx":
			case ".btxv6":
				InitFromBTX(fn);
				return;
			case ".piff":
				InitFromPIF(fn);
				return;
			case ".gpd":
				InitFromGPD(fn);
				return;
				}
			StreamReader sr = new StreamReader(fn);
			string hdr = sr.ReadLine();
			float[] r = new float[4];
			string str = sr.ReadLine();
			while (str != null)
				{
				if (ParseLine(str, r) != 0)
					{
					pt.X = r[0];
					pt.Y = r[1];
					pt.Z = r[2];
					Trform(ref pt);
					// The value is truncated to short, offset by 2048, kept to 12 bits, multiplied
					// by 5, clamped to 0..20000 and shifted into the upper 16 bits. For example,
					// -2048 gives 0, and 0 gives 2048*5 = 10240 before the shift.
					short d = (short)(((((short)r[3]) + 2048) & 0x0FFF));
					pt.A = Math.Min(20000, Math.Max(0, d * 5)) << 16;
					ChkPt(ref pt);
					AddPoint(pt);
					}
				str = sr.ReadLine();
				}
			sr.Close();
			}
		/// <summary>
		/// The header is 32 bytes: an int32, an int16, the point count as an int32, then bytes 10
		/// to 31 skipped. Each record is 6 floats, x y z followed by r g b.
		/// </summary>
		private void InitFromGPD(string fn)
			{
			System.IO.Stream stream = System.IO.File.OpenRead(fn);
			System.IO.BinaryReader bw = new System.IO.BinaryReader(stream);
			FPointA pt = new FPointA();
			bw.ReadInt32();
			bw.ReadInt16();
			int nf = bw.ReadInt32();
			bw.ReadByte();
			bw.ReadByte();
			bw.ReadByte();
			for (int i = 13; i < 32; ++i)
				bw.ReadByte();
			for (int i = 0; i < nf; ++i)
				{
				pt.X = bw.ReadSingle();
				pt.Y = bw.ReadSingle();
				pt.Z = bw.ReadSingle();
				Trform(ref pt);
				float r = bw.ReadSingle();
				float g = bw.ReadSingle();
				float b = bw.ReadSingle();
				// The mean of the three channels is scaled by 20000 and not shifted, so (1, 0.5,
				// 0) gives 10000.
				pt.A = (int)((r + g + b) / 3 * 20000);
				ChkPt(ref pt);
				AddPoint(pt);
				}
			bw.Close();
			}
		/// <summary>
		/// Each line has no header and holds x y z r g b, separated by spaces or tabs. A short or
		/// non-numeric line throws.
		/// </summary>
		private void InitFromXYA(string fn)
			{
			m_rgb = true;
			FPointA pt = new FPointA();
			StreamReader sr = new StreamReader(fn);
			string str = sr.ReadLine();
			while (str != null)
				{
				List<string> fld = InvDouble.SplitString(str, ' ', '\t');
				pt.X = (float)InvDouble.Parse(fld[0]);
				pt.Y = (float)InvDouble.Parse(fld[1]);
				pt.Z = (float)InvDouble.Parse(fld[2]);
				Trform(ref pt);
				pt.SetRGB(byte.Parse(fld[3]), byte.Parse(fld[4]), byte.Parse(fld[5]));
				ChkPt(ref pt);
				AddPoint(pt);
				str = sr.ReadLine();
				}
			sr.Close();
			}
		private void InitFromMNS(string fn)
			{
			FPointA pt = new FPointA();
			StreamReader sr = new StreamReader(fn);
			sr.ReadLine();
			// The separator is chosen on the first data line only. If splitting on spaces gives a
			// single field, tabs are used from then on. The fourth column is used as a grey level
			// for all three channels.
			char spl = ' ';
			// Проверяем что записи не разделены табуляциями
			bool frst = false;
			string str = sr.ReadLine();
			while (str != null)
				{
				List<string> fld = InvDouble.SplitString(str, spl);
				if (!frst && fld.Count == 1)
					{
					spl = '\t';
					fld = InvDouble.SplitString(str, spl);
					}
				frst = true;
				pt.X = (float)InvDouble.Parse(fld[0]);
				pt.Y = (float)InvDouble.Parse(fld[1]);
				pt.Z = (float)InvDouble.Parse(fld[2]);
				Trform(ref pt);
				byte c = byte.Parse(fld[3]);
				pt.SetRGB(c, c, c);
				ChkPt(ref pt);
				AddPoint(pt);
				str = sr.ReadLine();
				}
			sr.Close();
			}
		/// <summary>
		/// Two header lines are skipped. Each line holds x y z and three intensity channels.
		/// </summary>
		private void InitFromVX(string fn)
			{
			FPointA pt = new FPointA();
			StreamReader sr = new StreamReader(fn);
			sr.ReadLine();
			sr.ReadLine();
			// В .vx данные интенсивности вида (.ai,.bi,.ci)
			// Лучше всего пересчитать в баллы градации серого
			// http://en.wikipedia.org/wiki/Grayscale#Conversion_to_grayscale
			float scl = 20000f;
			string str = sr.ReadLine();
			while (str != null)
				{
				List<double> ld = InvDouble.StringToDoubleList(str, 6, ' ');
				pt.X = (float)ld[0];
				pt.Y = (float)ld[1];
				pt.Z = (float)ld[2];
				Trform(ref pt);
				// The weights give luminance, which is then scaled by 20000 and shifted into the
				// upper 16 bits, so channels (0.5,0.5,0.5) give 10000<<16.
				float I = (float)(ld[3] * 0.3 + ld[4] * 0.59 + ld[5] * 0.11);
				pt.A = (((short)(scl * I)) << 16);
				AddPoint(pt);
				str = sr.ReadLine();
				}
			sr.Close();
			}
		private void InitFromBTX(string fn)
			{
			FPointA pt = new FPointA();
			norlania.lib.math.io.IReadBTX btx = norlania.lib.math.io.ReadBTXHelper.OpenFile(fn);
			// The reader applies the file's own matrix but no unit conversion, and it reads
			// without sections. It uses read mode 1 when the file has RGB.
			btx.ApplyMatrix = true;
			btx.ApplyUnits = false;
			btx.UseSections = false;
			m_rgb = btx.HaveRGB;
			btx.ReadMode = m_rgb ? 1 : 0; // как в InitFromPtb
			int npt = (int)btx.NPoints;
			// p is the thinning ratio. Every delta-th segment is kept, and kp is the share of
			// points taken inside each kept segment. For 9,000,000 points and a limit of
			// 1,000,000: p=9, delta=3, kp=1/3, so about one point in nine survives. Because p>1
			// whenever thinning applies, delta is at least 1.
			double p = (m_maxNPt == 0 || m_maxNPt >= npt) ? 1 : npt / m_maxNPt;
			int delta = (int)Math.Round(Math.Sqrt(p));
			double kp = delta / p;
			double apt = 0.5;
			int nseg = btx.NSegments;
			InitProgress(nseg);
			int segnum = 0;
			while (true)
				{
				norlania.lib.math.io.BTXPoint[] pts;
				int units, formato, segnpt;
				if (!btx.ReadNextSegmentFloat(out pts, out units, out formato, out segnpt))
					break;
				segnum++;
				LogWin.SetProgressAndStatus(segnum, nseg, "Converting BTX");
				// segnum is 1 for the first segment, so segments delta, 2*delta and so on are
				// kept.
				if ((segnum % delta) != 0)
					continue;
				for (int i = 0; i < segnpt; i++)
					{
					if (pts[i].Empty3D)
						continue;
					// An accumulator that starts at 0.5 gains kp for each non-empty point and
					// emits a point when it reaches 1. With kp=1/3 it goes 0.83, 1.17 (emit, back
					// to 0.17), 0.5, 0.83, 1.17 (emit), which is every third point.
					apt += kp;
					if (apt < 1)
						continue;
					apt--;
					pt.X = (float)pts[i].X;
					pt.Y = (float)pts[i].Y;
					pt.Z = (float)pts[i].Z;
					Trform(ref pt);
					int c = pts[i].Intensity;
					// In RGB mode the point keeps the packed value with the top bit set to flag
					// colour. Otherwise it holds the raw intensity.
					if (m_rgb)
						pt.A = c | unchecked((int)0x80000000);
					else
						pt.A = c;
					ChkPt(ref pt);
					AddPoint(pt);
					}
				}
			EndProgress();
			btx.Close();
			}
		private void InitFromPIF(string fn)
			{
			FPointA pt = new FPointA();
			ReadPIF piff = new ReadPIF(fn, 1.0);
			// Reads buffers of 16384 points until a buffer comes back short or 20,000,000 points
			// have been read. Because the total is not known in advance, progress cycles 0..99 by
			// buffer number.
			int nptTOTAL = 20000000, creada = 16384;
			FPointA[] pts = new FPointA[creada];

			int segnum = nptTOTAL / creada + 1;
			InitProgress(segnum);
			int segncnt = 0;
			while (true)
				{
				int np = Math.Min(nptTOTAL, creada);
				int rv = piff.ReadBuf(pts, np);
				melvania.lib.Gen.LogWin.SetProgressAndStatus(segncnt % 100, 100, "Converting PIF");
				for (int i = 0; i < rv; i++)
					{
					pt = pts[i];
					Trform(ref pt);
					ChkPt(ref pt);
					AddPoint(pt);
					}
				nptTOTAL -= rv;
				if (nptTOTAL == 0 || rv < np)
					break;
				segncnt++;
				}
			EndProgress();
			piff.Close();
			}

		/// <summary>
		/// The file is a sequence of scans, each with a header giving its rows, columns and a 4x4
		/// matrix. Each point goes through that scan's matrix and then Trform. Points at exactly
		/// (0,0,0) are skipped, and reading stops after 20,000,000 points over all scans.
		/// </summary>
		private void InitFromPtx(string fn)
			{
			FPointA pt = new FPointA();
			int cnt = 0;
			StreamReader sr = new StreamReader(fn);
			Matr wm = Matr.Identity;
			bool done = false;
			while (!done)
				{
				int np = PtxSkipHeader(sr, ref wm);
				if (np == 0)
					break;
				float[] r = new float[7];
				// Set up again for each scan so that m_delta matches this scan's count.
				InitProgress(np);
				int pt_type = 0;
				double[,] wm2 = wm.ToDouble();
				for (int i = 0; i < np && !done; i++)
					{
					string s = sr.ReadLine();
					if ((i % m_delta) == 0)
						LogWin.SetProgressAndStatus(i, np, "Converting PTX");
					pt_type = ParseLine(s, r);
					if (pt_type != 0 && (r[0] != 0 || r[1] != 0 || r[2] != 0))
						{
						pt.X = r[0];
						pt.Y = r[1];
						pt.Z = r[2];
						ApplyMatr(ref pt, wm2);
						Trform(ref pt);
						if (pt_type == 7)
							{
							m_rgb = true;
							pt.SetRGB((byte)r[4], (byte)r[5], (byte)r[6]);
							}
						else
							pt.A = (short)(r[3] * 20000) << 16;
						ChkPt(ref pt);
						AddPoint(pt);
						if (++cnt >= 20000000)
							done = true;
						}
					}
				}

			EndProgress();
			sr.Close();
			}
		/// <summary>
		/// The header is seven int32 values. The top byte of the first is the format code, and its
		/// low 24 bits, together with i[1]=0, i[2]=8 and i[5]=1, must match or the reader throws.
		/// i[3] is the point count and i[4] is an integer coordinate multiplier. Every record is 12
		/// bytes.
		/// </summary>
		private void InitFromPtb(string fn)
			{
			FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.Read);
			BinaryReader br = new BinaryReader(fs);
			try
				{
				int[] i = new int[7];
				for (int iii = 0; iii < 7; iii++) i[iii] = br.ReadInt32();
				int code = (i[0] >> 24);
				if (code == 3) m_rgb = true; // xyzirgb
				i[0] &= 0xFFFFFF;
				if (i[0] != 0x425450 || i[1] != 0 || i[2] != 8 || i[5] != 1)
					throw (new Exception("PTB header corrupted"));
				double nscale = i[4];
				int npt = i[3];
				byte[] b = new byte[12];
				InitProgress(npt);
				for (int iii = 0; iii < npt; iii++)
					{
					// Это просто 12 байт
					br.Read(b, 0, 12);
					int x = 0, y = 0, z = 0, a = 0;
					// Code 70 stores a 32-bit distance, two 24-bit angles placed in the top bytes
					// of an int for MyMath.Cos32/Sin32, and a 16-bit amplitude. The amplitude is
					// squared, divided by 0.8192 and capped at int.MaxValue.
					if (code == 70)
						{
						// Это лазерное 
						// Формат: Дист(4): Азимут.Зенит (по 3б с какой-то степенью)
						int d, fi, th;
						d = b[0] + (b[1] << 8) + (b[2] << 16) + (b[3] << 24);
						fi = (b[4] << 8) + (b[5] << 16) + (b[6] << 24);
						th = (b[7] << 8) + (b[8] << 16) + (b[9] << 24);
						a = b[10] + (b[11] << 8);
						double costh = MyMath.Cos32(th);
						x = MyMath.Round(d * MyMath.Cos32(fi) * costh);
						y = MyMath.Round(d * MyMath.Sin32(th));
						z = MyMath.Round(d * MyMath.Sin32(fi) * costh);
						a = MyMath.Round(Math.Min((double)a * a / 0.8192, int.MaxValue));
						}
					else
						{
						// Each value is 24-bit little-endian, with the sign taken from its third
						// byte. Bytes 01 00 00 give 1, and FF FF FF give 255 + 65280 - 65536 = -1.
						x = (b[0] + (b[1] << 8) + ((sbyte)b[2] << 16));
						y = (b[3] + (b[4] << 8) + ((sbyte)b[5] << 16));
						z = (b[6] + (b[7] << 8) + ((sbyte)b[8] << 16));
						a = (b[9] + (b[10] << 8) + ((sbyte)b[11] << 16));
						// Code 0 uses the same offset-and-mask formula as text PTS but without the
						// clamp. Code 1 shifts the raw value into the upper 16 bits. Codes 2 and 4
						// unpack a 15-bit value, halving it for code 2. Code 6 squares it, and any
						// other code keeps the raw 24-bit value.
						switch (code)
							{
						case 0:
							a = ((a + 2048) & 0x0fff) * 5;
							a <<= 16;
							break;
						case 1:
							a <<= 16;
							break;
						case 2:
							a = (int)(MyMath.FUnpack15bit(a) / 2);
							break;
						case 4:
							a = (int)MyMath.FUnpack15bit(a);
							break;
						case 6:
							a = (int)Math.Min((double)a * a / 0.8192, int.MaxValue);
							break;
							}
						}
					// Integer coordinates are multiplied by the header multiplier here, then
					// divided by m_inpScale in Trform.
					FPointA p = new FPointA(x * nscale, y * nscale, z * nscale, a);
					Trform(ref p);
					ChkPt(ref p);
					AddPoint(p);
					if ((iii % m_delta) == 0)
						LogWin.SetProgressAndStatus(iii, npt, "Converting PTB");
					}
				}
			finally
				{
				// Runs even when the header check throws, so progress is restored and the file
				// closed.
				EndProgress();
				br.Close();
				fs.Close();
				}
			}
		/// <summary>
		/// Saves the current maximum for EndProgress and uses a 0..100 scale. m_delta is count/100
		/// with a minimum of 1, so 250 gives 2 and 50 gives 1.
		/// </summary>
		private void InitProgress(int count)
			{
			ILogWin lw = LogWin.Default;
			old_progmax = lw.ProgressMax;
			lw.ProgressMax = 100;
			lw.SetProgress(0);
			m_delta = count / 100;
			if (m_delta == 0)
				m_delta = 1;
			}
		private void EndProgress()
			{
			ILogWin lw = LogWin.Default;
			lw.SetProgress(0);
			lw.SetText("Ready");
			lw.ProgressMax = old_progmax;
			}
		/// <summary>
		/// Returns the scan count followed by a pair for each scan: its size and its count of
		/// non-zero points. Two scans of 4 and 6 points, with 3 and 5 of them non-zero, give
		/// [2,4,3,6,5].
		/// </summary>
		private static ArrayList PtxPointNumber(string str)
			{
			ArrayList ar = new ArrayList();
			StreamReader sr = new StreamReader(str);
			int np = 0;
			while (true)
				{
				int np1 = PtxSkipHeader(sr);
				if (np1 == 0)
					break;
				np++;
				int cnt = 0;
				float[] r = new float[4];
				for (int i = 0; i < np1; i++)
					{
					string s = sr.ReadLine();
					if (ParseLine(s, r) != 0)
						if (r[0] != 0 || r[1] != 0 || r[2] != 0)
							cnt++;
					}
				ar.Add(np1);
				ar.Add(cnt);
				}
			ar.Insert(0, np);
			sr.Close();
			return ar;
			}
		/// <summary>
		/// Skips lines that begin with ';' and returns 0 at end of file. It then reads two counts,
		/// skips four scanner lines and parses the next four lines as matrix rows. It returns the
		/// product of the two counts.
		/// </summary>
		private static int PtxSkipHeader(StreamReader sr, ref Matr mat)
			{
			string s;
			do
				{
				s = sr.ReadLine();
				if (s == null)
					return 0;
				}
			while (s[0] == ';');
			int h = int.Parse(s);
			s = sr.ReadLine();
			int w = int.Parse(s);
			// пропускаем сканер
			for (int i = 0; i < 4; i++)

				sr.ReadLine();
			double[,] a = new double[4, 4];
			for (int i = 0; i < 4; i++)
				{
				s = sr.ReadLine();
				List<double> ld = InvDouble.StringToDoubleList(s, 4, ' ', '\t');
				for (int j = 0; j < 4; j++)
					a[i, j] = ld[j];
				}
			mat = new Matr(a);
			return h * w;
			}
		/// <summary>
		/// Reads the same header as the overload above but skips the eight scanner and matrix lines
		/// without parsing them.
		/// </summary>
		private static int PtxSkipHeader(StreamReader sr)
			{
			string s;
			do
				{
				s = sr.ReadLine();
				if (s == null)
					return 0;
				}
			while (s[0] == ';');
			int h = int.Parse(s);
			s = sr.ReadLine();
			int w = int.Parse(s);
			// пропускаем сканер и матрицу
			for (int i = 0; i < 8; i++)
				sr.ReadLine();
			return h * w;
			}
		#region FPointAEnum Members

		public string FileName { get { return m_fn; } }

		/// <summary>
		/// All points are served as one segment, and GetCount ignores its argument.
		/// </summary>
		public int Segments { get { return 1; } }

		public bool IsFirst
			{
			get
				{
				return Curr == 0;
				}
			}

		public bool HasA { get { return true; } }

		public int GetCount(int s)
			{
			return Count;
			}

		public void Free()
			{
			}

		#endregion
		}
	/// <summary>
	/// Reads the whole source once in the constructor and keeps only the points inside m_tp, stored
	/// in arrays of MAXSEG points.
	/// </summary>
	public class Ver3AEnumFiltered : IVertexEnumerator
		{
		/// <summary>
		/// Point n is stored in array n/MAXSEG at index n%MAXSEG, so point 2,500,000 is array 2,
		/// index 500,000.
		/// </summary>
		const int MAXSEG = 1000000;
		private ArrayList m_vi;
		private int m_seg = -1;
		private int m_num;
		private ITestPoint m_tp;
		private int m_tot;
		private bool m_HasRGB;
		private bool m_HasA;
		public int MinA = int.MaxValue;
		public int MaxA = int.MinValue;

		protected void ChkPt(ref FPointA p)
			{
			if (p.A < MinA)
				MinA = p.A;
			if (p.A > MaxA)
				MaxA = p.A;
			}
		private int NPoints() { return m_tot; }
		/// <summary>
		/// The source is rewound before copying. The final Reset sets m_num to -1, so the first
		/// MoveNext yields point 0.
		/// </summary>
		public Ver3AEnumFiltered(IVertexEnumerator ve, ITestPoint tp)
			{
			m_vi = new ArrayList();
			m_tp = tp;
			m_HasRGB = ve.HasRGB;
			m_HasA = true; // в BTX 6 HasA = false
			ve.Reset();
			Init(ve);
			Reset();
			}
		#region IVertexEnumerator Members

		public int Count
			{
			get
				{
				return NPoints();
				}
			}

		public int Segments
			{
			get { return m_seg; }
			}

		public bool IsFirst
			{
			get
				{
				return m_num == 0;
				}
			}

		public virtual bool HasA
			{
			get { return m_HasA; }
			}

		public virtual bool HasRGB { get { return m_HasRGB; } }

		/// <summary>
		/// Only the last array is partly filled. With 2,500,000 points in 3 arrays, s=2 gives
		/// 500,000. s at or beyond m_seg gives -1.
		/// </summary>
		public int GetCount(int s)
			{
			if (s >= m_seg)
				return -1;
			if (s == m_seg - 1)
				return m_tot - s * MAXSEG;
			return ((FPointA[])m_vi[s]).Length;
			}

		public void Free()
			{
			}

		#endregion
		#region IPointEnumerator Members

		public int Length() { return NPoints(); }
		#endregion

		#region IEnumerator Members

		/// <summary>
		/// Valid only after MoveNext has returned true.
		/// </summary>
		public object Current
			{
			get
				{
				int c1 = m_num / MAXSEG;
				int c2 = m_num % MAXSEG;
				return ((FPointA[])m_vi[c1])[c2];
				}
			}

		public void Reset()
			{
			m_num = -1;
			}

		#endregion
		private void Init(IVertexEnumerator ve)
			{
			// A source with intensity or RGB yields FPointA. Otherwise it yields FPoint, which
			// gets A=10000 without a shift.
			bool hga = ve.HasA || ve.HasRGB;
			FPointA[] cVI = null;
			m_tot = 0; m_seg = 0;
			int cs = -1;
			while (ve.MoveNext())
				{
				object o = ve.Current;
				FPointA pt;
				FPoint tp;
				if (hga)
					{
					pt = (FPointA)o;
					tp = pt.Point;
					}
				else
					{
					tp = (FPoint)o;
					pt = new FPointA();
					pt.Point = tp;
					pt.A = 10000;
					}
				if (m_tp.PointInside(tp))
					{
					int c1 = m_tot / MAXSEG;
					int c2 = m_tot % MAXSEG;
					// cs is the index of the last allocated array. A new one is added when m_tot
					// crosses a multiple of MAXSEG.
					if (cs < c1)
						{
						cVI = new FPointA[MAXSEG]; // запрашиваем новый сегмент
						m_vi.Add(cVI);
						m_seg++;
						cs++;
						}
					m_tot++;
					ChkPt(ref pt);
					cVI[c2] = pt; // и записываем в него координаты
					}
				}
			}

		public bool MoveNext()
			{
			m_num++;
			return m_num < m_tot;
			}
		}

	/// <summary>
	/// Chains the enumerators of several scene files, applying each file's world matrix and then
	/// this object's scale and matrix. Files are visited in Hashtable order.
	/// </summary>
	public class Vert3EnumT : IVertexEnumerator
		{
		private ArrayList m_ivs = new ArrayList();
		/// <summary>
		/// перемещения
		/// </summary>
		private ArrayList m_wms = new ArrayList();
		private int m_num = -1;
		private int m_it = -1;
		private int m_cnt = -1;
		private Matr m_wm = Matr.Identity;
		private double m_inpScale = 1.0;
		private double[,] m_inpMatr;
		private IVertexEnumerator m_iv;
		public Vert3EnumT(Hashtable ht,
			double[,] matr,
			double scale)
			{
			m_inpMatr = matr;
			m_inpScale = scale;
			foreach (DictionaryEntry ent in ht)
				{
				string fn = (string)ent.Key;
				Matr mat = (Matr)ent.Value;
				// Each file is opened at scale 1, so scaling happens only once, in this class's
				// Trform.
				IVertexEnumerator evv = Ver3AEnum.CreateInstance(fn, PtbExporter.FormatFromFileName(fn), 1);
				m_ivs.Add(evv);
				m_wms.Add(mat);
				}
			}
		#region IVertexEnumerator Members

		/// <summary>
		/// Summed over all files on the first call and then cached.
		/// </summary>
		public int Count
			{
			get
				{
				if (m_cnt != -1)
					return m_cnt;
				m_cnt = 0;
				foreach (IVertexEnumerator ive in m_ivs)
					m_cnt += ive.Count;
				return m_cnt;
				}
			}

		public int Segments
			{
			get { return 1; }
			}

		public bool IsFirst
			{
			get
				{
				return m_num == 0;
				}
			}

		/// <summary>
		/// Reports the current file's value, or the first file's before iteration starts, or false
		/// when there are no files.
		/// </summary>
		public virtual bool HasA
			{
			get
				{
				if (m_iv != null)
					return m_iv.HasA;
				foreach (IVertexEnumerator ive in m_ivs)
					return ive.HasA;
				return false;
				}
			}

		public virtual bool HasRGB
			{
			get
				{
				if (m_iv != null)
					return m_iv.HasRGB;
				foreach (IVertexEnumerator ive in m_ivs)
					return ive.HasRGB;
				return false;
				}
			}

		/// <summary>
		/// Any s up to 1 returns the full total.
		/// </summary>
		public int GetCount(int s)
			{
			if (s > 1)
				return -1;
			return Count;
			}

		public void Free()
			{
			}

		#endregion

		#region IPointEnumerator Members

		public int Length() { return Count; }
		#endregion

		#region IEnumerator Members
		/// <summary>
		/// True when the current file's world matrix is not identity.
		/// </summary>
		private bool bTr; // transform true
		public object Current
			{
			get
				{
				object rv = m_iv.Current;
				FPointA fp;
				if (rv is FPointA)
					{
					fp = (FPointA)rv;
					if (bTr)
						{// применяем матрицу
						VD3 cp = new VD3(fp.X, fp.Y, fp.Z);
						cp = m_wm.Apply(ref cp);
						fp.X = (float)cp.X;
						fp.Y = (float)cp.Y;
						fp.Z = (float)cp.Z;
						}
					Trform(ref fp);
					}
				else
					{
					FPoint fpx = (FPoint)rv; // JUST x,y,z!!
					VD3 cp = new VD3(fpx.X, fpx.Y, fpx.Z);
					cp = m_wm.Apply(ref cp);
					// Plain points get the default intensity 0x2710 (10000) in the upper 16 bits.
					// They always get the scene matrix, even when it is identity.
					fp = new FPointA(cp.X, cp.Y, cp.Z, 0x02710 << 16);
					Trform(ref fp);
					}
				return fp;
				}
			}

		public void Reset()
			{
			m_num = -1;
			m_it = -1;
			m_iv = null;
			foreach (IVertexEnumerator ive in m_ivs)
				ive.Reset();
			}

		/// <summary>
		/// When the current file is exhausted, this moves to the next one and calls itself again,
		/// so empty files are passed over. m_num counts points across all files.
		/// </summary>
		public bool MoveNext()
			{
			if (m_iv == null)
				if ((++m_it) < m_ivs.Count)
					{
					m_iv = (IVertexEnumerator)m_ivs[m_it];
					m_wm = (Matr)m_wms[m_it];
					// Identity scenes skip the matrix for FPointA points.
					bTr = !m_wm.Equals(Matr.Identity);
					}
				else
					return false;
			if (m_iv.MoveNext())
				{
				m_num++;
				return true;
				}
			else if ((++m_it) < m_ivs.Count)
				{
				m_iv = (IVertexEnumerator)m_ivs[m_it];
				m_wm = (Matr)m_wms[m_it];
				bTr = !m_wm.Equals(Matr.Identity);
				return MoveNext();
				}
			return false;
			}
		#endregion

		/// <summary>
		/// Same steps as Ver3AEnum.Trform: divide by scale, subtract the row 3 translation,
		/// multiply by the transposed 3x3.
		/// </summary>
		private void Trform(ref FPointA pt)
			{
			double x = pt.X / m_inpScale;
			double y = pt.Y / m_inpScale;
			double z = pt.Z / m_inpScale;
			if (m_inpMatr != null)
				{
				x -= m_inpMatr[3, 0];
				y -= m_inpMatr[3, 1];
				z -= m_inpMatr[3, 2];
				double nx = x * m_inpMatr[0, 0] + y * m_inpMatr[0, 1] + z * m_inpMatr[0, 2];
				double ny = x * m_inpMatr[1, 0] + y * m_inpMatr[1, 1] + z * m_inpMatr[1, 2];
				double nz = x * m_inpMatr[2, 0] + y * m_inpMatr[2, 1] + z * m_inpMatr[2, 2];
				x = nx;
				y = ny;
				z = nz;
				}
			pt.X = (float)x;
			pt.Y = (float)y;
			pt.Z = (float)z;
			}
		}
	/// <summary>
	/// Passes on every m_p-th point of the wrapped enumerator.
	/// </summary>
	public class Vert3EnumP : IVertexEnumerator
		{
		private IVertexEnumerator m_iv;
		private int m_p = 100;
		private int m_cnt = 0;
		public Vert3EnumP(IVertexEnumerator _iv, double _p)
			{
			Percent = _p;
			m_iv = _iv;
			}
		/// <summary>
		/// The setter stores 100/value truncated to an integer, so 10 gives a step of 10, while 30
		/// gives 3 and the getter then reports 33.33.
		/// </summary>
		public double Percent
			{
			get
				{
				return 100.0 / m_p;
				}
			set
				{
				m_p = (int)(100.0 / value);
				// The setter runs before m_iv is assigned in the constructor, so Reset has to
				// allow a null source.
				Reset();
				}
			}
		#region IVertexEnumerator Members

		public int Count
			{
			get
				{
				// Integer division, so 1005 points with a step of 10 give 100.
				return m_iv.Count / m_p;
				}
			}

		public int Segments
			{
			get { return m_iv.Segments; }
			}

		public bool IsFirst
			{
			get
				{
				return m_iv.IsFirst;
				}
			}

		public virtual bool HasA
			{
			get { return m_iv.HasA; }
			}

		public virtual bool HasRGB
			{
			get { return m_iv.HasRGB; }
			}

		public int GetCount(int s)
			{
			return m_iv.GetCount(s);
			}

		public void Free()
			{
			m_iv.Free();
			}

		#endregion

		#region IEnumerator Members

		public object Current
			{
			get
				{
				return m_iv.Current;
				}
			}
		public void Reset()
			{
			if (m_iv != null)
				m_iv.Reset();
			m_cnt = 0;
			}
		/// <summary>
		/// With a step of 3, the 3rd, 6th and later points are returned. A leftover partial step at
		/// the end of the source is dropped.
		/// </summary>
		public bool MoveNext()
			{
			do
				{
				if (!m_iv.MoveNext()) return false;
				m_cnt++;
				}
			while (m_cnt % m_p != 0);
			return true;
			}

		#endregion
		}
	}
