/*
 * A dialog that lists the names held in a UserCfg store and lets the user load, create or delete
 * one. The constructor that takes the store fills the list box from its Configurations and hooks
 * an Application.Idle handler, and Dispose unhooks it. That idle handler recomputes which buttons
 * are enabled after each idle pass. Load and Create hand the work to the owner through the
 * LoadCfgCall and CreateCfgCall delegates and do nothing while those are unset. Delete edits the
 * store and the list directly. The parameterless constructor only builds the controls, so m_cfgs
 * stays null and no idle handler is hooked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace QuabeVel
{
    public class FUserCfg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox m_listBox;
        private System.Windows.Forms.Button m_buttonCreate;
        private System.Windows.Forms.Button m_buttonExit;
        private System.Windows.Forms.Button m_buttonLoad;
        private System.Windows.Forms.TextBox m_textBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button m_buttonDelete;

        private UserCfg m_cfgs = null;
        public LoadUserConfiguration LoadCfgCall = null;
        public CreateUserConfiguration CreateCfgCall = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Application.Idle is an application-wide event that holds a reference to this
                // form, so without this removal it would keep calling IdleHandlerFun after the
                // form's controls are disposed.
                Application.Idle -= new EventHandler(this.IdleHandlerFun);
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.m_listBox = new System.Windows.Forms.ListBox();
            this.m_buttonCreate = new System.Windows.Forms.Button();
            this.m_buttonExit = new System.Windows.Forms.Button();
            this.m_buttonLoad = new System.Windows.Forms.Button();
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_buttonDelete = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_listBox
            // 
            this.m_listBox.FormattingEnabled = true;
            this.m_listBox.ItemHeight = 25;
            this.m_listBox.Location = new System.Drawing.Point(2, 9);
            this.m_listBox.Name = "m_listBox";
            this.m_listBox.Size = new System.Drawing.Size(290, 154);
            this.m_listBox.TabIndex = 0;
            // 
            // m_buttonCreate
            // 
            this.m_buttonCreate.Location = new System.Drawing.Point(330, 88);
            this.m_buttonCreate.Name = "m_buttonCreate";
            this.m_buttonCreate.Size = new System.Drawing.Size(103, 41);
            this.m_buttonCreate.TabIndex = 1;
            this.m_buttonCreate.Text = "Create";
            this.m_buttonCreate.UseVisualStyleBackColor = true;
            this.m_buttonCreate.Click += new System.EventHandler(this.m_buttonCreate_Click);
            // 
            // m_buttonExit
            // 
            this.m_buttonExit.Location = new System.Drawing.Point(315, 187);
            this.m_buttonExit.Name = "m_buttonExit";
            this.m_buttonExit.Size = new System.Drawing.Size(100, 37);
            this.m_buttonExit.TabIndex = 2;
            this.m_buttonExit.Text = "Exit";
            this.m_buttonExit.UseVisualStyleBackColor = true;
            this.m_buttonExit.Click += new System.EventHandler(this.m_buttonExit_Click);
            // 
            // m_buttonLoad
            // 
            this.m_buttonLoad.Location = new System.Drawing.Point(21, 187);
            this.m_buttonLoad.Name = "m_buttonLoad";
            this.m_buttonLoad.Size = new System.Drawing.Size(100, 37);
            this.m_buttonLoad.TabIndex = 3;
            this.m_buttonLoad.Text = "Load";
            this.m_buttonLoad.UseVisualStyleBackColor = true;
            this.m_buttonLoad.Click += new System.EventHandler(this.m_buttonLoad_Click);
            // 
            // m_textBox
            // 
            this.m_textBox.Location = new System.Drawing.Point(298, 37);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new System.Drawing.Size(177, 33);
            this.m_textBox.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(315, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(150, 25);
            this.label1.TabIndex = 5;
            this.label1.Text = "New cfg name";
            // 
            // m_buttonDelete
            // 
            this.m_buttonDelete.Location = new System.Drawing.Point(140, 187);
            this.m_buttonDelete.Name = "m_buttonDelete";
            this.m_buttonDelete.Size = new System.Drawing.Size(100, 37);
            this.m_buttonDelete.TabIndex = 6;
            this.m_buttonDelete.Text = "Delete";
            this.m_buttonDelete.UseVisualStyleBackColor = true;
            this.m_buttonDelete.Click += new System.EventHandler(this.m_buttonDelete_Click);
            // 
            // FUserCfg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(487, 267);
            this.Controls.Add(this.m_buttonDelete);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_textBox);
            this.Controls.Add(this.m_buttonLoad);
            this.Controls.Add(this.m_buttonExit);
            this.Controls.Add(this.m_buttonCreate);
            this.Controls.Add(this.m_listBox);
            this.Font = new System.Drawing.Font("Arial", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "FUserCfg";
            this.Text = "Memorized User Preferences";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion





        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_cfgs"></param>
        public FUserCfg(UserCfg _cfgs)
            : this()
        {
            m_cfgs = _cfgs;
            foreach (string name in m_cfgs.Configurations)
            {
                m_listBox.Items.Add(name);
            }
            // Hooked only here, so the button states are kept up to date only when a store was
            // supplied.
            Application.Idle += new EventHandler(this.IdleHandlerFun);

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FUserCfg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }



        private void m_buttonLoad_Click(object sender, System.EventArgs e)
        {
            if (LoadCfgCall != null)
            {
                string name = "";
                try
                {
                    // SelectedItem is null when nothing is selected, and the exception that
                    // follows lands in the catch below with an empty name. Failures from GetCfg or
                    // from the delegate land there too, and in every such case the success message
                    // is skipped.
                    name = m_listBox.SelectedItem.ToString();
                    LoadCfgCall(m_cfgs.GetCfg(name));
                }
                catch
                {
                    MessageBox.Show("Failed to load configuration: " + name);
                    return;
                }
                MessageBox.Show("Configuration: " + name + " loaded");
            }
        }

        private void m_buttonExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void m_buttonCreate_Click(object sender, System.EventArgs e)
        {

            if (CreateCfgCall != null)
            {
                // The name goes to the store first, then to the owner, then to the list. The idle
                // handler keeps Create disabled for empty or already-known names, so this button
                // does not add duplicates.
                m_cfgs.AddCfg(m_textBox.Text);
                CreateCfgCall(m_textBox.Text);
                m_listBox.Items.Add(m_textBox.Text);
            }
        }

        private void m_buttonDelete_Click(object sender, System.EventArgs e)
        {
            // There is no null check here, because this relies on the idle handler keeping Delete
            // disabled while nothing is selected.
            string name = m_listBox.SelectedItem.ToString();
            m_cfgs.DelCfg(name);
            m_listBox.Items.Remove(name);
        }
        private void IdleHandlerFun(Object source, EventArgs e)
        {

            bool buttonCreate = true;
            // Create stays enabled only for non-empty text that the store does not report and that
            // no list entry matches exactly. For example, with "Day" in the list, typing "Day"
            // disables Create.
            if (m_textBox.Text == "" || m_cfgs.HasCfg(m_textBox.Text))
            {
                buttonCreate = false;
            }

            foreach (object o in m_listBox.Items)
            {
                if (o.ToString() == m_textBox.Text)
                {
                    buttonCreate = false;
                    break;
                }
            }


            m_buttonCreate.Enabled = buttonCreate;
            // Delete and Load share one enabled state: both need a selected entry.
            m_buttonDelete.Enabled = m_buttonLoad.Enabled = (m_listBox.SelectedItem != null);

        }
    }
}
