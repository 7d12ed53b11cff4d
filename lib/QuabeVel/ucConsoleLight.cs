/*
 * A Windows Forms console control that shows text in a read-only rich text box and can mirror it
 * to a plain or encrypted log file. Text enters through OutText: screen output from any thread is
 * queued by Enqueue and drained in order on the UI thread by Dequeue, and text not meant for the
 * screen goes straight to the log file in _OutText. _OutSC does the actual display, writing to the
 * log file first and then appending to the box, colouring non-black text. LogOpen, LogClose and
 * ToggleLog manage the log file. StartCompute and StopCompute raise the compute events, and the
 * progress members do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace QuabeVel
{
	public class ucConsoleLight : System.Windows.Forms.UserControl, melvania.lib.Gen.ILogWinEx
	{
		private System.Windows.Forms.Panel m_panel;
		private System.Windows.Forms.RichTextBox txtout;

		protected System.IO.TextWriter          m_wout;
		protected System.IO.TextWriter          m_wout_File;
		protected System.IO.TextWriter          m_werr;
		protected System.IO.TextWriter			m_logfile;
		protected string						m_logfileName;
		protected bool							m_logcrypt;
		/// <summary>
		/// Closed and cleared by LogClose, and exposed through GetLogWrapper as its log data
		/// interface.
		/// </summary>
		protected norlania.valsato.media.m_Log       logWrapper;

		public norlania.valsato.ispc.IGetLogData GetLogWrapper()
		{
			return logWrapper;
		}

		private melvania.lib.Gen.LogWin	m_lw;
		public void LogClose()
		{
			if (m_logfile != null)
			{
				m_logfile.Close ();
				m_logfile = null;
				m_logfileName = null;
			}
			if (logWrapper != null)
			{
				logWrapper.Close ();
				logWrapper = null;
			}
		}

		/// <summary>
		/// Any previous file is closed first. A plain file is overwritten, an encrypted one is
		/// created through EncryptedStream, and a null name installs a null writer, so m_logfile is
		/// non-null but discards writes; in every case the writer is synchronized for use from
		/// several threads.
		/// </summary>
		public void LogOpen(string fn, bool qcrypt)
		{
			LogClose ();
			m_logfileName = fn;
			m_logcrypt = qcrypt;
			if (fn != null)
				m_logfile = System.IO.TextWriter.Synchronized (qcrypt ? 
					(TextWriter)new System.IO.StreamWriter (new norlania.lib.log.EncryptedStream (fn, true)) :
					new System.IO.StreamWriter (fn, false));
			else
				m_logfile = System.IO.TextWriter.Synchronized (System.IO.TextWriter.Null);
		}

		public string LogFileName
		{
			get { return m_logfileName; }
		}

		public void LogOpen(melvania.lib.Gen.EnvironmentDescription _env, bool qcrypt)
		{
			// Only the file-name overload is supported here; this one always throws.
			throw new Exception ("Unsupported use of LogOpen in ucConsole");
		}

		/// <summary>
		/// Acts as an on/off switch: with a log open it closes it and returns false; otherwise it
		/// asks for a file, returns false if the dialog is cancelled, and returns true once the
		/// chosen file is open for overwriting.
		/// </summary>
		public bool ToggleLog()
		{
			if (m_logfile != null)
			{
				m_logfile.Close ();
				m_logfile = null;
				return false;
			}

			SaveFileDialog saveFileDlg = new SaveFileDialog();
			saveFileDlg.AddExtension = true;
			saveFileDlg.Title = "Choose log file";
			saveFileDlg.Filter = "Log files (*.txt)|*.txt";
			saveFileDlg.FileName = "LogFile";
			saveFileDlg.CheckPathExists = true;
			saveFileDlg.OverwritePrompt = true;
			saveFileDlg.FilterIndex = 1;
			saveFileDlg.RestoreDirectory = true;

			if (saveFileDlg.ShowDialog() != DialogResult.OK)
				return false;

			m_logfile = System.IO.TextWriter.Synchronized(new System.IO.StreamWriter(saveFileDlg.FileName, false));
			return true;
		}

		void FirstInit()
		{
			// Err writes in red, and the other two writers in black.
			m_werr 		 = new melvania.lib.Gen.VOut(this, Color.Red,   true);
			m_wout 		 = new melvania.lib.Gen.VOut(this, Color.Black, true);
			m_wout_File  = new melvania.lib.Gen.VOut(this, Color.Black, false);
			initHandlers();
			TxtOut.ContextMenu = new RTextContextMenu(TxtOut);
		}

		/// <summary>
		/// Shared between the threads that enqueue and the UI-thread drain; access is guarded by
		/// locking the queue itself.
		/// </summary>
		protected Queue<OutTextRequest> outq = new Queue<OutTextRequest>();
		public ucConsoleLight (ToolStripStatusLabel textBar, ToolStripProgressBar progressBar)
		{
			InitializeComponent();
			FirstInit();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (m_logfile != null)
				{
					m_logfile = null;
				}
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_panel = new System.Windows.Forms.Panel();
			this.txtout = new System.Windows.Forms.RichTextBox();
			this.m_panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_panel
			// 
			this.m_panel.AllowDrop = true;
			this.m_panel.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.txtout});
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
			this.txtout.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtout.HideSelection = false;
			this.txtout.Name = "txtout";
			this.txtout.Size = new System.Drawing.Size(488, 307);
			this.txtout.TabIndex = 1;
			this.txtout.Text = "";
			this.txtout.WordWrap = false;
			this.txtout.ReadOnly = true;
			// 
			// ConsoleForm
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.m_panel});
			this.Name = "ConsoleForm";
			this.Text = "JS Console";
			this.m_panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}


		protected void initHandlers()
		{
		}

		protected override void OnLayout(LayoutEventArgs lea)
		{
			base.OnLayout (lea);
		}

		public RichTextBox TxtOut
		{
			get { return txtout; }
		}

		public bool CheckUB(bool clear)
		{
			return true;
		}

		protected void NewLine()
		{
			// Invoke runs _NewLine on the UI thread and waits for it to finish.
			this.Invoke(new MethodInvoker(_NewLine), null);
		}
		protected void _NewLine()
		{
			lock(this)
			{
				if (m_logfile != null)
				{
					m_logfile.Write ("\r\n");
					m_logfile.Flush ();
				}
				if (txtout == null || txtout.IsDisposed)
					return;
				txtout.AppendText ("\n");
			}
		}
		private	delegate void CallOutSC(string x, Color forecolor);
		protected void OutSC(
			string   x,
			Color forecolor
			)
		{
			// Before the handle exists Invoke cannot marshal, so the text is written directly on
			// the calling thread.
			if (this.IsHandleCreated)
				this.Invoke(new CallOutSC(_OutSC), new object[]{x, forecolor});
			else
				_OutSC(x, forecolor);
		}

		protected void _OutSC(
			string   x,
			Color forecolor
			)
		{
			lock(this)
			{
				if(this.IsDisposed)
					return;

				if(m_logfile != null)
				{
					m_logfile.Write (x);
					m_logfile.Flush ();
				}
				if (txtout == null || txtout.IsDisposed)
					return;
				// Black text is appended in the box's current colour; other colours need the
				// selection steps below.
				if(forecolor == System.Drawing.Color.Black)
				{
						txtout.AppendText(x);
						txtout.Focus ();
						txtout.ScrollToCaret();
				}
				else
				{
					// Appending places the caret at the end, so ostart and nend bracket exactly
					// the new text, which is then selected, recoloured and deselected with the
					// caret left at the end; for example, with 12 characters already shown and a
					// 5-character x, ostart is 12 and nend is 17.
					txtout.AppendText("");
					int ostart = txtout.SelectionStart;
					txtout.AppendText(x);
					int nend = txtout.SelectionStart;
					txtout.SelectionStart = ostart;
					txtout.SelectionLength = nend - ostart;
					txtout.SelectionColor = forecolor;
					txtout.SelectionStart = nend;
					txtout.SelectionLength = 0;
					txtout.Focus ();
					txtout.ScrollToCaret();
				}
			}
		}

		public System.IO.TextWriter Out
		{
			get { return m_wout_File; }
		}

		public System.IO.TextWriter OutEx
		{
			get { return m_wout; }
		}

		public System.IO.TextWriter Err
		{
			get { return m_werr; }
		}

		public void FlushOut()
		{
			Err.Flush ();
			Out.Flush ();
		}


		int melvania.lib.Gen.IProgress.ProgressMax 
		{
			get { return 0; }
			set {}
		}


		void melvania.lib.Gen.IProgress.SetProgress(int val)
		{
		}
		void melvania.lib.Gen.IProgress.SetText(string txt)
		{
		}


		//
		// Interface IProgress1
		//
		int melvania.lib.Gen.IProgress1.Progress
		{
			get	{ return 0; }
		}

		void melvania.lib.Gen.IProgress1.Increment(int val)
		{
		}

		public melvania.lib.Gen.LogWin LogWin
		{
			get
			{
				// Created on first access from the Out and OutEx writers and reused after that.
				if (m_lw == null)
					m_lw = new melvania.lib.Gen.LogWin(Out, OutEx);
				return m_lw;
			}
		}

		private bool m_maint = false;
		public virtual bool Maint
		{
			get { return m_maint; }
			set { m_maint = value; }
		}

		public virtual TextWriter LogMaint
		{
			// Returns Log (Out) normally and LogEx (OutEx) when Maint is true.
			get { if (!m_maint) return Log; else return LogEx; }
		}
		public virtual TextWriter Log
		{
			get { return Out;  }
			set	{ }
		}

		public virtual TextWriter FileLog
		{
			get { return m_logfile; }
		}

		public virtual TextWriter LogEx
		{
			get { return OutEx;}
			set	{ }
		}

		private melvania.lib.Gen.FVV bt = null;
		private melvania.lib.Gen.FVV bu = null;
		public event melvania.lib.Gen.FVV OnStartCompute
		{
			// Lock-free add and remove: each builds the new delegate and stores it only if bt has
			// not changed since it was read, and retries otherwise, so concurrent subscriptions
			// are not lost; OnStopCompute does the same with bu.
			add { melvania.lib.Gen.FVV f; do { f = bt; melvania.lib.Gen.FVV n = (melvania.lib.Gen.FVV)Delegate.Combine(f, value); melvania.lib.Gen.FVV o = System.Threading.Interlocked.CompareExchange(ref bt, n, f); if ((object)o == (object)f) return; } while (true); }
			remove { melvania.lib.Gen.FVV f; do { f = bt; melvania.lib.Gen.FVV n = (melvania.lib.Gen.FVV)Delegate.Remove(f, value); melvania.lib.Gen.FVV o = System.Threading.Interlocked.CompareExchange(ref bt, n, f); if ((object)o == (object)f) return; } while (true); }
		}
		public event melvania.lib.Gen.FVV OnStopCompute
		{
			add { melvania.lib.Gen.FVV f; do { f = bu; melvania.lib.Gen.FVV n = (melvania.lib.Gen.FVV)Delegate.Combine(f, value); melvania.lib.Gen.FVV o = System.Threading.Interlocked.CompareExchange(ref bu, n, f); if ((object)o == (object)f) return; } while (true); }
			remove { melvania.lib.Gen.FVV f; do { f = bu; melvania.lib.Gen.FVV n = (melvania.lib.Gen.FVV)Delegate.Remove(f, value); melvania.lib.Gen.FVV o = System.Threading.Interlocked.CompareExchange(ref bu, n, f); if ((object)o == (object)f) return; } while (true); }
		}

		public void StartCompute()
		{
			if (bt != null)
				bt();
		}

		public void StopCompute()
		{
			if (bu != null)
				bu();
		}

		public void DoEvents()
		{
			System.Windows.Forms.Application.DoEvents();
		}

		public melvania.lib.Gen.FCheckUB m_checkUB = null;
		public virtual melvania.lib.Gen.FCheckUB checkUB	{ get { return m_checkUB; } set	{ m_checkUB = value; } }

		public virtual void OutText(
					string       x,
					Color forecolor,
					bool   bToScreen
					)
		{
			// Screen output is queued while the control has a live handle, so it is drawn on the
			// UI thread in arrival order; otherwise the text is handled at once on the calling
			// thread.
			if (bToScreen && !this.IsDisposed && this.IsHandleCreated)
				Enqueue (x, forecolor, bToScreen);
			else
				_OutText (x, forecolor, bToScreen);
		}

		private delegate void _CallOutText(string x, Color forecolor, bool bToScreen);
		protected void _OutText(
			string       x,
			Color forecolor,
			bool   bToScreen
		)
		{
			// Text meant for the screen goes to _OutSC, which also writes the log file; other text
			// goes only to the file.
			if(bToScreen && !this.IsDisposed)
			{
				_OutSC(x, forecolor);
			}
			else if(m_logfile != null)
			{
				// When a write fails, the file is reopened in append mode (encrypted if LogOpen
				// opened it so) and the write is retried. If reopening also fails, the text is
				// dropped. A write that fails again after a successful reopen is dropped as well.
				bool reopened = false;
				while (true)
				{
					try
					{
						m_logfile.Write (x);
						m_logfile.Flush ();
					}
					catch (Exception)
					{
						try
						{
							if (reopened)
								break;
							m_logfile.Close ();
							// Wrapped as synchronized, like the one made by LogOpen.
							m_logfile = System.IO.TextWriter.Synchronized (m_logcrypt ?
								(TextWriter)new System.IO.StreamWriter (new norlania.lib.log.EncryptedStream (m_logfileName, false)) :
								new System.IO.StreamWriter (m_logfileName, true));
							reopened = true;
							continue;
						}
						catch (Exception)
						{
						}
					}
					break;
				}
			}
		}

		public int OutQueueCount
		{
			get { return outq.Count; }
		}

		/// <summary>
		/// The count is read under the lock before enqueuing, and only the request that finds the
		/// queue empty posts Dequeue, so while items remain at most one drain is pending.
		/// </summary>
		public void Enqueue(string x, Color forecolor, bool bToScreen)
		{
			OutTextRequest req = new OutTextRequest(x, forecolor, bToScreen);
			int cnt;
			lock(outq)
			{
				cnt = outq.Count;
				outq.Enqueue(req);
			}
			if (cnt == 0)
				this.BeginInvoke(new MethodInvoker(Dequeue));

		}

		/// <summary>
		/// Each request stays at the head of the queue while it is written and is removed only on
		/// the next pass, so the queue is non-empty until the drain ends and Enqueue posts no
		/// second drain meanwhile. With requests A and B, the first pass peeks and writes A; the
		/// second removes A, then peeks and writes B; the third removes B, sees 0 and returns.
		/// </summary>
		public void Dequeue()
		{
			int cnt = 0;
			OutTextRequest req = new OutTextRequest();
			do
			{
				lock(outq)
				{
					if (cnt != 0)
						outq.Dequeue();
					cnt = outq.Count;
					if (cnt > 0)
						req = outq.Peek();
				}
				if (cnt == 0)
					return;
				// Written outside the lock, so other threads can keep enqueuing during the screen
				// update.
				_OutText (req.Text, req.ForeColor, req.ToScreen);
			}
			while (cnt > 0);
		}

	}
	/// <summary>
	/// One queued call to _OutText, holding its three arguments.
	/// </summary>
	public struct OutTextRequest
	{
		public string Text;
		public Color  ForeColor;
		public bool   ToScreen;

		public OutTextRequest(string x, Color forecolor, bool bToScreen)
		{
			Text = x;
			ForeColor = forecolor;
			ToScreen = bToScreen;
		}
	}
}
