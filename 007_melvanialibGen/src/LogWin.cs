/*
 * LogWin bundles the outputs a long-running operation reports to (a normal text channel, an
 * exceptions channel, a progress reporter and an optional check delegate) and forwards calls to
 * them. Setters swap null writers for TextWriter.Null and a null reporter for a shared do-nothing
 * one, so members forward without null checks. A static Default instance backs the static helpers
 * TraceError, TraceErrorEx and SetProgressAndStatus, so replacing Default redirects them all.
 */
using System;
using System.IO;
using System.Diagnostics;
using norlania.lib.math;
using System.Threading;
using System.Drawing;
using System.Reflection;
using norlania.lib.log;

namespace melvania.lib.Gen
{
    /// <summary>
    /// Summary description for LogWin.
    /// </summary>
    public class LogWin : ILogWin
    {

        #region definitions

        /// <summary>
        /// On the non-NORLANIALog path, TraceError returns without logging this exception, so a
        /// cancellation is not reported as a failure.
        /// </summary>
        public class MotorCancelException : ApplicationException
        {
            public string MotorName;

            public MotorCancelException(string name) : this(name, null) { }

            public MotorCancelException(string name, string msg) : base(msg == null ? "Motor operation cancelled" : msg)
            {
                MotorName = name;
            }
        }

        #endregion

        #region fields

        protected TextWriter m_tw;  // Normal Log channel
        protected TextWriter m_twEx;  // Exceptions log channel
        protected IProgress1 m_pw;//  IProgress mechansim to report Time to do processing
        protected FCheckUB m_ubf;  // Delegate to check if the program has connections open to CUB
        /// <summary>
        /// Shared instance with both channels on TextWriter.Null and the do-nothing progress
        /// reporter.
        /// </summary>
        public static readonly LogWin Null = new LogWin();

        public event FVV OnStartCompute;
        public event FVV OnStopCompute;

        static private ILogWin m_LogWin;

        #endregion

        #region static

        /// <summary>
        /// Default starts as a LogWin with no outputs, so the static helpers work before a host
        /// assigns a real one.
        /// </summary>
        static LogWin()
        {
            m_LogWin = new LogWin();
        }

        protected static readonly norlania.lib.log.IBSILog m_log =
    norlania.lib.log.NORLANIALog.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// With NORLANIALog enabled, every exception, including cancellations, goes to the error
        /// log. Otherwise the message and stack trace go both to Default.Log and to HWEnv's error
        /// output.
        /// </summary>
        public static void TraceError(Exception e)
        {
            if (norlania.lib.log.NORLANIALog.UseNorlaniaLog)
            {
                if (m_log.IsErrorEnabled)
                {
                    m_log.Error(e.Message, e);
                }
            }
            else
            {
                TextWriter tw = Default.Log;

                if (e is MotorCancelException)
                    return;

                // A thread abort gets a single line naming the thread, with no stack trace.
                if (e is System.Threading.ThreadAbortException)
                {
                    tw.WriteLine("*** Thread Aborted {0}", Thread.CurrentThread.Name);
                    return;
                }

                tw.WriteLine("--EXCEPTION--: {0}", e.Message);
                tw.WriteLine(e.StackTrace);

                melvania.lib.HWEnv.HWEnv.WriteErrorLine("--EXCEPTION--: {0}", e.Message);
                melvania.lib.HWEnv.HWEnv.WriteErrorLine(e.StackTrace);

                tw.Flush();
            }
        }


        /// <summary>
        /// Holds the last percentage shown by SetProgressAndStatus and is shared by all callers. It
        /// starts at 0, so a first call at 0% updates nothing.
        /// </summary>
        static int ms_lastval = 0;

        /// <summary>
        /// Updates the text and bar only when the whole percentage changes. Example: val 37 and max
        /// 200 give f 0.185, and Math.Round(18.5) rounds to even, so ival is 18 and the text reads
        /// 'name (18%)'; with ProgressMax 1000 the bar gets 185.
        /// </summary>
        public static void SetProgressAndStatus(int val, int max, string text)
        {

            double f = (((double)val) / max);
            int ival = (int)Math.Round(f * 100);
            if (ival != ms_lastval)
            {
                int progress = (int)Math.Round(f * Default.ProgressMax);
                Default.SetText(string.Format("{0} ({1}%)", text, ival));
                Default.SetProgress(progress);

                ms_lastval = ival;
            }
        }


        #endregion

        #region instance management

        public virtual TextWriter Log
        {
            // Null becomes TextWriter.Null, so Log is never null and callers write to it without
            // checking.
            set
            {
                if (value == null)
                    m_tw = TextWriter.Null;
                else
                    m_tw = value;
            }
            get { return m_tw; }
        }
        public TextWriter LogEx
        {
            set
            {
                if (value == null)
                    m_twEx = TextWriter.Null;
                else
                    m_twEx = value;
            }
            get { return m_twEx; }
        }


        public IProgress1 ProgressLog
        {
            // Null maps to the shared _ProgressNull, so every progress member below can forward to
            // m_pw directly.
            set
            {
                if (value == null)
                    m_pw = _ProgressNull.Instance;
                else
                {
                    m_pw = value;
                }
            }
            get { return m_pw; }
        }
        public FCheckUB UBF
        {
            set { m_ubf = value; }
            get { return m_ubf; }
        }

        #endregion

        #region IProgress

        /// <summary>
        /// Does nothing here; VOut sends its buffered text through this method, so a LogWin that
        /// does not override it discards that text.
        /// </summary>
        public virtual void OutText(string x, System.Drawing.Color forecolor, bool bToScreen)
        {
        }

        public virtual int ProgressMax
        {
            set
            {
                m_pw.ProgressMax = value;
            }
            get { return m_pw.ProgressMax; }
        }

        public virtual void SetProgress(int val)
        { m_pw.SetProgress(val); }

        /// <summary>
        /// Null reporter: ProgressMax reads int.MaxValue and ignores sets, Progress is always 0,
        /// and the other calls do nothing. Its members are explicit, so they are reached only
        /// through the interfaces.
        /// </summary>
        private sealed class _ProgressNull : IProgress1
        {
            private _ProgressNull() { }

            int IProgress.ProgressMax
            {
                get
                {
                    return int.MaxValue;
                }
                set
                {
                }
            }
            void IProgress.SetProgress(int val)
            {
            }
            void IProgress.SetText(string txt)
            {
            }
            public static IProgress1 Instance = new _ProgressNull();
            int IProgress1.Progress
            {
                get
                {
                    return 0;
                }
            }
            void IProgress1.Increment(int val)
            {
            }
        }
        public static IProgress ProgressNull
        {
            get
            {
                return _ProgressNull.Instance;
            }
        }

        public virtual int Progress
        {
            get
            {
                return m_pw.Progress;
            }
        }
        public virtual void Increment(int val)
        { m_pw.Increment(val); }

        public virtual void SetText(string txt)
        {
            m_pw.SetText(txt);
        }


        bool m_maint;

        public virtual bool Maint
        {
            set { m_maint = value; }
            get
            {
                return m_maint;
            }
        }

        /// <summary>
        /// In maintenance mode, general output goes to the exceptions channel instead of the normal
        /// one.
        /// </summary>
        public virtual TextWriter LogMaint { get { return m_maint ? m_twEx : m_tw; } }

        #endregion

        #region UnifiedBatch

        private LogWin() : this(TextWriter.Null, TextWriter.Null, null, null) { }
        public LogWin(TextWriter TW)
            : this(TW, TextWriter.Null, null, null)
        { }
        public LogWin(TextWriter TW, TextWriter TWEx)
            : this(TW, TWEx, null, null)
        { }
        /// <sysmary>
        /// LogWin has a TextWriter log channel, a TextWriter exceptions channel and a IProgress1 interface
        /// to allow the main window to indicate how long a operation should take and the  progress through it so far.
        /// </sysmary>
        /// <param name="TW">TextWriter interface for writing text</param>
        /// <param name="PW">IProgress1 interface for progress reporting</param>
        public LogWin(TextWriter TW, TextWriter TWEx, IProgress1 PW)
            : this(TW, TWEx, PW, null)
        { }
        /// <summary>
        /// Log, LogEx and ProgressLog are set through their properties so the null replacement
        /// applies; the check delegate may stay null, which CheckUB handles.
        /// </summary>
        public LogWin(TextWriter TW, TextWriter TWEx, IProgress1 PW, FCheckUB UBF)
        {
            Log = TW;
            LogEx = TWEx;
            ProgressLog = PW;
            m_ubf = UBF;
        }

        /// <summary>
        /// The setter accepts any instance, and the static helpers read it again on each call.
        /// </summary>
        public static ILogWin Default
        {
            get { return m_LogWin; }
            set { m_LogWin = value; }
        }
        /// <summary>
        /// Writes a short user-facing line to the exceptions channel and flushes it before the
        /// detailed TraceError output.
        /// </summary>
        public static void TraceErrorEx(Exception e)
        {
            if (e is OutOfMemoryException)
            {
                LogWin.Default.LogEx.WriteLine("Error: Out of memory");
            }
            else
            {
                LogWin.Default.LogEx.WriteLine("Internal error");
            }
            LogWin.Default.LogEx.Flush();
            TraceError(e);
        }

        /// <summary>
        /// Reports false when no delegate was supplied; otherwise it returns the delegate's answer
        /// for clear.
        /// </summary>
        public virtual bool CheckUB(bool clear)
        {
            if (m_ubf != null)
                return m_ubf(clear);
            else
                return false;
        }
        public virtual void StartCompute()
        {
            // An event with no subscribers is null, hence the check before raising it.
            if (OnStartCompute != null)
                OnStartCompute();
        }
        public virtual void StopCompute()
        {
            if (OnStopCompute != null)
                OnStopCompute();
        }
        /// <summary>
        /// Empty in this class; it is virtual, so a subclass decides what it does.
        /// </summary>
        public virtual void DoEvents()
        {
        }

        #endregion



    }
}
