/*
 * Holds an info writer and an error writer and routes LogInfo, LogTrace and LogError to them, with
 * LogError writing to both. The error writer is opened on demand in the file named by logErrName.
 * That file is appended to in code page 1251 and wrapped for per-line time stamps and synchronized
 * access.
 */
using System.IO;


namespace norlania.lib.log
{
    public class FormLogs
    {
        public string logErrName;

        public TextWriter logErr
        {
            get {
                // Opens the file whenever the writer is null or still TextWriter.Null and a name
                // is set, so assigning null makes the next read reopen it.
                if ((this.m_logErr == null || this.m_logErr == TextWriter.Null) && (this.logErrName != null))
                    this.CreateLogErr();
                return this.m_logErr; 
            }
            set { 
                this.m_logErr = value; 
            }
        }
        public TextWriter logInf = TextWriter.Null;

        TextWriter m_logErr = TextWriter.Null;

        public void FlushLogErr()
        {
            if (this.m_logErr != null)
                this.m_logErr.Flush();
        }
        void CreateLogErr()
        {
            if (this.logErrName != null)
            {
                StreamWriter sw = new StreamWriter(this.logErrName, true, System.Text.Encoding.GetEncoding(1251));
                this.logErr = TextWriter.Synchronized(new norlania.lib.log.PrefixedWriter(sw));
            }
        }
    
        public void LogTrace(string str)
        {
                if (this.logErr != null)
                    this.logErr.WriteLine(str);
        }
        public void LogError(string str)
        {
            if (logInf != null)
                logInf.WriteLine(str);
            if (this.logErr != null)
                this.logErr.WriteLine(str);
        }
        public void LogInfo(string str)
        {
            if (logInf != null)
                logInf.WriteLine(str);
        }

    }
}
