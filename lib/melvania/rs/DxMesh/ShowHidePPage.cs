/*
 * Provides a mesh-view property page that acts on the meshes selected in the view's list. It
 * toggles visibility, switches meshes between fixed and moving through a delegate, picks a colour
 * converter for a single mesh, and turns multi-resolution mode on or off. List rows are read by
 * column: 0 holds the mesh name, 2 the visibility mark and 3 the fix/move mark. OnIdle is polled
 * to enable controls and to mirror the selected mesh's converter into the radio buttons, whose
 * handlers write the choice back to the mesh info. MeshView and HostedControl must be set before
 * use.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DX = Microsoft.DirectX;
using D3D = Microsoft.DirectX.Direct3D;

using melvania.dx.DxInterfaces;
using melvania.dx.DxControl;
using melvania.dx.DxMeshProvider;
using melvania.lib.GUIInterfaces;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for ShowHidePPage.
	/// </summary>
	public class ShowHidePPage : System.Windows.Forms.UserControl, IMeshViewPropertyPage
	{
		private System.ComponentModel.Container components;

		public ShowHidePPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_fixGB = new System.Windows.Forms.GroupBox();
			this.b_btnFixMove = new System.Windows.Forms.Button();
			this.m_btnShowHide = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioTex = new System.Windows.Forms.RadioButton();
			this.radioAmp = new System.Windows.Forms.RadioButton();
			this.radioSolid = new System.Windows.Forms.RadioButton();
			this.MulRCB = new System.Windows.Forms.CheckBox();
			this.m_fixGB.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_fixGB
			// 
			this.m_fixGB.Controls.Add(this.b_btnFixMove);
			this.m_fixGB.Controls.Add(this.m_btnShowHide);
			this.m_fixGB.Location = new System.Drawing.Point(8, 16);
			this.m_fixGB.Name = "m_fixGB";
			this.m_fixGB.Size = new System.Drawing.Size(184, 48);
			this.m_fixGB.TabIndex = 12;
			this.m_fixGB.TabStop = false;
			this.m_fixGB.Text = "Meshes to show";
			// 
			// b_btnFixMove
			// 
			this.b_btnFixMove.Location = new System.Drawing.Point(104, 16);
			this.b_btnFixMove.Name = "b_btnFixMove";
			this.b_btnFixMove.Size = new System.Drawing.Size(72, 23);
			this.b_btnFixMove.TabIndex = 2;
			this.b_btnFixMove.Text = "Fix/Move";
			this.b_btnFixMove.Click += new System.EventHandler(this.b_btnFixMove_Click);
			// 
			// m_btnShowHide
			// 
			this.m_btnShowHide.Location = new System.Drawing.Point(8, 16);
			this.m_btnShowHide.Name = "m_btnShowHide";
			this.m_btnShowHide.Size = new System.Drawing.Size(72, 23);
			this.m_btnShowHide.TabIndex = 1;
			this.m_btnShowHide.Text = "Show/Hide";
			this.m_btnShowHide.Click += new System.EventHandler(this.m_btnShowHide_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioTex);
			this.groupBox1.Controls.Add(this.radioAmp);
			this.groupBox1.Controls.Add(this.radioSolid);
			this.groupBox1.Location = new System.Drawing.Point(8, 104);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(184, 104);
			this.groupBox1.TabIndex = 20;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "View";
			// 
			// radioTex
			// 
			this.radioTex.Location = new System.Drawing.Point(16, 72);
			this.radioTex.Name = "radioTex";
			this.radioTex.TabIndex = 2;
			this.radioTex.Text = "Texture";
			this.radioTex.CheckedChanged += new System.EventHandler(this.radioTex_CheckedChanged);
			// 
			// radioAmp
			// 
			this.radioAmp.Location = new System.Drawing.Point(16, 48);
			this.radioAmp.Name = "radioAmp";
			this.radioAmp.TabIndex = 1;
			this.radioAmp.Text = "Amplitude";
			this.radioAmp.CheckedChanged += new System.EventHandler(this.radioAmp_CheckedChanged);
			// 
			// radioSolid
			// 
			this.radioSolid.Location = new System.Drawing.Point(16, 24);
			this.radioSolid.Name = "radioSolid";
			this.radioSolid.TabIndex = 0;
			this.radioSolid.Text = "Solid";
			this.radioSolid.CheckedChanged += new System.EventHandler(this.radioSolid_CheckedChanged);
			// 
			// MulRCB
			// 
			this.MulRCB.Location = new System.Drawing.Point(16, 72);
			this.MulRCB.Name = "MulRCB";
			this.MulRCB.Size = new System.Drawing.Size(144, 24);
			this.MulRCB.TabIndex = 13;
			this.MulRCB.Text = "Multi Resolution mode";
			this.MulRCB.CheckedChanged += new System.EventHandler(this.MulRCB_CheckedChanged);
			// 
			// ShowHidePPage
			// 
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.MulRCB);
			this.Controls.Add(this.m_fixGB);
			this.Name = "ShowHidePPage";
			this.Size = new System.Drawing.Size(204, 364);
			this.m_fixGB.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.GroupBox m_fixGB;
		private System.Windows.Forms.Button b_btnFixMove;
		private System.Windows.Forms.Button m_btnShowHide;

		/// <summary>
		/// Keeps three things in step for one mesh: the list view, the IsVisible flag on its info
		/// object, and the view's scene-changed flag. The info object is cast to MI, and the view
		/// is cast to IDXControl, so both must be of those types.
		/// </summary>
		private void SetMeshVisible( string mName, bool bVis )
		{
			m_MeshView.ListView.SetMeshVisible( mName, bVis );
			melvania.lib.GUIInterfaces.MLVInfoProvider.MI mi = (melvania.lib.GUIInterfaces.MLVInfoProvider.MI)m_MeshView.GetMeshInfo( mName );
			mi.IsVisible	= bVis;
			((IDXControl)m_MeshView).SetSceneChanged();
		}

		private void m_btnShowHide_Click(object sender, System.EventArgs e)
		{
			if( m_MeshView == null )
				return;
			System.Windows.Forms.ListView.SelectedListViewItemCollection selItems = m_MeshView.ListView.ListView.SelectedItems;
			if( selItems.Count == 0 )
				return;
			bool bVis;
			foreach( ListViewItem lvi in selItems )
			{ 
				// Each row toggles independently: a row whose column 2 reads "V" is hidden, and
				// any other text makes it visible, so a mixed selection flips each row's state.
				bVis	= lvi.SubItems[2].Text == "V" ? false : true;
				SetMeshVisible( lvi.SubItems[0].Text, bVis );
			}
		}

		private void b_btnFixMove_Click(object sender, System.EventArgs e)
		{
			// Does nothing when the view forbids group changes; OnIdle uses the same condition to
			// disable the button.
			if( m_MeshView == null || m_MeshView.CanChangeGroups == false )
				return;
			System.Windows.Forms.ListView.SelectedListViewItemCollection selItems = m_MeshView.ListView.ListView.SelectedItems;
			if( selItems.Count == 0 )
				return;
			if( m_MeshView.SwapMoveHandler == null )
				return;
			bool bFix;
			foreach( ListViewItem lvi in selItems )
			{ 
				// A row marked "M" gives bFix false and its column becomes "F"; any other text
				// gives true and the column becomes "M". Each click therefore flips the mark after
				// the delegate has been called.
				bFix	= lvi.SubItems[3].Text == "M" ? false : true;;
				m_MeshView.SwapMoveHandler( m_MeshView, lvi.SubItems[0].Text, bFix );
				if( bFix )
					lvi.SubItems[3].Text = "M";
				else
					lvi.SubItems[3].Text = "F";
			}
		}

		private void MulRCB_CheckedChanged(object sender, System.EventArgs e)
		{
			if( m_MeshView != null )
			{
				// The host control shows a wait cursor during the switch, and finally restores the
				// previous cursor even if the provider throws. This requires HostedControl to be
				// set.
				Cursor old_cursor = m_Ctrl.Cursor;
				m_Ctrl.Cursor = Cursors.WaitCursor;
				try
				{
					if( MulRCB.Checked )
						m_MeshView.MeshProvider.SetMultiRes();
					else
						m_MeshView.MeshProvider.SetOneRes();
				}
				finally
				{
					m_Ctrl.Cursor = old_cursor;
				}

			}
		}

		public IMeshViewControl MeshView
		{
			set
			{
				m_MeshView = value;
			}
		}

		public System.Windows.Forms.Control HostedControl
		{
			set
			{
				m_Ctrl = value;
			}
		}

		private IMeshViewControl m_MeshView;
		private System.Windows.Forms.Control m_Ctrl;

        /// <summary>
        /// A save reapplies multi-resolution when the box is checked; a load, or an unchecked box,
        /// does nothing, so one-resolution mode is set only from the checkbox handler.
        /// </summary>
        public void SyncPage(bool save_to_mesh)
		{
			if( m_MeshView != null )
			{
				if( save_to_mesh )
				{
					if( MulRCB.Checked )
						m_MeshView.MeshProvider.SetMultiRes();
				}
			}
		}

        public void OnIdle()
		{
			if( m_MeshView == null )
				return;
			// Fix/Move needs a selection and permission to change groups, while Show/Hide needs
			// only a selection.
			if( m_MeshView.CanChangeGroups && m_MeshView.ListView.ListView.SelectedItems.Count > 0 )
				b_btnFixMove.Enabled	= true;
			else
				b_btnFixMove.Enabled	= false;
			if( m_MeshView.ListView.ListView.SelectedItems.Count > 0 )
				m_btnShowHide.Enabled	= true;
			else
				m_btnShowHide.Enabled	= false;
			// Converter radios are active only when exactly one mesh is selected; with none or
			// several, all three are disabled.
			if( m_MeshView.ListView.ListView.SelectedItems.Count == 1 )
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection selItems = m_MeshView.ListView.ListView.SelectedItems;
				string name;
				MI_WMColored m;
				foreach( ListViewItem lvi in selItems )
				{ 
					name = lvi.SubItems[0].Text;
					m = m_MeshView.GetMeshInfo( name );
					if( m == null )
						continue;
					radioAmp.Enabled   = (bool)m.IsColorConverterSupported( ColorConverterType.Amplitude );
					radioSolid.Enabled = (bool)m.IsColorConverterSupported( ColorConverterType.Solid );
					radioTex.Enabled   = (bool)m.IsColorConverterSupported( ColorConverterType.Texture );
					// Setting Checked here raises that radio's CheckedChanged, which writes the
					// same converter type back to the mesh info. A converter type outside these
					// three cases leaves the radios as they were.
					switch( m.ConverterType )
					{ 
						case ColorConverterType.Solid:
							radioSolid.Checked = true;
							break;
						case ColorConverterType.Texture:
							radioTex.Checked = true;
							break;
						case ColorConverterType.Amplitude:
							radioAmp.Checked = true;
							break;
					}
				}
			}
			else
			{
				radioAmp.Enabled   = false;
				radioSolid.Enabled = false;
				radioTex.Enabled   = false;
			}
		}
        public void OnMouseWheelEvt( MouseEventArgs e )
		{
			if( m_MeshView != null )
			{
				// A positive Delta (wheel up) gives 2.0, and zero or negative gives 0.5; for
				// example, three notches up call ApplyProgressiveFactor three times with 2.0. The
				// factor is ignored unless multi-resolution mode is checked.
				double factor = e.Delta > 0 ? ( 2.0 ): ( 0.5 );
				if( MulRCB.Checked )
					m_MeshView.MeshProvider.ApplyProgressiveFactor( factor );
			}
		}
        public bool OnMouseEvt( System.Windows.Forms.MouseEventArgs e )
		{
			return true;
		}

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioSolid;
		private System.Windows.Forms.RadioButton radioAmp;
		private System.Windows.Forms.RadioButton radioTex;
		private System.Windows.Forms.CheckBox MulRCB;

		/// <summary>
		/// Writes Solid to the info of the single selected mesh; with zero or several rows
		/// selected, nothing changes. The Amplitude and Texture handlers below follow the same
		/// pattern with their own type.
		/// </summary>
		private void radioSolid_CheckedChanged(object sender, System.EventArgs e)
		{
			if( m_MeshView.ListView.ListView.SelectedItems.Count == 1 )
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection selItems = m_MeshView.ListView.ListView.SelectedItems;
				string name;
				MI_WMColored m;
				foreach( ListViewItem lvi in selItems )
				{ 
					name = lvi.SubItems[0].Text;
					m = m_MeshView.GetMeshInfo( name );
					if( m == null )
						continue;
					m.ConverterType	= ColorConverterType.Solid;
				}
			}
		}

		private void radioAmp_CheckedChanged(object sender, System.EventArgs e)
		{
			if( m_MeshView.ListView.ListView.SelectedItems.Count == 1 )
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection selItems = m_MeshView.ListView.ListView.SelectedItems;
				string name;
				MI_WMColored m;
				foreach( ListViewItem lvi in selItems )
				{ 
					name = lvi.SubItems[0].Text;
					m = m_MeshView.GetMeshInfo( name );
					if( m == null )
						continue;
					m.ConverterType	= ColorConverterType.Amplitude;
				}
			}
		}

		private void radioTex_CheckedChanged(object sender, System.EventArgs e)
		{
			if( m_MeshView.ListView.ListView.SelectedItems.Count == 1 )
			{
				System.Windows.Forms.ListView.SelectedListViewItemCollection selItems = m_MeshView.ListView.ListView.SelectedItems;
				string name;
				MI_WMColored m;
				foreach( ListViewItem lvi in selItems )
				{ 
					name = lvi.SubItems[0].Text;
					m = m_MeshView.GetMeshInfo( name );
					if( m == null )
						continue;
					m.ConverterType	= ColorConverterType.Texture;
				}
			}
		}
	}
}
