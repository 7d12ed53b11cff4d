/*
 * A WinForms control that serves as a log window. It has an "Output" tab holding a rich text box,
 * and it drives a status label and a progress bar supplied by the host. OutText marshals each
 * write onto the UI thread with Invoke. It appends the text to an optional log file and then, if
 * asked, appends the text to the rich text box in the given colour. SetProgress and SetText reach
 * the host's status-bar items through InvHelper. OnLoad registers a LogWin built from this
 * control's Log and LogEx writers as LogWin.Default. A log file exists only between
 * LogOpen(EnvironmentDescription) and LogClose or Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using norlania.lib.log;
using norlania.lib.system;
using norlania.valsato.media;
using norlania.valsato.ispc;
using melvania.lib.Gen;
using melvania.lib.Winc;

namespace melvania.SdkEx.Processing
{
    public class ucLogWin : System.Windows.Forms.UserControl, ILogWinEx
    {
        private TabControl m_tabControl;
        private TabPage m_OutputtabPage;
        private ToolStripStatusLabel m_statusBarTxt;
        /// <summary>
        /// Writer behind Log; a VOut built with a false flag, while m_VOutEx gets true.
        /// </summary>
        private TextWriter m_VOut;
        private TextWriter m_VOutEx;
        private ToolStripProgressBar m_progressBar;
        private RichTextBox m_richTextBox;
        private Container components = null;
        /// <summary>
        /// Selects which writer LogMaint returns.
        /// </summary>
        private bool m_maint;

        /// <summary>
        /// The status label and progress bar are owned by the host and are only referenced here.
        /// CreateContextMenu must follow InitializeComponent, because it attaches to m_richTextBox.
        /// </summary>
        public ucLogWin(ToolStripStatusLabel textBar, ToolStripProgressBar progressBar)
        {
            InitializeComponent();
            m_VOut = new VOut(this, Color.Black, false);
            m_VOutEx = new VOut(this, Color.Black, true);
            m_progressBar = progressBar;
            m_statusBarTxt = textBar;
            CreateContextMenu();
        }
        ~ucLogWin()
        {
            if (m_logfile != null)
                m_logfile.Close();
        }

		/// <summary>
		/// Closing and nulling m_logfile here means the finalizer and LogClose find nothing left to
		/// close.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
            {
                if (m_logfile != null)
                {
                    m_logfile.Close();
                    m_logfile = null;
                }
 				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		
		private void InitializeComponent()
		{
			this.m_tabControl = new System.Windows.Forms.TabControl();
			this.m_OutputtabPage = new System.Windows.Forms.TabPage();
			this.m_richTextBox = new System.Windows.Forms.RichTextBox();
			this.m_tabControl.SuspendLayout();
			this.m_OutputtabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tabControl
			// 
			this.m_tabControl.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.m_OutputtabPage});
			this.m_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_tabControl.Name = "m_tabControl";
			this.m_tabControl.SelectedIndex = 0;
			this.m_tabControl.Size = new System.Drawing.Size(272, 264);
			this.m_tabControl.TabIndex = 1;
			// 
			// m_OutputtabPage
			// 
			this.m_OutputtabPage.Controls.AddRange(new System.Windows.Forms.Control[] {
																						  this.m_richTextBox});
			this.m_OutputtabPage.Location = new System.Drawing.Point(4, 22);
			this.m_OutputtabPage.Name = "m_OutputtabPage";
			this.m_OutputtabPage.Size = new System.Drawing.Size(264, 238);
			this.m_OutputtabPage.TabIndex = 0;
			this.m_OutputtabPage.Text = "Output";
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
																		  this.m_tabControl});
			this.Name = "ucLog";
			this.Size = new System.Drawing.Size(272, 264);
			this.m_tabControl.ResumeLayout(false);
			this.m_OutputtabPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        //IProgress
        public virtual int ProgressMax
        {
            get 
            {
                return m_progressBar.Maximum;
            }
            set
            {
                 // The setter sets the bar's Maximum, the same property the getter reads.
                 m_progressBar.Maximum = value;
            }
        }
        /// <summary>
        /// Off the UI thread, the call is routed through InvHelper with the value boxed in the
        /// params array that _SetProgress unpacks.
        /// </summary>
        public virtual void SetProgress(int val)
        {
            if (InvokeRequired)
                InvHelper.Call(this, new Thread2ThreadCall(_SetProgress), val);
            else
                this._SetProgress(val);
        }
        /// <summary>
        /// Clamps before assigning, because ProgressBar.Value throws outside Minimum..Maximum. For
        /// example, with a range of 0..100, 150 becomes 100 and -5 becomes 0. DoEvents then lets
        /// the bar repaint during long work.
        /// </summary>
        public void _SetProgress(params object[] _vals)
        {
            int val = (int)_vals[0];
            if (val > m_progressBar.Maximum)
                val = m_progressBar.Maximum;
            else if (val < m_progressBar.Minimum)
                val = m_progressBar.Minimum;
            m_progressBar.Value = val;
            Application.DoEvents();
        }
        public virtual void Increment(int val)
        {
            m_progressBar.Increment(val);
        }
        public virtual int Progress
        {
            get
            {
                return m_progressBar.Value;
            }
        }
        /// <summary>
        /// Locks on the same object as _OutText, so a status update and an output write never run
        /// at the same time.
        /// </summary>
        private void _SetText(params object[] txt)
        {
            lock (this)
            {
                m_statusBarTxt.Text = txt[0].ToString();
            }
        }
        /// <summary>
        /// Unlike SetProgress, this always goes through InvHelper.Call, whichever thread calls it.
        /// </summary>
        public virtual void SetText(string txt)
        {
            InvHelper.Call(this, new Thread2ThreadCall(_SetText), txt);
        }

        //ICompute
        public virtual System.IO.TextWriter Log
        {
            // A null value is replaced by TextWriter.Null, so callers can write to Log without
            // checking for null.
            set
            {
                if (value == null)
                    m_VOut = System.IO.TextWriter.Null;
                else
                    m_VOut = value;
            }
            get
            {
                return m_VOut;
            }
        }
        public virtual System.IO.TextWriter LogEx
        {
            set
            {
                if (value == null)
                    m_VOutEx = System.IO.TextWriter.Null;
                else
                    m_VOutEx = value;
            }
            get
            {
                return m_VOutEx;
            }
        }
        public event FVV OnStartCompute;
        public event FVV OnStopCompute;
        public virtual FCheckUB checkUB
        {
            set
            {
                this.m_checkUB = value;
            }
            get
            {
                return this.m_checkUB;
            }
        }
        public FCheckUB m_checkUB;

        /// <summary>
        /// Returns false when no checkUB delegate is set; otherwise it passes clear through and
        /// returns the delegate's answer.
        /// </summary>
        public bool CheckUB(bool clear)
        {
            if (checkUB != null)
                return checkUB(clear);
            return false;
        }
        public void DoEvents()
        {
            // Only on the control's own thread (see ucConsole.PumpOnOwnThread).
            if (!InvokeRequired)
                Application.DoEvents();
        }
        public void StartCompute()
        {
            if (OnStartCompute != null)
                OnStartCompute();
        }
        public void StopCompute()
        {
            if (OnStopCompute != null)
                OnStopCompute();
        }

        public virtual bool Maint
        {
            get { return m_maint; }
            set { m_maint = value; }
        }
        public virtual System.IO.TextWriter LogMaint
        {
            // When Maint is false, this returns Log; when it is true, it returns LogEx.
            get { return (!m_maint) ? Log : LogEx; }
        }

        //ILog
        protected TextWriter m_logfile = null;
        protected m_Log logWrapper;
        /// <summary>
        /// This overload always throws; only the EnvironmentDescription overload opens a log.
        /// </summary>
        public void LogOpen(string fn, bool qcrypt)
        {
            throw new System.Exception("Unsupported call to OpenLog");
        }
        public IGetLogData GetLogWrapper()
        {
            IGetLogData getLogData = logWrapper;
            return getLogData;
        }
        /// <summary>
        /// logWrapper is closed only when m_logfile is set, and both fields end as null.
        /// </summary>
        public void LogClose()
        {
            if (m_logfile != null)
            {
                m_logfile.Close();
                if (logWrapper != null)
                {
                    logWrapper.Close();
                    logWrapper = null;
                }
                m_logfile = null;
            }
        }
        /// <summary>
        /// Closes any previous log first. The m_Log settings are applied before the writer chain is
        /// built: a StreamWriter over logWrapper, then a PrefixedWriter, then
        /// TextWriter.Synchronized.
        /// </summary>
        public void LogOpen(EnvironmentDescription _env, bool qcrypt)
        {
            LogClose();
            logWrapper = new m_Log();
            logWrapper.LogName = ".log";
            logWrapper.DateTemplate = "yyyy_MM_dd_HH_mm";
            logWrapper.media = new FixedMedia(_env);
            logWrapper.CopyIntoConsole = false;
            logWrapper.Encrypted = qcrypt;
            //
            m_logfile = System.IO.TextWriter.Synchronized(new PrefixedWriter(new StreamWriter(logWrapper)));
        }
        /// <summary>
        /// logWrapper is null until LogOpen(EnvironmentDescription) runs, so this getter needs an
        /// open log.
        /// </summary>
        public String LogFileName
        {
            get
            {
                return  logWrapper.GetLogName();
            }
        }

        /// <summary>
        /// Invoke blocks until _OutText has run on the UI thread. Any exception is passed to
        /// LogWin.TraceError and is not rethrown.
        /// </summary>
        public virtual void OutText(string x, Color forecolor, bool bToScreen)
        {
            try
            {
                this.Invoke(new _CallOutText(_OutText), new object[] { x, forecolor, bToScreen });
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }
        
        /// <summary>
        /// The text goes to the log file whenever one is open, even when bToScreen is false; the
        /// check is made only after the file write.
        /// </summary>
        protected void _OutText(string x, Color forecolor, bool bToScreen)
        {
            lock (this)
            {
                if (m_logfile != null)
                {
                    m_logfile.Write(x);
                    m_logfile.Flush();
                }
                if (!bToScreen) return;
                if (m_richTextBox.IsDisposed) return; //this can happen when app is closing important to prevents exceptions in Invoke
                //
                m_richTextBox.AppendText("");
                // Colours only the newly appended text. For example, if the box holds 10
                // characters and x is "abc", start is 10 and end is 13. Characters 10 to 13 are
                // selected and coloured, then the caret collapses at 13 and the box scrolls to it.
                int start = m_richTextBox.SelectionStart;
                if (start < 0) start = 0;
                m_richTextBox.AppendText(x); // Set the current text
                int end = m_richTextBox.SelectionStart; // Get the new caret position
                m_richTextBox.SelectionStart = start; // Set the caret position to the start
                m_richTextBox.SelectionLength = end - start; // Select the desired number of characters
                m_richTextBox.SelectionColor = forecolor;
                m_richTextBox.SelectionStart = end;
                m_richTextBox.SelectionLength = 0;
                m_richTextBox.Focus();
                m_richTextBox.ScrollToCaret();
            }
        }
        private delegate void _CallOutText(string x, Color forecolor, bool bToScreen);

        /// <summary>
        /// Passes the writers that Log and LogEx hold at load time to the new default LogWin.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            LogWin.Default = new LogWin(this.Log, this.LogEx, this);
        }

        /// <summary>
        /// The new RichTextBox is the tab's only control, which OutTextToTab and SetTextToTab rely
        /// on when they read Controls[0]. Duplicate names are not rejected, and the lookups find
        /// the first match.
        /// </summary>
        public void AddTab(string name)
        {
            TabPage tabPage = new TabPage();
            tabPage.Name = name;
            tabPage.Text = name;
            RichTextBox richTextBox = new RichTextBox();
            richTextBox.Dock = DockStyle.Fill;
            tabPage.Controls.Add(richTextBox);
            m_tabControl.Controls.Add(tabPage);
        }

        /// <summary>
        /// An unknown name leaves the selected tab unchanged.
        /// </summary>
        public void ShowTab(string name)
        {
            foreach (TabPage tabPage in m_tabControl.Controls)
                if (tabPage.Name == name)
                {
                    m_tabControl.SelectedTab = tabPage;
                    return;
                }
        }

        /// <summary>
        /// Uses the same colouring steps as _OutText, but without Invoke, the lock or the log file,
        /// so it must run on the UI thread. A tab name that is not found does nothing.
        /// </summary>
        public void OutTextToTab(string sname, string x, Color forecolor)
        {
            TabPage ltabPage = null;
            foreach (TabPage tabPage in m_tabControl.Controls)
                if (tabPage.Name == sname)
                {
                    ltabPage = tabPage;
                    break;
                }
            if (ltabPage == null) return;
            RichTextBox richTextBox = ltabPage.Controls[0] as RichTextBox;
            richTextBox.AppendText("");
            int start = richTextBox.SelectionStart;
            if (start < 0) start = 0;
            richTextBox.AppendText(x); // Set the current text
            int end = richTextBox.SelectionStart; // Get the new caret position
            richTextBox.SelectionStart = start; // Set the caret position to the start
            richTextBox.SelectionLength = end - start; // Select the desired number of characters
            richTextBox.SelectionColor = forecolor;
            richTextBox.SelectionStart = end;
            richTextBox.SelectionLength = 0;
            richTextBox.Focus();
            richTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Clears the tab's box, then reuses OutTextToTab, which looks the tab up again by name.
        /// </summary>
        public void SetTextToTab(string sname, string x, Color forecolor)
        {
            TabPage ltabPage = null;
            foreach (TabPage tabPage in m_tabControl.Controls)
                if (tabPage.Name == sname)
                {
                    ltabPage = tabPage;
                    break;
                }
            if (ltabPage == null) return;
            RichTextBox richTextBox = ltabPage.Controls[0] as RichTextBox;
            richTextBox.Clear();

            OutTextToTab(sname, x, forecolor);
        }

        private MenuItem m_UndoMenuItem;
        private MenuItem m_RedoMenuItem;
        private MenuItem m_CutMenuItem;
        private MenuItem m_CopyMenuItem;
        private MenuItem m_PasteMenuItem;
        private MenuItem m_ClearMenuItem;
        /// <summary>
        /// The menu is attached only to the Output tab's box; tabs added by AddTab get none.
        /// </summary>
        private ContextMenu m_ContextMenu = new ContextMenu();

        private void CreateContextMenu()
        {
            m_CutMenuItem =  m_ContextMenu.MenuItems.Add("Cu&t", new EventHandler(this.CutClick));
            m_CopyMenuItem = m_ContextMenu.MenuItems.Add("Cop&y", new EventHandler(this.CopyClick));
            m_PasteMenuItem = m_ContextMenu.MenuItems.Add("&Paste", new EventHandler(this.PasteClick));
            m_ClearMenuItem = m_ContextMenu.MenuItems.Add("&Clear", new EventHandler(this.ClearClick));
            m_ContextMenu.MenuItems.Add("-");
            m_UndoMenuItem = m_ContextMenu.MenuItems.Add("&Undo", new EventHandler(this.UndoClick));
            m_RedoMenuItem = m_ContextMenu.MenuItems.Add("&Redo", new EventHandler(this.RedoClick));

            m_richTextBox.ContextMenu = m_ContextMenu;
            m_ContextMenu.Popup += new EventHandler(this.OnPopup); 
        }

        /// <summary>
        /// Runs each time the menu opens, so the enabled state reflects the clipboard, the
        /// selection and the undo history at that moment.
        /// </summary>
        private void OnPopup(object sender, EventArgs e)
        {
            m_PasteMenuItem.Enabled = m_richTextBox.CanPaste(DataFormats.GetFormat(DataFormats.Text));
            bool enableCutAndCopy = m_richTextBox.SelectionLength > 0;
            m_CutMenuItem.Enabled = enableCutAndCopy;
            m_CopyMenuItem.Enabled = enableCutAndCopy;
            m_UndoMenuItem.Enabled = m_richTextBox.CanUndo;
            m_RedoMenuItem.Enabled = m_richTextBox.CanRedo;
        }

        private void UndoClick(object sender, EventArgs e) 
        {
            m_richTextBox.Undo();
        }

        private void RedoClick(object sender, EventArgs e) 
        {
            m_richTextBox.Redo();
        }

        private void CutClick(object sender, EventArgs e) 
        {
            m_richTextBox.Cut();
        }

        private void CopyClick(object sender, EventArgs e) 
        {
            m_richTextBox.Copy();
        }

        private void PasteClick(object sender, EventArgs e) 
        {
            m_richTextBox.Paste();
        }

        private void ClearClick(object sender, EventArgs e)
        {
            m_richTextBox.Clear();
        }


    }
}
