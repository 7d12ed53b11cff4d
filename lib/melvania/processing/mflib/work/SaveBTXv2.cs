using System;
using System.Collections.Generic;
using System.IO;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace melvania.processing.mflib.work
{
	/// <summary>
	/// BTX writer (v5, the layout ReadBTX/ReadBTXHelper read): a 256-byte header (tag, number of
	/// areas, number of points, units, steps, pan and mirror ranges, amplitude maximum, matrix of
	/// 16 doubles at byte 64), then one block per area written by SaveBTXv2Area. Coordinates are
	/// in µm (units 1), the matrix is the identity until SetMatrixAndUnitsInBTX changes it.
	/// </summary>
	public class SaveBTXv2
	{
		const int HLW = 64;

		public string Name;
		/// <summary>
		/// Added to the left angle of every area.
		/// </summary>
		public int PStart;
		public bool PanInv;
		public RayInfoEx Rays;
		public common.MFSavePointCloudPack Parm;
		public int BytesPerPoint = 16;
		public AmpHist m_ahist = new AmpHist(32767);

		protected FileStream m_fs;
		double m_dx, m_dy;
		List<SaveBTXv2Area> m_areas = new List<SaveBTXv2Area>();
		IResultContainer m_proc;
		int m_xb0 = int.MaxValue, m_xe0 = int.MinValue, m_xb1 = int.MaxValue, m_xe1 = int.MinValue;
		int m_yb = int.MaxValue, m_ye = int.MinValue;

		public SaveBTXv2(String m_fn, double dx, double dy, RayInfoEx _rays, common.MFSavePointCloudPack _pcParm)
		{
			Name = m_fn;
			m_dx = dx;
			m_dy = dy;
			Rays = _rays;
			Parm = _pcParm;
			PanInv = _rays.Deflector.IsPanInverted();
		}

		public void SetProc(IResultContainer proc)
		{
			m_proc = proc;
		}

		/// <summary>
		/// An area of nx columns from pan p0 and ny rows from mirror m0; areas below the mirror
		/// zero are the back side and are stored reversed.
		/// </summary>
		public MF_BTXPartV2 AddArea(int p0, int nx, double dx, int m0, int ny, double dy, bool vongrid)
		{
			SaveBTXv2Area area = new SaveBTXv2Area(this, p0, nx, dx, m0, ny, dy, m0 < 0);
			m_areas.Add(area);
			int right = area.Left + (int)(nx * dx);
			if (area.Rev) { m_xb1 = Math.Min(m_xb1, area.Left); m_xe1 = Math.Max(m_xe1, right); }
			else { m_xb0 = Math.Min(m_xb0, area.Left); m_xe0 = Math.Max(m_xe0, right); }
			m_yb = Math.Min(m_yb, m0);
			m_ye = Math.Max(m_ye, m0 + (int)(ny * dy));
			return area.MPart;
		}

		/// <summary>
		/// Writes the header and reserves the blocks of all areas added.
		/// </summary>
		public unsafe void Create()
		{
			m_fs = new FileStream(Name, FileMode.Create, FileAccess.ReadWrite);
			int[] h = new int[HLW];
			h[0] = BTXformat.btxV5;
			h[1] = m_areas.Count;
			h[3] = 1;
			h[4] = norlania.lib.math.MyMath.IRound(m_dx);
			h[5] = norlania.lib.math.MyMath.IRound(m_dy);
			if (m_xb0 <= m_xe0) { h[6] = m_xb0; h[7] = m_xe0; }
			if (m_xb1 <= m_xe1) { h[8] = m_xb1; h[9] = m_xe1; }
			if (m_yb <= m_ye) { h[10] = m_yb; h[11] = m_ye; }
			fixed (int* ptr = h)
			{
				double* m = (double*)(ptr + HLW / 4);
				for (int i = 0; i < 4; i++)
					m[i * 5] = 1;
			}
			BinaryWriter bw = new BinaryWriter(m_fs);
			foreach (int v in h)
				bw.Write(v);
			bw.Flush();
			foreach (SaveBTXv2Area a in m_areas)
				a.Start(m_fs);
			if (m_areas.Count == 0)
				Close();
		}

		/// <summary>
		/// Called by every area when it closes; the last one completes the header, closes the file
		/// and hands the writer to the result container.
		/// </summary>
		public virtual void Close()
		{
			if (m_fs == null)
				return;
			int npts = 0;
			foreach (SaveBTXv2Area a in m_areas)
			{
				if (!a.IsComplete)
					return;
				npts += a.NPts;
			}
			BinaryWriter bw = new BinaryWriter(m_fs);
			m_fs.Seek(8, SeekOrigin.Begin);
			bw.Write(npts);
			m_fs.Seek(13 * 4, SeekOrigin.Begin);
			bw.Write(m_ahist.GetQuantile(0) << 16);
			bw.Flush();
			m_fs.Close();
			m_fs = null;
			LogWin.Default.Log.WriteLine("BTX {0}: {1} areas, {2} points", Name, m_areas.Count, npts);
			if (m_proc != null)
				m_proc.EndProcess(this);
		}

		public void Abort()
		{
			if (m_fs != null)
			{
				m_fs.Close();
				m_fs = null;
			}
		}

		/// <summary>
		/// The matrix of a BTX (the identity for v2) and its version; the stream stays open.
		/// Returns null when the file is no BTX.
		/// </summary>
		public static double[,] ReadBTXMatr(FileStream fs, out int type)
		{
			fs.Seek(0, SeekOrigin.Begin);
			BinaryReader br = new BinaryReader(fs);
			int tag = br.ReadInt32();
			type = tag >> 24;
			if ((tag & 0xffffff) != BTXformat.btxV)
				return null;
			double[,] m = new double[4, 4];
			if (type == 2)
			{
				for (int i = 0; i < 4; i++)
					m[i, i] = 1;
				return m;
			}
			fs.Seek(64, SeekOrigin.Begin);
			for (int i = 0; i < 16; i++)
				m[i / 4, i % 4] = br.ReadDouble();
			return m;
		}

		/// <summary>
		/// BTX version of the file (2, 3, 5 or 6).
		/// </summary>
		public static int GetFormatBTX(string fn)
		{
			using (FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read))
			{
				int type;
				ReadBTXMatr(fs, out type);
				return type;
			}
		}

		/// <summary>
		/// Sets the units and appends matr to the matrix of the file, in place. With colours the
		/// file becomes v6; as v2 the matrix is applied to the points themselves (v2 keeps none).
		/// </summary>
		public static void SetMatrixAndUnitsInBTX(string fn, int units, double[,] matr, bool fmtV2, FGetColor getcol)
		{
			if (matr == null)
				matr = Matr.Identity.ToDouble();
			if (getcol != null && !fmtV2)
			{
				BTXConverter.V5toV6(fn, units, matr, getcol);
				return;
			}
			using (FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.ReadWrite))
			{
				int type;
				double[,] m0 = ReadBTXMatr(fs, out type);
				if (m0 == null)
					throw new Exception(string.Format("{0} is not a BTX file", fn));
				Matr mat = new Matr(m0) * new Matr(matr);
				BinaryWriter bw = new BinaryWriter(fs);
				BinaryReader br = new BinaryReader(fs);
				if (units != 0)
				{
					fs.Seek(12, SeekOrigin.Begin);
					bw.Write(units);
				}
				if (!fmtV2 || type == 6)
				{
					double[,] md = mat.ToDouble();
					fs.Seek(64, SeekOrigin.Begin);
					for (int i = 0; i < 16; i++)
						bw.Write(md[i / 4, i % 4]);
					return;
				}
				fs.Seek(0, SeekOrigin.Begin);
				bw.Write(BTXformat.btxV2);
				fs.Seek(4, SeekOrigin.Begin);
				int nareas = br.ReadInt32();
				long pos = HLW * 4;
				for (int a = 0; a < nareas && pos + HLW < fs.Length; a++)
				{
					fs.Seek(pos + 24, SeekOrigin.Begin);
					long npts = (long)br.ReadInt32() * br.ReadInt32();
					pos += HLW;
					for (long k = 0; k < npts; k++, pos += 16)
					{
						fs.Seek(pos, SeekOrigin.Begin);
						VD3 p = new VD3(br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
						if (p.X == 0 && p.Y == 0 && p.Z == 0)
							continue;
						p = mat.Apply1(p);
						fs.Seek(pos, SeekOrigin.Begin);
						bw.Write(norlania.lib.math.MyMath.IRound(p.X));
						bw.Write(norlania.lib.math.MyMath.IRound(p.Y));
						bw.Write(norlania.lib.math.MyMath.IRound(p.Z));
					}
				}
			}
		}

		/// <summary>
		/// Colours the points of a v5 file from getcol, making it v6 in place; nothing without a
		/// colour source.
		/// </summary>
		public static void ApplyColorToBTX(string fn, FGetColor getcol)
		{
			if (getcol == null)
				return;
			BTXConverter.V5toV6(fn, 0, Matr.Identity.ToDouble(), getcol);
		}
	}
}
