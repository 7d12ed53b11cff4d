/*
 * Runs an alignment through a caller-supplied DoAlignFN and shows its progress: the callback
 * receives this control, reads the parameter controls through the Par properties, reports through
 * SetIterInfo, SetSceneAWD, SetSceneDispl and the progress methods, and polls StopRQ. The host
 * calls SetEnv first to supply the progress sink and list view, then ResetView, then sets
 * DoAlignCallback, which enables Start. Clicking Start runs the callback synchronously on the UI
 * thread. Between runs, m_started and m_stopRQ track the run, and the counters and m_scnData hold
 * the running statistics until ResetInfo clears them.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.dx.DxInterfaces;

using melvania.lib.Gen;

namespace melvania.rs.DxMesh
{
	/// <summary>
	/// Panel that starts and stops an alignment run, shows iteration and matched-point figures, and
	/// forwards progress calls to the IProgress given by SetEnv.
	/// </summary>
	public class AlignControl : System.Windows.Forms.UserControl, IAlignControl,IProgress
	{
		private System.Windows.Forms.TabControl m_tabControl;
		private System.Windows.Forms.TabPage m_ControlPG;
		private System.Windows.Forms.TabPage m_AdvancedPG;
		private System.Windows.Forms.Button m_pbStart;
		private System.Windows.Forms.TextBox m_tbIterLeft;
		private System.Windows.Forms.Label m_lbIterLeft;
		private System.Windows.Forms.Button m_pbClear;
		private System.Windows.Forms.GroupBox m_groupBox1;
		private System.Windows.Forms.TextBox m_tbMax;
		private System.Windows.Forms.TextBox m_tbMin;
		private System.Windows.Forms.TextBox m_tbLast;
		private System.Windows.Forms.Label m_lbMax;
		private System.Windows.Forms.Label m_lbMin;
		private System.Windows.Forms.Label m_lbLast;
		private System.Windows.Forms.GroupBox m_groupBox2;
		private System.Windows.Forms.CheckBox		m_cbAsGroup;
		private System.Windows.Forms.NumericUpDown	m_udStep;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown	m_udLimit;
		private System.Windows.Forms.CheckBox		m_cbSmart;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown m_udIterLeft;
		private System.Windows.Forms.PropertyGrid m_propGridA;

		private System.ComponentModel.Container components = null;
		private Label label3;

		public AlignControl()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				m_prv = null;
			}
			base.Dispose( disposing );
		}
#region the control implementation
		/// <summary>
		/// Null until SetEnv, so ProgressMax, SetProgress, SetText and ResetInfo throw
		/// NullReferenceException if called earlier.
		/// </summary>
		IProgress	m_ip = null;
		melvania.lib.GUIInterfaces.IMLVControl	m_listView = null;
		/// <summary>
		/// Set by ResetView, returned by MLVInfoProvider, and the only reference dropped in
		/// Dispose.
		/// </summary>
		melvania.lib.GUIInterfaces.IMLVInfoProvider m_prv = null;

		public void SetEnv(IProgress ip, melvania.lib.GUIInterfaces.IMLVControl imv)
		{
			m_ip = ip;
			m_listView = imv;
		}
		/// <summary>
		/// Forwards to the IProgress from SetEnv, so SetEnv must come before any progress call.
		/// </summary>
		public virtual int ProgressMax
		{
			get { return m_ip.ProgressMax; }
			set { m_ip.ProgressMax = value; }
		}
		public virtual void SetProgress(int val)
		{
			m_ip.SetProgress(val);
		}
		public virtual void SetText(string txt)
		{
			m_ip.SetText(txt);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.m_tabControl = new System.Windows.Forms.TabControl();
			this.m_ControlPG = new System.Windows.Forms.TabPage();
			this.label3 = new System.Windows.Forms.Label();
			this.m_pbStart = new System.Windows.Forms.Button();
			this.m_tbIterLeft = new System.Windows.Forms.TextBox();
			this.m_pbClear = new System.Windows.Forms.Button();
			this.m_groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_tbMax = new System.Windows.Forms.TextBox();
			this.m_tbMin = new System.Windows.Forms.TextBox();
			this.m_tbLast = new System.Windows.Forms.TextBox();
			this.m_lbMax = new System.Windows.Forms.Label();
			this.m_lbMin = new System.Windows.Forms.Label();
			this.m_lbLast = new System.Windows.Forms.Label();
			this.m_groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_cbAsGroup = new System.Windows.Forms.CheckBox();
			this.m_udStep = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.m_udLimit = new System.Windows.Forms.NumericUpDown();
			this.m_cbSmart = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.m_lbIterLeft = new System.Windows.Forms.Label();
			this.m_udIterLeft = new System.Windows.Forms.NumericUpDown();
			this.m_AdvancedPG = new System.Windows.Forms.TabPage();
			this.m_propGridA = new System.Windows.Forms.PropertyGrid();
			this.m_tabControl.SuspendLayout();
			this.m_ControlPG.SuspendLayout();
			this.m_groupBox1.SuspendLayout();
			this.m_groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_udStep)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udLimit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udIterLeft)).BeginInit();
			this.m_AdvancedPG.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tabControl
			// 
			this.m_tabControl.Alignment = System.Windows.Forms.TabAlignment.Right;
			this.m_tabControl.Controls.Add(this.m_ControlPG);
			this.m_tabControl.Controls.Add(this.m_AdvancedPG);
			this.m_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_tabControl.Location = new System.Drawing.Point(0, 0);
			this.m_tabControl.Multiline = true;
			this.m_tabControl.Name = "m_tabControl";
			this.m_tabControl.SelectedIndex = 0;
			this.m_tabControl.Size = new System.Drawing.Size(240, 352);
			this.m_tabControl.TabIndex = 0;
			this.m_tabControl.SelectedIndexChanged += new System.EventHandler(this.m_tabControl_SelectedIndexChanged);
			// 
			// m_ControlPG
			// 
			this.m_ControlPG.Controls.Add(this.label3);
			this.m_ControlPG.Controls.Add(this.m_pbStart);
			this.m_ControlPG.Controls.Add(this.m_tbIterLeft);
			this.m_ControlPG.Controls.Add(this.m_pbClear);
			this.m_ControlPG.Controls.Add(this.m_groupBox1);
			this.m_ControlPG.Controls.Add(this.m_groupBox2);
			this.m_ControlPG.Location = new System.Drawing.Point(4, 4);
			this.m_ControlPG.Name = "m_ControlPG";
			this.m_ControlPG.Size = new System.Drawing.Size(213, 344);
			this.m_ControlPG.TabIndex = 0;
			this.m_ControlPG.Text = "Control";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(69, 16);
			this.label3.TabIndex = 56;
			this.label3.Text = "Iterations left";
			// 
			// m_pbStart
			// 
			this.m_pbStart.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_pbStart.Location = new System.Drawing.Point(72, 120);
			this.m_pbStart.Name = "m_pbStart";
			this.m_pbStart.Size = new System.Drawing.Size(80, 32);
			this.m_pbStart.TabIndex = 55;
			this.m_pbStart.Text = "Start";
			this.m_pbStart.Click += new System.EventHandler(this.m_pbStart_Click);
			// 
			// m_tbIterLeft
			// 
			this.m_tbIterLeft.BackColor = System.Drawing.SystemColors.Info;
			this.m_tbIterLeft.Location = new System.Drawing.Point(8, 120);
			this.m_tbIterLeft.MaxLength = 5;
			this.m_tbIterLeft.Name = "m_tbIterLeft";
			this.m_tbIterLeft.ReadOnly = true;
			this.m_tbIterLeft.Size = new System.Drawing.Size(40, 20);
			this.m_tbIterLeft.TabIndex = 52;
			this.m_tbIterLeft.TabStop = false;
			this.m_tbIterLeft.Text = "0000";
			this.m_tbIterLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_tbIterLeft.WordWrap = false;
			// 
			// m_pbClear
			// 
			this.m_pbClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_pbClear.Location = new System.Drawing.Point(128, 24);
			this.m_pbClear.Name = "m_pbClear";
			this.m_pbClear.Size = new System.Drawing.Size(40, 56);
			this.m_pbClear.TabIndex = 53;
			this.m_pbClear.Text = "Clear Info";
			this.m_pbClear.Click += new System.EventHandler(this.m_pbClear_Click);
			// 
			// m_groupBox1
			// 
			this.m_groupBox1.Controls.Add(this.m_tbMax);
			this.m_groupBox1.Controls.Add(this.m_tbMin);
			this.m_groupBox1.Controls.Add(this.m_tbLast);
			this.m_groupBox1.Controls.Add(this.m_lbMax);
			this.m_groupBox1.Controls.Add(this.m_lbMin);
			this.m_groupBox1.Controls.Add(this.m_lbLast);
			this.m_groupBox1.Location = new System.Drawing.Point(8, 0);
			this.m_groupBox1.Name = "m_groupBox1";
			this.m_groupBox1.Size = new System.Drawing.Size(112, 96);
			this.m_groupBox1.TabIndex = 51;
			this.m_groupBox1.TabStop = false;
			this.m_groupBox1.Text = "Matched points";
			// 
			// m_tbMax
			// 
			this.m_tbMax.BackColor = System.Drawing.SystemColors.Info;
			this.m_tbMax.Location = new System.Drawing.Point(16, 68);
			this.m_tbMax.MaxLength = 12;
			this.m_tbMax.Name = "m_tbMax";
			this.m_tbMax.ReadOnly = true;
			this.m_tbMax.Size = new System.Drawing.Size(54, 20);
			this.m_tbMax.TabIndex = 11;
			this.m_tbMax.TabStop = false;
			this.m_tbMax.Text = "0000000";
			this.m_tbMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_tbMax.WordWrap = false;
			// 
			// m_tbMin
			// 
			this.m_tbMin.BackColor = System.Drawing.SystemColors.Info;
			this.m_tbMin.Location = new System.Drawing.Point(16, 44);
			this.m_tbMin.MaxLength = 12;
			this.m_tbMin.Name = "m_tbMin";
			this.m_tbMin.ReadOnly = true;
			this.m_tbMin.Size = new System.Drawing.Size(54, 20);
			this.m_tbMin.TabIndex = 10;
			this.m_tbMin.TabStop = false;
			this.m_tbMin.Text = "0000000";
			this.m_tbMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_tbMin.WordWrap = false;
			// 
			// m_tbLast
			// 
			this.m_tbLast.BackColor = System.Drawing.SystemColors.Info;
			this.m_tbLast.Location = new System.Drawing.Point(16, 20);
			this.m_tbLast.MaxLength = 12;
			this.m_tbLast.Name = "m_tbLast";
			this.m_tbLast.ReadOnly = true;
			this.m_tbLast.Size = new System.Drawing.Size(54, 20);
			this.m_tbLast.TabIndex = 9;
			this.m_tbLast.TabStop = false;
			this.m_tbLast.Text = "0000000";
			this.m_tbLast.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_tbLast.WordWrap = false;
			// 
			// m_lbMax
			// 
			this.m_lbMax.AutoSize = true;
			this.m_lbMax.Location = new System.Drawing.Point(80, 68);
			this.m_lbMax.Name = "m_lbMax";
			this.m_lbMax.Size = new System.Drawing.Size(26, 16);
			this.m_lbMax.TabIndex = 8;
			this.m_lbMax.Text = "Max";
			// 
			// m_lbMin
			// 
			this.m_lbMin.AutoSize = true;
			this.m_lbMin.Location = new System.Drawing.Point(80, 48);
			this.m_lbMin.Name = "m_lbMin";
			this.m_lbMin.Size = new System.Drawing.Size(22, 16);
			this.m_lbMin.TabIndex = 7;
			this.m_lbMin.Text = "Min";
			// 
			// m_lbLast
			// 
			this.m_lbLast.AutoSize = true;
			this.m_lbLast.Location = new System.Drawing.Point(80, 24);
			this.m_lbLast.Name = "m_lbLast";
			this.m_lbLast.Size = new System.Drawing.Size(26, 16);
			this.m_lbLast.TabIndex = 6;
			this.m_lbLast.Text = "Last";
			// 
			// m_groupBox2
			// 
			this.m_groupBox2.Controls.Add(this.m_cbAsGroup);
			this.m_groupBox2.Controls.Add(this.m_udStep);
			this.m_groupBox2.Controls.Add(this.label5);
			this.m_groupBox2.Controls.Add(this.m_udLimit);
			this.m_groupBox2.Controls.Add(this.m_cbSmart);
			this.m_groupBox2.Controls.Add(this.label2);
			this.m_groupBox2.Controls.Add(this.label6);
			this.m_groupBox2.Controls.Add(this.label1);
			this.m_groupBox2.Controls.Add(this.m_lbIterLeft);
			this.m_groupBox2.Controls.Add(this.m_udIterLeft);
			this.m_groupBox2.Location = new System.Drawing.Point(0, 168);
			this.m_groupBox2.Name = "m_groupBox2";
			this.m_groupBox2.Size = new System.Drawing.Size(176, 144);
			this.m_groupBox2.TabIndex = 54;
			this.m_groupBox2.TabStop = false;
			this.m_groupBox2.Text = "Parameters";
			// 
			// m_cbAsGroup
			// 
			this.m_cbAsGroup.Location = new System.Drawing.Point(12, 112);
			this.m_cbAsGroup.Name = "m_cbAsGroup";
			this.m_cbAsGroup.Size = new System.Drawing.Size(76, 20);
			this.m_cbAsGroup.TabIndex = 44;
			this.m_cbAsGroup.Text = "As Group";
			// 
			// m_udStep
			// 
			this.m_udStep.Location = new System.Drawing.Point(12, 84);
			this.m_udStep.Maximum = new System.Decimal(new int[] {
																	 50,
																	 0,
																	 0,
																	 0});
			this.m_udStep.Minimum = new System.Decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 0});
			this.m_udStep.Name = "m_udStep";
			this.m_udStep.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_udStep.Size = new System.Drawing.Size(56, 20);
			this.m_udStep.TabIndex = 42;
			this.m_udStep.Value = new System.Decimal(new int[] {
																   4,
																   0,
																   0,
																   0});
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(128, 36);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(32, 20);
			this.label5.TabIndex = 41;
			this.label5.Text = "mm";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_udLimit
			// 
			this.m_udLimit.DecimalPlaces = 1;
			this.m_udLimit.Location = new System.Drawing.Point(72, 36);
			this.m_udLimit.Name = "m_udLimit";
			this.m_udLimit.Size = new System.Drawing.Size(56, 20);
			this.m_udLimit.TabIndex = 40;
			this.m_udLimit.Value = new System.Decimal(new int[] {
																	5,
																	0,
																	0,
																	0});
			// 
			// m_cbSmart
			// 
			this.m_cbSmart.Location = new System.Drawing.Point(88, 108);
			this.m_cbSmart.Name = "m_cbSmart";
			this.m_cbSmart.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_cbSmart.Size = new System.Drawing.Size(80, 24);
			this.m_cbSmart.TabIndex = 39;
			this.m_cbSmart.Text = "Smart align";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 20);
			this.label2.TabIndex = 38;
			this.label2.Text = "Align subsampling";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(72, 84);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(32, 20);
			this.label6.TabIndex = 43;
			this.label6.Text = "ratio";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(68, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 16);
			this.label1.TabIndex = 37;
			this.label1.Text = "Sensitivity distance";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_lbIterLeft
			// 
			this.m_lbIterLeft.AutoSize = true;
			this.m_lbIterLeft.Location = new System.Drawing.Point(8, 20);
			this.m_lbIterLeft.Name = "m_lbIterLeft";
			this.m_lbIterLeft.Size = new System.Drawing.Size(51, 16);
			this.m_lbIterLeft.TabIndex = 5;
			this.m_lbIterLeft.Text = "Iterations";
			// 
			// m_udIterLeft
			// 
			this.m_udIterLeft.Increment = new System.Decimal(new int[] {
																		   5,
																		   0,
																		   0,
																		   0});
			this.m_udIterLeft.Location = new System.Drawing.Point(12, 36);
			this.m_udIterLeft.Minimum = new System.Decimal(new int[] {
																		 1,
																		 0,
																		 0,
																		 0});
			this.m_udIterLeft.Name = "m_udIterLeft";
			this.m_udIterLeft.Size = new System.Drawing.Size(56, 20);
			this.m_udIterLeft.TabIndex = 8;
			this.m_udIterLeft.Value = new System.Decimal(new int[] {
																	   10,
																	   0,
																	   0,
																	   0});
			// 
			// m_AdvancedPG
			// 
			this.m_AdvancedPG.Controls.Add(this.m_propGridA);
			this.m_AdvancedPG.Location = new System.Drawing.Point(4, 4);
			this.m_AdvancedPG.Name = "m_AdvancedPG";
			this.m_AdvancedPG.Size = new System.Drawing.Size(213, 344);
			this.m_AdvancedPG.TabIndex = 1;
			this.m_AdvancedPG.Text = "Advenced";
			// 
			// m_propGridA
			// 
			this.m_propGridA.CommandsVisibleIfAvailable = true;
			this.m_propGridA.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_propGridA.LargeButtons = false;
			this.m_propGridA.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_propGridA.Location = new System.Drawing.Point(0, 0);
			this.m_propGridA.Name = "m_propGridA";
			this.m_propGridA.Size = new System.Drawing.Size(213, 344);
			this.m_propGridA.TabIndex = 46;
			this.m_propGridA.Text = "propertyGrid1";
			this.m_propGridA.ToolbarVisible = false;
			this.m_propGridA.ViewBackColor = System.Drawing.SystemColors.Window;
			this.m_propGridA.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// AlignControl
			// 
			this.Controls.Add(this.m_tabControl);
			this.Name = "AlignControl";
			this.Size = new System.Drawing.Size(240, 352);
			this.m_tabControl.ResumeLayout(false);
			this.m_ControlPG.ResumeLayout(false);
			this.m_groupBox1.ResumeLayout(false);
			this.m_groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_udStep)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udLimit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_udIterLeft)).EndInit();
			this.m_AdvancedPG.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
#endregion

		#region data members
		/// <summary>
		/// True from setState(true) until setState(false), and DoAlignCallback refuses changes
		/// while it is set.
		/// </summary>
		bool m_started=false;
		/// <summary>
		/// Raised by a Stop click and cleared at the start of each run.
		/// </summary>
		bool m_stopRQ = false;

		int m_iterLeft =0;

		int m_mCurr = 0;
		/// <summary>
		/// Holds 0 until ResetInfo first sets the extremes, so before that the Min box shows 0 for
		/// any non-negative count.
		/// </summary>
		int m_mMin = 0;
		int m_mMax = 0;

		DoAlignFN	m_compfn = null;

		/// <summary>
		/// Maps scene name to the highest unrounded awdAll seen, stored as a boxed double.
		/// </summary>
		Hashtable	m_scnData = new Hashtable();
		#endregion

		private void m_tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{

		}
		/// <summary>
		/// A run that ends with this exception restores the controls without the message box, the
		/// "Ready" text or a rethrow.
		/// </summary>
		private class myAbortException : System.Exception
		{
			internal myAbortException()
			{
			}
		}


		/// <summary>
		/// Parameter controls are disabled while running so the callback reads the same values for
		/// the whole run. DoEvents repaints the button text at once.
		/// </summary>
		private void setState(bool bStarted)
		{
			m_started = bStarted;

			if(bStarted)
			{
				m_stopRQ = false;
				m_pbStart.Text = "Stop";
				m_udIterLeft.Enabled = false;
				m_groupBox2.Enabled = false;
			}
			else
			{
				// Re-enables the button that a Stop click disabled.
				m_pbStart.Enabled = true;
				m_pbStart.Text = "Start";
				m_udIterLeft.Enabled = true;
				m_groupBox2.Enabled = true;
			}
			Application.DoEvents();
		}
		/// <summary>
		/// Math.Round uses banker's rounding here, so 2.5 shows "2" and 3.5 shows "4".
		/// </summary>
		private static string _D2S0(double dv)
		{
			return ((int)Math.Round(dv)).ToString();
		}


#region IAlignControl Members

		public virtual int ParIters
		{
			// The up-down allows 1 and up in steps of 5, with 10 as the starting value.
			get { return (int)m_udIterLeft.Value; }
		}

		public virtual int ParStep
		{
			// Range 1 to 50, starting at 4.
			get { return (int)m_udStep.Value; }
		}

		public virtual float ParLimit
		{
			// One decimal place, so a shown 2.5 returns 2.5f. The default is 5.0.
			get { return (float)m_udLimit.Value; }
		}

		public virtual bool ParSmart
		{
			get { return m_cbSmart.Checked; }
		}
		public virtual bool AsGroup
		{
			get { return m_cbAsGroup.Checked; }
		}

		public virtual object ParObject
		{
			get { return m_propGridA.SelectedObject; }
			set {m_propGridA.SelectedObject = value; }
		}


		public virtual melvania.lib.GUIInterfaces.IMLVControl MLVControl
		{
			get { return m_listView; }
		}

		public melvania.lib.GUIInterfaces.IMLVInfoProvider MLVInfoProvider
		{
			get { return m_prv; }
		}

		/// <summary>
		/// Min and max start at the int extremes so the first matched count sets both. Also clears
		/// the per-scene maxima and the list view, so SetEnv must have supplied it.
		/// </summary>
		public virtual void ResetInfo()
		{
			// Goes through m_ip, so this too needs SetEnv first.
			this.SetProgress(0);
			SetText("");
			m_iterLeft = m_mCurr =0;
			m_mMin = int.MaxValue;
			m_mMax = int.MinValue;
			m_tbIterLeft.Text =  m_tbLast.Text = m_tbMin.Text = m_tbMax.Text= "";
			m_scnData.Clear();
			m_listView.ClearAllData();
		}
		/// <summary>
		/// Columns are added after Init so they belong to the freshly initialised view.
		/// </summary>
		public virtual void ResetView(melvania.lib.GUIInterfaces.IMLVInfoProvider mip)
		{
			m_prv = mip;
			m_listView.Init(mip);

			m_listView.AddColumn("Curr");
			m_listView.AddColumn("AWDAll");
			m_listView.AddColumn("MaxAWDAll");

			// Ends in ResetInfo, so switching provider also clears the statistics and the
			// per-scene maxima.
			ResetInfo();
		}

		/// <summary>
		/// A negative matched count updates only the iteration count. For example, counts 120, 90,
		/// 150 leave Last 150, Min 90, Max 150.
		/// </summary>
		public virtual void SetIterInfo(int iterLeft, int matched)
		{
			m_iterLeft = iterLeft;
			m_tbIterLeft.Text = iterLeft.ToString();
			if (matched >= 0){
				m_mCurr = matched;
				m_mMin = Math.Min(m_mMin, matched);
				m_mMax = Math.Max(m_mMax, matched);
				m_tbLast.Text = matched.ToString();
				m_tbMin.Text = m_mMin.ToString();
				m_tbMax.Text = m_mMax.ToString();
			}
			Application.DoEvents();
		}

		/// <summary>
		/// Negative values mean no figure and are skipped.
		/// </summary>
		public virtual void SetSceneAWD(string scName, double awdAll, double awdMax, string maxScn)
		{
			if (awdAll>=0){
				m_listView.SetMeshData(scName, "AWDAll", _D2S0(awdAll));
				// -1 when the scene has no stored maximum, so the first non-negative awdAll is
				// always recorded.
				double awdAllMax = (m_scnData.ContainsKey(scName)?(double)m_scnData[scName]:-1);
				// Strictly greater, so an equal value leaves the cell and the stored maximum
				// untouched.
				if (awdAll>awdAllMax){
					awdAllMax = awdAll;
					m_listView.SetMeshData(scName, "MaxAWDAll", _D2S0(awdAllMax));
					// The stored value is unrounded: with 12.4 stored and "12" shown, a later
					// 12.45 still replaces it while the cell still shows "12".
					m_scnData[scName] = awdAllMax;
				}
			}
			if (awdMax >= 0){
				m_listView.SetMeshData(scName, "AWDMax", _D2S0(awdMax));
				m_listView.SetMeshData(scName, "MaxScn", maxScn);
			}
			// Runs even when both figures were skipped, so every call moves the selection to this
			// scene.
			m_listView.SelectMesh(scName);
			Application.DoEvents();
		}
		public virtual void SetSceneDispl(string scName, double displ)
		{
			if (displ >= 0){
				m_listView.SetMeshData(scName, "Curr", _D2S0(displ));
			}
			m_listView.SelectMesh(scName);
			Application.DoEvents();
		}

		public virtual bool StopRQ
		{
			get { return m_stopRQ; }
		}

		/// <summary>
		/// Cannot be swapped mid-run. Start is enabled only while a callback is set.
		/// </summary>
		public virtual DoAlignFN DoAlignCallback
		{
			get { return m_compfn; }
			set 
			{ 
				// Thrown as a plain Exception, which the callback would see if it tries this
				// during its own run.
				if (m_started){
					throw new Exception("DoAlignCallback change attempt in compute");
				}
				m_compfn = value; 
				m_pbStart.Enabled = (null!=m_compfn);
			}
		}


		#endregion

		/// <summary>
		/// The same button starts and stops. While running, a click only raises the stop flag,
		/// which the callback reads through StopRQ. The button stays disabled until the run
		/// returns.
		/// </summary>
		private void m_pbStart_Click(object sender, System.EventArgs e)
		{

			// Does nothing when no callback is set.
			if (null==m_compfn) return;

			if (m_started){
				m_stopRQ = true;
				m_pbStart.Enabled = false;
				SetText("Stopping..");
				return;
			}

			// Clears m_stopRQ and locks the parameter controls before the callback can read them.
			this.setState(true);

			try{
				Application.DoEvents();

				// Runs synchronously on the UI thread. A Stop click is only seen during the
				// DoEvents calls in the progress and info methods.
				m_compfn(this);
				// Reached when the callback returns normally, including after it honours a stop
				// request.
				SetText("Ready");
			}
			catch (AlignControl.myAbortException)
			{
				Application.DoEvents();
				setState(false);
				return;
			}
			catch (Exception ex)
			{
				Application.DoEvents();
				// Shows the original stack trace, which is lost from the exception once it is
				// rethrown below.
				MessageBox.Show(this, "Abnormal termination:\n" + ex.Message + "\n" + ex.StackTrace,
					"Align error");
				SetText("Align error");
				setState(false);
				// Rethrows to whoever raised the click, after the controls have already been
				// restored. Using throw ex resets the exception's stack trace to this line.
				throw ex;
			}

			// Only the normal path reaches this, because both catch blocks restore the state
			// themselves.
			setState(false);
		}

		private void m_pbClear_Click(object sender, System.EventArgs e)
		{
			// Also clears the list view, so it needs SetEnv to have supplied one.
			ResetInfo();
		}

	}
}
