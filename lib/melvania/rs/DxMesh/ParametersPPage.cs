/*
 * Property page that puts the mesh's parameter object into a PropertyGrid. The host supplies the
 * mesh view and the control whose cursor is used. SyncPage(true) loads the parameter object into
 * the grid, where edits are made on that object. Apply then regenerates the whole mesh under a
 * wait cursor.
 */
using System;
using System.Drawing;
using System.ComponentModel;

using System.Windows.Forms;

using melvania.lib.Gen;
using melvania.dx.DxMeshProvider;


namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for ParametersPPage.
	/// </summary>
	public class ParametersPPage : System.Windows.Forms.UserControl, IMeshViewPropertyPage
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Button m_btnApplyPars;
		private System.Windows.Forms.PropertyGrid m_paramsGrid;
		
		private IMeshViewControl m_MeshView;
		private Control m_Ctrl;

		public ParametersPPage()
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
				if (components != null) 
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
            this.panel3 = new System.Windows.Forms.Panel();
            this.m_btnApplyPars = new System.Windows.Forms.Button();
            this.m_paramsGrid = new System.Windows.Forms.PropertyGrid();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.m_btnApplyPars);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 264);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(204, 100);
            this.panel3.TabIndex = 3;
            // 
            // m_btnApplyPars
            // 
            this.m_btnApplyPars.Location = new System.Drawing.Point(65, 16);
            this.m_btnApplyPars.Name = "m_btnApplyPars";
            this.m_btnApplyPars.TabIndex = 0;
            this.m_btnApplyPars.Text = "Apply";
            this.m_btnApplyPars.Click += new System.EventHandler(this.m_btnApplyPars_Click);
            // 
            // m_paramsGrid
            // 
            this.m_paramsGrid.CommandsVisibleIfAvailable = true;
            this.m_paramsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_paramsGrid.HelpVisible = false;
            this.m_paramsGrid.LargeButtons = false;
            this.m_paramsGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.m_paramsGrid.Name = "m_paramsGrid";
            this.m_paramsGrid.Size = new System.Drawing.Size(204, 364);
            this.m_paramsGrid.TabIndex = 2;
            this.m_paramsGrid.Text = "propertyGrid1";
            this.m_paramsGrid.ToolbarVisible = false;
            this.m_paramsGrid.ViewBackColor = System.Drawing.SystemColors.Window;
            this.m_paramsGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
            // 
            // ParametersPPage
            // 
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.m_paramsGrid);
            this.Name = "ParametersPPage";
            this.Size = new System.Drawing.Size(204, 364);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
		}
		#endregion


	private void m_btnApplyPars_Click(object sender, System.EventArgs e)
	{
		// HostedControl must already be set whenever MeshView is, since its cursor is used here.
		if(m_MeshView != null)
		{
		  Cursor oldC = m_Ctrl.Cursor;
		  m_Ctrl.Cursor = Cursors.WaitCursor;
			try
			{
				m_MeshView.RegenAll();
			}
			finally
			{
	          // Runs even if RegenAll throws, so the wait cursor is never left on.
	          m_Ctrl.Cursor = oldC;
			}
		}
	}


    // ------------ IMeshViewPropertyPage implementation ------------
	public IMeshViewControl MeshView
	{
		set
		{
			m_MeshView = value;
		}
	}


	public Control HostedControl
	{
		set
		{
		  m_Ctrl = value;
		}
	}


	public void SyncPage(bool save_to_mesh)
	{
		if(m_MeshView != null)
		{
			// Only a true argument loads the grid; false does nothing.
			if(save_to_mesh)
				m_paramsGrid.SelectedObject = m_MeshView.MeshParamObj;
		}
	}


	public void OnIdle()
	{
	}

	/// <summary>
	/// Answers true for every mouse event without acting on it.
	/// </summary>
	public bool OnMouseEvt(MouseEventArgs e)	{return true;}
	public void OnMouseWheelEvt(MouseEventArgs e) {}
	
	}
}
