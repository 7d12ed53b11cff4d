using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using melvania.lib.Gen;
using melvania.jsc.Evaluator;

namespace melvania.jsc.WinConsole {
  /// <summary>
  /// The ucConsole class is an User control, which utilizes Winform console
  /// functionality Like output sending, exect requested input string, set up
  /// and use console input history.
  /// </summary>
  public class ucConsole : UserControl, ILogWinEx, ILogWin, IProgress1, IProgress, ICompute, ILog {
    /// <summary>
    /// Per instance: only a console built with an external-controls constructor skips creating its
    /// own status bar and progress bar.
    /// </summary>
    private bool m_bExtControls = false;

        /// <summary>
        /// Null until the environment overload of LogOpen has run, and reset to null by LogClose.
        /// </summary>
        public norlania.valsato.ispc.IGetLogData GetLogWrapper() {
            return logWrapper;
        }

        public string LogFileName {
            get {
                // Falls back to the plain file name when no environment-based log wrapper is
                // active.
                return logWrapper != null ? logWrapper.GetLogName() : m_logfileName;
                }
        }

        /// <summary>
        /// The wrapper is closed only when a file writer exists, and both references are cleared so
        /// a second call does nothing.
        /// </summary>
        public void LogClose() {
            if (m_logfile != null) {
                m_logfile.Close();
                if (logWrapper != null) logWrapper.Close();
                m_logfile = null;
                logWrapper = null;
                }
        }
        /// <summary>
        /// A null name gives a synchronized null writer, so output code keeps working without
        /// writing anything.
        /// </summary>
        public void LogOpen(string fn, bool qcrypt) {
            LogClose();
            m_logfileName = fn;
            m_logcrypt = qcrypt;
            if (fn != null) {
                m_logfile = qcrypt ? (TextWriter)new StreamWriter(new norlania.lib.log.EncryptedStream(fn, true))
                                   : new StreamWriter(fn, false);
                // Wrapped because log writes arrive from evaluator threads and from the UI thread.
                m_logfile = TextWriter.Synchronized(m_logfile);
                }
            else
                m_logfile = TextWriter.Synchronized(TextWriter.Null);
            }
        /// <summary>
        /// The log name, date template and media come from the environment; the console copy is
        /// turned off because this control already writes to its own output box.
        /// </summary>
        public void LogOpen(EnvironmentDescription _env, bool qcrypt) {
            LogClose();
            this.logWrapper = new norlania.valsato.media.m_Log() { LogName=".log", DateTemplate = "yyyy_MM_dd_HH_mm",
                        media = new norlania.valsato.media.FixedMedia(_env),
                      CopyIntoConsole = false,
                      Encrypted = qcrypt
                    };
            m_logfile=TextWriter.Synchronized(new StreamWriter(logWrapper));
            }
    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.Panel m_panel;
    private System.Windows.Forms.RichTextBox txtout;
    private System.Windows.Forms.Splitter m_splitter;
    private System.Windows.Forms.RichTextBox txtin;
    private System.Windows.Forms.StatusBar m_statusBar;
    private System.Windows.Forms.StatusBarPanel m_statusBarPanL;
    private System.Windows.Forms.ToolStripStatusLabel m_statusBarPanLExt;
    private System.Windows.Forms.StatusBarPanel m_statusBarPanR;
    private System.Windows.Forms.ProgressBar m_progressBar;
    private System.Windows.Forms.ToolStripProgressBar m_progressBarExt;
    private int m_stbVal, m_lastVal;
    private string m_stbText;
    private bool m_needSetText;
    System.Threading.Timer m_ProgressTimer=null;
    bool m_runTim;
    #region Form Initialization and Cleanup
    protected History m_history; 
    protected int m_execCnt;
    protected static int ms_ubcnt;
    /// <summary>
    /// The three VOut writers take this control, so they must be created after InitializeComponent
    /// has built txtout.
    /// </summary>
    private void FirstInit() {
      evaluator = Copier.It;
      m_history = new History();

        // The last VOut argument is false only for the file writer, which is the one handed out as
        // Out.
        m_werr = new VOut(this, System.Drawing.Color.Red, true);
        m_wout = new VOut(this, System.Drawing.Color.Black, true);
        m_wout_File = new VOut(this, System.Drawing.Color.Black, false);

      initHandlers();
      TxtIn.ContextMenu = new RTextContextMenu(TxtIn);
      TxtOut.ContextMenu = new RTextContextMenu(TxtOut);
      }
    protected TextWriter m_wout;
    protected TextWriter m_wout_File;
    protected TextWriter m_werr, m_logfile;
    public    IEvaluator    evaluator;
    public    norlania.valsato.media.m_Log logWrapper;
    protected string        m_logfileName;
    protected bool          m_logcrypt;
    public int LastError = -1, LastErrorLength;

    public ucConsole() {
      InitializeComponent();
      FirstInit();
      } // of Constructor ucConsole
    /// <summary>
    /// The flag must be set before InitializeComponent so it does not build its own status bar; the
    /// external controls are assigned afterwards.
    /// </summary>
    public ucConsole(StatusBarPanel textBar, ProgressBar progressBar) {
        m_bExtControls = true;
      InitializeComponent();
        m_progressBar = progressBar;
        m_statusBarPanL = textBar;
      FirstInit();
      } // of Constructor ucConsole
    /// <summary>
    /// Only the ToolStrip fields are set here, so every status and progress member has to check
    /// which pair is non-null.
    /// </summary>
    public ucConsole(ToolStripStatusLabel textBar, ToolStripProgressBar progressBar) {
        m_bExtControls = true;
        InitializeComponent();

        m_progressBarExt = progressBar;
        m_statusBarPanLExt = textBar;
        m_progressBar = null;
        m_statusBarPanL = null;
        FirstInit();
        } // of Constructor ucConsole
    /// <summary>
    /// Clean up used resources.
    /// </summary>
    /// <param name="disposing">true - managed resources are released too</param>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        // The writer is only dropped here, not closed; call LogClose before disposing to flush and
        // close the file.
        if (m_logfile != null)
          m_logfile = null;
        if (components != null)
          components.Dispose();
        // The timer callback touches the status controls, so it must be stopped when the control
        // is disposed.
        if (m_ProgressTimer != null) {
          m_ProgressTimer.Dispose();
          m_ProgressTimer = null;
          }
        }
      base.Dispose(disposing);
      }
    /// <summary>
    /// Initialize components.
    /// Re: MS Code Analysis: tool message on "private System.Windows.Forms.RichTextBox txtin"
    /// Ignore this message. The members are initialized in InitializeComponent()
    /// via VS editor.
    /// </summary>
    private void InitializeComponent() {
    m_panel = new Panel();
    txtout = new RichTextBox();
    m_splitter = new Splitter();
    txtin = new RichTextBox();
    if (!m_bExtControls) {
        m_statusBar = new StatusBar();
        m_progressBar = new ProgressBar();
        m_statusBarPanL = new StatusBarPanel();
        m_statusBarPanR = new StatusBarPanel();
        }
        m_panel.SuspendLayout();
      if (!m_bExtControls) {
        m_statusBar.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.m_statusBarPanL)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.m_statusBarPanR)).BeginInit();
        }
      this.SuspendLayout();
      // 
      // m_panel
      // 
      this.m_panel.AllowDrop = true;
      this.m_panel.Controls.AddRange(new System.Windows.Forms.Control[] {
                  this.txtout,
                  this.m_splitter,
                  this.txtin});
      this.m_panel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_panel.Name = "m_panel";
      this.m_panel.Size = new System.Drawing.Size(488, 415);
      this.m_panel.TabIndex = 1;
      // 
      // txtout
      // 
      this.txtout.AllowDrop = true;
      this.txtout.DetectUrls = false;
      this.txtout.Dock = System.Windows.Forms.DockStyle.Fill;
      this.txtout.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.txtout.HideSelection = false;
      this.txtout.Name = "txtout";
      this.txtout.Size = new System.Drawing.Size(488, 307);
      this.txtout.TabIndex = 1;
      this.txtout.Text = "";
      this.txtout.WordWrap = false;
      this.txtout.ReadOnly = true;
      // 
      // m_splitter
      // 
      this.m_splitter.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.m_splitter.Location = new System.Drawing.Point(0, 307);
      this.m_splitter.Name = "m_splitter";
      this.m_splitter.Size = new System.Drawing.Size(488, 4);
      this.m_splitter.TabIndex = 2;
      this.m_splitter.TabStop = false;
      // 
      // txtin
      // 
      this.txtin.AcceptsTab = true;
      this.txtin.AllowDrop = true;
      this.txtin.DetectUrls = false;
      this.txtin.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.txtin.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.txtin.HideSelection = false;
      this.txtin.Location = new System.Drawing.Point(0, 311);
      this.txtin.Name = "txtin";
      this.txtin.Size = new System.Drawing.Size(488, 104);
      this.txtin.TabIndex = 0;
      this.txtin.Text = "";
      if (!m_bExtControls) {
        // 
        // m_statusBar
        // 
        this.m_statusBar.Controls.AddRange(new System.Windows.Forms.Control[] {
                    this.m_progressBar});
        this.m_statusBar.Location = new System.Drawing.Point(0, 415);
        this.m_statusBar.Name = "m_statusBar";
        this.m_statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                    this.m_statusBarPanL,
                    this.m_statusBarPanR});
        this.m_statusBar.ShowPanels = true;
        this.m_statusBar.Size = new System.Drawing.Size(488, 22);
        this.m_statusBar.TabIndex = 0;
        // 
        // m_progressBar
        // 
        this.m_progressBar.Location = new System.Drawing.Point(250, 2);
        this.m_progressBar.Name = "m_progressBar";
        this.m_progressBar.Size = new System.Drawing.Size(200, 20);
        this.m_progressBar.TabIndex = 0;
        // 
        // m_statusBarPanL
        // 
        this.m_statusBarPanL.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
        this.m_statusBarPanL.Width = 236;
        // 
        // m_statusBarPanR
        // 
        this.m_statusBarPanR.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
        this.m_statusBarPanR.Width = 236;
        }
      // 
      // ucConsole
      // 
      if (!m_bExtControls) { 
        this.Controls.AddRange(new System.Windows.Forms.Control[] {
                      this.m_panel,
                      this.m_statusBar});
        }
        else
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                      this.m_panel});
            
      this.Name = "ConsoleForm";
      this.Text = "JS Console";
      m_panel.ResumeLayout(false);
      if (!m_bExtControls) {
        m_statusBar.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)this.m_statusBarPanL).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.m_statusBarPanR).EndInit();
        }
      this.ResumeLayout(false);
      }
    #endregion
    #region initialization stuff
    /// <summary>
    /// Initialize UI controls event handlers. 
    /// </summary> 
    protected void initHandlers() {
      // Pause is caught in both boxes, so a break can be requested whichever box has focus.
      txtout.KeyDown       += onKeyDownUB;
      txtin.KeyDown       += onKeyDownUB;
      txtin.KeyPress += onKeyPress;
      txtin.KeyDown  += onKeyDown;
     }
    /// <summary>
    /// On Layout event changes progress bar size
    /// to sutable the whole client area
    /// </summary>
    protected override void OnLayout(  LayoutEventArgs lea) {
      base.OnLayout(lea);
      if (!m_bExtControls) {
        // The embedded progress bar is placed over the right panel, 2 pixels past the left panel's
        // width.
        m_progressBar.Location = new Point(m_statusBarPanL.Width+2, 2);
        m_progressBar.Width = m_statusBarPanR.Width;
        }
      }
    #endregion
    #region  Events handling 
    /// <summary>
    /// KeyDown event handler, requests user break on Pause key
    /// </summary>
    /// <param name="sender">event sender object</param> 
    /// <param name="e">event arguments</param> 
    protected void onKeyDownUB(object sender, KeyEventArgs e) {
      if (e.KeyCode == Keys.Pause) { 
        if (InExec){
          // A static counter, so a break request affects every console instance; CheckUB reads it
          // and may reset it.
          ms_ubcnt++;
          StatusText = "User Break requested";
          }
        e.Handled = true;
        }
      }
    /// <summary>
    /// Callback bound to input TextBox keydown event
    /// inside initHandlers
    /// </summary>
    /// <param name="sender">event sender object</param> 
    /// <param name="e">event arguments</param> 
    protected void onKeyDown(object sender, KeyEventArgs e) {
        Keys kp = e.KeyCode;
        switch (kp) {

        // Modified Return, such as Shift+Return, falls through to the text box so multi-line input
        // can be typed.
        case Keys.Return: if (e.Modifiers != Keys.None)
            return;
          Execute();
          e.Handled = true;
          break;
        // Plain Tab recalls history (Shift moves forward) instead of inserting a tab; Alt and Ctrl
        // combinations are left alone.
        case Keys.Tab:
          if (e.Alt || e.Control)
            break;
          if (History.IsEmpty) {
            StatusText = "History is empty";
            break;
            }
          txtin.Clear();
          string s = e.Shift ? History.Next() : History.Prev();
          txtin.Text = s;
          txtin.SelectionStart = s.Length;
          txtin.SelectionLength = 0;
          // Idx is zero-based, so 1 is added for display, for example "Hi: 3 of 5".
          StatusText = string.Format("Hi: {0} of {1}", 1+History.Idx, History.Count);
          break;
        }
      }
    /// <summary>
    /// Callback bound to input TextBox KeyPress event
    /// inside initHandlers.
    /// </summary>
    /// <param name="sender">event sender object</param> 
    /// <param name="e">event arguments</param> 
    protected void onKeyPress(object sender, KeyPressEventArgs e) {
      char ch = e.KeyChar;
      switch (ch) {

      // Return and Tab were handled in KeyDown; swallowing their characters here keeps a newline
      // or tab out of the input.
      case '\r': e.Handled=true; break;
      case '\t': e.Handled=true; break;
        }
      }
    #endregion
    /// <summary>
    /// Clear resource when the Form is about to be closed.
    /// </summary>
    /// <param name="HideOnClose">true - would be hidden insted of closed</param>
    public bool TstClosing(bool HideOnClose) {
      // With a real close, a running evaluation is asked to break and false lets the close go on.
      if (!HideOnClose) {
        if (m_execCnt>0)
          ms_ubcnt++;
        return false;
        }
      if (m_execCnt>0)
        System.Windows.Forms.MessageBox.Show("Execution in progress");
      else
       Hide();
       return true;
      }
    #region Properties
    public RichTextBox TxtOut{
      get {return txtout;}
      } // of property TxtOut
    public RichTextBox TxtIn{
      get {return txtin;}
      } // of property TxtIn
    public History History{
      get {return m_history;}
      } // of property History
    /// <summary>
    /// Checking for User break request
    /// </summary>
    /// <param name="clear">if clear request is true -
    /// the request flag would be off</param>
    /// <returns>true - if so</returns>
    public bool CheckUB(bool clear) {
      // An external delegate, when set, fully replaces the local check.
      if (checkUB!=null) return checkUB(clear); 
      // Pumps messages so the Pause key press can reach onKeyDownUB while the evaluation runs on
      // the UI thread.
      PumpOnOwnThread();
      // True stops the evaluation once the control has been disposed during DoEvents.
      if (IsDisposed)     return true;
      int ubval = ms_ubcnt;
      if (clear) ms_ubcnt = 0;
      return InExec && ubval>0;
      }
    public FCheckUB FCheckUserBreak {
      get {return new FCheckUB(CheckUB);}
      }
    public bool InExec {
      get {return m_execCnt>0;}
      }
    #endregion 
    #region Evaluate
    /// <summary> Called by keydown handler</summary>
    protected void Execute() {
      FlushOut();
      OutSC(txtin.Text , Color.Green);
      NewLine();
      string s;
      Color foreColor = Color.Red;
      Cursor oldCursor = Cursor;
      Cursor = Cursors.WaitCursor;
      bool qlog = true;
      // Execute runs on the UI thread; m_execCnt marks the run so Pause and close requests know an
      // evaluation is active.
      try {
        m_execCnt++;
        object res = evaluator.Eval(txtin.Text);
        // Input is added to history and cleared only after Eval returns; on an exception it stays
        // for editing.
        History.Add(txtin.Text);
        txtin.Clear();
        StatusText = "";
        // DBNull is checked before null so a script null and a missing value print differently.
        if (res is DBNull)   s = "null";
        else if (res == null)   s = "undefined";
        else if (res == EvalReturn.Void) {
            s = "void";
            }
        else                 s = res.ToString();
        // Blue is set only on success; later code treats any other colour as an error.
        foreColor = Color.Blue;
        }
      catch (EvalException e){
        s = "Eval: " + e.Message + "Line: " + e.Line;
        }
      catch (UserBreakException e){
        s = "User Break: " + e.Message + "\n" + e.StackTrace;
        }
      catch (Exception e) {
        s = "Error: " + e.Message + "\n" + e.StackTrace;
        }
      finally {
        m_execCnt--;
        Cursor = oldCursor;
        }
      // A close request handled during DoEvents may have disposed the control while Eval ran.
      if (IsDisposed) return;
      FlushOut();
      // The start of the error text is recorded so callers can select it, and its length is
      // measured after it is written.
      if (foreColor != Color.Blue)
        LastError = txtout.SelectionStart;
      if (qlog){
        OutSC(s , foreColor);
        NewLine();
        }
      if (foreColor != Color.Blue)
        LastErrorLength = txtout.SelectionStart - LastError;
      PumpOnOwnThread();
      txtin.Focus();
      }
    #endregion
    #region Output
    /// <summary>
    /// Invoke _NewLine - out one lined feed to output, TextBox, and to log. 
    /// </summary>
    protected void NewLine() {
        // Invoke needs a window handle; unlike OutSC this does not fall back when the handle is
        // missing.
        Invoke(new MethodInvoker(_NewLine));
        }
    /// <summary>
    /// Invoked via NewLine - out one lined feed to output, TextBox, and to log. 
    /// </summary>
    protected void _NewLine() {
      lock (this) {
        if (m_logfile != null) {
          m_logfile.Write("\r\n");
          m_logfile.Flush();
          }
        if (txtout == null || txtout.IsDisposed)
          return;
        txtout.AppendText("\n");
        }
      }
    /// <summary>
    /// Send string with given forecolor to output (output window and/or stream)
    /// </summary>
    /// <param name="x">string to out</param>
    /// <param name="forecolor">color to use</param>
    protected void OutSC(string x , Color forecolor) {
      // Before a handle exists Invoke would throw, so the write runs directly on the calling
      // thread.
      if (IsHandleCreated)  
        Invoke(new CallOutSC(_OutSC) , x , forecolor);
      else  _OutSC(x , forecolor);
      }
    /// <summary>
    /// Invoked via OutSC  - send string with given forecolor to output
    /// (output window and/or stream)
    /// </summary>
    /// <param name="x">string to out</param>
    /// <param name="forecolor">color to use</param>
    protected void _OutSC(string x , Color forecolor) {
      lock (this) {
        if (IsDisposed) return;
        if (m_logfile != null) {
          m_logfile.Write(x);
          m_logfile.Flush();
          }
        if (txtout == null || txtout.IsDisposed)
          return;
        // Black text is appended without changing the selection colour.
        if (forecolor == Color.Black) {
          txtout.AppendText(x);
          txtout.Focus();
          txtout.ScrollToCaret();
          return;
          }
        // Appending an empty string moves the caret to the end, so SelectionStart marks where the
        // new text starts.
        txtout.AppendText("");
        int start = txtout.SelectionStart;
        txtout.AppendText(x);
        int stop  = txtout.SelectionStart;
        // The newly appended range is selected to colour it, then the caret goes back to the end
        // with no selection.
        txtout.SelectionStart = start;
        txtout.SelectionLength = stop-start;
        txtout.SelectionColor = forecolor;
        txtout.SelectionStart=stop;
        txtout.SelectionLength = 0;
        txtout.Focus();
        txtout.ScrollToCaret();
        }
      }
    /// <summary>
    /// Text writer for regular output
    /// </summary>
    public TextWriter Out {
      get {return m_wout_File;}
      }
    /// <summary>
    /// Test writer for regular output to screen only
    /// </summary>
    public TextWriter OutEx {
      get {return m_wout;}
      }
    /// <summary>
    /// Text writer for usage as  error output
    /// </summary>
    public TextWriter Err {
      get {return m_werr;}
      }
    /// <summary> Wait for all output commit.</summary>
    public void FlushOut() {
      Err.Flush();
      Out.Flush();
      }
    [System.Obsolete("use ConsoleForm Out")]
    public void Msg(string txt) { 
       Msg(Color.DarkRed, txt); 
       }
    [System.Obsolete("use ConsoleForm Out")]
    public void Msg(Color c, string txt) {
      FlushOut();
      OutSC(txt , c);
      NewLine(); 
      }
    #endregion
    private delegate void CallOutSC(string x , Color forecolor);
    private delegate void Set0Arg();
    private delegate void Set1Arg(object o);
    private delegate void _CallOutText(string x , Color forecolor , bool bToScreen);
    private void _SetProgresMax(object stbVal) {
        var vals = (int)stbVal;
        if (m_progressBarExt == null)
            m_progressBar.Maximum = vals;
        else
            m_progressBarExt.Maximum = vals;
        }
    #region IProgress Members

    int IProgress.ProgressMax {
        get { 
            // Reads the embedded bar first and the ToolStrip bar otherwise.
            return m_progressBar!=null ? m_progressBar.Maximum : m_progressBarExt.Maximum;
            }
        set { 
            if (m_progressBar != null) m_progressBar.Maximum = value;
            else if (m_statusBarPanLExt != null &&  m_statusBarPanLExt.Owner.InvokeRequired) {
                m_statusBarPanLExt.Owner.Invoke(new Set1Arg(_SetProgresMax), value);
                }
            else
                m_progressBarExt.Maximum = value;
            }
        }

    void IProgress.SetProgress(int val) {
      // A 500 ms timer applies pending values, so frequent progress calls cost only a field write.
      if (m_ProgressTimer == null)
          m_ProgressTimer = new System.Threading.Timer(_showProgress, null, 500,500);
      m_stbVal = val;
      PumpOnOwnThread();
      }
    private void _SetText(object arg) {
        if (m_statusBarPanL != null)
            m_statusBarPanL.Text = (string)arg;
        else
            m_statusBarPanLExt.Text = (string)arg;
        }
    public string StatusText {
        get { return m_needSetText ? m_stbText : m_statusBarPanL == null ? m_statusBarPanLExt.Text : m_statusBarPanL.Text; }
      set {
        if (m_ProgressTimer == null) 
          m_ProgressTimer = new System.Threading.Timer(_showProgress, null, 500, 500);
        m_stbText = value;
        m_needSetText = true;
        }
      }
    /// <summary>
    /// The timer fires on a thread-pool thread; m_runTim skips a tick that overlaps a running one.
    /// </summary>
    private void _showProgress(object _obj) {
      if (m_runTim)
        return;
      m_runTim = true;
      if (m_stbVal != m_lastVal) {
        m_lastVal = m_stbVal;
        if (m_statusBarPanLExt != null && m_statusBarPanLExt.Owner.InvokeRequired)
            m_statusBarPanLExt.Owner.Invoke(new Set0Arg(_SetProgress));
        else if (m_progressBar != null && m_progressBar.InvokeRequired)
            m_progressBar.Invoke(new Set0Arg(_SetProgress));
        else
            _SetProgress();
        }
      if (m_needSetText) {
        m_needSetText = false;

        if (m_statusBarPanL != null) {
            if (m_statusBarPanL.Parent.InvokeRequired)
                m_statusBarPanL.Parent.Invoke(new Set1Arg(_SetText), m_stbText);
            else
                m_statusBarPanL.Text = m_stbText;
            }
        else if (m_statusBarPanLExt.Owner.InvokeRequired)
            m_statusBarPanLExt.Owner.Invoke(new Set1Arg(_SetText), m_stbText);
        else
            m_statusBarPanLExt.Text = m_stbText;
            
        }
      m_runTim = false;
      }
    public void _SetProgress() {
        ProgressBar pb;
        if (m_progressBarExt == null)
            pb=m_progressBar;
        else
            pb=m_progressBarExt.ProgressBar;
      // Clamped into the bar's range, for example 150 with Maximum 100 shows 100, so Value never
      // throws.
      int val = Math.Min(pb.Maximum, Math.Max(pb.Minimum, m_stbVal));
      pb.Value = val;
      m_lastVal = m_stbVal;
      }
    void IProgress.SetText(string txt) {StatusText = txt;
      PumpOnOwnThread();
      }

    #endregion
    #region ProgressWindow Members
    int IProgress1.Progress {
        get { 
            return m_progressBar==null ? m_progressBarExt.Value : m_progressBar.Value;
               }
      }

    void IProgress1.Increment(int val) {
        if (m_progressBar != null)
            m_progressBar.Increment(val);
        else
            m_progressBarExt.Increment(val);
      }

    public IProgress1 ProgressWindow{get{return (IProgress1)this;}}
    #endregion
    #region LogWin members
    LogWin  m_lw;
    /// <summary>
    /// Created on first use and then reused.
    /// </summary>
    public LogWin LogWin{get {return m_lw ?? (m_lw = new LogWin(Out, OutEx, ProgressWindow, FCheckUserBreak)); }
      }
    private bool m_maint;
    public   virtual bool       Maint{get{return m_maint;}set {m_maint=value;}}
    public virtual TextWriter LogMaint{get{ return m_maint ? LogEx : Log;}}
    public virtual TextWriter       Log{get{return Out;} set{}}
    public virtual TextWriter   FileLog{get{return m_logfile;} }
    public virtual TextWriter     LogEx{get{return OutEx;}set{}}
    public event FVV OnStartCompute;
    public event FVV OnStopCompute;
    public void StartCompute() {if (OnStartCompute!=null) OnStartCompute();}
    public void StopCompute () {if (OnStopCompute!=null ) OnStopCompute();}
    /// <summary>
    /// Call <see cref="System.Windows.Forms.Application.DoEvents()"/>
    /// </summary>
    public void DoEvents(){ PumpOnOwnThread(); }
    /// <summary>
    /// Pumps the window messages only on the control's own thread. On Windows a pump on another
    /// thread handles that thread's (empty) queue; Mono's X11 driver has one queue for the process,
    /// so a worker thread pumping it (progress and status from a processing thread) takes the
    /// events the window thread waits for and both stop.
    /// </summary>
    void PumpOnOwnThread() {
      if (!InvokeRequired)
        System.Windows.Forms.Application.DoEvents();
      }
    /// <summary>
    /// Delegate to check user break. May be overriden when parrent 
    /// <see cref="ILogWin"/> object is teretved
    /// </summary>
    public virtual FCheckUB checkUB{get{return m_checkUB;} set{m_checkUB=value;}}
    public FCheckUB m_checkUB;

    public virtual void OutText(string x , Color forecolor , bool bToScreen) {
      // Screen output is queued and applied on the UI thread; everything else goes straight to the
      // log file.
      if (bToScreen && !IsDisposed && IsHandleCreated) {
        Enqueue(x, forecolor, bToScreen);
        return;
        }
      _OutText(x , forecolor , bToScreen);
      }
    protected void _OutText(string x , Color forecolor , bool bToScreen) {
        if (bToScreen && !IsDisposed) {
        _OutSC(x, forecolor);
        return;
        }
      if (m_logfile != null) {
        // After a failed write the log is reopened as LogOpen opened it (through the media log, or
        // the file in append mode, encrypted if it was; synchronized) and retried once; if reopening
        // or the retry fails the text is dropped.
        bool reopened = false;
        while (true) {
          try {
            m_logfile.Write(x);
            m_logfile.Flush();
            break;
            }
          catch (Exception) {
            try {
              if (reopened)
                break;
              m_logfile.Close();
              m_logfile = TextWriter.Synchronized(logWrapper != null ? new StreamWriter(logWrapper)
                                                : m_logcrypt ? (TextWriter)new StreamWriter(new norlania.lib.log.EncryptedStream(m_logfileName, false))
                                                : new StreamWriter(m_logfileName, true));
              reopened = true;
              continue;
              }
            catch (Exception) {}
            }
          break;
          }
        }
      }
    /// <summary>
    /// Counter for enqueued  output text requests.
    /// Only for tests
    /// </summary>
    public int OutQueueCount {
        get {
            return outq.Count;
            }
        }
    protected System.Collections.Generic.Queue<OutTextRequest> outq = new System.Collections.Generic.Queue<OutTextRequest>();
    public void Enqueue(string x , Color forecolor , bool bToScreen) {
        OutTextRequest r = new OutTextRequest(x, forecolor, bToScreen);
        int cnt;
        lock (outq) {
            cnt = outq.Count;
            outq.Enqueue(r);
            } 
        // Only the call that finds the queue empty schedules Dequeue, so one drain loop handles a
        // burst.
        if (cnt == 0)
            BeginInvoke(new MethodInvoker(this.Dequeue));
        }
    /// <summary>
    /// Queuen based callbeck. One of initial request into.
    /// Enqueue call has invoked - it is run into forms thread,
    /// Then due to loop of queuen requestes
    /// are dequeued from queue and processed.
    /// </summary>
    public void Dequeue() {
        int cnt = 0;
        OutTextRequest r = default(OutTextRequest);
        while (true) {
            // The head stays queued until it is written, so Enqueue sees a non-empty queue and
            // does not schedule a second drain.
            lock (outq) {
                if (cnt != 0)
                    outq.Dequeue();
                cnt = outq.Count;
                if (cnt > 0)
                    r = outq.Peek();
                }
            if (cnt == 0)
                break;
            _OutText(r.Text, r.ForeColor, r.ToScreen);
            }
        }
    #endregion
    }
}
