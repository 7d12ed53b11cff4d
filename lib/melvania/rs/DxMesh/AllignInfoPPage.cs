/*
 * Hosts a small property page of five buttons and a property grid for a mesh view. Each button
 * forwards a fixed code from 1 to 5 to the view's AlignInfoHandler delegate, which decides what
 * the code means. The grid shows the view's ColorSheme object when the page is synced from the
 * mesh. MeshView must be assigned first; until then, clicks and syncs are ignored.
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

using melvania.lib.Interfaces;
using melvania.lib.GUIInterfaces;
using melvania.lib.Layers;
using melvania.lib.RSParm;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for AllignInfoPPage.
	/// </summary>
	public class AllignInfoPPage : System.Windows.Forms.UserControl, IMeshViewPropertyPage
	{
		private System.ComponentModel.Container components;

		public AllignInfoPPage()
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
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.m_prgr = new System.Windows.Forms.PropertyGrid();
			this.m_btnInfo5 = new System.Windows.Forms.Button();
			this.m_btnInfo4 = new System.Windows.Forms.Button();
			this.m_btnInfo3 = new System.Windows.Forms.Button();
			this.m_btnInfo2 = new System.Windows.Forms.Button();
			this.m_btnInfo1 = new System.Windows.Forms.Button();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_prgr});
			this.groupBox3.Location = new System.Drawing.Point(6, 208);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(192, 200);
			this.groupBox3.TabIndex = 11;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Colors";
			// 
			// m_prgr
			// 
			this.m_prgr.CommandsVisibleIfAvailable = true;
			this.m_prgr.HelpVisible = false;
			this.m_prgr.LargeButtons = false;
			this.m_prgr.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_prgr.Location = new System.Drawing.Point(8, 24);
			this.m_prgr.Name = "m_prgr";
			this.m_prgr.Size = new System.Drawing.Size(176, 168);
			this.m_prgr.TabIndex = 0;
			this.m_prgr.Text = "propertyGrid1";
			this.m_prgr.ToolbarVisible = false;
			this.m_prgr.ViewBackColor = System.Drawing.SystemColors.Window;
			this.m_prgr.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// m_btnInfo5
			// 
			this.m_btnInfo5.Location = new System.Drawing.Point(38, 176);
			this.m_btnInfo5.Name = "m_btnInfo5";
			this.m_btnInfo5.Size = new System.Drawing.Size(128, 24);
			this.m_btnInfo5.TabIndex = 10;
			this.m_btnInfo5.Text = "Shift Z";
			this.m_btnInfo5.Click += new System.EventHandler(this.m_btnInfo5_Click);
			// 
			// m_btnInfo4
			// 
			this.m_btnInfo4.Location = new System.Drawing.Point(38, 128);
			this.m_btnInfo4.Name = "m_btnInfo4";
			this.m_btnInfo4.Size = new System.Drawing.Size(128, 24);
			this.m_btnInfo4.TabIndex = 9;
			this.m_btnInfo4.Text = "Shift Y";
			this.m_btnInfo4.Click += new System.EventHandler(this.m_btnInfo4_Click);
			// 
			// m_btnInfo3
			// 
			this.m_btnInfo3.Location = new System.Drawing.Point(38, 88);
			this.m_btnInfo3.Name = "m_btnInfo3";
			this.m_btnInfo3.Size = new System.Drawing.Size(128, 24);
			this.m_btnInfo3.TabIndex = 8;
			this.m_btnInfo3.Text = "Shift X";
			this.m_btnInfo3.Click += new System.EventHandler(this.m_btnInfo3_Click);
			// 
			// m_btnInfo2
			// 
			this.m_btnInfo2.Location = new System.Drawing.Point(38, 48);
			this.m_btnInfo2.Name = "m_btnInfo2";
			this.m_btnInfo2.Size = new System.Drawing.Size(128, 24);
			this.m_btnInfo2.TabIndex = 7;
			this.m_btnInfo2.Text = "Distance Along Ray";
			this.m_btnInfo2.Click += new System.EventHandler(this.m_btnInfo2_Click);
			// 
			// m_btnInfo1
			// 
			this.m_btnInfo1.Location = new System.Drawing.Point(38, 8);
			this.m_btnInfo1.Name = "m_btnInfo1";
			this.m_btnInfo1.Size = new System.Drawing.Size(128, 24);
			this.m_btnInfo1.TabIndex = 6;
			this.m_btnInfo1.Text = "Distance";
			this.m_btnInfo1.Click += new System.EventHandler(this.m_btnInfo1_Click);
			// 
			// AllignInfoPPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox3,
																		  this.m_btnInfo5,
																		  this.m_btnInfo4,
																		  this.m_btnInfo3,
																		  this.m_btnInfo2,
																		  this.m_btnInfo1});
			this.Name = "AllignInfoPPage";
			this.Size = new System.Drawing.Size(204, 364);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.PropertyGrid m_prgr;
		private System.Windows.Forms.Button m_btnInfo5;
		private System.Windows.Forms.Button m_btnInfo4;
		private System.Windows.Forms.Button m_btnInfo3;
		private System.Windows.Forms.Button m_btnInfo2;
		private System.Windows.Forms.Button m_btnInfo1;

		/// <summary>
		/// Sends code 1, and drops the click silently when no view or no handler is set.
		/// </summary>
		private void m_btnInfo1_Click(object sender, System.EventArgs e)
		{
			if( m_MeshView != null && m_MeshView.AlignInfoHandler != null )
				m_MeshView.AlignInfoHandler(1);
		}

		/// <summary>
		/// Same pattern with code 2; the codes follow the buttons from top to bottom, with 1 at y 8
		/// and 5 at y 176.
		/// </summary>
		private void m_btnInfo2_Click(object sender, System.EventArgs e)
		{
			if( m_MeshView != null && m_MeshView.AlignInfoHandler != null )
				m_MeshView.AlignInfoHandler(2);
		}

		private void m_btnInfo3_Click(object sender, System.EventArgs e)
		{
			if( m_MeshView != null && m_MeshView.AlignInfoHandler != null )
				m_MeshView.AlignInfoHandler(3);
		}

		private void m_btnInfo4_Click(object sender, System.EventArgs e)
		{
			if( m_MeshView != null && m_MeshView.AlignInfoHandler != null )
				m_MeshView.AlignInfoHandler(4);
		}

		private void m_btnInfo5_Click(object sender, System.EventArgs e)
		{
			if( m_MeshView != null && m_MeshView.AlignInfoHandler != null )
				m_MeshView.AlignInfoHandler(5);
		}

		/// <summary>
		/// Write-only; the page keeps this reference and reads it again on every click and sync.
		/// </summary>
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
		/// Only the load direction does anything: with save_to_mesh false, the grid binds to
		/// ColorSheme, so grid edits change that object's properties directly, and a save call has
		/// nothing to copy.
		/// </summary>
		public void SyncPage( bool save_to_mesh )
		{
			if( m_MeshView != null )
			{
				if( !save_to_mesh )
				{
					m_prgr.SelectedObject = m_MeshView.ColorSheme;
				}
			}
		}
		public void OnIdle()
		{
		}

		/// <summary>
		/// Returns true for every event without examining it.
		/// </summary>
		public bool OnMouseEvt( MouseEventArgs e )
		{
			return true;
		}

		public void OnMouseWheelEvt( MouseEventArgs e )
		{
		}

	}
}
