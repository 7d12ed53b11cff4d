/*
 * A settings page that binds two sliders to the scene's brightness and contrast and stores both in
 * the "DxControl" section of a parameter set. SyncUp and OnStateChanged move values onto the
 * sliders, and the ValueChanged handlers then write them into the scene. SyncDown copies the
 * slider values back into the parameters. A hidden amplitude panel gathers the lowest and highest
 * amplitude across all objects and applies a chosen range to each of them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using melvania.dx.DxControl;
using melvania.lib.RSParm;
using norlania.lib.math.geom;
namespace melvania.dx.DxControl
{
	public class DXCBrightnessPage : System.Windows.Forms.UserControl, IDXControlPropertyPage, ISyncParamsEx
	{
		/// <summary>
		/// The slider range 0..255 maps to brightness 0..1, so slider 51 gives 0.2.
		/// </summary>
		private const float BRIGHTNESS_STEP = (float) 255;
		/// <summary>
		/// The same 0..255 slider maps to contrast 0..10, so slider 51 gives 2.0.
		/// </summary>
		private const float CONTRAST_STEP = (float) 25.5;
		private System.ComponentModel.Container components;
		private System.Windows.Forms.TrackBar trackBright;
		private System.Windows.Forms.TrackBar trackContrast;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.TrackBar m_trackBarMax;
		private System.Windows.Forms.TrackBar m_trackBarMin;
		private System.Windows.Forms.Button m_btnSet;
		private System.Windows.Forms.Button m_btnGet;
		private System.Windows.Forms.Label m_lbMax;
		private System.Windows.Forms.Label m_lbMin;

		/// <summary>
		/// The control whose Scene and DXObjects every handler reads and writes. It is assigned
		/// once in the constructor.
		/// </summary>
		private DXControl m_dxctrl;

		public DXCBrightnessPage( DXControl ctrl ) 
		{
			InitializeComponent();
			m_dxctrl = ctrl;
			// The amplitude group is hidden as soon as the designer layout has been built.
			groupBox3.Visible = false;
		}

		public virtual void SyncUp(IVParams pars)
		{
			// SyncUp and SyncDown share this section name. A key missing from it leaves that
			// slider where it is.
			IParams section = pars.GetSection("DxControl");
			if(section.Has("Brightness"))
			{
				// Setting Value raises ValueChanged, which pushes the value back into the scene. A
				// stored value outside 0..1 makes TrackBar throw. The cast truncates, so 0.5
				// becomes 127, which reads back as about 0.498.
				trackBright.Value = (int)(section.GetDouble("Brightness")*BRIGHTNESS_STEP);
			}
			if(section.Has("Contrast"))
			{
				// A stored contrast of 2.0 gives 2.0*25.5 = 51. Values above 10 exceed the 255
				// maximum and make TrackBar throw.
				trackContrast.Value = (int)(section.GetDouble("Contrast")*CONTRAST_STEP);
			}
		}


		public virtual void SyncDown(IVParams pars)
		{
			IParams section = pars.GetSection("DxControl");
			// Both keys are written on every call. Dividing in double makes slider 51 save
			// contrast as exactly 2.0.
			section.Set("Brightness", (double)trackBright.Value/BRIGHTNESS_STEP );
			section.Set("Contrast", (double)trackContrast.Value/CONTRAST_STEP );
		}

		public void OnStateChanged()
		{
			// The scene values are quantized by the slider, then written back through the
			// ValueChanged handlers.
			trackBright.Value = (int)(m_dxctrl.Scene.Brightness*BRIGHTNESS_STEP);
			trackContrast.Value = (int)(m_dxctrl.Scene.Contrast*CONTRAST_STEP);
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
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
			this.trackBright = new System.Windows.Forms.TrackBar();
			this.trackContrast = new System.Windows.Forms.TrackBar();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.m_btnSet = new System.Windows.Forms.Button();
			this.m_btnGet = new System.Windows.Forms.Button();
			this.m_lbMax = new System.Windows.Forms.Label();
			this.m_lbMin = new System.Windows.Forms.Label();
			this.m_trackBarMax = new System.Windows.Forms.TrackBar();
			this.m_trackBarMin = new System.Windows.Forms.TrackBar();
			((System.ComponentModel.ISupportInitialize)(this.trackBright)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackContrast)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_trackBarMax)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_trackBarMin)).BeginInit();
			this.SuspendLayout();
			// 
			// trackBright
			// 
			this.trackBright.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.trackBright.Location = new System.Drawing.Point(8, 24);
			this.trackBright.Maximum = 255;
			this.trackBright.Name = "trackBright";
			this.trackBright.Size = new System.Drawing.Size(208, 50);
			this.trackBright.TabIndex = 0;
			this.trackBright.TickFrequency = 5;
			this.trackBright.TickStyle = System.Windows.Forms.TickStyle.Both;
			this.trackBright.ValueChanged += new System.EventHandler(this.trackBright_ValueChanged);
			// 
			// trackContrast
			// 
			this.trackContrast.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.trackContrast.Location = new System.Drawing.Point(8, 24);
			this.trackContrast.Maximum = 255;
			this.trackContrast.Name = "trackContrast";
			this.trackContrast.Size = new System.Drawing.Size(208, 50);
			this.trackContrast.TabIndex = 2;
			this.trackContrast.TickFrequency = 5;
			this.trackContrast.TickStyle = System.Windows.Forms.TickStyle.Both;
			this.trackContrast.ValueChanged += new System.EventHandler(this.trackContrast_ValueChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.groupBox1.Controls.Add(this.trackContrast);
			this.groupBox1.Location = new System.Drawing.Point(8, 103);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(224, 80);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Contrast";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.groupBox2.Controls.Add(this.trackBright);
			this.groupBox2.Location = new System.Drawing.Point(8, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(224, 80);
			this.groupBox2.TabIndex = 5;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Brightness";
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.groupBox3.Controls.Add(this.m_btnSet);
			this.groupBox3.Controls.Add(this.m_btnGet);
			this.groupBox3.Controls.Add(this.m_lbMax);
			this.groupBox3.Controls.Add(this.m_lbMin);
			this.groupBox3.Controls.Add(this.m_trackBarMax);
			this.groupBox3.Controls.Add(this.m_trackBarMin);
			this.groupBox3.Location = new System.Drawing.Point(8, 200);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(224, 243);
			this.groupBox3.TabIndex = 6;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Amplitude";
			// 
			// m_btnSet
			// 
			this.m_btnSet.Location = new System.Drawing.Point(134, 201);
			this.m_btnSet.Name = "m_btnSet";
			this.m_btnSet.Size = new System.Drawing.Size(80, 23);
			this.m_btnSet.TabIndex = 6;
			this.m_btnSet.Text = "Set";
			this.m_btnSet.UseVisualStyleBackColor = true;
			this.m_btnSet.Click += new System.EventHandler(this.m_btnSet_Click);
			// 
			// m_btnGet
			// 
			this.m_btnGet.Location = new System.Drawing.Point(8, 201);
			this.m_btnGet.Name = "m_btnGet";
			this.m_btnGet.Size = new System.Drawing.Size(66, 23);
			this.m_btnGet.TabIndex = 5;
			this.m_btnGet.Text = "GetInfo";
			this.m_btnGet.UseVisualStyleBackColor = true;
			this.m_btnGet.Click += new System.EventHandler(this.m_btnGet_Click);
			// 
			// m_lbMax
			// 
			this.m_lbMax.AutoSize = true;
			this.m_lbMax.Location = new System.Drawing.Point(16, 106);
			this.m_lbMax.Name = "m_lbMax";
			this.m_lbMax.Size = new System.Drawing.Size(45, 13);
			this.m_lbMax.TabIndex = 4;
			this.m_lbMax.Text = "Max = 0";
			// 
			// m_lbMin
			// 
			this.m_lbMin.AutoSize = true;
			this.m_lbMin.Location = new System.Drawing.Point(16, 27);
			this.m_lbMin.Name = "m_lbMin";
			this.m_lbMin.Size = new System.Drawing.Size(42, 13);
			this.m_lbMin.TabIndex = 3;
			this.m_lbMin.Text = "Min = 0";
			// 
			// m_trackBarMax
			// 
			this.m_trackBarMax.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_trackBarMax.Location = new System.Drawing.Point(6, 130);
			this.m_trackBarMax.Maximum = 255;
			this.m_trackBarMax.Name = "m_trackBarMax";
			this.m_trackBarMax.Size = new System.Drawing.Size(208, 50);
			this.m_trackBarMax.TabIndex = 2;
			this.m_trackBarMax.TickFrequency = 5;
			this.m_trackBarMax.TickStyle = System.Windows.Forms.TickStyle.Both;
			// 
			// m_trackBarMin
			// 
			this.m_trackBarMin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_trackBarMin.Location = new System.Drawing.Point(6, 53);
			this.m_trackBarMin.Maximum = 255;
			this.m_trackBarMin.Name = "m_trackBarMin";
			this.m_trackBarMin.Size = new System.Drawing.Size(208, 50);
			this.m_trackBarMin.TabIndex = 2;
			this.m_trackBarMin.TickFrequency = 5;
			this.m_trackBarMin.TickStyle = System.Windows.Forms.TickStyle.Both;
			// 
			// DXCBrightnessPage
			// 
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "DXCBrightnessPage";
			this.Size = new System.Drawing.Size(240, 461);
			((System.ComponentModel.ISupportInitialize)(this.trackBright)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackContrast)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_trackBarMax)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_trackBarMin)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void trackBright_ValueChanged(object sender, System.EventArgs e)
		{
			// Slider 255 gives brightness 1.0, and slider 0 gives 0.
			m_dxctrl.Scene.Brightness = (float)trackBright.Value/BRIGHTNESS_STEP;
		}

		private void trackContrast_ValueChanged(object sender, System.EventArgs e)
		{
			// Slider 255 gives contrast 10.0.
			m_dxctrl.Scene.Contrast = (float)trackContrast.Value/CONTRAST_STEP;
		}

		private void m_btnGet_Click(object sender, System.EventArgs e)
		{
			// The totals start at opposite extremes, so the first object's values always replace
			// them. With no objects they stay unchanged.
			int min = int.MaxValue;
			int max = int.MinValue;

			foreach(IDXObject obj in m_dxctrl.DXObjects)
			{
				int tmin, tmax;
				obj.GetMinMaxA( out tmin, out tmax );
				if(tmin<min)min = tmin;
				// The overall min and max can come from different objects.
				if(tmax>max)max = tmax;
			}
			// min below int.MaxValue means at least one object reported. An equal min and max
			// leaves the sliders unchanged.
			if(min<int.MaxValue && min!=max)
			{
				m_lbMin.Text = "Min = "+min.ToString();
				m_lbMax.Text = "Max = "+max.ToString();
				// Adds 10% headroom above the largest amplitude, so max 200 gives a range of
				// 0..220.
				m_trackBarMax.Maximum = max+(int)(max*0.1);
				m_trackBarMin.Maximum = max+(int)(max*0.1);
				// Maximum is widened before Value is assigned, because TrackBar requires Value to
				// lie within Minimum..Maximum.
				m_trackBarMax.Minimum = 0;
				m_trackBarMin.Minimum = 0;
				m_trackBarMax.Value = max;
				m_trackBarMin.Value = min;				
			}
		}

		private void m_btnSet_Click(object sender, System.EventArgs e)
		{
			int nmin = m_trackBarMin.Value;
			int nmax = m_trackBarMax.Value;
			// Only a strictly increasing range is applied. Equal or inverted slider values leave
			// the objects untouched.
			if(nmax>nmin)
			{
				foreach(IDXObject obj in m_dxctrl.DXObjects)
				{
					// Every object receives the same range.
					obj.MinA = nmin;
					obj.MaxA = nmax;
				}
				// The scene is marked changed once, after all objects hold the new range.
				m_dxctrl.Scene.SceneChanged = true;
			}	
		}
	}
}
