/*
 * A dialog that edits the distance units and nominal distance held in an IVParams tree. Init
 * builds a new root holding the Log and SpPreferences sections taken from the given tree. All
 * reads and writes in the form then go through that root. Units are stored as "inches" or "mm"
 * under Log/DistanceUnits, and the distance as a double under SpPreferences/CentralDistance. OK
 * writes both values and passes the root to outParams.Update.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IParams2=melvania.lib.RSParm.IParams;

namespace melvania.SdkEx.GUI
{
	/// <summary>
	/// Summary description for UnitsForm.
	/// </summary>
	public class UnitsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton mb_English;
		private System.Windows.Forms.RadioButton mb_Metric;
		private System.Windows.Forms.Button mb_OK;
		private System.Windows.Forms.Button mb_Cancel;
		private System.Windows.Forms.GroupBox mg_CentralDistance;
		private System.Windows.Forms.TextBox mb_centralDistance;
		/// <summary>
		/// Tree given to Init; it receives the edited sections through Update when OK is clicked.
		/// </summary>
		public melvania.lib.RSParm.IVParams outParams;
		/// <summary>
		/// Root built in Init that holds only the Log and SpPreferences sections.
		/// </summary>
		private melvania.lib.RSParm.IVParams m_spParams;
		private System.ComponentModel.Container components = null;

		public UnitsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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

		public void Init(melvania.lib.RSParm.IVParams sp)
		{
			outParams = sp;
			
			melvania.lib.RSParm.IVParams acceptedMembersParams = new melvania.lib.RSParm.RootVParams();
			acceptedMembersParams.NAdd("Log", sp.GetSection("Log"));
			acceptedMembersParams.NAdd("SpPreferences", sp.GetSection("SpPreferences"));

			m_spParams = acceptedMembersParams;

			// Any stored value other than "inches" selects Metric.
			if ("inches".Equals(m_spParams["Log/DistanceUnits"]))
				mb_English.Checked = true;
			else
				mb_Metric.Checked = true; 
			
			ShowCDist();
		}

		public melvania.lib.RSParm.IVParams MParams
		{
			get { return m_spParams; }
		}
		

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.mb_English = new System.Windows.Forms.RadioButton();
			this.mb_Metric = new System.Windows.Forms.RadioButton();
			this.mb_OK = new System.Windows.Forms.Button();
			this.mb_Cancel = new System.Windows.Forms.Button();
			this.mg_CentralDistance = new System.Windows.Forms.GroupBox();
			this.mb_centralDistance = new System.Windows.Forms.TextBox();
			this.groupBox2.SuspendLayout();
			this.mg_CentralDistance.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.mb_English);
			this.groupBox2.Controls.Add(this.mb_Metric);
			this.groupBox2.Location = new System.Drawing.Point(24, 16);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(224, 112);
			this.groupBox2.TabIndex = 8;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Units:";
			// 
			// mb_English
			// 
			this.mb_English.Checked = true;
			this.mb_English.Location = new System.Drawing.Point(32, 24);
			this.mb_English.Name = "mb_English";
			this.mb_English.Size = new System.Drawing.Size(119, 32);
			this.mb_English.TabIndex = 1;
			this.mb_English.TabStop = true;
			this.mb_English.Text = "English";
			this.mb_English.CheckedChanged += new System.EventHandler(this.mb_English_CheckedChanged);
			// 
			// mb_Metric
			// 
			this.mb_Metric.Location = new System.Drawing.Point(32, 72);
			this.mb_Metric.Name = "mb_Metric";
			this.mb_Metric.Size = new System.Drawing.Size(119, 24);
			this.mb_Metric.TabIndex = 0;
			this.mb_Metric.Text = "Metric";
			this.mb_Metric.CheckedChanged += new System.EventHandler(this.mb_Metric_CheckedChanged);
			// 
			// mb_OK
			// 
			this.mb_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mb_OK.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.mb_OK.Location = new System.Drawing.Point(119, 152);
			this.mb_OK.Name = "mb_OK";
			this.mb_OK.TabIndex = 9;
			this.mb_OK.Text = "OK";
			this.mb_OK.Click += new System.EventHandler(this.mb_OK_Click);
			// 
			// mb_Cancel
			// 
			this.mb_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mb_Cancel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.mb_Cancel.Location = new System.Drawing.Point(239, 152);
			this.mb_Cancel.Name = "mb_Cancel";
			this.mb_Cancel.TabIndex = 10;
			this.mb_Cancel.Text = "Cancel";
			// 
			// mg_CentralDistance
			// 
			this.mg_CentralDistance.Controls.Add(this.mb_centralDistance);
			this.mg_CentralDistance.Location = new System.Drawing.Point(264, 16);
			this.mg_CentralDistance.Name = "mg_CentralDistance";
			this.mg_CentralDistance.Size = new System.Drawing.Size(144, 56);
			this.mg_CentralDistance.TabIndex = 11;
			this.mg_CentralDistance.TabStop = false;
			this.mg_CentralDistance.Text = "Nominal Distance";
			// 
			// mb_centralDistance
			// 
			this.mb_centralDistance.Location = new System.Drawing.Point(16, 24);
			this.mb_centralDistance.Name = "mb_centralDistance";
			this.mb_centralDistance.ReadOnly = true;
			this.mb_centralDistance.TabIndex = 1;
			this.mb_centralDistance.Text = "";
			this.mb_centralDistance.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mb_centralDistance_KeyDown);
			this.mb_centralDistance.TextChanged += new System.EventHandler(this.mb_centralDistance_TextChanged);
			// 
			// UnitsForm
			// 
			this.AcceptButton = this.mb_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.mb_Cancel;
			this.ClientSize = new System.Drawing.Size(432, 198);
			this.Controls.Add(this.mg_CentralDistance);
			this.Controls.Add(this.mb_Cancel);
			this.Controls.Add(this.mb_OK);
			this.Controls.Add(this.groupBox2);
			this.Name = "UnitsForm";
			this.Text = "UnitsForm";
			this.groupBox2.ResumeLayout(false);
			this.mg_CentralDistance.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Reads the stored units, not the radio buttons, so SetCDist and ShowCDist convert using
		/// whatever the tree currently holds.
		/// </summary>
		private bool IsEnglish
		{
			get
			{
				return ((string)m_spParams["Log/DistanceUnits"] == "inches");
			}
		}

		/// <summary>
		/// Units are written before SetCDist so the typed number is converted in the units shown on
		/// the radio buttons.
		/// </summary>
		private void mb_OK_Click(object sender, System.EventArgs e)
		{
			bool isEnglish = mb_English.Checked;


			m_spParams["Log/DistanceUnits"] = isEnglish ? "inches" :"mm";
			SetCDist(mb_centralDistance.Text);

			outParams.Update(m_spParams, false);
		}

		/// <summary>
		/// Stores the distance as a double: "10" under English becomes 3048, and "2.5" under Metric
		/// becomes 2500. A parse failure reports error 8 and returns false, leaving the stored
		/// value unchanged.
		/// </summary>
		public bool SetCDist(string strV)
		{
			double cd = 0;
			try
			{
				cd = norlania.lib.math.InvDouble.Parse(strV);
			}
			catch (Exception ex)
			{
				melvania.SdkEx.Processing.MsgErr.Err(8, "Can't parse " + strV + " as distance;\n" + ex.Message);
				return false;
			}
			
			if (IsEnglish)
			   m_spParams["SpPreferences/CentralDistance"] = cd*304.8;
			else
			   m_spParams["SpPreferences/CentralDistance"] = cd*1000;

			return true;
		}

		/// <summary>
		/// Set while UpdateView checks radio buttons, so the unit handlers return early instead of
		/// writing back and calling UpdateView again.
		/// </summary>
		bool inChange = false;

  
		public void UpdateView()
		{
			inChange = true;
			try
			{
				if ((string)m_spParams["Log/DistanceUnits"] == "inches")
				{
					mb_English.Checked = true;
				}
				else
				{
					mb_Metric.Checked = true;
				}

				ShowCDist();
			}
			finally
			{
				inChange = false;
			}
		}


		/// <summary>
		/// Switching units leaves the stored distance alone and only reformats it; 3048 changes
		/// from "10.00" feet to "3.05".
		/// </summary>
		private void mb_English_CheckedChanged(object sender, System.EventArgs e)
		{
			if (inChange)
				return;
			m_spParams["Log/DistanceUnits"] = "inches";
			UpdateView();

		}

		private void mb_Metric_CheckedChanged(object sender, System.EventArgs e)
		{
			if (inChange)
				return;
			m_spParams["Log/DistanceUnits"] = "mm";
			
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


		public void ShowCDist()
		{
            // The cast expects the entry to hold a boxed double, which is what SetCDist writes.
            double d = (double)m_spParams["SpPreferences/CentralDistance"];
            
			if (IsEnglish)
			{
				mg_CentralDistance.Text = "Nominal Distance (feet)";

				mb_centralDistance.Text = (d / 304.8).ToString("f2");
			}
			else
			{
				mg_CentralDistance.Text = "Nominal Distance (m)";
				mb_centralDistance.Text = (d / 1000).ToString("f2");
			}
		}

		private void mb_centralDistance_TextChanged(object sender, System.EventArgs e)
		{
		}
	}
}
