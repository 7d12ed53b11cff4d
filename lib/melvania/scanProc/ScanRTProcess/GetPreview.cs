using System;
using System.Collections.Generic;
using System.Drawing;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace melvania.scanProc.ScanRTProcess
{
	/// <summary>
	/// Preview picture of a running scan: SaveScanPics draws the amplitude lines of every coil
	/// into it, and a bitmap is made from the amplitudes on demand. As ISrvPreviewV2 it serves the
	/// picture to a remote client: its columns, and the raw lines in the order they came.
	/// </summary>
	public abstract class GetPreview : IPointPicture, ISrvPreviewV2
	{
		protected MemS m_Amp;
		private Action m_refresh;
		private Action m_status;
		private bool m_needBMP = true;
		// Picture geometry (SetSize): width of one half, pixels per circle, origin of the pan and
		// mirror angles in pixels, first column of the back half, halves present.
		private int m_wx1, m_SX, m_x0, m_y0, m_x1;
		private bool m_qf, m_qb;
		private int m_idxF = -1, m_idxB = -1;
		private bool m_closed;
		private readonly List<double> m_rawX = new List<double>();
		private readonly List<short[]> m_rawLines = new List<short[]>();

		public abstract bool IsResolutionDefined { get; }
		public abstract double Resolution { get; }
		public abstract void GetMaxSize(out int wx, out int wy);

		/// <summary>
		/// Called after every new coil and when the picture is closed.
		/// </summary>
		public Action SetRefreshPictureNotifier
		{
			set { m_refresh = value; }
		}

		/// <summary>
		/// Called when the picture gets its size, i.e. a new image starts.
		/// </summary>
		public Action SetImageStatusNotifier
		{
			set { m_status = value; }
		}

		/// <summary>
		/// With false GetBMP makes no bitmap.
		/// </summary>
		public bool NeedBMP
		{
			set { m_needBMP = value; }
		}

		public string ID
		{
			get { return GetType().Name; }
		}

		public void SetSize(int wx, int wy, int wx1, int NX, int x0, int y0, int x1, bool qf, bool qb)
		{
			lock (m_rawLines)
			{
				m_Amp = new MemS(wx, wy);
				m_wx1 = wx1;
				m_SX = NX;
				m_x0 = x0;
				m_y0 = y0;
				m_x1 = x1;
				m_qf = qf;
				m_qb = qb;
				m_idxF = m_idxB = -1;
				m_closed = false;
				m_rawX.Clear();
				m_rawLines.Clear();
			}
			if (m_status != null)
				m_status();
		}

		public void NewCoil(int idxF, int idxB)
		{
			m_idxF = idxF;
			m_idxB = idxB;
			Refresh();
		}

		/// <summary>
		/// Amplitudes come in 16.16 fixed point and are kept as their integer part.
		/// </summary>
		public void AddVLine(int[] amp, int idx, int npt, int sx, int sy, int dy, int npass)
		{
			for (int j = 0; j < npt; j++)
				m_Amp[sx, sy + j * dy] = (short)(((amp[idx + j] - 1) >> 16) + 1);
		}

		/// <summary>
		/// Raw lines feed the remote preview: each is kept with its (fractional) column.
		/// </summary>
		public void AddRawLine(double xpix, short[] line)
		{
			lock (m_rawLines)
			{
				m_rawX.Add(xpix);
				m_rawLines.Add(line);
			}
		}

		public void Close()
		{
			m_closed = true;
			Refresh();
		}

		private void Refresh()
		{
			if (m_refresh != null)
				m_refresh();
		}

		/// <summary>
		/// Null until the scan has set the picture size, or when no bitmap is wanted.
		/// </summary>
		public Bitmap GetBMP()
		{
			if (m_Amp == null || !m_needBMP)
				return null;
			return SaveAmpPicture.ConvertToBMP(m_Amp, 0.1);
		}

		/// <summary>
		/// Pixels of the picture against scan angles: columns run against the pan angle, the back
		/// half (from column m_x1) holds the mirror angles past 180 degrees. Null before SetSize.
		/// </summary>
		public ScanRect ToScanRect()
		{
			if (m_Amp == null)
				return null;
			var sr = new ScanRect();
			ScanRect.SetIntParams(sr.ScanRectData, m_Amp.NX, m_Amp.NY, m_qf ? m_wx1 : 0, m_qb ? m_wx1 : 0,
				m_x1, m_SX, m_SX, m_x0, m_x0, m_y0, -1);
			return sr;
		}

		/// <summary>
		/// The picture as a pad with its amplitude bed "A" on the picture's scan rectangle.
		/// </summary>
		public RSPadCS GetRSPadCS()
		{
			ScanRect sr = ToScanRect();
			if (sr == null)
				return null;
			var rsp = new RSPadM(sr.GridRect);
			rsp.AddBedA("A", m_Amp);
			return new RSPadCS(rsp, sr);
		}

		#region ISrvPreviewV2

		/// <summary>
		/// idxF and idxB are the last columns of the front and back halves, -1 for a half that is
		/// not in the picture.
		/// </summary>
		public bool GetSize(out int NX, out int NY, out int idxF, out int idxB)
		{
			MemS amp = m_Amp;
			NX = NY = 0;
			idxF = idxB = -1;
			if (amp == null)
				return false;
			NX = amp.NX;
			NY = amp.NY;
			if (m_qf)
				idxF = m_wx1 - 1;
			if (m_qb)
				idxB = NX - 1;
			return true;
		}

		public bool GetScanLine(int ptr, short[] arr)
		{
			MemS amp = m_Amp;
			if (amp == null || ptr < 0 || ptr >= amp.NX)
				return false;
			int n = Math.Min(arr.Length, amp.NY);
			for (int y = 0; y < n; y++)
				arr[y] = amp[ptr, y];
			return true;
		}

		public bool GetCurrentIdxs(out int idxF, out int idxB)
		{
			idxF = m_idxF;
			idxB = m_idxB;
			return m_Amp != null;
		}

		public MemS GetArray()
		{
			return m_Amp;
		}

		public string GetScanRect()
		{
			ScanRect sr = ToScanRect();
			return sr == null ? null : sr.ScanRectData.SaveToString();
		}

		public void GetImageCurrentNLines(out int nlines, out bool closed)
		{
			lock (m_rawLines)
			{
				nlines = m_rawLines.Count;
				closed = m_closed;
			}
		}

		public bool GetRawScanLine(int idx, short[] buf, out double xpix)
		{
			lock (m_rawLines)
			{
				xpix = 0;
				if (idx < 0 || idx >= m_rawLines.Count)
					return false;
				short[] line = m_rawLines[idx];
				Array.Copy(line, buf, Math.Min(line.Length, buf.Length));
				xpix = m_rawX[idx];
				return true;
			}
		}

		#endregion
	}

	/// <summary>
	/// Preview with a fixed number of pixels per degree.
	/// </summary>
	public class GetPreviewByResolution : GetPreview
	{
		double m_ppd;

		public GetPreviewByResolution(double _ppd)
		{
			m_ppd = _ppd;
		}

		public override bool IsResolutionDefined { get { return true; } }
		public override double Resolution { get { return m_ppd; } }

		public override void GetMaxSize(out int wx, out int wy)
		{
			wx = wy = 0;
		}
	}

	/// <summary>
	/// Preview whose resolution is chosen so the scan area fits the given size.
	/// </summary>
	public class GetPreviewByMaxSize : GetPreview
	{
		int m_wx, m_wy;

		public GetPreviewByMaxSize(int _wx, int _wy)
		{
			m_wx = _wx;
			m_wy = _wy;
		}

		public override bool IsResolutionDefined { get { return false; } }
		public override double Resolution { get { return 0; } }

		public override void GetMaxSize(out int wx, out int wy)
		{
			wx = m_wx;
			wy = m_wy;
		}
	}
}
