/*
 * Bundles the program's log outputs: a main writer, an extra writer, a progress sink and an
 * optional check callback. The IProgress members forward to that sink. The static TraceError,
 * TraceErrorEx and SetProgressAndStatus all act on the static Default instance. Default is created
 * with discard writers in the static constructor, so these calls work before a real instance is
 * installed. The property setters swap null for TextWriter.Null or a do-nothing progress object,
 * and every constructor assigns through those setters.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Security.Permissions;
using System.Drawing;

using melvania.lib;
using melvania.lib.Gen;

namespace melvania.lib.Gen
{
   public class LogWin : ILogWin, IProgress1, IProgress
   {
	 /// <summary>
	 /// Used to abandon an operation. Outside the shared-logger path, TraceError returns for it
	 /// without writing anything.
	 /// </summary>
	 public class MotorCancelException : ApplicationException
	 {
	    public string MotorName;
	    public MotorCancelException(string name)
		 : this(name, null)
	    {
	    }
	    public MotorCancelException(string name, string msg)
		 : base(msg == null ? "Motor operation cancelled" : msg)
	    {
		 MotorName = name;
	    }
	 }
	 protected TextWriter m_tw;
	 protected TextWriter m_twEx;
	 protected IProgress1 m_pw;
	 protected FCheckUB m_ubf;
	 public event FVV OnStartCompute;
	 public event FVV OnStopCompute;

	 /// <summary>
	 /// Null and the initial Default are separate instances, and both start with discard writers
	 /// and no progress sink.
	 /// </summary>
	 public static readonly LogWin Null = new LogWin();

	 private static ILogWin m_LogWin;
	 public static ILogWin Default
	 {
	    get { return m_LogWin; }
	    set { m_LogWin = value; }
	 }
	 static LogWin()
	 {
	    Default = new LogWin(); // for the case that Default.Log is used too early.
	 }

	 public void SetIProgress1(IProgress1 _ipr)
	 {
	    m_pw = _ipr;
	 }

	 protected static readonly norlania.lib.log.IBSILog m_log = norlania.lib.log.NORLANIALog.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	 /// <summary>
	 /// With the shared logger on, every exception is logged as an error, cancellations included.
	 /// Otherwise cancellations are dropped and a thread abort gets a one-line note naming the
	 /// thread. Any other exception writes its message and stack trace to both Default.Log and
	 /// HWEnv's error output.
	 /// </summary>
	 public static void TraceError(Exception e)
	 {
             if (norlania.lib.log.NORLANIALog.UseNorlaniaLog)
             {
                 if (m_log.IsErrorEnabled) m_log.Error(e.Message, e);
             }
             else
             {

                 TextWriter tw = Default.Log;
                 if (e is MotorCancelException)
                     return;
                 if (e is ThreadAbortException)
                 {
                     tw.WriteLine("*** Thread Aborted {0}", Thread.CurrentThread.Name);
                     return;
                 }
                 tw.WriteLine("--EXCEPTION--: {0}", e.Message);
                 tw.WriteLine(e.StackTrace);
                 HWEnv.HWEnv.WriteErrorLine("--EXCEPTION--: {0}", e.Message);
                 HWEnv.HWEnv.WriteErrorLine(e.StackTrace);
                 tw.Flush();
             }
	 }
	 /// <summary>
	 /// First writes a short generic line to the extra writer, then the full detail through
	 /// TraceError.
	 /// </summary>
	 public static void TraceErrorEx(Exception e)
	 {
	    if (e is OutOfMemoryException)
		 Default.LogEx.WriteLine("Error: Out of memory");
	    else Default.LogEx.WriteLine("Internal error");
	    Default.LogEx.Flush();
	    TraceError(e);
	 }

	 private LogWin()
	    : this(TextWriter.Null, TextWriter.Null, null, null)
	 {
	 }
	 public LogWin(TextWriter TW)
	    : this(TW, TextWriter.Null, null, null)
	 {
	 }
	 public LogWin(TextWriter TW, TextWriter TWEx)
	    : this(TW, TWEx, null, null)
	 {
	 }
	 public LogWin(TextWriter TW, TextWriter TWEx, IProgress1 PW)
	    : this(TW, TWEx, PW, null)
	 {
	 }
	 public LogWin(TextWriter TW, TextWriter TWEx, 
	    IProgress1 PW, FCheckUB UBF)
	 {
	    Log = TW;
	    LogEx = TWEx;
	    ProgressLog = PW;
	    m_ubf = UBF;
	 }
	 /// <summary>
	 /// Does nothing in this class, so text passed here is discarded unless a derived class
	 /// overrides it.
	 /// </summary>
	 public virtual void OutText(string x, Color forecolor, bool bToScreen)
	 {
	 }
	 public virtual int ProgressMax
	 {
	    get
	    {
		 return m_pw.ProgressMax;
	    }
	    set
	    {
		 m_pw.ProgressMax = value;
	    }
	 }
	 public virtual void SetProgress(int val)
	 {
	    m_pw.SetProgress(val);
	 }
	 public virtual int Progress
	 {
	    get
	    {
		 return m_pw.Progress;
	    }
	 }
	 public virtual void Increment(int val)
	 {
	    m_pw.Increment(val);
	 }
	 public virtual void SetText(string txt)
	 {
	    m_pw.SetText(txt);
	 }
	 private static int ms_lastval = 0;
	 /// <summary>
	 /// Updates only when the whole percentage changes, tracked in one static value shared by all
	 /// callers. Example: val 3 and max 8 give 0.375. Math.Round's to-even rule turns 37.5 into 38
	 /// percent. With ProgressMax 1000, the bar is set to 375.
	 /// </summary>
	 public static void SetProgressAndStatus(int val, int max, string text)
	 {
            double dbl = (double)val / (double)max;
            int ip = (int)Math.Round(dbl * 100.0);
	    if (ip != ms_lastval)
	    {
                int pmax = (int)Math.Round(dbl * Default.ProgressMax);
                Default.SetText(string.Format("{0} ({1}%)", text, ip));
			    Default.SetProgress(pmax);
			    ms_lastval = ip;
	    }
	 }
	 bool m_maint = false;
	 public virtual bool Maint
	 {
	    get
	    {
		 return m_maint;
	    }
	    set
	    {
		 m_maint = value;
	    }
	 }
	 /// <summary>
	 /// Setting Maint diverts ordinary log output to the extra writer.
	 /// </summary>
	 public virtual TextWriter LogMaint
	 {
	    get
	    {
		 return m_maint ? m_twEx : m_tw;
	    }
	 }
	 public virtual TextWriter Log
	 {
	    get
	    {
		 return m_tw;
	    }
	    set
	    {
		 m_tw = value == null ? TextWriter.Null : value;
	    }
	 }
	 public TextWriter LogEx
	 {
	    get
	    {
		 return m_twEx;
	    }
	    set
	    {
		 m_twEx = value == null ? TextWriter.Null : value;
	    }
	 }
	 /// <summary>
	 /// Without a callback the result is always false, and otherwise clear is passed straight
	 /// through.
	 /// </summary>
	 public virtual bool CheckUB(bool clear)
	 {
	    if (m_ubf == null)
		 return false;
	    return m_ubf(clear);
	 }
	 public virtual void StartCompute()
	 {
	    if (OnStartCompute != null) 
		 OnStartCompute();
	 }
	 public virtual void StopCompute()
	 {
	    if (OnStopCompute != null) 
		 OnStopCompute();
	 }
	 public virtual void DoEvents()
	 {
	 }
	 /// <summary>
	 /// A progress sink that reports ProgressMax as int.MaxValue and Progress as 0, and ignores all
	 /// updates.
	 /// </summary>
	 private sealed class _ProgressNull : IProgress1, IProgress
	 {
	    public static IProgress1 Instance = new _ProgressNull();
	    private _ProgressNull() { }
	    int IProgress.ProgressMax
	    {
		 get { return int.MaxValue; }
		 set { }
	    }
	    void IProgress.SetProgress(int val)
	    {
	    }
	    void IProgress.SetText(string txt)
	    {
	    }
	    int IProgress1.Progress
	    {
		 get { return 0; }
	    }
	    void IProgress1.Increment(int val)
	    {
	    }
	 }
	 /// <summary>
	 /// SetIProgress1 writes the same field without this null substitution.
	 /// </summary>
	 public IProgress1 ProgressLog
	 {
	    get
	    {
		 return m_pw;
	    }
	    set
	    {
		 m_pw = (value == null) ? _ProgressNull.Instance : value;
	    }
	 }
	 public FCheckUB UBF
	 {
	    get { return m_ubf; }
	    set { m_ubf = value; }
	 }
	 public static IProgress ProgressNull
	 {
	    get { return _ProgressNull.Instance; }
	 }
   }
}
