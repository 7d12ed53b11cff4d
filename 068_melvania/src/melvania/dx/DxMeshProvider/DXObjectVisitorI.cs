/*
 * Wraps an IDXObject so it can be handled as a colored, transformable mesh item. Color changes go
 * to both the wrapped object and the base, and delete and reset calls are passed through to it.
 * Bounds come from the object; when a world matrix other than identity is set, they are replaced
 * by a cube around the transformed center.
 */
using System.Drawing;
using melvania.lib.GUIInterfaces;
using melvania.dx.DxControl;
using norlania.lib.math.geom;
namespace melvania.dx.DxMeshProvider
{
    /// <summary>
    /// DXO Visitor
    /// </summary>
    public class DXObjectVisitorI : MI_WMColored
    {
        private IDXObject m_Obj;
        public DXObjectVisitorI(IDXObject obj,string key, MeshStatus sta,
            bool bVis, Matr ct, Color col)
            : base(key, sta, bVis, ct, col)
        {
            m_Obj = obj;
            // Pushes the constructor color to the wrapped object so that it and the base agree
            // from the start.
            m_Obj.DXColor = col;
        }

        public override Color DxColor
        {
            get{return base.DxColor;}
            // Sets the object first, then the base; the base setter goes through MaterialColor,
            // which raises OnDxColorChanged.
            set{m_Obj.DXColor=value;base.DxColor=value;}
        }

        public override void OnDelete()
        {
            if (m_Obj != null)
                m_Obj.OnDelete();
        }

        public override void OnReset()
        {
            if (m_Obj != null)
                m_Obj.OnReset();
        }

        public override void OnClearInstance() { }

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
            bool ret = m_Obj.GetBounds(out min, out max);
            // With an identity world matrix, the object's own bounds are returned unchanged.
            if (WorldMatrix == Microsoft.DirectX.Matrix.Identity)
                return ret;
            double dX = (max.X + min.X) / 2;
            double dY = (max.Y + min.Y) / 2;
            double dZ = (max.Z + min.Z) / 2;
            // Uses the box center and half of min.Dist(max) as a radius. For example, min (0,0,0)
            // and max (2,2,2) give a center of (1,1,1).
            double rad = min.Dist(max) / 2;
            Microsoft.DirectX.Vector3 gg =
                new Microsoft.DirectX.Vector3((float)dX, (float)dY, (float)dZ);
            Microsoft.DirectX.Vector3 ff =
                Microsoft.DirectX.Vector3.TransformCoordinate(gg, WorldMatrix);
            dX = ff.X;dY=ff.Y;dZ=ff.Z;
            // Only the center is transformed, and the result is a cube of half-width rad around
            // it, so no box corners are transformed.
            min.X = dX - rad; min.Y = dY - rad; min.Z = dZ - rad;
            max.X = dX + rad; max.Y = dY + rad; max.Z = dZ + rad;
            return ret;
        }
    }
}
