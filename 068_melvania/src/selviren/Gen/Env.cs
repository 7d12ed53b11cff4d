/*
 * Writes log text to one shared TextWriter and flushes after every call, and the Write and
 * WriteLine overloads format their arguments and pass them through Log. While no writer is set
 * (null or TextWriter.Null), each call tries to adopt HWEnv.Log and drops the text if that is null
 * too. Setting TextWriter.Null through SetStream therefore re-enables that lookup.
 */
using System;
using System.Diagnostics;
using System.IO;

using System.Windows.Forms;

namespace melvania.lib.Gen
{
   using melvania.lib.HWEnv;
   public class Env
   {
      public static bool Trace = true;
      public static ErrMessageCallBack ErrMessage;
      public static ProgressCallBack Progress;
	 protected static TextWriter m_log = TextWriter.Null;
	 public static void Log(string s, bool bnl)
	 {
	    if (m_log == null || m_log == TextWriter.Null)
		 if (HWEnv.Log != null)
		    m_log = melvania.lib.HWEnv.HWEnv.Log;
		 else
		    return;
	    if (bnl)
		 m_log.WriteLine("{0}", s);
	    else
		 m_log.Write("{0}", s);
	    m_log.Flush();
	 }
	 public static void WriteLine(String fmt)
	 {
	    Log(fmt, true);
	 }
	 public static void WriteLine(string fmt, object obj)
	 {
	    Log(string.Format(fmt, obj), true);
	 }
	 public static void WriteLine(string fmt, params object[] objs)
	 {
	    Log(string.Format(fmt, objs), true);
	 }
	 public static void Write(string fmt)
	 {
	    Log(fmt, false);
	 }
	 public static TextWriter log
	 {
	    get
	    {
		 return m_log;
	    }
	 }

	 public static void SetStream(TextWriter w)
	 {
	    m_log = w;
	 }
   }
}
