/*
 * Fits a plane, a sphere or a plane with amplitude-dependent terms to resolved points by least
 * squares, then measures further points against the fit. Producers register with AddCreator and
 * call Close, and the last Close runs DoClose once to solve the accumulated system into line.
 * GetResult wraps line and the mean point in a BestFitResult. Its GetPointDist returns signed
 * residuals and collects error statistics and, for planes, a periodic fit of residuals against ay,
 * which Print reports.
 */
using System;


using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using melvania.lib.Gen;

using melvania.CorrLib;
using melvania.processing.mflib.common;
using melvania.processing.mflib;

namespace melvania.processing.mflib.work
{
	public abstract class MFCollectResolvedPoints
	{
		protected int m_nCreators = 0;
		private bool m_complete = false;
		
		public bool IsComplete { get { return m_complete; } }
		public void AddCreator()
		{
			m_nCreators++;
		}

		abstract public void Process(MFResolvedPtsLine pts);
		abstract public void DoClose();
		abstract public void Abort();

		public void Close()
		{
			// DoClose runs once, on the Close that brings the count to zero; more Close than
			// AddCreator calls drive the count negative and DoClose is not reached.
			if ((--m_nCreators) == 0 && !m_complete)
			{
				m_complete = true;
				DoClose();
			}
		}

		protected MFCollectResolvedPoints()
		{
		}
	}
	public class MFBestFit : MFCollectResolvedPoints
	{
		MFBestFitMode m_pmode = MFBestFitMode.PLANE;
		SQMatr M;
		double[] line;
		double[] line2;
		int deg;
		RayInfoEx m_corr;
		double[] apt;
		int MaxNPer = 10000;
		int NADPoints = 40;
		int ADStep = 500;

		public MFBestFit(MFBestFitMode pmode, RayInfoEx _corr, double _maxNPer)
		{
			m_pmode = pmode;
			// deg is the unknown count; each row given to M holds deg coefficients, then the
			// target at index deg. RALVIVIK2D has no case in Process, so it adds no rows.
			switch (pmode)
			{
				case MFBestFitMode.PLANE:
					deg = 3;
					break;
				case MFBestFitMode.SPHERE:
					deg = 4;
					break;
				case MFBestFitMode.RALVIVIK2D:
					deg = 9;
					break;
				case MFBestFitMode.AMP_CALIBR:
					deg = 3 + NADPoints + 1;
					line2 = new double[deg + 1];
					break;
			}
			M = new SQMatr(deg);
			line = new double[deg + 1];
			m_corr = _corr;
			apt = new double[4];
			MaxNPer = (int)_maxNPer;
		}
		override public void Process(MFResolvedPtsLine pts)
		{
			if (IsComplete)
				return;

			MFResolvedPoint[] p = pts.Points;
			int NPts = pts.LPts;

			IRayDeflector defl = m_corr.Deflector;

			int j;
			for (j = 0; j < NPts; j++)
			{
				int fs = p[j].Flag;
				// Only points with nonzero Amp, |Dist| of at least 10000 and flag bits 4 and 32
				// clear are used; apt sums their coordinates and counts them.
				if (p[j].Amp != 0 && MyMath.IAbs(p[j].Dist) >= 10000 && (fs & 36) == 0)
				{
					double d = p[j].Dist;
					VD3 v = defl.GetPointByFS(p[j].AX, p[j].AY, d);
					apt[0] += v.X;
					apt[1] += v.Y;
					apt[2] += v.Z;
					apt[3]++;
					switch (m_pmode)
					{
						case MFBestFitMode.PLANE:
							{
								line[0] = v.X;
								line[1] = v.Y;
								line[2] = v.Z;
								line[3] = 1;
								M.AddLine(line, 1);
							}
							break;
						case MFBestFitMode.SPHERE:
							{
								// Rewrites |v - c|² = r² as 2c·v - k = |v|², so the result gives
								// centre c and radius² = |c|² - k.
								line[0] = 2 * v.X;
								line[1] = 2 * v.Y;
								line[2] = 2 * v.Z;
								line[3] = -1;
								line[4] = v.X * v.X + v.Y * v.Y + v.Z * v.Z;
								M.AddLine(line, 1);
							}
							break;
						case MFBestFitMode.AMP_CALIBR:
							{
								int ii;
								for (ii = 0; ii < deg; ii++)
									line[ii] = 0;
								// Amplitude bucket is Amp / (500 << 16), rounded and clamped to
								// 0..40; Amp 100,000,000 gives 3.05, bucket 3, so column 6 gets
								// 1/|v|; line2 counts points per bucket.
								double ad = p[j].Amp;
								ad /= ADStep << 16;
								ad = Math.Max(ad, 0);
								int iad = (int)Math.Round(ad);
								iad = Math.Min(iad, NADPoints);
								double nc = MyMath.pyth(v.X, v.Y, v.Z);
								line[0] = v.X;
								line[1] = v.Y;
								line[2] = v.Z;
								line[deg] = 1;
								line[iad + 3] = 1 / nc;
								M.AddLine(line, 1);
								line2[iad + 3]++;
							}
							break;
					}
				}
			}
		}
		public override void DoClose()
		{
			if (m_pmode == MFBestFitMode.AMP_CALIBR)
			{
				// Adds weak rows tying each bucket coefficient to the next with target 0 and
				// weight scaled by point count, plus a row of bucket counts; line2's target at
				// index deg stays 0 because iad + 3 never exceeds 43.
				double EPS = 1E-16;
				double EPS1 = apt[3] * EPS;
				int j;
				for (j = 3; j < 3 + NADPoints; j++)
				{
					int i;
					for (i = 0; i <= deg; i++)
						line[i] = 0;
					line[j] = 1;
					line[j + 1] = -1;
					M.AddLine(line, EPS1);
				}
				M.AddLine(line2, EPS);
			}
			// GetBest writes the solution back into line, which GetResult passes on; apt becomes
			// the mean of the used points.
			M.GetBest(line);
			apt[0] /= apt[3];
			apt[1] /= apt[3];
			apt[2] /= apt[3];
			LogWin.Default.LogEx.WriteLine("BestFit: number of points={0:F0}", apt[3]);
		}
		public BestFitResult GetResult()
		{
			return new BestFitResult(m_pmode, line, apt, m_corr, MaxNPer);
		}
		public override void Abort()
		{
		}
	}
	public class BestFitResult
	{
		MFBestFitMode m_mode;
		double[] pars;
		RayInfoEx m_corr;
		IRayDeflector defl;
		double smax = 5000;
		double ssum;
		double dmin = 5000;
		double dmax = -5000;
		int npts;
		int NMMin = 5000;
		int NMMax = 50000;
		SQMatr[] strig;
		testpan[] pancntr;

		public BestFitResult(MFBestFitMode _mode, double[] _res, double[] _apt, RayInfoEx _rays, int _maxnper=10000)
		{
			m_mode = _mode;
			switch (_mode)
			{
				case MFBestFitMode.PLANE:
					{
						// Makes pars[0..2] a unit normal and pars[3] the plane's distance from
						// origin, e.g. result (0, 0, 0.001) gives normal (0, 0, 1) and 1000.
						InitTrig(_maxnper);
						pars = new double[4];
						double a = MyMath.pyth(_res[0], _res[1], _res[2]);
						pars[0] = _res[0] / a;
						pars[1] = _res[1] / a;
						pars[2] = _res[2] / a;
						pars[3] = 1 / a;
					}
					break;
				case MFBestFitMode.SPHERE:
					{
						pars = new double[4];
						pars[0] = _res[0];
						pars[1] = _res[1];
						pars[2] = _res[2];
						pars[3] = _res[0] * _res[0] + _res[1] * _res[1] + _res[2] * _res[2] - _res[3];
						if (pars[3] <= 0)
							throw new Exception("Error in Sphere detection");
						pars[3] = Math.Sqrt(pars[3]);
					}
					break;
				case MFBestFitMode.AMP_CALIBR:
					{
						int l = _res.Length - 5;
						pars = new double[l + 5];
						double a = MyMath.pyth(_res[0], _res[1], _res[2]);
						pars[0] = _res[0] / a;
						pars[1] = _res[1] / a;
						pars[2] = _res[2] / a;
						pars[3] = 1 / a;
						int i;
						// Bucket coefficients are copied without the plane's normalization.
						for (i = 0; i <= l; i++)
							pars[i + 4] = _res[i + 3];
					}
					break;
			}
			m_corr = _rays;
			defl = m_corr.Deflector;
		}
		private void InitTrig(int nmax)
		{
			pancntr = new testpan[] { new testpan() { id = 0 }, new testpan() { id = 1 }, new testpan() { id = 2 } };
			if (nmax > NMMax)
				nmax = NMMax;
			// One two-term fit per frequency index; nmax is capped at 50000 and indices below
			// min(5000, nmax/4) stay null.
			strig = new SQMatr[nmax + 1];
			int i;
			for (i = Math.Min(NMMin,nmax/4); i <= nmax; i++)
				strig[i] = new SQMatr(2);
		}
		private void AddToTrig(int ay, double res)
		{
			// A sample joins the first tracker whose last ay is within 1000; if none accepts, the
			// tracker farthest from it is flushed into every frequency fit and restarted with this
			// sample.
			int farid = -1;
			int diff = 0;
			int i;
			for (i = 0; i < 3; i++)
				if (pancntr[i].AddPan(ay, res, ref diff, ref farid))
					break;
			if (farid >= 0)
				pancntr[farid].SetPan(ay, res, strig);
		}
		private bool GetTrig(out int nmrk, out double amp, out double phase)
		{
			nmrk = 0; amp = phase = 0;
			double[] b = new double[2];
			int i;
			double bampl;
			for (i = 0; i < strig.Length; i++)
				if (strig[i] != null && strig[i].GetBest(b))
				{
					// Keeps the frequency with the largest cos/sin amplitude, phase in cycles;
					// false if no fit succeeded.
					bampl = MyMath.pyth(b[0], b[1]);
					if (bampl > amp)
					{
						nmrk = i;
						amp = bampl;
						phase = Math.Atan2(b[1], b[0]) / 2 / Math.PI;
					}
				}
			return nmrk != 0;
		}
		public int GetPointDist(int ax, int ay, int dist, bool qexp)
		{
			VD3 v = defl.GetPointByFS(ax, ay, dist);
			double ddist = 0;
			switch (m_mode)
			{
				case MFBestFitMode.PLANE:
					ddist = pars[0] * v.X + pars[1] * v.Y + pars[2] * v.Z - pars[3];
					if (qexp)
					{
						// The casts require a SphericalRayDeflector and throw otherwise; the
						// residual is recorded against 2·ay - ZPan - CorrectAY(ay).
						int am = ((SphericalRayDeflector)defl).CorrectAY(ay);
						int z0 = ((SphericalRayDeflector)defl).ZPan;
						z0 = z0 + am - ay;
						AddToTrig(ay - z0, ddist);
					}
					break;
				case MFBestFitMode.SPHERE:
					ddist = MyMath.pyth(v.X - pars[0], v.Y - pars[1], v.Z - pars[2]) - pars[3];
					break;
			}
			if (!qexp)
				return (int)ddist;

			// Residuals outside ±smax count as smax in sigma, e.g. 7000 adds 25,000,000 to ssum,
			// and leave min and max unchanged; AMP_CALIBR yields 0.
			if (ddist < smax && ddist > -smax)
			{
				dmin = Math.Min(dmin, ddist);
				dmax = Math.Max(dmax, ddist);
				ssum += ddist * ddist;
				npts++;
			}
			else
			{
				ssum += smax * smax;
				npts++;
			}
			return (int)ddist;
		}
		public void Print()
		{
			double bampl, bphase;
			int nmrk;
			switch (m_mode)
			{
				case MFBestFitMode.PLANE:
					LogWin.Default.LogEx.WriteLine("{0:F6}*x+{1:F6}*y+{2:F6}*z={3:F0}", pars[0], pars[1], pars[2], pars[3]);
					if (GetTrig(out nmrk, out bampl, out bphase))
						LogWin.Default.LogEx.WriteLine("Interpolator NMarks={2}, Amp={0}, Phase={1}", bampl, bphase, nmrk);
					break;
				case MFBestFitMode.SPHERE:
					LogWin.Default.LogEx.WriteLine("ctr=({0:F0},{1:F0},{2:F0}), rad={3:F0}", pars[0], pars[1], pars[2], pars[3]);
					break;
				case MFBestFitMode.AMP_CALIBR:
					LogWin.Default.LogEx.WriteLine("{0:F6}*x+{1:F6}*y+{2:F6}*z={3:F0}", pars[0], pars[1], pars[2], pars[3]);
					string s = "";
					int i;
					for (i = 4; i < pars.Length; i++)
						s += ((int)pars[i]) + " ";
					LogWin.Default.LogEx.WriteLine(s);
					break;
			}
			if (npts > 0)
				LogWin.Default.LogEx.WriteLine("Statistics: {0} points inside {1:F0}, sigma={2:F2}, min={3:F0}, max={4:F0}", npts, smax, Math.Sqrt(ssum / npts), dmin, dmax);
		}

		private class testpan
		{
			internal int id;
			double[] line = new double[3];
			internal bool AddPan(int ay, double val, ref int diff, ref int farid)
			{
				int z = Math.Abs(lastpan - ay);
				if (z < 1000)
				{
					lastpan = ay;
					sumpan += ay;
					sumdist += val;
					npanpts++;
					farid = -1;
					return true;
				}
				if (z > diff)
				{
					diff = z;
					farid = id;
				}
				return false;
			}
			internal void SetPan(int ay, double val, SQMatr[] _trig)
			{
				if (npanpts != 0)
				{
					double meanpan = sumpan / npanpts;
					double meandist = sumdist / npanpts;
					int k;
					for (k = 0; k < _trig.Length; k++)
						if (_trig[k] != null)
						{
							// phz = meanpan·k·π / 2^27, so frequency k completes k cycles over
							// 2^28 units of ay.
							double phz = meanpan / ((1 << 27) / Math.PI) * k;
							line[0] = Math.Cos(phz);
							line[1] = Math.Sin(phz);
							line[2] = meandist;
							_trig[k].AddLine(line, 1);
						}
				}
				lastpan = ay;
				sumpan = ay;
				sumdist = val;
				npanpts = 1;
			}
			/// <summary>
			/// Starts far from any ay, so the first sample is refused by every tracker and restarts
			/// tracker 0, which has nothing yet to flush.
			/// </summary>
			int lastpan = -268435455;
			double sumpan;
			double sumdist;
			int npanpts;
		}
	}
}
