/*
 * Shows a splash form on its own background STA thread with its own message loop, and estimates
 * progress from how long the previous run took, as remembered in the current user's registry.
 * ShowSplashScreen starts that thread once; ShowForm builds the form, reads the stored time and
 * runs it, and the form's Load event signals ms_ready. CloseForm waits on that signal, writes the
 * elapsed milliseconds back and closes the form through Invoke. Status text sits in a static field
 * that the 50 ms timer copies to the label.
 */
namespace melvania.lib.Winc
{
	using System;
	using System.Drawing;
	using System.Threading;
	using System.ComponentModel;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using melvania.lib.Gen;

	/// <summary>
	/// Summary description for SplashScreen.
	/// </summary>
	public class SplashScreen : System.Windows.Forms.Form
	{
		//fields
		private const int TIMER_INTERVAL = 50;
		private const string TOTAL_TIME = "Time";
		/// <summary>
		/// Application subkey name for the registry reads and writes, taken from the key passed to
		/// ShowSplashScreen.
		/// </summary>
		private string REGKEY = "";
		private static string m_sStatus;

		private static SplashScreen m_frmSplash = null;
		private static Thread m_Thread = null;
		private DateTime m_dtStart;
		/// <summary>
		/// Expected load time in milliseconds: first the fallback given to ShowSplashScreen, then
		/// replaced by the stored value in ReadTime.
		/// </summary>
		private static int m_LastTime = 2;
		private System.Windows.Forms.Label m_lblStatus;
		private System.Windows.Forms.Label m_lblTime;
		private System.Windows.Forms.Timer m_timer;
		private Label m_labInfo;
		private static string ms_text = "";
		private static ManualResetEvent ms_ready = null;
		private ProgressBar m_progressBar;
		private System.ComponentModel.IContainer components;

		// constructor
		protected SplashScreen()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected SplashScreen(string KEY, string _text)
		{
			REGKEY = KEY;
			m_dtStart = DateTime.Now;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_labInfo.Text = _text;

			m_timer.Interval = TIMER_INTERVAL;
			m_timer.Start();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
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
			// 
			// timer
			// 
			this.m_timer.Tick += new System.EventHandler(this.m_timer_Tick);
			// 
			// label1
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

		public static void ShowSplashScreen(string _key, string _text, int _time)
		{
			//Make sure it is only launched once.
			if (m_Thread != null)
				return;
			ms_text = _text;
			// _time is in milliseconds and matters only when the registry holds no earlier time.
			m_LastTime = _time;
			// Signalled by the splash thread once the form and its window handle exist.
			ms_ready = new ManualResetEvent(false);
			m_Thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ShowForm));
			m_Thread.IsBackground = true;
			m_Thread.SetApartmentState(System.Threading.ApartmentState.STA);
			m_Thread.Start(_key);
		}

		/// <summary>
		/// When no splash is up, m_frmSplash is null and nothing is closed.
		/// </summary>
		public static void CloseForm()
		{
			// Waits until the splash thread has created the form and its window handle.
			if (ms_ready != null)
				ms_ready.WaitOne();
			if (m_frmSplash != null)
			{
				m_frmSplash.StoreTime();
				// Clearing the thread field lets ShowSplashScreen start a new splash later.
				m_Thread = null;
				m_sStatus = "";
				m_frmSplash.Invoke(new System.Windows.Forms.MethodInvoker(m_frmSplash.Close));
				m_frmSplash = null;
			}
		}

		public static SplashScreen SplashForm
		{
			get
			{
				return m_frmSplash;
			}
		}

		private static void ShowForm(object Key)
		{
			// Runs on the splash thread, so the form and its timer belong to it and other threads
			// reach the form through Invoke.
			m_frmSplash = new SplashScreen(Key as string, ms_text);
			m_frmSplash.Load += new EventHandler(SplashLoaded);
			m_frmSplash.ReadTime();
			Application.Run(m_frmSplash);
		}

		private static void SplashLoaded(object sender, EventArgs e)
		{
			ms_ready.Set();
		}

		/// <summary>
		/// Off the splash thread the call is marshalled onto it; either way only the static field
		/// changes, and the label shows it on the next timer tick.
		/// </summary>
		public static void SetStatus(string newStatus)
		{
			if (m_frmSplash != null && m_frmSplash.InvokeRequired)
			{
				m_frmSplash.Invoke(new SetStatus(_SetStatus), new object[] { newStatus });
			}
			else
				_SetStatus(newStatus);
		}
	
		private static void _SetStatus(string newStatus)
		{
			m_sStatus = newStatus;
		}

		int ElapsedMilliSeconds()
		{
			return (int)(DateTime.Now - m_dtStart).TotalMilliseconds;
		}

		void StoreTime()
		{
			int m = ElapsedMilliSeconds();
			RegistryAccess.SetStringRegistryValue(TOTAL_TIME, m.ToString(), REGKEY);
		}

		void ReadTime()
		{
			string s = RegistryAccess.GetStringRegistryValue(TOTAL_TIME, m_LastTime.ToString(), REGKEY);
			// StoreTime writes the elapsed milliseconds as a decimal string; stored text that is
			// not an integer makes Int32.Parse throw.
			m_LastTime = Int32.Parse(s);
		}

		/// <summary>
		/// With m_LastTime 8000 and 2000 ms elapsed, TimeRemain is 6000, Pct is 25 and the label
		/// reads 6 seconds remaining; once elapsed passes 8000 the bar stays at 100 and the label
		/// at 0.
		/// </summary>
		private void m_timer_Tick(object sender, EventArgs e)
		{
			m_lblStatus.Text = m_sStatus;
			int iElaps = ElapsedMilliSeconds();
			int TimeRemain = m_LastTime - iElaps;
			int Pct = 100;
			if (TimeRemain >= 0)
			{
				Pct = (int)((double)iElaps*100 / m_LastTime);
				if (Pct > 100)
					Pct = 100;
				TimeRemain = TimeRemain / 1000;
			}
			else
			{
				Pct = 100;
				TimeRemain = 0;
			}
			m_lblTime.Text = string.Format("{0} seconds remaining", TimeRemain);
			m_progressBar.Value = Pct;
		}

		private Form m_f;
		/// <summary>
		/// Keeps the form in m_f so the parameterless _SetOwner can apply it on the splash thread.
		/// </summary>
		public void SetOwner(Form _f)
		{
			m_f = _f;
			if (this.InvokeRequired)
			{
				this.Invoke(new System.Windows.Forms.MethodInvoker(_SetOwner));
			}
			else
				this.Owner = m_f;
		}

		private void _SetOwner()
		{
			this.Owner = m_f;
		}
	}

	public class RegistryAccess
	{
		/// <summary>
		/// Reads a value under HKEY_CURRENT_USER, Software, COMPANY_NAME and APPLICATION_NAME,
		/// returning defaultValue when the company or application subkey or the value is absent; a
		/// value stored with a non-string type fails the string cast.
		/// </summary>
		public static string GetStringRegistryValue(string key, string defaultValue, string APPLICATION_NAME)
		{
			Microsoft.Win32.RegistryKey softwareKey =
				Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, false);

			Microsoft.Win32.RegistryKey companyKey =
				softwareKey.OpenSubKey(COMPANY_NAME, false);

			if(companyKey != null)
			{
				Microsoft.Win32.RegistryKey appNameKey =
					companyKey.OpenSubKey(APPLICATION_NAME, true);

				if(appNameKey != null)
				{
					foreach(string oneKey in appNameKey.GetValueNames())
					{
						if(oneKey == key)
						{
							return((string)appNameKey.GetValue(key));
						}
					}
				}
			}

			// If not found, return the default.
			return(defaultValue);
		}


		/// <summary>
		/// Creates the company and application subkeys when they do not yet exist, then writes the
		/// value as a string.
		/// </summary>
		public static void SetStringRegistryValue(string key, string stringValue, string APPLICATION_NAME)
		{
			Microsoft.Win32.RegistryKey softwareKey =
				Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, true);

			Microsoft.Win32.RegistryKey companyKey =
				softwareKey.CreateSubKey(COMPANY_NAME);

			if(companyKey != null)
			{
				Microsoft.Win32.RegistryKey appNameKey =
					companyKey.CreateSubKey(APPLICATION_NAME);

				if(appNameKey != null)
				{
					appNameKey.SetValue(key, stringValue);
				}
			}
		}

		private const string SOFTWARE_KEY	= @"Software";
		private const string COMPANY_NAME	= "Contoso Labs Ltd.";
	}
}
