/*
 * Draws an image as a textured sphere of radius 1e7 around the scene and turns screen picks into
 * 3D points, optionally using a distance map stored next to the image. Render builds everything
 * lazily on first use: the sphere mesh (reshaped by fix_sphere), a byte buffer of texels placed
 * into a texture-sized surface, the texture and the effect. The texel buffer img and the sizes tw
 * and th outlive OnReset, so the texture can be rebuilt without reloading the image. rsp is set
 * only by _loadmap, which PickPoint calls, so Render places the image on the map's grid only if a
 * pick has already loaded the map.
 */
using System;
using System.Collections.Generic;
using melvania.dx.DxControl;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Max = System.Math;
using norlania.lib.math.geom;
using norlania.lib.math;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using ropol;
using System.Reflection;

namespace melvania.dx.DxProvider
{
	///. Не сфера а объект
	public class EnvSphere : DXObject
	{
		/// <summary>
		/// Slices and stacks passed to Mesh.Sphere; the bounds in fix_sphere use the same step of
		/// PI/100.
		/// </summary>
		private const int NSEG = 100;
		/// <summary>
		/// Target width in pixels for CreateTmpImage; the height is scaled by the same factor to
		/// keep the aspect ratio.
		/// </summary>
		private static double MaxWidth = 8000;
		private string m_filename = "";
		private float m_Contrast = 1.0f;
		private float m_Brightness;
		private Material m_mtrl = new Material();
		public Matr WM = Matr.Identity;

		private Mesh m_sphere;
		private Effect m_effect;
		private Texture m_texture;
		private ImageInformation m_videoInformation;
	    /// <summary>
	    /// Distance map; stays null until _loadmap reads the .dmap file without error.
	    /// </summary>
	    private RSPadM rsp;
		/// <summary>
		/// Set before the first _loadmap call so the map is tried only once, even if loading fails.
		/// </summary>
		private bool b_map;
		/// <summary>
		/// True once m_filename points to a temporary copy, which the finalizer then deletes.
		/// </summary>
		private bool m_bDel = false;
		/// <summary>
		/// Texel bytes prepared in Render; kept so a texture lost in OnReset can be refilled.
		/// </summary>
		private System.Array img;
		#region MyRegion

		/// <summary>
		/// Создает объект файлом рисунка: для равномерной сетки и для распределения высоты
		/// </summary>
		/// <param name="fname">Уже существующий файл </param>
		public EnvSphere(string fname)
		{
			m_mtrl.Diffuse =
			m_mtrl.Ambient = Color.FromArgb(64, Color.Green);
	       
			m_filename = fname;
			// Reads only the image header; its width and height become the source grid size in
			// Render.
			m_videoInformation = TextureLoader.ImageInformationFromFile(m_filename);
			fname = Path.ChangeExtension(fname, "dmap");
		}

		~EnvSphere()
		{
			// Only the temporary copy is deleted; any error is swallowed because this runs in the
			// finalizer.
			if (m_bDel)
				try
				{
					File.Delete(m_filename);
				}
				catch
				{
				}
		}
		/// <summary>
		///  Радиус используется для расчета периферии а во не внутри эталонного шара
		/// </summary>
		public double Radius
		{
			get { return 1e7; }
		}

		private void CreateTmpImage()
		{
			Image imgImage = Image.FromFile(m_filename);
			Bitmap img = imgImage as Bitmap;

			// Scale ratio to MaxWidth, e.g. width 16000 gives x2 = 2 and an 8000-pixel copy; width
			// 4000 gives x2 = 0.5, so smaller images are enlarged.
			double x2 = img.Width / MaxWidth;
			Bitmap Img = new Bitmap(
								  (int)(img.Width / x2),
								  (int)(img.Height / x2)
								  );

			Graphics g = Graphics.FromImage(Img);
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			Rectangle destRect = new Rectangle(0, 0, (int)(img.Width / x2), (int)(img.Height / x2));
			g.DrawImage(img, destRect);
			// To Temp root
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			folder = Path.Combine(folder, "TempImg");
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			string root = "Image";
			string name = null;
			string ext = ".png";
			int i = 0;
			string fullname;

			// Takes the first free name Image0.png, Image1.png and so on in the folder.
			do
			{
				name = root + i++;
				fullname = Path.Combine(folder, name + ext);
			}
			while (File.Exists(fullname));
			Img.Save(fullname, System.Drawing.Imaging.ImageFormat.Png);
			m_filename = fullname;
			m_bDel = true;
			imgImage.Dispose();
			Img.Dispose();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		#endregion
		/// <summary>
		/// См. DXObject.Render()
		/// </summary>
		/// <param name="d3dDevice">Устройство</param>
		public override void Render(S3DirectX d3dDevice)
		{

			Device device = d3dDevice.Renderer;
			d3dDevice.Renderer.Material = m_mtrl;

			// Если заранее не создан то создаем или выходим  
			if (m_sphere == null)
			{
				m_sphere = Mesh.Sphere(device, (float)Radius, NSEG, NSEG);
				if (m_sphere == null)
					return;
				fix_sphere();

				int decGridW = m_videoInformation.Width;
				int decGridH = m_videoInformation.Height;
				int lx, ly, kx, ky;

				// если есть карта расстояний, то по ней
				if (rsp != null)
				{
					GridRect gr = rsp.Grid;
					// lx and ly are the cell counts over the full 2*PI and PI of the grid step;
					// with DX = PI/1800, lx = 3600. kx is the column of X0 counted from -PI, so X0
					// = 0 gives kx = 1800; ky comes from YE + DY relative to PI/2.
					lx = (int)(Max.PI * 2.0 / gr.DX + 0.5);
					ly = (int)(Max.PI / gr.DY + 0.5);
					kx = (int)((gr.X0 + Max.PI) * lx / Max.PI * 0.5 + 0.5);
					ky = (int)((gr.YE + gr.DY - Max.PI / 2.0) * ly / Max.PI + 0.5);
					// Clips the image width so it ends at the right edge of the full layout.
					if (kx + decGridW > lx)
						decGridW = lx - kx;
				}
				else
				{
					// Without a map the image fills the width from the origin and the height is
					// half the width rounded up, e.g. 8001 gives 4001.
					kx = ky = 0;
					lx = decGridW;
					th = ly = (lx + 1) >> 1;
				}
				if (ky + decGridH > ly)
					decGridH = ly - ky;

				// Width is capped by the device and 5760; a wider layout is shrunk by mw, e.g. lx
				// = 8000 gives mw = 0.72.
				tw = Max.Min(device.DeviceCaps.MaxTextureWidth, 5760);
				double mw = 1;
				if (lx <= tw)
					tw = lx;
				else mw = (((double)tw) / lx);


				th = Max.Min(device.DeviceCaps.MaxTextureHeight, 2880);
				double mh = 1;
				if (ly <= th)
				{
					th = ly;
				}
				else mh = (((double)th) / ly);

				using (Surface OffscreenImage = device.CreateOffscreenPlainSurface(tw, th, device.DisplayMode.Format, Pool.SystemMemory))
				{
					// Clear image
					int sz;
					// This first lock only reads the row pitch into sz; times th it is the whole
					// surface in bytes.
					OffscreenImage.LockRectangle(LockFlags.None, out sz);
					OffscreenImage.UnlockRectangle();
					sz *= th;

					// Zeroes the surface so texels outside the placed image stay black.
					System.Array buf = OffscreenImage.LockRectangle(typeof(Byte), LockFlags.None, new int[] { sz });
					System.Array.Clear(buf, 0, buf.Length);
					OffscreenImage.UnlockRectangle();

					// Copies the image into the rectangle scaled by mw and mh with point
					// filtering, e.g. kx = 1800 and mw = 0.72 place it at x = 1296.
					SurfaceLoader.FromFile(OffscreenImage, new Rectangle((int)(kx * mw), (int)(ky * mh), (int)(decGridW * mw + 0.5), (int)(decGridH * mh + 0.5)), m_filename, new Rectangle(0, 0, decGridW, decGridH), Filter.Point, 0);


					// bytes and img are the same array, so the loop below sets the fourth byte of
					// every four-byte group in img to 64 after the copy.
					System.Array pixels = OffscreenImage.LockRectangle(typeof(Byte), LockFlags.None, new int[] { sz });
					byte[] bytes = new byte[sz];
					img = bytes;
					pixels.CopyTo(img, 0);
					for (int q = 0; q < sz; q += 4)
						bytes[q + 3] = 64;
					OffscreenImage.UnlockRectangle();
				}
			}

			// если загружен в текстуру то присобачивем
			if (m_texture == null)
			{
				// Reached on the first render and again after OnReset; the pixels come from img,
				// not from the file.
				m_texture = new Texture(device, tw, th, 1, Usage.RenderTarget, device.DisplayMode.Format, Pool.Default);
				if (m_texture == null)
					return;
				using (Surface OffscreenImage = device.CreateOffscreenPlainSurface(tw, th, device.DisplayMode.Format, Pool.SystemMemory))
				{
					// Fills a system-memory surface and uploads it into the default-pool texture
					// with UpdateSurface.
					img.CopyTo(OffscreenImage.LockRectangle(typeof(Byte), LockFlags.None, new int[] { img.Length }), 0);
					OffscreenImage.UnlockRectangle();

					device.UpdateSurface(OffscreenImage, m_texture.GetSurfaceLevel(0));
				}
			}
			

			// Если эффект не создан создаем
			if (m_effect == null)
			{
				Assembly assembly = this.GetType().Module.Assembly;
				// Loads the shader from the resource FX.sphere.fx found relative to this type; IPI
				// = 1/PI is set only once.
				m_effect = Effect.FromStream(device, assembly.GetManifestResourceStream(GetType(), "FX.sphere.fx"), null, ShaderFlags.None, null);
				m_effect.SetValue("IPI", (float)(1 / Max.PI));
			}

			// Сохраняем состояние Z-буфера
			Compare func = device.RenderState.ZBufferFunction;
			// Every pixel passes the depth test while the sphere is drawn; the saved function is
			// restored after the draw.
			device.RenderState.ZBufferFunction = Compare.Always;

			// загружаем behaviour
			m_effect.SetValue("texSphereMap", m_texture);
            // Quarter turn about X, applied before the device's world, view and projection
            // matrices.
            Microsoft.DirectX.Matrix m_sphWorld = Microsoft.DirectX.Matrix.RotationX((float)(Math.PI / 2.0));
			m_effect.SetValue("matWorld", Microsoft.DirectX.Matrix.RotationX((float)(Math.PI / 2.0)));

            m_effect.SetValue("matViewProjection", m_sphWorld *
				d3dDevice.Renderer.Transform.World *
				d3dDevice.Renderer.Transform.View *
				d3dDevice.Renderer.Transform.Projection);
			m_effect.SetValue("CONTRAST", m_Contrast);
            // With contrast below 1 brightness becomes B - C/2, otherwise 0.5 + C*(B - 1); C = 1
            // and B = 1 give 0.5, C = 0.5 and B = 1 give 0.75.
            m_effect.SetValue("BRIGHTNESS", 
				(m_Contrast < 1) ? (float)(m_Brightness - m_Contrast * 0.5f)
				: 0.5f + m_Contrast * (m_Brightness - 1.0f)
				);
			
			// Выводим  на экран
			m_effect.Begin(0);
			m_effect.BeginPass(0);
			
			m_sphere.DrawSubset(0);
			m_effect.EndPass();
			m_effect.End();

			// Восатнавливаем  состояние Z-буфера
			device.RenderState.ZBufferFunction = func;


	}

		/// <summary>
		/// Границы объекта
		/// </summary>
		public override bool GetBounds(out VD3 min, out VD3 max)
		{
            // Bounds are the cube from -Radius to +Radius on each axis.
            float f = (float)this.Radius;
            max = new VD3(f, f, f);
            f = -f;
            min = new VD3(f, f, f);
			return true;
		}

		/// <summary>
		/// См DXObject....
		/// </summary>
		public override void OnReset()
		{
			// Only the texture is released; mesh, effect and img remain, so the next Render
			// rebuilds just the texture.
			if (m_texture != null)
			{
				m_texture.Dispose();
				m_texture = null;
			}
		}

		/// <summary>
		/// См DXObject....
		/// </summary>
		public override void OnDelete()
		{
            // Releases the texture through OnReset, then the effect and the mesh.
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
	    /// <summary>
	    /// Texture size fixed when the mesh is first built and reused whenever the texture is
	    /// rebuilt.
	    /// </summary>
	    private int tw;
	    private int th;

	    #region Properties accessors
		/// <summary>
        ///  См DXObject....
        /// </summary>
		public override bool NeedLightning
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// См DXObject....
		/// </summary>
		public override float Contrast
		{
			// Stored only; Render passes the value to the effect on the next frame.
			set
			{
				m_Contrast = value;
			}
		}
		/// <summary>
		/// См DXObject....
		/// </summary>
		public override float Brightness
		{
			set
			{
				m_Brightness = value;
			}
		}
		/// <summary>
		/// См DXObject....
		/// </summary>
		public override Color DXColor
		{
			get
			{
				// Colour is not used by this object and assignments are ignored.
				return Color.Empty;
			}
			set
			{
				// дс сфер на начальном этапе без использования
			}
		}
		/// <summary>
		/// Цвет в материале вместо  міффект. 
		/// </summary>
		public override System.Drawing.Color MaterialColor
		{
			get
			{
				return System.Drawing.Color.Empty;
			}
			set
			{
				// дс сфер на начальном этапе без использования
			}
		}
		#endregion

		public override bool PickPoint(S3DirectX d3dDevice, int x, int y, Microsoft.DirectX.Matrix wm, out Vector3 best_pt)
		{
			best_pt = new Vector3();
			// Loads the distance map on the first pick only.
			if (rsp == null && !b_map)
			{
				b_map = true;
				_loadmap();
			}

			Vector3 dir, o;
			d3dDevice.DirAndOrig(out dir, out o, x, y);

			double phi, psi, r;
			// Converts the pick ray direction to spherical angles; psi is shifted by PI/2 before
			// the grid lookup.
			MyMath.ToSphere(dir.X, dir.Y, dir.Z, out r, out phi, out psi);

			int dist = 0;
			if (rsp != null)
			{
				int ix, iy;
				// If the angles fall outside the grid, dist stays 0 and the pick fails.
				if (rsp.Grid.DToI(phi, psi + Max.PI / 2, out ix, out iy))
					dist = rsp.GetBedArray("D").GetInt(ix, iy);
			}
            else
                dist = (int)Radius;
			if (dist == 0)
				return false;
			// Scales the direction by the distance; the ray origin o is not added.
			best_pt = dir * dist;

			return true;
		}
        public override float PickRad
        {
            get { return (float)Radius; }
        }

		private void _loadmap()
		{
			// The map shares the image's base name with the .dmap extension.
			string mapname = Path.ChangeExtension(m_filename, "dmap");
			FileStream fs = null;
			BinaryReader brd = null;
			rsp = null;
			if (File.Exists(mapname))
			{
				try
				{
					rsp = new RSPadM(new GridRect(0, 1, 1, 0, 1, 1));
					fs = new FileStream(mapname, FileMode.Open, FileAccess.Read);
					brd = new BinaryReader(fs);
                    rsp.LoadIn(brd);
					brd.Close();
					fs.Close();
				}
				catch (Exception e)
				{
			        // On failure the map stays null and an error box is shown; b_map keeps it from
			        // being retried.
			        rsp = null;
			        MessageBox.Show(null, "Cannot read distance map: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					if (brd != null) brd.Close();
					if (fs != null) fs.Close();
				}
			}
		}

		// по устранению зубьев на краях - оставил примерно  то что было на краях,
		// но все равно пришлось потерять чуть-чуть сразу
		private void fix_sphere()
		{
			// Meshes with any other vertex format are left unchanged.
			if (m_sphere.VertexFormat != (VertexFormats.Position | VertexFormats.Normal)) return;
			using (VertexBuffer vb = m_sphere.VertexBuffer)
			{
				int nv = m_sphere.NumberVertices;
				const double rtsF = 1.0001;
				float rad = (float)Radius;
				// With a stack step of PI/100, the band between bounB and bounA holds the ring
				// nearest each pole but not the pole vertex itself.
				float bounA = rad * 0.9999f;
				float bounB = (float)(0.9999 * rad * Max.Cos(Max.PI / 100));
				float bounC = (float)(rtsF * Max.Tan(2 * Max.PI / 100));

				System.Array pv = vb.Lock(0, typeof(CustomVertex.PositionNormal), LockFlags.None, new int[] { nv });
				for (int i = 0; i < nv; i++)
				{
					CustomVertex.PositionNormal element = (CustomVertex.PositionNormal)pv.GetValue(i);
					float zabs = (float)Max.Abs(element.Z);
					if (zabs > bounB && zabs < bounA)
					{
						element.X = element.X * 0.001f;
						element.Y = element.Y * 0.001f;
						// Pulls x and y in by 1000 and moves z back onto the sphere, then
						// recomputes the normal from the new position.
						element.Z = (float)(Max.Sign(element.Z) * Max.Sqrt(rad * rad - element.X * element.X - element.Y * element.Y));
						element.Nx = element.X / rad;
						element.Ny = element.Y / rad;
						element.Nz = element.Z / rad;
						pv.SetValue(element, i);
					}
					else if (element.Y > 0.0001)
					{
						// For vertices with y above zero whose x/y ratio lies within the first
						// slices, x shrinks and y is recomputed to stay on the sphere; Nz is not
						// changed.
						zabs = (float)Max.Abs(element.X / element.Y);
						if (zabs > 0.0001 && zabs < bounC)
						{
							element.X = element.X * 0.001f;
							element.Y = (float)Max.Sqrt(rad * rad - element.X * element.X - element.Z * element.Z);
							element.Nx = element.X / rad;
							element.Ny = element.Y / rad;
							pv.SetValue(element, i);
						}
					}
				}
				// Unlocking writes the changed vertices back to the mesh.
				vb.Unlock();
			}
		}
	}
}
