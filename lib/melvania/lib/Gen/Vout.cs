using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Globalization;
using System.Reflection;
using norlania.lib.log;

namespace melvania.lib.Gen
{
    /// <summary>
    /// To support a TextWriter descendant object (so that the destination of ant 
    /// statement using the object is independent of the class), the following
    /// overrides are needed.  Those methods affect all log output in the program.
    /// 
    /// * Write(char);
    /// * Write(System.String);
    /// * WriteLine() - Defaults to Write(char) and Write(System.String) though it could be implemented separately if needed.
    /// * WriteLine(System.String);
    /// 
    /// A good model is the StreamWriter class that is descendant from TextWriter, but I choose
    /// to store the chars in a StringBuilder and Flush it to the appropriate output destination.  
    /// </summary>
    public class VOut : TextWriter
    {


        static char[] ms_NL = new char[] { '\r', '\n' };

        StringBuilder m_sb;
        ILogWin m_sv;
        Color m_dc;
        bool m_bToScreen;
        protected static readonly norlania.lib.log.IBSILog m_log =
    norlania.lib.log.NORLANIALog.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Formats with the invariant culture.
        /// </summary>
        public VOut(ILogWin sv, Color c, bool m_bToScreen) : this(sv, c, CultureInfo.InvariantCulture, m_bToScreen) { }

        public VOut(ILogWin sv, Color c, IFormatProvider fp, bool bToScreen)
            : base(fp)
        {
            // Use "\r\n" as the newline sequence.
            CoreNewLine = ms_NL;
            m_sb = new StringBuilder();
            m_sv = sv;
            m_dc = c;
            m_bToScreen = bToScreen;
        }

        public bool TS = true;

        /// <summary>
        /// Single chars are batched until more than 50 have built up; every other Write flushes at
        /// once.
        /// </summary>
        protected void FlushQ()
        {
            // Small arbitrary parameter I could increase to save some processing time.  Formatters with very long outputs should be
            // the focus and make sure they don't bulk up too much.  At least this way the default behavior occurs if these methods
            // are called.
            if (m_sb.Length > 50)
                Flush();
        }

        /// <summary>
        /// Monitor locks are reentrant, so writes that already hold the lock can call Flush.
        /// OutText runs under the lock, and if it throws, the buffer is kept for the next flush.
        /// </summary>
        public override void Flush()
        {
            lock (this)
            {
                // Forces a flush of the data queue to the LogWin if something is there to do so.
                if (m_sb.Length == 0)
                    return;
                // With the base LogWin, OutText discards the text.
                m_sv.OutText(m_sb.ToString(), m_dc, m_bToScreen);
                m_sb.Remove(0, m_sb.Length);
            }
        }
        public override void Write(char c)
        {
            // Since this fucntion is promised to be thread-safe, I establish a Monitor of the
            // the object now.  That means every .Write*, and WriteLine* function.  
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
                Flush();
            }
        }
        public override void WriteLine(String str)
        {
            // With the Norlania logger, the line bypasses the buffer, so chars still queued from
            // Write(char) are left behind it.
            if (NORLANIALog.UseNorlaniaLog)
            {
                if (m_log.IsDebugEnabled)
                {
                    m_log.Debug(str);
                }
            }
            else
            {
                lock ((Object)this)
                {
                    // When TS is set, each line starts with a local-time stamp such as
                    // "---14:05.09.123---$ ".
                    if (TS) m_sb.Append(string.Format("---{0:HH:mm.ss.fff}---$ ", DateTime.Now));
                    m_sb.Append(str);
                    m_sb.Append(this.NewLine);
                    Flush();
                }
            }
        }
        public override void Write(string format, Object arg0)
        {
            lock (this)
            {
                m_sb.Append(string.Format(format, arg0));
                Flush();
            }
        }
        public override void Write(string format, Object arg0, Object arg1)
        {
            lock (this)
            {
                m_sb.Append(string.Format(format, arg0, arg1));
                Flush();
            }
        }
        public override void Write(string format, params Object[] args)
        {
            lock (this)
            {
                m_sb.Append(string.Format(format, args));
                Flush();
            }
        }


        // Assumes you want UTF8 by default coming from a VOut channel.
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }

    }
}
