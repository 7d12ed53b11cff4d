/*
 * Lets the user enter the image density in one of three ways: as a percentage of the scan's
 * horizontal density, as a percentage of its vertical density, or as a resolution in the unit
 * named by the third radio's caption. From it the control derives the other two boxes, the pixel
 * spacing, the image size and the megapixel count. The radio buttons pick the input style through
 * their Tag. The handler of the box for the active style writes ImgDens into the shared
 * GUIScanParameters and then calls SyncUpInfo to refresh the rest. The value handlers are hooked
 * only by Init, so Init must run before the control is used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using melvania.SdkEx.Processing;
using norlania.lib.math;

namespace melvania.SdkEx.GUI
{
	public class ucResCalculator : System.Windows.Forms.UserControl
	{
		#region control's data
		private const string cstrImgDensityInputStyle = "ImgDensityInputStyle";
		private ucUpAndDown mb_byHRes;
		private ucUpAndDown mb_byVRes;
		private System.Windows.Forms.Label ml_ImageSize;
		private System.Windows.Forms.Label ml_MemorySize;
		private System.Windows.Forms.Button mb_Units;
		private ucUpAndDown mb_ResU;
		private System.Windows.Forms.RadioButton mr_HRes;
		private System.Windows.Forms.RadioButton mr_VRes;
		private System.Windows.Forms.RadioButton mr_ResU;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label ml_ptSeparation;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Rebuilt whenever m_params or its units change, because SyncUp reads the resolution
		/// caption from it.
		/// </summary>
		private ParamsCaptionHelper m_paramsCaptions;
		/// <summary>
		/// Shared with the caller and written directly by the handlers, so a change here shows up
		/// in the caller's parameters at once.
		/// </summary>
		private GUIScanParameters m_params;
		private System.ComponentModel.Container components = null;
		#endregion

		/// <summary>
		/// Holds 0, 1 or 2, matching the radio Tags and the ViImgDensityStyle values; SyncDown
		/// writes it back to the parameters.
		/// </summary>
		private int in_style;
		/// <summary>
		/// Call only once per instance, because each call subscribes the handlers again. The SyncUp
		/// call at the end checks a radio button, which runs CheckedChanged and the first
		/// recalculation.
		/// </summary>
		public void Init( GUIScanParameters _params )
		{
			m_params = _params;
			m_paramsCaptions = new ParamsCaptionHelper( m_params );
			mr_HRes.CheckedChanged  += new EventHandler(CheckedChanged); 
			mr_VRes.CheckedChanged  += new EventHandler(CheckedChanged); 
			mr_ResU.CheckedChanged  += new EventHandler(CheckedChanged); 
			mb_byHRes.ValueChanged  += new EventHandler(mb_byHRes_ValueChanged);
			mb_byVRes.ValueChanged  += new EventHandler(mb_byVRes_ValueChanged);
			mb_ResU.ValueChanged    += new EventHandler(mb_ResU_ValueChanged);

			SyncUp();
		}

        /// <summary>
        /// Used for both notifications. DataChanged passes true when the megapixel limit is
        /// exceeded. WrongData passes true when the active box holds an invalid value.
        /// </summary>
        public delegate void ResChanged(bool overMem);
        public event ResChanged DataChanged;

		/// <summary>
		/// Set while a box's own handler runs. SyncUpInfo then leaves that box alone, so the value
		/// being typed is not overwritten or re-rounded, and the handler does not re-enter itself.
		/// </summary>
		private bool in_change_h = false;
		private bool in_change_v = false;
		private bool in_change_r = false;
		/// <summary>
		/// Recomputes the other boxes, pixel spacing, image size and megapixels from the current
		/// image density, then raises DataChanged.
		/// </summary>
		private void SyncUpInfo()
		{
			// An exception at any step stops the remaining updates and is caught below without
			// being rethrown. In that case DataChanged is not raised.
			try
			{
				norlania.lib.math.scan.SphericalScanData sd = m_params.ScanData;
				double hd = sd.HDens;
				double vd = sd.VDens;
				double id = sd.ImgDens;
				// The value is clamped because NumericUpDown throws when Value is set outside
				// Minimum..Maximum. Example: id = 5, hd = 10 gives 50 (%).
				if (!in_change_h)
					mb_byHRes.Value = Math.Min( mb_byHRes.Maximum, Math.Max( mb_byHRes.Minimum, (decimal)(id / hd * 100 ) ) );
				if (!in_change_v)
					mb_byVRes.Value = Math.Min( mb_byVRes.Maximum, Math.Max( mb_byVRes.Minimum, (decimal)(id / vd * 100 ) ) );
				if (!in_change_r)
					mb_ResU.Value = Math.Min( mb_ResU.Maximum, Math.Max( mb_ResU.Minimum, (decimal)(m_params.GetDensCoeff( m_params.ImgResMode ) * id ) ) );
				ml_ptSeparation.Text = PrettyPrint.Distance_mm2String( id, m_params.UseMetrics );

				int i_mirr_count; double i_mirr_min, i_mirr_max;
				norlania.lib.math.SphericalAreas sa = sd.Areas;
				// Returns the number of mirror areas and gives their angle range through the out
				// parameters.
				i_mirr_count = SphericalAreas.GetMirrorRange( sa.m_Areas, out i_mirr_min, out i_mirr_max );

				// The width comes from the mirror angle range times the density. With three mirror
				// areas the vertical count is doubled plus 16.
				int iImPexH = (int)((i_mirr_max - i_mirr_min) * id);
				// The vertical count is the pan field-of-view sector times the density, truncated
				// to int.
				int iImPexV = (int)(norlania.lib.math.scan.SphericalScanData.FOVSector( sd.m_areas.m_PanSegs ) * id);
				if (i_mirr_count == 3)
					iImPexV = 2 * iImPexV + 16;
				ml_ImageSize.Text = String.Format( "{0}x{1}", iImPexV, iImPexH );
				// Divides by 1024*1024. Example: 6000 x 30000 = 180,000,000 pixels, shown as
				// 171.66MPix.
				double mp = ((double)iImPexV) * ((double)iImPexH) / (double)(1024 * 1024);
				ml_MemorySize.Text = String.Format( "{0:f2}MPix", mp );
				// Above 1,000,000 MPix the label turns red and DataChanged receives true.
				bool st = mp > 1000000.0;
				if (DataChanged != null) { DataChanged( st ); }
				if (st) 
					ml_MemorySize.ForeColor = Color.Red;
				else
					ml_MemorySize.ForeColor = SystemColors.ControlText;
			}
			catch (System.Exception exs)
			{
				string message = exs.Message;
			}
		}

		#region event handlers
		private void CheckedChanged(object sender, EventArgs ea)
		{
			// Only the three radio buttons are subscribed to this handler in Init, so the cast
			// holds.
			RadioButton rbn = (RadioButton)sender;
			// CheckedChanged fires for both the button being unchecked and the one being checked.
			// Only the checked one is handled.
			if (!rbn.Checked)
				return;

			// Each radio Tag ("0", "1", "2") is the ViImgDensityStyle value. A non-numeric Tag
			// throws here.
			in_style = int.Parse( (string)rbn.Tag );

			// Exactly one box is editable: the one whose index equals the chosen style.
			mb_byHRes.Enabled = (in_style == 0);
			mb_byVRes.Enabled = (in_style == 1);
			mb_ResU.Enabled   = (in_style == 2);
			
			m_params.ImgInputStyle = (ViImgDensityStyle)in_style;
			if      (mb_byHRes.Enabled)
			{
				// An out-of-range value reports WrongData(true) and skips the recalculation.
				if (mb_byHRes.Value < 1m) 
				{
					if (WrongData != null)  WrongData( true );
					return;
				}
			}
			else if (mb_byVRes.Enabled)
			{
				if (mb_byVRes.Value < 1m) 
				{
					if (WrongData != null)  WrongData( true );
					return;
				}
			}
			else
			{
				norlania.lib.math.InvDouble.Parse( mb_ResU.Text );
				// Uses the same 0.001 lower bound as mb_ResU_ValueChanged, so both paths reject
				// the same values.
				if ((double)mb_ResU.Value < 0.001) 
				{
					if (WrongData != null)  WrongData( true );
					return;
				}
			}
			// Clears any earlier error before the recalculation.
			if (WrongData != null)  WrongData( false );

			SyncUpInfo();
		}
		#endregion

        /// <summary>
        /// A public delegate field, not an event, so outside code can assign it directly and
        /// replace every other handler.
        /// </summary>
        public ResChanged WrongData;

		#region additional controls’ handlers
		private void mb_Units_Click(object sender, EventArgs e)
		{
			// The version group is disabled before Init. The second argument of Init is passed as
			// true.
			CalcOptions fo = new CalcOptions();
			fo.mg_Ver.Enabled = false;
			fo.Init( m_params, true );
			if (fo.ShowDialog( this ) == DialogResult.OK)
			{
				// The captions are rebuilt because the dialog may have changed the units.
				m_paramsCaptions = new ParamsCaptionHelper( m_params );
				SyncUp( );
			}
		}

		private void mb_byHRes_ValueChanged(object sender, EventArgs e)
		{
			// Set while this handler runs, so a Value change made during SyncUpInfo returns here
			// at once.
			if (in_change_h)  return;
			double val = (double)mb_byHRes.Value;
            // A rejected value reports WrongData(true), and nothing is recalculated, so ImgDens
            // keeps its last accepted value.
            if (val < 1) 
            {
                if (WrongData != null)  WrongData( true );
                return;
            }
            if (WrongData != null)  WrongData( false );
			in_change_h = true;
			// Only the box that matches the active style writes ImgDens. Example: HDens 10 at 50%
			// gives 5. Otherwise the displays are only refreshed.
			if (m_params.ImgInputStyle == ViImgDensityStyle.RH) 
			{
				m_params.ImgDens = m_params.HDens * val / 100;
			}
			// SyncUpInfo catches its own exceptions, so the flag reset on the next line always
			// runs.
			SyncUpInfo();
			in_change_h = false;
		}
		private void mb_byVRes_ValueChanged(object sender, EventArgs e)
		{
			if (in_change_v)  return;
			double val = (double)mb_byVRes.Value;
            if (val < 1) 
            {
                if (WrongData != null)  WrongData( true );
                return;
            }
            if (WrongData != null)  WrongData( false );
			in_change_v = true;
			// Example: VDens 8 at 25% gives an ImgDens of 2.
			if (m_params.ImgInputStyle == ViImgDensityStyle.RV) 
			{
				m_params.ImgDens = m_params.VDens * val / 100;
			}
			SyncUpInfo();
			in_change_v = false;
		}
		private void mb_ResU_ValueChanged(object sender, EventArgs e)
		{
			if (in_change_r)  return;
			double vau = (double)mb_ResU.Value;
            if (vau < 0.001) 
            {
                if (WrongData != null)  WrongData( true );
                return;
            }
            if (WrongData != null)  WrongData( false );
            in_change_r = true;
			// Example: with a coefficient of 2, an entry of 10 gives an ImgDens of 5. SyncUpInfo
			// then shows 2 × 5 = 10 again.
			if (m_params.ImgInputStyle == ViImgDensityStyle.Density)  
			{
				// This is the inverse of the conversion in SyncUpInfo: units per pixel spacing
				// back to density.
				m_params.ImgDens = vau / m_params.GetDensCoeff( m_params.ImgResMode );
			}
			SyncUpInfo( );
			in_change_r = false;
		}
		#endregion

		#region Constructor, Desctructor
		/// <summary>
		/// Leaves m_params null. Init must supply the parameters before any handler or SyncUp runs.
		/// </summary>
		public ucResCalculator()
		{
			InitializeComponent();
		}
		/// <summary>
		/// This constructor does not hook the events, so Init is still needed.
		/// </summary>
		public ucResCalculator( GUIScanParameters _params)
		{
			m_params = _params;
			m_paramsCaptions = new ParamsCaptionHelper( m_params );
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
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.mr_HRes = new System.Windows.Forms.RadioButton();
      this.mr_VRes = new System.Windows.Forms.RadioButton();
      this.mr_ResU = new System.Windows.Forms.RadioButton();
      this.mb_byHRes = new melvania.SdkEx.GUI.ucUpAndDown();
      this.mb_byVRes = new melvania.SdkEx.GUI.ucUpAndDown();
      this.ml_ImageSize = new System.Windows.Forms.Label();
      this.ml_MemorySize = new System.Windows.Forms.Label();
      this.mb_Units = new System.Windows.Forms.Button();
      this.mb_ResU = new melvania.SdkEx.GUI.ucUpAndDown();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.ml_ptSeparation = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.mb_byHRes)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.mb_byVRes)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.mb_ResU)).BeginInit();
      this.SuspendLayout();
      // 
      // mr_HRes
      // 
      this.mr_HRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.mr_HRes.Location = new System.Drawing.Point(8, 8);
      this.mr_HRes.Name = "mr_HRes";
      this.mr_HRes.Size = new System.Drawing.Size(216, 24);
      this.mr_HRes.TabIndex = 0;
      this.mr_HRes.Tag = "0";
      this.mr_HRes.Text = "% of scan horizontal resolution";
      // 
      // mr_VRes
      // 
      this.mr_VRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.mr_VRes.Location = new System.Drawing.Point(8, 64);
      this.mr_VRes.Name = "mr_VRes";
      this.mr_VRes.Size = new System.Drawing.Size(216, 24);
      this.mr_VRes.TabIndex = 1;
      this.mr_VRes.Tag = "1";
      this.mr_VRes.Text = "% of scan vertical resolution";
      // 
      // mr_ResU
      // 
      this.mr_ResU.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.mr_ResU.Location = new System.Drawing.Point(8, 128);
      this.mr_ResU.Name = "mr_ResU";
      this.mr_ResU.Size = new System.Drawing.Size(256, 24);
      this.mr_ResU.TabIndex = 2;
      this.mr_ResU.Tag = "2";
      this.mr_ResU.Text = "Pixels per inch";
      // 
      // mb_byHRes
      // 
      this.mb_byHRes.Location = new System.Drawing.Point(40, 32);
      this.mb_byHRes.Maximum = new decimal(new int[] {
                                                       10000,
                                                       0,
                                                       0,
                                                       0});
      this.mb_byHRes.Minimum = new decimal(new int[] {
                                                       1,
                                                       0,
                                                       0,
                                                       0});
      this.mb_byHRes.Name = "mb_byHRes";
      this.mb_byHRes.Size = new System.Drawing.Size(96, 20);
      this.mb_byHRes.TabIndex = 3;
      this.mb_byHRes.Tag = "0";
      this.mb_byHRes.Value = new decimal(new int[] {
                                                     1,
                                                     0,
                                                     0,
                                                     0});
      // 
      // mb_byVRes
      // 
      this.mb_byVRes.Location = new System.Drawing.Point(40, 88);
      this.mb_byVRes.Maximum = new decimal(new int[] {
                                                       10000,
                                                       0,
                                                       0,
                                                       0});
      this.mb_byVRes.Minimum = new decimal(new int[] {
                                                       1,
                                                       0,
                                                       0,
                                                       0});
      this.mb_byVRes.Name = "mb_byVRes";
      this.mb_byVRes.Size = new System.Drawing.Size(96, 20);
      this.mb_byVRes.TabIndex = 4;
      this.mb_byVRes.Tag = "1";
      this.mb_byVRes.Value = new decimal(new int[] {
                                                     1,
                                                     0,
                                                     0,
                                                     0});
      // 
      // ml_ImageSize
      // 
      this.ml_ImageSize.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.ml_ImageSize.ForeColor = System.Drawing.SystemColors.Highlight;
      this.ml_ImageSize.Location = new System.Drawing.Point(192, 224);
      this.ml_ImageSize.Name = "ml_ImageSize";
      this.ml_ImageSize.Size = new System.Drawing.Size(104, 23);
      this.ml_ImageSize.TabIndex = 7;
      this.ml_ImageSize.Text = "30000x6000";
      // 
      // ml_MemorySize
      // 
      this.ml_MemorySize.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.ml_MemorySize.ForeColor = System.Drawing.SystemColors.Highlight;
      this.ml_MemorySize.Location = new System.Drawing.Point(192, 256);
      this.ml_MemorySize.Name = "ml_MemorySize";
      this.ml_MemorySize.Size = new System.Drawing.Size(104, 23);
      this.ml_MemorySize.TabIndex = 9;
      // 
      // mb_Units
      // 
      this.mb_Units.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.mb_Units.Location = new System.Drawing.Point(184, 160);
      this.mb_Units.Name = "mb_Units";
      this.mb_Units.Size = new System.Drawing.Size(80, 24);
      this.mb_Units.TabIndex = 11;
      this.mb_Units.Text = "Units...";
      this.mb_Units.Click += new System.EventHandler(this.mb_Units_Click);
      // 
      // mb_ResU
      // 
      this.mb_ResU.DecimalPlaces = 2;
      this.mb_ResU.Increment = new decimal(new int[] {
                                                       1,
                                                       0,
                                                       0,
                                                       65536});
      this.mb_ResU.Location = new System.Drawing.Point(40, 160);
      this.mb_ResU.Maximum = new decimal(new int[] {
                                                    100000,
                                                    0,
                                                    0,
                                                    0});
      this.mb_ResU.Minimum = new decimal(new int[] {
                                                     1,
                                                     0,
                                                     0,
                                                     262144});
      this.mb_ResU.Name = "mb_ResU";
      this.mb_ResU.Size = new System.Drawing.Size(96, 20);
      this.mb_ResU.TabIndex = 13;
      this.mb_ResU.Tag = "2";
      this.mb_ResU.Value = new decimal(new int[] {
                                                   1,
                                                   0,
                                                   0,
                                                   131072});
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(8, 224);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(168, 20);
      this.label2.TabIndex = 6;
      this.label2.Text = "Image size (pixels) HxV";
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(8, 256);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(168, 20);
      this.label3.TabIndex = 8;
      this.label3.Text = "Image size:";
      // 
      // ml_ptSeparation
      // 
      this.ml_ptSeparation.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.ml_ptSeparation.ForeColor = System.Drawing.SystemColors.Highlight;
      this.ml_ptSeparation.Location = new System.Drawing.Point(192, 192);
      this.ml_ptSeparation.Name = "ml_ptSeparation";
      this.ml_ptSeparation.Size = new System.Drawing.Size(104, 23);
      this.ml_ptSeparation.TabIndex = 15;
      this.ml_ptSeparation.Text = "30000x6000";
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(8, 192);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(168, 20);
      this.label4.TabIndex = 14;
      this.label4.Text = "Pixel separation";
      // 
      // ucResCalculator
      // 
      this.Controls.Add(this.ml_ptSeparation);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.mb_ResU);
      this.Controls.Add(this.mb_Units);
      this.Controls.Add(this.ml_MemorySize);
      this.Controls.Add(this.ml_ImageSize);
      this.Controls.Add(this.mb_byVRes);
      this.Controls.Add(this.mb_byHRes);
      this.Controls.Add(this.mr_ResU);
      this.Controls.Add(this.mr_VRes);
      this.Controls.Add(this.mr_HRes);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label3);
      this.Name = "ucResCalculator";
      this.Size = new System.Drawing.Size(304, 288);
      ((System.ComponentModel.ISupportInitialize)(this.mb_byHRes)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.mb_byVRes)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.mb_ResU)).EndInit();
      this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Selects the radio for the stored style, refreshes the caption and recomputes. If
		/// checking the radio fires CheckedChanged, the recalculation runs twice. For a style
		/// outside the three cases, no radio changes.
		/// </summary>
		public void SyncUp()
		{
			// Set here as well, because checking a button that is already checked does not fire
			// CheckedChanged.
			in_style = (int)m_params.ImgInputStyle;
			switch (m_params.ImgInputStyle)
			{
				case ViImgDensityStyle.RH:
					mr_HRes.Checked = true;
					break;
				case ViImgDensityStyle.RV:
					mr_VRes.Checked = true;
					break;
				case ViImgDensityStyle.Density:
					mr_ResU.Checked = true;
					break;
				default:
					break;
			}
			// Re-read each time because the units dialog can change ImgResMode.
			mr_ResU.Text = m_paramsCaptions.ImgResCaption( m_params.ImgResMode );

			SyncUpInfo( ); 
		}
		/// <summary>
		/// Copies the selected style index back into the parameters as a ViImgDensityStyle value.
		/// </summary>
		public void SyncDown()
		{
			m_params.ImgInputStyle = (ViImgDensityStyle)in_style; 
		}
	}
}
