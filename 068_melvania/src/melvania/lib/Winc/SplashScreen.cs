/*
 * Shows a splash form with a progress bar on its own STA thread and closes it from the calling
 * thread. ShowSplashScreen starts that thread, whose ShowForm builds the form, loads the previous
 * run's duration from the registry and runs a message loop. A 50 ms timer then turns elapsed time
 * against that duration into a percentage and a seconds countdown. SetStatus writes a shared
 * static string that the timer copies into the status label. CloseForm saves this run's elapsed
 * time for the next launch and closes the form on its own thread; state is kept in static fields,
 * and ShowSplashScreen starts a new form only while none is stored.
 */
namespace melvania.lib.Winc
{
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;

    public class SplashScreen : Form
    {
        private const int TIMER_INTERVAL = 50;
        private const string TOTAL_TIME = "Time";
        private System.DateTime m_dtStart;
        private Label m_lblStatus;
        private Label m_lblTime;
        private System.Windows.Forms.Timer m_timer;
        /// <summary>
        /// Set on the splash thread by ShowForm and cleared by CloseForm; other threads reach the
        /// form through it.
        /// </summary>
        private static SplashScreen m_frmSplash = null;
        private static Thread m_Thread = null;
        private static string m_sStatus;

        private IContainer components;
        private Label m_labInfo;
        private ProgressBar m_progressBar;
        
        /// <summary>
        /// Expected load duration in milliseconds: first set from the caller's _time, then replaced
        /// by the value ReadTime parses; the timer measures progress against it.
        /// </summary>
        private static int m_LastTime = 2;
        private string REGKEY = "";
        private static string ms_text = "";
        private Form m_f;

        protected SplashScreen()
        {
            this.InitializeComponent();
        }

        protected SplashScreen(string KEY, string _text)
        {
            this.REGKEY = KEY;
            this.m_dtStart = System.DateTime.Now;
            this.InitializeComponent();
            this.m_labInfo.Text = _text;
            this.m_timer.Interval = 50;
            this.m_timer.Start();
        }

        public static void CloseForm()
        {
            Thread splashThread = m_Thread;
            // Polls until the splash thread has created the form's handle, because Invoke below
            // needs one; if that thread has already ended, the loop stops and a null form is
            // skipped.
            while (splashThread != null && splashThread.IsAlive && (m_frmSplash == null || !m_frmSplash.IsHandleCreated))
            {
                Thread.Sleep(TIMER_INTERVAL);
            }

            if (m_frmSplash != null)
            {
                // Saves the elapsed time before closing, so the next launch estimates its progress
                // from this run.
                m_frmSplash.StoreTime();
                m_Thread = null;
                m_sStatus = "";
                // Close has to run on the splash thread that owns the form; closing it ends
                // Application.Run there.
                m_frmSplash.Invoke(new MethodInvoker(m_frmSplash.Close));
                m_frmSplash = null;
            }
        }

        private int ElapsedMilliSeconds()
        {
            return (int)(System.DateTime.Now - this.m_dtStart).TotalMilliseconds;
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            this.m_lblStatus.Text = m_sStatus;
            int num = this.ElapsedMilliSeconds();
            // num2 holds the remaining milliseconds and num3 the percentage; for example,
            // m_LastTime 4000 with 1000 ms elapsed gives 3000 ms left, 25 percent and 3 seconds.
            int num2 = m_LastTime - num;
            int num3 = 100;
            if (num2 >= 0)
            {
                num3 = (int)((num * 100.0) / ((double)m_LastTime));
                if (num3 > 100)
                {
                    num3 = 100;
                }

                // Integer division to whole seconds, so 2999 ms is shown as 2.
                num2 /= 0x3e8;
            }
            else
            {
                // Once the expected time has passed, the bar stays full and the countdown shows 0.
                num3 = 100;
                num2 = 0;
            }

            this.m_lblTime.Text = string.Format("{0} seconds remaining", num2);
            this.m_progressBar.Value = num3;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.m_lblStatus = new Label();
            this.m_lblTime = new Label();
            this.m_timer = new System.Windows.Forms.Timer(this.components);
            this.m_labInfo = new Label();
            this.m_progressBar = new ProgressBar();
            base.SuspendLayout();
            this.m_lblStatus.BackColor = Color.Transparent;
            this.m_lblStatus.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
            this.m_lblStatus.Location = new Point(0x20, 0x16c);
            this.m_lblStatus.Name = "lblStatus";
            this.m_lblStatus.Size = new Size(0x200, 0x26);
            this.m_lblStatus.TabIndex = 0;
            this.m_lblTime.BackColor = Color.Transparent;
            this.m_lblTime.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0xcc);
            this.m_lblTime.Location = new Point(0x1f, 0x12e);
            this.m_lblTime.Name = "lblTimeRemaining";
            this.m_lblTime.Size = new Size(0x201, 0x25);
            this.m_lblTime.TabIndex = 2;
            this.m_lblTime.Text = "Time remaining";
            this.m_lblTime.TextAlign = ContentAlignment.MiddleLeft;
            this.m_timer.Tick += new EventHandler(this.m_timer_Tick);
            this.m_labInfo.BackColor = Color.Transparent;
            this.m_labInfo.BorderStyle = BorderStyle.Fixed3D;
            this.m_labInfo.Font = new Font("Microsoft Sans Serif", 36f, FontStyle.Bold, GraphicsUnit.Point, 0xcc);
            this.m_labInfo.Location = new Point(0x18, 0x13);
            this.m_labInfo.Name = "m_labInfo";
            this.m_labInfo.Size = new Size(0x201, 0xdb);
            this.m_labInfo.TabIndex = 3;
            this.m_labInfo.Text = "RalvivikFactory loading...";
            this.m_labInfo.TextAlign = ContentAlignment.MiddleCenter;
            this.m_progressBar.Location = new Point(0x18, 0x112);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new Size(0x208, 0x17);
            this.m_progressBar.TabIndex = 4;
            base.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = SystemColors.Control;
            base.ClientSize = new Size(0x239, 480);
            base.ControlBox = false;
            base.Controls.Add(this.m_progressBar);
            base.Controls.Add(this.m_labInfo);
            base.Controls.Add(this.m_lblTime);
            base.Controls.Add(this.m_lblStatus);
            base.FormBorderStyle = FormBorderStyle.Fixed3D;
            base.Name = "SplashScreen";
            base.StartPosition = FormStartPosition.CenterScreen;
            base.ResumeLayout(false);
        }

        private static void ShowForm(object Key)
        {
            // Runs on the splash thread. ReadTime comes after the constructor because it needs
            // REGKEY, and Application.Run blocks until the form closes.
            m_frmSplash = new SplashScreen(Key as string, ms_text);
            m_frmSplash.ReadTime();
            Application.Run(m_frmSplash);
        }

        public static void ShowSplashScreen(string _key, string _text, int _time)
        {
            if (m_frmSplash == null)
            {
                ms_text = _text;
                m_LastTime = _time;
                // Windows Forms needs an STA thread, and a background thread does not keep the
                // process alive if CloseForm is never called.
                m_Thread = new Thread(new ParameterizedThreadStart(SplashScreen.ShowForm));
                m_Thread.IsBackground = true;
                m_Thread.SetApartmentState(ApartmentState.STA);
                m_Thread.Start(_key);
            }
        }

        public static void SetStatus(string newStatus)
        {
            // Marshals to the form's thread when called from elsewhere; the label itself changes
            // only on the next timer tick, up to 50 ms later.
            if ((m_frmSplash != null) && m_frmSplash.InvokeRequired)
            {
                m_frmSplash.Invoke(new SetStatus(SplashScreen._SetStatus), new object[] { newStatus });
            }
            else
            {
                _SetStatus(newStatus);
            }
        }

        private static void _SetStatus(string newStatus)
        {
            m_sStatus = newStatus;
        }

        private void ReadTime()
        {
            // Passes the current m_LastTime as the fallback argument; the stored string is parsed
            // as whole milliseconds.
            string stringRegistryValue = RegistryAccess.GetStringRegistryValue("Time", m_LastTime.ToString(), this.REGKEY);
            m_LastTime = int.Parse(stringRegistryValue);
        }

        private void StoreTime()
        {
            int num = this.ElapsedMilliSeconds();
            // Writes milliseconds under the same value name that ReadTime reads, linking one run
            // to the next.
            RegistryAccess.SetStringRegistryValue("Time", num.ToString(), this.REGKEY);
        }

        public void SetOwner(Form _f)
        {
            // Stored first so that _SetOwner, running on the form's thread, can read it.
            this.m_f = _f;
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this._SetOwner));
            } else
            {
                this.Owner = this.m_f;
            }
        }

        private void _SetOwner()
        {
            this.Owner = this.m_f;
        }

        public static SplashScreen SplashForm
        {
            get
            {
                return m_frmSplash;
            }
        }
    }
}
