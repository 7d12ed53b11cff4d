using System;
using System.IO;
using System.Diagnostics;

namespace norlania.lib.log
{
    public class LogWriter
    {
        private string logDirectory ="."; //путь к журналам
        public string LogDirectory
        {
            get { return logDirectory; }
            set {
                logDirectory = value; 
                updateLogPath();
            }
        }
        private string logName = "noname.log";// имя файла-журнала
        public string LogName
        {
            get { return logName; }
            set
            {
                logName = value; 
                updateLogPath();
            }
        }
        private bool useDate = true;//добавлять ко всем файлам-журналам дату или нет
        public bool UseDate
        {
            get { return useDate; }
            set { 
                useDate = value;
                updateLogPath();
            }
        }          
        TextWriter Log;              //поток - файл-журнал
        private string mLogPath = ""; //полный путь-имя
        public string LogPath{ get { return mLogPath; }}
        private void updateLogPath()
        {
            mLogPath = LogDirectory + System.IO.Path.DirectorySeparatorChar +
                        (UseDate ? DateTime.Now.ToString("yyMMdd_HHmm_ss") + "_" : "") +
                        LogName;
        }
        //запись без выравнивания времени
        public void WriteLine(string line)
        {
            try
            {
                if (Log == null && mLogPath.Length == 0)
                    updateLogPath();
                if (Log == null)
                    Log = TextWriter.Synchronized(
                                new StreamWriter(mLogPath, true, System.Text.Encoding.GetEncoding(1251)));
                Log.WriteLine(String.Format("---{0:dd-MM-yyyy HH:mm:ss.ffff}---$\t{1}",
                                 DateTime.Now, line));
                Log.Flush();
            }
            catch (System.Exception ex)
            {
                Log = TextWriter.Null;

                GC.Collect();

#if DEBUG
                Debug.WriteLine(ex.ToString());
#endif                
            }
        }

        //закрытие файла-журнала
        public void Close()
        {
            try
            {
                if (Log != null)
                    Log.Close();
            }
            catch (System.Exception)
            {
            }
            Log = TextWriter.Null;
        }

    }
}
