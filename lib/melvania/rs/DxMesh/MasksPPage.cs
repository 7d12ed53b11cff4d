/*
 * Property page where the user picks a mask operation and an area tool; mouse events from the mesh
 * view are then passed to that tool. The tools exist only after HostedControl receives a control,
 * and each works on that control. MeshView must also be set before any event is forwarded.
 * Selection is on while Choose Area is checked, and holding Alt inverts that.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.dx.DxMeshProvider;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for MasksPPage.
	/// </summary>
	public class MasksPPage : System.Windows.Forms.UserControl, melvania.dx.DxMeshProvider.IMeshViewPropertyPage
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.CheckBox m_cbChooseArea;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton m_rbClOut;
		private System.Windows.Forms.RadioButton m_rbClIn;
		private System.Windows.Forms.RadioButton m_rbSetOut;
		private System.Windows.Forms.RadioButton m_rbSetIn;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioRecTool;
		private System.Windows.Forms.RadioButton radioRegTool;
		private System.Windows.Forms.RadioButton radioFillTool;
		private System.Windows.Forms.RadioButton radioDotMarker;
		private System.Windows.Forms.RadioButton radioTriMarker;

		AreaTool m_recttool;
		AreaTool m_regtool;
		AreaTool m_filltool;
		AreaTool m_pentool;
		AreaTool m_tripentool;
		
		public MasksPPage()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_cbChooseArea = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_rbClOut = new System.Windows.Forms.RadioButton();
			this.m_rbClIn = new System.Windows.Forms.RadioButton();
			this.m_rbSetOut = new System.Windows.Forms.RadioButton();
			this.m_rbSetIn = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioTriMarker = new System.Windows.Forms.RadioButton();
			this.radioDotMarker = new System.Windows.Forms.RadioButton();
			this.radioFillTool = new System.Windows.Forms.RadioButton();
			this.radioRegTool = new System.Windows.Forms.RadioButton();
			this.radioRecTool = new System.Windows.Forms.RadioButton();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_cbChooseArea
			// 
			this.m_cbChooseArea.Location = new System.Drawing.Point(48, 160);
			this.m_cbChooseArea.Name = "m_cbChooseArea";
			this.m_cbChooseArea.TabIndex = 3;
			this.m_cbChooseArea.Text = "Choose Area";
			this.m_cbChooseArea.CheckedChanged += new System.EventHandler(this.m_cbChooseArea_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_rbClOut,
																					this.m_rbClIn,
																					this.m_rbSetOut,
																					this.m_rbSetIn});
			this.groupBox2.Location = new System.Drawing.Point(24, 20);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(160, 128);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Operation";
			// 
			// m_rbClOut
			// 
			this.m_rbClOut.Location = new System.Drawing.Point(32, 96);
			this.m_rbClOut.Name = "m_rbClOut";
			this.m_rbClOut.Size = new System.Drawing.Size(104, 16);
			this.m_rbClOut.TabIndex = 3;
			this.m_rbClOut.Text = "Reserved";
			// 
			// m_rbClIn
			// 
			this.m_rbClIn.Location = new System.Drawing.Point(32, 72);
			this.m_rbClIn.Name = "m_rbClIn";
			this.m_rbClIn.Size = new System.Drawing.Size(104, 16);
			this.m_rbClIn.TabIndex = 2;
			this.m_rbClIn.Text = "Uncertain";
			// 
			// m_rbSetOut
			// 
			this.m_rbSetOut.Location = new System.Drawing.Point(32, 48);
			this.m_rbSetOut.Name = "m_rbSetOut";
			this.m_rbSetOut.Size = new System.Drawing.Size(104, 16);
			this.m_rbSetOut.TabIndex = 1;
			this.m_rbSetOut.Text = "Free";
			// 
			// m_rbSetIn
			// 
			this.m_rbSetIn.Checked = true;
			this.m_rbSetIn.Location = new System.Drawing.Point(32, 24);
			this.m_rbSetIn.Name = "m_rbSetIn";
			this.m_rbSetIn.Size = new System.Drawing.Size(104, 16);
			this.m_rbSetIn.TabIndex = 0;
			this.m_rbSetIn.TabStop = true;
			this.m_rbSetIn.Text = "Normal";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.radioTriMarker,
																					this.radioDotMarker,
																					this.radioFillTool,
																					this.radioRegTool,
																					this.radioRecTool});
			this.groupBox1.Location = new System.Drawing.Point(24, 192);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(160, 184);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Tool";
			// 
			// radioTriMarker
			// 
			this.radioTriMarker.Location = new System.Drawing.Point(32, 152);
			this.radioTriMarker.Name = "radioTriMarker";
			this.radioTriMarker.TabIndex = 4;
			this.radioTriMarker.Text = "Tri Marker";
			// 
			// radioDotMarker
			// 
			this.radioDotMarker.Location = new System.Drawing.Point(32, 120);
			this.radioDotMarker.Name = "radioDotMarker";
			this.radioDotMarker.TabIndex = 3;
			this.radioDotMarker.Text = "Dot Marker";
			// 
			// radioFillTool
			// 
			this.radioFillTool.Location = new System.Drawing.Point(32, 88);
			this.radioFillTool.Name = "radioFillTool";
			this.radioFillTool.TabIndex = 2;
			this.radioFillTool.Text = "Flood Fill";
			// 
			// radioRegTool
			// 
			this.radioRegTool.Location = new System.Drawing.Point(32, 56);
			this.radioRegTool.Name = "radioRegTool";
			this.radioRegTool.TabIndex = 1;
			this.radioRegTool.Text = "Lasso";
			// 
			// radioRecTool
			// 
			this.radioRecTool.Checked = true;
			this.radioRecTool.Location = new System.Drawing.Point(32, 24);
			this.radioRecTool.Name = "radioRecTool";
			this.radioRecTool.TabIndex = 0;
			this.radioRecTool.TabStop = true;
			this.radioRecTool.Text = "Rectangle";
			// 
			// MasksPPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox1,
																		  this.m_cbChooseArea,
																		  this.groupBox2});
			this.Name = "MasksPPage";
			this.Size = new System.Drawing.Size(204, 408);
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		IMeshViewControl m_MeshView;
		Cursor m_sv;

		/// <summary>
		/// Swaps in the active tool's cursor when checked and restores the saved cursor when
		/// cleared; it does nothing until HostedControl has created the tools. Changing the tool
		/// while checked leaves the cursor as it was.
		/// </summary>
		private void m_cbChooseArea_CheckedChanged(object sender, System.EventArgs e)
		{
			AreaTool at = GetActiveTool();
			if(at==null || m_Ctrl==null) return;
			if(!m_cbChooseArea.Checked)
			{
				if(m_sv!=null) m_Ctrl.Cursor = m_sv;
			}else
			{
				m_sv = m_Ctrl.Cursor; 

				m_Ctrl.Cursor = at.Cursor;
			}
		}

		/// <summary>
		/// The radio buttons are tested in order, and Flood Fill is returned when none of the other
		/// four is checked.
		/// </summary>
		private AreaTool GetActiveTool()
		{
			if(radioRecTool.Checked) return m_recttool;
			if(radioRegTool.Checked) return m_regtool;
			if(radioDotMarker.Checked) return m_pentool;
			if(radioTriMarker.Checked) return m_tripentool;
			return m_filltool;
		}

		#region IMeshViewPropertyPage Members

		public IMeshViewControl MeshView
		{
			set
			{
				this.m_MeshView = value;
			}
		}
		private Control m_Ctrl;
		public System.Windows.Forms.Control HostedControl
		{
			set
			{
				m_Ctrl = value;
				if(m_Ctrl!=null)
				{
					// The tools are rebuilt on every non-null assignment, each bound to the new
					// control; assigning null keeps the previous tools.
					m_recttool = new AreaRectTool(m_Ctrl);
					m_regtool = new AreaRegionTool(m_Ctrl);
					m_filltool = new AreaFillTool(m_Ctrl);
					m_pentool = new AreaLineTool(m_Ctrl, false);
					m_tripentool = new AreaLineTool(m_Ctrl, true);
				}
			}
		}

		public void SyncPage(bool save_to_mesh)
		{
		}

		public void OnIdle()
		{
		}

		public bool OnMouseEvt(System.Windows.Forms.MouseEventArgs e)
		{
			melvania.dx.DxControl.KeyboardState ksTest = new melvania.dx.DxControl.KeyboardState(e);
			// The check box and Alt toggle each other: checked, Alt suspends selection, and
			// unchecked, Alt enables it. Control.ModifierKeys reads the live keyboard state rather
			// than the event.
			if(m_cbChooseArea.Checked^((Control.ModifierKeys & Keys.Alt)==Keys.Alt) && m_MeshView!=null)
			{
				AREA op;
				// The labels map as Reserved to RESERVED, Uncertain to SET_UNCERTAIN and Normal to
				// SET_NORMAL, and Free is the fallback giving SET_FREE.
				if(m_rbClOut.Checked) op = AREA.RESERVED;
				else if(m_rbClIn.Checked) op = AREA.SET_UNCERTAIN;
				else if(m_rbSetIn.Checked) op = AREA.SET_NORMAL;
				else op = AREA.SET_FREE;

				AreaTool at = GetActiveTool();
				if(at!=null) at.OnMouse(e, m_MeshView, op);
				// Returns false when the event went to the tool branch and true otherwise, even if
				// no tool exists yet.
				return false;
			}
			return true;
		}

		public void OnMouseWheelEvt(System.Windows.Forms.MouseEventArgs e)
		{
		}

		#endregion
	}
}
