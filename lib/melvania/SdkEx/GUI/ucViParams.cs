/*
 * Shows scan info (sector, estimated time and file size) and lets the user pick one of three scan
 * density modes held in a shared GUIScanParameters. Init must be called first, because the other
 * members read m_params. The radio buttons map to DensityData slots 0 (user), 1 (low) and 2
 * (normal) through SelectedDensityClass. Selecting or editing a mode pushes its densities into
 * ScanData via ModesSyncUp, and SyncUpParameters then refreshes the labels from the parameters.
 */
namespace melvania.SdkEx.GUI {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using norlania.lib.math.scan;
	using melvania.SdkEx.Processing;

	public class ucViParams : System.Windows.Forms.UserControl
	{

		#region Windows Controls Declarations, etc....

		const char degSign = '\u00BA';
	
		private System.Windows.Forms.Label dataSize;
		private System.Windows.Forms.Label scanTime;
		private System.Windows.Forms.Button editButton;
		private System.Windows.Forms.Label ml_FOVSector;
		private System.Windows.Forms.Label mc_sector;
		private System.Windows.Forms.Label mc_scanFileSize;
		private System.Windows.Forms.Label mc_scanTime;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton m_rbCust;
		private System.Windows.Forms.RadioButton m_rbHigh;
		private System.Windows.Forms.RadioButton m_rbLow;
		private System.Windows.Forms.Label m_labelLow;
		private System.Windows.Forms.Label m_labelCust;
		private System.Windows.Forms.Label m_labelHigh;
		private System.Windows.Forms.GroupBox m_groupSD;
	
		private System.ComponentModel.Container components = null;
		#endregion

		private melvania.SdkEx.Processing.GUIScanParameters	m_params;
	
		/// <summary>
		/// Reentrancy guard. RBSync's Checked changes fire the radio handlers, and their
		/// SyncUpParameters calls must return at once instead of refreshing recursively.
		/// </summary>
		private bool m_InSync = false;
	
		/// <summary>
		/// Raised before the density editor opens.
		/// </summary>
		public System.EventHandler OnModify = null;

		public ucViParams()
		{

			InitializeComponent();
			SetToolTipFun();
		}

		private void SetToolTipFun()
		{
			ToolTip tt = new ToolTip();
			tt.SetToolTip( this.editButton, "Change density" );
		}



		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			this.editButton = new System.Windows.Forms.Button();
			this.ml_FOVSector = new System.Windows.Forms.Label();
			this.mc_sector = new System.Windows.Forms.Label();
			this.dataSize = new System.Windows.Forms.Label();
			this.mc_scanFileSize = new System.Windows.Forms.Label();
			this.scanTime = new System.Windows.Forms.Label();
			this.mc_scanTime = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_groupSD = new System.Windows.Forms.GroupBox();
			this.m_labelHigh = new System.Windows.Forms.Label();
			this.m_labelCust = new System.Windows.Forms.Label();
			this.m_rbLow = new System.Windows.Forms.RadioButton();
			this.m_labelLow = new System.Windows.Forms.Label();
			this.m_rbHigh = new System.Windows.Forms.RadioButton();
			this.m_rbCust = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			this.m_groupSD.SuspendLayout();
			this.SuspendLayout();
			// 
			// editButton
			// 
			this.editButton.Font = new System.Drawing.Font("Arial", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.editButton.Location = new System.Drawing.Point(420, 43);
			this.editButton.Name = "editButton";
			this.editButton.Size = new System.Drawing.Size(33, 28);
			this.editButton.TabIndex = 36;
			this.editButton.Text = "...";
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// ml_FOVSector
			// 
			this.ml_FOVSector.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.ml_FOVSector.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(78)), ((System.Byte)(152)));
			this.ml_FOVSector.Location = new System.Drawing.Point(69, 26);
			this.ml_FOVSector.Name = "ml_FOVSector";
			this.ml_FOVSector.Size = new System.Drawing.Size(129, 17);
			this.ml_FOVSector.TabIndex = 33;
			this.ml_FOVSector.Text = "Full volume";
			// 
			// mc_sector
			// 
			this.mc_sector.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.mc_sector.Location = new System.Drawing.Point(6, 26);
			this.mc_sector.Name = "mc_sector";
			this.mc_sector.Size = new System.Drawing.Size(66, 17);
			this.mc_sector.TabIndex = 32;
			this.mc_sector.Text = "Sector";
			// 
			// dataSize
			// 
			this.dataSize.Font = new System.Drawing.Font("Times New Roman", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.dataSize.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(78)), ((System.Byte)(152)));
			this.dataSize.Location = new System.Drawing.Point(426, 26);
			this.dataSize.Name = "dataSize";
			this.dataSize.Size = new System.Drawing.Size(72, 17);
			this.dataSize.TabIndex = 31;
			this.dataSize.Text = "206K";
			// 
			// mc_scanFileSize
			// 
			this.mc_scanFileSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.mc_scanFileSize.Location = new System.Drawing.Point(319, 26);
			this.mc_scanFileSize.Name = "mc_scanFileSize";
			this.mc_scanFileSize.Size = new System.Drawing.Size(101, 27);
			this.mc_scanFileSize.TabIndex = 30;
			this.mc_scanFileSize.Text = "Size (MB, est)";
			// 
			// scanTime
			// 
			this.scanTime.Font = new System.Drawing.Font("Times New Roman", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.scanTime.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(78)), ((System.Byte)(152)));
			this.scanTime.Location = new System.Drawing.Point(228, 28);
			this.scanTime.Name = "scanTime";
			this.scanTime.Size = new System.Drawing.Size(85, 27);
			this.scanTime.TabIndex = 29;
			this.scanTime.Text = "80(sec)";
			this.scanTime.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// mc_scanTime
			// 
			this.mc_scanTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.mc_scanTime.Location = new System.Drawing.Point(185, 27);
			this.mc_scanTime.Name = "mc_scanTime";
			this.mc_scanTime.Size = new System.Drawing.Size(48, 25);
			this.mc_scanTime.TabIndex = 30;
			this.mc_scanTime.Text = "Time";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_groupSD);
			this.groupBox1.Controls.Add(this.mc_scanTime);
			this.groupBox1.Controls.Add(this.scanTime);
			this.groupBox1.Controls.Add(this.mc_scanFileSize);
			this.groupBox1.Controls.Add(this.dataSize);
			this.groupBox1.Controls.Add(this.mc_sector);
			this.groupBox1.Controls.Add(this.ml_FOVSector);
			this.groupBox1.Location = new System.Drawing.Point(4, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(506, 164);
			this.groupBox1.TabIndex = 39;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Scan Info";
			// 
			// m_groupSD
			// 
			this.m_groupSD.Controls.Add(this.m_labelHigh);
			this.m_groupSD.Controls.Add(this.m_labelCust);
			this.m_groupSD.Controls.Add(this.editButton);
			this.m_groupSD.Controls.Add(this.m_rbLow);
			this.m_groupSD.Controls.Add(this.m_labelLow);
			this.m_groupSD.Controls.Add(this.m_rbHigh);
			this.m_groupSD.Controls.Add(this.m_rbCust);
			this.m_groupSD.Location = new System.Drawing.Point(6, 55);
			this.m_groupSD.Name = "m_groupSD";
			this.m_groupSD.Size = new System.Drawing.Size(494, 99);
			this.m_groupSD.TabIndex = 45;
			this.m_groupSD.TabStop = false;
			this.m_groupSD.Text = "Scan Density";
			// 
			// m_labelHigh
			// 
			this.m_labelHigh.Location = new System.Drawing.Point(140, 47);
			this.m_labelHigh.Name = "m_labelHigh";
			this.m_labelHigh.Size = new System.Drawing.Size(153, 21);
			this.m_labelHigh.TabIndex = 43;
			this.m_labelHigh.Text = "40 LPD x 40 PPD";
			this.m_labelHigh.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// m_labelCust
			// 
			this.m_labelCust.Location = new System.Drawing.Point(140, 70);
			this.m_labelCust.Name = "m_labelCust";
			this.m_labelCust.Size = new System.Drawing.Size(153, 21);
			this.m_labelCust.TabIndex = 44;
			this.m_labelCust.Text = "XX LPD x XX PPD";
			this.m_labelCust.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// m_rbLow
			// 
			this.m_rbLow.Location = new System.Drawing.Point(10, 24);
			this.m_rbLow.Name = "m_rbLow";
			this.m_rbLow.Size = new System.Drawing.Size(114, 21);
			this.m_rbLow.TabIndex = 39;
			this.m_rbLow.Text = "Low Density:";
			this.m_rbLow.UseVisualStyleBackColor = true;
			this.m_rbLow.CheckedChanged += new System.EventHandler(this.m_rbLow_CheckedChanged);
			// 
			// m_labelLow
			// 
			this.m_labelLow.Location = new System.Drawing.Point(140, 24);
			this.m_labelLow.Name = "m_labelLow";
			this.m_labelLow.Size = new System.Drawing.Size(153, 21);
			this.m_labelLow.TabIndex = 42;
			this.m_labelLow.Text = "20 LPD x 20 PPD";
			this.m_labelLow.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// m_rbHigh
			// 
			this.m_rbHigh.Location = new System.Drawing.Point(10, 47);
			this.m_rbHigh.Name = "m_rbHigh";
			this.m_rbHigh.Size = new System.Drawing.Size(114, 21);
			this.m_rbHigh.TabIndex = 40;
			this.m_rbHigh.Text = "Normal Density:";
			this.m_rbHigh.UseVisualStyleBackColor = true;
			this.m_rbHigh.CheckedChanged += new System.EventHandler(this.m_rbHigh_CheckedChanged);
			// 
			// m_rbCust
			// 
			this.m_rbCust.Checked = true;
			this.m_rbCust.Location = new System.Drawing.Point(10, 70);
			this.m_rbCust.Name = "m_rbCust";
			this.m_rbCust.Size = new System.Drawing.Size(114, 21);
			this.m_rbCust.TabIndex = 41;
			this.m_rbCust.TabStop = true;
			this.m_rbCust.Text = "User:";
			this.m_rbCust.UseVisualStyleBackColor = true;
			this.m_rbCust.CheckedChanged += new System.EventHandler(this.m_rbCust_CheckedChanged);
			// 
			// ucViParams
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "ucViParams";
			this.Size = new System.Drawing.Size(513, 179);
			this.groupBox1.ResumeLayout(false);
			this.m_groupSD.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	
	
		#region Interface Update Methods

		public void Init( melvania.SdkEx.Processing.GUIScanParameters _params )
		{
			m_params = _params;
			SyncUpParameters();
		}

		public void SyncUpParameters()
		{
			// Control.Invoke runs the refresh on the UI thread and needs the control's window
			// handle to exist. When called on the UI thread, it runs synchronously.
			this.Invoke( new MethodInvoker( _SyncUpParameters ) );
		}

		public void _SyncUpParameters() 
		{
			if( m_InSync ) return;
			
			try 
			{
				m_InSync = true;

				RBSync();
				ModesSyncUp(true);

				DensityClassData[] data = m_params.DensityData;

				// Densities are rounded to whole numbers, so 23.6 shows as 24.
				m_rbCust.Text = String.Format( "{0}:", data[0].Name );
				m_labelCust.Text = String.Format( "{0:F0} LPD x {1:F0} PPD", Math.Round( data[0].HDens ), Math.Round( data[0].VDens ) );

				m_rbLow.Text = String.Format( "{0}:", data[1].Name );
				m_labelLow.Text = String.Format( "{0:F0} LPD x {1:F0} PPD", Math.Round( data[1].HDens ), Math.Round( data[1].VDens ) );

				m_rbHigh.Text = String.Format( "{0}:", data[2].Name );
				m_labelHigh.Text = String.Format( "{0:F0} LPD x {1:F0} PPD", Math.Round( data[2].HDens ), Math.Round( data[2].VDens ) );

				// Called before the labels below read ScanLeft, ScanRight, ScanTime and ScanSize.
				m_params.UpdateScanData();

				ml_FOVSector.Text = String.Format( "{0:F1}{2} to {1:F1}{2}", m_params.ScanLeft, m_params.ScanRight, degSign );
				scanTime.Text = PrettyPrint.TimeSec2String( m_params.ScanTime );
				// Converts bytes to MiB, adds one and shows one decimal: a ScanSize of 3,145,728
				// shows as 4.0 Mb.
				dataSize.Text = String.Format( "{0:#0.0} Mb", m_params.ScanSize / Math.Pow(2, 20) + 1 );
			
			}
			catch( Exception e ) 
			{
				melvania.lib.Gen.LogWin.TraceError( e );
			}
			finally 
			{
				// Reset in finally, so a logged exception doesn't block every later refresh.
				m_InSync = false;
			}
		}
		#endregion

		private void editButton_Click(object sender, System.EventArgs e)
		{
			if( OnModify!=null ) 	 OnModify(this, new System.EventArgs());
			
			// The selected mode's densities are loaded into ScanData so the editor starts from
			// them.
			DensityClassData modeData = m_params.DensityData[ m_params.SelectedDensityClass ];

			SphericalScanData sp = m_params.ScanData;

			sp.VDens = modeData.VDens;
			sp.HDens = modeData.HDens;

			ScanParamsVIe pf = new ScanParamsVIe();

			pf.InitializeFields( sp, m_params, modeData.Name );

			DialogResult res = pf.ShowDialog(Form.ActiveForm);
		
			// On OK, the edited densities and name become the mode's. On cancel, ModesSyncUp
			// reapplies the mode's stored densities to ScanData and refreshes.
			if( res==DialogResult.OK ) 
			{
				modeData.HDens = sp.HDens;
				modeData.VDens = sp.VDens;
				modeData.Name = pf.ModeName;
				this.EqDensity = pf.EqGrid;
				SyncUpParameters();
			}
			else ModesSyncUp(false);

			SetToolTipFun();
		}

		public string ScanTimeText { get { return scanTime.Text; } }
		public string DataSizeText { get { return dataSize.Text; } }
	
		private void m_rbCust_CheckedChanged(object sender, System.EventArgs e)
		{
			if( m_rbCust.Checked ) {
				m_params.SelectedDensityClass = 0;
				ModesSyncUp(false);
			}
		}

		private void m_rbHigh_CheckedChanged(object sender, System.EventArgs e)
		{
			if( m_rbHigh.Checked ) {
				m_params.SelectedDensityClass = 2;
				ModesSyncUp(false);
			}
		}

		private void m_rbLow_CheckedChanged(object sender, System.EventArgs e)
		{
			if( m_rbLow.Checked ) {
				m_params.SelectedDensityClass = 1;
				ModesSyncUp(false);
			}
		}

		private void RBSync() 
		{
			// All three are cleared first so only the selected one ends checked; a class outside 0
			// to 2 leaves none checked.
			m_rbCust.Checked = m_rbLow.Checked = m_rbHigh.Checked = false;

			switch( this.m_params.SelectedDensityClass ) 
			{
				case 0:
					m_rbCust.Checked = true;	break;
				case 1:
					m_rbLow.Checked = true;		break;
				case 2:
					m_rbHigh.Checked = true;	break;
			}
		}
		/// <summary>
		/// Seeds the given parameters, not m_params: the user slot copies ScanData's current
		/// densities, low and normal get fixed 24 and 40, and the user mode is selected.
		/// </summary>
		public void SetDefaultsForModes(melvania.SdkEx.Processing.GUIScanParameters _par)
		{

			//preset
			_par.DensityData[0].HDens = _par.ScanData.HDens;
			_par.DensityData[0].VDens = _par.ScanData.VDens;
			_par.DensityData[0].Name = "User";


			_par.DensityData[1].HDens = 24;
			_par.DensityData[1].VDens = 24;
			_par.DensityData[1].Name = "Low";

			_par.DensityData[2].HDens = 40;
			_par.DensityData[2].VDens = 40;
			_par.DensityData[2].Name = "Normal";

			_par.SelectedDensityClass = 0;
		}

		public void CheckDensity() 
		{		

			SphericalScanData sp = m_params.ScanData;
			// Nothing changes when CheckDens accepts the densities. Otherwise CorrectDens adjusts
			// them, honoring EqDensity, and the result becomes the user density.
			if( sp.CheckDens() ) return ;

			sp.CorrectDens( this.EqDensity );
			SetUserDensity( sp.HDens, sp.VDens );
			SyncUpParameters();
		}


		public bool EqDensity 
		{
			get { return this.m_params.EqGridAspectRatio; }
			set { this.m_params.EqGridAspectRatio = value; }
		}

		public void SetUserDensity( double _hres, double _vres ) 
		{
			this.m_params.DensityData[0].HDens = _hres;
			this.m_params.DensityData[0].VDens = _vres;
			this.m_params.SelectResClass(0);
		}

		public void GetUserDensity( out double xhres, out double xvres ) 
		{
			xhres = this.m_params.DensityData[0].HDens;
			xvres = this.m_params.DensityData[0].VDens;
		}
	
		private void ModesSyncUp(bool insync) 
		{
			DensityClassData modeData = m_params.DensityData[ m_params.SelectedDensityClass ];
		
			SphericalScanData sp = m_params.ScanData;

			sp.VDens = modeData.VDens;
			sp.HDens = modeData.HDens;
			// CorrectDens may alter the values, so they are written back to the mode to keep the
			// mode and ScanData in agreement.
			sp.CorrectDens( this.EqDensity );

			modeData.VDens = sp.VDens;
			modeData.HDens = sp.HDens;

			// Calls from inside _SyncUpParameters pass true, since that method refreshes the
			// labels itself afterward.
			if( !insync ) SyncUpParameters();
		}
	}
}
