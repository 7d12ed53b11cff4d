/*
 * A borderless property page that moves a scene camera to one of six preset positions, in examine
 * or walk-through mode. The constructor stores the DXControl that every click works on. A click
 * picks a camera by the checkbox state, parks it with the chosen position and mode, and then flags
 * the scene as changed. OnStateChanged has no body, so scene changes do not update this page.
 */
namespace melvania.rs.DxMesh
{
	using System;
	using melvania.dx.DxControl;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Borderless form used as a property page. All twelve view buttons share btnOutside_Click,
	/// which tells them apart by sender.
	/// </summary>
	public class DXCDefPositionsPage : System.Windows.Forms.Form,
		melvania.dx.DxControl.IDXControlPropertyPage
	{
		/// <summary>
		/// Source of Scene.Cameras and DXObjects for each click, and the target of SetSceneChanged.
		/// </summary>
		melvania.dx.DxControl.DXControl m_dxCtrl;
		
		#region System member declarations
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox checkActive;
		private System.Windows.Forms.Button btnFrontOut;
		private System.Windows.Forms.Button btnBackOut;
		private System.Windows.Forms.Button btnDownOut;
		private System.Windows.Forms.Button btnLeftOut;
		private System.Windows.Forms.Button btnRightOut;
		private System.Windows.Forms.Button btnUpOut;
		private System.Windows.Forms.Button btnBackIn;
		private System.Windows.Forms.Button btnDownIn;
		private System.Windows.Forms.Button btnFrontIn;
		private System.Windows.Forms.Button btnLeftIn;
		private System.Windows.Forms.Button btnUpIn;
		private System.Windows.Forms.Button btnRightIn;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		/// <summary>
		/// Holds six images loaded from the form's resources. Each In/Out pair uses the same index:
		/// Front 0, Back 1, Left 2, Right 3, Up 4, Down 5.
		/// </summary>
		private System.Windows.Forms.ImageList imageCubes;
		#endregion

		public DXCDefPositionsPage(melvania.dx.DxControl.DXControl ctrl)
		{
			InitializeComponent();
			m_dxCtrl = ctrl;
		}

		#region IDXControlPropertyPage Members

		/// <summary>
		/// Raises when scene state has been changed
		/// </summary>
		public void OnStateChanged()
		{
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns imageCubes, so disposing it also releases the button images.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region System form code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources 
				= new System.Resources.ResourceManager(
				typeof(DXCDefPositionsPage));
			this.btnFrontOut = new System.Windows.Forms.Button();
			this.imageCubes = new System.Windows.Forms.ImageList(this.components);
			this.btnBackOut = new System.Windows.Forms.Button();
			this.btnDownOut = new System.Windows.Forms.Button();
			this.btnLeftOut = new System.Windows.Forms.Button();
			this.btnRightOut = new System.Windows.Forms.Button();
			this.btnUpOut = new System.Windows.Forms.Button();
			this.checkActive = new System.Windows.Forms.CheckBox();
			this.btnBackIn = new System.Windows.Forms.Button();
			this.btnDownIn = new System.Windows.Forms.Button();
			this.btnFrontIn = new System.Windows.Forms.Button();
			this.btnLeftIn = new System.Windows.Forms.Button();
			this.btnUpIn = new System.Windows.Forms.Button();
			this.btnRightIn = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnFrontOut
			// 
			this.btnFrontOut.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnFrontOut.ImageIndex = 0;
			this.btnFrontOut.ImageList = this.imageCubes;
			this.btnFrontOut.Location = new System.Drawing.Point(104, 72);
			this.btnFrontOut.Name = "btnFrontOut";
			this.btnFrontOut.Size = new System.Drawing.Size(24, 23);
			this.btnFrontOut.TabIndex = 0;
			this.btnFrontOut.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// imageCubes
			// 
			this.imageCubes.ImageSize = new System.Drawing.Size(16, 16);
			this.imageCubes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageCubes.ImageStream")));
			this.imageCubes.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// btnBackOut
			// 
			this.btnBackOut.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnBackOut.ImageIndex = 1;
			this.btnBackOut.ImageList = this.imageCubes;
			this.btnBackOut.Location = new System.Drawing.Point(8, 24);
			this.btnBackOut.Name = "btnBackOut";
			this.btnBackOut.Size = new System.Drawing.Size(24, 23);
			this.btnBackOut.TabIndex = 1;
			this.btnBackOut.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnDownOut
			// 
			this.btnDownOut.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnDownOut.ImageIndex = 5;
			this.btnDownOut.ImageList = this.imageCubes;
			this.btnDownOut.Location = new System.Drawing.Point(56, 72);
			this.btnDownOut.Name = "btnDownOut";
			this.btnDownOut.Size = new System.Drawing.Size(24, 23);
			this.btnDownOut.TabIndex = 2;
			this.btnDownOut.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnLeftOut
			// 
			this.btnLeftOut.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnLeftOut.ImageIndex = 2;
			this.btnLeftOut.ImageList = this.imageCubes;
			this.btnLeftOut.Location = new System.Drawing.Point(32, 48);
			this.btnLeftOut.Name = "btnLeftOut";
			this.btnLeftOut.Size = new System.Drawing.Size(24, 23);
			this.btnLeftOut.TabIndex = 3;
			this.btnLeftOut.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnRightOut
			// 
			this.btnRightOut.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnRightOut.ImageIndex = 3;
			this.btnRightOut.ImageList = this.imageCubes;
			this.btnRightOut.Location = new System.Drawing.Point(80, 48);
			this.btnRightOut.Name = "btnRightOut";
			this.btnRightOut.Size = new System.Drawing.Size(24, 23);
			this.btnRightOut.TabIndex = 4;
			this.btnRightOut.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnUpOut
			// 
			this.btnUpOut.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnUpOut.ImageIndex = 4;
			this.btnUpOut.ImageList = this.imageCubes;
			this.btnUpOut.Location = new System.Drawing.Point(56, 24);
			this.btnUpOut.Name = "btnUpOut";
			this.btnUpOut.Size = new System.Drawing.Size(24, 23);
			this.btnUpOut.TabIndex = 5;
			this.btnUpOut.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// checkActive
			// 
			this.checkActive.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.checkActive.Checked = true;
			this.checkActive.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkActive.Location = new System.Drawing.Point(16, 256);
			this.checkActive.Name = "checkActive";
			this.checkActive.Size = new System.Drawing.Size(128, 16);
			this.checkActive.TabIndex = 6;
			this.checkActive.Text = "Move active camera";
			// 
			// btnBackIn
			// 
			this.btnBackIn.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnBackIn.ImageIndex = 1;
			this.btnBackIn.ImageList = this.imageCubes;
			this.btnBackIn.Location = new System.Drawing.Point(8, 32);
			this.btnBackIn.Name = "btnBackIn";
			this.btnBackIn.Size = new System.Drawing.Size(24, 23);
			this.btnBackIn.TabIndex = 8;
			this.btnBackIn.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnDownIn
			// 
			this.btnDownIn.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnDownIn.ImageIndex = 5;
			this.btnDownIn.ImageList = this.imageCubes;
			this.btnDownIn.Location = new System.Drawing.Point(56, 80);
			this.btnDownIn.Name = "btnDownIn";
			this.btnDownIn.Size = new System.Drawing.Size(24, 23);
			this.btnDownIn.TabIndex = 9;
			this.btnDownIn.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnFrontIn
			// 
			this.btnFrontIn.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnFrontIn.ImageIndex = 0;
			this.btnFrontIn.ImageList = this.imageCubes;
			this.btnFrontIn.Location = new System.Drawing.Point(104, 80);
			this.btnFrontIn.Name = "btnFrontIn";
			this.btnFrontIn.Size = new System.Drawing.Size(24, 23);
			this.btnFrontIn.TabIndex = 7;
			this.btnFrontIn.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnLeftIn
			// 
			this.btnLeftIn.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnLeftIn.ImageIndex = 2;
			this.btnLeftIn.ImageList = this.imageCubes;
			this.btnLeftIn.Location = new System.Drawing.Point(32, 56);
			this.btnLeftIn.Name = "btnLeftIn";
			this.btnLeftIn.Size = new System.Drawing.Size(24, 23);
			this.btnLeftIn.TabIndex = 10;
			this.btnLeftIn.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnUpIn
			// 
			this.btnUpIn.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnUpIn.ImageIndex = 4;
			this.btnUpIn.ImageList = this.imageCubes;
			this.btnUpIn.Location = new System.Drawing.Point(56, 32);
			this.btnUpIn.Name = "btnUpIn";
			this.btnUpIn.Size = new System.Drawing.Size(24, 23);
			this.btnUpIn.TabIndex = 12;
			this.btnUpIn.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// btnRightIn
			// 
			this.btnRightIn.Font = new System.Drawing.Font("Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.btnRightIn.ImageIndex = 3;
			this.btnRightIn.ImageList = this.imageCubes;
			this.btnRightIn.Location = new System.Drawing.Point(80, 56);
			this.btnRightIn.Name = "btnRightIn";
			this.btnRightIn.Size = new System.Drawing.Size(24, 23);
			this.btnRightIn.TabIndex = 11;
			this.btnRightIn.Click += new System.EventHandler(this.btnOutside_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.groupBox1.Controls.Add(this.btnUpOut);
			this.groupBox1.Controls.Add(this.btnLeftOut);
			this.groupBox1.Controls.Add(this.btnFrontOut);
			this.groupBox1.Controls.Add(this.btnDownOut);
			this.groupBox1.Controls.Add(this.btnBackOut);
			this.groupBox1.Controls.Add(this.btnRightOut);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(134, 112);
			this.groupBox1.TabIndex = 13;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Examine mode";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.groupBox2.Controls.Add(this.btnRightIn);
			this.groupBox2.Controls.Add(this.btnUpIn);
			this.groupBox2.Controls.Add(this.btnBackIn);
			this.groupBox2.Controls.Add(this.btnDownIn);
			this.groupBox2.Controls.Add(this.btnFrontIn);
			this.groupBox2.Controls.Add(this.btnLeftIn);
			this.groupBox2.Location = new System.Drawing.Point(8, 128);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(134, 112);
			this.groupBox2.TabIndex = 14;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Walk through mode";
			// 
			// DXCDefPositionsPage
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(150, 304);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.checkActive);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "DXCDefPositionsPage";
			this.Text = "DXCDefPositions";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		#region On button clicked
		//
		// Set selected position to active camera
		//
		private void btnOutside_Click(object sender, System.EventArgs e)
		{
			Camera sceneCamera = null;

			// Takes the first camera in collection order that matches. For example, with the box
			// unchecked and cameras [active, inactive, inactive], the second camera is chosen.
			foreach (Camera camera in m_dxCtrl.Scene.Cameras)
			{
				// Checked picks the active camera. Unchecked picks the first camera that is not
				// active. If nothing matches, nothing is parked and the scene is not flagged as
				// changed.
				if (camera.Active == checkActive.Checked)
				{
					sceneCamera = camera;
					break;
				}
			}
			if (sceneCamera != null)
			{
				// An inactive camera is made visible before it is parked.
				if (!sceneCamera.Active)
					sceneCamera.Visible = true;

				// The last Park argument is true for the walk-through (In) buttons and false for
				// the examine (Out) ones.
				if (sender == btnBackIn || sender == btnBackOut)
				{
					// Back parks at PositionFar and Front at PositionNear. The sender matches at
					// most one of these tests, so a click on one of the twelve buttons runs
					// exactly one Park call. Any other sender parks nothing, but it still flags
					// the scene.
					sceneCamera.Park(m_dxCtrl.DXObjects, 
						ECameraPosition.PositionFar, sender == btnBackIn);
				}
				if (sender == btnFrontIn || sender == btnFrontOut)
				{
					sceneCamera.Park(m_dxCtrl.DXObjects,
						ECameraPosition.PositionNear, sender == btnFrontIn);
				}
				if (sender == btnLeftIn || sender == btnLeftOut)
				{
					sceneCamera.Park(m_dxCtrl.DXObjects,
						ECameraPosition.PositionLeft, sender == btnLeftIn);
				}
				if (sender == btnRightIn || sender == btnRightOut)
				{
					sceneCamera.Park(m_dxCtrl.DXObjects,
						ECameraPosition.PositionRight, sender == btnRightIn);
				}
				if (sender == btnUpIn || sender == btnUpOut)
				{
					sceneCamera.Park(m_dxCtrl.DXObjects,
						ECameraPosition.PositionUp, sender == btnUpIn);
				}
				if (sender == btnDownIn || sender == btnDownOut)
				{
					sceneCamera.Park(m_dxCtrl.DXObjects,
						ECameraPosition.PositionDown, sender == btnDownIn);
				}
			
				// Reached only when a camera was found.
				m_dxCtrl.SetSceneChanged();
			}
		}
		#endregion
	}
}
