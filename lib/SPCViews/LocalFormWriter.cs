/*
 * Routes text written through the TextWriter interface to SPCFormManager.Inst.LocalLog. Each Write
 * or WriteLine appends to one shared StringBuilder and then calls Flush at once, which passes the
 * whole buffer on and empties it, so text is forwarded piece by piece instead of being held.
 * Errors raised while appending or forwarding are swallowed.
 */
using System;
using System.Diagnostics;       // Debug
using System.Text;
using System.IO;
using System.Resources;

namespace SPCViews
{
	public class LocalFormWriter : TextWriter
	{ 
		static char[] ms_NL = { '\x0D', '\x0A' };
		StringBuilder m_sb;

		///////////////////////////////////////////////////////////////
		// コンストラクタ 
		///////////////////////////////////////////////////////////////
		public LocalFormWriter()
		{ 
			m_sb = new StringBuilder();
		}

		///////////////////////////////////////////////////////////////
		// 文字列へ書き込み 
		///////////////////////////////////////////////////////////////
		public override void Flush() 
		{ 
            try
            { 
                // Monitor locks are reentrant, so the Write methods can call Flush while they
                // already hold this lock.
                lock (this)
                { // スレッド保護をつける 
                    // An empty buffer is not forwarded, so writing an empty string logs nothing.
                    if (m_sb.Length == 0)
                        return;

                    SPCFormManager.Inst.LocalLog(m_sb.ToString());

                    // The buffer is cleared only after LocalLog returns, so if LocalLog throws,
                    // the text stays buffered and is sent again with the next write.
                    m_sb.Remove(0, m_sb.Length); 
                }
            }
            catch
            { }
		}

		public override void Write(char c) 
		{ 
			lock (this)
			{ 
				try
				{ 
					m_sb.Append(c.ToString(FormatProvider)); 
					Flush(); 
				}
				catch{}
			} 
		}

		public override void Write(string str) 
		{ 
			lock (this)
			{ 
				try
				{ 
					m_sb.Append(str); 
					Flush(); 
				}
				catch{}
			} 
		}

		public override void WriteLine(string str) 
		{ 
			lock (this)
			{ 
				try
				{ 
					// Each line gets a time prefix, for example "---14:05.09.123---$ " for
					// 14:05:09.123.
					m_sb.Append(String.Format("---{0:HH:mm.ss.fff}---$ ", DateTime.Now)); 
					m_sb.Append(str);
					m_sb.Append(NewLine);
					Flush(); 
				}
				catch{}
			} 
		}

		public override void Write(string format, object arg0) 
		{ 
			lock (this)
			{ 
				// Formatting runs outside any try block, so a bad format string throws to the
				// caller, unlike errors inside Write(string).
				Write(String.Format(format, arg0)); 
			} 
		}

		public override void Write(string format, object arg0, object arg1) 
		{ 
			lock (this)
			{ 
				Write(String.Format(format, arg0, arg1)); 
			} 
		}

		public override void Write(string format, params object[] args) 
		{ 
			lock (this)
			{ 
				Write(String.Format(format, args)); 
			} 
		}

		public override Encoding Encoding 
		{
			get { return System.Text.Encoding.UTF8; } 
		}
	}
}
