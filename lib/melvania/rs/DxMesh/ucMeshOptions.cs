/*
 * Panel that offers back-face culling, orthogonal projection and a Z far/near value through
 * IMeshOptions, reading each value straight from its control at the time it is asked for. The
 * Apply button only invokes the OnApply delegate when one is assigned; callers see the controls'
 * current state whether or not Apply was pressed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Summary description for ucMeshOptions.
	/// </summary>
	public class ucMeshOptions : System.Windows.Forms.UserControl, IMeshOptions
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox m_cbOrtho;
		private System.Windows.Forms.CheckBox m_cbCull;
		private System.Windows.Forms.Button m_applyBtn;
		private System.Windows.Forms.NumericUpDown m_ZFarNearUD;

		public melvania.lib.Interfaces.GeneralHandler OnApply;
		public ucMeshOptions()
		{
			// This call is required by the Windows.Forms Form Designer.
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
			this.label1 = new System.Windows.Forms.Label();
			this.m_ZFarNearUD = new System.Windows.Forms.NumericUpDown();
			this.m_cbOrtho = new System.Windows.Forms.CheckBox();
			this.m_cbCull = new System.Windows.Forms.CheckBox();
			this.m_applyBtn = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.m_ZFarNearUD)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(78, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(62, 16);
			this.label1.TabIndex = 16;
			this.label1.Text = "Z Far/Near";
			// 
			// m_ZFarNearUD
			// 
			this.m_ZFarNearUD.Increment = new System.Decimal(new int[] {
																		   1000,
																		   0,
																		   0,
																		   0});
			this.m_ZFarNearUD.Location = new System.Drawing.Point(8, 72);
			this.m_ZFarNearUD.Maximum = new System.Decimal(new int[] {
																		 10000000,
																		 0,
																		 0,
																		 0});
			this.m_ZFarNearUD.Minimum = new System.Decimal(new int[] {
																		 10,
																		 0,
																		 0,
																		 0});
			this.m_ZFarNearUD.Name = "m_ZFarNearUD";
			this.m_ZFarNearUD.Size = new System.Drawing.Size(66, 20);
			this.m_ZFarNearUD.TabIndex = 14;
			this.m_ZFarNearUD.Value = new System.Decimal(new int[] {
																	   10000,
																	   0,
																	   0,
																	   0});
			// 
			// m_cbOrtho
			// 
			this.m_cbOrtho.Location = new System.Drawing.Point(8, 32);
			this.m_cbOrtho.Name = "m_cbOrtho";
			this.m_cbOrtho.Size = new System.Drawing.Size(88, 32);
			this.m_cbOrtho.TabIndex = 13;
			this.m_cbOrtho.Text = "Orthogonal Projection";
			// 
			// m_cbCull
			// 
			this.m_cbCull.Location = new System.Drawing.Point(8, 8);
			this.m_cbCull.Name = "m_cbCull";
			this.m_cbCull.TabIndex = 12;
			this.m_cbCull.Text = "Cull back faces";
			// 
			// m_applyBtn
			// 
			this.m_applyBtn.Location = new System.Drawing.Point(31, 111);
			this.m_applyBtn.Name = "m_applyBtn";
			this.m_applyBtn.TabIndex = 18;
			this.m_applyBtn.Text = "Apply";
			this.m_applyBtn.Click += new System.EventHandler(this.m_applyBtn_Click);
			// 
			// ucMeshOptions
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_applyBtn,
																		  this.label1,
																		  this.m_ZFarNearUD,
																		  this.m_cbOrtho,
																		  this.m_cbCull});
			this.Name = "ucMeshOptions";
			this.Size = new System.Drawing.Size(137, 280);
			((System.ComponentModel.ISupportInitialize)(this.m_ZFarNearUD)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void m_applyBtn_Click(object sender, System.EventArgs e)
		{
			if(OnApply!=null) OnApply();
		}

		#region IMeshOptions Members

		public virtual bool Ortho
		{
			get
			{
				return m_cbOrtho.Checked;
			}
		}

		public virtual bool Cull
		{
			get
			{
				return m_cbCull.Checked;
			}
		}

		/// <summary>
		/// The up-down allows 10 to 10,000,000 in steps of 1000 and starts at 10000, so the float
		/// cast keeps every whole value in that range exact, since float holds integers up to
		/// 16,777,216 exactly.
		/// </summary>
		public virtual float ZFarNear
		{ 
			get
			{
				return (float)m_ZFarNearUD.Value;
			}
		}

		#endregion
	}
}
