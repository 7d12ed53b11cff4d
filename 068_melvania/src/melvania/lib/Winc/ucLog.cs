/*
 * A user control that shows log output in a rich text box and also relays every piece of text to
 * an optional log file and an optional callback. Two VOut writers buffer text and hand it to
 * OutText, which marshals to the UI thread with BeginInvoke when needed. Log is created with
 * screen output off and LogEx with it on, so only LogEx text appears in the control. The control
 * also drives a progress bar and a status bar panel supplied through the second constructor; the
 * parameterless constructor leaves both null, so the progress and status members need that
 * constructor.
 */
using System;
using System.Drawing;
using System.IO;

namespace melvania.lib.Winc
{
	public class ucLog : System.Windows.Forms.UserControl, melvania.lib.Gen.ILogWin, melvania.lib.Gen.IProgress1, melvania.lib.Gen.IProgress
	{
		private System.Windows.Forms.StatusBarPanel m_statusBarTxt;
		private System.IO.TextWriter m_VOut;
		private System.IO.TextWriter m_VOutEx;
		private System.Windows.Forms.ProgressBar m_progressBar;
        private System.Windows.Forms.RichTextBox m_richTextBox;
        private System.ComponentModel.Container components = null;
		private bool m_maint;

        public event melvania.lib.Gen.FVV OnStartCompute;
        public event melvania.lib.Gen.FVV OnStopCompute;
        public melvania.lib.Gen.FCheckUB checkUB;

        public ucLog()
        {
            InitializeComponent();
            m_VOut = new VOut(this, Color.Black, false);
            m_VOutEx = new VOut(this, Color.Black, true);
        }
        public ucLog(System.Windows.Forms.StatusBarPanel textBar, System.Windows.Forms.ProgressBar progressBar)
        {
            InitializeComponent();
            m_VOut = new VOut(this, Color.Black, false);
            m_VOutEx = new VOut(this, Color.Black, true);
            m_progressBar = progressBar;
            m_statusBarTxt = textBar;
        }
        ~ucLog()
        {
            if (m_logfile != null) m_logfile.Close();
        }
        /// <summary>
        /// Forwards to the checkUB delegate, or returns false when none is assigned.
        /// </summary>
        public bool CheckUB(bool clear) { if (checkUB != null) return checkUB(clear); return false; }

        protected override void Dispose( bool disposing )
		{
            if (disposing)
            {
                // The log file is closed here and set to null, so the finalizer finds nothing more
                // to close.
                if (m_logfile != null) { m_logfile.Close(); m_logfile = null; }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// 此為設計工具支援所必須的方法 - 
		/// 請勿使用程式碼編輯器修改
		/// 這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{
            this.m_richTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // m_richTextBox
            // 
            this.m_richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_richTextBox.Name = "m_richTextBox";
            this.m_richTextBox.Size = new System.Drawing.Size(264, 238);
            this.m_richTextBox.TabIndex = 0;
            this.m_richTextBox.Text = "";
            // 
            // ucLog
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.m_richTextBox});
            this.Name = "ucLog";
            this.Size = new System.Drawing.Size(272, 264);
            this.ResumeLayout(false);

		}

        #endregion

        /// <summary>
        /// Publishes this control's Log and LogEx writers as the LogWin default each time the
        /// control loads.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            melvania.lib.Gen.LogWin.Default = new melvania.lib.Gen.LogWin(Log, LogEx, null, null);
        }

        #region IProgress Members

		/// <summary>
		/// Clamps into the bar's range, for example 150 with a maximum of 100 shows 100; DoEvents
		/// then lets the bar repaint during long work.
		/// </summary>
		public virtual void SetProgress(Int32 val)
        {
            if(val > m_progressBar.Maximum) val = m_progressBar.Maximum;
            else if(val < m_progressBar.Minimum) val = m_progressBar.Minimum;
            m_progressBar.Value = val;
			System.Windows.Forms.Application.DoEvents();
        }

        public virtual void Increment(Int32 val) { m_progressBar.Increment(val); }

		public virtual Int32 ProgressMax
		{
			get{return m_progressBar.Maximum;}
			set{m_progressBar.Maximum = value;}
		}

		public virtual Int32 Progress
		{
			get{ return m_progressBar.Value;}
		}

		public virtual void SetText(string txt) 
        {
            lock (this) { m_statusBarTxt.Text = txt; }}

        #endregion

        #region ILogWin Members

		public virtual bool Maint
		{
			get{return m_maint;}
			set{m_maint = value;}
		}

		public virtual TextWriter LogMaint
		{
			// Maint switches to LogEx, whose output also reaches the screen.
			get{if(!m_maint) return(Log); return(LogEx);}
		}

		public virtual TextWriter Log
        {
            get { return m_VOut; }
            // Assigning null installs TextWriter.Null, so callers never receive a null writer.
            set {if(value == null) m_VOut = TextWriter.Null; else m_VOut = value; }
        }


		public virtual System.IO.TextWriter LogEx
        {
            get { return m_VOutEx; }
            set {if(value == null) m_VOutEx = TextWriter.Null; else m_VOutEx = value; }
        }

        public void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
        }

        public void StartCompute()
        {
            if(this.OnStartCompute != null) this.OnStartCompute();
        }

        public void StopCompute()
        {
            if(this.OnStopCompute != null) this.OnStopCompute();
        }

        #endregion

		#region LogFile

		protected StreamWriter m_logfile;
		public void LogClose()
		{
			if(m_logfile != null) { m_logfile.Close(); m_logfile = null; }
		}
		public void LogOpen(string fn) { LogOpen(fn, false); }
		/// <summary>
		/// Any open file is closed first; append false overwrites an existing file.
		/// </summary>
		public void LogOpen(string fn, bool append)
		{
			LogClose();
			m_logfile = new StreamWriter(fn, append);
		}
		public void SetLog(melvania.lib.Gen.ErrMessageCallBack _wr) { m_call = _wr; }
		/// <summary>
		/// Toggles file logging: an open file is closed and false returned; otherwise the user
		/// picks a file, and cancelling also returns false.
		/// </summary>
		public bool ToggleLog()
		{
			if(m_logfile != null) 
			{ 
				m_logfile.Close(); 
				m_logfile = null; 
				return false;
			}
			string fnSave = Shell.ChooseFileForSave("Choose log file", "Log files (*.txt)|*.txt", "LogFile");
			if(fnSave == null) return false;
			m_logfile = new StreamWriter(fnSave, false);
			return(true);
		}
		#endregion

		#region VOut
		private delegate void _CallOutText(string x, Color forecolor, bool bToScreen);
        /// <summary>
        /// Off the UI thread, the write is queued with BeginInvoke and this method returns without
        /// waiting for it.
        /// </summary>
        public virtual void OutText(string x, Color forecolor, bool bToScreen)
        {
            if(this.InvokeRequired)
            {
                _CallOutText tdCallOutText = new _CallOutText(_OutText);
                this.BeginInvoke(tdCallOutText, new object[] {x, forecolor, bToScreen});
                return;
            }
            else
            {
                _OutText(x, forecolor, bToScreen);
            }
        }
		protected melvania.lib.Gen.ErrMessageCallBack m_call;
        protected void _OutText(string x, Color forecolor, bool bToScreen)
        {
            lock(this)
            {
				// The file and callback receive every text, whether or not it is shown on screen.
				if(m_logfile != null) 
				{
					m_logfile.Write(x); 
					m_logfile.Flush();
				} 
				if(m_call != null) m_call(x);
                if(!bToScreen) return;
                if(m_richTextBox.IsDisposed) return;
                // Appending an empty string moves the caret to the end, so SelectionStart gives
                // the start of the new text; the appended range is then selected, colored, and the
                // caret returned to the end and scrolled into view.
                m_richTextBox.AppendText("");
                int iBeg = m_richTextBox.SelectionStart;
                if(iBeg < 0) iBeg = 0;
                m_richTextBox.AppendText(x);
                int iEnd = m_richTextBox.SelectionStart;
                m_richTextBox.SelectionStart = iBeg;
                m_richTextBox.SelectionLength = iEnd - iBeg;
                m_richTextBox.SelectionColor = forecolor;
                m_richTextBox.SelectionStart = iEnd;
                m_richTextBox.SelectionLength = 0;
                m_richTextBox.Focus();
                m_richTextBox.ScrollToCaret();
            }
		}
		
		/// <summary>
		/// TextWriter that collects text in a StringBuilder and passes it to the owning ucLog's
		/// OutText in chunks, using the color and screen flag fixed at construction.
		/// </summary>
		public class VOut : TextWriter
		{
			private System.Text.StringBuilder m_sb;
			private ucLog m_sv;
			private Color m_dc;
			private bool m_bToScreen;

			public VOut(ucLog sv, Color c, bool bToScreen) : this(sv, c, System.Globalization.CultureInfo.InvariantCulture, bToScreen) { }
			public VOut(ucLog sv, Color c, IFormatProvider fp, bool bToScreen) : base(fp)
			{
				m_bToScreen = bToScreen;
				CoreNewLine = ms_NL;
				m_sb = new System.Text.StringBuilder();
				m_sv = sv;
				m_dc = c;
			}

			/// <summary>
			/// Plain writes are batched until more than 250 characters are pending.
			/// </summary>
			protected void FlushQ()
			{
				if(m_sb.Length > 250) Flush();
			}

			public override void Flush()
			{
				lock(this)
				{
					if(m_sb.Length == 0) return;
					m_sv.OutText(m_sb.ToString(), m_dc, m_bToScreen);
					m_sb.Remove(0, m_sb.Length);
				}
			}


			/// <summary>
			/// Single characters are batched without the DoEvents call the string writes make.
			/// </summary>
			public override void Write(char c)
			{
				lock(this)
				{
					m_sb.Append(c.ToString(FormatProvider));
					FlushQ();
				}
			}

			public override void Write(string str)
			{
				lock(this)
				{
					m_sb.Append(str);
					FlushQ();
					System.Windows.Forms.Application.DoEvents();
				}
			}

			/// <summary>
			/// Line writes flush immediately so each complete line is shown at once.
			/// </summary>
			public override void WriteLine(string str)
			{
				lock(this)
				{
					m_sb.Append(str);
					m_sb.Append(NewLine);
					Flush();
					System.Windows.Forms.Application.DoEvents();
				}
			}

			/// <summary>
			/// Formatted writes also append NewLine and flush, behaving like line writes.
			/// </summary>
			public override void Write(string format, object arg0)
			{
				lock(this)
				{
					m_sb.Append(string.Format(format, arg0));
					m_sb.Append(NewLine);
					Flush();
					System.Windows.Forms.Application.DoEvents();
				}
			}

            public override void Write(string format, object arg0, object arg1)
			{
				lock(this)
				{
					m_sb.Append(string.Format(format, arg0, arg1));
					m_sb.Append(NewLine);
					Flush();
					System.Windows.Forms.Application.DoEvents();
				}
			}

			public override void Write(string format, params object[] args)
			{
				lock(this)
				{
					m_sb.Append(string.Format(format, args));
					m_sb.Append(NewLine);
					Flush();
					System.Windows.Forms.Application.DoEvents();
				}
			}
			#region Properties
			public override System.Text.Encoding Encoding
			{
				get { return System.Text.Encoding.UTF8; }
			}
			/// <summary>
			/// CoreNewLine is set to this CR LF pair in the constructor.
			/// </summary>
			private static char[] ms_NL = new char[2]{'\r', '\n'};
			#endregion
        }
		#endregion
    }
}
