/*
 * A form that shows an image zoomed into a picture box, with a Close button. Methods called from
 * worker threads are marshalled to the UI thread with Invoke. _lock serializes the refresh, the
 * close click and Dispose, so a refresh never uses the picture box after either of the other two
 * has cleared it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalvivikExpressLite
{
    public class ShowBmp : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_btnClose;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// Guards pictureBox1, which both the close handler and Dispose set to null.
        /// </summary>
        private object _lock = new object();
        public ShowBmp()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Reads and writes the picture box image directly, without taking the lock and without
        /// Invoke.
        /// </summary>
        public Image Picture
        {
            get 
            {
                return this.pictureBox1.Image;
            }
            set
            {
                this.pictureBox1.Image = value;
            }
        }

        public void PRefresh()
        {
            // Refresh must run on the UI thread. From a worker thread the whole call is marshalled
            // with Invoke before the lock is taken, and Invoke waits until the refresh completes.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(this.PRefresh));
                return;
            }

            lock (_lock)
            {
                // Both the close click and Dispose null this field, so a refresh that arrives
                // after closing returns without touching the control.
                if (this.pictureBox1 == null || this.pictureBox1.IsDisposed)
                    return;

                this.pictureBox1.Refresh();
            }
        }

        private void m_btnClose_Click(object sender, EventArgs e)
        {
            lock (_lock)
            {
                // The field is cleared under the lock before closing, so a PRefresh waiting on the
                // lock finds null and skips the refresh.
                this.pictureBox1 = null;
                this.Close();
            }
        }

        private void InitializeComponent()
        {
            this.m_btnClose = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_btnClose
            // 
            this.m_btnClose.Location = new System.Drawing.Point(338, 309);
            this.m_btnClose.Name = "m_btnClose";
            this.m_btnClose.Size = new System.Drawing.Size(75, 23);
            this.m_btnClose.TabIndex = 0;
            this.m_btnClose.Text = "Close";
            this.m_btnClose.UseVisualStyleBackColor = true;
            this.m_btnClose.Click += new System.EventHandler(this.m_btnClose_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(750, 300);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // ShowBmp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(757, 339);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_btnClose);
            this.Name = "ShowBmp";
            this.Text = "Scanning...";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
                this.pictureBox1 = null;
            }
        }

        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has set the title.
        /// </summary>
        internal void SetText(string txt)
        {
            if (this.InvokeRequired)
                this.Invoke(new Action<String>(_SetText), txt);
            else
                _SetText(txt);
        }

        private void _SetText(string txt)
        {
            this.Text = txt;
        }

        /// <summary>
        /// Calls Close directly rather than the button handler, so pictureBox1 stays assigned until
        /// Dispose clears it.
        /// </summary>
        internal void DoClose()
        {
            if (this.InvokeRequired)
                this.Invoke(new Action(this.Close));
            else
                this.Close();
        }
    }
}
