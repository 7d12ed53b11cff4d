/*
 * Shows a fixed-size dialog that plots a 256-bin histogram as vertical bars. Two track bars pick a
 * high and a low threshold, and OK or Cancel sets the dialog result. Callers set Hist before the
 * form paints, and read or write the thresholds through HighVal and LowVal in steps of 200.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace melvania.SdkEx.GUI
{
	/// <summary>
	/// BrightnessHist: logic
	/// </summary>
	public class BrightnessHist : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TrackBar trackBarH;
		private System.Windows.Forms.TrackBar trackBarL;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label m_labelL;
		private System.Windows.Forms.Label m_labelH;
		/// <summary>
		/// OnPaint reads at least 256 entries from this array when it is set; when it is null, only
		/// the frame is drawn.
		/// </summary>
		public int[] Hist;
		public BrightnessHist()
		{
			InitializeComponent();	
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.trackBarH = new System.Windows.Forms.TrackBar();
			this.trackBarL = new System.Windows.Forms.TrackBar();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.m_labelL = new System.Windows.Forms.Label();
			this.m_labelH = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.trackBarH)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarL)).BeginInit();
			this.SuspendLayout();
			// 
			// trackBarH
			// 
			this.trackBarH.Location = new System.Drawing.Point(24, 208);
			this.trackBarH.Maximum = 100;
			this.trackBarH.Minimum = 3;
			this.trackBarH.Name = "trackBarH";
			this.trackBarH.Size = new System.Drawing.Size(772, 50);
			this.trackBarH.TabIndex = 1;
			this.trackBarH.Value = 100;
			this.trackBarH.Scroll += new System.EventHandler(this.trackBarH_Scroll);
			// 
			// trackBarL
			// 
			this.trackBarL.LargeChange = 1;
			this.trackBarL.Location = new System.Drawing.Point(0, 268);
			this.trackBarL.Maximum = 97;
			this.trackBarL.Name = "trackBarL";
			this.trackBarL.Size = new System.Drawing.Size(772, 50);
			this.trackBarL.TabIndex = 2;
			this.trackBarL.Scroll += new System.EventHandler(this.trackBarL_Scroll);
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(308, 332);
			this.button1.Name = "button1";
			this.button1.TabIndex = 3;
			this.button1.Text = "Ok";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(412, 332);
			this.button2.Name = "button2";
			this.button2.TabIndex = 4;
			this.button2.Text = "Cancel";
			// 
			// m_labelL
			// 
			this.m_labelL.Location = new System.Drawing.Point(16, 336);
			this.m_labelL.Name = "m_labelL";
			this.m_labelL.Size = new System.Drawing.Size(232, 23);
			this.m_labelL.TabIndex = 5;
			this.m_labelL.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_labelH
			// 
			this.m_labelH.Location = new System.Drawing.Point(552, 328);
			this.m_labelH.Name = "m_labelH";
			this.m_labelH.Size = new System.Drawing.Size(232, 23);
			this.m_labelH.TabIndex = 6;
			this.m_labelH.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// BrightnessHist
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(794, 378);
			this.Controls.Add(this.m_labelH);
			this.Controls.Add(this.m_labelL);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.trackBarL);
			this.Controls.Add(this.trackBarH);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "BrightnessHist";
			this.Text = "BrightnessHist";
			((System.ComponentModel.ISupportInitialize)(this.trackBarH)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarL)).EndInit();
			this.ResumeLayout(false);
		}
		#region Dialog interface
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			
			Graphics g = e.Graphics;
			int nMaxX = 256;
			int dx0 = 16;
			int dy0 = 8;
			int xl = nMaxX*3;
			int yl = 184;

			Pen pen = new Pen(Color.Black, 1.0f);
			g.DrawLine( pen, dx0, dy0, dx0+xl, dy0);
			g.DrawLine( pen, dx0, dy0, dx0, dy0+yl);
			g.DrawLine( pen, dx0+xl, dy0, dx0+xl, dy0+yl);
			g.DrawLine( pen, dx0, dy0+yl, dx0+xl, dy0+yl);

			if (Hist==null) {return;}
			
			double key=0,mean=0;
			int i;
			for (i=0;i<nMaxX;i++) {
				mean += Hist[i];
			}
			// A bar three times the mean bin height fills the frame. For example, a mean of 50
			// gives key 150 and dy = 184/150 ≈ 1.23 pixels per count.
			key = 3 * mean/nMaxX;

			if (key==0) {return;};

			// Each bin is 768/256 = 3 pixels wide and is drawn with a pen of that width.
			int dx = xl/nMaxX;
			double dy = yl/key;

			int cx=0;
			int cy=dy0+yl;
			pen = new Pen(Color.Black, (float)dx);
			for (i=0;i<nMaxX;i++) {
			cx = dx0 + (dx*i);
				int yy = (int)(cy - dy*Hist[i]);
				// Bars taller than the frame are clipped at its top edge.
				if (yy<dy0) {
					yy = dy0;
				}
				g.DrawLine( pen, cx, cy, cx, yy);
			}
			g.Dispose();
		}
		private void trackBarH_Scroll(object sender, System.EventArgs e)
		{
			m_labelH.Text="Max="+(trackBarH.Value*200).ToString();	
		}
		private void trackBarL_Scroll(object sender, System.EventArgs e)
		{
			m_labelL.Text="Min="+(trackBarL.Value*200).ToString();	
		}
		public int HighVal
		{
			// Each track-bar step is 200, so the high value ranges from 600 to 20000.
			get {return trackBarH.Value*200;}
			set
			{
				int v = value;
				// Rounds to the nearest step: 1300 gives 6.5 + 0.5 = 7.
				v = (int)(v/200.0+0.5);
				if (v>trackBarH.Maximum) {v=trackBarH.Maximum;}
				else if (v<trackBarH.Minimum) {v=trackBarH.Minimum;}
				if (v<trackBarL.Value) {v=trackBarL.Maximum;}
				trackBarH.Value = v;
				m_labelH.Text="Max="+(trackBarH.Value*200).ToString();	
			}
		}
		public int LowVal
		{
			get {return trackBarL.Value*200;}
			set
			{
				int v = value;
				v = (int)(v/200.0+0.5);
				if (v>trackBarL.Maximum) {v=trackBarL.Maximum;}
				else if (v<trackBarL.Minimum) {v=trackBarL.Minimum;}
				if (v>trackBarH.Value) {v=trackBarL.Minimum;}
				trackBarL.Value = v;
				m_labelL.Text="Min="+(trackBarL.Value*200).ToString();	
			}
		}
		#endregion
	}
}
