/*
 * Runs batches of external programs (ProcessScans.exe, MarkersAlign2.exe, CsvStat.exe) while
 * capping how many run at once. Each IPrSet implementation hands out one RunningTask per
 * GetNextTask call. ProcessC3DAsyncTasks keeps a queue of sets, the set currently handing out
 * tasks and the list of launched tasks, all guarded by m_lockObj. A background thread polls once a
 * second: CheckRun retires exited tasks and fills free slots, and a set whose NeedWait is true
 * starts only after every running task has finished. Status text goes to the model through
 * UpdateChanges, and each launch appends its command line to a $$ProcessC3D.cmd file beside the
 * first result file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math.scan;
using norlania.lib.system;
using System.Diagnostics;
using melvania.lib.Gen;
using System.IO;
using System.Threading;

namespace melvania.ProcessC3DModel
{
    /// <summary>
    /// One launched external process together with the files it is expected to produce; Task holds
    /// the source item, or null for CsvStat.
    /// </summary>
    public class RunningTask
    {
        internal string Name;
        /// <summary>
        /// Every file here must exist after the process exits for the task to count as READY; entry
        /// 0 also picks the folder for the cmd file.
        /// </summary>
        internal List<string> ResFiles;
        internal Process RunProcess;
        internal object Task;

        /// <summary>
        /// A null process means the start threw, so the task is FAILED at once. A live process is
        /// WORK. After exit, the exit code is ignored: one missing result file makes it FAILED,
        /// otherwise READY, and an empty list gives READY.
        /// </summary>
        internal BsProcessApi.ProcStatus GetStatus()
        {
            if (RunProcess == null)
            {
                ProcessC3DLog.WriteToLog("*****Null RunProcess in GetStatus");
                ProcessC3DLog.ReportTask(this);
                return BsProcessApi.ProcStatus.FAILED;
            }
            if (!RunProcess.HasExited) return BsProcessApi.ProcStatus.WORK;
            foreach( string s in ResFiles)
                if (!File.Exists(s))
                {
                    ProcessC3DLog.WriteToLog("*****File is not present after task exited: "+s);
                    return BsProcessApi.ProcStatus.FAILED;
                }
            return BsProcessApi.ProcStatus.READY;
        }
    }
  
    internal partial class ProcScanSet : IPrSet
    {
        /// <summary>
        /// Scans still to be launched, in the order given.
        /// </summary>
        private Queue<ProcessScanData> m_tasks;
        
        /// <summary>
        /// With qProcReady every scan is queued. Otherwise a scan is queued only if at least one of
        /// its result files is missing: a scan with outputs A present and B absent is queued, one
        /// with both present is skipped.
        /// </summary>
        internal ProcScanSet(List<ProcessScanData> _tasks, bool qProcReady)
        {
            m_tasks = new Queue<ProcessScanData>();
            foreach (ProcessScanData x in _tasks)
            {
                List<string> resFiles = GetResFiles(x);
                if (qProcReady)
                    m_tasks.Enqueue(x);
                else if (resFiles.Exists(delegate(string n) { return !File.Exists(n); }))
                    m_tasks.Enqueue(x);
            }
        }

        public RunningTask GetNextTask()
        {
            if (m_tasks.Count == 0) return null;
            ProcessScanData qProc = m_tasks.Dequeue();
            qProc.CheckFiles();

            RunningTask rt = new RunningTask();
            rt.Name = Path.GetFileName(qProc.ScanName);
            rt.ResFiles = GetResFiles(qProc);
            string args = qProc.toString();
            rt.Task = qProc;
            // If the start throws, RunProcess stays null and the cmd file is not written, but the
            // task is still returned so the next CheckRun reports it as failed.
            try
            {
                bool procWindow = qProc.HideWindow;
                rt.RunProcess = RunApplication.StartApplication("ProcessScans.exe", args, ProcessC3DLog.m_LogWriter, procWindow);
                ProcessC3DAsyncTasks.SaveCmdFile(rt.ResFiles[0], "$$ProcessC3D.cmd", "ProcessScans.exe", args);
            }
            catch (Exception exc)
            {
                ProcessC3DLog.WriteToLog(@"Failed starting ProcessScans.exe");
                ProcessC3DLog.WriteToLog(exc.ToString());
            }
            ProcessC3DLog.ReportTask(rt);
            return rt;
        }

        public List<string> GetTaskStrings(List<string> res)
        {
            if (res == null)
                res = new List<string>();
            foreach (ProcessScanData qProc in m_tasks)
                res.Add(Path.GetFileName(qProc.ScanName));
            return res;
        }

        public int NRestTasks()
        {
            return m_tasks.Count;
        }

        /// <summary>
        /// False lets scan tasks start while tasks from earlier sets are still running.
        /// </summary>
        public bool NeedWait { get { return false; } }
    }

    /// <summary>
    /// A single-shot set that runs MarkersAlign2.exe once over all listed files, expecting a .tra
    /// file beside each input.
    /// </summary>
    internal class AlignSet : IPrSet
    {
        private List<String> m_list;
        private string m_base;
        private string m_units;
        private bool m_killTraFiles;
        private bool m_ChangeMarkersFromBase;
        private bool m_HideWindow;

        internal AlignSet(List<String> list, string TargetsBase, string BaseUnits, bool KillTraFiles, bool ChangeMarkersFromBase, bool HideWindow)
        {
            m_list = list;
            m_base = TargetsBase;
            m_units = BaseUnits;
            m_killTraFiles = KillTraFiles;
            m_ChangeMarkersFromBase = ChangeMarkersFromBase;
            m_HideWindow = HideWindow;
        }

        /// <summary>
        /// Arguments are built as -output, then the optional -base, then every input. For example,
        /// base t.mrk with empty units and the change flag set gives "-base:t.mrk::auto:chg", and
        /// units "mm" without the flag give "-base:t.mrk::mm". The output folder comes from the
        /// first file, so the list must not be empty.
        /// </summary>
        public RunningTask GetNextTask()
        {
            if (m_list == null) return null;
            string dir = Path.GetDirectoryName(m_list[0]);
            string args = string.Join(" ",m_list.ConvertAll<string>(delegate(string x) { return topar(x); }).ToArray());
            if (m_base != null)
            {
                string melvania = "-base:" + m_base;
                if (!string.IsNullOrEmpty(m_units))
                    melvania += "::" + m_units;
                else
                    melvania += "::auto";
                if (m_ChangeMarkersFromBase)
                    melvania += ":chg";
                args = topar(melvania) + " " + args;
            }
            string csvf = Path.Combine(dir, "$$newbase.mrk");
            args = topar("-output:"+csvf) + " " + args;
            string cmd = "MarkersAlign2.exe";
            RunningTask rt = new RunningTask();
            rt.Name = "Align";
            rt.ResFiles = m_list.ConvertAll<string>(delegate(string x) { return Path.ChangeExtension(x, "tra"); });
            // Removing old .tra files means GetStatus cannot take results left from an earlier run
            // for new ones.
            if (m_killTraFiles)
                foreach(string r in rt.ResFiles)
                    if (File.Exists(r))
                        File.Delete(r);
            // Nulling the list before the start makes the set single-shot even if the launch
            // fails; the next call returns null and NRestTasks reports 0.
            m_list = null;
            try
            {
                rt.RunProcess = RunApplication.StartApplication(cmd, args, ProcessC3DLog.m_LogWriter, m_HideWindow);
            }
            catch (Exception exc)
            {
                ProcessC3DLog.WriteToLog(@"Failed starting MarkersAlign2.exe");
                ProcessC3DLog.WriteToLog(exc.ToString());
            }
            ProcessC3DAsyncTasks.SaveCmdFile(rt.ResFiles[0], "$$ProcessC3D.cmd", "MarkersAlign2.exe", args);
            ProcessC3DLog.ReportTask(rt);
            return rt;
        }

        /// <summary>
        /// Wraps a value in double quotes only when it contains a space; quotes inside the value
        /// are not escaped. "C:\My scans\a.c3d" becomes quoted, "C:\scans\a.c3d" is left unchanged.
        /// </summary>
        private static string topar(string x)
        {
            if (!x.Contains(' ')) 
                return x;
            return @""""+x+@"""";
        }

        public List<string> GetTaskStrings(List<string> res)
        {
            if (res == null)
                res = new List<string>();
            res.Add("Align");
            return res;
        }

        public int NRestTasks()
        {
            if (m_list == null)
                return 0;
            return 1;
        }

        /// <summary>
        /// True keeps the alignment queued until no task is running, so it starts only after the
        /// earlier work has finished.
        /// </summary>
        public bool NeedWait { get { return true; } } 
    }

    internal partial class ProcCloudSet : IPrSet
    {
        private Queue<ExportCloudAndMarkers> m_tasks;
        private bool m_HideWindow;

        internal ProcCloudSet(List<ExportCloudAndMarkers> _tasks, bool HideWindow)
        {
            m_tasks = new Queue<ExportCloudAndMarkers>(_tasks);
            m_HideWindow = HideWindow;
        }

        public RunningTask GetNextTask()
        {
            if (m_tasks.Count == 0) return null;
            ExportCloudAndMarkers task = m_tasks.Dequeue();

            RunningTask rt = new RunningTask();
            rt.Name = GetTaskName(task);
            rt.ResFiles = GetResFiles(task);
            string args = task.toString();
            rt.Task = task;
            
            // An item with no result files returns null without launching. CheckRun takes null as
            // the end of the set, so any items still queued in this set are dropped.
            if (rt.ResFiles.Count == 0)
                return null;

            try
            {
                rt.RunProcess = RunApplication.StartApplication("ProcessScans.exe", args, ProcessC3DLog.m_LogWriter, m_HideWindow);
                ProcessC3DAsyncTasks.SaveCmdFile(rt.ResFiles[0], "$$ProcessC3D.cmd", "ProcessScans.exe", args);
            }
            catch (Exception exc)
            {
                ProcessC3DLog.WriteToLog(@"Failed starting ProcessScans.exe");
                ProcessC3DLog.WriteToLog(exc.ToString());
            }
            ReportTask(rt);
            return rt;
        }

        /// <summary>
        /// Logs each expected result file and notes when the process failed to start; it is used
        /// here in place of the shared ProcessC3DLog.ReportTask.
        /// </summary>
        private static void ReportTask(RunningTask rt)
        {
            foreach (string s in rt.ResFiles)
                ProcessC3DLog.WriteToLog(@"------->" + s);
            if (rt.RunProcess == null)
                ProcessC3DLog.WriteToLog(@"Task started with null RunProcess");
        }

        public List<string> GetTaskStrings(List<string> res)
        {
            if (res == null)
                res = new List<string>();
            foreach (ExportCloudAndMarkers task in m_tasks)
                res.Add(GetTaskName(task));
            return res;
        }

        public int NRestTasks()
        {
            return m_tasks.Count;
        }

        public bool NeedWait { get { return true; } } 
    }

    /// <summary>
    /// A single-shot set that runs CsvStat.exe once on a folder.
    /// </summary>
    internal class CsvStatSet : IPrSet
    {
        private string m_dir;
        private bool m_HideWindow;

        internal CsvStatSet(string dir, bool HideWindow)
        {
            m_dir = dir;
            m_HideWindow = HideWindow;
        }

        /// <summary>
        /// Null or empty gives an empty string; a path with a space is quoted, so C:\a b becomes
        /// "C:\a b".
        /// </summary>
        public string AddQuotesIfRequired(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : path.Contains(" ") ? "\"" + path + "\"" : path;
        }


        public RunningTask GetNextTask()
        {
            if (m_dir == null) return null;
            RunningTask rt = new RunningTask();
            rt.Name = "CsvStat";
            rt.ResFiles = new List<string>();
            rt.ResFiles.Add(Path.Combine(m_dir, "time_All.csv "));
            string args = AddQuotesIfRequired(m_dir);
            rt.Task = null;
            // Clearing the folder makes later calls return null and NRestTasks return 0.
            m_dir = null;
            try
            {
                rt.RunProcess = RunApplication.StartApplication("CsvStat.exe", args, ProcessC3DLog.m_LogWriter, m_HideWindow);
            }
            catch (Exception exc)
            {
                ProcessC3DLog.WriteToLog(@"Failed starting CsvStat.exe");
                ProcessC3DLog.WriteToLog(exc.ToString());
            }
            ProcessC3DAsyncTasks.SaveCmdFile(rt.ResFiles[0], "$$ProcessC3D.cmd", "CsvStat.exe", args);
            ProcessC3DLog.ReportTask(rt);
            return rt;
        }

        public List<string> GetTaskStrings(List<string> res)
        {
            if (res == null)
                res = new List<string>();
            res.Add("CsvStat" );
            return res;
        }

        public int NRestTasks()
        {
            if (m_dir == null) return 0;
            return 1;
        }

        public bool NeedWait { get { return true; } } 
    }
    /// <summary>
    /// The scheduler shared by the UI thread and the polling thread; every member that touches the
    /// queues is meant to run under m_lockObj.
    /// </summary>
    internal class ProcessC3DAsyncTasks
    {
        private ProcessC3DFormModel m_model;
        /// <summary>
        /// Sets waiting to become current, in FIFO order.
        /// </summary>
        private Queue<IPrSet> m_qset;
        /// <summary>
        /// The set currently handing out tasks, or null when the next one must be taken from
        /// m_qset.
        /// </summary>
        private IPrSet m_curset;
        private List<RunningTask> m_runtask;
        /// <summary>
        /// Status lines of finished tasks, newest first.
        /// </summary>
        private List<string> m_ready;
        /// <summary>
        /// Names of tasks finished since the last UpdateModel; they are cleared once passed to the
        /// model.
        /// </summary>
        private List<string> m_modscans;
        /// <summary>
        /// Maximum number of processes run at once.
        /// </summary>
        private int m_nkern;
        private Thread m_procThread;
        private bool m_closing;
        /// <summary>
        /// True only while CheckNewC3D runs on the polling thread. Other threads block on the lock
        /// until it is reset, so only a call made on that same thread sees it and merely queues.
        /// </summary>
        private bool m_updating;
        private Object m_lockObj = new Object();

        /// <summary>
        /// The polling thread starts at once with the default limit of 4.
        /// </summary>
        internal ProcessC3DAsyncTasks(ProcessC3DFormModel _model)
        {
            m_model = _model;
            m_modscans = new List<string>();
            m_qset = new Queue<IPrSet>();
            m_curset = null;
            m_runtask = new List<RunningTask>();
            m_ready = new List<string>();
            m_nkern = 4;
            m_procThread = new Thread(ProcThread);
            m_procThread.Start();
        }

        /// <summary>
        /// The new limit is not locked and takes effect on the next CheckRun. Lowering it kills
        /// nothing; it only stops new starts until the count falls below it.
        /// </summary>
        internal void SetNKern(int nkern)
        {
            m_nkern = nkern;
        }

        /// <summary>
        /// m_closing is set before taking the lock so the thread exits at its next check. Close
        /// then kills live processes, waits up to 10 × 200 ms = 2 s for the thread to clear
        /// m_procThread, and aborts the thread otherwise.
        /// </summary>
        internal void Close()
        {
            m_closing = true;
            ProcessC3DLog.WriteToLog("Closing");
            lock (m_lockObj)
            {
                m_qset.Clear();
                m_curset = null;
                foreach (RunningTask rt in m_runtask)
                    if (rt.RunProcess != null && !rt.RunProcess.HasExited)
                        rt.RunProcess.Kill();
                m_runtask = null;
            }
            for (int i = 0; m_procThread != null && i < 10; i++)
                Thread.Sleep(200);
            if (m_procThread != null)
                m_procThread.Abort();
        }

        internal void AddTasks(List<ProcessScanData> fproc, bool qProcReady)
        {
            AddTaskSet(new ProcScanSet(fproc, qProcReady));
        }

        internal void AddAlignTask(List<string> list, string TargetsBase, string BaseUnits, bool KillTraFiles, bool ChangeMarkersFromBase)
        {
            AddTaskSet(new AlignSet(list, TargetsBase, BaseUnits, KillTraFiles, ChangeMarkersFromBase, m_model.HideWindow));
        }

        internal void AddPostAlignTasks(List<ExportCloudAndMarkers> list)
        {
            AddTaskSet(new ProcCloudSet(list, m_model.HideWindow));
        }

        internal void AddCsvStatTask(string dir)
        {
            AddTaskSet(new CsvStatSet(dir, m_model.HideWindow));
        }

        /// <summary>
        /// Starting tasks and refreshing the model here lets work begin without waiting up to a
        /// second for the next poll. Calls made after Close are ignored.
        /// </summary>
        private void AddTaskSet(IPrSet x)
        {
            lock (m_lockObj)
            {
                if (m_closing) return;

                m_qset.Enqueue(x);
                if (!m_updating)
                {
                    CheckRun();
                    UpdateModel();
                }
            }
        }

        /// <summary>
        /// Each pass holds the lock, runs CheckRun, and at most every 20 s asks the model for new
        /// input; rep starts at 0, so the first pass asks at once. Any exception ends the loop and
        /// is logged unless the scheduler is closing. Setting m_procThread to null tells Close the
        /// thread has ended.
        /// </summary>
        private void ProcThread()
        {
            long rep = 0;
            long timeout = TimeSpan.FromSeconds(20).Ticks;
            try
            {
                
                while (true)
                {
                    lock (m_lockObj)
                    {
                        if (m_closing) break;
                        bool haveChanges = CheckRun();
                        // Close sets m_closing without the lock, so it may have changed while
                        // CheckRun ran.
                        if (m_closing) break;
                        long curTime = DateTime.UtcNow.Ticks;
                        if (curTime > rep)
                        {
                            m_updating = true;
                            // Calling CheckNewC3D first means the || never skips it when
                            // haveChanges is already true.
                            haveChanges = m_model.CheckNewC3D() || haveChanges;
                            m_updating = false;
                            rep = curTime + timeout;
                        }
                        if( haveChanges)
    						UpdateModel();
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception exc)
            {
                if (!m_closing)
                {
                    string msg = "Error in ProcThread!\r\n" + exc.Message + "\r\n" + exc.StackTrace;
                    ProcessC3DLog.WriteToLog(msg);
                    ProcessC3DLog.CloseLog();
                }
            }
            m_procThread = null;
        }

        /// <summary>
        /// First, exited tasks are removed, logged and recorded in m_ready and m_modscans. Then
        /// free slots are filled from the current set, moving to the next queued set when one runs
        /// dry. Example: with limit 4, two scans running and an Align set next, the loop stops;
        /// Align starts on a later pass once nothing is running. Returns true if any task finished
        /// or started.
        /// </summary>
        private bool CheckRun()
        {
            bool needUpdate = false;
            List<RunningTask> new_run = new List<RunningTask>();
            foreach (RunningTask t in m_runtask)
            {
                BsProcessApi.ProcStatus status = t.GetStatus();
                if (status == BsProcessApi.ProcStatus.FAILED || status == BsProcessApi.ProcStatus.READY)
                {
                    string sex = (status == BsProcessApi.ProcStatus.READY ? "Ready: " : "Failed: ") + t.Name;
                    ProcessC3DLog.WriteToLog(string.Format("Task {0} {1} finished as {2}", t.Task, Path.GetFileNameWithoutExtension(t.Name), sex));
                    m_ready.Insert(0, sex);
                    m_modscans.Add(Path.GetFileNameWithoutExtension(t.Name));
                    needUpdate = true;
                }
                else new_run.Add(t);
            }
            m_runtask = new_run;
            while (m_runtask.Count < m_nkern)
            {
                if (m_curset != null)
                {
                    RunningTask rt = m_curset.GetNextTask();
                    if (rt != null)
                    {
                        m_runtask.Add(rt);
                        needUpdate = true;
                    }
                    else 
                        m_curset = null;
                }
                if (m_curset == null)
                {
                    if (m_qset.Count == 0) break;
                    IPrSet x = m_qset.Peek();
                    if (x.NeedWait && m_runtask.Count != 0) break;
                    m_curset = m_qset.Dequeue();
                }
            }
            return needUpdate;
        }

        /// <summary>
        /// Builds the status list the model shows: "Waiting:" with the pending names of queued and
        /// current sets, "Running:", and "Ready:" newest first. The caller must hold the lock.
        /// </summary>
        private void UpdateModel()
        {
            List<string> qMess = new List<string>();
            if (m_qset.Count != 0 || m_curset != null)
            {
                qMess.Add("Waiting:");
                foreach (IPrSet ps in m_qset)
                    ps.GetTaskStrings(qMess);
            }
            if (m_curset != null)
                m_curset.GetTaskStrings(qMess);
            if (m_runtask.Count != 0)
            {
                qMess.Add("Running:");
                foreach (RunningTask rt in m_runtask)
                    qMess.Add(rt.Name);
            }
            if (m_ready.Count != 0)
            {
                qMess.Add("Ready:");
                qMess.AddRange(m_ready);
            }
            m_model.UpdateChanges(qMess, m_modscans);
            m_modscans.Clear();
        }

        /// <summary>
        /// Pending sets and the ready history are dropped, but running processes keep going and are
        /// still reported when they finish.
        /// </summary>
        internal void ClearQueue()
        {
            lock (m_lockObj)
            {
                m_qset.Clear();
                m_ready.Clear();
                m_curset = null;
                UpdateModel();
            }
        }

        /// <summary>
        /// True while anything is queued, current or running; it reads the fields without taking
        /// the lock.
        /// </summary>
        internal bool ProcessSomething()
        {
            return (m_qset.Count != 0 || m_curset != null || m_runtask.Count != 0);
        }

        /// <summary>
        /// fdir is a file path, and only its folder is used: "D:\s\a.tra" gives
        /// "D:\s\$$ProcessC3D.cmd". A timestamped rem line and the command are appended to that
        /// file.
        /// </summary>
        public static void SaveCmdFile(string fdir, string fname, string exe, string args)
        {
            fname = Path.Combine(Path.GetDirectoryName(fdir), fname);
            StreamWriter sw = new StreamWriter(fname,true);
            sw.WriteLine("rem {0:G}", DateTime.Now);
            sw.WriteLine("{0} {1}",exe, args);
            sw.Close();
            ProcessC3DLog.WriteToLog(string.Format("Starting {0} {1}", exe, args));
        }
    }
}
