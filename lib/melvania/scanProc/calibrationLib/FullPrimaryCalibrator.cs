/*
 * Runs the first calibration stage, which sets the deflector's AX offset, its reflective-marker
 * angles and its pan direction. An automatic path finds AX and the marker limits from an express
 * view. It correlates two opposite half-scans of amplitude, takes the peak shift as AX, and
 * locates the bright marker band around it. If automatic calibration is off or fails, a four-step
 * wizard runs, driven by the m_step callback. Each successful path saves the result with
 * SaveZENDENIXPart; cancelling the wizard returns without saving.
 */
using System;

using norlania.lib.log;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using melvania.CorrLib;
using melvania.processing.mflib.project;
using melvania.processing.markers;
using melvania.processing.markers.align;
using melvania.processing.markers.search;

namespace melvania.scanProc.calibrationLib
{
    /// <summary>
    /// Manages the first part of the calibration: check AX, reflective markers and inverted/non-inverted movements
    /// </summary>
	internal class FullPrimaryCalibrator
	{
		internal const int STEP_AX = 1, STEP_REFL = 2, STEP_PANINV = 3, STEP_FINISH = 4;

		private Calibrator m_calibr;
		/// <summary>
		/// Wizard callback: receives one DialogSteps entry and returns the user's choice for that
		/// step.
		/// </summary>
		private Func<string[], CalibrationWizardResult> m_step;

		#region Dialog steps description
		/// <summary>
		/// Indexed by step number minus one, so the order must match the STEP_ constants.
		/// </summary>
		static string[][] DialogSteps = {
			new string[] {"Step 1", "Correct AX", "Set Marker near Zenith or on two images of same top marker"},
			new string[] {"Step 2", "Select Reflective Markers", "Set Markers on Boundaries of Reflective Markers"},
			new string[] {"Step 3", "Select PanInverted", "Change Direction of Pan (Ok/Skip)?"},
			new string[] {"Step 4", "All Done", "Finish?"} };
		#endregion

		internal FullPrimaryCalibrator(Calibrator _calibr, Func<string[], CalibrationWizardResult> _step)
		{
			m_calibr = _calibr;
			m_step = _step;
		}

		internal void Process(string _outZENDENIX)
		{
			Calibrator.CalibrationLog.WriteLine("*** Full Calibration");
			// A failed automatic run does not return; it falls through to the manual wizard.
			if (m_calibr.Params.AutoCalibration)
			{
				if (!FullPrimaryCalibration())
					LogWin.Default.LogMaint.WriteLine("Automatic Calibration Failed");
				else
				{
					LogWin.Default.LogMaint.WriteLine("Automatic Calibration Done");
					m_calibr.SaveZENDENIXPart("ax_", "Calibrate_AX", false, _outZENDENIX);
					return;
				}
			}
			int st = STEP_AX;
			do
			{
				// The loop ends only after STEP_FINISH is skipped or processed (st becomes 5).
				// REPEAT never goes below STEP_AX, and an unknown result repeats the same step.
				switch (m_step(DialogSteps[st - 1]))
				{
					case CalibrationWizardResult.CANCEL:
						return;
					case CalibrationWizardResult.SKIP:
						st++;
						break;
					case CalibrationWizardResult.PROCESS:
						bool ok = true;
						switch (st)
						{
							case STEP_AX:
								ok = ModifyAX();
								break;
							case STEP_REFL:
								ok = SelectMarkers();
								break;
							case STEP_PANINV:
								// Argument 0 toggles the pan direction, so each PROCESS on this
								// step flips it again.
								ChangePanDir(0);
								break;
							default:
								break;
						}
						// A failed or refused step keeps st unchanged, so the same dialog is shown
						// again.
						if (ok)
							st++;
						break;
					case CalibrationWizardResult.REPEAT:
						if (st > STEP_AX)
							st--;
						break;
					default:
						break;
				}
			} while (st <= STEP_FINISH);
			m_calibr.SaveZENDENIXPart("ax_", "Calibrate_AX", false, _outZENDENIX);
		}
		
		#region Step 1: AX modification

		/// <summary>
		/// Displays the zenith region and waits for the user to choose one or two markers there.
		/// </summary>
		/// <returns>true if user chose and temporary modified AX. Returns false if user cancelled</returns>
		private bool ModifyAX()
		{
			// Step 1
			// Set N pixels in look-down plane
			RSPadCS lookdown = m_calibr.CalcExpressView(15);
			int[,] Pts = m_calibr.AskMarkers(lookdown);
			int nPts = Pts.GetLength(0);
			if (nPts == 0)
				return false;
			int x0 = Pts[0, 0], y0 = Pts[0, 1];
			int z, dAX;
			// With one point its V unit is used directly. With two, dAX is moved by half of the
			// sign-expanded difference between the two V units.
			if (nPts == 1)
				ScanRect.GetUVUnit(lookdown.CS.ScanRectData, x0, y0, out z, out dAX);
			else
			{
				int x1 = Pts[1, 0], y1 = Pts[1, 1];
				ScanRect.GetUVUnit(lookdown.CS.ScanRectData, x0, y0, out z, out dAX);
				ScanRect.GetUVUnit(lookdown.CS.ScanRectData, x1, y1, out x1, out y1);
				int sgn = Const.ExpandAngleSign(y1 - dAX);
				dAX += sgn / 2;
			}
			// The shift is chosen so that the picked unit lands on 0x08000000.
			SetNewAX(0x08000000 - dAX);
			return true;
		}
		
		private void SetNewAX(int _dAX)
		{
			SphericalRayDeflector defl = m_calibr.GetDeflector();
			int oldAX = defl.AX;
			int newAX = _dAX + oldAX;
			LogWin.Default.LogMaint.WriteLine("Step 1: AX changed from {0:F2} to {1:F2}", oldAX / 8192.0, newAX / 8192.0);
			defl.SetAX(newAX / 207.1261234567901);
			// InitAngles must follow every deflector change so that derived angles pick up the new
			// settings.
			defl.InitAngles();
		}
		
		#endregion

		#region Step 2: Reflective markers correction

		/// <summary>
		/// Displays Expression View and waits user to choose 2 or 4 markers there.
		/// </summary>
		/// <returns>true if markers are chosen or false if the user refused</returns>
		private bool SelectMarkers() // step 2
		{
			RSPadCS viewer = m_calibr.CalcExpressView(15.0);
			int[,] Pt = m_calibr.AskMarkers(viewer);
			int[,] Units = ScanRect.ConvertPointsToUnits(viewer.CS.ScanRectData, Pt);
			int n = Pt.GetLength(0);
			// An odd count is refused. Zero points pass the check and return true without changing
			// the marker angles.
			if (n % 2 != 0)
				return false;
			n /= 2;
			int[] angles = new int[2 * n];
			int i;
			for (i = 0; i < 2 * n; i++) // convert micrometers accurate to angles
				angles[i] = (int)(Units[i, 1] / 207.1261234567901);
			// The angles are sorted so that they reach SetMarkerAngles in ascending order,
			// whatever order the user clicked.
			Array.Sort(angles);
			SphericalRayDeflector defl = m_calibr.GetDeflector();
			if (n > 0)
			{
				string line = "Marker Angles:";
				for (i = 0; i < 2 * n; i++)
					line += string.Format(" {0}", angles[i]);
				LogWin.Default.LogMaint.WriteLine(line);
				((ISphericalRayDeflectorSetter)defl).SetMarkerAngles(angles);
			}
			return true;
		}

		/// <summary>
		/// Changes PanInverted in SphericalRayDeflector
		/// </summary>
		/// <param name="_dir">0 - inverts direction, else - sets it (if _dir>0 - non-inverted direction, otherwise - inverted)</param>
		private void ChangePanDir(int _dir)
		{
			SphericalRayDeflector defl = m_calibr.GetDeflector();
			bool prev = defl.PanInverted;
			bool next = !prev;
			// A positive _dir gives false (non-inverted) and a negative one gives true. Mirror
			// inversion is kept as it is.
			if (_dir != 0)
				next = _dir < 0;
			if (next != prev)
				LogWin.Default.LogEx.WriteLine("Step 2: PanInverted changed from {0} to {1}", prev, next);
			defl.SetPanInverted(next, defl.IsMirrorInverted());
			defl.InitAngles();
		}

		#endregion

		#region Full automatic primary calibration

		private bool FullPrimaryCalibration()
		{
			int N = 8192;
			double pixPerDegree = N / 360.0;
			RSPadCS rsp = m_calibr.CalcExpressView(pixPerDegree);
			// The second pass reuses the first result to blank the marker band, then re-estimates.
			// Steps depends only on rsp, so both passes are null or neither is, and one check
			// covers both.
			FindBestAXResult result = FindAX(rsp, N, null);
			result = FindAX(rsp, N, result);
			if (result == null)
				return false;
			SetNewAX(result.dAX);
			double u2a = 81000.0 / 0x1000000;
			int[] markerAngles;
			markerAngles = new int[] { (int)(result.RMarker1 * u2a), (int)(result.RMarker2 * u2a) };
			SphericalRayDeflector defl = m_calibr.GetDeflector();
			if (defl != null)
				((ISphericalRayDeflectorSetter)defl).SetMarkerAngles(markerAngles);
			return true;
		}

		private FindBestAXResult FindAX(RSPadCS rsp, int N, FindBestAXResult prev)
		{
			ScanRectData sr = rsp.CS.ScanRectData;
			int x0 = sr.NX0, x1 = sr.NX1, zero = sr.XH1;
			int Nmax = N / 2, StepMax = N / 128;
			// Example with N=8192: Nmax=4096 and StepMax=64. If len=1000, Steps=(1000+32)/64=16
			// and L=62, giving strips of 62 columns.
			int len = Math.Min(x0, x1) - Nmax;
			int Steps = (len + StepMax / 2) / StepMax;
			if (Steps <= 0)
				return null;
			int L = len / Steps;
			double[] stat = new double[N], rsum = new double[N];
			double[] ray1 = new double[N], ray2 = new double[N];
			int xmin = 0, xmax = 0;
			if (prev != null)
			{
				xmin = MyMath.IRound((double)(2 * prev.RMarker1 - prev.dAX) * N / (2.0 * 0x08000000));
				xmax = MyMath.IRound((double)(2 * prev.RMarker2 - prev.dAX) * N / (2.0 * 0x08000000));
			}
			FFT.InitFFT(N);
			int i, j;
			double wsum = 0.0, w;
			for (i = 0; i < Steps; i++)
			{
				j = i * L;
				w = GetStat(rsp, N, j, zero + j, L, ray1, xmin, xmax);
				// Each strip's weight is the product of both rays' fill fractions. Strips below
				// 0.1 are skipped but still count in the Qual denominator.
				w *= GetStat(rsp, N, zero + j + Nmax, j + Nmax, L, ray2, xmin, xmax);
				if (w < 0.1)
					continue;
				wsum += w;
				FFT.ACorr(ray1, ray2, N, rsum);
				for (j = 0; j < N; j++)
					stat[j] += rsum[j] * w;
			}
			// The peak lag is halved because the two rays run in opposite directions, which
			// doubles the shift.
			double XMax = GetMaxValue(stat, N) / 2.0;
			GetStat(rsp, N, 0, zero, len, ray1, 0, 0);
			GetStat(rsp, N, Nmax, zero + Nmax, len, ray2, 0, 0);
			double XMark1, XMark2;
			GetMrkLim(ray1, ray2, N, ref XMax, out XMark1, out XMark2);
			FindBestAXResult res = new FindBestAXResult();
			// Converts the sample lag to units. For example, XMax=10 gives -10*0x10000000/8192 =
			// -327680.
			res.dAX = -MyMath.IRound(XMax * 0x10000000 / N);
			res.Qual = wsum / Steps;
			res.RMarker1 = MyMath.IRound(XMark1 * 0x10000000 / N);
			res.RMarker2 = MyMath.IRound(XMark2 * 0x10000000 / N);
			return res;
		}

		private void GetMrkLim(double[] ray1, double[] ray2, int N, ref double XMax, out double a1, out double a2)
		{
			double[] rsum = new double[N];
			int XMaxi = MyMath.IRound(XMax);
			int i;
			// The mask (N-1) wraps indices and requires N to be a power of two. The sum is rotated
			// so that the estimated zero sits at index 0.
			for (i = 0; i < N; i++)
				rsum[i] = ray1[(i + XMaxi)&(N-1)] + ray2[(i + XMaxi)&(N-1)];
			double a11, a21, P1, P2;
			P1 = PTest(rsum, 0, N, out a1, out a2);
			P2 = PTest(rsum, N / 2, N, out a11, out a21);
			// Keeps whichever of the two candidate centres shows the lower outside-to-inside
			// ratio. If the opposite side wins, XMax moves by half a turn.
			if (P2 < P1)
			{
				a1 = a11;
				a2 = a21;
				XMax += N / 2;
			}
		}

		private double PTest(double[] rsum, int p, int N, out double a1, out double a2)
		{
			// XM is the mean over ±N/32 around p. The edges are where values first drop to XM/2 or
			// below, searched out to N/9. a1 and a2 are half those distances, using integer
			// division.
			int n0 = N / 32, n1 = N / 9, i;
			double XM = 0.0;
			for (i = -n0; i <= n0; i++)
				XM += rsum[(i + p) & (N - 1)];
			XM /= 2 * n0 + 1;
			int j = n0, k = n0;
			for (; j < n1 && rsum[(j + p) & (N - 1)] > XM / 2; j++);
			for (; k < n1 && rsum[(-k + p) & (N - 1)] > XM / 2; k++);
			a2 = j / 2;
			a1 = -k / 2;
			// When no edge is found within N/9, 1 is returned as the worst score.
			if (j == n1 || k == n1)
				return 1;
			double SM = 0.0;
			for (i = j; i < n1; i++)
				SM += rsum[(i + p) & (N - 1)];
			for (i = k; i < n1; i++)
				SM += rsum[(-i + p) & (N - 1)];
			SM /= 2 * n1 - j - k;
			return SM / XM;
		}

		private double GetMaxValue(double[] rstat, int N)
		{
			int i, imax = 0;
			for (i = 1; i < N; i++)
				if (rstat[i] > rstat[imax])
					imax = i;
			double y2 = rstat[(imax - 2) & (N - 1)], y1 = rstat[(imax - 1) & (N - 1)];
			double y = rstat[imax], y3 = rstat[(imax + 1) & (N - 1)], y4 = rstat[(imax + 2) & (N - 1)];
			// Refines the integer peak to a fraction using the neighbours on the side of the
			// larger one. Indices wrap circularly.
			if (y1 > y3)
				return imax + (y2 - 2 * y1 + y) / (-y2 + y1 + y - y3);
			else
				return imax + (-y + 2 * y3 - y4) / (-y1 + y + y3 - y4);
		}

		private double GetStat(RSPadCS rsp, int N, int c0, int c1, int rs, double[] ray, int xmin, int xmax)
		{
			int n = 0;
			int nys = rsp.CS.ScanRectData.NY;
			MemS mem = (MemS)rsp.RSP.GetBedArray("A");
			int nm = (xmax - xmin) & (N - 1);
			for (int x = 0; x < N; x++)
			{
				ray[x] = 0;
				// Samples in the excluded cyclic range [xmin,xmax) stay zero but still count as
				// filled. With xmin==xmax nothing is excluded.
				if (((x - xmin) & (N - 1)) < nm)
				{
					n = n + 1;
					continue;
				}
				int t, cnt;
				int c, y;
				if (x < N / 2)
				{
					c = c0;
					// The first half runs up the last N/2 rows of column block c0, and the second
					// half runs back down block c1. For example, with nys=4500: x=0 maps to y=404,
					// x=4095 to 4499, x=4096 to 4499, and x=8191 to 404.
					y = x + (nys - N / 2);
				}
				else
				{
					c = c1;
					y = (N - 1) - x + (nys - N / 2);
				}
				if (y < 0)
					continue;
				double sum = 0.0;
				for (t = cnt = 0; t < rs; t++)
				{
					int q = mem[c + t, y];
					if (q != 0) sum += q;
					if (q != 0) cnt++;
				}
				// The sample is set only when at least half of the rs columns have a nonzero
				// amplitude; zeros are left out of the average.
				if (cnt < (rs / 2)) continue;

				ray[x] = sum / cnt;
				n = n + 1;
			}
			// Returns the filled fraction of the N samples, which FindAX uses as a weight.
			return (n / (double)N);
		}

		#endregion
	}
}
