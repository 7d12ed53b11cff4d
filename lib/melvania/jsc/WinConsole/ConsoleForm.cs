/*
 * Hosts one docked ucConsole in a resizable window and forwards nearly every console, progress,
 * compute and logging member to it, so the form adds little state of its own beyond a static "last
 * created" reference, a maintenance flag and the HideOnClose setting. Closing is routed through
 * the console, which can veto it and make the form hide instead. History keeps a bounded list of
 * strings with no duplicates and a cursor that wraps around in both directions. RTextContextMenu
 * gives a RichTextBox Cut, Copy, Paste and Clear items whose enabled state is refreshed each time
 * the menu pops up.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using melvania.lib.Gen;
using melvania.jsc.Evaluator;
using norlania.valsato.ispc;

namespace melvania.jsc.WinConsole
{
	public class ConsoleForm : System.Windows.Forms.Form, ILogWinEx
	{
        private ucConsole m_ucConsole;
        /// <summary>
        /// Set by every constructor and cleared in Dispose only while it still points at the
        /// disposing form, so Last returns the newest form or null once that one is disposed; an
        /// older form is never restored.
        /// </summary>
        protected static ConsoleForm ms_last;
        
		private System.ComponentModel.Container components = null;
        private bool m_maint;

        /// <summary>Hide on Close event</summary>
        public bool HideOnClose;

        public ConsoleForm()
		{
            ms_last = this;

            m_ucConsole = new ucConsole();
            m_ucConsole.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add( m_ucConsole );

            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            ShowInTaskbar = true;
            // Every close attempt passes through onClosing, which may cancel it.
            Closing += new System.ComponentModel.CancelEventHandler(onClosing);
     
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(488, 437);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}

            // Disposing an older form leaves a newer form's reference untouched.
            if( this == ms_last )
                ms_last = null;

			base.Dispose( disposing );
		}

        public bool CheckUB(bool clear)
        {
            return m_ucConsole.CheckUB(clear);
        }

        public void StartCompute()
        {
            m_ucConsole.StartCompute();
        }

        public void StopCompute()
        {
            m_ucConsole.StopCompute();
        }

        public void DoEvents()
        {
            m_ucConsole.DoEvents();
        }

        public virtual void OutText(string x, System.Drawing.Color forecolor, bool bToScreen)
        {
            m_ucConsole.OutText(x, forecolor, bToScreen);
        }

        public virtual bool Maint
        {
            get { return m_maint; }
            set { m_maint = value; }
        }

        public virtual TextWriter LogMaint
        {
            // While Maint is true maintenance output goes to LogEx, otherwise to Log.
            get { return m_maint ? LogEx : Log; }
        }

        public virtual TextWriter Log
        {
            get { return m_ucConsole.Log; }
            // Assignments are ignored, so both writers always come from the console.
            set { }
        }

        public virtual TextWriter LogEx
        {
            get { return m_ucConsole.LogEx; }
            set { }
        }


       #region IProgress Members

        /// <summary>
        /// These explicit implementations are reachable only through an IProgress or IProgress1
        /// reference and simply pass through to the console.
        /// </summary>
        void IProgress.SetProgress(int val)
        {
            ((IProgress)m_ucConsole).SetProgress(val);
        }

        int IProgress1.Progress { get { return ((IProgress1)m_ucConsole).Progress; } }

        void IProgress1.Increment(int val )
        {
            ((IProgress1)m_ucConsole).Increment(val);
        }

        /// <summary>
        /// Exposes the console itself as the progress target.
        /// </summary>
        public IProgress1 ProgressWindow { get { return m_ucConsole; } }

        void IProgress.SetText(string txt)
        {
            ((IProgress)m_ucConsole).SetText(txt);
        }

        int IProgress.ProgressMax
        {
            get { return ((IProgress)m_ucConsole).ProgressMax; }
            set { ((IProgress)m_ucConsole).ProgressMax = value; }
        }

        #endregion


        #region ICompute Members

        /// <summary>
        /// The accessors attach handlers straight to the console's events, so the console raises
        /// them, not the form.
        /// </summary>
        public event FVV OnStartCompute
        {
            add { m_ucConsole.OnStartCompute += value; }
            remove { m_ucConsole.OnStartCompute -= value; }
        }
        public event FVV OnStopCompute
        {
            add { m_ucConsole.OnStopCompute += value; }
            remove { m_ucConsole.OnStopCompute -= value; }
        }

        public virtual FCheckUB checkUB {
            get { return m_ucConsole.checkUB; }
            set { m_ucConsole.checkUB = value; }
        }
        #endregion
        #region ILog Members

        public void LogOpen(string fn, bool qcrypt)
        {
            m_ucConsole.LogOpen(fn, qcrypt);
        }
        public void LogOpen( EnvironmentDescription _env, bool qcrypt )
        {
            m_ucConsole.LogOpen( _env, qcrypt );
        }
        public IGetLogData GetLogWrapper()
        {
            return m_ucConsole.GetLogWrapper();
        }

        public void LogClose()
        {
            m_ucConsole.LogClose();
        }

        public virtual TextWriter FileLog { get { return m_ucConsole.FileLog; } }


        public TextWriter Out { get { return m_ucConsole.Out; } }
        public TextWriter Err { get { return m_ucConsole.Err; } }

        #endregion
        protected void
        onClosing(object sender, CancelEventArgs e)
        {
            // The console decides from HideOnClose whether to veto; true cancels the close and
            // hides the form, so it can be shown again later, while false lets it close normally.
            bool b = m_ucConsole.TstClosing( HideOnClose );
            e.Cancel = b;
            if( b )
                Hide();
        }


        public IEvaluator evaluator
        {
            get
            {
                return m_ucConsole.evaluator;
            }
            set
            {
                m_ucConsole.evaluator = value;
            }
        }

        public static ConsoleForm
        Last { get { return ms_last; } }

        public string LogFileName { get { return m_ucConsole.LogFileName; } }
        public LogWin LogWin { get { return m_ucConsole.LogWin; } }
        public bool InExec { get { return m_ucConsole.InExec; } }
        public int LastError { get { return m_ucConsole.LastError; } set { m_ucConsole.LastError = value; } }
        public RichTextBox TxtOut { get { return m_ucConsole.TxtOut; } }
        public RichTextBox TxtIn { get { return m_ucConsole.TxtIn; } }
        public int LastErrorLength { get { return m_ucConsole.LastErrorLength; } set { m_ucConsole.LastErrorLength = value; } }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Only showing is propagated; hiding the form does not set the console invisible.
            if( Visible )
            {
                m_ucConsole.Visible = true;
            }
        }
	}

    public class History
    {
        System.Collections.Specialized.StringCollection m_hs;
        /// <summary>
        /// -1 only after Clear, when the list is empty; after Add it equals Count, one past the
        /// newest entry.
        /// </summary>
        int     m_idx;
        int     m_maxlen = 128;

        public History()
        {
            Clear();
        }

        public void
        Clear()
        {
            m_hs = new System.Collections.Specialized.StringCollection();
            m_idx = -1;
        }

        public string
        this[int i]
        {
            get
            {
                if( i >= 0 && i < m_hs.Count )
                    return m_hs[i];
                // Out-of-range indexes give null rather than throwing.
                return null;
            }
        }

        public int
        MaxLen
        {
            get { return m_maxlen; }
            // Values of 1 or less are ignored; lowering the limit trims nothing until the next
            // Add.
            set { if( value > 1 ) m_maxlen = value; }
        }

        public bool
        IsEmpty { get { return m_hs.Count == 0; } }

        public int
        Count
        {
            get
            {
                return m_hs.Count;
            }
        }

        public int
        Idx { get { return m_idx; } }

        public void
        MoveToBegin()
        {
            m_idx = 0;
        }

        public void
        MoveToEnd()
        {
            m_idx = m_hs.Count;
        }

        public void
        Add( string s )
        {
            // A repeated entry is moved to the end rather than stored twice.
            int i = m_hs.IndexOf( s );
            if( i >= 0 )
                m_hs.RemoveAt( i );

            m_hs.Add( s );
            // Oldest entries are dropped from the front; with MaxLen 3 and a,c,b, adding d gives
            // c,b,d.
            while( m_hs.Count > m_maxlen )
                m_hs.RemoveAt( 0 );
            // Leaving the cursor one past the end makes the next Prev return the newest entry and
            // the next Next wrap to the oldest.
            MoveToEnd();
        }

        public string
        Next()
        {
            if( IsEmpty )
                return "";
            m_idx++;
            // Forward wrap: with a,b,c and the cursor at 3, Next sets it to 4, which resets it to
            // 0 and returns "a".
            if( m_idx >= m_hs.Count )
                m_idx = 0;
            return m_hs[m_idx];
        }

        public string
        Prev()
        {
            if( IsEmpty )
                return "";
            // Backward wrap: at index 0 the cursor jumps to Count, so the decrement lands on the
            // newest entry.
            if( m_idx == 0 )
                m_idx = m_hs.Count;
            m_idx--;
            return m_hs[m_idx];
        }
    }

    public class RTextContextMenu : ContextMenu
    {
        RichTextBox rtx;

        public RTextContextMenu( RichTextBox ctl )
        {
            rtx = ctl;

            // OnPopup addresses these items by position (0 Cut, 1 Copy, 2 Paste), so the order of
            // these Add calls must be kept.
            MenuItems.Add("Cu&t", new EventHandler(CutClick));
            MenuItems.Add("Cop&y", new EventHandler(CopyClick));
            MenuItems.Add("&Paste", new EventHandler(PasteClick));
            MenuItems.Add("&Clear", new EventHandler(ClearClick));
            Popup += new EventHandler(OnPopup);
        }

        void OnPopup(object sender, EventArgs a)
        {
            if( rtx == null )
                return;
            // Paste is enabled only when the clipboard holds text the box accepts.
            MenuItems[2].Enabled = rtx.CanPaste(DataFormats.GetFormat(DataFormats.Text));
            bool bw = rtx.SelectionLength > 0;
            // Cut needs a selection and an editable box; Copy needs only a selection; Clear is
            // never disabled.
            MenuItems[0].Enabled = bw && !rtx.ReadOnly;
            MenuItems[1].Enabled = bw;
        }

        void DummyClick(object sender, EventArgs a)
        {
            if( rtx == null )
                return;
            MessageBox.Show( rtx.Name );
        }

        void CutClick(object sender, EventArgs a)
        {
            if( rtx == null )
                return;
            // Each handler acts on the box given to the constructor, not on the control the menu
            // was shown for.
            rtx.Cut();
        }

        void CopyClick(object sender, EventArgs a)
        {
            if( rtx == null )
                return;
            rtx.Copy();
        }

        void PasteClick(object sender, EventArgs a)
        {
            if( rtx == null )
                return;
            rtx.Paste();
        }

        void ClearClick(object sender, EventArgs a)
        {
            if( rtx == null )
                return;
            rtx.Clear();
        }
    }

    /// <summary>
    /// Обработчик события изменения прогресса
    /// </summary>
    public delegate void ProgressEventHandler( int val );
}
