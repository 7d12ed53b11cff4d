/*
 * A TextWriter that gathers text in a StringBuilder and hands it to an ILogWin through OutText,
 * using a colour and a to-screen flag fixed at construction. String and formatted writes flush at
 * once. Single characters accumulate until more than 50 are buffered, and any later string write
 * carries them out. Every buffer access happens under lock(this), and Flush re-enters that lock
 * without blocking because Monitor locks are reentrant.
 */
using System;
using System.Text;
using System.Globalization;
using System.IO;
using System.Drawing;

using melvania.lib.Gen;

namespace melvania.lib.Gen
{
   public class VOut : TextWriter
   {
		private StringBuilder m_sb;
		private ILogWin m_sv;
		public VOut(ILogWin sv, Color c, bool m_bToScreen)
			: this(sv, c, CultureInfo.InvariantCulture, m_bToScreen)
		{
		}
		public bool TS = true;
		public VOut(ILogWin sv, Color c, IFormatProvider fp, bool bToScreen)
			: base(fp)
		{
			// Lines end with "\r\n" whatever the platform's default.
			CoreNewLine = ms_NL;

			m_sb = new StringBuilder();
			m_sv = sv;
			m_dc = c;
			m_bToScreen = bToScreen;
		}
		protected void FlushQ()
		{
			if (m_sb.Length > 50)
				Flush();
		}
		public override void Flush()
		{
			lock (this)
			{
				// Skipping an empty buffer keeps OutText from being called with empty strings.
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
		public override void Write(string str)
		{
			lock (this)
			{
				m_sb.Append(str);
				Flush();
			}
		}
		private static char[] ms_NL = new char[] { '\r', '\n' };

		protected static readonly norlania.lib.log.IBSILog m_log = norlania.lib.log.NORLANIALog.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		public override void WriteLine(string str)
		{
                  // When the shared logger is active, lines go to it at debug level and never
                  // reach the buffer or the ILogWin.
                  if (norlania.lib.log.NORLANIALog.UseNorlaniaLog)
                  {
                      if (m_log.IsDebugEnabled) m_log.Debug(str);
                  }
                  else
                  {

                      lock (this)
                      {
                          // With TS set, each line gets a time prefix of
                          // hours:minutes.seconds.milliseconds between dashes.
                          if (TS) m_sb.Append(string.Format("---{0:HH:mm.ss.fff}---$ ", DateTime.Now));
                          m_sb.Append(str);
                          m_sb.Append(NewLine);
                          Flush();
                      }
                  }
		}
		public override void Write(string format, object arg0)
		{
			lock (this)
			{
				m_sb.Append(string.Format(format, arg0));
				Flush();
			}
		}
		public override void Write(string format, object arg0, object arg1)
		{
			lock (this)
			{
				m_sb.Append(string.Format(format, arg0, arg1));
				Flush();
			}
		}
		public override void Write(string format, params object[] args)
		{
			lock (this)
			{
				m_sb.Append(string.Format(format, args));
				Flush();
			}
		}
		/// <summary>
		/// Field initializers run before any constructor body, so these defaults are always
		/// replaced by the values the constructor receives.
		/// </summary>
		private bool m_bToScreen = false;
		private Color m_dc = Color.Black;
		public override Encoding Encoding
		{
			get
			{
				return Encoding.UTF8;
			}
		}
   }
}
