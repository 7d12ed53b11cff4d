/*
 * Draws grips, which are small markers at 3D points, through Direct3D. Grip builds a sphere mesh
 * on demand during Render and drops it whenever radius, factor or point changes, so the next
 * Render builds it again. EGrip resizes its sphere each frame so it keeps a fixed on-screen size,
 * and can label itself with the tail of its mesh name. MarkerGrip builds no mesh and draws only a
 * projected "+" glyph plus an optional label.
 */
namespace melvania.dx.DxControl
  {
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using Microsoft.DirectX;
  using Microsoft.DirectX.Direct3D;
  using norlania.lib.math.geom;

  public class Grip : DXObject
    {
    private VD3 m_pt;
    /// <summary>
    /// m_r is the radius the sphere is built with; i_r is the requested size, which EGrip reads as
    /// a size in pixels.
    /// </summary>
    protected float m_r;
    protected float i_r = 1;
    /// <summary>
    /// Multiplier applied to m_r when the sphere is built.
    /// </summary>
    protected int m_fac = 1;
    protected string m_mesh;
    public static bool shownames = false;
    /// <summary>
    /// Takes the text after the last '$' and keeps at most its last 10 characters. With no '$',
    /// LastIndexOf gives -1, so the whole name is used; a trailing '$' leaves an empty string, so
    /// the full name is used instead. For example, "a$bcdefghijklm" gives "bcdefghijklm" and then
    /// "defghijklm".
    /// </summary>
    protected string NameToPrint()
      {
      string nm = m_mesh.Substring(m_mesh.LastIndexOf('$') + 1);
      if (nm.Length == 0) nm = m_mesh;
      return nm.Length <= 10 ? nm : nm.Substring(nm.Length - 10);
      }
    /// <summary>
    /// One label font shared by every grip; each label draw builds a Direct3D font from it and
    /// disposes it right after.
    /// </summary>
    protected static System.Drawing.Font sf = new System.Drawing.Font("Arial", 12);
    protected Mesh m_gr;
    protected Material m_mtrl = new Material();
    /// <summary>
    /// Drops the cached mesh; Render creates a new one through DoCreateGrip on its next call.
    /// </summary>
    protected void ResetMeshGrip()
      {
      if (m_gr != null) { m_gr.Dispose(); m_gr = null; }
      }
    public Microsoft.DirectX.Direct3D.Mesh Mesh { get { return m_gr; } }
    public string MeshName { get { return m_mesh; } set { m_mesh = value; } }
    public override System.Drawing.Color DXColor { get { return MaterialColor; } set { MaterialColor = value; } }
    public override Color MaterialColor
      {
      get { return m_mtrl.Diffuse; }
      // Ambient is set together with diffuse, but the getter reads diffuse only.
      set { m_mtrl.Diffuse = m_mtrl.Ambient = value; }
      }
    public Grip(float r, VD3 pt, System.Drawing.Color c, string nmesh)
      {
      DXColor = c;
      m_r = i_r = r;
      m_pt = pt;
      m_mesh = nmesh;
      }
    public virtual bool DoCreateGrip(Device d3dDevice)
      {
      // An 8×8 sphere with radius m_r scaled by Factor, e.g. r 0.5 and factor 2 give radius 1.
      m_gr = Microsoft.DirectX.Direct3D.Mesh.Sphere(d3dDevice, m_r * m_fac, 8, 8);
      if (m_gr == null) { MessageBox.Show("Can't create sphere"); return false; }
      return true;
      }
    public override void Render(S3DirectX s3Device) { Render(s3Device, Matrix.Identity); }
    /// <summary>
    /// Skips grips whose two radii are both zero. The sphere is moved to PVec inside wm, and the
    /// world matrix is then set back to wm so later drawing is not shifted. Labels appear only for
    /// EGrip instances while shownames is on, and only when the projected depth lies between the
    /// viewport's MinZ and MaxZ.
    /// </summary>
    protected void Render(S3DirectX s3Device, Matrix wm)
      {
      if(!IsNull())
        {
        Microsoft.DirectX.Direct3D.Device d3dDevice = s3Device.Renderer;
        d3dDevice.Material = m_mtrl;
        if(m_gr != null || DoCreateGrip(d3dDevice))
          {
          Matrix wmT = Matrix.Translation(PVec) * wm;
          s3Device.SetupWorldMatrix(wmT);
          m_gr.DrawSubset(0);
          s3Device.SetupWorldMatrix(wm);
          if(shownames && this is EGrip)
            {
            Viewport vp = d3dDevice.Viewport;
            Vector3 v = s3Device.ProjectPoint(PVec, wm);
            if(v.Z >= vp.MinZ && v.Z <= vp.MaxZ)
              {
              Microsoft.DirectX.Direct3D.Font font = new Microsoft.DirectX.Direct3D.Font(d3dDevice, sf);
              string strName = NameToPrint();
              // Dividing i_r by 1.414 (about √2) on each axis sets the label's corner diagonally
              // about i_r pixels away from the point.
              font.DrawText(null, strName, new Rectangle((int)(v.X + i_r/1.414), (int)(v.Y + i_r/1.414), 100, 50),
                DrawTextFormat.Left, DXColor);
              font.Dispose();
              }
            }
          }
        }
      }
    // -- показ от точке к точке для курсора  -------- //
    public VD3 Point { get { return m_pt; } set { m_pt = value; ResetMeshGrip(); } }
    // --   параметры для показа + как сетки углов       Размер/Увеличение
    public int Factor { get { return m_fac; } set { m_fac = value; ResetMeshGrip(); } }
    /// <summary>
    /// Converts the point to single precision for Direct3D; it is virtual so subclasses can change
    /// where the grip is drawn.
    /// </summary>
    public virtual Vector3 PVec
      { get { return new Vector3((float)m_pt.X, (float)m_pt.Y, (float)m_pt.Z); } }
    // радиус относительно объекта
    public float Size { get { return i_r; } set { if(i_r != value) { m_r = i_r = value; ResetMeshGrip(); } } }
    // радиус пассивной точки (в том числе при выделении)
    public float Radius { get { return m_r; } set { if(m_r != value) { i_r = m_r = value; ResetMeshGrip(); } } }
    /// <summary>
    /// True only when both radii are zero.
    /// </summary>
    public bool IsNull() { return m_r == 0 && i_r == 0; }
    public override void OnDelete() { ResetMeshGrip(); }
    public override bool NeedLightning { get { return true; } }
    }
  public class EGrip : Grip
    {
    protected float m_rad;
    public EGrip(float r, VD3 pt, System.Drawing.Color c, string nmesh) : base(r, pt, c, nmesh)
      {
      m_rad = 0;
      }
    public EGrip(float r, VD3 pt, System.Drawing.Color c, string nmesh, float rad)
      : base(r, pt, c, nmesh)
      {
      m_rad = rad;
      }
    public override void Render(S3DirectX s3Device)
      {
      float sF, rr, linesize;
      // sF is the view angle or ortho width per pixel. linesize is how big one pixel is at the
      // grip's distance, and rr is the radius that covers i_r pixels there.
      if((int)s3Device.ProjectionType == 0)
        {
        sF = s3Device.Camera.Angle / s3Device.height; // Размер в точке => Это sin(a)
        float l = Vector3.Length(PVec - s3Device.Camera.CameraPosition);
        linesize = l * (float)Math.Sin(sF);
        rr = l * (float)Math.Sin(sF * i_r);
        }
      else
        {
        sF = s3Device.Camera.OrtParam / s3Device.width; // Размер в точке => Это sin(a)
        linesize = sF;
        rr = sF * i_r;
        }
      if(rr < 0) rr = -rr;
      // The sphere is rebuilt only when the radius drifts by more than half a pixel. With linesize
      // 0.1, m_r 1.0 and rr 1.04, 2×0.04 = 0.08 is below 0.1, so the mesh is kept.
      if(m_gr == null || 2 * Math.Abs(m_r - rr) > linesize)
        {
        m_r = rr;
        ResetMeshGrip();
        }
      base.Render(s3Device);
      }
    }

  public class MarkerGrip : EGrip
    {
    protected static System.Drawing.Font Mf = new System.Drawing.Font(FontFamily.GenericSansSerif, 10, GraphicsUnit.Pixel);
    public Matrix WM = Matrix.Identity;
    int m_fs = 10;
    /// <summary>
    /// Mf is static, so each new MarkerGrip replaces the font that all markers draw with; r becomes
    /// its pixel height.
    /// </summary>
    public MarkerGrip(float r, VD3 pt, System.Drawing.Color c, string nmesh) : base(r, pt, c, nmesh) 
      { m_fs = (int)r; Mf = new System.Drawing.Font(FontFamily.GenericSansSerif, m_fs, GraphicsUnit.Pixel); }
    public MarkerGrip(float r, VD3 pt, System.Drawing.Color c, string nmesh, float rad)
      : base(r, pt, c, nmesh) 
      { m_fs = (int)r; Mf = new System.Drawing.Font(FontFamily.GenericSansSerif, m_fs, GraphicsUnit.Pixel);}
    public override void Render(S3DirectX s3Device)
      {
      float sF, rr, linesize;
      if((int)s3Device.ProjectionType == 0)
        {
        sF = s3Device.Camera.Angle / s3Device.height; // Размер в точке => Это sin(a)
        float l = Vector3.Length(PVec - s3Device.Camera.CameraPosition);
        linesize = l * (float)Math.Sin(sF);
        rr = l * (float)Math.Sin(sF * i_r);
        }
      else
        {
        sF = s3Device.Camera.OrtParam / s3Device.width; // Размер в точке => Это sin(a)
        linesize = sF;
        rr = sF * i_r;
        }
      // WM, not an argument, is the world matrix used to project the point.
      Matrix wmT = this.WM;
      Microsoft.DirectX.Direct3D.Device d3dDevice = s3Device.Renderer;
      d3dDevice.Material = m_mtrl;
      if(m_gr != null || DoCreateGrip(d3dDevice))
        {
        Viewport vp = d3dDevice.Viewport;
        Vector3 v = s3Device.ProjectPoint(PVec, wmT);
        if(v.Z >= vp.MinZ && v.Z <= vp.MaxZ)
          {
          Microsoft.DirectX.Direct3D.Font font = new Microsoft.DirectX.Direct3D.Font(d3dDevice, Mf);
          float fsize = Mf.GetHeight();
          int isize = (int)(fsize + 0.5);
          // The rectangle is m_fs wide and one font height tall, centred on the projected point;
          // m_fs/2 is integer division.
          font.DrawText(null, "+", new Rectangle((int)(v.X - m_fs / 2), (int)(v.Y - isize / 2), m_fs + 1, isize + 1),
            DrawTextFormat.VerticalCenter | DrawTextFormat.Center, DXColor);
          font.Dispose();
          }
        if(shownames)
          {
          Viewport nvp = d3dDevice.Viewport;
          Vector3 nv = s3Device.ProjectPoint(PVec, wmT);
          if(nv.Z >= nvp.MinZ && nv.Z <= nvp.MaxZ)
            {
            Microsoft.DirectX.Direct3D.Font font = new Microsoft.DirectX.Direct3D.Font(d3dDevice, sf);
            string strName = NameToPrint();
            font.DrawText(null, strName, new Rectangle((int)(nv.X + i_r / 14.14), (int)(nv.Y + i_r / 14.14), 100, 50),
              DrawTextFormat.Left, DXColor);
            font.Dispose();
            }
          }
        }
      }

    /// <summary>
    /// Returns true without building a mesh, so m_gr stays null and Render draws only text.
    /// </summary>
    public override bool DoCreateGrip(Device d3dDevice)
      {
      return true;
      }
    }
  }
