/*
 * Represents one named marker with a 3-D position, a normal, a spherical position and fit
 * measures, plus static helpers over marker lists. Names carry a running number after their last
 * '$', which ShortName, GetMaxNum and SetNumbersFromMax parse or rewrite. Convert moves points
 * between frames, UpdateMarker averages repeated observations, and the display methods format
 * markers as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using norlania.lib.math;

namespace norlania.lib.math.geom {
	//--------------------------------------------------------
	// Marker data represented as a fixed-point integers
	//--------------------------------------------------------
	public class MarkerAA {
		public string		Name;
		public MarkerType	Type;

		public VPoint		VPoint3D;
		public VD3 Point3D {
			get {return (VD3)VPoint3D;}
			set {VPoint3D = (VPoint)value;}
		}

		// Additional data
		public int			IColor;
		public VPoint		VNorm;
		public VD3 Norm {
			get {return (VD3)VNorm;}
			set {VNorm = (VPoint)value;}
		}
		public double		p1;		// Circular measure 1, radius, or height
		public double		p2;		// Circular measuer 2, RMS error, or width
		public double		p3;		// Circular measuer 3, Valley height - optional
		public double		p4;		// Valley half-width, optional
		// Former derived data
		public double		AvgAmp, NormAngle, NormH, NormV;

		public VPoint		VPointSph;
		public VD3 PointSph {
			get {return (VD3)VPointSph;}
			set {VPointSph = (VPoint)value;}
		}
		public int			px, py, picId;		// Pixel coords in source image, or GrInst for global markers
		public double		qual;
		public double		SQDiff, SQNorm;
		/// <summary>
		/// Both counters start at 1, so the position or normal already held counts as the first
		/// sample in UpdateMarker's running mean.
		/// </summary>
		public int			Counter = 1, NormCounter = 1;

		/// <summary>
		/// For 'A$B$12', ShortName gives '12' and NamePrefix gives 'A$B'; without a '$', ShortName
		/// is the whole name and NamePrefix is empty.
		/// </summary>
		public string ShortName() {return Name.Substring(Name.LastIndexOf('$')+1);}
		public string NamePrefix() {return Name.Substring(0, Math.Max(0, Name.LastIndexOf('$')));}

		public MarkerAA() {
		}

		/// <summary>
		/// Copies go through CopyTo, so SQDiff, SQNorm, picId and both counters keep their initial
		/// values rather than the source's.
		/// </summary>
		public MarkerAA(MarkerAA _m) {
			_m.CopyTo(this);
		}

		public MarkerAA(MarkerAA _m, string _name) {
			_m.CopyTo(this);
			Name = _name;
		}

		// Simple constructor, idata to be assigned later
		public MarkerAA(string s, double x, double y, double z, MarkerType type) {
			Name		= s;
			Point3D = new VD3(x, y, z);
			Type		= type;
			IColor	= Color.Yellow.ToArgb();
			PointSph = new VD3();
			Norm = new VD3();
			p1 = p2 = p3 = p4 = 0;
			qual = 0;
			px = py = -1;
		}
		public MarkerAA(string s, MarkerType type, VD3 pt, VD3 spt) {
			Name		= s;
			Point3D	= pt;
			Type	= type;
			IColor	= Color.Yellow.ToArgb();
			PointSph = spt;
			Norm = new VD3();
			p1 = p2 = p3 = p4 = 0;
			qual = 0;
			px = py = -1;
		}
		public MarkerAA(string s, double x, double y, double z, MarkerType type, int c) {
			Name		= s;
			Point3D = new VD3(x, y, z);
			Type		= type;
			IColor	= c;
			PointSph = new VD3();
			Norm = new VD3();
			p1 = p2 = p3 = p4 = 0;
			qual = 0;
			px = py = -1;
		}
		public void CopyTo(MarkerAA _dst) {
			_dst.Name = Name;
			_dst.Type = Type;
			_dst.Point3D = Point3D;
			_dst.IColor = IColor;
			_dst.Norm = Norm;
			_dst.p1 = p1;
			_dst.p2 = p2;
			_dst.p3 = p3;
			_dst.p4 = p4;
			_dst.AvgAmp = AvgAmp;
			_dst.NormAngle = NormAngle;
			_dst.NormH = NormH;
			_dst.NormV = NormV;
			_dst.PointSph = PointSph;
			_dst.qual = qual;
			_dst.px = px;
			_dst.py = py;
		}
		public static string GetSuffix(string name) {
			return name.Substring(name.LastIndexOf('$')+1);
		}
		/// <summary>
		/// Pads 'Name' to maxlen characters so the header lines up with DisplayString's
		/// left-aligned name column of the same width.
		/// </summary>
		public static string DisplayHeader(int maxlen) {
			var str = "Name";
			for (int i = 4; i < maxlen; i++) str += " ";
			str 	+= "      X           Y           Z       Azimuth  Elevation     D     Quality     Radius";
			return str;
		}
		public string DisplayString(int maxlen) {
			// Point3D and spherical Z are divided by 1000, and spherical X and Y by the SSize
			// factor. p1 is appended only for circular and spherical markers.
			string fmt = "{0,-" + maxlen + "} {1,11:F3} {2,11:F3} {3,11:F3} {4,8:F3} {5,8:F3} {6,11:F3} {7,11:F3}";
			string str = string.Format(fmt, GetSuffix(Name),
				Point3D.X / 1000,
				Point3D.Y / 1000,
				Point3D.Z / 1000,
				PointSph.X / 745654.044444444444,
				PointSph.Y / 745654.044444444444,
				PointSph.Z / 1000,
				qual);
			if (Type == MarkerType.Circular || Type == MarkerType.Spherical)
				str += string.Format(" {0,7:F3}", p1 / 1000);
			return str;
		}
		public override string ToString() {
			// IColor ({5}) is printed right after the type and before the F0 coordinates; the
			// normal, p1 to p4 and quality go through InvDouble with six decimals.
			return string.Format("{0} {1} {5} {2:F0} {3:F0} {4:F0} {6} {7} {8} {9} {10} {11} {12} {13}",
					Name, 
					Type.ToString(), Point3D.X, Point3D.Y, Point3D.Z,
					IColor, 
					InvDouble.toString(Norm.X, "F6"),
					InvDouble.toString(Norm.Y, "F6"), 
					InvDouble.toString(Norm.Z, "F6"),
					InvDouble.toString(p1, "F6"), 
					InvDouble.toString(p2, "F6"),
					InvDouble.toString(p3, "F6"), 
					InvDouble.toString(p4, "F6"),
					InvDouble.toString(qual, "F6"));
		}
		public void TransformCoordinate(Matr m) {
			Point3D	= m.Apply1(Point3D);
		}

		/// <summary>
		/// When dir is true, the point is multiplied as a row vector by the 3x3 block, row 3 is
		/// added, and the result is divided by scale. When dir is false, the point is multiplied by
		/// scale, row 3 is subtracted, and the transposed block is applied, which undoes the true
		/// branch for an orthonormal block. For example, scale 1000 with a null matr maps
		/// (1500,0,0) to (1.5,0,0) and back. The normal is only rotated, and is left untouched when
		/// matr is null.
		/// </summary>
		public void Convert(double scale, double[,] matr, bool dir) {
			double tx, ty, tz, nx, ny, nz, ntx, nty;
			if (dir) {
				tx = VPoint3D.X;
				ty = VPoint3D.Y;
				tz = VPoint3D.Z;
				if (matr != null) {
					nx = VNorm.X;
					ny = VNorm.Y;
					nz = VNorm.Z;
					VNorm = new VPoint(
						nx * matr[0,0] + ny * matr[1,0] + nz * matr[2,0],
						nx * matr[0,1] + ny * matr[1,1] + nz * matr[2,1],
						nx * matr[0,2] + ny * matr[1,2] + nz * matr[2,2]);
					// ntx and nty hold the new X and Y until tz is computed, because tz still
					// needs the old tx and ty.
					ntx	= tx * matr[0,0] + ty * matr[1,0] + tz * matr[2,0] + matr[3,0];
					nty	= tx * matr[0,1] + ty * matr[1,1] + tz * matr[2,1] + matr[3,1];
					tz	= tx * matr[0,2] + ty * matr[1,2] + tz * matr[2,2] + matr[3,2];
					tx	= ntx;
					ty	= nty;
				}
				VPoint3D = new VPoint(tx / scale, ty / scale, tz / scale);
			} else {
				tx = VPoint3D.X * scale;
				ty = VPoint3D.Y * scale;
				tz = VPoint3D.Z * scale;
				if (matr != null) {
					nx = VNorm.X;
					ny = VNorm.Y;
					nz = VNorm.Z;
					VNorm = new VPoint(
						nx * matr[0,0] + ny * matr[0,1] + nz * matr[0,2],
						nx * matr[1,0] + ny * matr[1,1] + nz * matr[1,2],
						nx * matr[2,0] + ny * matr[2,1] + nz * matr[2,2]);
					tx 	-= matr[3,0];
					ty 	-= matr[3,1];
					tz 	-= matr[3,2];
					ntx	= tx * matr[0,0] + ty * matr[0,1] + tz * matr[0,2];
					nty	= tx * matr[1,0] + ty * matr[1,1] + tz * matr[1,2];
					tz	= tx * matr[2,0] + ty * matr[2,1] + tz * matr[2,2];
					tx	= ntx;
					ty	= nty;
				}
				VPoint3D = new VPoint(tx, ty, tz);
			}
		}

		public double Dist3D(MarkerAA mrk) {
			return Point3D.Dist(mrk.Point3D);
		}

		public double SQDist3D(MarkerAA mrk) {
			return Point3D.Dist2(mrk.Point3D);
		}
		
		// Update marker point & normal
		public void UpdateMarker(VD3 pt) {
			// Running mean: with Counter 1 at x=0 and a new x=2, Counter becomes 2 and alpha 0.5,
			// so the point moves to 1. SQDiff gains 0.5*4=2, the squared deviation sum about that
			// mean.
			VD3 delta	= pt - Point3D;
			Counter++;
			double alpha= 1.0/Counter;
			Point3D += delta * alpha;
			SQDiff  += (1-alpha) * (delta).Length2();
		}
		public void UpdateMarker(VD3 pt, VD3 norm) {
			UpdateMarker(pt);
			// A zero normal changes nothing. The first non-zero normal is adopted and restarts
			// NormCounter; later ones are averaged and passed through Normalize.
			if (norm.IsZero()) return;
			if (Norm.IsZero()) {
				Norm	= norm;
				NormCounter	= 1;
			} else {
				VD3 dn = norm - Norm;
				NormCounter++;
				double al	= 1.0/NormCounter;
				Norm		= (Norm + dn * al).Normalize();
				SQNorm		+= (1-al) * (dn).Length2();
			}
		}

		/// <summary>
		/// Reads the whole file and returns the text after the last '#config ' line, or null when
		/// there is none.
		/// </summary>
		public static string ReadConfig(string fmrk) {
			string cfg = null;
			StreamReader sr = new StreamReader(fmrk);
			for(;;) {
				string s = sr.ReadLine();
				if (s == null) break;
				if (s.StartsWith("#config ")) cfg = s.Substring(8);
			}
			sr.Close();
			return cfg;
		}

		static public List<MarkerAA> FromVD3List(List<VD3> _arr) {
			int n = 0;
			// Names are '$0', '$1' and so on in list order, since n increments once per point.
			return _arr.ConvertAll<MarkerAA>(
					delegate(VD3 x) {return new MarkerAA("$"+(n++), x.X, x.Y, x.Z, MarkerType.Rectangular);});
		}
		static public List<VD3> 	ToVD3List(List<MarkerAA> _arr) {
			return _arr.ConvertAll<VD3>(delegate(MarkerAA x) {return x.Point3D;});
		}

		static public List<VD3> 	ToVD3List(List<MarkerAA> _arr, Matr M) {
			return _arr.ConvertAll<VD3>(delegate(MarkerAA x){return M.Apply1(x.Point3D);} );
		}

		public static int GetMaxNum(IEnumerable<MarkerAA> _arr) {
			int n = 0;
			foreach (MarkerAA m in _arr) {
				string s = m.Name;
				int cn = 0, ln = s.LastIndexOf('$');
				// Names without a '$', or with a non-numeric suffix, count as 0, as does an empty
				// sequence, so the result is never negative.
				if (ln >= 0) int.TryParse(s.Substring(ln+1), out cn);
				n = Math.Max(n, cn);
			}
			return n;
		}

		public static void SetNumbersFromMax(IEnumerable<MarkerAA> _arr, int _num) {
			foreach (MarkerAA m in _arr) {
				string s = m.Name;
				int ln = s.LastIndexOf('$');
				// Renumbers in iteration order from _num, keeping any prefix before the last '$'.
				// For example, 'P$3' and 'X' with _num 10 become 'P$10' and '$11'.
				if (ln > 0) {
					s = s.Substring(0, ln) + '$' + (_num++);
					m.Name = s;
				} else {
					m.Name = '$' + (_num++).ToString();
				}
			}
		}

		public static MarkerAA GetClosest(IEnumerable<MarkerAA> _arr, VD3 pt, out double R) {
			int idx;
			return GetClosest(_arr, pt, out R, out idx);
		}

		public static MarkerAA GetClosest(IEnumerable<MarkerAA> _arr, VD3 pt, out double R, out int idx) {
			// Squared distances are compared and only the winner's is square-rooted. The strict <
			// keeps the first of equal candidates, and an empty sequence returns null with idx -1.
			R = double.MaxValue;
			MarkerAA mbest = null;
			idx = -1;
			int n = 0;
			foreach (MarkerAA m in _arr) {
				VD3 mpt = m.Point3D;
				double d = mpt.Dist2(pt);
				if (d < R) {R = d; mbest = m; idx = n;}
				n++;
			}
			R = Math.Sqrt(R);
			return mbest;
		}

		public static MarkerAA operator * (MarkerAA mrk, double cf) {
			var mNew = new MarkerAA(mrk);
			// Only the copy's position is scaled; the normal and the other fields come unchanged
			// from CopyTo.
			mNew.VPoint3D.X *= cf;
			mNew.VPoint3D.Y *= cf;
			mNew.VPoint3D.Z *= cf;
			return mNew;
		}
	}

	//----------------------------------------------------------
	// Marker comparer
	//----------------------------------------------------------
	public class EqualityComparerMarkerAA : IEqualityComparer<MarkerAA> {
		/// <summary>
		/// Equality and hashing use only Point3D, so markers at the same position match whatever
		/// their names or types.
		/// </summary>
		public bool Equals(MarkerAA mrk1, MarkerAA mrk2) {
			return mrk1.Point3D.Equals(mrk2.Point3D);
		}
		public int GetHashCode(MarkerAA mrk) {
			return mrk.Point3D.GetHashCode();
		}
	}
}
