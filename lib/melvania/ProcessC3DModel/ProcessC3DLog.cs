/*
 * Writes text lines to one shared log file that is opened lazily. Every open, write and close
 * takes the same lock, so callers on different threads can share one writer. Log files get
 * time-stamped names in m_ScanFolder, with a counter added when a name is already taken.
 */
using System;
using System.IO;
using norlania.lib.log;

namespace melvania.ProcessC3DModel
{
    public class ProcessC3DLog
    {
        /// <summary>
        /// Null means no log is open, and the next WriteToLog opens one.
        /// </summary>
        public static TextWriter m_LogWriter = null;
        public static String m_ScanFolder;

        private static Object cobj = new Object();

        /// <summary>
        /// A log that is already open is closed first, so each call starts a new file. The
        /// StreamWriter is opened in append mode.
        /// </summary>
        public static void OpenLog()
        {
            lock (cobj)
            {
                if (m_LogWriter != null)
                {
                    m_LogWriter.Close();
                }
                string fname = MakeTimedFileName("$$processc3d", ".log", DateTime.Now);
                m_LogWriter = TextWriter.Synchronized( new PrefixedWriter( new StreamWriter(fname, true)));
            }
        }

        /// <summary>
        /// Each line is flushed right away, so the file stays current even if the writer is never
        /// closed. Calling OpenLog while holding the lock works because C# locks are reentrant.
        /// </summary>
        public static void WriteToLog(string txt)
        {
            lock (cobj)
            {
                if (m_LogWriter == null)
                {
                    OpenLog();
                }
                m_LogWriter.WriteLine(txt);
                m_LogWriter.Flush();
            }
        }

        public static void CloseLog()
        {
            lock (cobj)
            {
                if (m_LogWriter != null)
                {
                    m_LogWriter.Close();
                }
                m_LogWriter = null;
            }
        }

        /// <summary>
        /// Each WriteToLog call takes the lock on its own, so lines from other threads can appear
        /// between the lines of one report.
        /// </summary>
        public static void ReportTask(RunningTask task)
        {
            WriteToLog("Reporting task: " + task.Name);
            foreach (string s in task.ResFiles)
            {
                WriteToLog("------->"+s);
            }
            if (task.RunProcess == null)
            {
                WriteToLog("*****Task started with null RunProcess");
            }
        }

        /// <summary>
        /// For example, if the base name already exists, the counter tries base_1 then base_2,
        /// keeping the extension, until it finds a free name. A null m_ScanFolder is set to "." for
        /// good.
        /// </summary>
        public static string MakeTimedFileName(string kind, string ext, DateTime tm)
        {
            string fn = tm.ToString("yyMMdd_HHmm_ss_") + kind;

            string lfn = fn + ext;
            if (m_ScanFolder == null) m_ScanFolder = ".";
            lfn = Path.Combine(m_ScanFolder, lfn);
            int n = 1;
            while (File.Exists(lfn))
            {
                lfn = Path.Combine(m_ScanFolder, string.Format("{0}_{1}{2}", fn, n, ext));
                ++n;
            }
            return lfn;
        }
    }
}
