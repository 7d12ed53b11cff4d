/*
 * Builds renderable mesh chunks from indexed triangle parts. Create fills per-vertex normals by
 * summing face normals onto each face's vertices and normalising them. SplitMesh then cuts each
 * part into SurfacePart chunks small enough for 16-bit indices, and MakeDxMeshs later turns every
 * chunk into a device mesh. The file and IV entry points all end in Create(MeshPart[]).
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using melvania.DxExport;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.dx.DxMeshProvider
{
	public class SplittedMesh
	{
		public SurfacePart[] Meshes;
		public MeshPart[] Parts;
		public void MakeDxMeshs( Device d3dDevice, bool bMulRes, System.Drawing.Color defcolor )
		{
			for( int i=0; i<Meshes.Length; i++ )
				Meshes[i].MakeDxMesh( d3dDevice, bMulRes, defcolor );
		}

		private static void AddNorm( MemFPT N, MemFPT V, int N1, int N2, int N3 )
		{
			AddNorm( N, V, N1, N2, N3, true, true, true );
		}

		/// <summary>
		/// The face normal is (V3-V1)x(V2-V1), left unnormalised so that its length, twice the
		/// triangle area, gives larger faces more weight. The flags leave selected vertices
		/// untouched.
		/// </summary>
		private static void AddNorm( MemFPT N, MemFPT V, int N1, int N2, int N3, bool chgN1, bool chgN2, bool chgN3 )
		{
			float normx = -(V[N2].Y-V[N1].Y)*(V[N3].Z-V[N1].Z) + (V[N2].Z-V[N1].Z)*(V[N3].Y-V[N1].Y);
			float normy = -(V[N2].Z-V[N1].Z)*(V[N3].X-V[N1].X) + (V[N2].X-V[N1].X)*(V[N3].Z-V[N1].Z);
			float normz = -(V[N2].X-V[N1].X)*(V[N3].Y-V[N1].Y) + (V[N2].Y-V[N1].Y)*(V[N3].X-V[N1].X);
			if( chgN1 )
			{
				FPoint n = N[N1];
				n.X = n.X + normx;
				n.Y = n.Y + normy;
				n.Z = n.Z + normz;
				N[N1] = n;
			}
			if( chgN2 )
			{
				FPoint n = N[N2];
				n.X = n.X + normx;
				n.Y = n.Y + normy;
				n.Z = n.Z + normz;
				N[N2] = n;
			}
			if( chgN3 )
			{
				FPoint n = N[N3];
				n.X = n.X + normx;
				n.Y = n.Y + normy;
				n.Z = n.Z + normz;
				N[N3] = n;
			}
		}
		/// <summary>
		/// Scales the stored vector to unit length in place.
		/// </summary>
		private static void NormNorm( MemFPT V, int i )
		{
			FPoint n = V[i];
			float normc = (float) Math.Sqrt(n.X*n.X + n.Y*n.Y + n.Z*n.Z);
			n.X = n.X/normc;
			n.Y = n.Y/normc;
			n.Z = n.Z/normc;
			V[i] = n;
		}
		public bool Create( MemFPT pts, MemIF fs )
		{
			return Create( pts.Length, pts, fs.Length, fs , null );
		}
		public bool Create( MemFPT pts, MemIF fs, MemI Col )
		{
			return Create( pts.Length, pts, fs.Length, fs , Col );
		}

		public bool Create( int NV, MemFPT V, int NF, MemIF F, MemI Col )
		{
			MeshPart[] mps = new MeshPart[1];
			mps[0] = new MeshPart();
			mps[0].NV = NV;
			mps[0].V = V;
			mps[0].NF = NF;
			mps[0].F = F;
			mps[0].VC = Col;
			return Create( mps );
		}
		public bool Create( MeshPart[] parts )
		{
			Parts = parts;
			for( int j=0; j<parts.Length; j++ )
			{
				// An existing Norm array is added to rather than cleared. ActiveNorm, when
				// present, limits which vertices receive contributions.
				if( parts[j].Norm == null )
					parts[j].Norm = new MemFPT(parts[j].NV);
				// computing normal
				for( int i=0; i<parts[j].NF; i++ )
				{
					int v1 = parts[j].F[i].v1;
					int v2 = parts[j].F[i].v2;
					int v3 = parts[j].F[i].v3;
					if( parts[j].ActiveNorm != null )
						AddNorm( parts[j].Norm, parts[j].V, v1, v2, v3, parts[j].ActiveNorm[v1], parts[j].ActiveNorm[v2], parts[j].ActiveNorm[v3] );
					else
						AddNorm( parts[j].Norm, parts[j].V, v1, v2, v3 );
				}
				for( int i=0; i<parts[j].NV; i++ )
					NormNorm( parts[j].Norm, i );
			}

			// split in normal parts.
			SplitMesh();
			return true;
		}

		/// <summary>
		/// Bounding box over every vertex of every part. With no vertices, min stays at
		/// float.MaxValue and max at float.MinValue.
		/// </summary>
		public bool GetBounds( out VD3 min, out VD3 max )
		{
			float minx = float.MaxValue, maxx = float.MinValue;
			float miny=minx, maxy=maxx;
			float minz=minx, maxz=maxx;
			for( int j=0; j<Parts.Length; j++ )
				for( int i=0; i<Parts[j].NV; i++ )
				{
					minx = Math.Min( minx, Parts[j].V[i].X );
					maxx = Math.Max( maxx, Parts[j].V[i].X );
					miny = Math.Min( miny, Parts[j].V[i].Y );
					maxy = Math.Max( maxy, Parts[j].V[i].Y );
					minz = Math.Min( minz, Parts[j].V[i].Z );
					maxz = Math.Max( maxz, Parts[j].V[i].Z );
				}
			min = new VD3(minx, miny, minz );
			max = new VD3(maxx, maxy, maxz );
			return true;
		}

		/// <summary>
		/// Converts the F index list to triangles with ReadMeshFile.ConvertIVtoTriangles, then
		/// builds without vertex colors.
		/// </summary>
		public bool CreateFromIV( int NV, MemFPT V, int NF, MemI F)
		{
			int NFT;
			MemIF FT;
			ReadMeshFile.ConvertIVtoTriangles( NF, F, out NFT, out FT );
			return Create( NV, V, NFT, FT, null );
		}

		/// <summary>
		/// Chunks each part's faces in order. ind maps a part vertex to its chunk-local index, with
		/// 0xffff meaning not yet used in this chunk. V collects the part indices of the chunk's
		/// vertices, and F the local triangle indices.
		/// </summary>
		void SplitMesh()
		{
			const int MAX_V = 64000;
			const ushort U_ERR = 0xffff;
			ArrayList mesh_parts = new ArrayList();
			ushort nv = U_ERR;
			MemI V = new MemI(MAX_V);
			MemUS F = new MemUS(MAX_V*3);

			for( int p=0; p<Parts.Length; p++ )
			{
				MemUS ind = new MemUS(Parts[p].NV);
				int afix = 0;
				while( afix < Parts[p].NF )
				{
					// set all index to err
					for( int i=0; i<Parts[p].NV; i++ )
						ind[i] = nv;
					int npts=0, sz=0;
					// A face is added only while three new vertices still fit under MAX_V and the
					// face count is below MAX_V. For example, faces that share no vertices stop
					// after 21333 faces and 63999 vertices.
					for( ; npts<MAX_V-3 && sz < MAX_V && afix<Parts[p].NF; sz++, afix++ )
					{
						for( int v=0; v<3; v++ )
						{
							int acur;
							switch(v)
							{
								case 0: acur = Parts[p].F[afix].v1; break;
								case 1: acur = Parts[p].F[afix].v2; break;
								default:acur = Parts[p].F[afix].v3; break;
							}
							ushort val = ind[acur];
							if( val == nv )
							{
								V[npts] = acur;
								val = (ushort) npts;
								ind[acur] = val;
								npts++;
							}
							F[3*sz+v] = val;
						}
					}
					// The same V and F buffers are passed for every chunk and are refilled by the
					// next one.
					mesh_parts.Add( new SurfacePart( npts, V, sz, F, Parts[p] ) );
				}
			}
			Meshes = (SurfacePart[]) mesh_parts.ToArray(typeof(SurfacePart) );
		}
		public bool ReadFromFile( BinaryReader fp )
		{
			return _ReadFromFile( fp );
		}
		public bool _ReadFromFile( BinaryReader fp )
		{
			int len;
			MeshPart[] o;
			// Returns false when ReadMeshFile.ReadMesh fails; otherwise builds from the parts it
			// read.
			if( ReadMeshFile.ReadMesh(fp, out o, out len ) )
				return Create( o );
			return false;
		}
		public bool FromMeshFile( string fn )
		{
			return false;
		}
	}
}
