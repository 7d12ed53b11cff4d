/*
 * A TextWriter that collects text in a StringBuilder and passes it to an ILogWin window with a
 * fixed colour and screen flag. Single characters stay buffered until more than 50 have built up,
 * while string and formatted writes flush at once. WriteLine sends text to the NORLANIA logger at
 * debug level when that logger is in use; otherwise it writes a timestamped line to the window.
 * Every buffer access is locked on the instance.
 */
using norlania.lib.log;
using System;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Text;
using System.Diagnostics;

namespace melvania.lib.Gen
{
    public class VOut : System.IO.TextWriter
    {
        private static char[] ms_NL = { '\r', '\n' };
        protected static readonly IBSILog m_log = NORLANIALog.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private StringBuilder m_sb;
        private ILogWin m_sv;


        private Color m_dc;
        private bool m_bToScreen;
        /// <summary>
        /// When true, WriteLine starts each line with a time such as "---14:03.07.125---$ " (hours,
        /// minutes, seconds, milliseconds).
        /// </summary>
        public bool TS = true;
        public VOut(ILogWin sv, Color c, bool m_bToScreen)
            : this(sv, c, CultureInfo.InvariantCulture, m_bToScreen)
        {
        }
        public VOut(ILogWin sv, Color c, IFormatProvider fp, bool bToScreen)
            : base(fp)
        {
            // Lines end in carriage return plus line feed, whatever the platform default is.
            CoreNewLine = ms_NL;

            m_sb = new StringBuilder();
            m_sv = sv;
            m_dc = c;
            m_bToScreen = bToScreen;
        }

        protected void FlushQ()
        {
            // Character writes flush only past 50 buffered characters, so short runs of characters
            // stay in the buffer until a later write or Flush.
            if (m_sb.Length > 50)
                Flush();
        }
        public override void Flush()
        {
            lock (this)
            {
                // Nothing is sent to the window for an empty buffer.
                if (m_sb.Length == 0)
                    return;
                m_sv.OutText(m_sb.ToString(), m_dc, m_bToScreen);
                m_sb.Remove(0, m_sb.Length);
            }
        }

        public override void Write(char c) 
        {
            lock (this)
            {
                m_sb.Append(c.ToString(FormatProvider));
                FlushQ();
            }
        }
        public override void Write(String str)
        {
            lock (this)
            {
                m_sb.Append(str);
                Flush();    //make sure that errors get out
            }
        }

        public override void WriteLine(string str)
        {
            // When the NORLANIA logger is in use, the line goes only to it and is dropped if debug
            // is off; it never reaches the window or the buffer.
            if (NORLANIALog.UseNorlaniaLog)
            {
                if (m_log.IsDebugEnabled)
                    m_log.Debug(str);
            }
            else
            {
                lock (this)
                {
                    if (TS) m_sb.Append(String.Format("---{0:HH:mm.ss.fff}---$ ", DateTime.Now));
                    m_sb.Append(str);
                    m_sb.Append(NewLine);
                    Flush();
                }
            }
        }
        public override void Write(String format, object arg0)
        {
            lock (this)
            {
                m_sb.Append(String.Format(format, arg0));
                Flush();    //make sure that errors get out
            }
        }
        public override void Write(String format, object arg0, object arg1)
        {
            lock (this)
            {
                m_sb.Append(String.Format(format, arg0, arg1));
                Flush();    //make sure that errors get out
            }
        }
        public override void Write(String format, params object[] args)
        {
            lock (this)
            {
                m_sb.Append(String.Format(format, args));
                Flush();    //make sure that errors get out
            }
        }

        public override System.Text.Encoding Encoding
        {
            get { return System.Text.Encoding.UTF8; }
        }

    }
}
