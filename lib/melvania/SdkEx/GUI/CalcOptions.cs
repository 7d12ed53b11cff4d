/*
 * A modal dialog that lets the user choose how scan or image resolution is shown (per inch or per
 * degree, for horizontal and vertical), which distance units to use, and the nominal distance. All
 * choices are written straight into the GUIScanParameters passed to Init. Init must run before the
 * form is shown. It snapshots the incoming values, builds the button arrays, wires the resolution
 * handlers and calls UpdateView. OK commits the typed distance, and Cancel writes the snapshot
 * back so every live edit is undone.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using melvania.lib.RSParm;
using melvania.lib.RelPRV;
using Keys = System.Windows.Forms.Keys;
using melvania.SdkEx.Processing;
using norlania.valsato.ispc;
using norlania.lib.math;

namespace melvania.SdkEx.GUI
{
	/// <summary>
	/// Summary description for CalcOptions.
	/// </summary>
	public class CalcOptions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox mb_centralDistance;
		public GroupBox mg_Ver;
		private RadioButton mb_VPPI;
		private RadioButton mb_VPPDegree;
		private GroupBox mg_CentralDistance;
		private GroupBox mg_DistanceUnits;
		private RadioButton mb_English;
		private RadioButton mb_Metric;
		private Button m_bOk;
		private Button cancelButton;
		private Panel panel1;
		private RadioButton mb_HPPDegree;
		private RadioButton mb_HPPI;
		private Button mb_Change;
		private ToolTip toolTip1;
		private IContainer components;
        public GroupBox mg_Hor;
		const string cstrVDensityShowStyle = "VDensityShowStyle";
		const string cstrHDensityShowStyle= "HDensityShowStyle";
        const string cstrImgDensityShowStyle = "ImgDensityShowStyle";
        const string cstrDistanceUnits = "DistanceUnits";

		/// <summary>
		/// Edited in place by every handler; UpdateView, ShowCDist and the handlers all dereference
		/// it, so Init must set it first.
		/// </summary>
		public GUIScanParameters m_params = null;
		ParamsCaptionHelper m_helper;
        /// <summary>
        /// Indexed by the integer value of ShowResolutionMode: the PPI button sits at index 0 and
        /// the per-degree button at index 1, matching the Tag strings "0" and "1" that the handlers
        /// parse back into a mode.
        /// </summary>
        RadioButton[] m_HResButtons;
        RadioButton[] m_VResButtons;
        public bool m_ImgUnits = false; //false - scan resolition (by default), true - image resolution

		public CalcOptions()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // The Change button stays hidden until the distance text changes, and
            // mb_centralDistance_TextChanged reveals it; the designer marks the box read-only and
            // this line overrides that.
            mb_Change.Visible = false;
            mb_centralDistance.ReadOnly = false;
        }


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region C o d e    G e n e r a t e d   b y   D e s i g n e r
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mg_Ver = new System.Windows.Forms.GroupBox();
			this.mb_VPPDegree = new System.Windows.Forms.RadioButton();
			this.mb_VPPI = new System.Windows.Forms.RadioButton();
			this.mb_centralDistance = new System.Windows.Forms.TextBox();
			this.mg_Hor = new System.Windows.Forms.GroupBox();
			this.mb_HPPDegree = new System.Windows.Forms.RadioButton();
			this.mb_HPPI = new System.Windows.Forms.RadioButton();
			this.mg_CentralDistance = new System.Windows.Forms.GroupBox();
			this.mb_Change = new System.Windows.Forms.Button();
			this.mg_DistanceUnits = new System.Windows.Forms.GroupBox();
			this.mb_Metric = new System.Windows.Forms.RadioButton();
			this.mb_English = new System.Windows.Forms.RadioButton();
			this.m_bOk = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.mg_Ver.SuspendLayout();
			this.mg_Hor.SuspendLayout();
			this.mg_CentralDistance.SuspendLayout();
			this.mg_DistanceUnits.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mg_Ver
			// 
			this.mg_Ver.Controls.Add(this.mb_VPPDegree);
			this.mg_Ver.Controls.Add(this.mb_VPPI);
			this.mg_Ver.Location = new System.Drawing.Point(224, 8);
			this.mg_Ver.Name = "mg_Ver";
			this.mg_Ver.Size = new System.Drawing.Size(208, 104);
			this.mg_Ver.TabIndex = 0;
			this.mg_Ver.TabStop = false;
			this.mg_Ver.Text = "Vertical Resolution";
			this.toolTip1.SetToolTip(this.mg_Ver, "Vertical resolution, or points density on meridian lines, controlled by mirror mo" +
                "tor speed");
			// 
			// mb_VPPDegree
			// 
			this.mb_VPPDegree.Location = new System.Drawing.Point(16, 72);
			this.mb_VPPDegree.Name = "mb_VPPDegree";
			this.mb_VPPDegree.Size = new System.Drawing.Size(184, 24);
			this.mb_VPPDegree.TabIndex = 1;
			this.mb_VPPDegree.Tag = "1";
			this.mb_VPPDegree.Text = "Points per degree";
			// 
			// mb_VPPI
			// 
			this.mb_VPPI.Location = new System.Drawing.Point(16, 24);
			this.mb_VPPI.Name = "mb_VPPI";
			this.mb_VPPI.Size = new System.Drawing.Size(184, 40);
			this.mb_VPPI.TabIndex = 0;
			this.mb_VPPI.Tag = "0";
			this.mb_VPPI.Text = "Points per inch (PPI)";
			// 
			// mb_centralDistance
			// 
			this.mb_centralDistance.Location = new System.Drawing.Point(16, 24);
			this.mb_centralDistance.Name = "mb_centralDistance";
			this.mb_centralDistance.ReadOnly = true;
			this.mb_centralDistance.Size = new System.Drawing.Size(100, 20);
			this.mb_centralDistance.TabIndex = 1;
			this.mb_centralDistance.TextChanged += new System.EventHandler(this.mb_centralDistance_TextChanged);
			this.mb_centralDistance.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mb_centralDistance_KeyDown);
			// 
			// mg_Hor
			// 
			this.mg_Hor.Controls.Add(this.mb_HPPDegree);
			this.mg_Hor.Controls.Add(this.mb_HPPI);
			this.mg_Hor.Location = new System.Drawing.Point(8, 8);
			this.mg_Hor.Name = "mg_Hor";
			this.mg_Hor.Size = new System.Drawing.Size(208, 104);
			this.mg_Hor.TabIndex = 1;
			this.mg_Hor.TabStop = false;
			this.mg_Hor.Text = "Horizontal Resolution";
			this.toolTip1.SetToolTip(this.mg_Hor, "Horizontal resolution or meridian lines density, controlled by pan-motor speed");
            // 
			// mb_HPPDegree
			// 
			this.mb_HPPDegree.Location = new System.Drawing.Point(16, 72);
			this.mb_HPPDegree.Name = "mb_HPPDegree";
			this.mb_HPPDegree.Size = new System.Drawing.Size(184, 24);
			this.mb_HPPDegree.TabIndex = 1;
			this.mb_HPPDegree.Tag = "1";
			this.mb_HPPDegree.Text = "Lines per degree";
			// 
			// mb_HPPI
			// 
			this.mb_HPPI.Location = new System.Drawing.Point(16, 24);
			this.mb_HPPI.Name = "mb_HPPI";
			this.mb_HPPI.Size = new System.Drawing.Size(184, 40);
			this.mb_HPPI.TabIndex = 0;
			this.mb_HPPI.Tag = "0";
			this.mb_HPPI.Text = "Lines per inch (LPI)";
			// 
			// mg_CentralDistance
			// 
			this.mg_CentralDistance.Controls.Add(this.mb_Change);
			this.mg_CentralDistance.Controls.Add(this.mb_centralDistance);
			this.mg_CentralDistance.Location = new System.Drawing.Point(232, 144);
			this.mg_CentralDistance.Name = "mg_CentralDistance";
			this.mg_CentralDistance.Size = new System.Drawing.Size(208, 56);
			this.mg_CentralDistance.TabIndex = 5;
			this.mg_CentralDistance.TabStop = false;
			this.mg_CentralDistance.Text = "Nominal Distance";
			this.toolTip1.SetToolTip(this.mg_CentralDistance, "Distance to compute resolution");
            // 
			// mb_Change
			// 
			this.mb_Change.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.mb_Change.Location = new System.Drawing.Point(120, 24);
			this.mb_Change.Name = "mb_Change";
			this.mb_Change.Size = new System.Drawing.Size(80, 23);
			this.mb_Change.TabIndex = 0;
			this.mb_Change.Text = "Change";
			this.mb_Change.Click += new System.EventHandler(this.mb_Change_Click);
			// 
			// mg_DistanceUnits
			// 
			this.mg_DistanceUnits.Controls.Add(this.mb_Metric);
			this.mg_DistanceUnits.Controls.Add(this.mb_English);
			this.mg_DistanceUnits.Location = new System.Drawing.Point(16, 144);
			this.mg_DistanceUnits.Name = "mg_DistanceUnits";
			this.mg_DistanceUnits.Size = new System.Drawing.Size(208, 56);
			this.mg_DistanceUnits.TabIndex = 4;
			this.mg_DistanceUnits.TabStop = false;
			this.mg_DistanceUnits.Text = "Distance Units";
			// 
			// mb_Metric
			// 
			this.mb_Metric.Location = new System.Drawing.Point(104, 24);
			this.mb_Metric.Name = "mb_Metric";
			this.mb_Metric.Size = new System.Drawing.Size(96, 24);
			this.mb_Metric.TabIndex = 1;
			this.mb_Metric.Text = "Metric";
			this.mb_Metric.CheckedChanged += new System.EventHandler(this.mb_Metric_CheckedChanged);
			// 
			// mb_English
			// 
			this.mb_English.Location = new System.Drawing.Point(16, 24);
			this.mb_English.Name = "mb_English";
			this.mb_English.Size = new System.Drawing.Size(80, 24);
			this.mb_English.TabIndex = 0;
			this.mb_English.Text = "English";
			this.mb_English.CheckedChanged += new System.EventHandler(this.mb_English_CheckedChanged);
			// 
			// m_bOk
			// 
			this.m_bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_bOk.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.m_bOk.Location = new System.Drawing.Point(40, 216);
			this.m_bOk.Name = "m_bOk";
			this.m_bOk.Size = new System.Drawing.Size(112, 28);
			this.m_bOk.TabIndex = 0;
			this.m_bOk.Text = "OK";
			this.m_bOk.Click += new System.EventHandler(this.m_bOk_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.cancelButton.Location = new System.Drawing.Point(176, 216);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(112, 28);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.mg_Ver);
			this.panel1.Controls.Add(this.mg_Hor);
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(440, 128);
			this.panel1.TabIndex = 3;
			// 
			// CalcOptions
			// 
			this.AcceptButton = this.m_bOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(464, 253);
			this.Controls.Add(this.m_bOk);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.mg_DistanceUnits);
			this.Controls.Add(this.mg_CentralDistance);
			this.Controls.Add(this.panel1);
			this.Name = "CalcOptions";
			this.Text = "Scan Resolution Units";
			this.mg_Ver.ResumeLayout(false);
			this.mg_Hor.ResumeLayout(false);
			this.mg_CentralDistance.ResumeLayout(false);
			this.mg_CentralDistance.PerformLayout();
			this.mg_DistanceUnits.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		//////////////////////////////////////////////////////////
		// custom code

		public void Init(GUIScanParameters _params, bool imgUnits)
		{
           
            m_ImgUnits = imgUnits;
            // In image-units mode one ImgResMode covers both axes, so the vertical group is
            // disabled and only follows the horizontal choice.
            if (m_ImgUnits)
            {
                this.Text = "Image Resolution Units";
                mg_Ver.Enabled = false;
                mg_Hor.Text = "Horizontal Image Resolution";
                mg_Ver.Text = "Vertical Image Resolition";
            }
			m_params = _params;
            // Snapshot that cancelButton_Click writes back, because the handlers change m_params
            // directly while the dialog is open.
            m_svUnits = m_params.UseMetrics;
            m_svHmode = m_params.HResMode;
            m_svVmode = m_params.VResMode;
            m_svImgmode = m_params.ImgResMode;
            m_svCDist = m_params.CDist;
            m_helper = new ParamsCaptionHelper(m_params);
            m_HResButtons = new RadioButton[] { mb_HPPI, mb_HPPDegree };
            m_VResButtons = new RadioButton[] { mb_VPPI, mb_VPPDegree };
			foreach( RadioButton rb in m_HResButtons ) 
			{
				rb.CheckedChanged += new EventHandler(h_CheckedChanged);
			}

            // Vertical handlers are attached only outside image mode; in image mode
            // h_CheckedChanged checks the vertical buttons itself.
            if (!m_ImgUnits)
            {
				foreach( RadioButton rb in m_VResButtons )
				{
					// do not catch for image units views
					rb.CheckedChanged += new EventHandler(v_CheckedChanged);
				}
            }
			UpdateView();
		}
		ShowResolutionMode m_svHmode;
		ShowResolutionMode m_svVmode;
        ShowResolutionMode m_svImgmode;
		double m_svCDist;
		bool m_svUnits;
		/// <summary>
		/// Set while UpdateView checks radio buttons from code, so the unit handlers return early
		/// instead of writing back and calling UpdateView again.
		/// </summary>
		bool inChange = false;
		public void UpdateView()
		{
			inChange = true;
			try
			{
			if (!m_params.UseMetrics)
			{
				mb_English.Checked = true;
			}
			else
			{
				mb_Metric.Checked = true;
			}
			ShowCDist();
            if (m_ImgUnits)
            {
                // Captions come from ParamsCaptionHelper, which was built over the same m_params,
                // so each UpdateView call refreshes them after a unit or distance change.
                m_HResButtons[(int)ShowResolutionMode.PPI].Text = m_helper.ImgResCaption(ShowResolutionMode.PPI);
                m_HResButtons[(int)ShowResolutionMode.PointPerDegree] .Text= m_helper.ImgResCaption(ShowResolutionMode.PointPerDegree);
            }
			    else
            {// m_ImgUnits
                m_HResButtons[(int)ShowResolutionMode.PPI] .Text= m_helper.HCaption(ShowResolutionMode.PPI);
			    m_VResButtons[(int)ShowResolutionMode.PPI].Text = m_helper.VCaption(ShowResolutionMode.PPI);
			    m_HResButtons[(int)ShowResolutionMode.PointPerDegree].Text = m_helper.HCaption(ShowResolutionMode.PointPerDegree);
			    m_VResButtons[(int)ShowResolutionMode.PointPerDegree].Text = m_helper.VCaption(ShowResolutionMode.PointPerDegree);
                }
            if (m_ImgUnits)
            {
                ShowResolutionMode i = m_params.ImgResMode;
                // h_CheckedChanged is not guarded by inChange, so checking the button here fires
                // it; it writes back the mode that was just read and checks the matching vertical
                // button.
                m_HResButtons[(int)i].Checked = true;
                m_VResButtons[(int)i].Checked = true;
            }
			    else
            {//m_ImgUnits
                ShowResolutionMode e = m_params.HResMode;
			    m_HResButtons[(int)e].Checked = true;
			    	

			    ShowResolutionMode e1 = m_params.VResMode;
			    m_VResButtons[(int)e1].Checked = true;

                }
			}
			finally
			{
				inChange = false;
			}
		}

		public void ShowCDist()
		{
			// CDist keeps one stored unit and only the display converts it. For example, d =
			// 3048000 shows as "10.00" under the feet caption, and d = 2500 shows as "2.50" under
			// the mm caption.
			double d = m_params.CDist;
			if (!m_params.UseMetrics)
			{
				mg_CentralDistance.Text = "Nominal Distance (feet)";

				mb_centralDistance.Text = (d / 304800.0).ToString("f2");
			}
			else
			{
				mg_CentralDistance.Text = "Nominal Distance (mm)";
				mb_centralDistance.Text = (d / 1000).ToString("f2");
			}
		}

		/// <summary>
		/// Inverts ShowCDist by multiplying by the same factor it divides by, so "10.00" under
		/// English becomes 3048000 and displays back unchanged. A parse failure reports error 12
		/// through MsgErr.Err and returns false, leaving CDist as it was.
		/// </summary>
		public bool SetCDist(string strV)
		{
			double cd = 0;
			try
			{
				cd = InvDouble.Parse(strV);
			}
			catch (Exception ex)
			{
				MsgErr.Err(12, "Can't parse " + strV + " as distance;\n"+ ex.Message);
				return false;
		    }
			if (!m_params.UseMetrics)
			{
				cd *= 304800.0;
			}
			else
			{
				cd *= 1000;
			}
			m_params.CDist = cd;
			return true;
		}

		/// <summary>
		/// Only the unit flag changes. CDist keeps its stored value and UpdateView reformats it,
		/// which replaces any uncommitted text in the box.
		/// </summary>
		private void mb_English_CheckedChanged(object sender, System.EventArgs e)
		{
			if (inChange)
				return;
			if (mb_English.Checked)
			{
				m_params.UseMetrics = false;
			}
			else
			{
				m_params.UseMetrics = true;

			}
			UpdateView();
		}

		private void mb_Metric_CheckedChanged(object sender, System.EventArgs e)
		{
			if (inChange)
				return;
			if (mb_Metric.Checked)
			{
				m_params.UseMetrics = true;
			}
			else
			{
				m_params.UseMetrics = false;
			}
			UpdateView();
		}


		/// <summary>
		/// The button's DialogResult.OK closes the dialog whatever SetCDist returns.
		/// </summary>
		private void m_bOk_Click(object sender, System.EventArgs e)
		{
			SetCDist(mb_centralDistance.Text);
		}

		/// <summary>
		/// Restores every value captured in Init, including resolution modes changed by radio
		/// clicks.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			m_params.UseMetrics = m_svUnits;
			m_params.HResMode = m_svHmode;
			m_params.VResMode = m_svVmode;
		    m_params.ImgResMode = m_svImgmode;    
			m_params.CDist = m_svCDist;
		}

		private void h_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioButton rb = (RadioButton)sender;
			if (!rb.Checked)
				return;
		    
			// Tag holds "0" or "1", which is cast straight to ShowResolutionMode.
			int i = Int32.Parse((string)rb.Tag);
            if (m_ImgUnits)
            {
                m_VResButtons[i].Checked = true;
                m_params.ImgResMode = (ShowResolutionMode)i;
            }
            else
			    m_params.HResMode = (ShowResolutionMode)i;
		}

		private void v_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioButton rb = (RadioButton)sender;
			if (!rb.Checked)
				return;
			int i = Int32.Parse((string)rb.Tag);
			m_params.VResMode = (ShowResolutionMode)i;
		}

		private void mb_Change_Click(object sender, System.EventArgs e)
		{
			SetCDist(mb_centralDistance.Text);
			UpdateView();
		}

		/// <summary>
		/// Enter commits and redisplays the distance; Escape redraws the stored value over the
		/// typed text.
		/// </summary>
		private void mb_centralDistance_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{

			if (e.KeyCode == Keys.Enter)
			{
				SetCDist(mb_centralDistance.Text);
				UpdateView();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				ShowCDist();
			}
		}

		/// <summary>
		/// Also fires when ShowCDist sets the text, so the button can become visible during Init.
		/// </summary>
		private void mb_centralDistance_TextChanged(object sender, System.EventArgs e)
		{
			if (!mb_Change.Visible)
				mb_Change.Visible = true;
		}
	}
}
