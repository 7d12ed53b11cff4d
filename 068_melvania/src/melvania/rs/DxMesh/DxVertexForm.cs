/*
 * Shows point clouds in a Windows Forms window by hosting a DXControl that fills a panel and
 * feeding it vertex enumerators, read from a file or taken from a point collector. SetContent
 * replaces every scene object with one cloud and re-parks the cameras, while AddContent appends a
 * colored cloud. The form acts as the control's target provider: it forwards mouse events to the
 * control and always reports the camera as target. ScenePreferences loads saved scene parameters
 * from the file its constructor names.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace melvania.rs.DxMesh
{
	public class DxVertexForm : System.Windows.Forms.Form, melvania.dx.DxControl.ITargetProvider
	{
		/// <summary>
		/// Upper limit passed to Ver3Enum, next to the minimum of 1.0, when a file is read.
		/// </summary>
		private const double MAXNPOINTS=2e7;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel1;
		private melvania.dx.DxControl.DXControl m_dxCtrl;

		public DxVertexForm()
		{
			InitializeComponent();

			hq = null;
			// The control receives this form, which implements ITargetProvider.
			m_dxCtrl = new melvania.dx.DxControl.DXControl( this );
			m_dxCtrl.BackColor = System.Drawing.SystemColors.ControlDark;
			m_dxCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			m_dxCtrl.Name = "m_dxCtrl";
			m_dxCtrl.Size = new System.Drawing.Size(788, 506);
			m_dxCtrl.TabIndex = 0;
			m_dxCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
				
			// panel1 only exists after InitializeComponent, so this must follow that call.
			panel1.Controls.AddRange(new System.Windows.Forms.Control[] { m_dxCtrl});

			AddHandlers();
		}
	
		public void SetContent( string fn )
		{
			melvania.DxExport.Ver3Enum vv = new melvania.DxExport.Ver3Enum( fn, 1.0/*min*/, MAXNPOINTS );
			DoSetContent( vv );
		}

		public void SetContent( melvania.DxExport.PointCollector fpc )
		{
			DoSetContent( fpc );
		}
		
		void DoSetContent( melvania.DxExport.IVertexEnumerator en )
		{
			melvania.dx.DxProvider.PointCloud pc = new melvania.dx.DxProvider.PointCloud();
			pc.VertexEnum = en;
			
			// Clearing first drops every earlier cloud, including those added through AddContent.
			m_dxCtrl.DXObjects.Clear();
			m_dxCtrl.DXObjects.Add( pc );

			// ajust camera near
			foreach( melvania.dx.DxControl.Camera cam in m_dxCtrl.Scene.Cameras )
				if( cam.Active )
					cam.Park( m_dxCtrl.DXObjects, melvania.dx.DxControl.ECameraPosition.PositionNear, false );
				else
					cam.Park( m_dxCtrl.DXObjects, melvania.dx.DxControl.ECameraPosition.PositionUp, false );
			
			m_dxCtrl.SetSceneChanged(); // note : need this, because the "MessLoop" starts providing the new renderings only after this call, and thus, MessLoop doesnt casue MessUpdate
		}


		/// <summary>
		/// Keeps the existing objects and leaves the cameras where they are, unlike SetContent.
		/// </summary>
		public void AddContent( melvania.DxExport.IVertexEnumerator en, Color col )
		{
			melvania.dx.DxProvider.PointCloud pc = new melvania.dx.DxProvider.PointCloud();
			pc.VertexEnum = en;
			pc.DXColor = col;

			m_dxCtrl.DXObjects.Add( pc );

			m_dxCtrl.SetSceneChanged(); // note : need this, because the "MessLoop" starts providing the new renderings only after this call, and thus, MessLoop doesnt casue MessUpdate
		}
	
		private void AddHandlers()
		{
			// All three mouse events share MouseEvt, which hands the arguments back to the
			// control.
			m_dxCtrl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MouseEvt);
			m_dxCtrl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MouseEvt);
			m_dxCtrl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseEvt);
		}

		//---interface----------
		private melvania.dx.DxControl.OnTargetChangedEvent hq;
		public event melvania.dx.DxControl.OnTargetChangedEvent OnTargetChanged 
		{
			// Lock-free update: read hq, build the combined delegate, and store it only if hq
			// still holds the value read; if another thread changed it in between, retry. Remove
			// works the same way.
			add	{ melvania.dx.DxControl.OnTargetChangedEvent tmp; do{	tmp = hq; } while( (object)tmp != (object)System.Threading.Interlocked.CompareExchange( ref hq, tmp + value, tmp ) ); }
			remove { melvania.dx.DxControl.OnTargetChangedEvent tmp; do{ tmp = hq; } while( (object)tmp != (object)System.Threading.Interlocked.CompareExchange( ref hq, tmp - value, tmp ) ); }
		}
		
		public melvania.dx.DxControl.ETarget ThisTarget
		{
			get{ return melvania.dx.DxControl.ETarget.TargetCamera; }
			// The assigned value is ignored; subscribers are always told TargetCamera.
			set
			{
				if( hq != null )
					hq( melvania.dx.DxControl.ETarget.TargetCamera );
			}
		} 

		public melvania.dx.DxControl.ETarget LastTarget
		{
			get{ return melvania.dx.DxControl.ETarget.TargetCamera; }
		}
	
		private void MouseEvt( object sender, MouseEventArgs e )
		{
			m_dxCtrl.MouseEvt( e );
		}


		//---- automagic ---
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
	}

	public class ScenePreferences : melvania.lib.Winc.Preferences
	{
		private string m_Name;

		public ScenePreferences( string name ) : base( typeof( ScenePreferences ), "ScenePrefDescr.xml" )
		{
			m_Name = name;
			m_spars.SubSections.NAdd( "DxScene", (string)null ); // root for the scene parameters
		}

		/// <summary>
		/// If the file is missing, nothing is loaded and false is returned. Otherwise the file is
		/// parsed into a new RootSVParams, added to m_spars, and true is returned.
		/// </summary>
		public bool Load() 
		{
			if( System.IO.File.Exists( PreferencesFilePath ) )
			{
				melvania.lib.RSParm.RootSVParams sec = new melvania.lib.RSParm.RootSVParams();
				sec.Load( PreferencesFilePath );
				m_spars.Add( sec );
				return true;
			}
			return false;
		}

		/// <summary>
		/// The constructor's name is used unchanged as the path, so a relative name resolves
		/// against the current directory.
		/// </summary>
		public override string PreferencesFilePath 
		{
			get { return (m_Name); }
		}
	}

}
