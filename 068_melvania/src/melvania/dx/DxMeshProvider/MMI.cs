/*
 * Mesh item whose BsMesh is built on demand by an SCrMesh holding the create handler. Instance,
 * GetBounds and CreateHostSpouse all go through SCrMesh.GetObject, so the first of them builds the
 * mesh. Hiding the item, deleting it or clearing its instance discards the cached mesh, so a later
 * access rebuilds it.
 */
using System.Drawing;
using melvania.lib.Gen;
using melvania.lib.GUIInterfaces;
using melvania.lib.GUIInterfaces.MLVInfoProvider;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.dx.DxControl;
using Microsoft.DirectX.Direct3D;
using melvania.DxExport;

namespace melvania.dx.DxMeshProvider
{
    /// <summary>
    /// MeshInfo
    /// </summary>
    public class MMI : MI_WMColored
    {
        public override bool IsVisible
        {
            get { return m_bVis; }
            set
            {
                m_bVis = value;
                // Hiding discards the cached mesh through Clear, which also runs its CleanUp.
                if (!m_bVis)
                    m_scrm.Clear();
            }
        }
	    protected AfterCreateMeshHandler m_AfterCreateMeshHandler;
        protected SCrMesh m_scrm;
	    protected MemI m_VMap;
        private ConstructInfo m_ci;
        public bool IsSolid;
        private BsMesh CreateMesh(MMI mi)
        {
            // The mesh takes the item's current color and is filled from the outputs of m_ci.
            BsMesh mesh = new BsMesh(m_color);
            MemFPT fp3;
            MemIF memifs;
            MemI vertMap;
            m_ci(out fp3, out memifs, out vertMap);
            mesh.Create(fp3,memifs); 
            return mesh;
        }
	

        public MMI(CreateMeshHandler _CreateMeshHandler, string key, MeshStatus sta,
			bool bVis, Matr ct, Color col)
            : base(key, sta, bVis, ct, col)
        {
            // Passes this item to SCrMesh so that the create handler receives it.
            m_scrm = new SCrMesh(_CreateMeshHandler, this);
	    }
        ~MMI()
        {
            m_scrm = null;
            m_VMap = null;
        }
        public ISelfCreator ISCrMesh
        {
            get { return m_scrm; }
        }

        public MemI VMap
        {
            get { return m_VMap; }
            set{m_VMap=value;}
        }
	

        public override object Instance
        {
            get
            {
                return m_scrm.GetObject();
            }
        }
        public bool CreateHostSpouse(S3DirectX d3dDevice,bool multires)
        {
            // This may build the mesh first; the DirectX meshes are made only when absent, and if
            // they already exist the method returns true.
            BsMesh bmesh = (BsMesh)m_scrm.GetObject();
            if (!bmesh.HostSpouseExistsP())
                return bmesh.MakeDxMeshs(d3dDevice.Renderer, multires);
            return true;
        }

        private string m_TexFilename="";
        public string TexFilename
        {
            get { return m_TexFilename; }
            set { m_TexFilename = value; }
        }

        private string m_NormMapFilename="";
        public string NormMapFilename
        {
            get { return m_NormMapFilename; }
            set { m_NormMapFilename = value; }
        }

	    public override Color DxColor
	    {
		    get {return base.DxColor;}
		    set
		    {
                base.DxColor=value;
		    }
	    }

        /// <summary>
        /// Delete dependent objs (DXBrowser)
        /// </summary>
        public override void OnDelete()
        {
            // The IsVisible check keeps Instance from rebuilding a mesh that hiding already
            // cleared, just to reset its resources.
            if (IsVisible)
                ((BsMesh) Instance).InitResources(null, "", "");
            // Clear runs after the reset, so resources are released before the mesh is dropped.
            ISCrMesh.Clear();
        }

        /// <summary>
        /// reset dependent objs (BrowserForm)
        /// </summary>
        public override void OnReset()
        {
            if (IsVisible)
                ((BsMesh)Instance).InitResources(null, "", "");
        }

        /// <summary>
        /// clear my instance (DXBrowser CVE)
        /// </summary>
        public override void OnClearInstance()
        {
            ISCrMesh.Clear();
        }
        
        /// <summary>
        /// Check if object exists
        /// </summary>
        /// <returns>true/false</returns>
        public override bool IsAlive
        {
            get
            {
                // ISCrMesh.IsAlive is checked first so that reading Instance does not build a mesh
                // just to answer.
                if (ISCrMesh.IsAlive)
                    return ((BsMesh)Instance).HostSpouseExistsP();
                return false;
            }
        }

        public override bool GetBounds(out VD3 min, out VD3 max)
        {
            // This builds the mesh if none is cached.
            BsMesh mesh = (BsMesh)ISCrMesh.GetObject(); ;
            return mesh.GetBounds(out min, out max);
        }
    };
}
