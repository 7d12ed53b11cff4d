/*
 * Holds the pairing between nominal marker positions (MBase and MGiven) and markers found in a
 * scan (MFound), each pairing carrying a STATUS. One of the Init methods fills the set: InitByBase
 * uses found markers and the ray deflector's front and back views, InitByDoubleSet uses front,
 * back and base lists, and InitByDual uses paired markers. Then FindBestCorr,
 * SetFoundMarkersByNames or SetFoundMarkers attach found markers and grade them against qual_max.
 * Paired entries share a name and differ by a "^^" suffix, which GetConjugate, SetFalseBase and
 * SetBaseByDual depend on. GetPerm and FindTrans fit a rigid alignment by brute-force permutation.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using VD3 = norlania.lib.math.geom.VD3;

namespace melvania.processing.markers.align
{
	public partial class MarkersCorrSet
	{
		/// <summary>
		/// Transform from base coordinates into the nominal system; InitByDoubleSet and InitByDual
		/// set it to identity.
		/// </summary>
		public norlania.lib.math.geom.Matr Trans;
		public melvania.lib.Interfaces.IRayDeflector Defl;

        /// <summary>
        /// Within the shown code, only InitByDual sets this, to 1.0.
        /// </summary>
        public double ddmax;		// Max.good error for surface markers
        /// <summary>
        /// Found markers whose qual is above this are marked REJECTED, so a lower qual counts as
        /// better.
        /// </summary>
        public double qual_max;    //  max. qual for rect markers   for qual
		public MarkerCorr[] Markers;
		/// <summary>
		/// Every Init method and AppendBy reset this to Markers.Length; the loops index Markers by
		/// it.
		/// </summary>
		public int NMarkers;

		/// <summary>
		/// search for corresponding markers 
		/// </summary>
		/// <param name="pts">			all found markers</param>
		/// <param name="defl">			ray deflector</param>
        /// <param name="astart">      start of envelop</param>
        /// <param name="alen">        length of envelope</param>
		/// <param name="filterOutTop">skip markers near approximate center of rotaion (near top)</param>
        public void InitByBase(norlania.lib.math.geom.MarkerAA[] pts, melvania.lib.Interfaces.IRayDeflector defl, norlania.lib.math.geom.Matr trans, 
            double qmax, int astart, uint alen, 
            bool filterOutTop = false)
		{
			Trans = trans;
			Defl = defl;

			// This is only a loop bound here; it is reset at the end to the number of entries
			// actually kept.
			NMarkers = pts.Length;

			List<MarkerCorr> markers = new List<MarkerCorr>();

            qual_max = qmax;
            for (int i = 0; i < NMarkers; i++)
			{
				VD3 pb = pts[i].Point3D;	// base point
				VD3 innr = trans.Apply(ref pb);	// point in nominal CS
                if (filterOutTop)
                {
                    // Points closer than 100000 to the origin are skipped when filterOutTop is
                    // set.
                    if (innr.Length() < 100000)
                    {
                        melvania.lib.Gen.LogWin.Default.LogMaint.WriteLine("bxx.Length()<MinDist");
                        continue;
                    }
                    // Points within 30 degrees of +Z are skipped (0.866 is cos 30°).
                    if (innr.Z > 0.866 * innr.Length())	// 30 gradus
                    {
                        melvania.lib.Gen.LogWin.Default.LogMaint.WriteLine("bxx.Z > MaxCos * bxx.Length()");
                        continue;
                    }
                }

				MarkerCorr mrc = new MarkerCorr();
				mrc.MBase = new norlania.lib.math.geom.MarkerAA(pts[i]);
				mrc.MGiven = new norlania.lib.math.geom.MarkerAA(pts[i]);
				mrc.MGiven.Point3D = innr;
				mrc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
				
				// With no deflector or an empty envelope, every marker is kept as it is. Otherwise
				// it is kept only if a front or back view falls inside the envelope and does not
				// duplicate an entry already in the list.
				bool bAdd = (defl == null || alen == 0);
				if (defl != null && alen != 0)
				{
					double R, phi, theta;
					norlania.lib.math.MyMath.ToSphere(innr.X, innr.Y, innr.Z, out R, out phi, out theta);
					double llong, ltran, lrefl;
					bool bf_first = defl.BackCalc (
                        true, // front == true
                        phi,
						theta,
						R,	// start distance
						out llong, out ltran, out lrefl);
					double a_llong, a_ltran, a_lrefl;
					bool bf_second = defl.BackCalc (
                        false, // back == false
						phi, 
						theta,
						R,	//start distance
						out a_llong, out a_ltran, out a_lrefl);

					if (bf_first)
                        llong = norlania.lib.math.MyMath.Fraction(llong, astart, 0x10000000);
					if (bf_second)
                        a_llong = norlania.lib.math.MyMath.Fraction(a_llong, astart, 0x10000000);

                    // The uint cast makes values below astart wrap to large numbers, so one
                    // comparison tests astart <= value < astart + alen. For example, with astart =
                    // 100 and alen = 50, a value of 90 gives (uint)(-10), which is huge and fails.
                    if (bf_first && (uint)(norlania.lib.math.MyMath.IRound(llong) - astart) < alen)
					{
                        VD3 pSphFirst = new VD3(llong, ltran, lrefl);
                        mrc.MGiven.PointSph = pSphFirst;
                        bAdd = !MarkerInList(markers, pSphFirst);
					}
                    if (bf_second && (uint)(norlania.lib.math.MyMath.IRound(a_llong) - astart) < alen)
					{
						// bAdd is true here only when the front view was accepted. That entry is
						// stored, and the back view gets a fresh entry named with "^^", which is
						// the pairing GetConjugate expects. If the front view failed, the
						// unsuffixed entry takes the back view instead.
						if (bAdd)
						{	// duplication
							markers.Add(mrc);
							mrc = new MarkerCorr();
							mrc.MBase = new norlania.lib.math.geom.MarkerAA(pts[i]);
							mrc.MGiven = new norlania.lib.math.geom.MarkerAA(pts[i]);
							mrc.MGiven.Point3D = innr;
							mrc.MGiven.Name = mrc.MBase.Name = mrc.MBase.Name + "^^";
						}
						VD3 pSphSecond = new VD3(a_llong, a_ltran, a_lrefl);
						mrc.MGiven.PointSph = pSphSecond;
						mrc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
						bAdd = !MarkerInList(markers, pSphSecond);
					}

					// A marker that fails both views, or whose last view duplicates an existing
					// one, is dropped because it is never added.
					if (!bAdd)
					{
						mrc.status = MarkerCorr.STATUS.STATUS_NOTFOUND;
					}
				}
				if (bAdd)
					markers.Add(mrc);
			}
			this.Markers = markers.ToArray();
			NMarkers = this.Markers.Length;
		}

		/// <summary>
		/// Returns the MGiven objects themselves, so changes made by the caller reach this set.
		/// </summary>
		public norlania.lib.math.geom.MarkerAA[] GetGivenMarkers()
		{
			norlania.lib.math.geom.MarkerAA[] mrks = new norlania.lib.math.geom.MarkerAA[NMarkers];
			for (int i = 0; i < NMarkers; i++)
				mrks[i] = this.Markers[i].MGiven;
			return mrks;
		}

		// ****************************************

		private static bool MarkerInList(List<MarkerCorr> _mlist, VD3 _spg)
		{
			// The threshold is the squared value of 268435456 / 720 (about 372827). 268435456 is
			// the same 0x10000000 used as the wrap modulus above. Only the rounded X and Y
			// differences are compared, and Z is ignored.
			double min_d2 = (268435456.0 / 720) * (268435456.0 / 720);
			foreach (var mrc in _mlist)
			{
				VD3 spt = mrc.MGiven.PointSph;
				double dx = norlania.lib.math.MyMath.IRound(spt.X - _spg.X);
				double dy = norlania.lib.math.MyMath.IRound(spt.Y - _spg.Y);
				if (dx * dx + dy * dy < min_d2)
					return true;
			}
			return false;
		}
		// ==============================================
		public void InitByDoubleSet(
			List<norlania.lib.math.geom.MarkerAA> _base,	// might be null
			List<norlania.lib.math.geom.MarkerAA> _front,
			List<norlania.lib.math.geom.MarkerAA> _back,
			melvania.lib.Interfaces.IRayDeflector _defl)
		{
			Trans = norlania.lib.math.geom.Matr.Identity;
			Defl = _defl;

			List<MarkerCorr> mlist = new List<MarkerCorr>();
            int ncurn = 1;
			foreach (var frm in _front)
			{
				VD3 fpt = frm.Point3D;
				// A negative index means no match within 50000.
				int indx_back = Find3DPt(fpt, _back, 50000);
				int indx_base = (_base == null 
					? -1 
					: Find3DPt(fpt, _base, 50000));
				// && binds tighter than ||. A front marker is accepted if it matches a base
				// marker, or, when no base list is given, if it matches a back marker. When a base
				// list is given but has no match, the marker is skipped even if it has a back
				// match.
				if (indx_back >= 0 && _base == null || indx_base >= 0)
				{
                    VD3 bpt;
					// Without a base match, the base point is the midpoint of the front and back
					// points.
					if (indx_base < 0)
                        bpt = (fpt + _back[indx_back].Point3D) * 0.5;
					else
                        bpt = _base[indx_base].Point3D;
					// Names run M1, M2, … in the order of the accepted front markers.
					string mname = "M" + ncurn++;
					MarkerCorr mc = new MarkerCorr();
                    VD3 spt = GetSpt(bpt, _defl, true);
					mc.MBase = new norlania.lib.math.geom.MarkerAA(mname, 
						norlania.lib.math.geom.MarkerType.Unknown, bpt, spt);
                    VD3 spf = GetSpt(fpt, _defl, true);
					mc.MGiven = new norlania.lib.math.geom.MarkerAA(mname, 
						norlania.lib.math.geom.MarkerType.Unknown, fpt, spf);
					mc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
					mlist.Add(mc);
					if (indx_back >= 0)
					{
						mc = new MarkerCorr();
						mname += "^^";
					}
				}
			}
			this.Markers = mlist.ToArray();
			NMarkers = this.Markers.Length;
		}

        // ==============================================
		public void AppendBy(MarkersCorrSet mset1, string suff)
		{
			// Builds a new array from this set's entries followed by mset1's entries, each of the
			// latter passed through AddSuff with suff.
			int n0 = NMarkers;
			int nnn = mset1.NMarkers;
			NMarkers = n0 + nnn;
			MarkerCorr[] mcn = new MarkerCorr[NMarkers];
			for (int i = 0; i < n0; i++)
				mcn[i] = Markers[i];
			for (int i = 0; i < nnn; i++)
				mcn[n0 + i] = mset1.Markers[i].AddSuff(suff);
			Markers = mcn;
		}
		// *********************************************
		public void FindBestCorr(norlania.lib.math.geom.MarkerAA[] mrk, 
			bool LimitNorm)
		{
			// mflag marks entries that are already taken. NOTFOUND entries start as taken, so they
			// are never matched and are left alone by the final loop.
			bool[] mflag = new bool[NMarkers];
			VD3[] nmrk = new VD3[NMarkers];

			int i;
			for (i = 0; i < NMarkers; i++)
				if (this.Markers[i].status == MarkerCorr.STATUS.STATUS_NOTFOUND)
					mflag[i] = true;
				else
				{
					nmrk[i] = this.Markers[i].MGiven.Point3D.Normalize();
					mflag[i] = false;	//
				}
			int N1 = mrk.Length;
			// Sorts the caller's array in place by ascending qual. For example, [0.3, 0.1, 0.2]
			// becomes [0.1, 0.3, 0.2] after the first pass and [0.1, 0.2, 0.3] after the second.
			for (int i1 = 0; i1 < N1 - 1; i1++)
			{	// sorting by qual
				norlania.lib.math.geom.MarkerAA tt = mrk[i1];
				for (int i2 = i1 + 1; i2 < N1; i2++)
				{
					if (mrk[i2].qual < tt.qual)
					{
						norlania.lib.math.geom.MarkerAA dt = mrk[i2];
						mrk[i2] = tt;
						tt = dt;
					}
				}
				mrk[i1] = tt;
			}

			// The match is greedy. Each found marker, in order of best qual, takes the free entry
			// whose unit direction is nearest, so only directions matter, not distances.
			for (i = 0; i < NMarkers && i < N1; i++)
			{
				VD3 vmr = mrk[i].Point3D;
				VD3 nmr = vmr.Normalize();

				double mindist = Double.MaxValue;
				int m_min = -1;
				for (int m = 0; m < NMarkers; m++)
					if (!mflag[m])
					{
						double d2 = nmrk[m].Dist2(nmr);
						if (d2 < mindist)
						{
							mindist = d2;
							m_min = m;
						}
					}
				if (m_min < 0)
					break;
				this.Markers[m_min].MFound = mrk[i];
				// Normals more than 60° (π/3) off mark the entry BADNORMAL. A qual above qual_max,
				// tested below, overrides this with REJECTED.
				if (LimitNorm)
				{
					if (mrk[i].NormAngle > Math.PI / 3)
					{
						this.Markers[m_min].status = MarkerCorr.STATUS.STATUS_BADNORMAL;
					}
				}
				this.Markers[m_min].SetDist();
				if (mrk[i].qual > this.qual_max)
					this.Markers[m_min].status = MarkerCorr.STATUS.STATUS_REJECTED;

				mflag[m_min] = true;
			}
			//**************************
			for (int m = 0; m < NMarkers; m++)
				if (!mflag[m])
				{
					this.Markers[m].MFound.qual = 1000;
					this.Markers[m].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
				}
		}
		public int NGoodMarkers()
		{   // N of accepted markers
			int res = 0;
			foreach (MarkerCorr mc in this.Markers)
				if (mc.status == MarkerCorr.STATUS.STATUS_ACCEPTED)
					res++;
			return res;
		}

        public void RemoveFarDist() //for rect markers
        {
            foreach (MarkerCorr mc in this.Markers)
                if (mc.status == MarkerCorr.STATUS.STATUS_FARDIST)
                    mc.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
        }

        // for Rect only   sync - after Normal  
        public void SetBadNormals()
		{
			foreach (MarkerCorr mc in this.Markers)
				if (mc.status >= MarkerCorr.STATUS.STATUS_ACCEPTED // ACCEPTED AND BADDIST
					&& mc.MFound.NormAngle > Math.PI / 3)
                {
					mc.status = MarkerCorr.STATUS.STATUS_BADNORMAL;
                }
        }
		//**********************************
		public void SetFoundMarkersByNames(norlania.lib.math.geom.MarkerAA[] mrk)
		{
			// Matches by the first found marker with the same name. Every entry gets a fresh
			// status, overwriting any earlier one.
			for (int i = 0; i < Markers.Length; i++)
			{
				string mname = Markers[i].MBase.Name;
				int k = -1;
				for (int j = 0; j < mrk.Length; j++)
					if (mname == mrk[j].Name)
					{
						k = j;
						break;
					}
				if (k < 0)
				{
					// A Nomarker placeholder at the origin stands in for a name with no match.
					Markers[i].MFound = new norlania.lib.math.geom.MarkerAA(mname, 0, 0, 0, norlania.lib.math.geom.MarkerType.Nomarker);
					Markers[i].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
				}
				else
				{
					Markers[i].MFound = new norlania.lib.math.geom.MarkerAA(mrk[k]);
					Markers[i].SetDist();
					if (mrk[k].qual > this.qual_max)
						Markers[i].status = MarkerCorr.STATUS.STATUS_REJECTED;
					else
						Markers[i].status = MarkerCorr.STATUS.STATUS_ACCEPTED;
				}
			}
			return;
		}
		public void SetFoundMarkers(norlania.lib.math.geom.MarkerAA[] mrk)
		{
			// A length mismatch is only logged. Entries are then paired by index up to the shorter
			// length.
			if (mrk.Length != Markers.Length)
				melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("Error! Wrong length in MarkersCorrSet.SetFoundMarkers");
			for (int j = 0; j < Markers.Length && j < mrk.Length; j++)
			{
				Markers[j].MFound = new norlania.lib.math.geom.MarkerAA(mrk[j]);
				if (mrk[j].Type == norlania.lib.math.geom.MarkerType.Nomarker)
				{
					Markers[j].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
					continue;
				}
				Markers[j].SetDist();
				// Only rectangular markers are tested against qual_max; other types keep their
				// previous status.
				if (mrk[j].Type == norlania.lib.math.geom.MarkerType.Rectangular)
				{
					if (mrk[j].qual > this.qual_max)
						Markers[j].status = MarkerCorr.STATUS.STATUS_REJECTED;
				}
			}
			for (int j = mrk.Length; j < Markers.Length; j++)
			{
				Markers[j].MFound = new norlania.lib.math.geom.MarkerAA(Markers[j].MBase.Name, 0, 0, 0, norlania.lib.math.geom.MarkerType.Nomarker);
				Markers[j].status = MarkerCorr.STATUS.STATUS_NOTFOUND;
			}
		}
		public norlania.lib.math.geom.MarkerAA[] GetFoundMarkers()
		{
			ArrayList mlist = new ArrayList();
			for (int i = 0; i < Markers.Length; i++)
			{
				// Keeps entries whose status is TOONEAR or declared after it. Each kept MFound is
				// renamed in place to its base name.
				if (Markers[i].status >= MarkerCorr.STATUS.STATUS_TOONEAR)
				{
					Markers[i].MFound.Name = Markers[i].MBase.Name;
					mlist.Add(Markers[i].MFound);
				}
			}
			return (norlania.lib.math.geom.MarkerAA[])mlist.ToArray(typeof(norlania.lib.math.geom.MarkerAA));
		}
		// ************ Global fitting  ************************
		static public double GetPerm(int nmrk, VD3 [] pbase, VD3 [] pmrk, 
			int [] perm, out double dx)
		{
			double[,] base_dist = new double[nmrk, nmrk];
			double[,] mrk_dist = new double[nmrk, nmrk];

			int i, j;
			double db, dm;
			// Fills symmetric matrices of pairwise distances for both point sets; the diagonal
			// stays 0.
			for (i = 0; i < nmrk; i++)
				for (j = i + 1; j < nmrk; j++)
				{
					base_dist[j, i] = base_dist[i, j] =
						db = norlania.lib.math.MyMath.pyth(
						pbase[i].X - pbase[j].X,
						pbase[i].Y - pbase[j].Y,
						pbase[i].Z - pbase[j].Z);
					mrk_dist[j, i] = mrk_dist[i, j] =
						dm = norlania.lib.math.MyMath.pyth(
						pmrk[i].X - pmrk[j].X,
						pmrk[i].Y - pmrk[j].Y,
						pmrk[i].Z - pmrk[j].Z);
				}
			int[] p = new int[nmrk];
			double davg = Double.MaxValue;
			dx = 0.0;
			int ind = 0;
			p[ind] = -1;

			// Depth-first enumeration of every permutation in lexicographic order, which costs
			// nmrk! evaluations. p[ind] is advanced, and a value already used at an earlier
			// position is rejected. When all nmrk positions are filled, the permutation is scored
			// and the search backtracks. For nmrk = 3 the order is 012, 021, 102, 120, 201, 210.
			for (;;)
			{
				p[ind]++;
				if (p[ind] == nmrk)
				{
					ind--;
					if (ind < 0)
					{
						break;
					}
					continue;
				}
				bool check = true;
				for (i = 0; i < ind; i++)
					if (p[i] == p[ind])
					{
						check = false;
						break;
					}
				if (check)
				{
					ind++;
					if (ind < nmrk)
						p[ind] = -1;
					else
					{
						double xx = 0;
						double xdx = 0;

						for (i = 1; i < nmrk; i++)
						{
							for (j = 0; j < i; j++)
							{
								// The score is the sum of squared differences between the base
								// distances and the permuted marker distances. dx keeps the signed
								// sum for the best permutation, and on ties the earlier
								// permutation wins.
								xx += norlania.lib.math.MyMath.sqr(
									base_dist[i, j] - mrk_dist[p[i], p[j]]);
								xdx += base_dist[i, j] - mrk_dist[p[i], p[j]];
							}
						}
						if (xx < davg)
						{
							davg = xx;
							dx = xdx;
							for (i = 0; i < nmrk; i++)
								perm[i] = p[i];
						}
						ind--;
					}
				}
			}
			// Returns the smallest score, with perm filled with the permutation that gave it.
			return davg;
		}

		static public norlania.lib.math.geom.Matr FindTrans(VD3[] pts0, VD3[] pts, int[] perm, 
			out double DMax, out double DAvg)
		{
			int N = pts.Length;
			VD3[] pts0perm = new VD3[N];
			for (int i = 0; i < N; i++)
				pts0perm[i] = pts0[perm[i]];
			//IN BASE
			norlania.lib.math.geom.Matr M = MarkersAlign.DoAlign(pts, pts0perm, true);

			double dmax = 0;
			double davg = 0;
			// Applies M to each reordered pts0 point and compares it with pts. DMax is the largest
			// miss and DAvg is the RMS miss; with N = 0, DAvg is the square root of 0/0, which is
			// NaN.
			for (int i = 0; i < N; i++)
			{
				VD3 p = M.Apply(ref pts0perm[i]);
				double d2 = p.Dist2(pts[i]);
				dmax = Math.Max(dmax, d2);
				davg += d2;
			}
			DMax = Math.Sqrt(dmax);
			DAvg = Math.Sqrt(davg / N);
			return M;
		}
		// *********************
		public static melvania.processing.markers.Markers GetMarkersByMarkersCorrSet(MarkersCorrSet mset,
					norlania.lib.math.geom.ScanRect ucs)
		{
			melvania.processing.markers.Markers mrk = new melvania.processing.markers.Markers();
			int n = mset.NMarkers;
			MarkerCorr[] mks = mset.Markers;
			for (int i = 0; i < n; i++)
			{
				// Only ACCEPTED entries are exported. Each one's spherical X and Y are rounded and
				// mapped to 2D through ucs.
				if (mks[i].status == MarkerCorr.STATUS.STATUS_ACCEPTED)
				{
					VD3 sp = mks[i].MFound.PointSph;
					int x, y;
					ucs.GetXYUnit(norlania.lib.math.MyMath.IRound(sp.X),
						norlania.lib.math.MyMath.IRound(sp.Y), out x, out y);
					// A non-null lookup by base name is treated as a name already present, and
					// that later entry is skipped.
					if (mrk[mks[i].MBase.Name] != null)
					{
						melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("*** Duplicated Name: {0}", mks[i].MBase.Name);
						continue;
					}
					melvania.processing.markers.Marker m = new melvania.processing.markers.Marker(mks[i].MFound);
					m.Pt2D = new System.Drawing.Point(x, y);
					mrk.AddMarker(m);
				}
			}
			return mrk;
		}

		public void SetBaseByDual()
		{
			// Assumes the pairs sit at indices (0, 1), (2, 3), … as InitByDual builds them. Both
			// base points get the midpoint of the pair's MGiven points.
			for (int i = 0; i < NMarkers; i += 2)
			{
				VD3 p1 = (Markers[i].MGiven.Point3D + Markers[i + 1].MGiven.Point3D) * 0.5;
				Markers[i].MBase.Point3D = Markers[i + 1].MBase.Point3D = p1;
			}
		}

		public void InitByDual(norlania.lib.math.geom.MarkerAA[,] mcomb, melvania.lib.Interfaces.IRayDeflector defl)
		{
			Trans = norlania.lib.math.geom.Matr.Identity;
			Defl = defl;

			ddmax = 1.0;
			qual_max = 0.4;
			int n = 0;
			// The first pass counts rows where both columns are non-null, so the array can be
			// sized at two entries per such row.
			int Nmrk = mcomb.GetLength(0);
			int i, j;
			for (i = 0; i < Nmrk; i++)
				if (mcomb[i, 0] != null && mcomb[i, 1] != null)
					n += 2;
			this.NMarkers = n;
			this.Markers = new MarkerCorr[n];
			n = 0;
			for (i = 0; i < Nmrk; i++)
				if (mcomb[i, 0] != null && mcomb[i, 1] != null)
				{
					// Renames the caller's second marker before it is copied, so the second entry
					// carries the "^^" name that GetConjugate looks up.
					mcomb[i, 1].Name = mcomb[i, 0].Name + "^^";
					MarkerCorr m = new MarkerCorr();
					m.MBase = new norlania.lib.math.geom.MarkerAA(mcomb[i, 0]);
					m.MGiven = new norlania.lib.math.geom.MarkerAA(mcomb[i, 0]);
					m.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
					this.Markers[n++] = m;
					m = new MarkerCorr();
					m.MBase = new norlania.lib.math.geom.MarkerAA(mcomb[i, 1]);
					m.MGiven = new norlania.lib.math.geom.MarkerAA(mcomb[i, 1]);
					m.status = MarkerCorr.STATUS.STATUS_ACCEPTED;
					this.Markers[n++] = m;
				}
		}
		public MarkerCorr GetConjugate(MarkerCorr mc, out bool bFirst)
		{
			string name = mc.MBase.Name;
			bFirst = true;
			// A "^^" name maps to its unsuffixed partner with bFirst = false, and any other name
			// maps to name + "^^" with bFirst = true. The result is null when no partner exists.
			if (name.EndsWith("^^"))
			{
				name = name.Substring(0, name.Length - 2);
				bFirst = false;
			}
			else
				name = name + "^^";
			int Nmkr = NMarkers;
			for (int i = 0; i < Nmkr; i++)
				if (Markers[i].MBase.Name == name)
					return Markers[i];
			return null;
		}
		public void SetFalseBase()
		{
			foreach(MarkerCorr mc in Markers)
			{
				bool bFirst;
				MarkerCorr mc1 = GetConjugate(mc, out bFirst);
				if (mc1 != null)
					if (bFirst)
					{
						VD3 p1 = mc.MFound.Point3D;
						VD3 p2 = mc1.MFound.Point3D;
						p1 = (p1 + p2) * 0.5;
						mc.MGiven.Point3D = p1;
						mc1.MGiven.Point3D = p1;
						mc.MBase.Point3D = p1;
						mc1.MBase.Point3D = p1;
					}
			}
		}
	}
}
