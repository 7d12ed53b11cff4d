/*
 * Writes timestamped text lines to a file whose path is built from a directory, a file name and an
 * optional date-time prefix. Setting any of the three properties recomputes the path. The file is
 * opened lazily in append mode on the first WriteLine. After a failed write or a call to Close,
 * the writer becomes TextWriter.Null and later lines are silently dropped.
 */
using System;
using System.IO;
using System.Text;

namespace norlania.lib.log {
    public class LogWriter
    {
        private string logDirectory = ".";
        private string logName = "noname.log";
        private bool useDate = true;
        private string mLogPath = "";

        public string LogDirectory {
            get { return logDirectory; }
            set {
                logDirectory = value;
                updateLogPath();
            }
        }

        public string LogName {
            get { return logName; }
            set {
                logName = value;
                updateLogPath();
            }
        }

        public bool UseDate {
            get { return useDate; }
            set {
                useDate = value;
                updateLogPath();
            }
        }

        public string LogPath { get { return mLogPath; } }

        /// <summary>
        /// The timestamp is fixed when a property is set, or at the first write if none was set.
        /// </summary>
        void updateLogPath() {
            // Example: directory logs, name a.log and UseDate true give logs, the separator, a
            // yyMMdd_HHmm_ss stamp, an underscore, then a.log.
            mLogPath = LogDirectory + Path.DirectorySeparatorChar +
                (UseDate ? DateTime.Now.ToString("yyMMdd_HHmm_ss") + "_" : "") + LogName;
        }

        private TextWriter Log;
        public void WriteLine(string line) {
            try {
                // The file is opened only once, so changing the properties afterwards alters
                // LogPath but not the file in use.
                if (Log == null) {
                    if (mLogPath == "") updateLogPath();
                    Log = TextWriter.Synchronized(new StreamWriter(mLogPath, true, System.Text.Encoding.GetEncoding(1251)));
                }
                Log.WriteLine(string.Format("---{0:dd-MM-yyyy HH:mm:ss.ffff}---$\t{1}", DateTime.Now, line));
                Log.Flush();
            }
            catch (Exception) {
                Log = TextWriter.Null;
                GC.Collect();
            }
        }

        public void Close()
        {
            try
            {
                if (Log != null) Log.Close();
            }
            catch (Exception) { }
            Log = TextWriter.Null;
        }
    }
}
