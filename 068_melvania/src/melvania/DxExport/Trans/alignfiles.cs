/*
 * Registers several scans into one frame using the markers they share. Splitting marker names at
 * '$' into scan name and marker id gives one MarkedFile per scan, with the base scan first.
 * DoAlign places scans one at a time against those already placed, then re-fits each scan against
 * all the others for 20 rounds. The per-scan transforms can then be saved, returned or checked by
 * the report methods.
 */
using System;
using System.Collections;
using System.IO;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using melvania.processing.markers;
using melvania.processing.markers.io;

namespace melvania.DxExport.Trans {
	/// <summary>
	/// Summary description for AlignFiles.
	/// </summary>
	public class AlignFiles {
		private string[]	Names;
		private MarkedFile[]	Files;
		private int			NFiles;
		/// <summary>
		/// Collects the text before the first '$' of each marker name, in first-seen order and
		/// without duplicates. Names with no '$', or that start with it, are skipped; e.g.
		/// 'scanA$m1' gives 'scanA'.
		/// </summary>
		private string[] FindNames(Markers _m) {
			ArrayList A = new ArrayList();
			string[]	N = _m.Names;
			foreach(string S in N) {
				int spos = S.IndexOf('$');
				if(spos <= 0) continue;
				string S1 = S.Substring(0, spos);
				if(A.Contains(S1)) continue;
				A.Add(S1);
			}
			return((string[])A.ToArray(typeof(string)));
		}
		public AlignFiles(Markers _m, string _sBase) {
			Names  = FindNames(_m);
			NFiles = Names.Length;
			int i = 0;
			// If the base name is not found, i ends at NFiles and nothing is swapped; if it is
			// found, it is swapped into slot 0.
			for(i = 0; i < NFiles; i++) if(Names[i] == _sBase) break;
			if(i != 0 && i < NFiles) {
				string S = Names[0];
				Names[0] = Names[i];
				Names[i] = S;
			}
			Files  = new MarkedFile[NFiles];
			for(i = 0; i < NFiles; i++) Files[i] = new MarkedFile(_m, Names[i]);
		}
		/// <summary>
		/// Moves entry i to the end and slides later entries one slot left: [A,B,C,D] with Shift(1)
		/// becomes [A,C,D,B].
		/// </summary>
		private void Shift(int i) {
			if(i >= NFiles - 1) return;
			string M = Names[i + 1];
			MarkedFile P = Files[i + 1];
			Names[i + 1] = Names[i];
			Files[i + 1] = Files[i];
			Names[i    ] = M;
			Files[i    ] = P;
			Shift(++i);
		}

		public void DoAlign() {
			for(int i = 1; i < NFiles; i++) {
				for(int j = i; ; ) {
					bool first = true;
					bool retry = false;
					// Pairs come from markers that scan i shares with any scan already placed,
					// weighted by the product of both marker weights.
					while(true) {
						Aligner A = new Aligner();
						Hashtable H1 = Files[i].h_Markers;
						bool fEmpty = true;
						for(int j1 = 0; j1 < i; j1++) {
							Hashtable H0 = Files[j1].h_Markers;
							foreach(string s in H1.Keys) if(H0.ContainsKey(s)) {
								A.AddPair(ref ((TMarker)H0[s]).Global, ref ((TMarker)H1[s]).Global,
								   ((TMarker)H0[s]).W * ((TMarker)H1[s]).W);
								fEmpty = false;
							}
						}
						// Without shared markers, the scan is moved to the end and the next one is
						// tried; once all remaining scans have been tried, position i is left as
						// it is.
						if(fEmpty) {
							if(j >= NFiles - 1) break;
							Shift(i);
							j++;
							retry = true;
							break;
						}
						// The first pass fits with full frames and the second refines with the
						// small-angle fit; each result is applied to the scan before the next
						// pass.
						norlania.lib.math.geom.Matr XF = A.GetTransform(first);
						Files[i].ApplyMatr(XF);
						if(!first) break;
						first = false;
					}
					if(!retry) break;
				}
			}
			// shift
			for(int i = 0; i < 20; i++) {
				for(int j = 0; j < NFiles; j++) {
					Hashtable H1 = Files[j].h_Markers;
					// fEmpty turns true once any shared marker is found, so a scan is re-fitted
					// only when it has pairs. Scans updated earlier in a round are seen by the
					// scans after them.
					bool fEmpty = false;
					Aligner A = new Aligner();
					for(int j1 = 0; j1 < NFiles; j1++) if(j != j1) {
						Hashtable H0 = Files[j1].h_Markers;
						foreach(string s in H1.Keys) {
							if(H0.ContainsKey(s))
							    A.AddPair(ref ((TMarker)H0[s]).Global, ref ((TMarker)H1[s]).Global,
							       ((TMarker)H0[s]).W * ((TMarker)H1[s]).W);
							if(H0.ContainsKey(s)) fEmpty = true;
						}
					}
					if(fEmpty) {
						norlania.lib.math.geom.Matr XF = A.GetTransform(false);
						double S = Files[j].ApplyMatr(XF);
						LogWin.Default.LogEx.WriteLine("For scan {0}: shift={1:F0}", Names[j], S);
					}
				}
			}
		}

		/// <summary>
		/// Writes the 16 entries row by row on one line, separated by spaces and with six decimals,
		/// replacing any existing file.
		/// </summary>
		public static void SaveMatr(Matr mat, string fn) {
			Stream Str = System.IO.File.Open(fn, System.IO.FileMode.Create);
			StreamWriter St = new StreamWriter(Str);
			double[,] D = mat.ToDouble();
			string s0 = "";
			for(int i = 0; i < 4; i++) {
				for(int j = 0; j < 4; j++) {
					if(s0 != "") s0 += " ";
					s0 += InvDouble.toString(D[i, j], "F6");
				}
			}
			St.WriteLine(s0);
			St.Close();
		}
		public void SaveMatr() {
			for(int i = 0; i < NFiles; i++)
				SaveMatr(Files[i].Trans, Names[i] + ".tra");
		}

		public Hashtable Result() {
			Hashtable h = new Hashtable();
			for(int i = 0; i < NFiles; i++) {
				h.Add(Names[i], Files[i].Trans);
			}
			return(h);
		}

		public string PrintSphMarkers() {
			// unique markers
			ArrayList A = new ArrayList();
			int i;
			for(i = 0; i < NFiles; i++) {
				foreach(string s in Files[i].h_Markers.Keys)
					if(!A.Contains(s)) A.Add(s);
			}
			double MaxErr = 0, AvErr = 0;
			int nPoints = 0;
			foreach(string s in A) {
				VD3 avg;
				double d;
				// Each pair of scans holding the marker compares its unit directions: the chord d
				// between them gives the angle 2·asin(d/2), e.g. d = 1 gives 60°. With no pairs at
				// all, the average is NaN.
				for(int j = 1; j < NFiles; j++) {
					if(!Files[j].h_Markers.ContainsKey(s)) continue;
					for(int k = 0; k < j; k++) {
						if(!Files[k].h_Markers.ContainsKey(s)) continue;
						avg = ((TMarker)Files[k].h_Markers[s]).Global.Normalize() - ((TMarker)Files[j].h_Markers[s]).Global.Normalize();
						d = avg.Length();
						d = 2 * Math.Asin(d / 2);
						MaxErr = Math.Max(MaxErr, d);
						AvErr += d * d;
						nPoints++;
					}
				}
			}
			double q = 0.0002908882086657216;
			return String.Format("Max Error: {0:F2} arcmin, Average Error: {1:F2} arcmin", MaxErr/q, Math.Sqrt(AvErr/(double)nPoints)/q);
		}

		public void PrintMarkers() {
			// unique markers
			ArrayList A = new ArrayList();
			int i;
			for(i = 0; i < NFiles; i++) {
				foreach(string s in Files[i].h_Markers.Keys)
					if(!A.Contains(s)) A.Add(s);
			}
			A.Sort();
			LogWin.Default.LogEx.WriteLine("For_marker: X Y Z ; d(ctr) err_dist(un) err_perp(un) ; err_rel(ppm) err_ang(arcmin) ; sin_ang err_rh(ppm) err_rv(ppm)");
			foreach(string s in A) {
				VD3 Avg = new VD3(0, 0, 0);
				int nG = 0;
				for(i = 0; i < NFiles; i++) {
					if(!Files[i].h_Markers.ContainsKey(s)) continue;
					Avg += ((TMarker)Files[i].h_Markers[s]).Global;
					nG ++;
				}
				Avg /= nG;
				LogWin.Default.LogEx.WriteLine("{0}:     ({1:F0},{2:F0},{3:F0})", s, Avg.X, Avg.Y, Avg.Z);
				for(i = 0; i < NFiles; i++) {
					if(!Files[i].h_Markers.ContainsKey(s)) continue;
					VD3 A0 = Files[i].Ctr;
					VD3 up0 = Files[i].Top;
					VD3 A2 = ((TMarker)Files[i].h_Markers[s]).Global;
					// A3 is the deviation from the average and A4 the unit ray from the scan's Ctr
					// to the marker. dp and dv split A3 along and across that ray; d1 and d2
					// project it onto A4 × Top and onto Top with its ray part removed.
					VD3 A3 = A2 - Avg;
					VD3 A4 = A2 - A0;
					double d = A4.Length();
					A4 /= d;
					VD3 A5 = new VD3(A4.Y * up0.Z - A4.Z * up0.Y, A4.Z * up0.X - A4.X * up0.Z, A4.X * up0.Y - A4.Y * up0.X);
					VD3 up = A5.Normalize();
					double wp = up0.X * A4.X + up0.Y * A4.Y + up0.Z * A4.Z;
					VD3 up1 = new VD3(up0.X - A4.X * wp, up0.Y - A4.Y * wp, up0.Z - A4.Z * wp);
					up1 = up1.Normalize();
					double d0 = A3.Length(), dp, dv;
					dp = A3.X * A4.X + A3.Y * A4.Y + A3.Z * A4.Z;
					dv = Math.Sqrt(d0 * d0 - dp * dp);
					double d1, d2;
					d1 = A3.X * up.X + A3.Y * up.Y + A3.Z * up.Z;
					d2 = A3.X * up1.X + A3.Y * up1.Y + A3.Z * up1.Z;
					// Format index 12 (wp) is printed before 10 and 11, matching the sin_ang
					// column order in the header.
					LogWin.Default.LogEx.WriteLine("{0}/{1}: {2:F0} {3:F0} {4:F0} ; {5:F0} {6:F0} {7:F0} ; {8:F0} {9:F3} ; {12:F4} {10:F0} {11:F0}", Files[i].Name, s,
					   A2.X, A2.Y, A2.Z, d0, dp, dv, d0/d*1e6, dv/d * 10800 / Math.PI, d1/d*1e6, d2/d*1e6, wp);
				}
				LogWin.Default.LogEx.WriteLine("");
			}
		}
	}
}
