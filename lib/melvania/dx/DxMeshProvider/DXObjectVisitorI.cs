/*
 * Wraps an IDXObject as a colored scene item with its own world matrix. The constructor and the
 * DxColor setter push the color to both the wrapped object and the base class, so the two stay in
 * step. Delete and reset calls are passed on to the object only when it is non-null. Bounds come
 * from the object and, under a non-identity WorldMatrix, are moved to follow the transformed
 * center.
 */
using melvania.dx.DxControl;
using norlania.lib.math.geom;
using melvania.lib.GUIInterfaces;
using System.Drawing;
using Microsoft.DirectX;

namespace melvania.dx.DxMeshProvider
{
	public class DXObjectVisitorI:MI_WMColored
	{
		IDXObject m_Obj;

		public DXObjectVisitorI(IDXObject obj, string key, MeshStatus sta, bool bVis, Matr ct, Color col)
			:base(key,sta,bVis,ct,col)
		{
			m_Obj = obj;
			m_Obj.DXColor = col;
		}

		public override Color DxColor
		{
			get
			{
				return base.DxColor;
			}
			set
			{
				m_Obj.DXColor = value;
				base.DxColor = value;
			}
		}

		#region MI Abstracts
		public override void OnDelete()
		{
			if (m_Obj != null) m_Obj.OnDelete();
		}

		public override void OnReset()
		{
			if (m_Obj != null) m_Obj.OnReset();
		}
		public override void OnClearInstance()
		{

		}
		public override object Instance
		{
			get { return m_Obj; }
		}
		public override bool IsAlive
		{
			get { return m_Obj != null; }
		}
		public override bool GetBounds(out VD3 min, out VD3 max)
		{
			bool b = m_Obj.GetBounds(out min, out max);
			// With a non-identity matrix, the box center is transformed and a cube of half-side d
			// (half of min.Dist(max)) is built around it; e.g. min (0,0,0) and max (2,2,2) give
			// center (1,1,1), which a translation by (10,0,0) moves to (11,1,1).
			if (WorldMatrix != Matrix.Identity)
			{
				double minx = (max.X + min.X) / 2;
				double miny = (max.Y + min.Y) / 2;
				double minz = (max.Z + min.Z) / 2;
				double d = min.Dist(max)/2;

				Vector3 cent = new Vector3((float)minx, (float)miny, (float)minz);
				Vector3 cent1 = Vector3.TransformCoordinate(cent, WorldMatrix);

				minx = cent1.X;
				miny = cent1.Y;
				minz = cent1.Z;
				min.X = minx-d; min.Y = miny-d; min.Z = minz - d;
				max.X = minx+d; max.Y = miny+d; max.Z = minz + d;
				
				return b;
			}
			return b;
		}
		
		#endregion
	}
}
