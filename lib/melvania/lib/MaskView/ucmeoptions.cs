/*
 * Edits mask-editor drawing options (pen, erase and grid sizes, grid visibility and a
 * circular-brush flag) through five controls bound to a parameter object. SyncUp loads values from
 * either an IParams store or a MaskViewParamsOptions object and remembers that object. Each later
 * user change goes through UpdateControl, which writes all five controls back to the remembered
 * object and then invokes OnToolsSettingsHandler. The change handlers share m_bInSyncUp so that
 * loading values does not trigger a write-back for each control.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using melvania.lib.Interfaces;
using melvania.lib.RSParm;
using System.Drawing;

namespace melvania.lib.MaskView
{
	public class ucMeOptions : System.Windows.Forms.UserControl, ISyncParams, IReadParams
	{
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		public System.Windows.Forms.NumericUpDown GridSizeNUD;
		public System.Windows.Forms.NumericUpDown EraseSizeNUD;
		public System.Windows.Forms.NumericUpDown PenSizeNUD;
		public System.Windows.Forms.CheckBox ShowGridCB;
		public System.Windows.Forms.CheckBox m_CircBrCB;
		/// <summary>
		///  Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by the IParams SyncUp overload and never cleared, so once it is bound, UpdateControl
		/// writes here even after a later SyncUp(MaskViewParamsOptions).
		/// </summary>
		private IParams m_ipars;
		private MaskViewParamsOptions m_pars;

		/// <summary>
		/// True only while SyncUp copies values into the controls; every change handler returns
		/// early while it is set.
		/// </summary>
		private bool m_bInSyncUp = false;

		/// <summary>
		/// Invoked after each write-back, so listeners read settings that are already stored.
		/// </summary>
		public GeneralHandler OnToolsSettingsHandler;

		public ucMeOptions()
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
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.GridSizeNUD = new System.Windows.Forms.NumericUpDown();
			this.EraseSizeNUD = new System.Windows.Forms.NumericUpDown();
			this.PenSizeNUD = new System.Windows.Forms.NumericUpDown();
			this.ShowGridCB = new System.Windows.Forms.CheckBox();
			this.m_CircBrCB = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.GridSizeNUD)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.EraseSizeNUD)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.PenSizeNUD)).BeginInit();
			this.SuspendLayout();
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(104, 135);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(72, 23);
			this.label8.TabIndex = 13;
			this.label8.Text = "Grid Size";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(104, 82);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(72, 23);
			this.label7.TabIndex = 12;
			this.label7.Text = "Erase Size";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(104, 32);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(80, 23);
			this.label6.TabIndex = 11;
			this.label6.Text = "Pen Size";
			// 
			// GridSizeNUD
			// 
			this.GridSizeNUD.Location = new System.Drawing.Point(2, 134);
			this.GridSizeNUD.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
			this.GridSizeNUD.Name = "GridSizeNUD";
			this.GridSizeNUD.Size = new System.Drawing.Size(94, 20);
			this.GridSizeNUD.TabIndex = 10;
			this.GridSizeNUD.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.GridSizeNUD.ValueChanged += new System.EventHandler(this.GridSizeNUD_ValueChanged);
			// 
			// EraseSizeNUD
			// 
			this.EraseSizeNUD.Location = new System.Drawing.Point(2, 83);
			this.EraseSizeNUD.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.EraseSizeNUD.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.EraseSizeNUD.Name = "EraseSizeNUD";
			this.EraseSizeNUD.Size = new System.Drawing.Size(94, 20);
			this.EraseSizeNUD.TabIndex = 9;
			this.EraseSizeNUD.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.EraseSizeNUD.ValueChanged += new System.EventHandler(this.EraseSizeNUD_ValueChanged);
			// 
			// PenSizeNUD
			// 
			this.PenSizeNUD.Location = new System.Drawing.Point(2, 32);
			this.PenSizeNUD.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.PenSizeNUD.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.PenSizeNUD.Name = "PenSizeNUD";
			this.PenSizeNUD.Size = new System.Drawing.Size(94, 20);
			this.PenSizeNUD.TabIndex = 8;
			this.PenSizeNUD.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.PenSizeNUD.ValueChanged += new System.EventHandler(this.PenSizeNUD_ValueChanged);
			// 
			// ShowGridCB
			// 
			this.ShowGridCB.Location = new System.Drawing.Point(2, 185);
			this.ShowGridCB.Name = "ShowGridCB";
			this.ShowGridCB.Size = new System.Drawing.Size(96, 24);
			this.ShowGridCB.TabIndex = 7;
			this.ShowGridCB.Text = "Show Grid";
			this.ShowGridCB.CheckedChanged += new System.EventHandler(this.ShowGridCB_CheckedChanged);
			// 
			// m_CircBrCB
			// 
			this.m_CircBrCB.Location = new System.Drawing.Point(3, 240);
			this.m_CircBrCB.Name = "m_CircBrCB";
			this.m_CircBrCB.Size = new System.Drawing.Size(133, 24);
			this.m_CircBrCB.TabIndex = 14;
			this.m_CircBrCB.Text = "Circular Brush";
			this.m_CircBrCB.CheckedChanged += new System.EventHandler(this.m_CircBrCB_CheckedChanged);
			// 
			// ucMeOptions
			// 
			this.Controls.Add(this.m_CircBrCB);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.GridSizeNUD);
			this.Controls.Add(this.EraseSizeNUD);
			this.Controls.Add(this.PenSizeNUD);
			this.Controls.Add(this.ShowGridCB);
			this.Name = "ucMeOptions";
			this.Size = new System.Drawing.Size(192, 272);
			((System.ComponentModel.ISupportInitialize)(this.GridSizeNUD)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.EraseSizeNUD)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.PenSizeNUD)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// The IParams store is checked first, and m_pars is used only when no IParams has been
		/// bound.
		/// </summary>
		private void UpdateControl()
		{
			if (m_ipars != null)
			{
				SyncDown(m_ipars);
			}
			else
			{
				SyncDown(m_pars);
			}

			if (OnToolsSettingsHandler != null)
			{
				OnToolsSettingsHandler();
			}

		}

		private void PenSizeNUD_ValueChanged(object sender, System.EventArgs e)
		{
			if (m_bInSyncUp)
			{
				return;
			}

			UpdateControl();
		}

		private void EraseSizeNUD_ValueChanged(object sender, System.EventArgs e)
		{
			if (m_bInSyncUp)
			{
				return;
			}

			UpdateControl();
		}

		private void GridSizeNUD_ValueChanged(object sender, System.EventArgs e)
		{
			if (m_bInSyncUp)
			{
				return;
			}

			UpdateControl();
		}

		private void ShowGridCB_CheckedChanged(object sender, System.EventArgs e)
		{
			if (m_bInSyncUp)
			{
				return;
			}

			UpdateControl();
		}

		#region ISyncParams Members

		public void SyncUp(IParams pars)
		{
			m_ipars = pars;

			m_bInSyncUp = true;
			
			// A NumericUpDown throws ArgumentOutOfRangeException when Value is outside Minimum and
			// Maximum, so stored pen and erase sizes must be 1 to 20 and the grid size 3 to 100.
			m_CircBrCB.Checked = pars.GetBool("ME_DrawCircle");
			ShowGridCB.Checked		= pars.GetBool	("ME_ShowGrid");
			GridSizeNUD.Value		= pars.GetInt	("ME_GridSize");
			EraseSizeNUD.Value		= pars.GetInt	("ME_EraseSize");
			PenSizeNUD.Value		= pars.GetInt	("ME_PenSize");

			m_bInSyncUp = false;

			// Runs once after the flag clears, so the loaded values are written back and the
			// handler fires a single time rather than once per control.
			UpdateControl();
		}

		public void SyncDown(IParams pars)
		{
			pars.Set("ME_DrawCircle",	m_CircBrCB.Checked					);
			pars.Set("ME_ShowGrid",		ShowGridCB.Checked					);
			pars.Set("ME_GridSize",		(int) GridSizeNUD.Value		);
			pars.Set("ME_EraseSize",	(int) EraseSizeNUD.Value	);
			pars.Set("ME_PenSize",		(int) PenSizeNUD.Value		);
		}

		public void SyncUp(MaskViewParamsOptions pars)
		{
			m_pars = pars;

			m_bInSyncUp = true;

			m_CircBrCB.Checked = pars.DrawCircle;
			ShowGridCB.Checked = pars.ShowGrid;
			GridSizeNUD.Value = pars.GridSize;
			EraseSizeNUD.Value = pars.EraseSize;
			PenSizeNUD.Value = pars.PenSize;

			m_bInSyncUp = false;

			UpdateControl();
		}
		public void SyncDown(MaskViewParamsOptions pars)
		{
			pars.DrawCircle = m_CircBrCB.Checked;
			pars.ShowGrid = ShowGridCB.Checked;
			// The byte casts keep the values intact because the controls limit them to 1 to 20 and
			// 3 to 100.
			pars.GridSize = (byte)GridSizeNUD.Value;
			pars.EraseSize = (byte)EraseSizeNUD.Value;
			pars.PenSize = (byte)PenSizeNUD.Value;
		}

		#endregion

		private void m_CircBrCB_CheckedChanged(object sender, EventArgs e)
		{
			if (m_bInSyncUp)
			{
				return;
			}

			UpdateControl();
		}
	}
}
