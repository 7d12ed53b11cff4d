/*
 * Scene item whose BsMesh is built only when first needed, through an SCrMesh holding the creation
 * handler. Hiding the item drops the cached mesh. Delete and reset free the resources of a visible
 * mesh. Device meshes are made on demand in CreateHostSpouse.
 */
using melvania.DxExport;
using melvania.lib.GUIInterfaces;
using norlania.lib.math.geom;
using norlania.lib.math;
using System.Drawing;
using System.IO;
using norlania.lib;
using melvania.lib;
using melvania.lib.Gen;
using Microsoft.DirectX;
using melvania.dx.DxControl;

namespace melvania.dx.DxMeshProvider
{
	public class MMI:MI_WMColored
	{
		ConstructInfo m_ci;
		protected AfterCreateMeshHandler m_AfterCreateMeshHandler;
		protected SCrMesh m_scrm;
		protected MemI m_VMap;
		public bool IsSolid;
		string m_TexFilename = "";
		/// <summary>
		/// TGA-файл имени имиджа текстуры
		/// </summary>
		public string TexFilename 
		{
			set { m_TexFilename = value; }
			get { return m_TexFilename; } 
		}
		string m_NormMapFilename = "";
		/// <summary>
		/// Имя файла карты нормалей
		/// </summary>
		public string NormMapFilename
		{
			set { m_NormMapFilename = value; }
			get { return m_NormMapFilename; }
		}
	
		public MMI(CreateMeshHandler _CreateMeshHandler, string key, MeshStatus sta, bool bVis, Matr ct, Color col)
			:base(key,sta,bVis,ct,col)
		{
			// Creation is deferred: the handler runs only when the mesh is first requested through
			// Instance or ISCrMesh.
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
			set { m_VMap = value; }
		}

		public override bool IsVisible
		{
			get
			{
				return m_bVis;
			}
			set
			{
				m_bVis = value;
				// Hiding drops the cached mesh; the next request rebuilds it through the handler.
				if (!m_bVis) m_scrm.Clear();
			}
		}

		BsMesh CreateMesh(MMI mi)
		{
			BsMesh msh = new BsMesh(m_color);
			MemFPT fpt;
			MemIF iff;
			MemI vm;
			m_ci(out fpt, out iff, out vm);
			msh.Create(fpt, iff);
			return msh;
		}
		
		#region Abstracts
		public override object Instance
		{
			// Reading Instance creates the mesh if none is cached.
			get { return m_scrm.GetObject(); }
		}

		public bool CreateHostSpouse(S3DirectX d3dDevice, bool multires)
		{
			BsMesh msh = (BsMesh)m_scrm.GetObject();
			// Short-circuits, so MakeDxMeshs runs only when device meshes do not exist yet;
			// d3dDevice must be a DxBase or the cast throws.
			return msh.HostSpouseExistsP() || msh.MakeDxMeshs(((DxBase)d3dDevice).Renderer, multires);
		}

		public override Color DxColor
		{
			get
			{
				return base.DxColor;
			}
			set
			{			
				base.DxColor = value;
			}
		}

		public override void OnDelete()
		{
			// Only a visible item has its mesh resources reset before the cache is cleared.
			if (IsVisible) ((BsMesh)Instance).InitResources(null, "", "");
			ISCrMesh.Clear();
		}

		public override void OnReset()
		{
			if (IsVisible) ((BsMesh)Instance).InitResources(null, "", "");
		}

		public override void OnClearInstance()
		{
			ISCrMesh.Clear();
		}

		public override bool IsAlive
		{
			get
			{
				// Checking ISCrMesh.IsAlive first keeps Instance from building a mesh just to
				// answer.
				return ISCrMesh.IsAlive && ((BsMesh)Instance).HostSpouseExistsP();
			}
		}

		public override bool GetBounds(out VD3 min, out VD3 max)
		{
			// May build the mesh; returns its own bounds without applying WorldMatrix.
			BsMesh msh = (BsMesh)ISCrMesh.GetObject();
			return msh.GetBounds(out min, out max);
		}
		#endregion
	}
}
