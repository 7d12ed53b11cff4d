using System;
using System.Drawing;
using norlania.lib.math;
using norlania.lib.math.io;

namespace melvania.scanProc.ScanRTProcess
{
	/// <summary>
	/// Preview picture of a running scan: SaveScanPics draws the amplitude lines of every coil
	/// into it, and a bitmap is made from the amplitudes on demand.
	/// </summary>
	public abstract class GetPreview : IPointPicture
	{
		protected MemS m_Amp;
		private Action m_refresh;
		private bool m_needBMP = true;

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
			m_Amp = new MemS(wx, wy);
		}

		public void NewCoil(int idxF, int idxB)
		{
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
		/// Raw lines feed a remote preview, which this picture does not serve.
		/// </summary>
		public void AddRawLine(double xpix, short[] line)
		{
		}

		public void Close()
		{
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
