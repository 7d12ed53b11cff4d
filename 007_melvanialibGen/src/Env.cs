/*
 * Routes static text logging to a shared TextWriter: the Write and WriteLine helpers format their
 * arguments and hand them to Log, which writes and flushes.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace melvania.lib.Gen
{
    /// <sysmary>
    /// Summary description for Env.
    /// </sysmary>
    public class Env
    {
        public static ErrMessageCallBack ErrMessage;
        public static ProgressCallBack Progress;

        protected static TextWriter m_log = TextWriter.Null;
        public static bool Trace = true;

        public static void Log(string s, bool bnl)
        {
            // Until a real writer is set, each call tries to adopt HWEnv.Log; if that is also
            // null, the text is dropped.
            if ((m_log == null) || (m_log == TextWriter.Null))
            {
                if (melvania.lib.HWEnv.HWEnv.Log != null)
                {
                    m_log = melvania.lib.HWEnv.HWEnv.Log;
                }
                else
                    return;
            }
            if (bnl)
                m_log.WriteLine("{0}", s);
            else
                m_log.Write("{0}", s);
            // Flushing after every write keeps output visible even if the process stops abruptly.
            m_log.Flush();
        }
        public static void WriteLine(string fmt)
        {
            Log(fmt, true);
        }
        public static void WriteLine(String fmt, object obj)
        {
            Env.Log(String.Format(fmt, obj), true);
        }

        public static void WriteLine(String fmt, params object[] objs)
        {
            Env.Log(String.Format(fmt, objs), true);
        }
        public static void Write(string fmt)
        {
            Log(fmt, false);
        }

        public static TextWriter log
        {
            get { return m_log; }
        }

        /// <summary>
        /// A null here is not replaced with TextWriter.Null, so the next Log call falls back to
        /// HWEnv.Log again.
        /// </summary>
        public static void SetStream(TextWriter w)
        { m_log = w; }
    }
}
