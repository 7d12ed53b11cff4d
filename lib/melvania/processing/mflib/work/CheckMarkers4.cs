/*
 * Searches a grid of resolved scan points, NX lines by NY points, for circular high-amplitude
 * markers. FindBestMarkers takes each amplitude threshold from FindALimits. For each threshold,
 * FindAreas marks the cells above it and splits them into regions, SetArea bounds one region,
 * FindBestPlane fits its plane, FindCircle fits a circle to the region's edge within that plane,
 * and RestoreCenter maps the center back to scanner angles. These steps pass results through
 * shared fields, so they must run in this order. ImproveList then thins out overlapping markers.
 */
using System;
using System.Collections;

using melvania.lib.Gen;
using melvania.lib.Interfaces;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
	public class CheckMarkers4
	{
		// Find "3d-circles" of strong markers - lines along planes
		double RMax = 150000;
		/// <summary>
		/// Bounds on the accepted circle radius; the constructor replaces these defaults with the
		/// marker options.
		/// </summary>
		double RMin = 10000;
		//=============================
		// 
		//=============================
		IRayDeflector corr;
		MFResolvedPoint[][] arr;
		int NX, NY;
		int xmin, xmax, ymin, ymax;
		/// <summary>
		/// Taken from the last masked cell that SetArea visits: am0 holds its AX and ap0 holds its
		/// AY.
		/// </summary>
		int ap0, am0;
		BitMask Mask;
		/// <summary>
		/// Holds coefficients n with n·p = 1 for points p on the plane. VPl is |n|, so the plane
		/// lies 1/VPl from the origin.
		/// </summary>
		double[] Plane;
		double VPl;
		double alim;
		VD3 Ctr;
		VD3 SphCtr;
		VD3 Norm;
		double R;
		double Quality;
		double QualLim;
		double pl_sigma;
		double m_avgamp;

		internal CheckMarkers4(System.Collections.Generic.List<MFResolvedPoint[]> a
							, int _nline, int _npts, IRayDeflector _corr, MFMarkerInfo _info)
		{
			NX = _nline;
			NY = _npts;
			arr = a.ToArray();
			corr = _corr;
			RMax = _info.Opt.RMax;
			RMin = _info.Opt.RMin;
			QualLim = _info.Opt.CircQLim;
		}
		//-------------------------
		internal MarkerAA[] FindBestMarkers()
		{
			int ma = NX / 2;
			int pa = NY / 2;
			VD3 p = corr.GetPointByFS(arr[ma][pa].AX, arr[ma][pa].AY, arr[ma][pa].Dist);
			VD3 pDir = p.Normalize();
			LogWin.Default.Log.WriteLine("*** FindCircular: ax={0:F3}, ay={1:F3}, NX={2}, NY={3}"
				, arr[ma][pa].AX / (Const.UNITS_PER_CIRCLE / 360.0), arr[ma][pa].AY / (Const.UNITS_PER_CIRCLE / 360.0), NX, NY);
			ArrayList mlist = new ArrayList();
			int[] lims = FindALimits();
			foreach(int li in lims)
			{
				alim = li;
				BitMask[] ar0 = FindAreas();
				int nar = ar0.Length;
				LogWin.Default.Log.WriteLine("alim={0}, nar={1}", li >> 16, nar);
				for(int i = 0; i < nar; i++)
				{
					if(!SetArea(ar0[i])) continue;
					FindBestPlane();
					if(!FindCircle()) continue;
					RestoreCenter();
					LogWin.Default.Log.WriteLine("Quality={0:F4}", Quality);
					double RC = MyMath.pyth(Ctr.X, Ctr.Y, Ctr.Z);
					VD3 posp = pDir * RC;
					// Penalizes circles whose center lies off the central viewing ray: qq is the
					// squared offset divided by R², never less than 1. With R 20000 and the center
					// 40000 off the ray, qq is 4, the quality limit drops to QualLim/4 and the
					// stored qual is four times Quality.
					double qq = R == 0 ? 1 : Math.Max(1, posp.Dist2(Ctr) / (R * R));
					if(Quality < Math.Min(1, QualLim / qq))
					{
						MarkerAA mark = new MarkerAA();
						mark.IColor = unchecked((int) 0xffff0000);
						mark.Point3D = Ctr;
						mark.PointSph = SphCtr;
						mark.Norm = Norm;
						mark.qual = Quality * qq;
						mark.Type = MarkerType.Circular;
						mark.p1 = R;
						mark.AvgAmp = m_avgamp;
						mlist.Add(mark);
					}
				}
			}
			ImproveList(mlist);
			return (MarkerAA[]) mlist.ToArray(typeof(MarkerAA));
		}
		
		private void ImproveList(ArrayList mlist)
		{
			// A marker is removed when another marker has equal or lower qual and their centers
			// are closer than the smaller radius. After RemoveAt, m and i step back so the index
			// and the shrunken count stay aligned. Of two equally good overlapping markers, the
			// one examined first is removed.
			for(int i = mlist.Count, m = 0; m < i; m++)
			{
				bool remove = false;
				MarkerAA m1 = (MarkerAA) mlist[m];
				for(int p = 0; p < i; p++)
				{
					if(m == p) continue;
					MarkerAA m2 = (MarkerAA) mlist[p];
					if(m1.qual >= m2.qual)
					{
						if(m1.Point3D.Dist2(m2.Point3D) < MyMath.sqr(Math.Min(m1.p1, m2.p1)))
						{
							remove = true;
							break;
						}
					}

				}
				if(!remove) continue;

				mlist.RemoveAt(m);
				m--;
				i--;
			}
		}
		int[] FindALimits()
		{
			// Histogram of positive amplitudes, using 4096 bins of width 2^19.
			int[] al = new int[4096];
			int mm = 0;
			for(int i = 0; i < NX; i++)
			{
				for(int p = 0; p < NY; p++)
				{
					if(!arr[i][p].PointSet())
						continue;
					int a = arr[i][p].Amp;
					if(a > 0)
					{
						al[a >> 19]++;
						mm++;
					}
				}
			}
			LogWin.Default.Log.WriteLine("nk={0}", mm);
			int u = 0;
			int nk = 0;
			int mi = 0;
			int im0 = 0;
			// Because mi starts at 0, this loop only skips bins until at least 1/256 of the
			// counted points lie behind u. The next loop then advances while each bin exceeds its
			// predecessor, stopping just past the first rising run.
			while(nk < (mm >> 8))
			{
				if(al[u] < mi)
				{
					mi = al[u];
					im0 = u;
				}
				nk += al[u];
				u++;
			}
			LogWin.Default.Log.WriteLine("nk0={0}, u0={1}, imax={2}",nk, u, im0);
			for(;al[u] > mi; mi = al[u], u++) {}
			LogWin.Default.Log.WriteLine("u0={0}", u);
			ArrayList res = new ArrayList();
			nk = 0;
			// Slides a window over bins [u, 3u/2) and tracks the start im0 of the window holding
			// the fewest points. Once u passes 3/2 of im0, that start is emitted as a threshold
			// and tracking restarts from u.
			int u0 = 3 * u / 2;
			for(int i = u; i < u0 && i < 4096; i++)
				nk += al[i];
			mi = nk;
			im0 = u;
			while(u0 < 4096)
			{
				nk -= al[u++];
				while(u0 < 3*u/2) 
					nk += al[u0++];
				if(u > 3 * im0 / 2)
				{
					// Converts bin im0 to an amplitude at 1.25 times the bin's lower edge. For
					// example, im0 40 gives 200 << 17 = 26,214,400, which is the start of bin 50.
					res.Add(((im0*5)<<17));
					mi = nk;
					im0 = u;
				}
				if(nk < mi)
				{
					mi = nk;
					im0 = u;
				}
			}
			res.Add(((im0*5)<<17));
			return (int[]) res.ToArray(typeof(int));
		}
		void RestoreCenter()
		{
			double tx, fx, rx;
			MyMath.ToSphere(Ctr.X, Ctr.Y, Ctr.Z, out tx, out fx, out rx);
			double px1, py1, pz1, px2, py2, pz2;
			// Tries both deflection solutions. The pan of each is wrapped near ap0, and the
			// solution landing closer to the region's reference cell is kept. If neither solution
			// succeeds, SphCtr keeps its earlier value.
			bool Ok1 = corr.BackCalc(true, fx, rx, tx, out px1, out py1, out pz1);
			bool Ok2 = corr.BackCalc(false, fx, rx, tx, out px2, out py2, out pz2);
			if(Ok1)
				px1 = MyMath.RFraction(px1, ap0, Const.UNITS_PER_CIRCLE);
			if(Ok2)
				px2 = MyMath.RFraction(px2, ap0, Const.UNITS_PER_CIRCLE);
			if(Ok1 || Ok2)
			{
				double d1 = Ok1 ? MyMath.sqr(ap0 - MyMath.IRound(px1)) + MyMath.sqr(am0 - MyMath.IRound(py1)) : double.MaxValue;
				double d2 = Ok2 ? MyMath.sqr(ap0 - MyMath.IRound(px2)) + MyMath.sqr(am0 - MyMath.IRound(py2)) : double.MaxValue;
				if(d1 < d2)
				{
					SphCtr = new VD3(px1, py1, pz1);
				}
				else
				{
					SphCtr = new VD3(px2, py2, pz2);
				}
			}
		}
		bool FindCircle()
		{
			double[] vx = new double[3];
			double[] vy = new double[3];
			// Finds the axis where the normal is smallest and builds vx perpendicular to the
			// normal using the other two axes. vy is the normal crossed with vx, and after
			// normalizing the two form an in-plane basis.
			int mi = 0;
			if(Math.Abs(Plane[0]) > Math.Abs(Plane[1]))
				mi = 1;
			if(Math.Abs(Plane[mi]) > Math.Abs(Plane[2]))
				mi = 2;
			vx[mi] = 0;
			vx[(mi+1)%3] = Plane[(mi+2)%3];
			vx[(mi+2)%3] = -Plane[(mi+1)%3];
			for(int j = 0; j < 3; j++)
				vy[j] = Plane[(j+1)%3] * vx[(j+2)%3] - Plane[(j+2)%3] * vx[(j+1)%3];
			double l = MyMath.pyth(vx[0], vx[1], vx[2]);
			for(int j = 0; j < 3; j++)
				vx[j] /= l;
			l = MyMath.pyth(vy[0], vy[1], vy[2]);
			for(int j = 0; j < 3; j++)
				vy[j] /= l;
			// Collects edge crossings: each column and each row is scanned from both ends for the
			// first step from an unmasked set cell into the mask. That gives at most two crossings
			// per line, which this array size covers. A crossing whose outside cell is at index 0
			// is dropped.
			int[,] ep = new int [(xmax - xmin + ymax - ymin + 2) * 2, 4];
			int nep = 0;
			for(int i = xmin; i <= xmax; i++)
			{
				int pstart = -1;
				for(int p = ymin; p <= ymax; p++)
				{
					if(!arr[i][p].PointSet()) continue;
					if(!Mask[i, p])
						pstart = p;
					else
					{
						if(pstart <= 0) break;
						ep[nep, 0] = i;
						ep[nep, 1] = pstart;
						ep[nep, 2] = i;
						ep[nep, 3] = p;
						nep++;
						break;
					}
				}
				pstart = -1;
				for(int p = ymax; p >= ymin; p--)
				{
					if(!arr[i][p].PointSet()) continue;
					if(!Mask[i, p])
						pstart = p;
					else
					{
						if(pstart <= 0) break;
						ep[nep, 0] = i;
						ep[nep, 1] = pstart;
						ep[nep, 2] = i;
						ep[nep, 3] = p;
						nep++;
						break;
					}
				}
			}
			for(int p = ymin; p <= ymax; p++)
			{
				int istart = -1;
				for(int i = xmin; i <= xmax; i++)
				{
					if(!arr[i][p].PointSet()) continue;
					if(!Mask[i, p])
						istart = i;
					else
					{
						if(istart <= 0) break;
						ep[nep, 0] = istart;
						ep[nep, 1] = p;
						ep[nep, 2] = i;
						ep[nep, 3] = p;
						nep++;
						break;
					}
				}
				istart = -1;
				for(int i = xmax; i >= xmin; i--)
				{
					if(!arr[i][p].PointSet()) continue;
					if(!Mask[i, p])
						istart = i;
					else
					{
						if(istart <= 0) break;
						ep[nep, 0] = istart;
						ep[nep, 1] = p;
						ep[nep, 2] = i;
						ep[nep, 3] = p;
						nep++;
						break;
					}
				}
			}
			if(nep < 20) return false;
			VD3[] pt = new VD3[nep];
			for(int i = 0; i < nep; i++)
			{
				int px1 = ep[i, 0];
				int py1 = ep[i, 1];
				int px2 = ep[i, 2];
				int py2 = ep[i, 3];
				double a1 = arr[px1][py1].Amp;
				double a2 = arr[px2][py2].Amp;
				double d =  (px2 - px1) * (px2 - px1) + (py2 - py1) * (py2 - py1);
				// k places the point where amplitude reaches alim between the two cells, clamped
				// to [0,1]. Dividing the interpolated point by PPl slides it along its ray onto
				// the plane before its basis coordinates are taken.
				double k = (alim - a1) / (a2 - a1);
				k = Math.Min(1, Math.Max(0, k));
				VD3 p2 = corr.GetPointByFS(arr[px2][py2].AX, arr[px2][py2].AY, arr[px2][py2].Dist);
				VD3 p1 = corr.GetPointByFS(arr[px1][py1].AX, arr[px1][py1].AY, arr[px1][py1].Dist);
				double Py = (p1.X * (1 - k) + p2.X * k);
				double Pz = (p1.Y * (1 - k) + p2.Y * k);
				double Pk = (p1.Z * (1 - k) + p2.Z * k);
				double PPl = Py * Plane[0] + Pz * Plane[1] + Pk * Plane[2];
				double Vy = (Py * vx[0] + Pz * vx[1] + Pk * vx[2]) / PPl;
				double Vz = (Py * vy[0] + Pz * vy[1] + Pk * vy[2]) / PPl;
				pt[i] = new VD3(Vy, Vz, MyMath.sqr(a2 - a1) / d);
			}
			
			double[] c = new double[4];
			double[] best = new double[3];
			double moff = 0;
			// Fits x² + y² = c0 + 2x·cx + 2y·cy by least squares in three passes. Later passes
			// drop points whose residual exceeds three times the previous RMS. The radius then
			// follows as R² = c0 + cx² + cy².
			for(int pass = 0; pass < 3; pass++)
			{
				SQMatr mtr = new SQMatr(3);
				foreach(VD3 p in pt)
				{
					c[0] = 1d;
					c[1] = 2d * p.X;
					c[2] = 2d * p.Y;
					c[3] = p.X * p.X + p.Y * p.Y;
					if(pass > 0 && Math.Abs(best[0] + c[1] * best[1] + c[2] * best[2] - c[3]) > moff)
						continue;
					mtr.AddLine(c, 1);
				}
				mtr.GetBest(best);
				double mm = 0;
				foreach(VD3 p in pt)
				{
					double diff = best[0] + 2 * p.X*best[1] + 2*p.Y * best[2] - (p.X*p.X + p.Y*p.Y);
					if(pass > 0 && Math.Abs(diff) > moff) continue;
					mm += diff * diff;
				}
				moff = Math.Sqrt(mm / nep) * 3;
			}
			R = Math.Sqrt(best[0] + best[1] * best[1] + best[2] * best[2]);
			// The center is the plane's foot point from the origin, n/|n|², plus the fitted
			// in-plane offset.
			Ctr =  new VD3(
				Plane[0] / VPl / VPl + best[1] * vx[0] + best[2] * vy[0],
				Plane[1] / VPl / VPl + best[1] * vx[1] + best[2] * vy[1],
				Plane[2] / VPl / VPl + best[1] * vx[2] + best[2] * vy[2]);
			// Combines the plane scatter with the radial scatter, relative to R. A residual of x²
			// + y² is about 2R times the radial error, which is why the residual is divided by 2R.
			Quality = MyMath.pyth(pl_sigma, moff/2 / (2*R)) / R;
			return R > RMin && R < RMax;
		}
		private void FindBestPlane()
		{
			double[] c = new double[4];
			double[] best = new double[3];
			double moff = 1;
			int nk = 0;
			// Fits n·p = 1 over masked set cells in three passes. After the first pass, points off
			// by more than twice the previous RMS are dropped. pl_sigma turns the final RMS into a
			// distance by dividing by |n|.
			for(int pass = 0; pass < 3; pass++)
			{
				SQMatr mtr = new SQMatr(3);
				for(int i = xmin; i <= xmax; i++)
				{
					for(int p = ymin; p <= ymax; p++)
					{
						if(!Mask[i, p]) continue;
						if(!arr[i][p].PointSet())
							continue;
						VD3 pp = corr.GetPointByFS(arr[i][p].AX, arr[i][p].AY, arr[i][p].Dist);
						if(pass > 0)
						{
							double dd = pp.X * best[0] + pp.Y * best[1] + pp.Z * best[2] - 1;
							if(Math.Abs(dd) > moff) continue;
						}
						c[0] = pp.X;
						c[1] = pp.Y;
						c[2] = pp.Z;
						c[3] = 1;
						mtr.AddLine(c, 1);
					}
				}
				mtr.GetBest(best);
				double mm = 0;
				nk = 0;
				for(int i = xmin; i <= xmax; i++)
				{
					for(int p = ymin; p <= ymax; p++)
					{
						if(!Mask[i, p]) continue;
						if(!arr[i][p].PointSet())
							continue;
						VD3 pp = corr.GetPointByFS(arr[i][p].AX, arr[i][p].AY, arr[i][p].Dist);
						double dd = pp.X * best[0] + pp.Y * best[1] + pp.Z * best[2] - 1;
						if(pass > 0 && Math.Abs(dd) > moff) continue;
						mm += dd * dd;
						nk++;
					}
				}
				moff = 2 * Math.Sqrt(mm/nk);
			}
			Plane = best;
			Norm = new VD3(-best[0],-best[1], -best[2]).Normalize();
			VPl = MyMath.pyth(best[0], best[1], best[2]);
			pl_sigma = moff / 2 / VPl;
		}
		BitMask[] FindAreas()
		{
			BitMask msk = new BitMask(NX, NY);
			// Find regions
			for(int i = 0; i < NX; i++)
			{
				for(int p = 0; p < NY; p++)
				{
					if(arr[i][p].PointSet() && arr[i][p].Amp > alim)
						msk.SetBit(i, p);
				}
			}
			BitMask[] res = msk.SplitArea();
			return res;
		}
		private bool SetArea(BitMask b)
		{
			Mask = b;
			xmin = NX - 1;
			ymin = NY - 1;
			xmax = ymax = 0;
			int nk = 0;
			double sm = 0;
			for(int i = 0; i < NX; i++)
				for(int p = 0; p < NY; p++)
				{
					if(b[i, p])
					{
						am0 = arr[i][p].AX;
						ap0 = arr[i][p].AY;
						sm += arr[i][p].Amp;
						xmin = Math.Min(xmin, i);
						xmax = Math.Max(xmax, i);
						ymin = Math.Min(ymin, p);
						ymax = Math.Max(ymax, p);
						nk++;
					}
				}
			// Rejects regions spanning fewer than 9 cells in either direction or holding fewer
			// than 50 cells. The bounds then grow by one cell, within the grid, so the edge scans
			// can see the cells just outside the mask.
			if(xmax - xmin < 8 || ymax - ymin < 8 || nk < 50) return false;
			if(xmax < NX - 1) xmax++;
			if(xmin > 0) xmin--;
			if(ymax < NY - 1) ymax++;
			if(ymin > 0) ymin--;
			m_avgamp = sm / nk;
			return true;
		}
	}
}
