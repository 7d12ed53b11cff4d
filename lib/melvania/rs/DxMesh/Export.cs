/*
 * Holds the settings for building a mesh from depth and amplitude grids and turns them into a
 * configured MRMeshBuilder. Settings arrive through the property setters, most of which clamp at
 * zero, or through Init, which reads named entries from IParams and marks the object initialized.
 * MMBuild wraps the grids in an SSPredicate, which decides whether a square face may stay merged,
 * and an EdgePredicate, which accepts or rejects an edge, and hands both checks to the builder.
 * BuildMesh or BuildSepMesh then runs it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.lib.RSParm;
using melvania.lib.Gen;

using melvania.lib.Layers;

using melvania.lib.Interfaces;

using melvania.DxExport;

namespace melvania.rs.DxMesh
{
	public class MeshParamNF : IMeshParam
	{
		private bool m_inited = false;

		/// <summary>
		/// These values hold only until Init runs, and InitNF falls back to different ones, such as
		/// 0.2 instead of 0.05 for the height coefficient.
		/// </summary>
		protected bool m_subsamp = true;
		protected int m_maxssdepth = 5;
		protected double m_rcf = 0.05;
		protected double m_rdz = 2000;
		protected double m_ampvar = 0.3;
		protected bool m_useAmpVar;
		protected bool m_savesep;

		protected double m_ELen = 10000;
		protected double m_EDZ = 5000;
		protected double m_EAngle = 5;
		protected int m_Small = 10;
		protected int m_AMin = 0;
		protected int m_AMax = 15000;

		protected string m_filename = "$$.msh";

		static private MeshParamNF m_Instance = new MeshParamNF();

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Use Mesh Subsampling")]
		public virtual bool Subsampling
		{
			get
			{
				return m_subsamp;
			}

			set
			{
				m_subsamp = value;
			}
		}
	
		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Mesh Subsampling Level")]
		public virtual int SS_Level
		{
			get
			{
				return m_maxssdepth;
			}
			set
			{
				m_maxssdepth = value >= 1 ? value : 1;
			}
		}
	
		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Subsampling Height Threshold Coefficient:\n merge if height less than coeff*FaceSize")]
		public virtual double SS_HCoeff
		{
			get
			{
				return m_rcf;
			}
			set
			{
				m_rcf = value;
			}
		}
	
		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Subsampling Height Threshold (um):\n merge if height less than it")]
		public virtual double SS_HDZ
		{
			get
			{
				return m_rdz;
			}
			set
			{
				m_rdz = Math.Max(value, 0);
			}
		}

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Subsampling Amplitude Threshold")]
		public virtual double SS_ACoeff
		{
			get
			{
				return m_ampvar;
			}
			set
			{
				m_ampvar = Math.Max(value, 0);
			}
		}

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Use Amplitude Threshold")]
		public virtual bool SS_UseAmpVar
		{
			get
			{
				return m_useAmpVar;
			}
			set
			{
				m_useAmpVar = value;
			}
		}

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Create Separated Mesh")]
		public virtual bool SS_MkSepMesh
		{
			get
			{
				return m_savesep;
			}
			set
			{
				m_savesep = value;
			}
		}

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Maximal Edge length (um)")]
		public virtual double SS_ELen
		{
			get
			{
				return m_ELen;
			}
			set
			{
				m_ELen = Math.Max(value, 0);
			}
		}

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Maximal Edge DZ (um)")]
		public virtual double SS_EDZ
		{
			get
			{
				return m_EDZ;
			}
			set
			{
				m_EDZ = Math.Max(value, 0);
			}
		}

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Minimimal Edge angle (deg)")]
		public virtual double SS_EAngle
		{
			get
			{
				return m_EAngle;
			}
			set
			{
				m_EAngle = Math.Max(value, 0);
			}
		}


		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Small areas size (pixels)")]
		public virtual int SS_Small
		{
			get
			{
				return m_Small;
			}
			set
			{
				m_Small = Math.Max(value, 0);
			}
		}

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Min Amplitude")]
		public virtual int SS_AMin
		{
			get
			{
				return m_AMin;
			}
			set
			{
				m_AMin = Math.Max(value, 0);
			}
		}

		[System.ComponentModel.Category("Mesh generation")]
		[System.ComponentModel.Description("Max Amplitude")]
		public virtual int SS_AMax
		{
			get
			{
				return m_AMax;
			}
			set
			{
				m_AMax = Math.Max(value, 0);
			}
		}

		public MeshParamNF()
		{
		}

		protected MeshParamNF(MeshParamNF mp)
		{
			m_subsamp = mp.m_subsamp;
			m_maxssdepth = mp.m_maxssdepth;

			m_rcf = mp.m_rcf;
			m_rdz = mp.m_rdz;
			m_ampvar = mp.m_ampvar;
			m_useAmpVar = mp.m_useAmpVar;
			m_savesep = mp.m_savesep;

			m_ELen = mp.m_ELen;
			m_EDZ = mp.m_EDZ;
			m_EAngle = mp.m_EAngle;
			m_Small = mp.m_Small;
			m_AMin = mp.m_AMin;
			m_AMax = mp.m_AMax;
		}
		
		/// <summary>
		/// The second argument of each Get call is the fallback value; unlike the property setters,
		/// nothing here clamps negative values.
		/// </summary>
		public void InitNF(IParams pars)
		{
			m_subsamp = pars.GetBool("SS_UseSubsampling", true);
			m_maxssdepth = pars.GetInt("SS_SubsamplingDepth", 5);
			m_rcf = pars.GetDouble("SS_HeightCoeff", 0.2);
			m_rdz = pars.GetDouble("SS_HeightValue", 5000);
			m_ampvar = pars.GetDouble("SS_AmpCoeff", 0.3);
			m_useAmpVar = pars.GetBool("SS_UseAmpVar", true);

			m_ELen = pars.GetDouble("SS_ELen", 100000);
			m_EDZ = pars.GetDouble("SS_EDZ", 50000);
			m_EAngle = pars.GetDouble("SS_EAngle", 15);

			m_savesep = pars.GetBool("SS_MkSepMesh", false);

			m_Small = pars.GetInt("SS_Small", 10);

			m_AMin = pars.GetInt("SS_AMin", 100);
			m_AMax = pars.GetInt("SS_AMax", 15000);
		}

		public MeshParamNF(IParams pars)
		{
			Init(pars);
		}

		public bool IsInited()
		{
			return m_inited;
		}
	
		public void Init(IParams pars)
		{
			InitNF(pars);

			m_inited = true;
		}

		public MRMeshBuilder MMBuild(RSPadM rsp, IProjPoint prpt, Matr ct, BitMask vmask, BitMask edg)
		{
			MemI Z = (MemI)rsp.GetBedArray("Z");

			if (Z == null)
				Z = (MemI)rsp.GetBedArray("D");

			MemS Am = (MemS)rsp.GetBedArray("A");

			// With the amplitude test switched off, 1000 replaces the coefficient, so the
			// amplitude tolerance becomes 1000 times the largest corner amplitude.
			SSPredicate ssp = new SSPredicate(rsp.Grid, Z, Am, edg, m_rcf, m_rdz, m_useAmpVar ? m_ampvar : 1000);
			EdgePredicate ep = new EdgePredicate(rsp.Grid, Z, Am, m_ELen, m_EDZ, m_EAngle);

			MRMeshBuilder vfm = new MRMeshBuilder();

			vfm.VMask = vmask;
			vfm.GR = rsp.Grid;
			vfm.Z = Z;
			vfm.Amp = Am;
			vfm.IPP = prpt;
			vfm.CT = ct;
			vfm.CheckFunc = new MRCheckFace(ssp.CheckFace);
			vfm.CheckEdge = new MRCheckFace(ep.CheckEdge);
			vfm.Small = m_Small;

			return vfm;
		}

		/// <summary>
		/// The vfm argument must be an MRMeshBuilder, such as the one MMBuild returns, or the cast
		/// throws; 2 is passed when subsampling is on and 1 otherwise.
		/// </summary>
		public void BuildMesh(IMeshBuilder vfm)
		{
			((MRMeshBuilder)vfm).BuildMesh(m_subsamp ? 2 : 1, m_maxssdepth);
		}

		public void BuildSepMesh(IMeshBuilder vfm, string fn)
		{
			// The amplitude image is saved as fn plus .bmp and disposed before the separated mesh
			// is built.
			using (Bitmap bmap = RGBComposite.MakeBitmap(((MRMeshBuilder)vfm).Amp, "A"))
			{
				bmap.Save(fn+".bmp", ImageFormat.Bmp);
			}

			((MRMeshBuilder)vfm).BuildSepMesh(m_subsamp ? 2 : 1, m_maxssdepth, 500, fn);
		}
	}
	
	class EdgePredicate
	{
		private GridRect GR;
		private MemI Z;
		private MemS Am;
		private double m_len, m_dz, m_ang;

		public EdgePredicate(GridRect _gr, MemI _z, MemS _am, double _len, double _dz, double _ang)
		{
			GR = _gr;
			Z = _z;
			Am = _am;
			// The length limit is stored squared so CheckEdge can compare it with dh*dh + h*h
			// without a square root; the angle is stored as its cotangent, and an angle of 0 gives
			// positive infinity.
			m_len = _len*_len;
			m_dz = _dz;
			m_ang = 1/Math.Tan(_ang*Math.PI/180);
		}

		/// <summary>
		/// Accepts the edge only if the depth difference dh is below the DZ limit and below h times
		/// the cotangent, and dh*dh + h*h is below the squared length, where h is the mean depth
		/// times GR.DX. With the field defaults, depths 100 and 110 and a DX of 2 give h 210 and dh
		/// 10; since 10 &lt; 5000, 10 &lt; 2400 and 44200 &lt; 100000000, the edge passes.
		/// </summary>
		public bool CheckEdge(int x1, int y1, int x2, int y2)
		{
			double dz1 = Z[x1, y1], dz2 = Z[x2, y2];
			double h = (dz1+dz2)/2*GR.DX;

			double dh = Math.Abs(dz1-dz2);

			return dh < m_dz && dh < h*m_ang && dh*dh + h*h < m_len;
		}
	}

	class SSPredicate
	{
		private GridRect GR;
		private MemI Z;
		private MemS Am;
		private double m_rcf, m_rdz, m_ampvar;
		private BitMask Edges;

		public SSPredicate(GridRect _gr, MemI _z, MemS _am, BitMask _edge, double _rcf, double _rdz, double _ampvar)
		{
			GR = _gr;
			Z = _z;
			Am = _am;
			Edges = _edge;
			m_rcf = _rcf;
			m_rdz = _rdz;
			m_ampvar = _ampvar;
		}

		/// <summary>
		/// Decides whether the square face with corners (x,y) and (x+m,y+m) may stand as one face:
		/// every sample taken at a step of dm must lie within tolerance of the bilinear blend of
		/// the four corners, in both depth and amplitude.
		/// </summary>
		public bool CheckFace(int x, int y, int m, int dm)
		{
			// Edge pixels are checked only at step 1, and any marked pixel in the (m+1) by (m+1)
			// block rejects the face.
			if (dm == 1 && Edges != null)
			{
				for (int i = 0; i <= m; i++)
					for (int j = 0; j <= m; j++)
						if (Edges[x+i, y+j])
							return false;
			}


			double a1 = Am[x, y], a2 = Am[x+m, y], a3 = Am[x, y+m], a4 = Am[x+m, y+m];
			double d1 = Z[x, y], d2 = Z[x+m, y], d3 = Z[x, y+m], d4 = Z[x+m, y+m];

			double h = (d1 + d2 + d3 + d4)/4*GR.DX;

			// The depth tolerance is the mean corner depth times DX, scaled by m_rcf, but never
			// below m_rdz.
			h = Math.Max(h*m_rcf, m_rdz);

			// When the largest corner amplitude is zero or negative, acf is not positive, so the
			// >= test below rejects the face at its first sample.
			double acf = Math.Max(Math.Max(Math.Max(a1, a2), a3), a4)*m_ampvar;

			for (int i = 0; i <= m; i += dm)
			{
				for (int j = 0; j <= m; j += dm)
				{
					// Here i runs along x between d1 and d2, and j runs along y toward d3 and d4.
					// For m = 2 and i = j = 1 the blend is (d1+d2+d3+d4)/4, and at i = j = 0 it is
					// d1.
					double d = ((m-j)*(i*d2 + (m-i)*d1) + j*(i*d4 + (m-i)*d3))/(m*m);

					if (Math.Abs(d-Z[x+i, y+j]) >= h)
						return false;

					double ap = ((m-j)*(i*a2 + (m-i)*a1) + j*(i*a4 + (m-i)*a3))/(m*m);

					if (Math.Abs(ap-Am[x+i, y+j]) >= acf)
						return false;
				}
			}

			return true;
		}		
	}
}
