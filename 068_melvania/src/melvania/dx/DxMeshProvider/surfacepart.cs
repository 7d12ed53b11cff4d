/*
 * Holds one piece of a mesh part as its own triangle list and turns it into a Direct3D mesh. The
 * constructor copies the face indices and a table of indices into the shared part's vertex arrays,
 * and builds an axis-aligned box from the referenced positions. MakeDxMesh later uses that table
 * to build position, normal and colour vertices, then hands them with the faces to
 * S3DirectX.Create3DMesh and stores the result in Mesh.
 */
namespace melvania.dx.DxMeshProvider
{
	using System;
	using System.Drawing;
	using norlania.lib.math;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;
	using melvania.dx.DxControl;
	
	public class SurfacePart
	{
		private const uint ALFAVALUE = 0xFF;

		public BoundBoxAA BBox;
		private int NFace;
		public int NVert;
		private norlania.lib.math.MemUS Faces;
		/// <summary>
		/// Maps each local vertex slot i to an index into Part.V, Part.Norm and Part.VC; the face
		/// entries index the local slots, since the vertex array built from them has NVert entries.
		/// </summary>
		public norlania.lib.math.MemI VertRef;
		public melvania.DxExport.MeshPart Part;
		public Microsoft.DirectX.Direct3D.BaseMesh Mesh;

		public SurfacePart(int _NVert, norlania.lib.math.MemI pVert, int _NFace, norlania.lib.math.MemUS pFace, melvania.DxExport.MeshPart part)
		{
			NFace = _NFace;
			NVert = _NVert;
			Faces = new norlania.lib.math.MemUS(3 * NFace);
			VertRef = new norlania.lib.math.MemI(NVert);
			int i;

			for (i = 0; i < 3 * NFace; i++)
				Faces[i] = pFace[i];

			float	xmin = float.MaxValue, 
				xmax = float.MinValue, 
				ymin = xmin, 
				ymax = xmax, 
				zmin = xmin, 
				zmax = xmax;
			for (int j = 0; j < NVert; j++)
			{
				VertRef[j] = pVert[j];
				int ij = VertRef[j];
				xmin = Math.Min(xmin,part.V[ij].X);
				xmax = Math.Max(xmax,part.V[ij].X);
				ymin = Math.Min(ymin,part.V[ij].Y);
				ymax = Math.Max(ymax,part.V[ij].Y);
				zmin = Math.Min(zmin,part.V[ij].Z);
				zmax = Math.Max(zmax,part.V[ij].Z);
			}
			// Passes the minimum corner and the three corners reached from it by stepping to the
			// maximum along x, y and z in turn.
			BBox = new BoundBoxAA(new Vector3(xmin,ymin,zmin),new Vector3(xmax,ymin,zmin),new Vector3(xmin,ymax,zmin)
				,new Vector3(xmin,ymin,zmax));
			Part = part;
		}

		public void MakeDxMesh(Device d3dDevice,bool bMulRes)
		{
			// The three-argument FromArgb takes red, green and blue, so this default is opaque
			// pure red.
			MakeDxMesh(d3dDevice,bMulRes,Color.FromArgb((int)ALFAVALUE,0,0));
		}
		public void MakeDxMesh(Device d3dDevice,bool bMulRes,Color defcolor)
		{
			MemMYVERTEX verts = new MemMYVERTEX(NVert);
			int defColor = defcolor.ToArgb();

			for (int i = 0; i < NVert; i++)
			{
				int j = VertRef[i];
				if (Part.VC != null)
				{
					defColor = Part.VC[j];
					uint col = (uint)(defColor<<8); 
					col >>= 24;
				}
				makeMyVertex(verts,Part.V,Part.Norm,i,j,defColor);
			}
			Mesh = S3DirectX.Create3DMesh(d3dDevice,NVert,verts,NFace*3,Faces,bMulRes);
		}

		private static void makeMyVertex(MemMYVERTEX verts, melvania.DxExport.MemFPT V,melvania.DxExport.MemFPT N, 
			int iv, int idx, int color)
		{
			MYVERTEX verti = verts[iv];
			verti.p.X = V[idx].X;
			verti.p.Y = V[idx].Y;
			verti.p.Z = V[idx].Z;
			verti.n.X = N[idx].X;
			verti.n.Y = N[idx].Y;
			verti.n.Z = N[idx].Z;
			// Alpha is forced to 0xFF, so every vertex is opaque whatever the per-vertex colour
			// held.
			verti.dc = color|unchecked((int)0xFF000000);
			verts[iv] = verti;
		}
	}
}
