using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace melvania.lib.Winc
{
    /// <summary>
    /// SplashScreen provides an implementation for a "universal" splash screen (i.e. one
    /// that can be used with any .NET application. It is implemented as a Singleton
    /// pattern and can be initiated via a static method and closed likewise.
    /// </summary>
    /// 

    public class SplashScreen : System.Windows.Forms.Form
    {
        /// <summary>
        /// Loads and starts displaying the splash screen in a separate thread.
        /// The time specified (in milliseconds) is the expected loading time used
        /// until a time for the last launch has been stored in the Registry.
        /// </summary>
        public static void ShowSplashScreen(string _key, string _text, int _time)
        {
            // Make sure it's only launched once.
            if (m_frmSplash != null)
                return;
            // Stored in statics because the form is created later on the splash thread, which
            // reads them in ShowForm and ReadTime.
            ms_text = _text;
            // Serves as the expected loading time only until ReadTime finds a value stored by an
            // earlier launch.
            m_LastTime = _time;
            // Signalled by the splash thread once the form and its window handle exist.
            ms_ready = new ManualResetEvent(false);
            m_Thread = new Thread(new ParameterizedThreadStart(ShowForm));
            // A background thread does not keep the process alive if the application exits without
            // calling CloseForm.
            m_Thread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment on the thread that runs the form's
            // message loop.
            m_Thread.SetApartmentState(ApartmentState.STA);
            // The key names the registry subkey that holds the launch time; ShowForm receives it
            // as its thread argument.
            m_Thread.Start(_key);
        }

        public static void CloseForm()
        {
            // Waits until the splash thread has created the form and its window handle.
            if (ms_ready != null)
                ms_ready.WaitOne();
            if (m_frmSplash != null)
            {
                // Saves this launch's duration before closing, so the next launch estimates from
                // it.
                m_frmSplash.StoreTime();
                m_Thread = null;
            
                m_sStatus = "";
                // The form belongs to the splash thread, so Close is marshalled there; closing
                // ends Application.Run and with it the thread.
                m_frmSplash.Invoke(new MethodInvoker(m_frmSplash.Close));
                m_frmSplash = null;
            }
        }

        // Singleton - only a get accessor, so the SplashScreen object cannot be replaced outside of this class.
        public static SplashScreen SplashForm
        {
            get { return m_frmSplash; }
        }

        /// <summary>
        /// A private entry point for the thread. This method is used when creating
        /// and initiating a new instance of this form with its own message loop.
        /// </summary>
        static void ShowForm(object Key)
        {
            // Created on the splash thread so that its handle and message loop live there.
            m_frmSplash = new SplashScreen(Key as string, ms_text);
            m_frmSplash.Load += new EventHandler(SplashLoaded);
            // A stored time replaces the caller's value before the first timer tick.
            m_frmSplash.ReadTime();
            Application.Run(m_frmSplash);
        }

        private static void SplashLoaded(object sender, EventArgs e)
        {
            ms_ready.Set();
        }

        /// <summary>
        /// Updates the status text on the splash screen up until the point the form is closed.
        /// </summary>
        public static void SetStatus(string newStatus)
        {
            if (m_frmSplash != null && m_frmSplash.InvokeRequired)
            {
                // We're not in the UI thread, so we need to call Invoke.
                m_frmSplash.Invoke(new SetStatus(_SetStatus), new object[] { newStatus });
            }
            else
            {
                _SetStatus(newStatus);
            }
        }
        private static void _SetStatus(string newStatus)
        {
            // Only stored here; the timer copies it to the label on its next tick, within 50 ms.
            m_sStatus = newStatus;
        }


        protected SplashScreen() { InitializeComponent(); }

        private string REGKEY = "";

        protected SplashScreen(string KEY, string _text)
        {
            REGKEY = KEY;
            m_dtStart = DateTime.Now;
            InitializeComponent();
            m_labInfo.Text = _text;
            m_timer.Interval = TIMER_INTERVAL;
            m_timer.Start();
        }

        /// <summary>
        /// Measures the elapsed time (in ms) since the form was initiated.
        /// </summary>
        private int ElapsedMilliSeconds()
        {
            // Wall-clock time since construction; the int cast holds up to about 24 days of
            // milliseconds.
            return (int)((TimeSpan)DateTime.Now.Subtract(m_dtStart)).TotalMilliseconds;
        }

        private void StoreTime()
        {
            int t = ElapsedMilliSeconds();
            RegistryAccess.SetStringRegistryValue(TOTAL_TIME, t.ToString(), REGKEY);
        }

        private void ReadTime()
        {
            string s = RegistryAccess.GetStringRegistryValue(TOTAL_TIME, m_LastTime.ToString(), REGKEY);
            // A stored value that is not an integer makes int.Parse throw here.
            m_LastTime = int.Parse(s);
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_lblStatus = new System.Windows.Forms.Label();
            this.m_lblTime = new System.Windows.Forms.Label();
            this.m_timer = new System.Windows.Forms.Timer(this.components);
            this.m_labInfo = new System.Windows.Forms.Label();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.m_lblStatus.BackColor = System.Drawing.Color.Transparent;
            this.m_lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_lblStatus.Location = new System.Drawing.Point(32, 364);
            this.m_lblStatus.Name = "lblStatus";
            this.m_lblStatus.Size = new System.Drawing.Size(512, 38);
            this.m_lblStatus.TabIndex = 0;
            // 
            // lblTimeRemaining
            // 
            this.m_lblTime.BackColor = System.Drawing.Color.Transparent;
            this.m_lblTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_lblTime.Location = new System.Drawing.Point(31, 302);
            this.m_lblTime.Name = "lblTimeRemaining";
            this.m_lblTime.Size = new System.Drawing.Size(513, 37);
            this.m_lblTime.TabIndex = 2;
            this.m_lblTime.Text = "Time remaining";
            this.m_lblTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_timer.Tick += new System.EventHandler(this.m_timer_Tick);
            // 
            // m_labInfo
            // 
            this.m_labInfo.BackColor = System.Drawing.Color.Transparent;
            this.m_labInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_labInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_labInfo.Location = new System.Drawing.Point(24, 19);
            this.m_labInfo.Name = "m_labInfo";
            this.m_labInfo.Size = new System.Drawing.Size(513, 219);
            this.m_labInfo.TabIndex = 3;
            this.m_labInfo.Text = "RalvivikFactory loading...";
            this.m_labInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new System.Drawing.Point(24, 274);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(520, 23);
            this.m_progressBar.TabIndex = 4;
            // 
            // SplashScreen
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(569, 480);
            this.ControlBox = false;
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_labInfo);
            this.Controls.Add(this.m_lblTime);
            this.Controls.Add(this.m_lblStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "SplashScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }
        #endregion
        #region Timer
        private void m_timer_Tick(object sender, EventArgs e)
        {
            m_lblStatus.Text = m_sStatus;
            int nElapsedMS = ElapsedMilliSeconds();
            // Example: last launch 4000 ms and 1000 ms elapsed gives 25 percent and 3000 ms left,
            // shown as 3 seconds.
            int nRemainingMS = m_LastTime - nElapsedMS;
            int percent = 100;
            if (nRemainingMS >= 0)
            {
                percent = (int)((double)nElapsedMS * 100 / (double)m_LastTime);
                if (percent > 100)
                    percent = 100;
                // Integer division truncates, so 2999 ms shows as 2 seconds.
                nRemainingMS /= 1000; // Convert to seconds now.
            }
            else
            {
                // Once the estimate is exceeded the bar stays full at 100, the progress bar's
                // default maximum, and the label shows 0.
                percent = 100;
                nRemainingMS = 0;
            }
            m_lblTime.Text = string.Format("{0} seconds remaining", nRemainingMS);
            m_progressBar.Value = percent;
        }

        // additional functional members for SplashScreen
        /// <summary>
        /// Sets the form that owns the SplashScreen, so that the SplashScreen is
        /// closed together with its owner. This function associates the parent
        /// with the SplashScreen.
        /// </summary>
        public void SetOwner(Form _f)
        {
            m_f = _f;
            // Owner must be set on the thread that created the splash form, which is usually not
            // the caller's thread.
            if (InvokeRequired)
                Invoke(new MethodInvoker(_SetOwner));
            else
                Owner = m_f;
        }
        private void _SetOwner()
        {
            Owner = m_f;
        }

        #endregion
        // Data members of the SplashScreen
        private Form m_f = null;
        private static SplashScreen m_frmSplash = null;
        private static Thread m_Thread = null;
        private DateTime m_dtStart;
        private System.Windows.Forms.Label m_lblStatus;
        private static string m_sStatus;
        /// <summary>
        /// Overwritten by ShowSplashScreen before any use.
        /// </summary>
        private static int m_LastTime = 2;
        private static string ms_text = "";
        private static ManualResetEvent ms_ready = null;
        // This value name stores the total time for the last launch of the application.
        private const string TOTAL_TIME = "Time";

        /// <summary>
        /// 50 ms gives twenty label and bar updates per second.
        /// </summary>
        private const int TIMER_INTERVAL = 50;
        private System.Windows.Forms.Label m_lblTime;
        private System.Windows.Forms.Timer m_timer;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_labInfo;
        private System.Windows.Forms.ProgressBar m_progressBar;
    }
}
