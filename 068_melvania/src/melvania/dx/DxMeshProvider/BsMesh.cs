/*
 * Turns triangle meshes from DirectX .x files, binary STL files, .mesh files or other binary
 * streams into a SplittedMesh of sub-meshes, then builds and draws their Direct3D meshes.
 * ReadFromXFile and ReadFromStlFile first convert to point and face lists, push the model down
 * along Z and pass it to one of the Create overloads, each of which replaces m_SM. MakeDxMeshs
 * must then run once before the vertex-buffer methods (BoundBox, SetColor, PickPoint) can work.
 * Render culls each sub-mesh and, when a texture part applies, copies that part of the image into
 * a render-target texture and sets the shader's UV mapping values.
 */
namespace melvania.dx.DxMeshProvider
{
	using System;
	using System.IO;
	using System.Drawing;
	using melvania.lib.Gen;
	using melvania.dx.DxControl;
	using norlania.lib.math;
	using norlania.lib.math.geom;
	using melvania.DxExport;

	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;

	public class BsMesh : DXObject
	{
		const int TRICORRECTION = 10;

		/// <summary>
		/// Holds the sub-meshes and their parts; null until a Read or Create method runs.
		/// </summary>
		public SplittedMesh m_SM;
		/// <summary>
		/// Gets or replaces the Direct3D mesh of sub-mesh idx; this works only after MakeDxMeshs
		/// has built the meshes.
		/// </summary>
		public BaseMesh this[int idx] {
			get { return m_SM.Meshes[idx].Mesh; } 
			set { m_SM.Meshes[idx].Mesh = value;} 
		}

		private string m_TexFilename = "";
		private string m_NormFilename = "";

		/// <summary>
		/// Color passed to SplittedMesh.MakeDxMeshs when the device meshes are built.
		/// </summary>
		Color color;
		/// <summary>
		/// Set once MakeDxMeshs has built the device meshes; LoadIn clears it so they are built
		/// again.
		/// </summary>
		bool m_binited = false;

		/// <summary>
		/// Drops only the texture reference; the surfaces, the normal map and the meshes are kept.
		/// </summary>
		public void CleanUp()
		{
			m_Texture = null;
		}
		/// <summary>
		/// Returns whether the device meshes have been built, the same flag MakeDxMeshs checks.
		/// </summary>
		public bool HostSpouseExistsP()
		{
			return m_binited;
		}

		Surface m_TexImage;
		Texture m_Texture;
		ImageInformation m_TexInfo;

		Surface m_NormImage;
		Texture m_Normals;
		ImageInformation m_NormInfo;

		public BsMesh(Color _color)
		{
			m_SM = null;
			color = _color;
		}
		/// <summary>
		/// Chooses the CustomVertex layout from the vertex stride alone, e.g. 32 bytes = position,
		/// normal and UV (3+3+2 floats × 4 bytes); any stride not listed falls back to
		/// PositionOnly.
		/// </summary>
		Type GetVertType(Mesh pMesh)
		{
			VertexFormats vertFormat = pMesh.VertexFormat;
			switch(pMesh.NumberBytesPerVertex) {
				case 32:
					 return typeof(CustomVertex.PositionNormalTextured);
				case 28:
					return typeof(CustomVertex.PositionNormalColored);
				case 24:
					return typeof(CustomVertex.PositionNormal);
				case 20:
					return typeof(CustomVertex.PositionTextured);
				case 16:
					return typeof(CustomVertex.PositionColored);
				case 12:
					return typeof(CustomVertex.PositionOnly);
			}	// end of switch
			return typeof(CustomVertex.PositionOnly);
		}


		/// <summary>
		/// Reads the position out of a boxed vertex of any layout GetVertType can return; anything
		/// else is cast as PositionOnly.
		/// </summary>
		void GetXCoordinates(object ob, out float X, out float Y, out float Z)
		{
			if(ob is CustomVertex.PositionNormalTextured) {
				CustomVertex.PositionNormalTextured pv = (CustomVertex.PositionNormalTextured)ob;
				X = pv.X; Y = pv.Y; Z = pv.Z; return;
			} else if(ob is CustomVertex.PositionNormalColored) {
				CustomVertex.PositionNormalColored pv = (CustomVertex.PositionNormalColored)ob;
				X = pv.X; Y = pv.Y; Z = pv.Z; return;
			} else if(ob is CustomVertex.PositionNormal) {
				CustomVertex.PositionNormal pv = (CustomVertex.PositionNormal)ob;
				X = pv.X; Y = pv.Y; Z = pv.Z; return;
			} else if(ob is CustomVertex.PositionTextured) {
				CustomVertex.PositionTextured pv = (CustomVertex.PositionTextured)ob;
				X = pv.X; Y = pv.Y; Z = pv.Z; return;
			} else if(ob is CustomVertex.PositionColored) {
				CustomVertex.PositionColored pv = (CustomVertex.PositionColored)ob;
				X = pv.X; Y = pv.Y; Z = pv.Z; return;
			} 
			CustomVertex.PositionOnly pt = (CustomVertex.PositionOnly)ob;
			X = pt.X; Y = pt.Y; Z = pt.Z;
		}

		public bool ReadFromXFile(Device d3dDevice, string fn)
		{
			// Despite its name, gmin is updated with Math.Max and ends up as the largest Z; gmax
			// is the largest |X| or |Y|.
			float gmax = float.MinValue;
			float gmin = float.MinValue;
			Mesh mesh = null;
			try {
				mesh = Mesh.FromFile(fn, MeshFlags.Managed | MeshFlags.SystemMemory, d3dDevice);
			} catch(Exception e) {
				LogWin.TraceError(e);
				return false;
			}
			if(mesh == null)
				return false;
			int NV = mesh.NumberVertices;
			MemFPT pts = new MemFPT(NV);
			FPoint P = new FPoint();
			Type pVertType = GetVertType(mesh);
			// The lock returns an array of the layout chosen from the stride, so GetXCoordinates
			// can unbox each entry.
			Array pData = mesh.LockVertexBuffer(pVertType, LockFlags.ReadOnly, NV);
			for(int i=0; i<NV; i++) {
				object vert = (object)pData.GetValue(i);
				GetXCoordinates(vert, out P.X,out P.Y,out P.Z);
				gmax = Math.Max(gmax, Math.Abs(P.X));
				gmax = Math.Max(gmax, Math.Abs(P.Y));
				gmin = Math.Max(gmin, P.Z);
				pts[i] = P;
			}
			mesh.UnlockVertexBuffer();
			int NF = mesh.NumberFaces;
			// Indices are read as 16-bit values, three per face.
			ushort[] pInd = (ushort[])mesh.LockIndexBuffer(typeof(System.UInt16), LockFlags.ReadOnly, NF*3);
			// Builds a face list of four entries per triangle, three indices followed by -1 as end
			// marker, the form CreateFromIV hands to ConvertIVtoTriangles.
			MemI F = new MemI(NF * 4);
			for(int i=0; i<NF; i++){
				int I = 3 * i;
				int J = 4 * i;
				F[J] =   pInd[I];
				F[J+1] = pInd[I+1];
				F[J+2] = pInd[I+2];
				F[J+3] = -1;
			}
			mesh.UnlockIndexBuffer();
			// Moves the model so its top lies ten times its XY extent below Z = 0; e.g. max
			// |X|,|Y| = 2 and max Z = 3 give shift = 23, so Z = 3 becomes -20.
			float shift = gmin + gmax*10;
			int L = pts.Length;
			for(int i=0; i<L; i++) {
				P = pts[i];
				P.Z -= shift;
				pts[i] = P;
			}

			int LF = F.Length;
			return CreateFromIV(L, pts, LF, F);
		}


		public bool ReadFromStlFile(Device d3dDevice, string fn)
		{
			float gmax = float.MinValue;
			float gmin = float.MinValue;
			int NV = 0;
			MemFPT pts = null;
			MemI F = null;
			MemIF fs = null;
			FPoint P = new FPoint();
			Stream sin = null;
			try {
				sin = File.OpenRead(fn);
				BinaryReader br = new BinaryReader(sin);
				// Skips the 80-byte header; the following Int32 is the facet count.
				for(int i=0; i<80; i++)
					br.ReadByte();
				NV = br.ReadInt32();
				// each facet takes 50 bytes after the 80-byte header and 4-byte count
				if(NV < 1 || NV > (sin.Length - 84) / 50)
					return false;
				// From here NV counts vertices: each facet gets three vertices of its own, none
				// are shared.
				NV *= 3;
				pts = new MemFPT(NV);
				// F holds one ARGB color per vertex, not face indices.
				F = new MemI(NV);
				fs = new MemIF(NV/3);
				int iV = 0;

				const ushort red    = 0x7c00;
				const ushort green  = 0x03E0;
				const ushort blue   = 0x001F;
				float COL = 255f/((int)red >> TRICORRECTION);	// 255/(32-1)= 8.225806
				// Each facet record is a normal (read and not used), three vertices and a 16-bit
				// attribute word.
				for(int i=0; i<NV; i += 3) {
					float eX = br.ReadSingle();
					float eY = br.ReadSingle();
					float eZ = br.ReadSingle();
					for(int k=0; k<3; k++) {
						P.X = br.ReadSingle();
						P.Y = br.ReadSingle();
						P.Z = br.ReadSingle();
						pts[iV++] = P;
						gmax = Math.Max(gmax, Math.Abs(P.X));
						gmax = Math.Max(gmax, Math.Abs(P.Y));
						gmin = Math.Max(gmin, P.Z);
					}
					IntFace iF = fs[i/3];
					int inds = i+0;
					// The indices are stored in reverse order, which flips the winding of every
					// STL facet.
					iF.Set(inds+2, inds+1, inds);
					fs[i/3] = iF;

					int color = br.ReadUInt16();
					// The attribute is taken as 5-5-5 RGB; e.g. 0x7FFF gives 31 per channel, and
					// 31 × 8.2258 = 255 for each of R, G and B.
					byte R = (byte)(((ushort)(color & red  ) >> TRICORRECTION) * COL);
					byte G = (byte)(((ushort)(color & green) >> 5) * COL);
					byte B = (byte)( (ushort)(color & blue) * COL);
					Color cl = Color.FromArgb(R, G, B);
					int clr = cl.ToArgb();
					
					// All three vertices of a facet get the facet color.
					F[inds] = F[inds+1] = F[inds+2] = clr;
				}
			} catch(Exception e) {
				LogWin.TraceError(e);
				return false;
			} finally {
				if(sin != null)
					sin.Close();
			}
			// Same downward shift as in ReadFromXFile, using the largest Z and the largest
			// |X|,|Y|.
			float shift = gmin + gmax*10;
			int L = pts.Length;
			for(int i=0; i<L; i++) {
				P = pts[i];
				P.Z -= shift;
				pts[i] = P;
			}
			return Create(pts, fs, F);
		}

		/// <summary>
		/// Runs only once; further calls return true until LoadIn clears the flag. Fails when no
		/// SplittedMesh or no sub-mesh exists.
		/// </summary>
		public bool MakeDxMeshs(Device d3dDevice, bool bMulRes)
		{
			if(m_binited)
				return true;
			if(m_SM==null)
				return false;
			if(m_SM.Meshes.Length==0)
				return false;
			m_SM.MakeDxMeshs(d3dDevice, bMulRes, color);
			m_binited = true;
			return true;
		}


		/// <summary>
		/// After MakeDxMeshs the bounds come from the vertex buffers under the identity matrix;
		/// before that from the SplittedMesh data; false when neither exists.
		/// </summary>
		public override bool GetBounds(out VD3 min, out VD3 max)
		{
			min = new VD3(0,0,0);
			max = new VD3(0,0,0);
			if(m_binited) {
				Matrix M = Matrix.Identity;
				return BoundBox(ref M, out min, out max);
			}
			
			if(m_SM != null) {
				m_SM.GetBounds(out min, out max);
				return true;
			}
			return false;
		}
		public bool ReadFromFile(string fn, Color _color)
		{
			try {
				m_SM = new SplittedMesh();
				// The extension check ignores case; any other file is read as a binary stream by
				// SplittedMesh.ReadFromFile.
				if(fn.ToLower().EndsWith(".mesh"))
					return m_SM.FromMeshFile(fn);
				else {
					Stream sin = File.OpenRead(fn);
					BinaryReader br = new BinaryReader(sin);
					bool b = m_SM.ReadFromFile(br);
					br.Close();
					sin.Close();
					return b;
				}
			}
			catch(Exception) {
				// Any failure, including opening the file, is reported in a message box and gives
				// false.
				System.Windows.Forms.MessageBox.Show("Failed to load mesh from file: "+fn, "Error");
				return false;
			}
		}


		/// <summary>
		/// Converts a -1-terminated face list into triangles, then builds the mesh from them.
		/// </summary>
		public bool CreateFromIV(int NV, MemFPT V, int NF, MemI F)
		{
			int nFaces;
			MemIF faces;
			ReadMeshFile.ConvertIVtoTriangles(NF, F, out nFaces, out faces);
			return Create(NV, V, nFaces, faces);
		}

		public bool Create(MemFPT pts, MemIF fs) {
			m_SM = new SplittedMesh();
			return m_SM.Create(pts,fs);
		}
		public bool Create(MemFPT pts, MemIF fs, MemI VCol) {
			// Without vertex colors this falls back to the two-argument overload.
			if(VCol==null)
				return Create(pts,fs);
			m_SM = new SplittedMesh();
			return m_SM.Create(pts.Length,pts, fs.Length,fs, VCol);
		}
		public bool Create(int NV, MemFPT V, int NF, MemIF F) {
			m_SM = new SplittedMesh();
			return m_SM.Create(NV, V, NF, F, null);
		}
		public bool Create(int NV, MemFPT V, int NF, MemIF F, MemI VCol)
		{
			m_SM = new SplittedMesh();
			return m_SM.Create(NV, V, NF, F, VCol);
		}

		/// <summary>
		/// Caches the texture and normal map by file name: a changed name drops the cached texture
		/// and surface so they are created again. Returns false when the texture name is empty or
		/// its loading fails; a normal-map failure only clears m_NormFilename and still returns
		/// true.
		/// </summary>
		public bool InitResources(S3DirectX d3dDevice, string filename, string normfilename)
		{
			if(m_TexFilename != filename) {
				m_TexImage = null;
				m_Texture = null;
				m_TexFilename = filename;
			}
			if(m_NormFilename != normfilename) {
				m_NormImage = null;
				m_Normals = null;
				m_NormFilename = normfilename;
			}
			try
			{
				if(m_TexFilename!=null && m_TexFilename!="")
				{
					m_TexInfo = TextureLoader.ImageInformationFromFile(m_TexFilename);
					Device Renderer = d3dDevice.Renderer;

					// The texture is a render target clamped to the device's maximum size, while
					// m_TexImage holds the full image in system memory; Render copies regions from
					// one into the other.
					if(m_Texture == null)
						m_Texture = new Texture(Renderer,
							Math.Min(m_TexInfo.Width,Renderer.DeviceCaps.MaxTextureWidth),
							Math.Min(m_TexInfo.Height,Renderer.DeviceCaps.MaxTextureHeight), 1,
							Usage.RenderTarget, d3dDevice.Renderer.DisplayMode.Format, Pool.Default);

					if(m_TexImage==null) {
						m_TexImage = Renderer.CreateOffscreenPlainSurface(m_TexInfo.Width, m_TexInfo.Height,
							d3dDevice.Renderer.DisplayMode.Format, Pool.SystemMemory);
						SurfaceLoader.FromFile(m_TexImage, m_TexFilename, Filter.Triangle | Filter.Dither, 0);
					}
				} else
					return false;
			}
			catch
			{
				m_TexFilename = "";
				return false;
			}
			try
			{
				if(m_NormFilename != null && m_NormFilename != "")
				{
					m_NormInfo = TextureLoader.ImageInformationFromFile(m_NormFilename);
					Device Renderer = d3dDevice.Renderer;
					if(m_Normals == null)
						m_Normals = new Texture(Renderer,
							Math.Min(m_NormInfo.Width,Renderer.DeviceCaps.MaxTextureWidth),
							Math.Min(m_NormInfo.Height,Renderer.DeviceCaps.MaxTextureHeight), 1,
							Usage.RenderTarget, d3dDevice.Renderer.DisplayMode.Format, Pool.Default);
					if(m_NormImage==null) {
						m_NormImage = Renderer.CreateOffscreenPlainSurface(m_NormInfo.Width, m_NormInfo.Height,
							d3dDevice.Renderer.DisplayMode.Format, Pool.SystemMemory);
						SurfaceLoader.FromFile(m_NormImage, m_NormFilename, Filter.Triangle | Filter.Dither, 0);
					}
				} 
			}
			catch(Exception)
			{
				m_NormFilename = "";
			}
			return true;
		}
		/// <summary>
		/// Culling state, refreshed from the view and projection matrices at the start of each
		/// Render.
		/// </summary>
		CULLINFO m_Cull = new CULLINFO();
		/// <summary>
		/// The texture part last copied into m_Texture during the current Render; regions are
		/// copied only when it changes, and it is reset at the end so the next frame copies again.
		/// </summary>
		DxExport.TexturePart m_lastRenderedPart = null;
		public void Render(S3DirectX d3dDevice, Effect effect, string filename, string normfilename, Matrix WM)
		{
			Device Dev = d3dDevice.Renderer;
			m_Cull.Update(Dev.Transform.View, Dev.Transform.Projection);

			for(int j=0; j<m_SM.Meshes.Length; j++) {
				bool tex = false;
				bool norm = false;
				BoundBoxAA bbx = m_SM.Meshes[j].BBox;
				MeshPart part = m_SM.Meshes[j].Part;
				bbx.WM = WM;
				// A nonzero result means the sub-mesh's box, placed by WM, is at least partly in
				// view.
				uint culling = m_Cull.CullObject(bbx.Corners, bbx.Planes);
				if(culling != 0) {
					// Texturing needs a part with a non-empty rectangle and a successful
					// InitResources.
					if(part.Tex != null && this.InitResources(d3dDevice, filename, normfilename)
						&& part.Tex.X0 < part.Tex.X1 && part.Tex.Y0 < part.Tex.Y1) {
						if(m_lastRenderedPart != part.Tex) {
							Surface SM = m_Texture.GetSurfaceLevel(0);
							// Turns the part's rectangle into image pixels, with Y measured from
							// the top; e.g. X0 = 0.25, X1 = 0.5 on a 1024-pixel image gives x =
							// 256, dx = 256.
							int x = (int)Math.Floor(part.Tex.X0 * m_TexInfo.Width);
							int y = (int)Math.Floor((1-part.Tex.Y1) * m_TexInfo.Height);
							int dx = (int)Math.Ceiling((part.Tex.X1 - part.Tex.X0) * m_TexInfo.Width);
							int dy = (int)Math.Ceiling((part.Tex.Y1 - part.Tex.Y0) * m_TexInfo.Height);
							int N = SM.Description.Width;
							int M = SM.Description.Height;

							int vdx = Math.Max(0, m_TexInfo.Width-(x+dx+1));
							int vdy = Math.Max(0, m_TexInfo.Height-(y+dy+1));
							int vdxN = Math.Max(0, N-dx);
							int vdyM = Math.Max(0, M-dy);
							// The copied region gets a margin of up to 10 pixels on the left and
							// top and up to 20 on the right and bottom, limited by what is left of
							// the image and of the texture.
							int left = Math.Max(0, x-TRICORRECTION);
							int top = Math.Max(0, y-TRICORRECTION);
							int w = dx + (x - left) + Math.Min(20, Math.Min(vdx, vdxN));
							int h = dy + (y - top) + Math.Min(20, Math.Min(vdy, vdyM));
							Rectangle pRectSource = new Rectangle(x, y, dx, dy);  
							Rectangle pRectDest = new Rectangle(left, top, w, h);

							Dev.UpdateSurface(m_TexImage, pRectDest, SM);

							// U_MUL maps the part's U range onto the copied width as a fraction of
							// texture width N; U_SHFT2 adds the left margin, e.g. x = 256, left =
							// 246 gives 10/N.
							float mul = 1/(part.Tex.U1-part.Tex.U0) / ((float)N/(float)pRectSource.Width);
							float shft = (float)(part.Tex.U0);
							
							effect.SetValue("U_SHFT", shft);
							effect.SetValue("U_MUL", mul);
							effect.SetValue("U_SHFT2", ((float)+x-left)/N);

							// The V mapping is negative and shifts from V1, matching the top-down
							// pixel rows computed for y.
							float mul1 = (float)(-1/(part.Tex.V1-part.Tex.V0) / ((float)M/(float)pRectSource.Height));
							float shft1 = (float)(part.Tex.V1);
							
							effect.SetValue("V_MUL", mul1);
							effect.SetValue("V_SHFT", shft1);
							effect.SetValue("V_SHFT2", ((float)+y-top)/M);

							effect.SetValue("texSphereMap",	m_Texture);
							
							if(m_NormFilename != "")
							{
								SM = m_Normals.GetSurfaceLevel(0);
								Dev.UpdateSurface(m_NormImage, pRectDest, SM);
								effect.SetValue("texNormalMap", m_Normals);
								norm = true;
							}
							m_lastRenderedPart = part.Tex;
						}
						tex = true;
						// Set on every textured draw, including parts reused from an earlier copy,
						// so the pass matches the normal map's presence.
						norm = m_NormFilename != "";
					}
					if(tex) {
						effect.Begin(0);
						// Pass 1 is used when a normal map is loaded, pass 0 otherwise; untextured
						// sub-meshes are drawn with only the world matrix set.
						effect.BeginPass(norm?1:0);
					} else  {
						d3dDevice.SetupWorldMatrix(WM);
					}
					BaseMesh mesh = m_SM.Meshes[j].Mesh;
					mesh.DrawSubset(0);

					if(tex) {
						effect.EndPass();
						effect.End();
					}
				}
			}
			m_lastRenderedPart = null;
		}

		/// <summary>
		/// Like BoundBox but only counts transformed vertices inside bmin..bmax; returns whether
		/// any were found, otherwise min and max stay at their extreme start values.
		/// </summary>
		public bool SubBoundBox(ref Matrix WorldMatrix, out VD3 min, out VD3 max, VD3 bmin, VD3 bmax)
		{
			min = new VD3(float.MaxValue, float.MaxValue, float.MaxValue);
 			max = new VD3(float.MinValue, float.MinValue, float.MinValue);
			bool bGot = false;
			for(int k=0; k<m_SM.Meshes.Length; k++) {
				BaseMesh pMesh = this[k];
				int cVertices = pMesh.NumberVertices;
				// Reads the vertex buffer as MYVERTEX, so the meshes must have been built by
				// MakeDxMeshs.
				MYVERTEX[] pV = (MYVERTEX[])pMesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, cVertices);
				if(pV==null) {
					System.Windows.Forms.MessageBox.Show("Can't lock vertex buffer in BsMesh.BoundBox");
					return false;
				}
				VD3 V = VD3.Zero;
				for(int i=0; i<cVertices; i++) {
					Vector3 px = pV[i].p;
					Vector3 pX = Vector3.TransformCoordinate(px, WorldMatrix);
					V.X = pX.X;
					V.Y = pX.Y;
					V.Z = pX.Z;
					if(V.InVBox(ref bmin, ref bmax)) {
						bGot = true;
						if(min.X >= pX.X)
							min.X = pX.X;
						if(min.Y >= pX.Y)
							min.Y = pX.Y;
						if(min.Z >= pX.Z)
							min.Z = pX.Z;
						if(max.X <= pX.X)
							max.X = pX.X;
						if(max.Y <= pX.Y)
							max.Y = pX.Y;
						if(max.Z <= pX.Z)
							max.Z = pX.Z;
					}
				}
				pMesh.UnlockVertexBuffer();
			}
			return bGot;
		}


		/// <summary>
		/// Transforms every vertex of every sub-mesh by WorldMatrix and keeps the extremes; with no
		/// vertices it still returns true, with min at float.MaxValue and max at float.MinValue.
		/// </summary>
		public bool BoundBox(ref Matrix WorldMatrix, out VD3 min, out VD3 max)
		{
			min = new VD3(float.MaxValue, float.MaxValue, float.MaxValue);
 			max = new VD3(float.MinValue, float.MinValue, float.MinValue);
			for(int k=0; k<m_SM.Meshes.Length; k++) {
				BaseMesh pMesh = this[k];
				int cVertices = pMesh.NumberVertices;
				MYVERTEX[] pV = (MYVERTEX[])pMesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, cVertices);
				if(pV==null) {
					System.Windows.Forms.MessageBox.Show("Can't lock vertex buffer in BsMesh.BoundBox");
					return false;
				}
				for(int i=0; i<cVertices; i++) {
					Vector3 px = pV[i].p;
					Vector3 pX = Vector3.TransformCoordinate(px, WorldMatrix);
					if(min.X >= pX.X)
						min.X = pX.X;
					if(min.Y >= pX.Y)
						min.Y = pX.Y;
					if(min.Z >= pX.Z)
						min.Z = pX.Z;
					if(max.X <= pX.X)
						max.X = pX.X;
					if(max.Y <= pX.Y)
						max.Y = pX.Y;
					if(max.Z <= pX.Z)
						max.Z = pX.Z;
				}
				pMesh.UnlockVertexBuffer();
			}
			return true;
		}
		/// <summary>
		/// Returns min at index 0 and max at index 1, or null when a vertex buffer cannot be
		/// locked.
		/// </summary>
		public VD3[] BoundBox(ref Matrix WorldMatrix)
		{
			VD3 min, max;
			if(BoundBox(ref WorldMatrix, out min, out max)) {
				VD3[] M = new VD3[2];
				M[0] = min; 
				M[1] = max;
				return M;
			}
			return null;
		}

		/// <summary>
		/// Paints every vertex one color; does nothing before MakeDxMeshs has built the meshes.
		/// </summary>
		public void SetColor(System.Drawing.Color col)
		{
			int color = col.ToArgb();
			if(!HostSpouseExistsP())
				return;
			for(int k=0; k<m_SM.Meshes.Length; k++) {
				BaseMesh pMesh = m_SM.Meshes[k].Mesh;
				int cVertices = pMesh.NumberVertices;
				MYVERTEX[] pV = (MYVERTEX[])pMesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, cVertices);
				for(int i=0; i<cVertices; i++)
					pV[i].dc = color;
				pMesh.UnlockVertexBuffer();
			}
		}

		/* MemI colors are in form BGR */
		public void SetColor(MemI[] colors)
		{
			if(colors==null)
				return;
			int cNone = 0;
			for(int k=0; k<m_SM.Meshes.Length; k++) {
				// Finds the index in Parts of this sub-mesh's part. The search only moves forward
				// from the last match, so sub-meshes must come in the same order as Parts.
				if(m_SM.Parts[cNone] != m_SM.Meshes[k].Part) {
					while(cNone<m_SM.Parts.Length) {
						if(m_SM.Parts[cNone] == m_SM.Meshes[k].Part)
							break;
						cNone++;
					}
				}

				SurfacePart surface = m_SM.Meshes[k];
				BaseMesh pMesh = surface.Mesh;
				int cVertices = surface.NVert;
				MYVERTEX[] pV = (MYVERTEX[])pMesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, cVertices);
				if(pV==null) {
					System.Windows.Forms.MessageBox.Show("Can't lock vertex buffer");
					return;
				}
				for(int i=0; i<cVertices; i++) {
					// VertRef maps a sub-mesh vertex to its index in the part's color list; the OR
					// sets alpha to 255.
					pV[i].dc = colors[cNone][surface.VertRef[i]] | unchecked((int)0xff000000);
				}
				pMesh.UnlockVertexBuffer();
			}
		}
		/// <summary>
		/// Same as the array overload, for one color list indexed by VertRef across all sub-meshes.
		/// </summary>
		public void SetColor(MemI colors)
		{
			if(colors==null)
				return;
			for(int k=0; k<m_SM.Meshes.Length; k++) {
				SurfacePart surface = m_SM.Meshes[k];
				BaseMesh pMesh = this[k];
				int cVertices = surface.NVert;
				MYVERTEX[] pV = (MYVERTEX[])pMesh.LockVertexBuffer(typeof(MYVERTEX), LockFlags.NoSystemLock, cVertices);
				if(pV==null) {
					System.Windows.Forms.MessageBox.Show("Can't lock vertex buffer");
					return;
				}
				for(int i=0; i<cVertices; i++) {
					pV[i].dc = colors[surface.VertRef[i]] | unchecked((int)0xff000000);
				}
				pMesh.UnlockVertexBuffer();
			}
		}

		/// <summary>
		/// Casts a ray through screen point x,y, moves it into the mesh's local space with wm, and
		/// keeps the nearest hit over all sub-meshes, returned in world space.
		/// </summary>
		public override bool PickPoint(S3DirectX d3dDevice, int x, int y, Matrix wm, out Vector3 best_pt)
		{
			float dist = float.MaxValue;

			IntersectInformation iinfo = new IntersectInformation(); 
            
			// Figure out where in 3D space the mouse was clicked

			Vector3 position;
			Vector3 direction;
			
			d3dDevice.DirAndOrig(out position, out direction, x, y);
			d3dDevice.DirAndOrig2local(ref position, ref direction, wm);

			bool bClicked = false;
			best_pt = new Vector3();

			for(int k=0; k<m_SM.Meshes.Length; k++) {
				Mesh mesh = (Mesh)m_SM.Meshes[k].Mesh;
				if(mesh.Intersect(direction, position, out iinfo)) {
					if(iinfo.Dist < dist) {
						dist = iinfo.Dist;
						best_pt = Vector3.TransformCoordinate(position+direction*dist, wm);
						bClicked = true;
					}
				}
			}
			return bClicked;
		}

		public void Save(System.IO.BinaryWriter bw)
		{
		}


		
		/// <summary>
		/// This replaces m_SM and resets m_binited, so the new meshes are built on the next
		/// MakeDxMeshs call.
		/// </summary>
		public void LoadIn(System.IO.BinaryReader br)
		{
			m_binited = false;
			m_SM = new SplittedMesh();
			m_SM.ReadFromFile(br);
		}
	}
}
