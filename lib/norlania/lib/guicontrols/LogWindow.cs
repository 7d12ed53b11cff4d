/*
 * Shows log text in a read-only, scrolling window, fed by LogWinWriter, a write-only Stream.
 * LogWinWriter passes every write on to an optional underlying stream and gathers the bytes as
 * characters. Each time a newline arrives, or Flush is called, the gathered text goes to
 * LogWindow.AddText, which posts it to the UI thread. There _AddText appends it and trims the box
 * so it does not grow without limit. SetLog creates the writer; callers write to the stream it
 * returns, and a new call closes the previous writer.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace norlania.lib.guicontrols
{
    public class LogWindow : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox m_textBox;
        private System.Windows.Forms.Button button1;
        private string m_txt;

        private LogWinWriter m_log;

        private System.ComponentModel.IContainer components = null;

        public LogWindow(string _txt)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            m_textBox.Text = _txt;
        }



        private void button1_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// The text box is resized only when the window is at least 100 by 160. Example: a 600 by
        /// 450 window gives a 560 by 350 box.
        /// </summary>
        private void LogWindow_Resize(object sender, System.EventArgs e)
        {
            if (this.Width >= 100 && this.Height >= 160)
                m_textBox.Size = new System.Drawing.Size(this.Width - 40, this.Height - 100);
        }

        /// <summary>
        /// The text is posted with BeginInvoke and passed through a field on the UI thread. The
        /// calling thread does not wait, and the window handle must already exist. Text sent
        /// after the window is disposed is dropped.
        /// </summary>
        internal void AddText(string txt)
        {
            if (IsDisposed)
                return;
            BeginInvoke(new Action(() => { m_txt = txt; _AddText(); }));
        }

        private void _AddText()
        {
            string txt = m_textBox.Text + m_txt;
            m_txt = null;

            // Once the text reaches 10000 characters, only about the last 5000 are kept. The cut
            // starts just after the first line break in that tail, so no partial line remains.
            int len = txt.Length;
            if (len >= 10000)
            {
                // Example: with len 12000 the search covers indices 7000 to 11999. A break at 7100
                // keeps text from 7102 (4898 characters). With no break, the last 5000 characters
                // are kept.
                int i = txt.IndexOf("\r\n", len - 5000, 5000);
                if (i < 0)
                    i = len - 5000;
                else
                    i += 2;

                txt = txt.Substring(i);
            }
            m_textBox.Text = txt;
            // Moves the caret to the end and scrolls there so the newest line is visible.
            m_textBox.Select(txt.Length, 0);
            m_textBox.ScrollToCaret();
        }

        /// <summary>
        /// Closing the old writer also closes the stream that was passed to it.
        /// </summary>
        public Stream SetLog(Stream _fn)
        {
            if (m_log != null)
                m_log.Close();

            m_log = new LogWinWriter(_fn, this);
            return m_log;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_textBox
            // 
            this.m_textBox.Location = new System.Drawing.Point(13, 13);
            this.m_textBox.Multiline = true;
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.ReadOnly = true;
            this.m_textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_textBox.Size = new System.Drawing.Size(531, 335);
            this.m_textBox.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button1.Location = new System.Drawing.Point(231, 359);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // LogWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(556, 394);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.m_textBox);
            this.Name = "LogWindow";
            this.Text = "LogWindow";
            this.Resize += new System.EventHandler(this.LogWindow_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

    internal class LogWinWriter : System.IO.Stream
    {

        private LogWindow m_win;
        private System.IO.Stream m_fw;
        /// <summary>
        /// Number of bytes written; it stands in for Length and Position when there is no
        /// underlying stream.
        /// </summary>
        private long m_count;
        /// <summary>
        /// Holds the characters since the last line end; they reach the window only at the next
        /// newline or Flush.
        /// </summary>
        private string m_buf = "";
        /// <summary>
        /// Serialises Write and WriteByte calls from several threads so buffer and count updates do
        /// not interleave.
        /// </summary>
        private object m_lockobj = new object();

        internal LogWinWriter(System.IO.Stream _fn, LogWindow _parent)
        {
            m_win = _parent;
            if (_fn != null)
                m_fw = _fn;
        }


        /// <summary>
        /// If Close was never called, the underlying stream is closed when the writer is finalised;
        /// errors there are ignored.
        /// </summary>
        ~LogWinWriter()
        {
            try
            {
                if (m_fw != null)
                    m_fw.Close();
                this.Dispose();
            }
            catch
            {
            }
        }



        /// <summary>
        /// The underlying stream is closed and dropped, and finalisation is suppressed so it is not
        /// closed twice; exceptions are swallowed.
        /// </summary>
        public override void Close()
        {
            try
            {
                if (m_fw != null)
                {
                    m_fw.Close();
                    m_fw = null;
                }

                this.Dispose(true);
                System.GC.SuppressFinalize(this);
            }
            catch
            {
            }
        }

        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }


        public override void Flush()
        {
            try
            {
                if (m_fw != null)
                    m_fw.Flush();
                // Pushes a partial line to the window so text without a trailing newline still
                // shows.
                if (m_buf != "")
                {
                    m_win.AddText(m_buf);
                    m_buf = "";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports the underlying stream's length when present, or otherwise the bytes written so
        /// far.
        /// </summary>
        public override long Length
        {
            get
            {
                if (m_fw != null)
                    return m_fw.Length;

                return m_count;
            }
        }

        public override long Position
        {
            get
            {
                if (m_fw != null)
                    return m_fw.Position;

                return m_count;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }


        public override void Write(byte[] buffer, int offset, int count)
        {

            lock (m_lockobj)
            {
                if (m_fw != null)
                    m_fw.Write(buffer, offset, count);

                bool crlf = false;
                for (int idx = 0; idx < count; idx++)
                {
                    byte c = buffer[offset + idx];
                    // Each byte becomes one char by its numeric value. A newline is stored as
                    // carriage return plus newline so the TextBox breaks the line.
                    if (c != '\n')
                        m_buf += (char)c;
                    else
                    {
                        m_buf += "\r\n";
                        crlf = true;
                    }
                }

                // The underlying stream is flushed together with each batch sent to the window, so
                // file and window advance line by line.
                if (crlf)
                {
                    if (m_fw != null)
                        m_fw.Flush();

                    m_win.AddText(m_buf);
                    m_buf = "";
                }

                // The count includes every byte passed in, even though newlines add two characters
                // to the buffer.
                m_count += count;
            }
        }

        public override void WriteByte(byte value)
        {
            lock (m_lockobj)
            {
                if (m_fw != null)
                    m_fw.WriteByte(value);

                bool crlf = false;
                if (value != '\n')
                    m_buf += (char)value;
                else
                {
                    m_buf += "\r\n";
                    crlf = true;
                }

                if (crlf)
                {
                    if (m_fw != null)
                        m_fw.Flush();
                    m_win.AddText(m_buf);
                    m_buf = "";

                }

                m_count++;
            }
        }


    }

}
