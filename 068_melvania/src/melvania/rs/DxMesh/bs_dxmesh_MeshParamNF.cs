/*
 * Holds the mesh-generation settings, described by Category/Description attributes for property
 * editors, and loads them from an IParams store. MMBuild reads the height array ("Z", or "D" if
 * there is none) and the amplitude array "A" from an RSPadM. It wraps the thresholds in
 * SSPredicate and EdgePredicate and passes their check methods to a new MRMeshBuilder as
 * delegates. BuildMesh and BuildSepMesh then run that builder with step 2 when subsampling is on
 * (otherwise 1) and the configured depth. SSPredicate decides whether a square of cells can be
 * merged into one face; EdgePredicate accepts an edge only under height-step, slope and length
 * limits.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.rs.DX;
using melvania.DxExport;
using melvania.lib.Interfaces;

namespace melvania.rs.DxMesh
{
    public class MeshParamNF : melvania.DxExport.IMeshParam
    {
        /// <summary>
        /// These initializers apply only when Init is never called; InitNF uses other defaults, for
        /// example height coefficient 0.2 instead of 0.05 and edge length 100000 instead of 10000.
        /// </summary>
        protected bool m_subsamp = true;
        protected int m_maxssdepth = 5;
        protected double m_rcf = 0.05;
        protected double m_rdz = 2000;
        protected double m_ampvar = 0.3;
        protected bool m_useAmpVar = false;
        protected bool m_savesep = false;
        protected double m_ELen = 10000;
        protected double m_EDZ = 5000;
        protected double m_EAngle = 5;
        protected int m_Small = 10;
        protected int m_AMin=0;
        protected int m_AMax = 15000;
        protected string m_filename = "$$.msh";

        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Use Mesh Subsampling")]
        public virtual bool Subsampling { get { return m_subsamp; } set { m_subsamp = value; } }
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
                // Values below 1, including 0 and negative values, are stored as 1.
                m_maxssdepth = value >= 1 ? value : 1;
            }
        }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Subsampling Height Threshold Coefficient:\n merge if height less than coeff*FaceSize")]
        public virtual double SS_HCoeff { get { return m_rcf; } set { m_rcf = value; } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Subsampling Height Threshold (um):\n merge if height less than it")]
        public virtual double SS_HDZ { get { return m_rdz; } set { m_rdz = Math.Max(value, 0); } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Subsampling Amplitude Threshold")]
        public virtual double SS_ACoeff { get { return m_ampvar; } set { m_ampvar = Math.Max(value, 0); } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Use Amplitude Threshold")]
        public virtual bool SS_UseAmpVar { get { return m_useAmpVar; } set { m_useAmpVar = value; } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Create Separated Mesh")]
        public virtual bool SS_MkSepMesh { get { return m_savesep; } set { m_savesep = value; } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Maximal Edge length (um)")]
        public virtual double SS_ELen { get { return m_ELen; } set { m_ELen = Math.Max(value, 0); } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Maximal Edge DZ (um)")]
        public virtual double SS_EDZ { get { return m_EDZ; } set { m_EDZ = Math.Max(value, 0); } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Minimimal Edge angle (deg)")]
        public virtual double SS_EAngle { get { return m_EAngle; } set { m_EAngle = Math.Max(value, 0); } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Small areas size (pixels)")]
        public virtual int SS_Small { get { return m_Small; } set { m_Small = Math.Max(value, 0); } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Min Amplitude")]
        public virtual int SS_AMin { get { return m_AMin; } set { m_AMin =Math.Max(value,0); } }
        [System.ComponentModel.Category("Mesh generation")]
        [System.ComponentModel.Description("Max Amplitude")]
        public virtual int SS_AMax { get { return m_AMax; } set { m_AMax = Math.Max(value,0); } }

        public MeshParamNF()
        {
        }
        /// <summary>
        /// Copies every setting field; m_inited stays false and m_filename keeps its initializer.
        /// </summary>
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
            m_EDZ=mp.m_EDZ;
            m_EAngle=mp.m_EAngle;
            m_Small = mp.m_Small;
            m_AMin = mp.m_AMin;
            m_AMax = mp.m_AMax;
        }
        /// <summary>
        /// Assigns the fields directly rather than through the property setters, so the
        /// minimum-of-1 and non-negative limits are not applied to loaded values.
        /// </summary>
        public void InitNF(melvania.lib.RSParm.IParams pars)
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

        static MeshParamNF m_Instance = new MeshParamNF();
        public MeshParamNF(melvania.lib.RSParm.IParams pars) { Init(pars); }

        bool m_inited=false;
        public bool IsInited() { return m_inited; }
        /// <summary>
        /// m_inited is set only after InitNF returns, so IsInited stays false if loading throws.
        /// </summary>
        public void Init(melvania.lib.RSParm.IParams pars)
        {
            InitNF(pars);
            m_inited=true;
        }

        public MRMeshBuilder MMBuild(RSPadM rsp, IProjPoint prpt, Matr ct, BitMask vmask, BitMask edg)
        {
            // Falls back to the "D" array when there is no "Z" array. Both casts assume the array
            // types that SSPredicate and EdgePredicate index.
            MemI ZZ=(MemI)rsp.GetBedArray("Z");
            if(ZZ==null) ZZ=(MemI)rsp.GetBedArray("D");
            MemS ZA=(MemS)rsp.GetBedArray("A");
            // With the amplitude test off, a coefficient of 1000 is passed instead, so the
            // amplitude tolerance becomes 1000 times the largest corner amplitude.
            SSPredicate ssp=new SSPredicate(rsp.Grid, ZZ, ZA, edg, m_rcf, m_rdz, m_useAmpVar ? m_ampvar : 1000);
            EdgePredicate ep=new EdgePredicate(rsp.Grid, ZZ, ZA, m_ELen, m_EDZ, m_EAngle);
            MRMeshBuilder vfm=new MRMeshBuilder();
            vfm.VMask=vmask;
            vfm.GR=rsp.Grid;
            vfm.Z=ZZ;
            vfm.Amp=ZA;
            vfm.IPP = prpt;
            vfm.CT = ct;
            // The builder calls these delegates while building; the predicates keep their own
            // references to the grid, Z and amplitude arrays taken here.
            vfm.CheckFunc = new MRCheckFace(ssp.CheckFace);
            vfm.CheckEdge = new MRCheckFace(ep.CheckEdge);
            vfm.Small = m_Small;
            return vfm;
        }
        /// <summary>
        /// The cast means only an MRMeshBuilder, such as the one returned by MMBuild, is accepted;
        /// any other IMeshBuilder throws InvalidCastException.
        /// </summary>
        public void BuildMesh(IMeshBuilder vfm)
        {
            ((MRMeshBuilder)vfm).BuildMesh(m_subsamp?2:1, m_maxssdepth);
        }
        public void BuildSepMesh(IMeshBuilder vfm, string fn)
        {
            // Writes the amplitude layer to fn + ".bmp" before the separated mesh is built; the
            // using block disposes the bitmap once it is saved.
            using (System.Drawing.Bitmap B = melvania.lib.Layers.RGBComposite.MakeBitmap(((MRMeshBuilder)vfm).Amp, "A"))
            { B.Save(fn+".bmp", System.Drawing.Imaging.ImageFormat.Bmp); }
            
            
            ((MRMeshBuilder)vfm).BuildSepMesh(m_subsamp ? 2 : 1, m_maxssdepth, 500, fn);
            ;
        }
    }

    /// <summary>
    /// Edge filter. The edge length and height step limits are in the same units as Z; the angle
    /// limit is in degrees.
    /// </summary>
    class EdgePredicate
    {
        GridRect GR;
        MemI Z;
        MemS Am;
        double m_len, m_dz, m_ang;

        public EdgePredicate(GridRect _gr, MemI _z, MemS _am, double _len, double _dz, double _ang)
        {
            GR = _gr;
            Z = _z;
            Am = _am;
            // Stores the squared length so CheckEdge can compare squared lengths without a square
            // root.
            m_len = _len * _len;
            m_dz = _dz;
            // Stores the cotangent of the angle limit; for 15° this is about 3.732.
            m_ang = 1 / Math.Tan(_ang * Math.PI / 180);

        }
        public bool CheckEdge(int x1, int y1, int x2,int y2)
        {
            double zz = ((double)Z[x1, y1] + Z[x2, y2]) / 2;
            // The horizontal extent of the edge is taken as its mean Z times GR.DX.
            double dl = zz * GR.DX;
            double dz = Math.Abs((double)Z[x1, y1] - Z[x2, y2]);
            // For example, Z = 10000 and 10600 with DX = 0.01 give dl = 103 and dz = 600. Since
            // 600 ≥ 103 × 3.732 ≈ 384, the edge is rejected at the 15° limit.
            if (dz >= m_dz || dz >= dl * m_ang) return false;
            // Compares the squared 3D length against the squared limit. An edge passes only if all
            // three tests pass.
            if (dz * dz + dl * dl >= m_len) return false;
            return true;
        }
    }
    /// <summary>
    /// Merge test for one square of the subsampling grid, checking both height and amplitude.
    /// </summary>
    class SSPredicate
    {
        GridRect GR;
        MemI Z;
        MemS Am;
        BitMask Edges;
        double m_rcf, m_rdz, m_ampvar;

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
        public bool CheckFace(int x, int y, int m, int dm)
        //x,y - нижний левый угол квадрата, m- соответствующий масштаб, dm - шаг субдискритизации
        {
            int i, j;
            // At the finest step, any edge-mask cell in the (m+1)×(m+1) block, borders included,
            // forbids the merge.
            if (dm == 1 && Edges!=null)
            {
                for (i = 0; i <= m; i++)
                {
                    for (j = 0; j <= m; j++)
                        if (Edges[x + i, y + j]) return false;
                }
            }
            double a00 = Am[x, y];
            double a10 = Am[x + m, y];
            double a01 = Am[x, y + m];
            double a11 = Am[x + m, y + m];

            double q00, q10, q01, q11;
            q00 = Z[x, y];
            q10 = Z[x + m, y];
            q01 = Z[x, y + m];
            q11 = Z[x + m, y + m];
            double dl = (q00 + q10 + q01 + q11) / 4 * GR.DX;//линейный размер
            // For example, mean Z 10000 with DX 0.01 gives 100, times coefficient 0.05 gives 5,
            // and the floor of 2000 makes the tolerance 2000.
            dl = Math.Max(dl * m_rcf, m_rdz);//допуск по высоте
            double da = Math.Max(Math.Max(Math.Max(a00, a10), a01), a11) * m_ampvar;//допуск по ампл.
            // dm is the sampling stride, so with dm = 2 only every other row and column of the
            // square is compared.
            for (int n = 0; n <= m; n += dm)
            {
                for (int k = 0; k <= m; k += dm)
                {
                    // Bilinear interpolation of the corners at offset n along x and k along y,
                    // with integer weights divided by m². For m = 4, n = k = 2 it gives the mean
                    // of the four corners.
                    double zz = ((m - k) * (n * q10 + (m - n) * q00) + k * (n * q11 + (m - n) * q01)) / (m * m);
                    double aa = ((m - k) * (n * a10 + (m - n) * a00) + k * (n * a11 + (m - n) * a01)) / (m * m);
                    // A single sample whose difference is at or above either tolerance rejects the
                    // merge; only a square where every sample passes returns true.
                    if (Math.Abs(zz - Z[x + n, y + k]) >= dl) return false;
                    if (Math.Abs(aa - Am[x + n, y + k]) >= da) return false;
                }
            }

            return true;
        }
    }

}
