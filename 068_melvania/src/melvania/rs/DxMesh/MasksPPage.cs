// MasksPPage.cs - Page to manage areas of interest on a mesh
//
using System;
using System.Drawing;
using System.Windows.Forms;
using melvania.dx.DxMeshProvider;
using melvania.lib.Interfaces;
using melvania.dx.DxControl;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Lets the user mark areas of a mesh: a checkbox or the Alt key sends mouse events from the
	/// view to one of five area tools, which apply the area kind chosen by the radio buttons.
	/// </summary>
	public class MasksPPage : System.Windows.Forms.UserControl, IMeshViewPropertyPage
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
		/// <summary>
		/// The tools stay null until HostedControl is given a non-null control.
		/// </summary>
		private AreaTool m_recttool;
		private AreaTool m_regtool;
		private AreaTool m_filltool;
		private AreaTool m_pentool;
		private AreaTool m_tripentool;
		/// <summary>
		/// Cursor of the hosted control, saved while Choose Area is checked so it can be restored.
		/// </summary>
		private System.Windows.Forms.Cursor m_sv;
		IMeshViewControl			m_MeshView;
		Control				m_Ctrl;

		public MasksPPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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

		private void m_cbChooseArea_CheckedChanged(object sender, System.EventArgs e)
		{
			AreaTool	at = GetActiveTool();
			// Without a hosted control or a tool, the checkbox has no effect on the cursor.
			if (at != null && m_Ctrl != null)
			{
				if (!this.m_cbChooseArea.Checked)
				{
					if (m_sv != null)
						m_Ctrl.Cursor = m_sv;
				}
				else
				{
					// Saves the current cursor before showing the tool's cursor; unchecking puts
					// the saved one back.
					m_sv = m_Ctrl.Cursor;
					m_Ctrl.Cursor = at.Cursor;
				}
			}
		}

		private AreaTool GetActiveTool()
		{
			// Radio buttons are checked in order; Flood Fill is the fallback when none of the
			// other four is checked.
			if (radioRecTool.Checked)
				return m_recttool;
			else if (radioRegTool.Checked)
				return m_regtool;
			else if (radioDotMarker.Checked)
				return m_pentool;
            else if (radioTriMarker.Checked)
                return m_tripentool;
            else
                return m_filltool;
		}
		/// <summary>
		/// Keep the Ref to parent view control
		/// </summary>
		public IMeshViewControl MeshView { set { m_MeshView = value; } }

		/// <summary>
		/// Link to the PropertyView.m_ctrl
		/// </summary>
		public Control HostedControl
		{
			set
			{ 
				m_Ctrl = value;
				if (m_Ctrl != null)
				{
					// Each of the five tools is built on the same control; setting the property
					// again replaces all of them.
					this.m_recttool = new AreaRectTool(m_Ctrl);
					this.m_regtool = new AreaRegionTool(m_Ctrl);
					this.m_filltool = new AreaFillTool(m_Ctrl);
					this.m_pentool = new AreaLineTool(m_Ctrl,false);
                    this.m_tripentool = new AreaLineTool(m_Ctrl, true);
                    
				}
			}
		}
		public void SyncPage(bool save_to_mesh) {
		}
		public void OnIdle() {
		}
		/// <summary>
		/// Mouse Events inside of the parent MeshView control
		/// </summary>
		public bool OnMouseEvt(MouseEventArgs e) {

			KeyboardState	st = new KeyboardState(e);
			
			// The XOR means the tool acts when exactly one of Choose Area and Alt is on; for
			// example, with the box checked, holding Alt lets the event pass through.
			if (m_cbChooseArea.Checked ^ (System.Windows.Forms.Control.ModifierKeys & Keys.Alt) != 0) 
			{
				if (m_MeshView == null)
					return true;

				AREA a;
				// Reserved maps to RESERVED, Uncertain to SET_UNCERTAIN and Normal to SET_NORMAL;
				// Free is the fallback, SET_FREE.
				if (m_rbClOut.Checked)
					a = AREA.RESERVED;
				else if (m_rbClIn.Checked)
					a = AREA.SET_UNCERTAIN;
				else if (m_rbSetIn.Checked)
					a = AREA.SET_NORMAL;
				else
					a = AREA.SET_FREE;

				AreaTool	at = GetActiveTool();
				if (at != null) 
					at.OnMouse(e, m_MeshView, a);
				// False is returned once the event has gone to the area tools, and true in every
				// other case.
				return false;
			}
			return true;
		}
		public void OnMouseWheelEvt(MouseEventArgs e) { }
	}	//class
}	//namespace
