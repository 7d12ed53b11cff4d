/*
 * Provides a panel for editing a bounding box, and a base class for mouse tools that edit an area.
 * The panel keeps no box state of its own. Each button click goes to a delegate that the owner
 * sets through the public properties. The owner writes the current dimensions back through
 * SetSizeText. The Set View button turns the checked radio choice into a GripType before calling
 * its delegate. The tool base loads a cursor from an embedded resource for each instance and
 * offers a colour conversion.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.Interfaces;
using melvania.dx.DxControl;
using melvania.dx.DxMeshProvider;


namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for BoundBoxControl.
	/// </summary>
	public class BoundBoxControl : UserControl
	{
		public System.Windows.Forms.Button m_shrinkBTN;
		public System.Windows.Forms.Button m_crdelBTN;
		public System.Windows.Forms.Button m_expBTN;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label m_labX;
		private System.Windows.Forms.Label m_labY;
		private System.Windows.Forms.Label m_labZ;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button m_btnSetView;
		private System.Windows.Forms.RadioButton m_rbFront;
		private System.Windows.Forms.RadioButton m_rbBack;
		private System.Windows.Forms.RadioButton m_rbLeft;
		private System.Windows.Forms.RadioButton m_rbTop;
		private System.Windows.Forms.RadioButton m_rbBottom;
		private System.Windows.Forms.RadioButton m_rbRight;
		private System.Windows.Forms.Button m_btnSetO;

		/// <summary>
		/// Callbacks supplied by the owning form; each starts null, so its button does nothing
		/// until the owner assigns it.
		/// </summary>
		private GeneralHandler m_shrinkHandler;
		private GeneralHandler m_crdelHandler;
		private GeneralHandler m_expandHandler;
		private SetViewHandler m_SetViewHandler;
		private GeneralHandler m_Set0Handler;

		/// <summary>
		/// The designer code never assigns this, so it stays null and Dispose skips it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GeneralHandler CrDelHandler
		{
			set {m_crdelHandler = value;}
			get {return m_crdelHandler;}
		}

		public GeneralHandler ExpandHandler
		{
			set {m_expandHandler = value;}
			get {return m_expandHandler;}
		}

		public GeneralHandler ShrinkHandler
		{
			set {m_shrinkHandler = value;}
			get {return m_shrinkHandler;}
		}

		public SetViewHandler SetViewHandler
		{
			set {m_SetViewHandler = value;}
			get {return m_SetViewHandler;}
		}

		public GeneralHandler Set0Handler
		{
			set {m_Set0Handler = value;}
			get {return m_Set0Handler;}
		}

		public BoundBoxControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child components are released only on an explicit Dispose, not during finalization.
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
		/// Required methode for Designer function
		/// Don't edit, not in code-editor
		/// </summary>
		private void InitializeComponent()
		{
			this.m_expBTN = new System.Windows.Forms.Button();
			this.m_shrinkBTN = new System.Windows.Forms.Button();
			this.m_crdelBTN = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_labX = new System.Windows.Forms.Label();
			this.m_labY = new System.Windows.Forms.Label();
			this.m_labZ = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_btnSetView = new System.Windows.Forms.Button();
			this.m_rbFront = new System.Windows.Forms.RadioButton();
			this.m_rbBack = new System.Windows.Forms.RadioButton();
			this.m_rbLeft = new System.Windows.Forms.RadioButton();
			this.m_rbTop = new System.Windows.Forms.RadioButton();
			this.m_rbBottom = new System.Windows.Forms.RadioButton();
			this.m_rbRight = new System.Windows.Forms.RadioButton();
			this.m_btnSetO = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_expBTN
			// 
			this.m_expBTN.Location = new System.Drawing.Point(22, 56);
			this.m_expBTN.Name = "m_expBTN";
			this.m_expBTN.Size = new System.Drawing.Size(72, 24);
			this.m_expBTN.TabIndex = 8;
			this.m_expBTN.Text = "Expand";
			this.m_expBTN.Click += new System.EventHandler(this.m_expBTN_Click);
			// 
			// m_shrinkBTN
			// 
			this.m_shrinkBTN.Location = new System.Drawing.Point(110, 56);
			this.m_shrinkBTN.Name = "m_shrinkBTN";
			this.m_shrinkBTN.Size = new System.Drawing.Size(72, 24);
			this.m_shrinkBTN.TabIndex = 15;
			this.m_shrinkBTN.Text = "Shrink";
			this.m_shrinkBTN.Click += new System.EventHandler(this.m_shrinkBTN_Click);
			// 
			// m_crdelBTN
			// 
			this.m_crdelBTN.Location = new System.Drawing.Point(22, 16);
			this.m_crdelBTN.Name = "m_crdelBTN";
			this.m_crdelBTN.Size = new System.Drawing.Size(160, 24);
			this.m_crdelBTN.TabIndex = 7;
			this.m_crdelBTN.Text = "Create/Delete";
			this.m_crdelBTN.Click += new System.EventHandler(this.m_crdelBTN_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_labZ,
																					this.m_labY,
																					this.m_labX});
			this.groupBox1.Location = new System.Drawing.Point(0, 96);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(200, 112);
			this.groupBox1.TabIndex = 16;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Bound Box Size";
			// 
			// m_labX
			// 
			this.m_labX.Location = new System.Drawing.Point(50, 24);
			this.m_labX.Name = "m_labX";
			this.m_labX.Size = new System.Drawing.Size(100, 16);
			this.m_labX.TabIndex = 0;
			this.m_labX.Text = "Width";
			// 
			// m_labY
			// 
			this.m_labY.Location = new System.Drawing.Point(50, 52);
			this.m_labY.Name = "m_labY";
			this.m_labY.Size = new System.Drawing.Size(100, 16);
			this.m_labY.TabIndex = 1;
			this.m_labY.Text = "Depth";
			// 
			// m_labZ
			// 
			this.m_labZ.Location = new System.Drawing.Point(50, 80);
			this.m_labZ.Name = "m_labZ";
			this.m_labZ.Size = new System.Drawing.Size(100, 16);
			this.m_labZ.TabIndex = 2;
			this.m_labZ.Text = "Height";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.m_rbRight,
																					this.m_rbBottom,
																					this.m_rbTop,
																					this.m_rbLeft,
																					this.m_rbBack,
																					this.m_rbFront,
																					this.m_btnSetView});
			this.groupBox2.Location = new System.Drawing.Point(0, 224);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(200, 128);
			this.groupBox2.TabIndex = 17;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Select View";
			// 
			// m_btnSetView
			// 
			this.m_btnSetView.Location = new System.Drawing.Point(63, 96);
			this.m_btnSetView.Name = "m_btnSetView";
			this.m_btnSetView.TabIndex = 0;
			this.m_btnSetView.Text = "Set View";
			this.m_btnSetView.Click += new System.EventHandler(this.m_btnSetView_Click);
			// 
			// m_rbFront
			// 
			this.m_rbFront.Checked = true;
			this.m_rbFront.Location = new System.Drawing.Point(8, 16);
			this.m_rbFront.Name = "m_rbFront";
			this.m_rbFront.Size = new System.Drawing.Size(56, 24);
			this.m_rbFront.TabIndex = 1;
			this.m_rbFront.TabStop = true;
			this.m_rbFront.Text = "Front";
			// 
			// m_rbBack
			// 
			this.m_rbBack.Location = new System.Drawing.Point(72, 16);
			this.m_rbBack.Name = "m_rbBack";
			this.m_rbBack.Size = new System.Drawing.Size(56, 24);
			this.m_rbBack.TabIndex = 2;
			this.m_rbBack.Text = "Back";
			// 
			// m_rbLeft
			// 
			this.m_rbLeft.Location = new System.Drawing.Point(136, 16);
			this.m_rbLeft.Name = "m_rbLeft";
			this.m_rbLeft.Size = new System.Drawing.Size(56, 24);
			this.m_rbLeft.TabIndex = 3;
			this.m_rbLeft.Text = "Left";
			// 
			// m_rbTop
			// 
			this.m_rbTop.Location = new System.Drawing.Point(8, 55);
			this.m_rbTop.Name = "m_rbTop";
			this.m_rbTop.Size = new System.Drawing.Size(56, 24);
			this.m_rbTop.TabIndex = 4;
			this.m_rbTop.Text = "Top";
			// 
			// m_rbBottom
			// 
			this.m_rbBottom.Location = new System.Drawing.Point(72, 55);
			this.m_rbBottom.Name = "m_rbBottom";
			this.m_rbBottom.Size = new System.Drawing.Size(64, 24);
			this.m_rbBottom.TabIndex = 5;
			this.m_rbBottom.Text = "Bottom";
			// 
			// m_rbRight
			// 
			this.m_rbRight.Location = new System.Drawing.Point(136, 55);
			this.m_rbRight.Name = "m_rbRight";
			this.m_rbRight.Size = new System.Drawing.Size(56, 24);
			this.m_rbRight.TabIndex = 6;
			this.m_rbRight.Text = "Right";
			// 
			// m_btnSetO
			// 
			this.m_btnSetO.Location = new System.Drawing.Point(63, 368);
			this.m_btnSetO.Name = "m_btnSetO";
			this.m_btnSetO.TabIndex = 18;
			this.m_btnSetO.Text = "Set (0,0,0)";
			this.m_btnSetO.Click += new System.EventHandler(this.m_btnSetO_Click);
			// 
			// BoundBoxControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_btnSetO,
																		  this.groupBox2,
																		  this.groupBox1,
																		  this.m_shrinkBTN,
																		  this.m_expBTN,
																		  this.m_crdelBTN});
			this.Name = "BoundBoxControl";
			this.Size = new System.Drawing.Size(200, 408);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void m_crdelBTN_Click(object sender, System.EventArgs e)
		{
			// The field is read at click time, so a handler assigned or replaced later takes
			// effect without rewiring the button event.
			if (m_crdelHandler != null)
				m_crdelHandler();
		}

		private void m_expBTN_Click(object sender, System.EventArgs e)
		{
			if (m_expandHandler != null)
				m_expandHandler();
		}

		private void m_shrinkBTN_Click(object sender, System.EventArgs e)
		{
			if (m_shrinkHandler != null)
				m_shrinkHandler();		
		}


		/// <summary>
		/// Z is the height axis, so depth is shown from y and height from z.
		/// </summary>
		public void SetSizeText(float x, float y, float z)
		{
			// Each call rebuilds the whole caption. float.ToString uses the current culture, so
			// 1.5 may show as "1,5".
			m_labX.Text = "Width " + x.ToString();
			m_labY.Text = "Depth " + y.ToString();
			m_labZ.Text = "Height " + z.ToString();
		}

		/// <summary>
		/// The radio choice maps to a box face: Back SouthFace, Bottom WestFace, Top EastFace,
		/// Front NorthFace, Left BottomFace. Right is the fallback and gives TopFace.
		/// </summary>
		private void m_btnSetView_Click(object sender, System.EventArgs e)
		{
			// The GripType is worked out only when a handler is listening.
			if (m_SetViewHandler != null)
			{
				GripType gpt;
				// Choices are tested in this fixed order and the first checked one wins. The six
				// buttons share one group box, and Front starts checked.
				if (m_rbBack.Checked)
					gpt = GripType.back;
				else if (m_rbBottom.Checked)
					gpt = GripType.bottom;
				else if (m_rbTop.Checked)
					gpt = GripType.top;
				else if (m_rbFront.Checked)
					gpt = GripType.front;
				else if (m_rbLeft.Checked)
					gpt = GripType.left;
				else 
					gpt = GripType.right;
				m_SetViewHandler(gpt);
			}
		}

		private void m_btnSetO_Click(object sender, System.EventArgs e)
		{
			// Same pattern as the other buttons: a click does nothing until Set0Handler is
			// assigned.
			if (m_Set0Handler != null)
				m_Set0Handler();
		}

	}

	/// <summary>
	/// Base for mouse tools working on an AREA. Every tool shares the pen cursor from the assembly
	/// holding DxForm.
	/// </summary>
	public abstract class AreaTool
	{
		/// <summary>
		/// The control given by the creator, kept so subclasses can reach it.
		/// </summary>
		protected Control m_ctr;
		Cursor m_cur;
		/// <summary>
		/// Defaults to red; it is protected, so subclasses can read or replace it.
		/// </summary>
		protected Color m_color = Color.Red;

		public AreaTool(Control ctr)
		{
			m_ctr = ctr;
			// The resource is looked up in the assembly that defines DxForm, not in the caller's
			// assembly. The cursor file must be embedded there under exactly this manifest name.
			System.Reflection.Assembly asm = typeof(DxForm).Module.Assembly;
			// Every tool instance builds its own Cursor object from a fresh stream.
			m_cur = new Cursor( asm.GetManifestResourceStream("melvania.rs.DxMesh.Cur.Pen.cur") );
		}

		/// <summary>
		/// Called for each mouse event together with the view and the area being edited.
		/// </summary>
		public abstract bool OnMouse(MouseEventArgs me, IMeshViewControl meshctrl, melvania.dx.DxMeshProvider.AREA area);

		public Cursor Cursor
		{ get {return m_cur;} }

		/// <summary>
		/// Swaps red and blue and zeroes alpha. For example, R=255, G=128, B=0 gives 0x000080FF
		/// (33023).
		/// </summary>
		public static int ToBGRA(Color c)
		{
			// ToArgb packs alpha, red, green and blue from the high byte down. The swapped
			// arguments put the original blue in bits 16 to 23 and the original red in bits 0 to
			// 7.
			return Color.FromArgb(0, c.B, c.G, c.R).ToArgb();
		}
	}
}
