/*
 * Provides a grip-picking panel for the mesh view: a pick toggle, a three-row grip list, a
 * grip-size track bar, Clear and Merge buttons, and six display-only F/M boxes. Each control's
 * event becomes a call to one of the public GeneralHandler fields, which the owner assigns. The
 * owner reads the state back through PickChecked, SelectedIndex and GripSize, and pushes state in
 * through the F/M properties and EnableClearBtn. Choosing a grip row also forces pick mode on, so
 * one row change can raise two handlers in turn.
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
	/// Summary description for PickControl.
	/// </summary>
	public class PickControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox m_pickCBF3;
		private System.Windows.Forms.CheckBox m_pickCBF2;
		private System.Windows.Forms.CheckBox m_pickCBF1;
		private System.Windows.Forms.CheckBox m_pickCBM3;
		private System.Windows.Forms.CheckBox m_pickCBM2;
		private System.Windows.Forms.CheckBox m_pickCBM1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TrackBar m_trGrSZ;
		private System.Windows.Forms.Button m_btnClear;
		private System.Windows.Forms.Button m_MegreBtn;
		/// <summary>
		/// Public, so outside code can set Checked directly; doing so raises PickChanged exactly as
		/// PickChecked does.
		/// </summary>
		public System.Windows.Forms.CheckBox m_pickCHB;
		/// <summary>
		/// Rows "1" to "3" map to indexes 0 to 2, which SelectedIndex reports.
		/// </summary>
		private UListBoxCtrl uListBoxCtrl1;

		/// <summary>
		/// Constructor order matters: selecting row 0 checks the pick box, so the box is cleared
		/// after it.
		/// </summary>
		public PickControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Raises SelectedIndexChanged, which checks m_pickCHB; the handler fields are still
			// null here, so nothing is raised outward.
			uListBoxCtrl1.SelectedIndex = 0;
			// Must come after the selection above, or the control would start in pick mode.
			m_pickCHB.Checked = false;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PickControl));
			this.uListBoxCtrl1 = new melvania.rs.DxMesh.UListBoxCtrl();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.m_pickCBM3 = new System.Windows.Forms.CheckBox();
			this.m_pickCBM2 = new System.Windows.Forms.CheckBox();
			this.m_pickCBM1 = new System.Windows.Forms.CheckBox();
			this.m_pickCBF3 = new System.Windows.Forms.CheckBox();
			this.m_pickCBF2 = new System.Windows.Forms.CheckBox();
			this.m_pickCBF1 = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this.m_trGrSZ = new System.Windows.Forms.TrackBar();
			this.m_pickCHB = new System.Windows.Forms.CheckBox();
			this.m_btnClear = new System.Windows.Forms.Button();
			this.m_MegreBtn = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_trGrSZ)).BeginInit();
			this.SuspendLayout();
			// 
			// uListBoxCtrl1
			// 
			this.uListBoxCtrl1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.uListBoxCtrl1.Items.AddRange(new object[] {
															   "1",
															   "2",
															   "3"});
			this.uListBoxCtrl1.Location = new System.Drawing.Point(8, 80);
			this.uListBoxCtrl1.Name = "uListBoxCtrl1";
			this.uListBoxCtrl1.Size = new System.Drawing.Size(112, 43);
			this.uListBoxCtrl1.TabIndex = 1;
			this.uListBoxCtrl1.GotFocus += new System.EventHandler(this.uListBoxCtrl1_GotFocus);
			this.uListBoxCtrl1.SelectedIndexChanged += new System.EventHandler(this.uListBoxCtrl1_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.uListBoxCtrl1);
			this.groupBox1.Controls.Add(this.m_MegreBtn);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.m_pickCBM3);
			this.groupBox1.Controls.Add(this.m_pickCBM2);
			this.groupBox1.Controls.Add(this.m_pickCBM1);
			this.groupBox1.Controls.Add(this.m_pickCBF3);
			this.groupBox1.Controls.Add(this.m_pickCBF2);
			this.groupBox1.Controls.Add(this.m_pickCBF1);
			this.groupBox1.Controls.Add(this.label8);
			this.groupBox1.Controls.Add(this.m_trGrSZ);
			this.groupBox1.Controls.Add(this.m_pickCHB);
			this.groupBox1.Location = new System.Drawing.Point(14, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(176, 240);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Grips";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(128, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 16);
			this.label2.TabIndex = 14;
			this.label2.Text = "F   M";
			// 
			// m_pickCBM3
			// 
			this.m_pickCBM3.Enabled = false;
			this.m_pickCBM3.Location = new System.Drawing.Point(144, 110);
			this.m_pickCBM3.Name = "m_pickCBM3";
			this.m_pickCBM3.Size = new System.Drawing.Size(16, 16);
			this.m_pickCBM3.TabIndex = 13;
			// 
			// m_pickCBM2
			// 
			this.m_pickCBM2.Enabled = false;
			this.m_pickCBM2.Location = new System.Drawing.Point(144, 95);
			this.m_pickCBM2.Name = "m_pickCBM2";
			this.m_pickCBM2.Size = new System.Drawing.Size(16, 16);
			this.m_pickCBM2.TabIndex = 12;
			// 
			// m_pickCBM1
			// 
			this.m_pickCBM1.Enabled = false;
			this.m_pickCBM1.Location = new System.Drawing.Point(144, 80);
			this.m_pickCBM1.Name = "m_pickCBM1";
			this.m_pickCBM1.Size = new System.Drawing.Size(16, 16);
			this.m_pickCBM1.TabIndex = 11;
			// 
			// m_pickCBF3
			// 
			this.m_pickCBF3.Enabled = false;
			this.m_pickCBF3.Location = new System.Drawing.Point(128, 110);
			this.m_pickCBF3.Name = "m_pickCBF3";
			this.m_pickCBF3.Size = new System.Drawing.Size(16, 16);
			this.m_pickCBF3.TabIndex = 10;
			// 
			// m_pickCBF2
			// 
			this.m_pickCBF2.Enabled = false;
			this.m_pickCBF2.Location = new System.Drawing.Point(128, 95);
			this.m_pickCBF2.Name = "m_pickCBF2";
			this.m_pickCBF2.Size = new System.Drawing.Size(16, 16);
			this.m_pickCBF2.TabIndex = 8;
			// 
			// m_pickCBF1
			// 
			this.m_pickCBF1.Enabled = false;
			this.m_pickCBF1.Location = new System.Drawing.Point(128, 80);
			this.m_pickCBF1.Name = "m_pickCBF1";
			this.m_pickCBF1.Size = new System.Drawing.Size(16, 16);
			this.m_pickCBF1.TabIndex = 6;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(40, 144);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(100, 16);
			this.label8.TabIndex = 4;
			this.label8.Text = "Grips size";
			// 
			// m_trGrSZ
			// 
			this.m_trGrSZ.Location = new System.Drawing.Point(8, 168);
			this.m_trGrSZ.Maximum = 30;
			this.m_trGrSZ.Minimum = 1;
			this.m_trGrSZ.Name = "m_trGrSZ";
			this.m_trGrSZ.Size = new System.Drawing.Size(160, 42);
			this.m_trGrSZ.TabIndex = 3;
			this.m_trGrSZ.Value = 3;
			this.m_trGrSZ.Scroll += new System.EventHandler(this.m_trGrSZ_Scroll);
			// 
			// m_pickCHB
			// 
			this.m_pickCHB.Image = ((System.Drawing.Image)(resources.GetObject("m_pickCHB.Image")));
			this.m_pickCHB.Location = new System.Drawing.Point(8, 24);
			this.m_pickCHB.Name = "m_pickCHB";
			this.m_pickCHB.Size = new System.Drawing.Size(160, 24);
			this.m_pickCHB.TabIndex = 2;
			this.m_pickCHB.Text = "Pick Grip";
			this.m_pickCHB.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// m_btnClear
			// 
			this.m_btnClear.Location = new System.Drawing.Point(63, 256);
			this.m_btnClear.Name = "m_btnClear";
			this.m_btnClear.TabIndex = 5;
			this.m_btnClear.Text = "Clear Grip";
			this.m_btnClear.Click += new System.EventHandler(this.m_btnClear_Click);
			// 
			// m_MegreBtn
			// 
			this.m_MegreBtn.Location = new System.Drawing.Point(43, 208);
			this.m_MegreBtn.Name = "m_MegreBtn";
			this.m_MegreBtn.Size = new System.Drawing.Size(90, 23);
			this.m_MegreBtn.TabIndex = 15;
			this.m_MegreBtn.Text = "Merge by grips";
			this.m_MegreBtn.Click += new System.EventHandler(this.m_MegreBtn_Click);
			// 
			// PickControl
			// 
			this.Controls.Add(this.m_btnClear);
			this.Controls.Add(this.groupBox1);
			this.Name = "PickControl";
			this.Size = new System.Drawing.Size(200, 296);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_trGrSZ)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The handler gets no arguments. It reads GripSize, which already holds the new value when
		/// Scroll fires.
		/// </summary>
		private void m_trGrSZ_Scroll(object sender, System.EventArgs e)
		{
			if( GripSizeHandler != null )
				GripSizeHandler();
		}

		/// <summary>
		/// Also fires on code-driven changes from PickChecked, from m_pickCHB, and from row
		/// selection. Assigning the value the box already has raises nothing.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			if( PickChanged != null )
				PickChanged();
		}

		private void uListBoxCtrl1_GotFocus(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Choosing any grip row turns pick mode on. If the box was off, PickChanged is raised
		/// before SelectionChanged.
		/// </summary>
		private void uListBoxCtrl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Nothing in this class turns pick mode off on a row change. Only the box itself or
			// PickChecked can clear it.
			m_pickCHB.Checked = true;
			if( SelectionChanged != null )
				SelectionChanged();
		}

		private void m_btnClear_Click(object sender, System.EventArgs e)
		{
			if( ClearGripHandler != null )
				ClearGripHandler();
		}

		/// <summary>
		/// Only the Clear button is toggled. The Merge button stays enabled whatever is passed.
		/// </summary>
		public void EnableClearBtn( bool en )
		{
			m_btnClear.Enabled = en;
		}

		/// <summary>
		/// Plain delegate fields; assigning one replaces any earlier handler. Every raise checks
		/// for null, so unassigned events are ignored.
		/// </summary>
		public GeneralHandler GripSizeHandler;
		public GeneralHandler SelectionChanged;
		public GeneralHandler PickChanged;
		public GeneralHandler ClearGripHandler;
		public GeneralHandler GripsMergeHandler;

		/// <summary>
		/// No state is read or changed here. The handler must query SelectedIndex and the F/M
		/// properties itself.
		/// </summary>
		private void m_MegreBtn_Click(object sender, System.EventArgs e)
		{
			if( GripsMergeHandler != null )
				GripsMergeHandler();
		}

		/// <summary>
		/// Setting a different value raises PickChanged through CheckedChanged.
		/// </summary>
		public bool PickChecked
		{
			get
			{
				return m_pickCHB.Checked;
			}
			set
			{
				m_pickCHB.Checked = value;
			}
		}

		/// <summary>
		/// 0 to 2 for the three rows, or -1 when no row is selected.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return uListBoxCtrl1.SelectedIndex;
			}
		}

		/// <summary>
		/// Ranges from 1 to 30 as set on the track bar, starting at 3.
		/// </summary>
		public int GripSize
		{
			get
			{
				return m_trGrSZ.Value;
			}
		}

		/// <summary>
		/// The F and M boxes are disabled, so the user cannot toggle them; they show only what
		/// these properties set.
		/// </summary>
		public bool F1Chk 
		{
			set
			{
				m_pickCBF1.Checked = value;
			}
			get
			{
				return m_pickCBF1.Checked;
				
			}

		}
		/// <summary>
		/// Same pattern as F1Chk: F1 to F3 sit at y 80, 95 and 110, level with list rows 1 to 3,
		/// under the "F" of the label.
		/// </summary>
		public bool F2Chk 
		{
			set
			{
				m_pickCBF2.Checked = value;
			}
			get
			{
				return m_pickCBF2.Checked;
				
			}

		}
		public bool F3Chk 
		{
			set
			{
				m_pickCBF3.Checked = value;
			}
			get
			{
				return m_pickCBF3.Checked;
				
			}

		}
		/// <summary>
		/// M1 to M3 form the right column, under the "M" of the label, at the same three heights as
		/// the F boxes.
		/// </summary>
		public bool M1Chk 
		{
			set
			{
				m_pickCBM1.Checked = value;
			}
			get
			{
				return m_pickCBM1.Checked;
				
			}

		}
		public bool M2Chk 
		{
			set
			{
				m_pickCBM2.Checked = value;
			}
			get
			{
				return m_pickCBM2.Checked;
				
			}

		}
		public bool M3Chk 
		{
			set
			{
				m_pickCBM3.Checked = value;
			}
			get
			{
				return m_pickCBM3.Checked;
				
			}

		}
	}
}
