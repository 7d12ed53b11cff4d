namespace norlania.valsato.gui
{
    partial class SSIDEditor
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btOk = new System.Windows.Forms.Button();
            this.btAdd = new System.Windows.Forms.Button();
            this.btDel = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.cbReconnect = new System.Windows.Forms.CheckBox();
            this.cbDisconnect = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbPing = new System.Windows.Forms.CheckBox();
            this.cbOAD = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btAddAuto = new System.Windows.Forms.Button();
            this.lbAvailable = new System.Windows.Forms.ListBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lbPrefix = new System.Windows.Forms.ListBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.lbChkAuto = new System.Windows.Forms.CheckedListBox();
            this.btAddNewAuto = new System.Windows.Forms.Button();
            this.btDelAuto = new System.Windows.Forms.Button();
            this.btApply = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // btOk
            // 
            this.btOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btOk.Location = new System.Drawing.Point(373, 338);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(93, 33);
            this.btOk.TabIndex = 1;
            this.btOk.Text = "Ok";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btAdd
            // 
            this.btAdd.Location = new System.Drawing.Point(10, 211);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(75, 23);
            this.btAdd.TabIndex = 3;
            this.btAdd.Text = "Add";
            this.btAdd.UseVisualStyleBackColor = true;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // btDel
            // 
            this.btDel.Location = new System.Drawing.Point(91, 211);
            this.btDel.Name = "btDel";
            this.btDel.Size = new System.Drawing.Size(75, 23);
            this.btDel.TabIndex = 4;
            this.btDel.Text = "Del";
            this.btDel.UseVisualStyleBackColor = true;
            this.btDel.Click += new System.EventHandler(this.btDel_Click);
            // 
            // btCancel
            // 
            this.btCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btCancel.Location = new System.Drawing.Point(483, 338);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 33);
            this.btCancel.TabIndex = 6;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // cbReconnect
            // 
            this.cbReconnect.AutoSize = true;
            this.cbReconnect.Location = new System.Drawing.Point(6, 19);
            this.cbReconnect.Name = "cbReconnect";
            this.cbReconnect.Size = new System.Drawing.Size(202, 17);
            this.cbReconnect.TabIndex = 8;
            this.cbReconnect.Text = "Reconnect on No Server Connection";
            this.cbReconnect.UseVisualStyleBackColor = true;
            // 
            // cbDisconnect
            // 
            this.cbDisconnect.AutoSize = true;
            this.cbDisconnect.Location = new System.Drawing.Point(6, 42);
            this.cbDisconnect.Name = "cbDisconnect";
            this.cbDisconnect.Size = new System.Drawing.Size(201, 17);
            this.cbDisconnect.TabIndex = 9;
            this.cbDisconnect.Text = "Disconnect currently connected WiFi";
            this.cbDisconnect.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbPing);
            this.groupBox1.Controls.Add(this.cbOAD);
            this.groupBox1.Controls.Add(this.cbDisconnect);
            this.groupBox1.Controls.Add(this.cbReconnect);
            this.groupBox1.Location = new System.Drawing.Point(20, 267);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(343, 110);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Options";
            // 
            // cbPing
            // 
            this.cbPing.AutoSize = true;
            this.cbPing.Location = new System.Drawing.Point(6, 87);
            this.cbPing.Name = "cbPing";
            this.cbPing.Size = new System.Drawing.Size(150, 17);
            this.cbPing.TabIndex = 11;
            this.cbPing.Text = "Check connection by ping";
            this.cbPing.UseVisualStyleBackColor = true;
            // 
            // cbOAD
            // 
            this.cbOAD.AutoSize = true;
            this.cbOAD.Location = new System.Drawing.Point(6, 65);
            this.cbOAD.Name = "cbOAD";
            this.cbOAD.Size = new System.Drawing.Size(239, 17);
            this.cbOAD.TabIndex = 10;
            this.cbOAD.Text = "Open Autoconnect dialog on application start";
            this.cbOAD.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btAddAuto);
            this.groupBox2.Controls.Add(this.lbAvailable);
            this.groupBox2.Location = new System.Drawing.Point(402, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(174, 246);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "WiFi Visible";
            // 
            // btAddAuto
            // 
            this.btAddAuto.Location = new System.Drawing.Point(21, 212);
            this.btAddAuto.Name = "btAddAuto";
            this.btAddAuto.Size = new System.Drawing.Size(135, 23);
            this.btAddAuto.TabIndex = 11;
            this.btAddAuto.Text = "Add to Autoconnect";
            this.btAddAuto.UseVisualStyleBackColor = true;
            this.btAddAuto.Click += new System.EventHandler(this.btAddAuto_Click);
            // 
            // lbAvailable
            // 
            this.lbAvailable.FormattingEnabled = true;
            this.lbAvailable.Location = new System.Drawing.Point(6, 20);
            this.lbAvailable.Name = "lbAvailable";
            this.lbAvailable.Size = new System.Drawing.Size(165, 186);
            this.lbAvailable.TabIndex = 7;
            this.lbAvailable.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbAvailable_MouseDoubleClick);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lbPrefix);
            this.groupBox3.Controls.Add(this.btAdd);
            this.groupBox3.Controls.Add(this.btDel);
            this.groupBox3.Location = new System.Drawing.Point(20, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(183, 246);
            this.groupBox3.TabIndex = 13;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Prefixed SSIDs";
            // 
            // lbPrefix
            // 
            this.lbPrefix.FormattingEnabled = true;
            this.lbPrefix.Location = new System.Drawing.Point(6, 19);
            this.lbPrefix.Name = "lbPrefix";
            this.lbPrefix.Size = new System.Drawing.Size(171, 186);
            this.lbPrefix.TabIndex = 0;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.lbChkAuto);
            this.groupBox4.Controls.Add(this.btAddNewAuto);
            this.groupBox4.Controls.Add(this.btDelAuto);
            this.groupBox4.Location = new System.Drawing.Point(209, 12);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(184, 246);
            this.groupBox4.TabIndex = 14;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "SSID to Autoconnect";
            // 
            // lbChkAuto
            // 
            this.lbChkAuto.FormattingEnabled = true;
            this.lbChkAuto.Location = new System.Drawing.Point(6, 22);
            this.lbChkAuto.Name = "lbChkAuto";
            this.lbChkAuto.Size = new System.Drawing.Size(171, 184);
            this.lbChkAuto.TabIndex = 5;
            // 
            // btAddNewAuto
            // 
            this.btAddNewAuto.Location = new System.Drawing.Point(10, 211);
            this.btAddNewAuto.Name = "btAddNewAuto";
            this.btAddNewAuto.Size = new System.Drawing.Size(75, 23);
            this.btAddNewAuto.TabIndex = 3;
            this.btAddNewAuto.Text = "Add";
            this.btAddNewAuto.UseVisualStyleBackColor = true;
            this.btAddNewAuto.Click += new System.EventHandler(this.btAddNewAuto_Click);
            // 
            // btDelAuto
            // 
            this.btDelAuto.Location = new System.Drawing.Point(91, 211);
            this.btDelAuto.Name = "btDelAuto";
            this.btDelAuto.Size = new System.Drawing.Size(75, 23);
            this.btDelAuto.TabIndex = 4;
            this.btDelAuto.Text = "Del";
            this.btDelAuto.UseVisualStyleBackColor = true;
            this.btDelAuto.Click += new System.EventHandler(this.btDelAuto_Click);
            // 
            // btApply
            // 
            this.btApply.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btApply.Location = new System.Drawing.Point(423, 277);
            this.btApply.Name = "btApply";
            this.btApply.Size = new System.Drawing.Size(93, 33);
            this.btApply.TabIndex = 15;
            this.btApply.Text = "Apply";
            this.btApply.UseVisualStyleBackColor = true;
            this.btApply.Click += new System.EventHandler(this.btApply_Click);
            // 
            // SSIDEditor
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(586, 403);
            this.ControlBox = false;
            this.Controls.Add(this.btApply);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SSIDEditor";
            this.Text = "Edit SSID list, check SSID to autoconnect...";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SSIDEditor_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btAdd;
        private System.Windows.Forms.Button btDel;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.CheckBox cbReconnect;
        private System.Windows.Forms.CheckBox cbDisconnect;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox cbOAD;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btAddAuto;
        private System.Windows.Forms.ListBox lbAvailable;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ListBox lbPrefix;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.CheckedListBox lbChkAuto;
        private System.Windows.Forms.Button btAddNewAuto;
        private System.Windows.Forms.Button btDelAuto;
        private System.Windows.Forms.CheckBox cbPing;
        private System.Windows.Forms.Button btApply;
    }
}
