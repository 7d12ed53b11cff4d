/*
 * A user control for choosing a configuration in two steps: a group combo, then a config combo
 * filled with the names of that group's keys, all taken from a ChooseConfigHelper. Init must run
 * before any handler, because every handler and property reads m_cfgh. Picking a config either
 * applies it at once (WithoutApply) or only enables Apply. Applying writes the chosen name to the
 * helper and to the read-only current box, then raises ApplyConfig with the helper's Config. OK
 * applies only when a change is still pending.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using melvania.lib.RSParm;
using melvania.lib.Winc;
using melvania.lib.Layers;
using melvania.lib.Gen;
using melvania.SdkEx.Processing;
namespace melvania.SdkEx.GUI
{
	public class ucChooseConfig : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox m_ComboCfg;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button m_btnApply;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox m_tbCfgCurr;
		private bool    m_without_apply;

		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox m_GroupsCfg;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button m_btnOK;
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private ChooseConfigHelper m_cfgh;
		/// <summary>
		/// Reading compares the current box with the chosen name. Writing only sets the Apply
		/// button's state, so "Changed = Changed" refreshes Apply from that comparison.
		/// </summary>
		public bool Changed
		{
		    get{
                return (m_tbCfgCurr.Text != m_ComboCfg.Text);
            }
		    set{
                m_btnApply.Enabled = value;
            }
		}

		
		public ucChooseConfig()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
		}
        /// <summary>
        /// With this on, each pick in the config combo is applied at once, so the Apply button is
        /// hidden.
        /// </summary>
        public bool WithoutApply
        {
            get{
                return m_without_apply;
            }
            set{
                m_without_apply = value;
                if (m_without_apply){
                    m_btnApply.Visible = false;
                    this.groupBox1.Height = 150;
                }else{
                    m_btnApply.Visible = true;
                   this.groupBox1.Height = 200;
                }
            }
        }
		/// <summary>
		/// cfg is a key that is split into group and name by the helper. If it has no group, the
		/// first group and its first config are used, so Groups() must return at least one entry.
		/// Otherwise the entry matching grp is selected, e.g. groups [A,B,C] with grp B gives i1 =
		/// 1; if nothing matches, index 0 is used.
		/// </summary>
		public void Init(ChooseConfigHelper cfgh,string cfg)
		{
			m_cfgh = cfgh;
			string grp = cfgh.Key2Group(cfg);
			cfg = cfgh.Key2Name(cfg);
			string [] configs = cfgh.KeysForGroup(grp);

			m_cfgh.ConfigName = cfg;
			this.m_GroupsCfg.Items.Clear();
			int i=0;
			int i1= 0;
			string []groups = cfgh.Groups();
			if (grp == null){
				grp = groups[0];
				configs = cfgh.KeysForGroup(grp);
				cfg     = cfgh.Key2Name(configs[0]);
				m_cfgh.ConfigName = cfg;
			}
			foreach (string s in groups)
			{
				if (s == grp)
				{
					i1 = i;
				}
				else
					i++;
				m_GroupsCfg.Items.Add(s);
			}
			m_GroupsCfg.SelectedText="";
			// This raises m_GroupsCfg_SelectedIndexChanged, which refills m_ComboCfg with index 0.
			// The loop below then clears the combo and fills it again, so the wanted name is
			// selected at the end.
			m_GroupsCfg.SelectedIndex =i1;

			this.m_ComboCfg.Items.Clear();
			i=0;
			i1= 0;
			string name;
			foreach (string s in configs)
			{
				name = cfgh.Key2Name(s);
				if (name == cfg)
				{
					i1 = i;
				}
				else
					i++;
				m_ComboCfg.Items.Add(name);
			}
			m_ComboCfg.SelectedText="";
			m_ComboCfg.SelectedIndex =i1;

			// This is set last so that Changed reads false right after Init.
			this.m_tbCfgCurr.Text = cfg;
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.button2 = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.m_GroupsCfg = new System.Windows.Forms.ComboBox();
            this.m_tbCfgCurr = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_btnApply = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_ComboCfg = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.m_btnOK);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.m_GroupsCfg);
            this.groupBox1.Controls.Add(this.m_tbCfgCurr);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.m_btnApply);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.m_ComboCfg);
            this.groupBox1.Location = new System.Drawing.Point(8, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(361, 202);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Choose Configuration";
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(129, 162);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(97, 25);
            this.button2.TabIndex = 10;
            this.button2.Text = "Cancel";
            // 
            // m_btnOK
            // 
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(11, 162);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(97, 25);
            this.m_btnOK.TabIndex = 9;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 19);
            this.label3.TabIndex = 8;
            this.label3.Text = "Groups:";
            // 
            // m_GroupsCfg
            // 
            this.m_GroupsCfg.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_GroupsCfg.Location = new System.Drawing.Point(143, 67);
            this.m_GroupsCfg.Name = "m_GroupsCfg";
            this.m_GroupsCfg.Size = new System.Drawing.Size(212, 21);
            this.m_GroupsCfg.TabIndex = 7;
            this.m_GroupsCfg.SelectedIndexChanged += new System.EventHandler(this.m_GroupsCfg_SelectedIndexChanged);
            // 
            // m_tbCfgCurr
            // 
            this.m_tbCfgCurr.Location = new System.Drawing.Point(143, 24);
            this.m_tbCfgCurr.Name = "m_tbCfgCurr";
            this.m_tbCfgCurr.ReadOnly = true;
            this.m_tbCfgCurr.Size = new System.Drawing.Size(212, 20);
            this.m_tbCfgCurr.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 116);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 19);
            this.label2.TabIndex = 4;
            this.label2.Text = "Configs:";
            // 
            // m_btnApply
            // 
            this.m_btnApply.Enabled = false;
            this.m_btnApply.Location = new System.Drawing.Point(247, 162);
            this.m_btnApply.Name = "m_btnApply";
            this.m_btnApply.Size = new System.Drawing.Size(97, 25);
            this.m_btnApply.TabIndex = 3;
            this.m_btnApply.Text = "Apply";
            this.m_btnApply.Click += new System.EventHandler(this.m_btnApply_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(129, 40);
            this.label1.TabIndex = 2;
            this.label1.Text = "Current Configuration:";
            // 
            // m_ComboCfg
            // 
            this.m_ComboCfg.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ComboCfg.Location = new System.Drawing.Point(143, 113);
            this.m_ComboCfg.Name = "m_ComboCfg";
            this.m_ComboCfg.Size = new System.Drawing.Size(212, 21);
            this.m_ComboCfg.TabIndex = 0;
            this.m_ComboCfg.SelectedIndexChanged += new System.EventHandler(this.m_ComboCfg_SelectedIndexChanged);
            // 
            // ucChooseConfig
            // 
            this.Controls.Add(this.groupBox1);
            this.Name = "ucChooseConfig";
            this.Size = new System.Drawing.Size(372, 213);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The event also fires when Init or a group change sets SelectedIndex, so with
		/// WithoutApply a config becomes current without a click.
		/// </summary>
		private void m_ComboCfg_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		    if (m_without_apply)
		        SyncDown();
		    Changed = Changed;
		}
		public void SyncDown()
		{
		    m_cfgh.ConfigName = m_ComboCfg.Text;
		    m_tbCfgCurr.Text = m_ComboCfg.Text;
		}
		public void SyncDown(IVParams PrefPars,IVParams ScanPars)
		{
		}
		/// <summary>
		/// Selects the helper's current Config again in the combo and applies it, which raises
		/// ApplyConfig.
		/// </summary>
		public void ResetToHelper()
		{
		    this.m_ComboCfg.Text = m_cfgh.Config;
		    m_btnApply_Click(null,null);
		}
		/// <summary>
		/// This is called with null arguments by OK, ResetToHelper and the Config setter. SyncDown
		/// must come before the event, so that handlers read the new Config from the helper.
		/// </summary>
		private void m_btnApply_Click(object sender, System.EventArgs e)
		{
			SyncDown();

			if (ApplyConfig != null)
				ApplyConfig(Config);
			Changed = Changed;
		}
		
		public string Config
		{
			get
			{
				return m_cfgh.Config;
			}
			set
			{
				m_ComboCfg.Text =  value;
				m_btnApply_Click(null,null);
			}
		}
		public string ConfigName
		{
			get
			{
				return m_cfgh.ConfigName;
			}
		}
		public ChooseConfigHelper ConfigHelper
		{
			get
			{
				return m_cfgh;
			}
		}
		public event ApplyConfig ApplyConfig;

		/// <summary>
		/// A combo with one entry or none is disabled, because there is nothing else to pick.
		/// </summary>
		private void ChkEnabled()
		{
				if (m_ComboCfg.Items.Count <= 1)
					m_ComboCfg.Enabled = false;
				else
					m_ComboCfg.Enabled = true;
		}

		private void m_GroupsCfg_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string grp = m_GroupsCfg.Text;
			string [] configs = m_cfgh.KeysForGroup(grp);
			this.m_ComboCfg.Items.Clear();

			string name;
			foreach (string s in configs)
			{
				name = m_cfgh.Key2Name(s);
				m_ComboCfg.Items.Add(name);
			}
			// This assumes the group has at least one key. The change of index runs the config
			// handler.
			m_ComboCfg.SelectedIndex = 0;
			ChkEnabled();
			Changed = Changed;

		}

		/// <summary>
		/// The button's DialogResult is OK, so the hosting form closes after this. Any change still
		/// pending is applied first. Cancel applies nothing.
		/// </summary>
		private void m_btnOK_Click(object sender, System.EventArgs e)
		{
		    if (Changed)
		        m_btnApply_Click(null,null);
		}

	}
}
