/*
 * Lets the user manage named user preference sets kept in a UserCfg store. The list box is filled
 * from the store's names when the dialog is built. Create and Delete add or remove a name in both
 * the store and the list. Load passes the stored configuration for the selected name to
 * LoadCfgCall. The owner supplies CreateCfgCall and LoadCfgCall as plain delegate fields. While
 * the dialog is visible, the Create button's enabled state is recomputed on Application.Idle, and
 * that subscription is removed on hide and on Dispose.
 */
namespace RalvivikExpressLite
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class FUserCfg : Form
    {
        private Button m_buttonCreate;
        private Button m_buttonDelete;
        private Button m_buttonExit;
        private Button m_buttonLoad;
        public CreateUserConfiguration CreateCfgCall;
        private IContainer components = null;
        public LoadUserConfiguration LoadCfgCall;
        private ListBox m_listBox;
        private TextBox m_textBox;
        /// <summary>
        /// Set only by the constructor taking a UserCfg; with the parameterless constructor the
        /// list starts empty.
        /// </summary>
        private UserCfg m_cfgs;
        private Label label1;

        /// <summary>
        /// Chains to the parameterless constructor first, so the controls exist before the store's
        /// names are added; Configurations is read at once.
        /// </summary>
        public FUserCfg(UserCfg _cfgs) : this()
        {
            this.m_cfgs = _cfgs;
            foreach (string name in this.m_cfgs.Configurations)
            {
                this.m_listBox.Items.Add(name);
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // While shown, the Create button is re-evaluated each time the message queue empties,
            // so it follows every keystroke; a closed (hidden) dialog is let go by the static event.
            Application.Idle -= IdleHandlerFun;
            if (this.Visible)
                Application.Idle += IdleHandlerFun;
            base.OnVisibleChanged(e);
        }

        private void IdleHandlerFun(object source, EventArgs e)
        {
            // Create is enabled only for a non-empty name that is neither in the store nor already
            // listed (exact, case-sensitive match), so names the user might need to load are never
            // duplicated.
            bool canCreate = (this.m_textBox.Text != "") && !this.m_cfgs.HasCfg(this.m_textBox.Text);
            foreach (object item in this.m_listBox.Items)
            {
                if (item.ToString() == this.m_textBox.Text)
                {
                    canCreate = false;
                    break;
                }
            }
            this.m_buttonCreate.Enabled = canCreate;
        }


        private void m_buttonCreate_Click(object sender, EventArgs e)
        {
            // Without a CreateCfgCall handler, Create does nothing, not even store the name.
            if (this.CreateCfgCall != null)
            {
                // If CreateCfgCall throws, the name stays stored but is not listed.
                this.m_cfgs.AddCfg(this.m_textBox.Text);
                this.CreateCfgCall(this.m_textBox.Text);
                this.m_listBox.Items.Add(this.m_textBox.Text);
            }
        }
        
        private void m_buttonDelete_Click(object sender, EventArgs e)
        {
            // Deleting with nothing selected does nothing.
            if (this.m_listBox.SelectedItem == null)
            {
                return;
            }
            string name = this.m_listBox.SelectedItem.ToString();
            this.m_cfgs.DelCfg(name);
            // Items.Remove drops the first item equal to the name; Create's duplicate check keeps
            // list names unique.
            this.m_listBox.Items.Remove(name);
        }


        private void m_buttonExit_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void m_buttonLoad_Click(object sender, EventArgs e)
        {
            if (this.LoadCfgCall != null)
            {
                string name = "";
                try
                {
                    // With nothing selected this throws, and the user sees the failure message
                    // with an empty name.
                    name = this.m_listBox.SelectedItem.ToString();
                    this.LoadCfgCall(this.m_cfgs.GetCfg(name));
                }
                catch (Exception)
                {
                    MessageBox.Show("Failed to load configuration: " + name);
                    return;
                }
                // Reached only when GetCfg and LoadCfgCall both returned without throwing.
                MessageBox.Show("Configuration: " + name + " loaded");
            }
        }


        private void InitializeComponent()
        {
            this.m_listBox = new ListBox();
            this.m_buttonCreate = new Button();
            this.m_buttonExit = new Button();
            this.m_buttonLoad = new Button();
            this.m_textBox = new TextBox();
            this.label1 = new Label();
            this.m_buttonDelete = new Button();
            base.SuspendLayout();
            this.m_listBox.FormattingEnabled = true;
            this.m_listBox.Location = new Point(1, 2);
            this.m_listBox.Name = "m_listBox";
            this.m_listBox.Size = new Size(0xc3, 108);
            this.m_listBox.TabIndex = 0;
            this.m_buttonCreate.Location = new Point(0xd4, 0x8e);
            this.m_buttonCreate.Name = "m_buttonCreate";
            this.m_buttonCreate.Size = new Size(0x4b, 0x17);
            this.m_buttonCreate.TabIndex = 1;
            this.m_buttonCreate.Text = "Create";
            this.m_buttonCreate.UseVisualStyleBackColor = true;
            this.m_buttonCreate.Click += new EventHandler(this.m_buttonCreate_Click);
            this.m_buttonExit.Location = new Point(0xd6, 0x4a);
            this.m_buttonExit.Name = "m_buttonExit";
            this.m_buttonExit.Size = new Size(0x4b, 0x17);
            this.m_buttonExit.TabIndex = 2;
            this.m_buttonExit.Text = "Exit";
            this.m_buttonExit.UseVisualStyleBackColor = true;
            this.m_buttonExit.Click += new EventHandler(this.m_buttonExit_Click);
            this.m_buttonLoad.Location = new Point(0xd6, 0x2b);
            this.m_buttonLoad.Name = "m_buttonLoad";
            this.m_buttonLoad.Size = new Size(0x4b, 0x17);
            this.m_buttonLoad.TabIndex = 3;
            this.m_buttonLoad.Text = "Load";
            this.m_buttonLoad.UseVisualStyleBackColor = true;
            this.m_buttonLoad.Click += new EventHandler(this.m_buttonLoad_Click);
            this.m_textBox.Location = new Point(1, 0x90);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new Size(0xc3, 20);
            this.m_textBox.TabIndex = 4;
            this.label1.Location = new Point(4, 0x7a);
            this.label1.Name = "label1";
            this.label1.Size = new Size(190, 15);
            this.label1.TabIndex = 5;
            this.label1.Text = "New User Preferences Set";
            this.m_buttonDelete.Location = new Point(0xd6, 12);
            this.m_buttonDelete.Name = "m_buttonDelete";
            this.m_buttonDelete.Size = new Size(0x4b, 0x17);
            this.m_buttonDelete.TabIndex = 6;
            this.m_buttonDelete.Text = "Delete";
            this.m_buttonDelete.UseVisualStyleBackColor = true;
            this.m_buttonDelete.Click += new EventHandler(this.m_buttonDelete_Click);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x12b, 0xb1);
            base.Controls.Add(this.m_buttonDelete);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.m_textBox);
            base.Controls.Add(this.m_buttonLoad);
            base.Controls.Add(this.m_buttonExit);
            base.Controls.Add(this.m_buttonCreate);
            base.Controls.Add(this.m_listBox);
            base.FormBorderStyle = FormBorderStyle.Fixed3D;
            base.Name = "FUserCfg";
            this.Text = "Memorized User Preferences";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing here too lets the static Application.Idle event release the dialog
            // even if it is disposed while still visible.
            Application.Idle -= IdleHandlerFun;
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called by the designer and chained by the UserCfg constructor.
        /// </summary>
        public FUserCfg()
        {
            this.InitializeComponent();
        }
    }
}
