/*
 * Hosts a DXControl that fills the form's panel and shows one or more point clouds in it.
 * SetContent replaces every scene object with one cloud, read from a file or a collector, and
 * re-parks all cameras. AddContent appends a coloured cloud and leaves the cameras where they are.
 * Mouse events on the control are passed back to it, and as a target provider the form always
 * reports the mesh target.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using melvania.dx.DxControl;
using melvania.dx.DxProvider;
using melvania.dx.DxMeshProvider;


using melvania.lib.Gen;

namespace melvania.rs.DxMesh
{
  public class DxVertexForm : System.Windows.Forms.Form,ITargetProvider
  {
    private const double MAXNPOINTS = 2e7;

    private System.ComponentModel.Container components;
    private System.Windows.Forms.Panel panel1;
    private DXControl m_dxCtrl;

    /// <summary>
    /// InitializeComponent must run first, because panel1 has to exist before the control is added
    /// to it.
    /// </summary>
    public DxVertexForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // With no subscriber, assigning ThisTarget raises nothing.
      m_OnTargetChanged = null;

      m_dxCtrl = new DXControl(this);
      m_dxCtrl.BackColor = System.Drawing.SystemColors.ControlDark;
      m_dxCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
      m_dxCtrl.Name = "m_dxCtrl";
      m_dxCtrl.Size = new System.Drawing.Size(788, 506);
      m_dxCtrl.TabIndex = 0;
      m_dxCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
      panel1.Controls.AddRange(new System.Windows.Forms.Control[] { m_dxCtrl });

      AddHandlers();
    }
    
    public void SetContent(string fn)
    {
      // Ver3Enum receives the file name, 1 and MAXNPOINTS; after that, the path is the same as the
      // collector overload.
      melvania.DxExport.Ver3Enum fpc = new melvania.DxExport.Ver3Enum(fn,1,MAXNPOINTS);
      
      DoSetContent(fpc);
    }
    public void SetContent(melvania.DxExport.PointCollector fpc)
    {
      DoSetContent(fpc);
    }
    private void DoSetContent(melvania.DxExport.IVertexEnumerator en)
    {
      PointCloud py = new PointCloud();
      py.VertexEnum = en;
      // Clearing first drops all earlier content, including clouds from AddContent, so only the
      // new cloud remains.
      m_dxCtrl.DXObjects.Clear();
      m_dxCtrl.DXObjects.Add(py);

      // The active camera is parked near the new objects and every other camera from above, so
      // each view frames the new cloud.
      foreach (Camera cam in m_dxCtrl.Scene.Cameras)
      {
        if (cam.Active)
          cam.Park(m_dxCtrl.DXObjects, ECameraPosition.PositionNear, false);
        else
          cam.Park(m_dxCtrl.DXObjects, ECameraPosition.PositionUp, false);
      }

      m_dxCtrl.SetSceneChanged();
    }

    /// <summary>
    /// Keeps the existing objects and camera positions and only adds a cloud in the given colour.
    /// </summary>
    public void AddContent(melvania.DxExport.IVertexEnumerator en,System.Drawing.Color col)
    {
      PointCloud py = new PointCloud();
      py.VertexEnum = en;
      py.DXColor = col;
      m_dxCtrl.DXObjects.Add(py);

      m_dxCtrl.SetSceneChanged();
    }

    #region Handlers
    private void AddHandlers()
    {
      m_dxCtrl.MouseMove += new MouseEventHandler(MouseEvt);
      m_dxCtrl.MouseUp   += new MouseEventHandler(MouseEvt);
      m_dxCtrl.MouseDown += new MouseEventHandler(MouseEvt);
    }

    #region OnTargetChanged
  private OnTargetChangedEvent m_OnTargetChanged;
  /// <summary> Aktuelles Zielobjekt-Bearbeitungstyp (Punkt,Face,Mesh,Knoten,Blöcke,Zone,Terrain)</summary>
  public event OnTargetChangedEvent OnTargetChanged 
  {
    add    { m_OnTargetChanged += value; }
    remove { m_OnTargetChanged -= value; }
  }
  #endregion
    /// <summary> Aktuelles Zielobjekt-Bearbeitungstyp (Punkt,Face,Mesh,Knoten,Blöcke,Zone,Terrain)</summary>
    public ETarget ThisTarget
    {
      get { return ETarget.TargetMesh; }
      // Any assignment raises OnTargetChanged with TargetMesh, whatever the value; the getter and
      // LastTarget are fixed to TargetMesh.
      set 
      { 
        if (m_OnTargetChanged!=null)
          m_OnTargetChanged.Invoke(ETarget.TargetMesh);	// automatisches Update der Toolbar
      }
    }
    public ETarget LastTarget { get{return ETarget.TargetMesh;} }

    /// <summary>
    /// One handler serves move, up and down; only e is passed on, and sender is dropped.
    /// </summary>
    private void MouseEvt(object sender, MouseEventArgs e)
    {
      m_dxCtrl.MouseEvt(e);
    }

    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.panel1 = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(520, 341);
      this.panel1.TabIndex = 0;
      // 
      // DxVertexForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(520, 341);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.panel1});
      this.Name = "DxVertexForm";
      this.Text = "DxVertexForm";
      this.ResumeLayout(false);
    }
    #endregion

  }
}
