/*
 * A panel that shows two "Points Info" labels above a ucProcAngles child. It passes parameter sync
 * both ways to that child. It holds three FVV callbacks, which are called with no arguments from
 * click handlers when they are set. Label text can be set from any thread: calls made off the UI
 * thread are marshalled through InvHelper.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using melvania.lib.Winc;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.lib.Layers;
using melvania.lib.MaskView;
using melvania.lib.RSParm;
using melvania.SdkEx.Processing;

namespace melvania.SdkEx.GUI
{
	public class ucFilters : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ColumnHeader m_colHName;
		private System.Windows.Forms.ColumnHeader m_colHValue;
		private System.Windows.Forms.ColumnHeader m_colH2D;
		private System.Windows.Forms.ColumnHeader m_colH3D;
		private System.Windows.Forms.ColumnHeader m_colHColor;
		private FVV m_OnApply2D;
		private FVV m_OnApply3D;
		private FVV m_OnExport;
		private System.Windows.Forms.Panel panel1;
		private ucProcAngles m_ucProcAngles;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label m_info1;
		private System.Windows.Forms.Label m_info2;
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ucFilters()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
		}

		public ucProcAngles ucProcAngles
		{
			get { return m_ucProcAngles; }
		}

		protected void _OnLoad(object obj ,System.EventArgs e)
		{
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
            this.m_colHName = new System.Windows.Forms.ColumnHeader();
            this.m_colHValue = new System.Windows.Forms.ColumnHeader();
            this.m_colH2D = new System.Windows.Forms.ColumnHeader();
            this.m_colH3D = new System.Windows.Forms.ColumnHeader();
            this.m_colHColor = new System.Windows.Forms.ColumnHeader();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_info2 = new System.Windows.Forms.Label();
            this.m_info1 = new System.Windows.Forms.Label();
            this.m_ucProcAngles = new melvania.SdkEx.GUI.ucProcAngles();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.m_ucProcAngles);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(420, 519);
            this.panel1.TabIndex = 24;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_info2);
            this.groupBox1.Controls.Add(this.m_info1);
            this.groupBox1.Location = new System.Drawing.Point(8, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(304, 100);
            this.groupBox1.TabIndex = 25;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Points Info";
            // 
            // m_info2
            // 
            this.m_info2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_info2.Location = new System.Drawing.Point(8, 56);
            this.m_info2.Name = "m_info2";
            this.m_info2.Size = new System.Drawing.Size(280, 23);
            this.m_info2.TabIndex = 1;
            // 
            // m_info1
            // 
            this.m_info1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_info1.Location = new System.Drawing.Point(8, 24);
            this.m_info1.Name = "m_info1";
            this.m_info1.Size = new System.Drawing.Size(280, 23);
            this.m_info1.TabIndex = 0;
            // 
            // m_ucProcAngles
            // 
            this.m_ucProcAngles.Location = new System.Drawing.Point(8, 104);
            this.m_ucProcAngles.Name = "m_ucProcAngles";
            this.m_ucProcAngles.RayParams = null;
            this.m_ucProcAngles.ScanFileName = null;
            this.m_ucProcAngles.Size = new System.Drawing.Size(404, 403);
            this.m_ucProcAngles.TabIndex = 24;
            // 
            // ucFilters
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panel1);
            this.Name = "ucFilters";
            this.Padding = new System.Windows.Forms.Padding(0, 8, 0, 8);
            this.Size = new System.Drawing.Size(420, 535);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Both sync methods pass straight to the child, which does all the work on PrefPars.
		/// </summary>
		public void SyncUp(IVParams PrefPars)
		{
			m_ucProcAngles.SyncUp(PrefPars);
		}
		public void SyncDown(IVParams PrefPars)
		{
			m_ucProcAngles.SyncDown(PrefPars);

		}
		public FVV OnApply2D
		{
			get
			{
				return m_OnApply2D;
			}
			set
			{
				m_OnApply2D = value;
			}
		}
		public FVV OnApply3D
		{
			get
			{
				return m_OnApply3D;
			}
			set
			{
				m_OnApply3D = value;
			}
		}
		public FVV OnExport
		{
			get
			{
				return m_OnExport;
			}
			set
			{
				m_OnExport = value;
			}
		}
		private void m_btn2D_Click(object sender, System.EventArgs e)
		{
			if (m_OnApply2D != null)
				m_OnApply2D();
		}

		private void m_btn3D_Click(object sender, System.EventArgs e)
		{
			if (m_OnApply3D != null)
				m_OnApply3D();
		}

		private void m_btnExport_Click(object sender, System.EventArgs e)
		{
			if (m_OnExport != null)
				m_OnExport();
		}

		#region GUI Surface
		/// <summary>
		/// A true value hides the whole ucProcAngles child and leaves only the info box.
		/// </summary>
		public void HideTorsaraHSControls(bool hi)
		{
			m_ucProcAngles.Visible = !hi;
		}
		/// <summary>
		/// Returns the same child instance as the ucProcAngles property.
		/// </summary>
		public ucProcAngles ProcAnglesGB
		{
			get	{return m_ucProcAngles;}
		}
		/// <summary>
		/// The Thread2ThreadCall target. The new text arrives as the first element of the params
		/// array that InvHelper.Call passes on.
		/// </summary>
		private void SetText1(params object [] _vals)
		{
			m_info1.Text = _vals[0].ToString();
		}

		private void SetText2(params object [] _vals)
		{
			m_info2.Text = _vals[0].ToString();
		}

		/// <summary>
		/// Write-only. Off the UI thread, the value is passed through InvHelper.Call to SetText1
		/// and the setter returns at once; on the UI thread, the label is set directly.
		/// </summary>
		public string Info1Text
		{
			set
			{
				if (m_info1.InvokeRequired)
				{
					InvHelper.Call(m_info1,new Thread2ThreadCall(SetText1),value);
					return;
				}
				this.m_info1.Text = value;
			}
		}

		/// <summary>
		/// Same marshalling as Info1Text, for the second label through SetText2.
		/// </summary>
		public string Info2Text
		{
			set
			{
				if (m_info2.InvokeRequired)
				{
					InvHelper.Call(m_info2,new Thread2ThreadCall(SetText2),value);
					return;
				}
				this.m_info2.Text = value;
			}
		}
		#endregion
	}
}
