/*
 * Registers several scans into one coordinate frame through named markers they share, where each
 * name is the scan name, a '$', then the marker name. AlignFiles groups markers per scan into
 * MarkedFile objects with the base scan first. DoAlign places each later scan against already
 * placed ones using a weighted rigid transform from Aligner, then runs 20 passes that realign
 * every scan against all the others. Applied matrices accumulate in MarkedFile.Trans and are
 * re-applied to the original marker points. Transform.FindTrans drives this, logs residuals,
 * optionally writes .tra files, and returns scan name to matrix.
 */
using System;
using System.Collections;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using melvania.processing.markers;
using melvania.processing.markers.align;

namespace melvania.DxExport.Trans
{
	// A fixed global point
	public class TMarker
	{
		public string Name; // names are constructed of two parts: filename+"$"+actual_name
		public VD3 Local; // The original point, as found in file
		public VD3 Global; // The corresponding global point in the total model
		public double W = 1; // point weight

		public TMarker(string name, VD3 local) {
			Name = name;
			Local = local;
			Global = local;
		}

		/// <summary>
		/// Global is rebuilt from the untouched Local point rather than from the previous Global,
		/// so passing the accumulated transform gives the current position without compounding; the
		/// result is how far the point moved.
		/// </summary>
		public double ApplyMatr(Matr m) {
			VD3 oldP = Global;
			Global = Local;
			Global = m.Apply(ref Global);
			oldP -= Global;
			return oldP.Length();
		}
	}
	
	public class MarkedFile
	{
		public string Name;
		public Matr Trans;
		public Hashtable h_Markers;
		public VD3 Top;
		public VD3 Ctr {
			get {return Trans.Displacement;}
		}

		public MarkedFile(Markers _m, string fn)
		{
			Trans = Matr.Identity;
			Top = new VD3(0, 1, 0);
			Name = fn;
			h_Markers = new Hashtable();
			// Only names whose prefix before '$' equals fn are kept, keyed by the part after '$';
			// an exception, such as a duplicate key, is logged and ends reading of the remaining
			// names.
			try
			{
				foreach (string line in _m.Names)
				{
					int i;
					string n0, n1;
					VD3 pt;
					i = line.IndexOf('$');
					if (i <= 0) continue;
					n0 = line.Substring(0, i);
					if (n0 != fn) continue;
					pt = GetMarkerPoint(_m, line, out n1);
					h_Markers.Add(n1, new TMarker(n1, pt));
				}
			}
			catch (Exception ex)
			{
				LogWin.TraceError(ex);
			}
		}

		private static VD3 GetMarkerPoint(Markers _m, string line, out string name)
		{
			Marker m = _m[line];
			name = line.Substring(line.IndexOf('$') + 1);
			return new VD3(m.Pt3D.X, m.Pt3D.Y, m.Pt3D.Z);
		}

		public double ApplyMatr(Matr m) {
			// The step matrix is folded into the accumulated Trans, and each marker is rebuilt
			// from Local with that total; the largest marker move is returned, and the refinement
			// loop logs it as the shift.
			Trans *= m;
			Top = m.ApplyToVector(ref Top);
			double maxDif = 0;
			foreach(TMarker tm in h_Markers.Values)	{
				double d = tm.ApplyMatr(Trans);
				maxDif = Math.Max(maxDif, d);
			}
			return maxDif;
		}
	}

	// Find transformation
	public class Aligner
	{
		private ArrayList Points;
		private int NPoints;
		private double[,] XM;
		
		public Aligner()
		{
			Points = new ArrayList();
		}

		public void AddPair(ref VD3 fix, ref VD3 mov, double W)
		{
			VecPair p = new VecPair();
			p.fix = fix;
			p.mov = mov;
			p.W = W;
			Points.Add(p);
		}

		private static double Coord(ref VD3 v, int c)
		{
			switch (c)
			{
				case 0: return (v.X);
				case 1: return (v.Y);
				case 2: return (v.Z);
			}
			return (0);
		}

		public Matr GetTransform(bool qfirst)
		{
			// Both point sets are reduced to weighted centroids and recentered in place, so the
			// rotation is solved about the origin; the centroids return as translations at the
			// end.
			int NPoints = this.NPoints = Points.Count;
			VD3 cfix = new VD3(0, 0, 0), cmov = new VD3(0, 0, 0);
			double W = 0;
			for (int i = 0; i < NPoints; i ++)
			{
				VecPair p = (VecPair)Points[i];
				cfix += p.fix * p.W;
				cmov += p.mov * p.W;
				W += p.W;
			}
			cfix /= W;
			cmov /= W;
			for (int i = 0; i < NPoints; i ++)
			{
				VecPair p = (VecPair)Points[i];
				p.fix -= cfix; p.mov -= cmov;
				Points[i] = p;
			}
			Matr r = Matr.Identity;
			XM = new double[3, 6];
			// Coarse mode builds an orthonormal frame per point set. GetAvPoint regresses every
			// coordinate on fixed axis c, rows are sorted by weighted spread so the
			// best-determined axis is orthonormalized first, and QOrt turns columns 0-2 and 3-5
			// into two frames. Their product m[a,b] = Σr XM[r,3+a]·XM[r,b] relates the moving
			// frame to the fixed one.
			if (qfirst)
			{
				double[] a = new double[3];
				for (int i = 0; i < 3; i ++)
					a[i] = GetAvPoint(i);
				if (a[0] < a[1]) Xch(0, 1, ref a[0], ref a[1]);
				if (a[0] < a[2]) Xch(0, 2, ref a[0], ref a[2]);
				if (a[1] < a[2]) Xch(1, 2, ref a[1], ref a[2]);
				QOrt(0);
				QOrt(3);
				double[,] m = new double[4, 4];
				m[0, 0] = XM[0, 0]*XM[0, 3] + XM[1, 0]*XM[1, 3] + XM[2, 0]*XM[2, 3];
				m[0, 1] = XM[0, 1]*XM[0, 3] + XM[1, 1]*XM[1, 3] + XM[2, 1]*XM[2, 3];
				m[0, 2] = XM[0, 2]*XM[0, 3] + XM[1, 2]*XM[1, 3] + XM[2, 2]*XM[2, 3];
				m[1, 0] = XM[0, 0]*XM[0, 4] + XM[1, 0]*XM[1, 4] + XM[2, 0]*XM[2, 4];
				m[1, 1] = XM[0, 1]*XM[0, 4] + XM[1, 1]*XM[1, 4] + XM[2, 1]*XM[2, 4];
				m[1, 2] = XM[0, 2]*XM[0, 4] + XM[1, 2]*XM[1, 4] + XM[2, 2]*XM[2, 4];
				m[2, 0] = XM[0, 0]*XM[0, 5] + XM[1, 0]*XM[1, 5] + XM[2, 0]*XM[2, 5];
				m[2, 1] = XM[0, 1]*XM[0, 5] + XM[1, 1]*XM[1, 5] + XM[2, 1]*XM[2, 5];
				m[2, 2] = XM[0, 2]*XM[0, 5] + XM[1, 2]*XM[1, 5] + XM[2, 2]*XM[2, 5];
				m[3, 3] = 1;
				r = new Matr(m);
			}
			else
			{
				// Fine mode treats the remaining rotation as small: the weighted sum of fix×mov
				// over the weighted sum of fix·mov approximates axis times angle, e.g. one pair
				// fix=(1,0,0), mov=(1,0.01,0) gives cf3=0.01; identity plus this skew matrix is
				// then re-orthonormalized by QOrt.
				double cf1 = 0, cf2 = 0, cf3 = 0, s1 = 0;
				for (int i = 0; i < NPoints; i ++)
				{
					VecPair p = (VecPair)Points[i];
					VD3 v0 = p.fix, v1 = p.mov;
					double a = (v0.X*v1.X + v0.Y*v1.Y + v0.Z*v1.Z)*p.W;
					double a1 = (v0.Y*v1.Z - v0.Z*v1.Y)*p.W;
					double b1 = (v0.Z*v1.X - v0.X*v1.Z)*p.W;
					double c1 = (v0.X*v1.Y - v0.Y*v1.X)*p.W;
					cf1 += a1;
					cf2 += b1;
					cf3 += c1;
					s1 += a;
				}
				cf1 /= s1;
				cf2 /= s1;
				cf3 /= s1;
				XM[0, 0] = 1;
				XM[0, 1] = -cf3;
				XM[0, 2] = cf2;
				XM[1, 0] = cf3;
				XM[1, 1] = 1;
				XM[1, 2] = -cf1;
				XM[2, 0] = -cf2;
				XM[2, 1] = cf1;
				XM[2, 2] = 1;
				QOrt(0);
				double[,] m = new double[4, 4];
				m[0, 0] = XM[0, 0];
				m[0, 1] = XM[0, 1];
				m[0, 2] = XM[0, 2];
				m[1, 0] = XM[1, 0];
				m[1, 1] = XM[1, 1];
				m[1, 2] = XM[1, 2];
				m[2, 0] = XM[2, 0];
				m[2, 1] = XM[2, 1];
				m[2, 2] = XM[2, 2];
				m[3, 3] = 1;
				r = new Matr(m);
			}
			// The result combines the centroid shifts -cmov and +cfix with the rotation r,
			// multiplied in that order.
			Matr t1 = Matr.Translation(-cmov.X, -cmov.Y, -cmov.Z), t2 = Matr.Translation(cfix.X, cfix.Y, cfix.Z);
			t1 *= r;
			t1 *= t2;
			return t1;
		}

		/// <summary>
		/// Fills XM row c with weighted least-squares slopes of each fixed (columns 0-2) and moving
		/// (columns 3-5) coordinate against fixed coordinate c, and returns the weighted sum of
		/// squares used as divisor.
		/// </summary>
		private double GetAvPoint(int c)
		{
			double v2 = 0;
			int i;
			for (i = 0; i < 6; i ++)
				XM[c, i] = 0;
			for (i = 0; i < NPoints; i ++)
			{
				VecPair p = (VecPair)Points[i];
				VD3 v0 = p.fix, v1 = p.mov;
				double q = Coord(ref v0, c);
				for (int j = 0; j < 3; j ++)
				{
					XM[c, j] += q * Coord(ref v0, j) * p.W;
					XM[c, 3 + j] += q * Coord(ref v1, j) * p.W;
				}
				v2 += q*q*p.W;
			}
			for (i = 0; i < 6; i ++)
				XM[c, i] /= v2;
			return (v2);
		}

		/// <summary>
		/// Gram-Schmidt on rows 0 and 1 of the three columns starting at k: row 1 loses its
		/// projection on row 0, both are normalized, and row 2 becomes their cross product.
		/// </summary>
		private void QOrt(int k)
		{
			int i, j;
			for (i = 0; i < 2; i ++)
			{
				for (j = 0; j < i; j ++)
				{
					double s = XM[i, k] * XM[j, k] + XM[i, k + 1] * XM[j, k + 1] +
						XM[i, k + 2] * XM[j, k + 2];
					for (int k0 = 0; k0 < 3; k0 ++)
						XM[i, k + k0] -= s * XM[j, k + k0];
				}
				double w = Math.Sqrt(XM[i, k] * XM[i, k] + XM[i, k + 1] * XM[i, k + 1] +
					XM[i, k + 2] * XM[i, k + 2]);
				XM[i, k] /= w;
				XM[i, k + 1] /= w;
				XM[i, k + 2] /= w;
			}
			XM[2, k] = XM[0, k + 1] * XM[1, k + 2] - XM[0, k + 2] * XM[1, k + 1];
			XM[2, k + 1] = XM[0, k + 2] * XM[1, k] - XM[0, k] * XM[1, k + 2];
			XM[2, k + 2] = XM[0, k] * XM[1, k + 1] - XM[0, k + 1] * XM[1, k];
		}

		private void Xch(int a, int b, ref double a1, ref double a2)
		{
			double v = a1; a1 = a2; a2 = v;
			for (int k = 0; k < 6; k ++)
			{
				v = XM[a, k]; XM[a, k] = XM[b, k]; XM[b, k] = v;
			}
		}
	}


	// Aggregate for 3D-transform from chains
	public class AlignFiles
	{
		private string[] Names; // Names of files, used as file Ids,
		//  only files with markers are added.
		MarkedFile[] Files;
		int NFiles;


		private string[] FindNames(Markers _m)
/* Finds all prefixes of point names before "$" */
		{
			// Prefixes are kept in first-seen order without duplicates; names lacking '$' or
			// starting with it are skipped.
			ArrayList a = new ArrayList();
			string[] names = _m.Names;
			foreach (string name in names)
			{
				int i = name.IndexOf('$');
				if (i <= 0) continue;
				string s = name.Substring(0, i);
				if (!a.Contains(s))
					a.Add(s);
			}
			return (string[])a.ToArray(typeof(string));
		}

		public AlignFiles(Markers _m, string _sBase)
		{
			Names = FindNames(_m);
			NFiles = Names.Length;
			int i;
			// The base scan is swapped to index 0; if it is not found, the first prefix acts as
			// base.
			for (i = 0; i < NFiles; i ++)
				if (Names[i] == _sBase) break;
			if (i != 0 && i < NFiles)
			{
				string s = Names[0];
				Names[0] = Names[i];
				Names[i] = s;
			}
			Files = new MarkedFile[NFiles];
			for (i = 0; i < NFiles; i ++)
				Files[i] = new MarkedFile(_m, Names[i]);
		}
		
		private void Shift(int i)
/* Moves the element at position "i" forward if possible */
		{
			// Moves the element at i to the end by repeated swaps, e.g. A,B,C,D with i=1 becomes
			// A,C,D,B.
			if (i >= NFiles - 1) return;
			string name1 = Names[i + 1];
			MarkedFile f1 = Files[i + 1];
			Names[i + 1] = Names[i];
			Files[i + 1] = Files[i];
			Names[i] = name1;
			Files[i] = f1;
			Shift(i + 1);
		}

		public void DoAlign()
		{
			// Scan i is placed using the markers it shares with scans 0..i-1. With none, it is
			// moved to the end and the next candidate is tried; j counts the attempts so the
			// search stops once every remaining scan was tried. A placed scan gets a coarse
			// transform first, then one fine pass on its moved markers.
			for (int i = 1; i < NFiles; i ++)
			{
				int j = i;
				bool q = true;
				while (true)
				{
					Aligner a = new Aligner();
					Hashtable mi = Files[i].h_Markers;
					bool qEmpt = true;
					for (int k = 0; k < i; k ++)
					{
						Hashtable mk = Files[k].h_Markers;
						foreach (string name in mi.Keys)
							if (mk.ContainsKey(name))
							{
								// The pair weight is the product of the two marker weights, and
								// the current global positions are used.
								a.AddPair(ref ((TMarker)mk[name]).Global, ref ((TMarker)mi[name]).Global,
									((TMarker)mk[name]).W*((TMarker)mi[name]).W);
								qEmpt = false;
							}
					}
					if (qEmpt)
					{
						if (j >= NFiles - 1) break;
						Shift(i);
						j ++;
						q = true;
						continue;
					}
					Matr m = a.GetTransform(q);
					Files[i].ApplyMatr(m);
					if (!q) break;
					q = false;
				}
			}
			// Refinement runs 20 rounds, each realigning every scan, base included, against all
			// the other scans with the fine method.
			for (int iter = 0; iter < 20; iter ++)
			for (int i = 0; i < NFiles; i ++)
			{
				Aligner a = new Aligner();
				Hashtable mi = Files[i].h_Markers;
				bool qEmpt = true;
				for (int k = 0; k < NFiles; k ++)
					if (i != k)
					{
						Hashtable mk = Files[k].h_Markers;
						foreach (string name in mi.Keys)
							if (mk.ContainsKey(name))
							{
								a.AddPair(ref ((TMarker)mk[name]).Global, ref ((TMarker)mi[name]).Global,
									((TMarker)mk[name]).W*((TMarker)mi[name]).W);
								qEmpt = false;
							}
					}
				if (!qEmpt)
				{
					Matr m = a.GetTransform(false);
					double dif = Files[i].ApplyMatr(m);
					LogWin.Default.LogEx.WriteLine("For scan {0}: shift={1:F0}", Names[i], dif);
				}
			}
		}

		public static void SaveMatr(Matr mat, string fn)
		{
			// Writes the 16 matrix entries row by row on one space-separated line, six decimals
			// each.
			System.IO.Stream str = System.IO.File.Open(fn, System.IO.FileMode.Create);
			System.IO.StreamWriter wrt = new System.IO.StreamWriter(str);
			double[,] m = mat.ToDouble();
			string s = "";
			for (int r = 0; r < 4; r ++)
				for (int cl = 0; cl < 4; cl ++)
				{
					if (s != "") s += " ";
					s += InvDouble.toString(m[r, cl], "F6");
				}
			wrt.WriteLine(s);
			wrt.Close();
		}

		public void SaveMatr()
		{
			for (int i = 0; i < NFiles; i ++)
				SaveMatr(Files[i].Trans, Names[i] + ".tra");
		}

		public Hashtable Result()
		{
			Hashtable h = new Hashtable();
			for (int i = 0; i < NFiles; i ++)
				h.Add(Names[i], Files[i].Trans);
			return (h);
		}


        public string PrintSphMarkers()
        {
			ArrayList names = new ArrayList();
			int scan;
			for (scan = 0; scan < NFiles; scan ++)
				foreach (string s in Files[scan].h_Markers.Keys)
					if (!names.Contains(s))
					    names.Add(s);

			double maxerr = 0;
			double av = 0;
			int nm = 0;
			foreach (string marker in names)
			{		
				for (int j = 1; j < NFiles; j ++)
					if (Files[j].h_Markers.ContainsKey(marker))
					{
						// Positions are reduced to unit directions, and a chord c between two of
						// them equals the angle 2·asin(c/2), e.g. c=0.01 gives about 0.01 rad or
						// 34.4 arcmin.
						VD3 pt0 = ((TMarker)Files[j].h_Markers[marker]).Global.Normalize ();
						for (int i = 0; i < j; i ++)
							if (Files[i].h_Markers.ContainsKey(marker))
							{
								VD3 pt1 = ((TMarker)Files[i].h_Markers[marker]).Global.Normalize ();
								VD3 dif = pt1 - pt0;
								double dst = dif.Length ();
								dst = 2 * Math.Asin (dst/2);
								maxerr = Math.Max (maxerr, dst);
								av += dst * dst;
								nm ++;
							}
					}
			}
			// Radians per arcminute; the average is an RMS over all scan pairs sharing a marker,
			// and with no such pairs nm is zero and the average becomes NaN.
			const double coef = Math.PI / (180 * 60);
			return String.Format("Max Error: {0:F2} arcmin, Average Error: {1:F2} arcmin", 
				maxerr / coef, Math.Sqrt (av / nm) / coef);
        }

		public void PrintMarkers()
		{
			ArrayList names = new ArrayList();
			int scan;
			for (scan = 0; scan < NFiles; scan ++)
				foreach (string s in Files[scan].h_Markers.Keys)
					if (!names.Contains(s))
					    names.Add(s);
			names.Sort();


			LogWin.Default.LogEx.WriteLine("For_marker: X Y Z ; d(ctr) err_dist(un) err_perp(un) ; err_rel(ppm) err_ang(arcmin) ; sin_ang err_rh(ppm) err_rv(ppm)");

			foreach (string marker in names)
			{		
				// Compute average point
				VD3 avg = new VD3(0, 0, 0);
				int n = 0;
				for (int j = 0; j < NFiles; j ++)
					if (Files[j].h_Markers.ContainsKey(marker))
					{
						avg += ((TMarker)Files[j].h_Markers[marker]).Global;
						n ++;
					}
				avg /= n;
				LogWin.Default.LogEx.WriteLine("{0}:     ({1:F0},{2:F0},{3:F0})", marker, avg.X, avg.Y, avg.Z);
				for (int j = 0; j < NFiles; j ++)
					if (Files[j].h_Markers.ContainsKey(marker))
					{
						// The deviation from the average is split relative to the ray from the
						// scan center to the point: along it, perpendicular to it, along vn1
						// (ray×Top, horizontal) and along vn2 (Top minus its ray component,
						// vertical); dividing by the range dd gives ppm, and 10800/π converts
						// radians to arcminutes.
						VD3 ctr = Files[j].Ctr;
						VD3 topv = Files[j].Top;
						VD3 pt = ((TMarker)Files[j].h_Markers[marker]).Global;
						VD3 dif = pt - avg;
						VD3 dif1 = (pt - ctr);
						double dd = dif1.Length ();
						dif1 = dif1.Normalize ();
						VD3 vn1 = new VD3 (
							dif1.Y * topv.Z - dif1.Z * topv.Y,
							dif1.Z * topv.X - dif1.X * topv.Z,
							dif1.X * topv.Y - dif1.Y * topv.X);
						vn1 = vn1.Normalize ();
						double cs = topv.X * dif1.X + topv.Y * dif1.Y + topv.Z * dif1.Z;
						VD3 vn2 = new VD3 (
							topv.X - dif1.X * cs,
							topv.Y - dif1.Y * cs,
							topv.Z - dif1.Z * cs);
						vn2 = vn2.Normalize ();
						double length = dif.Length();
						double along = dif.X * dif1.X + dif.Y * dif1.Y + dif.Z * dif1.Z;
						double perp = Math.Sqrt (length * length - along * along);
						// Horizontal and vertical	
						double err = dif.X * vn1.X + dif.Y * vn1.Y + dif.Z * vn1.Z;// Horizontal
						double erv = dif.X * vn2.X + dif.Y * vn2.Y + dif.Z * vn2.Z;// Vertical
						// Placeholder {12} puts cs, the dot product of Top and the ray direction,
						// ahead of the two ppm values.
						LogWin.Default.LogEx.WriteLine("{0}/{1}: {2:F0} {3:F0} {4:F0} ; {5:F0} {6:F0} {7:F0} ; {8:F0} {9:F3} ; {12:F4} {10:F0} {11:F0}",
							Files[j].Name, marker, pt.X, pt.Y, pt.Z, length, along, perp, length/dd*1e6,
							perp/dd*(10800/Math.PI), err/dd*1e6, erv/dd*1e6, cs);
					}
				LogWin.Default.LogEx.WriteLine ("");
			}
		}
	}

	public class Transform
	{
		// Make transform from _m
		public static Hashtable FindTrans(Markers _m, string _sBase)
		{
			return (FindTrans(_m, _sBase, true));
		}

		/// <summary>
		/// Markers are logged both before and after alignment so that residuals can be compared;
		/// the shorter overload always saves the matrices.
		/// </summary>
		public static Hashtable FindTrans(Markers _m, string _sBase, bool _bSave)
		{
			AlignFiles af = new AlignFiles(_m, _sBase);
			af.PrintMarkers();
			af.DoAlign();
			af.PrintMarkers();
			if (_bSave)
				af.SaveMatr();
			return (af.Result());
		}
		public static Hashtable FindTrans(Markers _m, string _sBase, bool _bSave, out string res)
		{
			AlignFiles af = new AlignFiles(_m, _sBase);
			af.PrintMarkers();
			af.DoAlign();
			af.PrintMarkers();
			if (_bSave)
				af.SaveMatr();
			res = af.PrintSphMarkers();
			return (af.Result());
		}
	}
}
