/*
 * Finds cross-shaped markers in a scan pad and matches them to a known base set, either as 2D
 * spherical angles or as 3D points. It returns their scan coordinates in units and the names of
 * the matched base markers. CrossMarkerSearch finds them in pixels, ScanRect turns pixels into
 * units, GetAvgPoints lifts them to 3D using a distance from the D bed or a fixed radius, and the
 * Constellations classes pair them with the base. Found markers are named "$n", and callers parse
 * n back into a row of the detection array, so renaming must keep that form. FindBestAX separately
 * estimates an X offset from marker pairs that lie half a circle apart.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Collections.Generic;
using System.Linq;
using melvania.processing.markers.search;
using melvania.processing.markers.io;
using melvania.processing.markers.align;

namespace melvania.processing.markers.align
{
	public class AlignRectMarkers
	{
		#region Public Methods
		// 2D Alignment using Base
		public static int[,] Find2DMarkersByBase(MarkerAA[] _base, RSPadCS _rsp, out string[] _bref)
		{
			CrossMarkerSearch cms = new CrossMarkerSearch(_rsp.RSP);
			// At least 100 markers are requested, or twice the base size when that is larger,
			// because cbase holds two rows per base marker.
			MarkerInPic[] mrks = cms.FindMarkers(Math.Max(_base.Length * 2, 100), 7, false, 128, 9, 2.5, 1.2, 1.5, 0.85, 0.6, 0.35, 100);
			int[,] found = ConvertPoints(mrks, _rsp.CS);

			int[,] cbase = ExtractDoubleSphAngles(_base);

			Constellations2DResult res = Constellations2D.FindCorrespondence(cbase, found);
			LogWin.Default.LogMaint.WriteLine("Corr2D Result: DX={0:F0}, DY={1:F0}, NPairs={2}, Qual={3:F0}", res.DX / Const.kASEC2UN, res.DY / Const.kASEC2UN, res.NPairs, res.Qual);

			int nbase = _base.Length;
			int np = res.NPairs;
			_bref = new string[np];
			// Rows are in units, as returned by ConvertPoints, in the order of res.Pairs.
			int[,] pointsFound = new int[np, 2];
			for (int i = 0; i < np; i++)
			{
				// Pair indices refer to the doubled base array, so dividing by two maps a mirrored
				// entry back to its source marker.
				_bref[i] = _base[res.Pairs[i, 0] / 2].Name;
				int fi = res.Pairs[i, 1];
				pointsFound[i, 0] = found[fi, 0];
				pointsFound[i, 1] = found[fi, 1];
			}
			return pointsFound;
		}

		public static FindBestAXResult FindBestAX(RSPadCS _rsp, int _nmarkers)
		{
			CrossMarkerSearch cms = new CrossMarkerSearch(_rsp.RSP);
			MarkerInPic[] mrks = cms.FindMarkers(Math.Max(_nmarkers, 100), 7, false, 128, 9, 2.5, 1.2, 1.5, 0.85, 0.6, 0.35, 100);
			int[,] xy = ConvertPoints(mrks, _rsp.CS);
			int nf = mrks.Length;
			// Each unordered pair adds at most two angles, so nf*(nf-1) slots always suffice; with
			// nf of 0 or 1 the array is empty.
			double[] dAngles = new double[nf * (nf - 1)];
			int k = 0;
			int nper = (int)Const.kCircleX;
			int halfPer = MyMath.IRound(nper / 2.0);
			for (int i = 1; i < nf; i++) // the most are in the left corner!
				for (int j = 0; j < i; j++)
				{
					// dv is how far the pair's X difference is from half a circle; only pairs
					// nearly opposite in X pass the 16000*250 = 4,000,000 unit limit.
					int dv = Const.ExpandAngleSign(xy[i, 0] - xy[j, 0] - halfPer);
					if (MyMath.IAbs(dv) < 16000 * 250) // possible systematical shift
					{
						// The pair's halved Y sum is stored twice, once as is and once shifted by
						// half a circle, each masked to its low 28 bits.
						dv = Const.ExpandAngleSign(xy[i, 1] + xy[j, 1]);
						dv /= 2;
						dAngles[k++] = (dv) & 0x0FFFFFFF;
						dAngles[k++] = (dv + halfPer) & 0x0FFFFFFF; // since we skip equal signs in X
					}
				}
			// Example: nf=20 and k=50 give nused = min(10, 7) = 7.
			int nused = Math.Min(nf / 2, (int)Math.Sqrt(k));
			double dshift, maxquant;
			AlignMarkersForMaint.GetDShift(dAngles, k, nused, out dshift, out maxquant); // may be shifted by full X to Y or ll xx=0

			// The estimated shift is ambiguous by half a circle, so both candidates are scored
			// over a band of columns.
			double x2 = dshift + halfPer;

			// Both windows span 35 degrees, converted to units, on each side of a candidate.
			double dpers = 35 * 3600.0 * Const.kASEC2UN;
			double step1, sderr1;
			double[] harr1 = GetHorAvgAmp(_rsp, dshift - dpers, dshift + dpers, out step1, out sderr1);
			double step2, sderr2;
			double[] harr2 = GetHorAvgAmp(_rsp, x2 - dpers, x2 + dpers, out step2, out sderr2);
			if (sderr2 < sderr1) // more structured = smaller standard error in all points
			{
				dshift = x2;
				step1 = step2;
				sderr1 = sderr2;
				harr1 = harr2;
			}
			FindBestAXResult res = new FindBestAXResult();
			res.Qual = sderr1;
			// dAX is the chosen shift, wrapped into one period, rounded and negated.
			res.dAX = -MyMath.IRound(MyMath.RFraction(dshift, nper));
			// find a cross, mark it
			int mar0, mar1;
			GetMarkerBounds(harr1, out mar0, out mar1);
			// Column indices become offsets from the chosen shift: index times the step, minus the
			// half-window dpers.
			res.RMarker1 = (int)(step1 * mar0 - dpers);
			res.RMarker2 = (int)(step1 * mar1 - dpers);

			double kasec2uAbs = 1 / Const.kASEC2UN;
			LogWin.Default.LogMaint.WriteLine("Width={0:F0} arcsec, Qual={1} un, dAX={2:F0}, Mrk1={3:F0}, Mrk2={4:F0}", maxquant * kasec2uAbs, res.Qual, res.dAX * kasec2uAbs,
																							res.RMarker1 * kasec2uAbs, res.RMarker2 * kasec2uAbs);
			return res;
		}

		/// <summary>
		///  finds suitable marker 1000-2000 px wide; put bounds near the lowest flat noise interval
		/// </summary>
		private static void GetMarkerBounds(double[] stat, out int mar0, out int mar1)
		{
			// Zero entries are skipped when taking the minimum and maximum. During the outward
			// walk they count as above the midpoint, so gaps don't end the peak.
			int npts = stat.Length;
			double amin = double.MaxValue;
			double amax = double.MinValue;
			int imax = 0;
			for (int i = 0; i < npts; i++)
				if (stat[i] != 0)
				{
					amin = Math.Min(amin, stat[i]);
					if (stat[i] > amax)
					{
						amax = stat[i];
						imax = i;
					}
				}
			double half = (amin + amax) / 2;
			mar0 = mar1 = imax;
			// Both walks stop on the first value at or below the midpoint, so the bounds are
			// exclusive and can reach -1 or npts.
			while (mar0 >= 0 && (stat[mar0] == 0 || stat[mar0] > half)) { mar0--; }
			while (mar1 < npts && (stat[mar1] == 0 || stat[mar1] > half)) { mar1++; }
			// Example: mar0=10, mar1=40 gives (30/3)+1 = 11, so the bounds narrow to 21 and 29.
			int quintile = (mar1 - mar0) / 3 + 1;
			mar0 += quintile;
			mar1 -= quintile;
		}

		private static double[] GetHorAvgAmp(RSPadCS _rsp, double y0, double y1, out double stp, out double sderr)
		{
			ScanRect CS = _rsp.CS;
			// Both ends are wrapped into one circle before being converted to columns.
			y0 = MyMath.RFraction(y0, Const.kCircleX);
			y1 = MyMath.RFraction(y1, Const.kCircleX);
			int[] bounds = ScanRect.GetRectPixels(CS.ScanRectData);
			bool uf;
			// The uf and ut flags from YtoJUnits pick which row range applies: bounds 0-1 when
			// set, 2-3 when clear. They also set the stepping direction.
			int cx0 = ScanRect.YtoJUnits(CS.ScanRectData, MyMath.IRound(y0), out uf);
			bool ut;
			int cxl = ScanRect.YtoJUnits(CS.ScanRectData, MyMath.IRound(y1), out ut);
			List<double> addfound = new List<double>();
			MemS A = (MemS)_rsp.RSP.GetBedArray("A");
			double avgerr = 0;
			while (true)
			{
				int cbeg = bounds[0];
				int cend = bounds[1];
				if (!uf)
				{
					cbeg = bounds[2];
					cend = bounds[3];
				}
				int npts = cend - cbeg;
				double sumada = 0;
				// Mean, then variance, of A down column cx0 over the selected rows.
				for (int i = cbeg; i < cend; i++)
					sumada += A[i, cx0];
				sumada /= npts;
				double sumerr = 0;
				for (int i = cbeg; i < cend; i++)
					sumerr += MyMath.sqr(A[i, cx0] - sumada);
				sumerr /= npts;
				avgerr += sumerr;
				// Each stored entry is the column mean divided once more by the row count.
				addfound.Add(sumada / npts);
				// The walk ends only when both the flag and the column match the end point.
				if (uf == ut && cx0 == cxl)
					break;
				// With the flag set, the column rises until bounds[5]. It then stays on the last
				// valid column, clears the flag, and falls on later steps.
				if (uf)
				{
					cx0++;
					if (cx0 >= bounds[5])
					{
						cx0--;
						uf = false;
					}
				}
				else
					cx0--;
			}

			// stp is the units per stored column. sderr is the root of the mean column variance,
			// and the caller prefers it smaller.
			double ustep = (y1 - y0) / addfound.Count;
			stp = ustep;
			sderr = Math.Sqrt(avgerr / addfound.Count);
			return addfound.ToArray();
		}

		private static int[,] ExtractDoubleSphAngles(MarkerAA[] _base)
		{
			int nbase = _base.Length;
			int[,] points = new int[2 * nbase, 2];
			for (int i = 0; i < nbase; i++)
			{
				VD3 v = _base[i].Point3D;
				double r, longs, lats;
				MyMath.ToSphere(v.X, v.Y, v.Z, out r, out longs, out lats);
				// A full 2π of longitude spans kCircleX units. Latitude is shifted by a quarter
				// circle, so -π/2 maps to 0.
				int ix = (int)(longs * (Const.kCircleX / 2 / Math.PI));
				int iy = (int)((lats / (2 * Math.PI) + 0.25) * Const.kCircleX);
				points[2 * i, 0] = ix;
				points[2 * i, 1] = iy;
				// With the default unchecked arithmetic, subtracting int.MinValue adds 2^31 with
				// wraparound, half the int range. The mirrored Y is negated.
				points[2 * i + 1, 0] = ix - int.MinValue;
				points[2 * i + 1, 1] = -iy;
			}
			return points;
		}

		private static int[,] ConvertPoints(MarkerInPic[] _mrks, ScanRect _CS)
		{
			int nco = _mrks.Length;
			int[,] points = new int[nco, 2];
			for (int i = 0; i < nco; i++)
			{
				int x, y;
				ScanRect.GetUVUnit(_CS.ScanRectData, _mrks[i].ix, _mrks[i].iy, out x, out y);
				points[i, 0] = x;
				points[i, 1] = y;
			}
			return points;
		}

		private static int[,] ExtractXY(MarkerInPic[] _mrks)
		{
			int nco = _mrks.Length;
			// The third column is the marker radius in pixels, which GetAvgPoints uses for p1 and
			// SubArray carries along.
			int[,] points = new int[nco, 3];
			for (int i = 0; i < nco; i++)
			{
				points[i,0] = _mrks[i].ix;
				points[i,1] = _mrks[i].iy;
				points[i, 2] = _mrks[i].rad;
			}
			return points;
		}

		public static MarkerAA[] GetAvgPoints(int[,] _mrks, RSPadCS _rsp, double _dcorr, double _WL, bool _useAngle)
		{
			int nm = _mrks.GetLength(0);
			MemS sData = (MemS)_rsp.RSP.GetBedArray("A");
			MemI mData = (MemI)_rsp.RSP.GetBedArray("D");
			// Grid step divided by units per radian gives a pixel's angular size. Multiplied by
			// distance and radius, it gives p1.
			double pxsizeES = _rsp.CS.GridRect.DX / (Const.kCircleX / 2 / Math.PI);

			LogWin.Default.Log.WriteLine("Found Markers:"); // in global system same as local here

			MarkerAA[] mrk1 = new MarkerAA[nm];
			for (int i = 0; i < nm; i++)
			{
				int x = _mrks[i, 0];
				int y = _mrks[i, 1];

				double dcorr = _dcorr;
				if (!_useAngle)
				{
					// In position mode the local average distance from the D bed is added, and a
					// non-positive result is raised by one _WL.
					dcorr += AveDist(sData, mData, x, y, (int)_WL);
					if (dcorr <= 0)
						dcorr += _WL;
				}
						
				VD3 found = _rsp.GetPoint(x, y, dcorr);
				// The 1-based "$" number is parsed back into a row index by Find3DMarkersByBase
				// and CombineMarkerArray.
				mrk1[i] = new MarkerAA("$"+(i+1), found.X, found.Y, found.Z, MarkerType.Rectangular);
				mrk1[i].p1 = _mrks[i, 2] * dcorr * pxsizeES;
				mrk1[i].px = x;
				mrk1[i].py = y;
				int vx, vy;
				ScanRect.GetUVUnit(_rsp.CS.ScanRectData, x, y, out vx, out vy);
				mrk1[i].VPointSph = new VPoint(vx, vy, dcorr);
				LogWin.Default.Log.WriteLine("{0:F0} {1:F0} {2:F0}", found.X, found.Y, found.Z);
			}
			return mrk1;
		}

		public static MarkerAA[] GetMarkerPairs(RSPadCS _rsp, int _nmarkers)
		{
			CrossMarkerSearch cms = new CrossMarkerSearch(_rsp.RSP);
			MarkerInPic[] mrks = cms.FindMarkers(_nmarkers, 7, false, 128, 9, 2.5, 1.2, 1.5, 0.85, 0.6, 0.35, 100);
			int[,] points = ExtractXY(mrks);
			MarkerAA[] found = GetAvgPoints(points, _rsp, 0, 4294967296.0, false);
			// Markers closer than 10000 are merged into midpoints; markers without a partner are
			// dropped.
			return UnifyMarkers(found, 10000, false);
		}

		public static int[,] Find3DMarkersByBase(MarkerAA[] _mbase, RSPadCS _rsp, bool _dbl, out string[] _bref, string _fnmrk = null)
		{
			// Base markers whose name contains "P" are preferred; otherwise only Rectangular
			// markers are used.
			MarkerAA[] mbase = _mbase.Where(x => x.Name.IndexOf("P") >= 0).ToArray();
			if (mbase == null || mbase.Count() == 0)
				mbase = _mbase.Where(x => x.Type == MarkerType.Rectangular).ToArray();

			if (HWDebugging.Verbose)
			{
				LogWin.Default.LogMaint.WriteLine("Input base markers:", _mbase);
				foreach (MarkerAA ma in _mbase)
					LogWin.Default.LogMaint.WriteLine(ma.ToString());
			}

			CrossMarkerSearch cms = new CrossMarkerSearch(_rsp.RSP);
			MarkerInPic[] mrks = cms.FindMarkers(700, 7, false, 128, 9, 2.5, 1.2, 1.5, 0.85, 0.6, 0.35, 100);

			LogWin.Default.LogMaint.WriteLine("Used {0} base markers", mbase.Count());

			int[,] points = ExtractXY(mrks);
			MarkerAA[,] correndences1, correndences2;
			   // Both modes run. The one with more pairs wins, and ties go to position mode.
			   correndences1 = FindMCorr(mbase, _rsp, points, true, _dbl);
			   correndences2 = FindMCorr(mbase, _rsp, points, false, _dbl);

			int nmarks1 = (correndences1 == null) ? 0 : correndences1.GetLength(0);
			int nmarks2 = (correndences2 == null) ? 0 : correndences2.GetLength(0);
			MarkerAA[,] correndences;
			   if(nmarks1>nmarks2)
			   {
					LogWin.Default.LogMaint.WriteLine("Selected UseAngle, {0} markers", nmarks1);
					correndences = correndences1;
			   }
			   else
			   {
					LogWin.Default.LogMaint.WriteLine("Selected UsePosition, {0} markers", nmarks2);
					correndences = correndences2;
			   }

			// _bref stays null when neither mode found a correspondence.
			_bref = null;
			if (correndences == null)
				return null;
			
			for(int i=0; i<correndences.GetLength(0); i++)
				LogWin.Default.LogMaint.WriteLine("Pair {0} - {1}", correndences[i,0].Name, correndences[i,1].Name );

			int nf = correndences.GetLength(0);
			int[,] pointsFound = new int[nf, 2];
			_bref = new string[nf];
			for (int i = 0; i < nf; i++)
			{
				_bref[i] = correndences[i, 0].Name;
				// The found marker's name holds its row in points after the "$", 1-based unless
				// the faces were split.
				int fi = int.Parse(correndences[i, 1].Name.Substring(1)) - (_dbl ? 0 : 1);
				int bx = points[fi, 0];
				int by = points[fi, 1];
				int vx, vy;
				ScanRect.GetUVUnit(_rsp.CS.ScanRectData, bx, by, out vx, out vy);
				pointsFound[i, 0] = vx;
				pointsFound[i, 1] = vy;
			}
			if (_fnmrk != null) // update Marker objects with found coordinates and save
			{
				List<MarkerAA> fmm = new List<MarkerAA>();
				for (int i = 0; i < nf; i++)
				{
					// The correspondence's own marker objects are changed: each takes the base
					// name, and PointSph gets the unit coordinates and the 3D length.
					MarkerAA _m = correndences[i, 1];
					_m.Name = correndences[i, 0].Name;
					var p=new VD3(pointsFound[i,0], pointsFound[i,1], _m.Point3D.Length());
					_m.PointSph = p;
					// Only the bare name is checked, so every repeat after the first gets a single
					// "^^".
					if (fmm.Where(x=>x.Name==_m.Name).Count()!=0)
						_m.Name+="^^";

					fmm.Add(_m);
				}
				MarkerIO.Save(fmm, _fnmrk);
			}
			return pointsFound;
		}
		
		private static MarkerAA[,] FindMCorr(MarkerAA[] _mbase, RSPadCS _rsp, int[,] xy, bool _useAngle, bool _dbl)
		{
			if (_dbl)
			{
				List<int> ind1, ind2;
				// Points are split by the sign of their V unit. Each half is matched on its own
				// through a non-split call, then the results are merged.
				SplitXY(xy, _rsp.CS, out ind1, out ind2);
				MarkerAA[,] m1 = FindMCorr(_mbase, _rsp, SubArray(xy, ind1), _useAngle, false);
				MarkerAA[,] m2 = FindMCorr(_mbase, _rsp, SubArray(xy, ind2), _useAngle, false);
				return CombineMarkerArray(m1, ind1, m2, ind2);
			}
			else
			{
				LogWin.Default.Log.WriteLine("Try UseAngle={0}", _useAngle);
				// Angle mode puts every point at a fixed distance of 1e7 with tolerance 0.01.
				// Position mode takes the distance from the D bed, with tolerance 0.01*1e7 =
				// 100000.
				double corr = 10000000;
				double maxErr = 0.01;
				if (!_useAngle)
				{
					maxErr *= corr;
					corr = 0;
				}
				MarkerAA[] minfo = GetAvgPoints(xy, _rsp, corr, 4294967296.0, _useAngle);
				LogWin.Default.LogMaint.WriteLine("Found: {0} markers", minfo.Length);

				Constell3DReport rep;

				MarkerAA[,] Correndences = Constellations3D.FindCorrespondence(_mbase, minfo, maxErr, _useAngle, false, false, out rep);
				if (rep != null)
					rep.Print(LogWin.Default.LogMaint);
				else
					LogWin.Default.LogMaint.WriteLine("No Correspondence found");

				return Correndences;
			}
		}

		private static MarkerAA[,] CombineMarkerArray(MarkerAA[,] m1, List<int> ind1, MarkerAA[,] m2, List<int> ind2)
		{
			int n1 = (m1 == null) ? 0 : m1.GetLength(0);
			int n2 = (m2 == null) ? 0 : m2.GetLength(0);
			// A half with two or fewer pairs is discarded entirely.
			if (n1 <=2 )
				n1 = 0;
			if (n2 <= 2)
				n2 = 0;

			MarkerAA[,] m12 = new MarkerAA[n1 + n2, 2];
			for (int i = 0; i < n1; i++)
			{
				// The local 1-based "$k" becomes the 0-based row in the full array. Example:
				// ind1=[0,3,5] and "$2" give "$3". The marker objects are renamed in place.
				int indf = int.Parse(m1[i, 1].Name.Substring(1))-1;
				m1[i,1].Name="$"+ind1[indf];
				m12[i, 0] = m1[i, 0];
				m12[i, 1] = m1[i, 1];
			}
			for (int i = 0; i < n2; i++)
			{
				int indf = int.Parse(m2[i, 1].Name.Substring(1))-1;
				m2[i,1].Name="$"+ind2[indf];
				m12[i + n1, 0] = m2[i, 0];
				m12[i + n1, 1] = m2[i, 1];
			}
			return m12;
		}

		private static int[,] SubArray(int[,] xy, List<int> ind1)
		{
			int n=ind1.Count;
			int[,] pr=new int[n,3];
			for(int i=0; i<n; i++)
			{
				int k=ind1[i];
				pr[i,0]=xy[k,0];
				pr[i,1]=xy[k,1];
				pr[i,2]=xy[k,2];
			}
			return pr;
		}

		private static void SplitXY(int[,] xy, ScanRect CS, out List<int> ind1, out List<int> ind2)
		{
			ind1 = new List<int>();
			ind2 = new List<int>();
			for (int i = 0; i < xy.GetLength(0); i++)
			{
				int ux, uy;
				ScanRect.GetUVUnit(CS.ScanRectData, xy[i, 0], xy[i,1], out ux, out uy);
				// A V unit of zero goes to ind1.
				if (uy < 0)
					ind2.Add(i);
				else
					ind1.Add(i);
			}
		}

		private static int[,] List2Arr(List<int[]> l1)
		{
			int nc = l1.Count;
			int[,] p = new int[nc, 2];
			for (int i = 0; i < nc; i++)
			{
				p[i, 0] = l1[i][0];
				p[i, 1] = l1[i][1];
			}
			return p;
		}
		#endregion

		#region Public static methods
		/// <summary>
		/// FIND average location of the same big marker scanned multiple times
		/// </summary>
		public static MarkerAA[] UnifyMarkers(MarkerAA[] found, int lim, bool _saveSingle)
		{
			// lim must stay at or below 46340 for lim*lim to fit in int.
			int lim2 = lim * lim;
			List<MarkerAA> mm = new List<MarkerAA>();
			for (int i = 0; i < found.Length; i++)
			{
				int pair = -1;
				// Only the first other marker within lim is taken as the partner.
				for (int j = 0; j < found.Length; j++)
					if (j != i)
					{
						double d2 = found[i].SQDist3D(found[j]);
						if (d2 < lim2)
						{
							pair = j;
							break;
						}
					}
				if(_saveSingle && pair<0)
					mm.Add(found[i]);
				
				// A midpoint is added only from the lower index, so a pair seen from both sides is
				// added once and keeps the lower marker's name.
				if (pair > i)
				{
					VD3 v1 = found[i].Point3D;
					VD3 v2 = found[pair].Point3D;
					mm.Add(new MarkerAA(found[i].Name, 0.5 * (v1.X + v2.X), 0.5 * (v1.Y + v2.Y), 0.5 * (v1.Z + v2.Z),
												 MarkerType.Rectangular));
				}
			}
			return mm.ToArray();
		}

		public static int AveDist(MemS Am, MemI Dis, int x, int y, int wl)
		{
			int nx = Am.NX;
			int ny = Am.NY;
			int mn = int.MaxValue, mx = int.MinValue;
			// The window is 9x9 around (x,y), clipped to the array.
			for (int i = x - 4; i <= x + 4; i++)
				if (i >= 0 && i < nx)
					for (int j = y - 4; j <= y + 4; j++)
						if (j >= 0 && j < ny)
						{
							int s = Am[i, j];
							mn = Math.Min(mn, s);
							mx = Math.Max(mx, s);
						}
			AveragerDbl aver = new AveragerDbl();
			// Only pixels at or above the midpoint of the A range contribute, and the maximum
			// pixel always does.
			int mIns = (mn + mx) / 2;
			for (int i = x - 4; i <= x + 4; i++)
				if (i >= 0 && i < nx)
					for (int j = y - 4; j <= y + 4; j++)
						if (j >= 0 && j < ny)
						{
							int s = Am[i, j];
							if (s >= mIns)
							{
								double r = Dis[i, j];
								// From the second sample on, and only when wl is nonzero, each
								// distance goes through MyMath.RFraction with the running average
								// and wl before it is added.
								if (aver.NPts != 0 && wl!=0)
									r = MyMath.RFraction(r, aver.Average, wl);
								aver.Add(r);
							}
						}
			return (int)aver.Average;
		}


		#endregion Public static methods


	}

	/// <summary>
	/// Keeps a running sum and count. With no samples, Average is 0.0/0, which is NaN.
	/// </summary>
	public class AveragerDbl
	{
		private double m_sum = 0;
		private int m_npts = 0;
		public void Add(double v)
		{
			m_sum += v;
			m_npts++;
		}
		public int NPts
		{
			get { return m_npts; }
		}
		public double Average
		{
			get { return m_sum / m_npts; }
		}
	}

	/// <summary>
	/// Holds FindBestAX's output: dAX in units, RMarker1 and RMarker2 as unit offsets from the
	/// chosen shift, and Qual as the chosen sderr.
	/// </summary>
	public class FindBestAXResult
	{
		public int dAX;
		public int RMarker1;
		public int RMarker2;
		public double Qual;
	}

	/// <summary>
	/// Chooses between a marker picker supplied by the caller and automatic matching against the
	/// base set.
	/// </summary>
	public class AskCalibrMarkers
	{
		private RSPadCS m_rsp;
		private MarkerAA[] m_base;
		private string[][] m_sets;

		private Func<RSPadCS, int[,]> m_AskMarkers;

		public AskCalibrMarkers(RSPadCS _rsp, MarkerAA[] _base, string[][] _sets, Func<RSPadCS, int[,]> _askMarkers)
		{
			m_rsp = _rsp;
			m_base = _base;
			m_sets = _sets;

			m_AskMarkers = _askMarkers;
		}

		public int[,] GetMarkers(bool _autoCalibr, bool _useDist, bool _dbl, out string[] _bref, string _fnmrk = null)
		{
			_bref = null;
			int[,] XY = null;
			if (!_autoCalibr)
			{
				// The picker gets a new pad holding only the A bed and a new Mask bed. Fewer than
				// 4 picked points returns null, and _bref stays null on this path.
				RSPadM rspm = new RSPadM(m_rsp.RSP.Grid);
				rspm.AddBedA("A", m_rsp.RSP.GetBedArray("A"));
				rspm.AddBedB("Mask");
				RSPadCS rspSurf = new RSPadCS(rspm, m_rsp.CS, m_rsp.GetPoint);
				int[,] xyt = m_AskMarkers(rspSurf);
				if (xyt.GetLength(0) < 4)
					return null;
				XY = ScanRect.ConvertPointsToUnits(m_rsp.CS.ScanRectData, xyt);
			}
			else
				XY = AlignRectMarkers.Find3DMarkersByBase(m_base, m_rsp, _dbl, out _bref, _fnmrk);
			return XY;
		}
	}
}
