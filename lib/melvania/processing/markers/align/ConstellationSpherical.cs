/*
 * Matches two sets of marker points on a sphere by comparing each point's neighbourhood, then
 * pruning matches whose triangles disagree. GetCplx maps points to complex coordinates.
 * GetSignature lists each point's nearest neighbours in a frame rotated to put that point at the
 * origin. TryAlign alternates two steps: ExpandCorr scores free base/image pairs with CmpCplxSets
 * and greedily adds the best, then TestCorr removes base points lying in triangles whose shape
 * differs between the sets. Both GetCorr overloads run this and return the pairs as an N×2 index
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using norlania.lib.math.geom;
using System.Numerics;

using System.Drawing;
using System.Drawing.Imaging;

namespace melvania.processing.markers.align
{
	/// <summary>
	/// Сравнение наборов вспомогательных маркеров, получаемых из плоских карт
	/// </summary>
    public class ConstellationSpherical
	{
		/// <summary>
		/// Полный цикл для сравнения карт наборов точек
		/// </summary>
		/// <param name="P1">Образцовые центроиды</param>
		/// <param name="P2">Центроиды с картинки</param>
		/// <param name="NClose">Количество ближних точек для каждой</param>
		/// <param name="RLim">Допустимое отклонение</param>
		/// <returns></returns>
		public static int[,] GetCorr(List<VD3> P1, List<Complex> P2, int NClose, double RLim)
		{
			// Reference points go through GetCplx with zup true; image points are already complex
			// and are used as given. VLim is double.MaxValue, so TestRad stays close to 1 and the
			// radial test hardly filters.
			List<SphMrkSignature> sign1 = GetSignature(NClose, P1, true);
			List<SphMrkSignature> sign2 = GetSignature(NClose, P2);
			return getCorr(sign1, sign2, RLim, double.MaxValue);
		}

		/// <summary>
		/// Runs TryAlign without the position test and copies each pair into a row: column 0 is the
		/// base index, column 1 the image index. An empty result gives a 0×2 array.
		/// </summary>
		static int[,] getCorr(List<SphMrkSignature> SignMrk , List<SphMrkSignature> ImgMrk, double RLim, double VLim)
		{
			MrkSetCorrespondence corr = TryAlign(SignMrk, ImgMrk, RLim, false, VLim);
			int N = corr.CorrList.Count;
			int[,] res = new int[N,2];
			for (int i = 0; i < N; i++)
			{
				res[i, 0] = corr.CorrList[i].a;
				res[i, 1] = corr.CorrList[i].b;
			}
			return res;
		}

		/// <summary>
		/// Полный цикл для сравнения карт наборов точек
		/// </summary>
		/// <param name="P1">Образцовые центроиды</param>
		/// <param name="P2">Центроиды с картинки</param>
		/// <param name="NClose">Количество ближних точек для каждой</param>
		/// <param name="VLim">Допустимое отклонение лучей зрения</param>
		/// <param name="RLim">Допустимое отклонение положения просматриваемой точки</param>
		/// <returns></returns>
		public static int[,] GetCorr(List<VD3> P1, List<VD3> P2, int NClose, double RLim, double VLim)
		{
			// Both sets are projected with zup true, so they share one convention, and VLim limits
			// the difference in polar angle through TestRad.
			List<SphMrkSignature> sign1 = GetSignature(NClose, P1, true);
			List<SphMrkSignature> sign2 = GetSignature(NClose, P2, true);
			return getCorr(sign1, sign2, RLim, VLim);
		}

		/// <summary>
		/// Draws each signature's index as text on an equirectangular canvas: longitude from the
		/// phase, polar angle from 2·atan of the magnitude, both at π/vsize radians per pixel. With
		/// hsize 720, vsize is 360 and a phase of −π/2 gives column −180, wrapped to 540.
		/// </summary>
		static void SaveSetImg(List<SphMrkSignature> img, string fn, int hsize, Color color)
		{
			int vsize = hsize / 2;
			double step = Math.PI / vsize;
			Bitmap bmp = new Bitmap(hsize, vsize, PixelFormat.Format24bppRgb);
			Graphics g = Graphics.FromImage(bmp);
			Brush b = new SolidBrush(color);
			for (int i = 0; i < img.Count; i++)
			{
				Complex x = img[i].Orig;
				double phi = x.Phase;
				double psi = Math.Atan(x.Magnitude) * 2;
				int h = (int)Math.Round(phi / step) % hsize;
				if (h < 0) h += hsize;
				int v = (int)(psi / step);
				g.DrawString(i.ToString(), new Font(FontFamily.GenericSansSerif, 16), b, h, v);
			}
			bmp.Save(fn, ImageFormat.Png);
			g.Dispose();
			bmp.Dispose();
		}

		/// <summary>
		/// Найти соответствия между двумя наборами сигнатур
		/// Задание на максимум
		/// </summary>
		/// <param name="sbase"></param>
		/// <param name="simg"></param>
		/// <param name="lim"></param>
		/// <returns></returns>
		public static MrkSetCorrespondence TryAlign(List<SphMrkSignature> sbase, List<SphMrkSignature> simg, double lim, bool usepos, double vlim)
		{
			int N1 = sbase.Count;
			int N2 = simg.Count;

			// Radius for TestPos; it only matters when usepos is set.
			double plim = 0.20; // норм


			MrkSetCorrespondence res = new MrkSetCorrespondence(new List<SIID>(), N1, N2 );
			int pc = 0;
			// Each pass adds matches among still-free points, then TestCorr drops inconsistent
			// ones. The loop ends once a pass leaves no more matches than the previous one, or
			// none at all.
			while (true)
			{
				ExpandCorr(sbase, simg, res, usepos, lim, plim, vlim);
				// Triangle-component selection runs only when position is not used.
				int curc = TestCorr(sbase, simg, res, lim, !usepos);
				if (curc <= pc || curc == 0) break;
				pc = curc;
			}

			res.Print();
			return res;
		}

		static double TestPos(Complex pt, double lim)
		{
			// Linear falloff from 1 at zero offset to 0 at lim: with lim 0.2, an offset of 0.1
			// scores 0.5.
			return Math.Max(1 - pt.Magnitude / lim, 0);
		}

		static double TestRad(Complex x1, Complex x2, double vlim)
		{
			double r1 = x1.Magnitude;
			double r2 = x2.Magnitude;

			// For points from GetCplx the magnitude is tan of half the polar angle, so by the
			// tangent subtraction formula rc is tan of half the difference of polar angles.
			// Example: r1 = 1 (90°), r2 = 0 gives rc = 1; with vlim 2 the score is 1 − 1/4 = 0.75.
			double rc = (r1 - r2) / (1 + r1 * r2);
			return Math.Max(0, 1 - rc * rc / vlim / vlim);
		}

		static void ExpandCorr(List<SphMrkSignature> sbase, List<SphMrkSignature> simg, MrkSetCorrespondence corr,
			bool usepos, double lim, double plim, double vlim)
		{
			int N1 = sbase.Count;
			int N2 = simg.Count;
			double[,] vals = new double[N1, N2];
			int[] ref1 = corr.Ref1;
			int[] ref2 = corr.Ref2;

			// Returns 1 for a pair already matched to each other, −1 when either side is matched
			// elsewhere, 0 when both are free; it reads the Ref arrays at call time.
			Func<int, int, int> corridx = (x, y) =>
				(ref1[x] >= 0 || ref2[y] >= 0) ? (ref1[x] == y ? 1 : -1) : 0;

			// Left null when neither test is on, so CmpSets skips the extra factor.
			Func<int, int, double> distidx = null;
			if (usepos || vlim != 0)
			{
				distidx = (x, y) =>
				{
					double val = 1;
					if (usepos) val = TestPos(sbase[x].Orig - simg[y].Orig, plim);
					if (vlim != 0) val *= TestRad(sbase[x].Orig, simg[y].Orig, vlim);
					return val;
				};
			}

			CmpCplxSets cmp = new CmpCplxSets(lim, 1.5, corridx, distidx);
			for (int i = 0; i < N1; i++)
			{
				for (int j = 0; j < N2; j++)
				{
					// Only free pairs and existing pairs are scored; other cells stay 0 and can
					// never be chosen. The cheap position and radial factors run first, so CmpSets
					// is called only when they leave a nonzero value.
					if (!((ref1[i] < 0 && ref2[j] < 0) || ref1[i] == j)) continue;
					double val = 1;
					if (usepos) val = TestPos(sbase[i].Orig - simg[j].Orig, plim);
					if (val != 0 && vlim != 0) val *= TestRad(sbase[i].Orig, simg[j].Orig, vlim);
					if (val != 0) val *= cmp.CmpSets(sbase[i], simg[j]);
					vals[i, j] = val;
				}
			}

			// Greedy assignment: take the highest score among free rows and columns, record it,
			// and repeat until no positive score remains. The loop relies on corr.Add marking bi
			// and bj in these same Ref1/Ref2 arrays; otherwise the same pair would be picked
			// again.
			while (true)
			{
				double best = 0;
				int bi = -1;
				int bj = -1;
				for (int i = 0; i < N1; i++)
				{
					if (ref1[i] >= 0) continue;
					for (int j = 0; j < N2; j++)
					{
						if (ref2[j] < 0 && vals[i, j] > best)
						{
							best = vals[i, j];
							bi = i;
							bj = j;
						}
					}
				}
				if (bi < 0) break;
				corr.Add(bi, bj, best);
				for (int i = 0; i < N1; i++)
				{
					// Weights of all matched base points are refreshed from the score table after
					// every addition.
					if (ref1[i] >= 0) corr.SetWeight(i, vals[i, ref1[i]]);
				}
			}
			corr.SyncWeights();
		}

		internal static double TrgDist(SphTriangle x1, SphTriangle x2, double lim)
		{
			// Scores two triangles by the ratio of their LB values and of their V values. The LB
			// ratio must lie in [2/3, 1.5]; the factor min(1.5 − k1, 1.5·k1 − 1) peaks at 0.5 for
			// k1 = 1 and falls to 0 at both ends. Example: k1 = 1.2, lim = 0.1, d2 = 0.0025 gives
			// 0.75 · 0.3 = 0.225.
			double k1 = x2.LB / x1.LB;
			if (k1 < 2.0 / 3 || k1 > 1.5) return 0; // Большое отклонение по диагонали
			double d2 = Abs2(x2.V / x1.V - 1);
			if( d2 > lim*lim) return 0; // Большое отклонение по фазе
			double val = 1- d2/(lim * lim);
			val *= Math.Min(1.5 - k1, 1.5 * k1 - 1);
			return val;
		}

		static int TestCorr(List<SphMrkSignature> sbase, List<SphMrkSignature> simg, MrkSetCorrespondence corr, 
			double lim, bool setcomp) // Pseudo-hungarian
		{
			int N1 = sbase.Count;
			int N2 = simg.Count;
			int[] ref2 = corr.Ref2;


			double[] weight1 = corr.Weight1;

			bool[] kill1 = new bool[N1];

			List<SphTriangle> trlist = new List<SphTriangle>();
			List<SphTriangle> killtrlist = new List<SphTriangle>();

			for (int i = 0; i < N2; i++)
			{
				SphMrkSignature smg = simg[i];
				int cindex = i;
				// Each image triangle is carried into base indices through Ref2. It is ignored if
				// a vertex is unmatched or the base signature has no such triangle. Triangles with
				// a TrgDist of zero go to killtrlist and the rest to trlist, both stored as base
				// triangles.
				smg.EnumerateTriangles(cindex, (x) =>
				{
					int a1 = ref2[x.A];
					int a2 = ref2[x.B];
					int a3 = ref2[x.C];
					if (a1 < 0 || a2 < 0 || a3 < 0) return;
					SphTriangle xtr;
					if (!sbase[a1].FindTriangle(a1, a2, a3, out xtr)) return;

					double valex = TrgDist(x, xtr, lim);

					if( valex == 0 )
					{
						killtrlist.Add(xtr);
						return;
					}
					trlist.Add(xtr);
					return;
				});
			}

			int[] incl = new int[N1];
			int[] excl = new int[N1];

			// Removes one base point per round until no triangle in killtrlist has all three
			// vertices alive. incl counts a point's live inconsistent triangles and excl its live
			// consistent ones. A point with incl > 0 and excl = 0 is taken at once; otherwise the
			// highest incl/excl ratio wins, with ties going to the lower weight. Each removal
			// kills at least one inconsistent triangle, so the loop ends.
			while (true)
			{
				bool uit = false;
				for (int i = 0; i < N1; i++) { incl[i] = 0; excl[i] = 0; }
				foreach (SphTriangle tx in killtrlist)
				{
					if (kill1[tx.A] || kill1[tx.B] || kill1[tx.C]) continue;
					incl[tx.A]++;
					incl[tx.B]++;
					incl[tx.C]++;
					uit = true;
				}
				if (!uit) break;
				foreach (SphTriangle tx in trlist)
				{
					if (kill1[tx.A] || kill1[tx.B] || kill1[tx.C]) continue;
					excl[tx.A]++;
					excl[tx.B]++;
					excl[tx.C]++;
				}
				int idx = 0;
				double ratb = 0;
				double weig = 0;
				for (int i = 0; i < N1; i++)
				{
					if (incl[i] == 0) continue;
					if (excl[i] == 0)
					{
						idx = i;
						break;
					}
					double rat = (double)incl[i] / excl[i];
					if (rat > ratb || (rat == ratb && weight1[i] < weig))
					{
						ratb = rat;
						weig = weight1[i];
						idx = i;
					}
				}
				kill1[idx] = true;
			}
			if( setcomp ) SelectBestComponent(trlist, kill1, weight1);
			corr.KillCorrs(kill1);

			return corr.CorrList.Count;

		}

		static void SelectBestComponent(List<SphTriangle> trlist, bool[] Kill1, double[] Weight1)
		{
			int N1 = Kill1.Length;
			int N2 = trlist.Count;

			int[] comp = new int[N2];

			// Triangles touching a removed point get −1 and take no part; the others start at
			// label 0.
			for (int i = 0; i < N2; ++i)
			{
				SphTriangle tr = trlist[i];
				if (Kill1[tr.A] || Kill1[tr.B] || Kill1[tr.C])
				{
					comp[i] = -1;
					continue;
				}
			}

			int curComp = 1;
			// Labels triangles so that those sharing an edge, directly or through a chain, end
			// with one label; when two labelled groups meet, every triangle of the second is
			// relabelled to the first.
			for (int i = 0; i < N2; ++i)
			{
				if (comp[i] < 0) continue;
				int comp1 = comp[i];
				if (comp1 == 0) comp[i] = comp1 = curComp++;
				for (int j = i + 1; j < N2; ++j)
				{
					if (comp[j] < 0) continue;
					if (comp[j] == comp1) continue;
					if (HaveCommonEdge(trlist[i], trlist[j]))
					{
						if (comp[j] == 0) comp[j] = comp1;
						else
						{
							int comp2 = comp[j];
							for (int k = 0; k < N2; ++k)
							{
								if (comp[k] == comp2)
									comp[k] = comp1;
							}
						}

					}

				}
			}

			double bestWeight = 0;
			bool[] best = new bool[N1];

			// For each label, collects the base points its triangles cover and sums their weights;
			// the heaviest set is kept, and the first set wins a tie. Resetting the label to 0
			// makes each component counted once.
			for (int i = 0; i < N2; ++i)
			{
				if (comp[i] <= 0) continue;

				int coi = comp[i];

				bool[] mask = new bool[N1];
				for (int j = i; j < N2; ++j)
				{
					if (comp[j] != coi) continue;
					SphTriangle tr = trlist[j];
					mask[tr.A] = mask[tr.B] = mask[tr.C] = true;
				}
				double totWeight = 0;
				for (int j = 0; j < N1; ++j)
					if (mask[j]) totWeight += Weight1[j];
				if (totWeight > bestWeight)
				{
					bestWeight = totWeight;
					best = mask;
				}
				for (int j = 0; j < N2; ++j)
				{
					if (comp[j] == coi) comp[j] = 0;
				}
			}
			// Every base point outside the chosen component is marked for removal; with no
			// surviving triangle, best stays all false and every point is marked.
			for (int i = 0; i < N1; ++i) Kill1[i] = !best[i];
		}

		static bool HaveCommonEdge(SphTriangle tr1, SphTriangle tr2)
		{
			int cx = 0;
			if (tr1.A == tr2.A || tr1.A == tr2.B || tr1.A == tr2.C) cx++;
			if (tr1.B == tr2.A || tr1.B == tr2.B || tr1.B == tr2.C) cx++;
			if (tr1.C == tr2.A || tr1.C == tr2.B || tr1.C == tr2.C) cx++;
			// Two shared vertex indices mean a shared edge.
			return cx >= 2;
		}

		/// <summary>
		/// Перевести вектор из сферических координат в украшенную комплексную
		/// </summary>
		/// <param name="pt"></param>
		/// <param name="zup"></param>
		/// <returns></returns>
		public static Complex GetCplx(VD3 pt, bool zup)
		{
			double d;
			// Stereographic projection: with zup, d = z + |p| and the result is Y/d + i·X/d, so +Z
			// maps to 0 and the magnitude is tan of half the angle from +Z. Example: (1,0,0) gives
			// d = 1 and the value i, whose magnitude is 1 = tan 45°.
			if (zup)
			{
				d = pt.Z + pt.Length();
				return new Complex(pt.Y / d, pt.X / d);
			}
			else
			{
				// Otherwise −Z maps to 0, with X and Y in their usual order.
				d = pt.Length() - pt.Z;
				return new Complex(pt.X / d, pt.Y / d);
			}
		}

		/// <summary>
		/// Квадрат комплексного модуля
		/// </summary>
		/// <param name="z"></param>
		/// <returns></returns>
		internal static double Abs2(Complex z)
		{
			return z.Real * z.Real + z.Imaginary * z.Imaginary;
		}

		/// <summary>
		/// Превратить комплексные точки в сигнатуры
		/// </summary>
		/// <param name="NMax">Количество окружающих точек</param>
		/// <param name="cpt">Комплексные координаты</param>
		/// <returns></returns>
		public static List<SphMrkSignature> GetSignature(int NMax, List<Complex> cpt)
		{
			List<SphMrkSignature> res = new List<SphMrkSignature>();
			int N = cpt.Count;
			int[] id = new int[N];
			for (int i = 0; i < N; i++) id[i] = i;
			foreach( Complex p in cpt )
				{
					Complex pc = Complex.Conjugate(p);
					// Maps every point through a rotation of the sphere that brings p to 0, so the
					// magnitude of rp grows with angular distance from p and rp holds neighbour
					// directions in p's own frame.
					List<Complex> rp = cpt.ConvertAll((x) => (x - p) / (1 + x * pc));
				// p itself sorts first at distance 0, so neighbours are taken from position 1; an
				// exact duplicate of p also has distance 0 and may take position 0 instead. The id
				// array is reused across points and just re-sorted.
				Array.Sort(id, (x, y) => Abs2(rp[x]).CompareTo(Abs2(rp[y])));
				// With one point NN is 0; with NMax or fewer other points, every other point is
				// used.
				int NN = Math.Min(N - 1, NMax);
					Complex[] vx = new Complex[NN];
					int[] ix = new int[NN];

					for (int j = 0; j < NN; j++)
					{
						vx[j] = rp[id[j + 1]];
						ix[j] = id[j + 1];
					};
					SphMrkSignature smg = new SphMrkSignature()
					{
						Orig = p,
						Idx = ix,
						Refs = vx,
						N = NN
					};
					smg.SetMask();
					res.Add(smg);
				}
			return res;
		}

		/// <summary>
		/// Превратить точки в сферических координатах в сигнатуры
		/// </summary>
		/// <param name="NMax"></param>
		/// <param name="cvpts">точки в сферических координатах</param>
		/// <param name="zup">Вверх Z или -Z</param>
		/// <returns></returns>
		public static List<SphMrkSignature> GetSignature( int NMax, List<VD3> cvpts, bool zup )
		{
			List<Complex> cplx = cvpts.ConvertAll((x) => GetCplx(x, zup));
			return GetSignature( NMax, cplx );
		}
	}

	internal class CmpCplxSets
	{
		Complex[] m_matr;
		Complex[] m_sumset;
		double[] m_nset;
		/// <summary>
		/// Flags for neighbours already paired within one CmpSets call; kept between calls and
		/// grown to 5/4 of the needed size.
		/// </summary>
		bool[] m_fcorr1;
		bool[] m_fcorr2;

		/// <summary>
		/// m_dlim and m_rlim hold squared limits.
		/// </summary>
		double m_dlim;
		double m_rlim;
		int m_NAng;

		Func<int, int, int> m_corridx;
		Func<int, int, double> m_distidx;


		internal CmpCplxSets(double dlim, double rlim, Func<int, int, int> _corridx, Func<int, int, double> _distidx)
		{
			m_dlim = dlim * dlim;
			m_rlim = rlim * rlim;
			m_NAng = (int)(Math.PI * 4 / dlim);
			m_sumset = new Complex[m_NAng];
			m_nset = new double[m_NAng];
			m_matr = new Complex[400];
			m_fcorr1 = new bool[20];
			m_fcorr2 = new bool[20];
			m_corridx = _corridx;
			m_distidx = _distidx;
		}

		internal double CmpSets(SphMrkSignature sig1, SphMrkSignature sig2)
		{
			Complex[] v1 = sig1.Refs;
			Complex[] v2 = sig2.Refs;
			int[] id1 = sig1.Idx;
			int[] id2 = sig2.Idx;

			int N1 = v1.Length;
			int N2 = v2.Length;

			Complex khat;
			// GetDist supplies a starting complex factor khat and a count; a zero count ends the
			// comparison with 0.
			int nn = sig1.GetDist(sig2, out khat);
			if (nn == 0) return 0;

			Complex sumval0 = 0;
			Complex sumval2 = 0;
			int sumcnt0 = 0;
			int sumcnt2 = 0;

			// Re-estimates the factor from neighbour ratios. Pairs already matched to each other
			// are averaged if any exist; otherwise it uses free pairs whose ratio times the
			// starting khat lies within 0.2 of 1.
			for( int i=0; i<N1; i++ )
			{
				for( int j=0; j<N2; j++ )
				{
					int idx = m_corridx(id1[i],id2[j]);
					if (idx < 0) continue;

					Complex dif = v1[i] / v2[j];
					if (idx > 0)
					{
						sumval2 += dif;
						sumcnt2++;
					}
					else
					{
						Complex newdif = dif * khat - 1;
						if (newdif.Real * newdif.Real + newdif.Imaginary * newdif.Imaginary < 0.2 * 0.2)
						{
							sumval0 += dif;
							sumcnt0++;
						}
					}
				}
			}
			if (sumcnt0 + sumcnt2 == 0) return 0;

			khat = (sumcnt2 == 0) ? sumval0 / sumcnt0 : sumval2 / sumcnt2;

			if (N1 > m_fcorr1.Length) m_fcorr1 = new bool[N1 * 5 / 4];
			if (N2 > m_fcorr2.Length) m_fcorr2 = new bool[N2 * 5 / 4];


			for (int i = 0; i < N1; i++)
			{
				m_fcorr1[i] = false;
			}

			for (int i = 0; i < N2; i++)
			{
				m_fcorr2[i] = false;
			}

			List<SIID> ll = new List<SIID>();

			// Scores each allowed neighbour pair by how close v2/v1·khat is to 1. With dlim 0.1, a
			// deviation of 0.05 gives 1 − 0.0025/0.01 = 0.75, multiplied by the distidx factor
			// when it is set.
			for (int i = 0; i < N1; i++)
			{
				for (int j = 0; j < N2; j++)
				{
					int idx = m_corridx(id1[i], id2[j]);
					if (idx < 0) continue;

					Complex dif = v2[j] / v1[i] * khat - 1;
					double val = 1 - (dif.Real * dif.Real + dif.Imaginary * dif.Imaginary) / m_dlim;
					if (m_distidx != null) val *= m_distidx(id1[i], id2[j]);
					if (val > 0)
					{
						ll.Add(new SIID() {a=i, b=j, v=val});
					}
				}
			}
			// Greedy one-to-one pairing in descending score; the sum of accepted scores is the
			// similarity.
			ll.Sort((x, y) => y.v.CompareTo(x.v));
			double mval = 0;
			foreach (SIID psii in ll)
			{
				if (m_fcorr1[psii.a]) continue;
				if (m_fcorr2[psii.b]) continue;
				mval += psii.v;
				m_fcorr2[psii.b] = m_fcorr1[psii.a] = true;
			}

			return mval;
		}

		/// <summary>
		/// Augmenting-path bipartite matching: res[u] holds the left vertex matched to right vertex
		/// u, or −1, and used is cleared for each start vertex.
		/// </summary>
		private void GetMatching(int[] matr, 
			int N1, int N2, int k1, int k2, int[] res, bool[] used)
		{
			for (int i = 0; i < N2; ++i)
				res[i] = -1;
			for (int v = 0; v < N1; ++v)
			{
				for (int i = 0; i < N1; ++i) used[i] = false;
				dfs(matr, N1, N2, k1, k2, res, used, v);
			}
		}

		bool dfs(int[] matr,
			int N1, int N2, int k1, int k2,
			int[] res, bool[] used, int v)
		{
			// used stops a search from revisiting a left vertex; a free right vertex, or one whose
			// current partner can be rematched, is taken.
			if (used[v]) return false;
			used[v] = true;
			for (int u = 0; u < N2; ++u)
			{
				int mm = matr[( v * N1 + N2 )];
				if (mm != k1 && mm != k2) continue;
				if (res[u] == v) continue;
				if (res[u] < 0 || dfs(matr, N1, N2, k1, k2, res, used, res[u]))
				{
					res[u] = v;
					return true;
				}
			}
			return false;

		}
	}


}
