/*
 * Draws a textured environment sphere of fixed radius around the scene, and maps screen picks onto
 * distances read from an optional distance map. On the first Render the sphere mesh is built and
 * its vertices reshaped, and the map beside the image is loaded. The image is then placed into a
 * cleared pixel buffer whose size comes from the map grid or from the image itself, capped by
 * device limits. That buffer is kept in a field, so a texture dropped by OnReset is rebuilt from
 * it without reading the file again. The effect is loaded once from an embedded resource and is
 * given the texture, transforms, contrast and brightness on every draw.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Matrix = Microsoft.DirectX.Matrix;

using melvania.dx.DxControl;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.dx.DxProvider
{
	public class EnvSphere : melvania.dx.DxControl.DXObject
	{
		/// <summary>
		/// Target width in pixels for CreateTmpImage: an image 16000 wide is scaled by 0.5 to 8000,
		/// and one 4000 wide is enlarged by 2.
		/// </summary>
		static double MaxWidth = 8000;

		private string m_filename = "";
		/// <summary>
		/// Segment count of the sphere mesh in both directions; fix_sphere uses it to size the
		/// bands it adjusts.
		/// </summary>
		private const int NSEG = 100;
		

		/// <summary>
		/// Set before the first loadmap call, so later renders or picks do not retry a missing or
		/// unreadable map.
		/// </summary>
		private bool b_map = false;

		private float m_Contrast = 1;
		private float m_Brightness;

		private Mesh m_sphere;
		private Effect m_effect;
		private Texture m_texture;

		Material m_mtrl = new Material();
		ImageInformation m_info;

		public Matr WM = Matr.Identity;

		/// <summary>
		/// Distance map; when present, its grid decides where the image lies in the full panorama,
		/// and PickPoint reads distances from it.
		/// </summary>
		RSPadM rsp;
		/// <summary>
		/// Set only by CreateTmpImage, so the finalizer deletes the temporary file written there;
		/// errors from that deletion are swallowed.
		/// </summary>
		bool m_bDel = false;
		~EnvSphere()
		{
			if (m_bDel)
			{
				try
				{
					File.Delete(m_filename);
				}
				catch
				{
				}
			}
		}
		public double Radius
		{
			get { return 10000000; }
		}

		/// <summary>
		/// Rescales the image so its width equals MaxWidth and saves it as PNG under TempImg in the
		/// local application data folder, using the first unused name among Image0, Image1 and so
		/// on. m_filename is then switched to that copy.
		/// </summary>
		void CreateTmpImage()
		{
			Bitmap src_full = System.Drawing.Image.FromFile(m_filename) as Bitmap;
			double sc = (double)src_full.Width / EnvSphere.MaxWidth;
			Bitmap src = new Bitmap((int)(src_full.Width / sc), (int)(src_full.Height / sc));

			Graphics gr = Graphics.FromImage(src);
			gr.InterpolationMode = InterpolationMode.High;
			gr.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle destR = new Rectangle(0, 0, (int)(src_full.Width / sc), (int)(src_full.Height / sc));
			gr.DrawImage(src_full, destR);

			string tpath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			tpath = System.IO.Path.Combine(tpath, "TempImg");
			if (!System.IO.Directory.Exists(tpath))
			{
				System.IO.Directory.CreateDirectory(tpath);
			}

			string tname = "Image";
			string name = null, ext = ".png";
			int k = 0;
			string full_path;
			do
			{
				name = tname + (k++);
				full_path = System.IO.Path.Combine(tpath, name + ext);
			}
			while (System.IO.File.Exists(full_path));

			src.Save(full_path, System.Drawing.Imaging.ImageFormat.Png);
			m_filename = full_path;
			m_bDel = true;
			src_full.Dispose(); src.Dispose();
			GC.Collect(); GC.WaitForPendingFinalizers();
		}

		public EnvSphere(string fname)
		{			
			m_mtrl.Ambient = m_mtrl.Diffuse = Color.FromArgb(64, System.Drawing.Color.Green);
			m_filename = fname;
			// Only the width and height are used later, as the size of the source rectangle in
			// Render.
			m_info = TextureLoader.ImageInformationFromFile(m_filename);
			fname = System.IO.Path.ChangeExtension(fname, "dmap");
		}

		public override void Render(S3DirectX d3dDevice)
		{
			Device rend = d3dDevice.Renderer;

			d3dDevice.Renderer.Material = m_mtrl;

			// This block runs once per mesh lifetime and leaves tw, th and img for the texture
			// block below; after OnDelete it runs again.
			if (m_sphere == null)
			{
				m_sphere = Mesh.Sphere(rend, (float)Radius, NSEG, NSEG);
				if (m_sphere == null)
				{
					return;
				}
				fix_sphere();

				if (rsp == null && !b_map)
				{
					b_map = true;
					loadmap();
				}

				int W = m_info.Width, H = m_info.Height;
				int full_width, full_height;
				int left, top;		// Left and top corner in floored map

				// With a map, the panorama size is the count of grid cells around 2π of longitude
				// and π of latitude; a DX of 2π/3600 gives a full_width of 3600. W is clipped at
				// the right edge.
				if (rsp != null)
				{
					GridRect gp = rsp.Grid;
					full_width = (int)(Math.PI * 2 / gp.DX + 0.5);
					full_height = (int)(Math.PI / gp.DY + 0.5);
					left = (int)((gp.X0 + Math.PI) * full_width / (Math.PI * 2) * 0.5 + 0.5);

					int iy = (int)((gp.YE + gp.DY - Math.PI / 2) * full_height / Math.PI + 0.5);
					top = iy;
					if (left + W > full_width)
						W = full_width - left;
				}
				else
				{
					// Without a map, the image is the whole panorama and is treated as twice as
					// wide as tall, so a 4001-wide image gets a full_height of 2001.
					left = top = 0;
					full_width = W;
					th = full_height = (full_width + 1) >> 1;
				}
				if (top + H > full_height)
					H = full_height - top;

				// Texture width is capped by the device and by 5760. A wider panorama is scaled
				// down: 8000 wide with a 5760 cap gives an xs of 0.72, and the left offset and
				// width shrink by the same factor.
				tw = Math.Min(rend.DeviceCaps.MaxTextureWidth, 5760);
				double xs;
				if (full_width <= tw)
				{
					xs = 1;
					tw = full_width;
				}
				else
				{
					xs = (double)tw / full_width;
				}

				th = Math.Min(rend.DeviceCaps.MaxTextureHeight, 2880);
				double ys;
				if (full_height <= th)
				{
					th = full_height;
					ys = 1;
				}
				else
				{
					ys = (double)th / full_height;
				}

				Surface tmp_s = rend.CreateOffscreenPlainSurface(tw, th, rend.DisplayMode.Format, Pool.SystemMemory);
				try
				{
					// The first lock only reads the row pitch; pitch times th gives the byte
					// length used by the full locks.
					int len;
					tmp_s.LockRectangle(LockFlags.None, out len);
					tmp_s.UnlockRectangle();
					len *= th;
					Array ar = tmp_s.LockRectangle(typeof(byte), LockFlags.None, len) as Array;
					// Zeroing leaves any part of the panorama the image does not cover black.
					Array.Clear(ar, 0, ar.Length);
					tmp_s.UnlockRectangle();

					SurfaceLoader.FromFile(tmp_s,
						new Rectangle((int)(left * xs), (int)(top * ys), (int)(W * xs + 0.5), (int)(H * ys + 0.5)),
						m_filename,
						new Rectangle(0, 0, W, H), Filter.Point, 0);

					ar = tmp_s.LockRectangle(typeof(byte), LockFlags.None, len) as Array;

					byte[] bytes = new byte[len];
					img = bytes;
					ar.CopyTo(img, 0);

					// Writes 64 to every fourth byte, starting at index 3, of the cached buffer
					// that img refers to.
					for (int k = 0; k < len; k += 4)
					{
						bytes[k + 3] = 64;
					}

					tmp_s.UnlockRectangle();
				}
				finally
				{
					tmp_s.Dispose();
				}
			}

			// The render-target texture lives in the default pool, so OnReset drops it, and this
			// block refills it from img through a system-memory surface and UpdateSurface.
			if (m_texture == null)
			{
				m_texture = new Texture(rend, tw, th, 1, Usage.RenderTarget, rend.DisplayMode.Format, Pool.Default);
				if (m_texture == null)
				{
					return;
				}

				Surface tmp_s = rend.CreateOffscreenPlainSurface(tw, th, rend.DisplayMode.Format, Pool.SystemMemory);
				try
				{
					img.CopyTo(tmp_s.LockRectangle(typeof(byte), LockFlags.None, img.Length) as Array, 0);
					tmp_s.UnlockRectangle();
					rend.UpdateSurface(tmp_s, m_texture.GetSurfaceLevel(0));
				}
				finally
				{
					tmp_s.Dispose();
				}
			}

			if (m_effect == null)
			{
				Assembly assembly = GetType().Module.Assembly;
				m_effect = Effect.FromStream(rend,
				   assembly.GetManifestResourceStream(GetType(), @"FX.sphere.fx"), null,
				   ShaderFlags.None, null);
				m_effect.SetValue("IPI", (float)(1 / Math.PI));
			}

			// The sphere is drawn whatever the depth buffer holds, and the previous comparison is
			// restored after the pass.
			Compare cmp_old = rend.RenderState.ZBufferFunction;
			rend.RenderState.ZBufferFunction = Compare.Always;

			m_effect.SetValue("texSphereMap", m_texture);

			// A quarter turn about X is applied ahead of the device's world, view and projection
			// transforms.
			Matrix m1 = Matrix.RotationX((float)(Math.PI / 2));
			m_effect.SetValue("matWorld", Matrix.RotationX((float)(Math.PI / 2)));
			m_effect.SetValue("matViewProjection", m1 * d3dDevice.Renderer.Transform.World * d3dDevice.Renderer.Transform.View * d3dDevice.Renderer.Transform.Projection);

			m_effect.SetValue("CONTRAST", m_Contrast);
			// The brightness offset depends on contrast: contrast 1 with brightness 1 gives 0.5,
			// and contrast 0.5 with brightness 1 gives 0.75.
			m_effect.SetValue("BRIGHTNESS", m_Contrast < 1 ? m_Brightness - m_Contrast * 0.5f : 0.5f + m_Contrast * (m_Brightness - 1));
			m_effect.Begin(FX.None);
			m_effect.BeginPass(0);

			m_sphere.DrawSubset(0);

			m_effect.EndPass();
			m_effect.End();

			rend.RenderState.ZBufferFunction = cmp_old;
		}
		public override bool GetBounds(out VD3 min, out VD3 max)
		{
			float r = (float)Radius;
			max = new VD3(r, r, r);
			r = -r;
			min = new VD3(r, r, r);
			return true;
		}
		/// <summary>
		/// Only the texture is released here; the mesh, effect and cached img survive, and the next
		/// Render rebuilds the texture.
		/// </summary>
		public override void OnReset()
		{
			if (m_texture != null)
			{
				m_texture.Dispose();
				m_texture = null;
			}
		}
		/// <summary>
		/// The next Render rebuilds the mesh and cached image, but b_map keeps the map from being
		/// loaded again.
		/// </summary>
		public override void OnDelete()
		{
			OnReset();
			if (m_effect != null)
			{
				m_effect.Dispose();
				m_effect = null;
			}
			if (m_sphere != null)
			{
				m_sphere.Dispose();
				m_sphere = null;
			}
		}

		public override bool NeedLightning
		{
			get { return true; }
		}


		public override float Contrast
		{
			set { m_Contrast = value; }
		}
		public override float Brightness
		{
			set { m_Brightness = value; }
		}
		public override System.Drawing.Color DXColor
		{
			get
			{
				return Color.Empty;
			}
			set
			{
			}
		}
		public override System.Drawing.Color MaterialColor
		{
			get
			{
				return Color.Empty;
			}
			set
			{
			}
		}


		/// <summary>
		/// Reads the map from the image's path with a ".dmap" extension. A missing file leaves rsp
		/// null quietly, while a read error leaves it null and shows a message box.
		/// </summary>
		void loadmap()
		{
			string fn = System.IO.Path.ChangeExtension(m_filename, "dmap");
			FileStream fs = null;
			BinaryReader br = null;
			rsp = null;

			if (File.Exists(fn))
			{
				try
				{
					rsp = new RSPadM(new GridRect(0, 1, 1, 0, 1, 1));
					fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
					br = new BinaryReader(fs);
					rsp.LoadIn(br);
					br.Close(); fs.Close();
				}
				catch (Exception e)
				{
					rsp = null;
					MessageBox.Show(null,
						"Cannot read distance map: " + e.Message,
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
				finally
				{
					if (br != null)
						br.Close();
					if (fs != null)
						fs.Close();
				}
			}
		}

		/// <summary>
		/// Pick position on the object
		/// </summary>
		/// <param name="x">x coordinate</param>
		/// <param name="y">y coordinate</param>
		/// <param name="wm">world matrix</param>
		/// <param name="best_pt">best point obtained from depthmap</param>
		/// <returns>Success/Failure</returns>
		public override bool PickPoint(S3DirectX d3dDevice, int x, int y, Matrix wm, out Vector3 best_pt)
		{
			best_pt = new Vector3();

			// The map is loaded only once, on the first render or pick; b_map stops retries after a missing
			// or unreadable file.
			if (rsp == null && !b_map)
			{
				b_map = true;
				loadmap();
			}

			// The ray direction is converted to spherical angles; ay and az shifted by π/2 index
			// the grid, and the "D" array gives the distance along that direction.
			double ax, ay, az;
			Vector3 p, or;
			d3dDevice.DirAndOrig(out p, out or, x, y);
			MyMath.ToSphere(p.X, p.Y, p.Z, out ax, out ay, out az);
			int dist = 0;
			int ix, iy = ix = 0;

			if (rsp != null)
			{
				bool success = rsp.Grid.DToI(ay, az + Math.PI / 2, out ix, out iy);

				if (success)
				{
					dist = rsp.GetBedArray("D").GetInt(ix, iy);
				}
			}
			else
			{
				dist = (int)Radius;
			}

			// A zero distance counts as a miss, including when the index falls outside the grid.
			// Otherwise the point is the direction scaled by the distance, or by Radius when there
			// is no map.
			if (dist == 0) return false;
			best_pt = p * dist;
			return true;
		}

		public override float PickRad
		{
			get { return (float)Radius; }
		}

		/// <summary>
		/// Reshapes the vertices of a PositionNormal sphere; other vertex formats are left as
		/// built.
		/// </summary>
		void fix_sphere()
		{
			if (m_sphere.VertexFormat != CustomVertex.PositionNormal.Format)
			{
				return;
			}

			// r1 to r0 bounds the ring next to each pole in |Z|. amax is the tangent of two
			// segment angles with a small margin, which marks vertices close to the X = 0 plane.
			float r, r0, r1, r2, amax;
			r = (float)Radius;
			r0 = r * 0.9999f;
			r1 = (float)(0.9999 * r * Math.Cos(Math.PI / NSEG));
			r2 = r * r;
			amax = (float)(1.0001 * Math.Tan(Math.PI * 2 / NSEG));

			using (VertexBuffer vb = m_sphere.VertexBuffer)
			{
				int count = m_sphere.NumberVertices;
				CustomVertex.PositionNormal ver;
				Array ar = vb.Lock(0, typeof(CustomVertex.PositionNormal), 0, count) as Array;
				float a;
				for (int i = 0; i < count; i++)
				{
					ver = (CustomVertex.PositionNormal)ar.GetValue(i);
					a = (float)Math.Abs(ver.Z);
					// A vertex in a polar ring has X and Y shrunk by 1000 and Z recomputed so it
					// stays on the sphere, which pulls that ring almost onto the pole; its normal
					// is rebuilt from the new position.
					if (a > r1 && a < r0)
					{
						ver.X *= 0.001f;
						ver.Y *= 0.001f;
						ver.Z = (float)(Math.Sign(ver.Z) * Math.Sqrt(r2 - ver.X * ver.X - ver.Y * ver.Y));
						ver.Nx = ver.X / r;
						ver.Ny = ver.Y / r;
						ver.Nz = ver.Z / r;

						ar.SetValue(ver, i);
						continue;
					}

					// A vertex on the positive-Y side with a small |X/Y| has X shrunk by 1000 and
					// Y recomputed on the sphere, drawing it toward the X = 0 plane; Nz is left
					// unchanged.
					if (ver.Y > 1E-4)
					{
						a = (float)Math.Abs(ver.X / ver.Y);
						if (a > 1E-4 && a < amax)
						{
							ver.X *= 0.001f;
							ver.Y = (float)Math.Sqrt(r2 - ver.X * ver.X - ver.Z * ver.Z);
							ver.Nx = ver.X / r;
							ver.Ny = ver.Y / r;
							ar.SetValue(ver, i);
						}
					}
				}

				vb.Unlock();
			}
		}

		/// <summary>
		/// Texture size and pixel bytes prepared by the first Render, reused whenever the texture
		/// is recreated.
		/// </summary>
		int tw, th;
		Array img;
	}
}
