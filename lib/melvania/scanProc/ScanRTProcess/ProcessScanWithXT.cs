using System;
using melvania.CorrLib;
using melvania.lib.Interfaces;
using norlania.lib.math;
using norlania.lib.math.scan;

namespace melvania.scanProc.ScanRTProcess
{
	/// <summary>
	/// Common part of the real-time processors of the C7 stream: the configuration, the scan and
	/// stream parameters, the crosstalk gathered in the calibration sections (tag kind 3) and the
	/// per-frequency correctors of the work sections (kind 4) built from it.
	/// </summary>
	public class ProcessScanWithXT
	{
		protected int m_nkern;
		protected RayInfoEx m_conf;
		protected IRayDeflector m_defl;
		protected int m_npass;
		protected int m_curpass;
		protected int m_curtag = -1;
		protected bool m_started;

		/// <summary>
		/// Mirror step of one point (2^28 units per turn) and time step of one point.
		/// </summary>
		protected int m_vstep, m_ww;
		protected int m_areaptr;
		protected object m_lockobj2 = new object();

		/// <summary>
		/// Crosstalk sums per frequency of the pass: count, X, Y, X², Y², amplitude.
		/// </summary>
		protected double[,] m_xt;
		protected int m_CXnfreq;
		protected CorrectorVD[] m_crx;
		protected QuickContext[] m_qcx;
		protected double[] m_wl;
		protected int[] m_mcorr;
		protected int[] m_backmap;
		protected KernRelData[] m_kerndat;

		double[] m_temp;
		double m_zpi;
		int[] m_mrkdat;
		ScanStatusData m_status;

		public void SetConfParams(object _Config, double[] _Temp, double _zpi)
		{
			m_conf = (RayInfoEx)_Config;
			m_defl = m_conf.Deflector;
			m_npass = m_conf.NPasses();
			m_temp = _Temp;
			m_zpi = _zpi;
		}

		public void SetScanStatusData(ScanStatusData scanstat)
		{
			m_status = scanstat;
		}

		public void SetStreamInfo(int _ctype, int _ww, int _npan, int _nmirr)
		{
			m_ww = _ww;
		}

		/// <summary>
		/// The marker range comes in arc seconds, as C7ProcBuffersV2.SetAngleInfo gets it.
		/// </summary>
		protected void FSetScanParameters(double _hdens, double _vdens, int[] _marker)
		{
			m_vstep = MyMath.IRound(Const.UNITS_PER_DEGREE / _vdens);
			if (_marker != null)
			{
				int m0 = (int)(_marker[0] * Const.UNITS_PER_ARCSEC) & Const.ANGULAR_MASK;
				int m1 = ((int)(_marker[1] * Const.UNITS_PER_ARCSEC) - m0) & Const.ANGULAR_MASK;
				m_mrkdat = new[] { m0, m1 };
			}
		}

		protected void StartData()
		{
			m_started = true;
			m_CXnfreq = m_conf.FreqsForPass(m_curpass).Length;
			m_kerndat = new KernRelData[m_nkern];
			for (int i = 0; i < m_nkern; i++)
				m_kerndat[i] = new KernRelData();
		}

		/// <summary>
		/// Correctors of the frequencies of the current pass, with the crosstalk measured before.
		/// </summary>
		protected void FStartWorkSections()
		{
			int[] fidx = m_conf.FreqsForPass(m_curpass);
			int n = fidx.Length;
			m_crx = new CorrectorVD[n];
			m_qcx = new QuickContext[n];
			m_wl = new double[n];
			m_mcorr = new int[n];
			m_backmap = new int[n];
			CorrectionOperation ops = CorrectionOperation.XTalk | CorrectionOperation.OptXTalk | CorrectionOperation.ZPhase
				| CorrectionOperation.LTemp | CorrectionOperation.LTempReceiver | CorrectionOperation.LTempBoard;
			for (int k = 0; k < n; k++)
			{
				CorrectorVD c = new CorrectorVD(m_conf.Corrector(fidx[k]));
				if (m_temp != null && m_temp.Length >= 3)
					c.SetTemp(m_temp[0], m_temp[1], m_temp[2]);
				if (m_xt != null && k < m_xt.GetLength(0) && m_xt[k, 0] != 0)
					c.XTalk = new PhasePT(m_xt[k, 1] / m_xt[k, 0], m_xt[k, 2] / m_xt[k, 0]);
				m_crx[k] = c;
				m_qcx[k] = c.GetQuickContext(ops);
				m_wl[k] = c.Data.WaveLength;
				m_backmap[k] = k;
			}
			m_CXnfreq = n;
			foreach (KernRelData kd in m_kerndat)
				kd.BPh = new int[n];
		}

		/// <summary>
		/// Points of a crosstalk section are summed up and go no further; points of a work section
		/// are counted and go on. Both go into the scan's statistics.
		/// </summary>
		protected unsafe bool FProcFoints(int kern, int* WC, int npts, int lconvpt, int[] areas, int* WA, int lpt)
		{
			if (m_curtag == 3)
			{
				lock (m_lockobj2)
				{
					for (int i = 0; i < npts; i++, WC += lconvpt)
						for (int f = 0; f < m_CXnfreq; f++)
						{
							double x = WC[2 * f] / 65536.0, y = WC[2 * f + 1] / 65536.0;
							m_xt[f, 0]++;
							m_xt[f, 1] += x;
							m_xt[f, 2] += y;
							m_xt[f, 3] += x * x;
							m_xt[f, 4] += y * y;
							m_xt[f, 5] += MyMath.pyth(x, y);
							if (f == m_CXnfreq - 1)
							{
								m_status.NPts++;
								m_status.MaxXTalk += x * x + y * y;
								m_status.SumHFBase += Sq(WC[lconvpt - 2], WC[lconvpt - 1]);
							}
						}
				}
				return false;
			}
			if (m_curtag != 4 || m_crx == null)
				return false;
			m_kerndat[kern].NPts += npts;
			lock (m_lockobj2)
			{
				for (int i = 0, h = 2 * (m_CXnfreq - 1); i < npts; i++, WC += lconvpt)
				{
					m_status.MaxLFSignal = Math.Max(m_status.MaxLFSignal, Sq(WC[0], WC[1]));
					m_status.MaxHFSignal = Math.Max(m_status.MaxHFSignal, Sq(WC[h], WC[h + 1]));
					m_status.SumHFBase += Sq(WC[lconvpt - 2], WC[lconvpt - 1]);
				}
				m_status.NPts += npts;
			}
			return true;
		}

		/// <summary>
		/// Squared amplitude of a pair of 16.16 values; the HF base is the last pair of a C7 point.
		/// </summary>
		static double Sq(int x, int y)
		{
			return (x / 65536.0) * (x / 65536.0) + (y / 65536.0) * (y / 65536.0);
		}

		protected bool GoodMirror(int[] areas, int mirr, ref int aptr)
		{
			return C7ProcBuffersV2.GoodMirror(areas, m_mrkdat, mirr, ref aptr);
		}
	}
}
