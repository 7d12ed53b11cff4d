/*
 * Defines the marker record for 3D point markers, an equality comparer keyed on position, and a
 * holder for drawing segments. MarkerAA treats the text after the last '$' in a name as a number,
 * which GetMaxNum reads and SetNumbersFromMax rewrites. UpdateMarker merges repeated observations
 * with running averages. Convert and TransformCoordinate move the position between coordinate
 * frames.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace norlania.lib.math.geom
{
	public class MarkerAA
	{
		public bool		side;

		public string		Name;
		public MarkerType	Type;           
		
		public VPoint		VPoint3D;
		/// <summary>
		/// Point3D reads and writes VPoint3D through the implicit conversions between VPoint and
		/// VD3. Norm and PointSph do the same for their fields.
		/// </summary>
		public VD3			Point3D
		{
			get { return VPoint3D;}
			set { VPoint3D = value;}
		}

		public int			IColor;

		public VPoint		VNorm;
		public VD3			Norm
		{
			get { return VNorm;}
			set { VNorm = value;}
		}
		
		public double		p1;
		public double		p2;
		public double		p3;
		public double		p4;

		public double AvgAmp;

		public double		NormAngle;
		public double		NormH;
		public double		NormV;
		
		public VPoint		VPointSph;
		public VD3			PointSph
		{
			get { return VPointSph;}
			set { VPointSph = value;}
		}

		public int			px;
		public int			py;
		public int			picId;
		
		public double		qual;

		public double		SQDiff;
		public double		SQNorm;
		/// <summary>
		/// Counter is the number of samples averaged into Point3D, starting at 1 for the initial
		/// position.
		/// </summary>
		public int			Counter=1;
		public int			NormCounter=1;

		public int			NPoints;
		public int			NSealedPts;

		public object		WhitePtInfo;
		
		public int			DistRadius;

		public MarkerAA()
		{
		}

		/// <summary>
		/// CopyTo skips side, picId, Counter, NormCounter, SQDiff and SQNorm, so a copy restarts
		/// its averaging with Counter at 1.
		/// </summary>
		public MarkerAA(MarkerAA _m)
		{
			_m.CopyTo(this);
		}

		public MarkerAA(MarkerAA _m, string _name)
		{
			_m.CopyTo(this);
			Name = _name;
		}

		public MarkerAA(string s, double x, double y, double z, MarkerType type)
		{
			Name	= s;
			Point3D = new VD3(x,y,z);
			Type	= type;
			IColor	= Color.Yellow.ToArgb();
			PointSph= new VD3();
			Norm	= new VD3();
			p1		= p2 = p3 = p4 = 0;
			qual	= 0;
			px		= py = -1;
		}

		public MarkerAA(string s, MarkerType type, VD3 pt, VD3 spt)
		{
			Name	= s;
			Point3D = pt;
			Type	= type;
			IColor	= Color.Yellow.ToArgb();
			PointSph= spt;
			Norm	= new VD3();
			p1		= p2 = p3 = p4 = 0;
			qual	= 0;
			px		= py = -1;
		}

		public MarkerAA(string s, double x, double y, double z, MarkerType type, int c)
		{
			Name	= s;
			Point3D = new VD3(x,y,z);
			Type	= type;
			IColor	= c;
			PointSph= new VD3();
			Norm	= new VD3();
			p1		= p2 = p3 = p4 = 0;
			qual	= 0;
			px		= py = -1;
		}

		public void CopyTo(MarkerAA _dst)
		{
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
			_dst.NPoints = NPoints;
			_dst.DistRadius = DistRadius;
			_dst.NSealedPts = NSealedPts;
			_dst.WhitePtInfo = WhitePtInfo;
		}
		
		public string ShortName()
		{
			// For "grp$12" this returns "12". With no '$', LastIndexOf gives -1 and the whole name
			// is returned.
			return Name.Substring(Name.LastIndexOf('$') + 1);
		}

		public string NamePrefix()
		{
			// For "grp$12" this returns "grp". Math.Max turns a missing '$' into an empty prefix
			// instead of a negative length.
			return Name.Substring(0, Math.Max(0,Name.LastIndexOf('$')));
		}

		public static string GetSuffix(string name)
		{
			return name.Substring(name.LastIndexOf('$') + 1);
		}

		public static string DisplayHeader(int maxlen)
		{
			string s="Name";
			// Pads the Name column to maxlen so the header lines up with the {0,-maxlen} field in
			// DisplayString.
			for (int i=4; i<maxlen; i++)
				s += " ";
			s += "      X           Y           Z       Azimuth  Elevation     D     Quality     Radius";
			return s;
		}

		public string DisplayString(int maxlen)
		{
			// Coordinates and PointSph.Z are divided by 1000, and PointSph X and Y by the same
			// factor MFMarkersOptions applies to SSize. Only circular and spherical markers get
			// the extra p1/1000 column.
			string fmtName = "{0,-"+maxlen+"} {1,11:F3} {2,11:F3} {3,11:F3} {4,8:F3} {5,8:F3} {6,11:F3} {7,11:F3}";
			string s = string.Format(fmtName, GetSuffix(Name), 
				Point3D.X/1000, Point3D.Y/1000, Point3D.Z/1000
				, PointSph.X/745654.0444444445, PointSph.Y/745654.0444444445, PointSph.Z/1000
				, qual);
		  if(Type==MarkerType.Circular || Type== MarkerType.Spherical)
		  {
			 s+=String.Format(" {0,7:F3}", p1/1000);
		  }
		  return s;
		}
		

		public override string ToString()
		{
			// Argument {5}, IColor, is printed right after the type and before the coordinates.
			return string.Format("{0} {1} {5} {2:F0} {3:F0} {4:F0} {6} {7} {8} {9} {10} {11} {12} {13}", 
				Name,  Type.ToString(), Point3D.X, Point3D.Y, Point3D.Z, IColor, 
				InvDouble.toString(Norm.X, "F6"), InvDouble.toString(Norm.Y, "F6"), InvDouble.toString(Norm.Z, "F6"),
				InvDouble.toString(p1, "F6"), InvDouble.toString(p2, "F6"), InvDouble.toString(p3, "F6"), InvDouble.toString(p4, "F6"),
				InvDouble.toString(qual, "F6"));
		}

		public void TransformCoordinate(Matr m)
		{
			Point3D = m.Apply1(Point3D);
		}

			/// <summary>
			/// Converts 3d point coordinates and normal vector. 
			/// </summary>
		public void Convert(double scale, double[,] matr, bool dir)
		{
			// With dir true, the point is a row vector times the upper 3×3 block plus row 3 as
			// translation, then divided by scale. The normal gets only the 3×3 block and is not
			// scaled. With dir false, the point is scaled, the translation subtracted and the
			// transpose applied. This undoes the forward mapping when the 3×3 block is
			// orthonormal.
			if (dir)
			{
				double x = VPoint3D.X;
				double y = VPoint3D.Y;
				double z = VPoint3D.Z;

				if (matr != null)
				{
					double nx = VNorm.X;
					double ny = VNorm.Y;
					double nz = VNorm.Z;

					VNorm= new VPoint(nx * matr[0,0] + ny * matr[1,0] + nz * matr[2,0],
						nx * matr[0,1] + ny * matr[1,1] + nz * matr[2,1],
						nx * matr[0,2] + ny * matr[1,2] + nz * matr[2,2]);
						
					double x1 = x * matr[0,0] + y * matr[1,0] + z * matr[2,0] + matr[3,0];
					double y1 = x * matr[0,1] + y * matr[1,1] + z * matr[2,1] + matr[3,1];
					z = x * matr[0,2] + y * matr[1,2] + z * matr[2,2] + matr[3,2];
					x = x1;
					y = y1;
				}
				VPoint3D = new VPoint(x / scale, y / scale, z / scale);
			}
			else
			{
				double x = VPoint3D.X * scale;
				double y = VPoint3D.Y * scale;
				double z = VPoint3D.Z * scale;

				if (matr != null)
				{
					double nx = VNorm.X;
					double ny = VNorm.Y;
					double nz = VNorm.Z;

					VNorm= new VPoint(nx * matr[0,0] + ny * matr[0,1] + nz * matr[0,2],
						nx * matr[1,0] + ny * matr[1,1] + nz * matr[1,2],
						nx * matr[2,0] + ny * matr[2,1] + nz * matr[2,2]);
						
					x -= matr[3,0];
					y -= matr[3,1];
					z -= matr[3,2];

					double x1 = x * matr[0,0] + y * matr[0,1] + z * matr[0,2];
					double y1 = x * matr[1,0] + y * matr[1,1] + z * matr[1,2];
					z = x * matr[2,0] + y * matr[2,1] + z * matr[2,2];
					x = x1;
					y = y1;
				}
				VPoint3D = new VPoint(x, y, z);
			}
		}

		public double Dist3D(MarkerAA mrk)
		{
			return Point3D.Dist(mrk.Point3D);
		}

		public double SQDist3D(MarkerAA mrk)
		{
			return Point3D.Dist2(mrk.Point3D);
		}

		public void UpdateMarker(VD3 pt)
		{
		   // Welford running mean. Example: Point3D at 0 with Counter 1 and pt at 10 gives Counter
		   // 2, w 0.5 and Point3D 5, and SQDiff grows by 0.5·100 = 50.
		   VD3 d = pt - Point3D;
		   Counter++;
		   double w = 1.0/Counter;
		   Point3D += d * w;
		   SQDiff += (1-w) * d.Length2();
		}


		public void UpdateMarker(VD3 pt, VD3 norm)
		{
			UpdateMarker(pt);

			// A zero normal adds nothing, and the first non-zero normal is taken as is.
			if (norm.IsZero())
				return;

			VD3 vn = Norm;
			if (vn.IsZero())
			{
				Norm = norm;
				NormCounter = 1;
			}
			else
			{
			   VD3 dn = norm - Norm;
			   NormCounter++;
			   // The weight comes from Counter, which the position update above has already
			   // raised, not from NormCounter. The averaged normal is renormalized to unit length.
			   double w = 1.0/Counter;
				Norm = ( Norm + dn * w ).Normalize();
			   SQNorm += (1-w) * dn.Length2();
			}
		}

		public static string ReadConfig(string fmrk)
		{
			string config=null;
			StreamReader r = new StreamReader(fmrk);
			do
			{
				// The last "#config " line wins, with its 8-character tag removed. A file without
				// such a line returns null.
				string s = r.ReadLine();
				if (s==null)
					break;
				if (s.StartsWith("#config "))
					config = s.Substring(8);
			}
			while(true);
			r.Close();
			return config;
		}

		public static List<MarkerAA> FromVD3List(List<VD3> _arr)
		{
			int n=0;
			// The captured counter names the markers "$0", "$1", ... in list order.
			return _arr.ConvertAll<MarkerAA>(delegate(VD3 x) { return new MarkerAA("$" + (n++), x.X, x.Y, x.Z, MarkerType.Rectangular);});
		}

		public static List<VD3> ToVD3List(List<MarkerAA> _arr)
		{
			return _arr.ConvertAll<VD3>(delegate(MarkerAA x) { return x.Point3D; });
		}

		public static List<VD3> ToVD3List(List<MarkerAA> _arr, Matr M)
		{
			return _arr.ConvertAll<VD3>(delegate(MarkerAA x) { return M.Apply1(x.Point3D); });
		}

		public static int GetMaxNum(IEnumerable<MarkerAA> _arr)
		{
			int n=0;
			foreach (MarkerAA mrk in _arr)
			{
				string s =mrk.Name;
				int num=0;
				int idx = s.LastIndexOf('$');
				// A name without '$' or with a non-numeric suffix counts as 0, and an empty
				// sequence also returns 0.
				if (idx>=0)
				 int.TryParse(s.Substring(idx+1), out num);
				n = Math.Max(n, num);
			}
			return n;
		}

		public static void SetNumbersFromMax(IEnumerable<MarkerAA> _arr, int _num)
		{
			foreach (MarkerAA mrk in _arr)
			{
				string s =mrk.Name;
				int idx = s.LastIndexOf('$');
				// When the last '$' is at index 0 or absent, the else branch sets the name to "$"
				// plus the number, so a name with no '$' is replaced entirely. Numbering starts at
				// _num itself.
				if (idx>0)
				{
					s = s.Substring(0, idx) + "$" + (_num++);
					mrk.Name = s;
				}
				else
				{
					mrk.Name = "$" + (_num++);
				}
			}
		}

		public static MarkerAA GetClosest(IEnumerable<MarkerAA> _arr, VD3 pt, out double R)
		{
			int i;
			return GetClosest(_arr, pt, out R, out i);
		}

		public static MarkerAA GetClosest(IEnumerable<MarkerAA> _arr, VD3 pt, out double R, out int idx)
		{
			R = double.MaxValue;
			MarkerAA res = null;
			 idx = -1;
			int num = 0;
			foreach (MarkerAA mrk in _arr)
			{
				VD3 pt3 = mrk.Point3D;
				// Squared distances are compared and one square root is taken at the end, and ties
				// keep the earlier marker. An empty sequence returns null with idx -1.
				double r = pt3.Dist2(pt);
				if (r<R)
				{
					R = r;
					res = mrk;
					idx = num;
				}
				num++;
			}
			R = Math.Sqrt(R);
			return res;
		}

		public static MarkerAA operator *(MarkerAA mrk, double cf)
		{
			// Scales only the position of the copy; its Norm and the source marker stay unchanged.
			MarkerAA _r = new MarkerAA(mrk);
			_r.VPoint3D.X *= cf;
			_r.VPoint3D.Y *= cf;
			_r.VPoint3D.Z *= cf;
			return _r;
		}
	}

	/// <summary>
	/// Two markers count as equal when Point3D.Equals holds for their positions, whatever their
	/// names. Hashing uses the same position.
	/// </summary>
	public class EqualityComparerMarkerAA : System.Collections.Generic.IEqualityComparer<MarkerAA>
	{
		#region IEqualityComparer<MarkerAA> Members

		public bool Equals(MarkerAA mrk1, MarkerAA mrk2)
		{
			return mrk1.Point3D.Equals(mrk2.Point3D);
		}

		public int GetHashCode(MarkerAA mrk)
		{
			return mrk.Point3D.GetHashCode();
		}

		#endregion
	}

	public class MarkerDrawing
	{
		public int[,]	Draw;
		public RSPadCS	RSP;

		public int NDrawSegs
		{
			// Number of rows in Draw, or 0 when Draw is null.
			get { return Draw!=null ? Draw.GetLength(0) : 0;}
		}
	}

}
