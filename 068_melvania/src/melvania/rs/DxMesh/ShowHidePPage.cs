/*
 * A property page that acts on the meshes selected in the mesh view's list. It shows or hides
 * them, flips them between fixed and moving, switches multi-resolution mode, and sets one mesh's
 * color converter: solid, amplitude or texture. The list row's cells are read by position: cell 0
 * holds the mesh name, cell 2 holds "V" when the mesh is visible, and cell 3 holds "M" or "F". The
 * host must set MeshView and HostedControl. OnIdle is polled to enable the controls from the
 * current selection and to mirror the selected mesh's converter into the radio buttons. The mouse
 * wheel scales the progressive factor only while multi-resolution mode is checked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.dx.DxMeshProvider;
using melvania.dx.DxInterfaces;
using melvania.lib.Consts;
using melvania.lib;


namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for ShowHidePPage.
	/// </summary>
	public class ShowHidePPage : System.Windows.Forms.UserControl, IMeshViewPropertyPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox m_fixGB;
		private System.Windows.Forms.Button b_btnFixMove;
		private System.Windows.Forms.Button m_btnShowHide;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioSolid;
		private System.Windows.Forms.RadioButton radioAmp;
		private System.Windows.Forms.RadioButton radioTex;
		private System.Windows.Forms.CheckBox MulRCB;
		/// <summary>
		/// Set by the host. Only some handlers check it for null.
		/// </summary>
		private IMeshViewControl m_MeshView;
		/// <summary>
		/// The control whose cursor becomes a wait cursor while the resolution mode switches.
		/// </summary>
		private Control m_Ctrl;

		public ShowHidePPage()
		{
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

		/// <summary>
		/// Keeps three places in step: the list row, the mesh info's IsVisible flag, and the view's
		/// scene-changed mark.
		/// </summary>
		private void SetMeshVisible(string mName, bool bVis)
		{
			this.m_MeshView.ListView.SetMeshVisible(mName, bVis);
			MI_WMColored mi = this.m_MeshView.GetMeshInfo(mName);
			mi.IsVisible =  bVis;
			this.m_MeshView.SetSceneChanged();
		}
		/// <summary>
		/// Each selected row toggles on its own. A row whose cell 2 is "V" is hidden, and any other
		/// text makes it visible. For example, rows "V" and "" swap to hidden and shown.
		/// </summary>
		private void m_btnShowHide_Click(object sender, System.EventArgs e)
		{
			if (this.m_MeshView!=null)
			{
				ListView.SelectedListViewItemCollection selItems = 
					this.m_MeshView.ListView.ListView.SelectedItems;
				if (selItems.Count==0) return;
				foreach(ListViewItem item in selItems)
				{
					string vis =item.SubItems[2].Text;
					this.SetMeshVisible(item.SubItems[0].Text, (vis !="V"));
				}
			}
		}

		/// <summary>
		/// Flips each selected row. A row marked "M" calls the handler with false and becomes "F",
		/// and any other text calls it with true and becomes "M". The cell is rewritten here after
		/// the handler runs.
		/// </summary>
		private void b_btnFixMove_Click(object sender, System.EventArgs e)
		{
			if (this.m_MeshView!=null)
			{
				// The same CanChangeGroups test OnIdle uses to enable this button.
				if (!this.m_MeshView.CanChangeGroups)
					return;
				ListView.SelectedListViewItemCollection selItems = 
					this.m_MeshView.ListView.ListView.SelectedItems;
				if (selItems.Count==0) return;
				if (this.m_MeshView.SwapMoveHandler == null)  return;
				foreach(ListViewItem item in selItems)
				{
					bool is_move = (item.SubItems[3].Text !="M");
					this.m_MeshView.SwapMoveHandler(this.m_MeshView,item.SubItems[0].Text, is_move);
					item.SubItems[3].Text = is_move?"M":"F";
				}
			}
		}

		private void MulRCB_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.m_MeshView!=null)
			{
				// HostedControl must already be set here. The finally block restores the previous
				// cursor even if the provider call throws.
				Cursor oldCursor = this.m_Ctrl.Cursor;
				this.m_Ctrl.Cursor = Cursors.WaitCursor;
				try
				{
					if (this.MulRCB.Checked)
						this.m_MeshView.MeshProvider.SetMultiRes();
					else
						this.m_MeshView.MeshProvider.SetOneRes();
				}
				finally
				{
					this.m_Ctrl.Cursor = oldCursor;
				}

			}		
		}
		public IMeshViewControl MeshView
		{
			set {this.m_MeshView = value;}
		}

		public Control HostedControl
		{
			set { this.m_Ctrl = value;  }
		}

		/// <summary>
		/// Only saving with multi-resolution checked acts, and it reapplies SetMultiRes. An
		/// unchecked box does not call SetOneRes here.
		/// </summary>
		public void SyncPage(bool save_to_mesh)
		{
			if (m_MeshView != null)
			{
				if (save_to_mesh)
				{
					if (this.MulRCB.Checked)
						this.m_MeshView.MeshProvider.SetMultiRes();
				}
			}
		}

		public void OnIdle()
		{
			if (m_MeshView != null)
			{
				// Fix/Move needs both group changes allowed and at least one selected row.
				// Show/Hide needs only a selected row.
				if (this.m_MeshView.CanChangeGroups && this.m_MeshView.ListView.ListView.SelectedItems.Count!=0)
					this.b_btnFixMove.Enabled = true;
				else
					this.b_btnFixMove.Enabled = false;
			
				if (this.m_MeshView.ListView.ListView.SelectedItems.Count != 0)
					this.m_btnShowHide.Enabled = true;
				else
					this.m_btnShowHide.Enabled = false;

				// The view radio buttons work only for exactly one selected mesh. Each one is
				// enabled when that mesh supports its converter.
				if (this.m_MeshView.ListView.ListView.SelectedItems.Count == 1)
				{
					ListView.SelectedListViewItemCollection selItems = 
						this.m_MeshView.ListView.ListView.SelectedItems;
					foreach(ListViewItem item in selItems)
					{
						string name =item.SubItems[0].Text;
						MI_WMColored mi = this.m_MeshView.GetMeshInfo(name);
						if (mi != null)
						{
							this.radioAmp.Enabled = mi.IsColorConverterSupported(ColorConverterType.Amplitude);
							this.radioSolid.Enabled = mi.IsColorConverterSupported(ColorConverterType.Solid);
							this.radioTex.Enabled = mi.IsColorConverterSupported(ColorConverterType.Texture);
							// Setting Checked here also runs the radio CheckedChanged handlers
							// below. A converter type other than these three leaves the radios
							// unchanged.
							switch (mi.ConverterType)
							{
								case ColorConverterType.Solid:
								{
									this.radioSolid.Checked = true;
									break;
								}
								case ColorConverterType.Texture:
								{
									this.radioTex.Checked = true;
									break;
								}
								case ColorConverterType.Amplitude:
								{
									this.radioAmp.Checked = true;
									break;
								}
							}
						}
					}
				}
				else
				{
					// With zero or several rows selected, all three view choices are disabled.
					this.radioAmp.Enabled = false;
					this.radioSolid.Enabled = false;
					this.radioTex.Enabled = false;
				}
			}
		}
 

		public void OnMouseWheelEvt(MouseEventArgs e)
		{
			if (this.m_MeshView!=null)
			{
				// A positive Delta gives factor 2.0 and any other gives 0.5. For example, 120
				// doubles and -120 halves.
				double f = (e.Delta > 0)?2.0:0.5;
				if (this.MulRCB.Checked )
					this.m_MeshView.MeshProvider.ApplyProgressiveFactor(f);
			}
		}

		public bool OnMouseEvt(MouseEventArgs e) { return true;  }
		/// <summary>
		/// Runs on both checking and unchecking, because it does not read radioSolid.Checked. It
		/// writes Solid to the single selected mesh, if that mesh has info.
		/// </summary>
		private void radioSolid_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.m_MeshView.ListView.ListView.SelectedItems.Count == 1)
			{
				ListView.SelectedListViewItemCollection selItems = 
					this.m_MeshView.ListView.ListView.SelectedItems;
				foreach(ListViewItem item in selItems)
				{
					string name =item.SubItems[0].Text;
					MI_WMColored mi = this.m_MeshView.GetMeshInfo(name);
					if (mi != null)
						mi.ConverterType = ColorConverterType.Solid;
				}
			}
		}

		/// <summary>
		/// Works like radioSolid_CheckedChanged, but writes Amplitude.
		/// </summary>
		private void radioAmp_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.m_MeshView.ListView.ListView.SelectedItems.Count == 1)
			{
				ListView.SelectedListViewItemCollection selItems = 
					this.m_MeshView.ListView.ListView.SelectedItems;
				foreach(ListViewItem item in selItems)
				{
					string name =item.SubItems[0].Text;
					MI_WMColored mi = this.m_MeshView.GetMeshInfo(name);
					if (mi != null)
						mi.ConverterType = ColorConverterType.Amplitude;
				}
			}
		}

		/// <summary>
		/// Works like radioSolid_CheckedChanged, but writes Texture.
		/// </summary>
		private void radioTex_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.m_MeshView.ListView.ListView.SelectedItems.Count == 1)
			{
				ListView.SelectedListViewItemCollection selItems = 
					this.m_MeshView.ListView.ListView.SelectedItems;
				foreach(ListViewItem item in selItems)
				{
					string name =item.SubItems[0].Text;
					MI_WMColored mi = this.m_MeshView.GetMeshInfo(name);
					if (mi != null)
						mi.ConverterType = ColorConverterType.Texture;
				}
			}
		}

	}
}
