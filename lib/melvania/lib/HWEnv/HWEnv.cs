using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Globalization;
using norlania.lib.log;

namespace melvania.lib.HWEnv
{
  /// <summary>
  /// Signature of ErrCall, which WriteErrorLine invokes before writing each error line.
  /// </summary>
  public delegate void ErrorCallBack();
  
  /// <summary>
  /// Simple static class to handle debugging.
  /// </summary>
  public class HWEnv
  {
    /// <summary>
    /// Supply default localization
    /// </summary>
    public static CultureInfo FormatProvider;

    /// <summary>
    /// Close error log file.
    /// </summary>
    public static void CloseErrorLog()
    {
      // Disposes outermost first: the synchronized wrapper, then the PrefixedWriter, then the file
      // stream. Failures go to the console, because the error log may be the writer that failed.
      try
      {
        if (_errorLog != null)
        {
          _errorLog.Close();
          _errorLog.Dispose();
        }

        if (_errorLogPrefixedWriter != null)
        {
          _errorLogPrefixedWriter.Close();
          _errorLogPrefixedWriter.Dispose();
        }

        if (_errorLogWriter != null)
        {
          _errorLogWriter.Close();
          _errorLogWriter.Dispose();
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        Console.WriteLine(e.StackTrace);
      }
    }

    /// <summary>
    /// When set, WriteLine(string) and WriteErrorLine(string) return at once. The formatting
    /// overloads still format, and Write and TraceCurrentPosition still write.
    /// </summary>
    public static bool SkipLog = false;
    /// <summary>
    /// When true, error lines go only to ErrorLog and are not echoed to Log.
    /// </summary>
    public static bool ErrorLogForwarded = false;


    private static StreamWriter _errorLogWriter = null;
    private static PrefixedWriter _errorLogPrefixedWriter = null;

    /// <summary>
    /// Error object. Use SetErrorLog to setup
    /// </summary>
    public static TextWriter ErrorLog
    {
      // _errorLog starts as TextWriter.Null, so the lazy open below runs only after
      // SetErrorLogFile or SetErrorLogPath has nulled it. The file is opened in append mode.
      get
      {
        TextWriter log = _errorLog;
        try
        {
          if (log == null)
          {
            if (ErrorLogPath != null)
            {
              _errorLogWriter = new StreamWriter(ErrorLogPath, true);
              _errorLogPrefixedWriter = new PrefixedWriter(_errorLogWriter);
              // Chain is file stream, then PrefixedWriter, then the synchronized wrapper. Callers
              // write to and lock the wrapper.
              _errorLog = log = TextWriter.Synchronized(_errorLogPrefixedWriter);
            }
            else
              _errorLog = log = Console.Out;
          }
        }
        catch (Exception e)
        {
          try
          {
            Console.WriteLine("Error in ErrorLog {0}", e.Message);
          }
          catch 
          { }
        }
        // If opening failed, fall back to the console, so the getter never returns null.
        if (log == null)
          _errorLog = log = Console.Out;
        return log;
      }
      set { _errorLog = value; }
    }

    /// <summary>
    /// FormatProvider stays null until this runs, so the WriteLine overloads format with the
    /// current culture before that. "false" ignores user overrides of en-US.
    /// </summary>
    public static void SetStream(TextWriter txt)
    {
      Log = TextWriter.Synchronized(txt);
      FormatProvider = new System.Globalization.CultureInfo("en-US", false);
    }

    public HWEnv() { }

    /// <summary>
    /// Current log file 
    /// </summary>
    public static TextWriter Log = TextWriter.Null;

    /// <summary>
    /// Print details of the executable and the assemblies that it is using
    /// </summary>
    public static void ExeDetails()
    {
      Assembly ass = Assembly.GetEntryAssembly();
      AssemblyName an = ass.GetName();
      WriteLine("--- Executable details ---");
      WriteLine(" Command line: " + Environment.CommandLine);
      WriteLine(" Executable: " + an.Name + ", " + an.Version);
      Assembly[] asses = AppDomain.CurrentDomain.GetAssemblies();
      WriteLine("-- List of assemblies:");
      SortedDictionary<string, Assembly> assh = 
        new SortedDictionary<string, Assembly>();
      foreach(Assembly ass1 in asses)
      {
        AssemblyName an1 = ass1.GetName();
        // Skips the executable itself. The "name, version" key sorts the listing alphabetically.
        // Add throws if two loaded assemblies share both name and version.
        if (an1.Name == an.Name && an1.Version == an.Version)
          continue;
        assh.Add(an1.Name + ", " + an1.Version, ass1);
      }
      foreach (KeyValuePair<string, Assembly> kp in assh)
        WriteLine(kp.Key);

      WriteLine("------------------");
    }
    /// <summary>
    /// Write an exception details on the log
    /// </summary>
    /// <param name="e"></param>
    public static void TraceError(Exception e)
    {
      WriteLine("--EXCEPTION--: {0}", e.Message);
      WriteLine(e.StackTrace);
    }

    /// <summary>
    /// Writes straight to Log, without the lock and regardless of SkipLog.
    /// </summary>
    public static void TraceCurrentPosition(string _tr)
    {
      Log.WriteLine(" ------------------------Tracing Calls");
      Log.WriteLine(_tr);
      Log.WriteLine("\n");
      Log.Flush();
    }
    
    /// <summary>
    /// Write an output line
    /// </summary>
    /// <param name="fmt"></param>
    public static void WriteLine(string fmt)
    {
      if (SkipLog) // to avoid disk use with extremely heavy iterations
        return;
      // Locks the current Log instance so that WriteLine and Flush stay together. Threads that see
      // different Log instances do not exclude each other.
      lock (Log)
      {
        Log.WriteLine(fmt);
        Log.Flush();
      }
    }

    /// <summary>
    /// Write an output line with one item appended (aka the numbers add-on)
    /// </summary>
    /// <param name="fmt"></param>
    /// <param name="obj"></param>
    public static void WriteLine(string fmt, object obj)
    {
      // The lock is taken again inside WriteLine(string). Monitor locks are reentrant, so the
      // nesting does not block.
      lock (Log)
        WriteLine(string.Format(FormatProvider, fmt, obj));
    }

    /// <summary>
    /// Write a preformated output line 
    /// </summary>
    /// <param name="fmt"></param>
    /// <param name="objs"></param>
    public static void WriteLine(string fmt, params object[] objs)
    {
      lock (Log)
        WriteLine(string.Format(FormatProvider, fmt, objs));
    }

    /// <summary>
    /// Write output without flushing output
    /// </summary>
    /// <param name="fmt"></param>
    public static void Write(string fmt)
    {
      // Ignores SkipLog and does not flush. Call Flush to push the text out.
      lock (Log)
        Log.Write(fmt);
    }
    /// <summary>
    /// Flush whatever output is pending
    /// </summary>
    public static void Flush()
    {
      lock (Log)
        Log.Flush();
    }
    /// <summary>
    /// Error log path. Redir to debug when null. Setting it resets the object
    /// </summary>
    public static string ErrorLogPath = null;
    /// <summary>
    /// Set a new error log file 
    /// </summary>
    /// 
    public static void SetErrorLogFile(string fn)

    {
      // Deletes any old file so the new log starts empty, because the ErrorLog getter appends.
      // ErrorLogPath is set only if the directory exists; otherwise errors go to the console on
      // next access.
      string path = Path.GetDirectoryName(fn);
      try
      {
        if (_errorLog != null)
          _errorLog.Close();
        _errorLog = null;
        ErrorLogPath = null;
        if (File.Exists(fn))
          File.Delete(fn);
        if (Directory.Exists(path))
          ErrorLogPath = fn;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        Console.WriteLine(e.StackTrace);
      }
    }

    /// <summary>
    /// Only the directory of fn is kept. For example, fn "C:\logs\x.txt" with id 3 gives
    /// "C:\logs\Error3.elog". An existing file is appended to.
    /// </summary>
    public static void SetErrorLogPath(string fn, int id = 0)
    {
      string path = Path.GetDirectoryName(fn);
      try
      {
        if (_errorLog != null)
          _errorLog.Close();
        _errorLog = null;
        ErrorLogPath = null;
        if (Directory.Exists(path))
          ErrorLogPath = Path.Combine(path, "Error" + id + ".elog");
      }
      catch
      {
      }
    }

    /// <summary>
    /// Reading ErrorLog here opens the current file if it is not open yet. Only the file name
    /// changes, to Error{id}.elog in the same directory.
    /// </summary>
    public static void SetScannerErrorLog(int id)
    {
      if (ErrorLog == null && ErrorLogPath == null)
      {
        WriteLine("*****Null path in SetScannerErrorLog");
        return;
      }

      string path = Path.GetDirectoryName(ErrorLogPath);
      try
      {
        if (_errorLog != null)
          _errorLog.Close();
        _errorLog = null;
        if (Directory.Exists(path))
          ErrorLogPath = Path.Combine(path, "Error" + id + ".elog");
      }
      catch
      {
        _errorLog = null;
        ErrorLogPath = null;
      }
    }

    /// <summary>
    /// Callback on error log invocation
    /// </summary>
    public static ErrorCallBack ErrCall = null; // called from within the lock
    private static bool bErrCalled = false; // recursive call to ErrorCallback
    /// <summary>
    /// Starts as TextWriter.Null, so error lines are discarded until a path is set and this field
    /// is nulled.
    /// </summary>
    private static TextWriter _errorLog = TextWriter.Null;

    /// <summary>
    /// Write the external error log.
    /// </summary>
    /// <param name="fmt"></param>
    public static void WriteErrorLine(string fmt)
    {
      if (SkipLog) // to avoid disk use with extremely heavy iterations
        return;
      // The callback runs before the error lock is taken. bErrCalled stops an error written from
      // inside the callback from calling it again. The flag is static, not per thread.
      if (ErrCall != null && !bErrCalled)
      {
        try
        {
          bErrCalled = true; // recursion
          ErrCall();
        }
        catch (Exception)
        {
          // ignore
        }
        finally
        {
          bErrCalled = false;
        }
      }
      // Lock order is ErrorLog, then Log, because the WriteLine below locks Log.
      lock (ErrorLog)
      {
        ErrorLog.WriteLine(fmt);
        ErrorLog.Flush();
        if (!ErrorLogForwarded)
          WriteLine(fmt);
      }
    }
    /// <summary>
    /// Write an error line with one item appended (aka the numbers add-on)
    /// </summary>
    /// <param name="fmt"></param>
    /// <param name="obj"></param>
    public static void WriteErrorLine(string fmt, object obj)
    {
      // These overloads format with the current culture, not FormatProvider. For example, ("bad
      // {0}", 5) becomes "***** bad 5".
      string str = string.Format(fmt, obj);
      str = string.Format("***** {0}", str);
      WriteErrorLine(str);
    }
    /// <summary>
    /// Write a pre-formated error line
    /// </summary>
    /// <param name="fmt"></param>
    /// <param name="objs"></param>
    public static void WriteErrorLine(string fmt, params object[] objs)
    {
      string str = string.Format(fmt, objs);
      str = string.Format("***** {0}", str);
      WriteErrorLine(str);
    }
  }

  /// <summary>
  /// Timestamping information with a time envelop
  /// </summary>
  public class TimeStamp
  {
    /// <summary>
    /// Deadline timer: the deadline is the start time plus the delay. Stop freezes the elapsed and
    /// remaining time.
    /// </summary>
    int m_sec;
    double m_ticks;
    TimeSpan m_delay;
    DateTime m_start;
    DateTime m_finish;
    DateTime m_stoptime;
    TimeSpan m_left = TimeSpan.Zero;
    TimeSpan m_elapsed = TimeSpan.Zero;
    double tickselapsed = 0;
    bool m_stopped = false;


    /// <summary>
    /// Shared instance with zero delay, so it is expired from construction. Start or TimeLeft set
    /// on it affects every user.
    /// </summary>
    public  static TimeStamp Zero = new TimeStamp(0L);
    /// <summary>
    /// Build timestamp from msec value
    /// </summary>
    /// <param name="mseconds"></param>
    public TimeStamp(long mseconds)
      : this(new TimeSpan(mseconds * 10000))
    {
    }

    /// <summary>
    ///Build TS duration out of a time span
    /// </summary>
    /// <param name="_delay"></param>
    public TimeStamp(TimeSpan _delay)
    {
      // 1 ms is 10000 ticks, so m_sec holds milliseconds. For example, 250 ms gives 2,500,000
      // ticks and m_sec 250.
      m_delay = _delay;
      m_ticks = _delay.Ticks;
      m_sec = (int)(m_ticks / 10000);
      // Counting starts at construction; Start restarts it.
      m_start = DateTime.Now;
      m_finish = m_start.Add(m_delay);
    }

    /// <summary>
    /// Restart timestamping
    /// </summary>
    public void Start()
    {
      m_start = DateTime.Now;
      m_finish = m_start.Add(m_delay);
      m_stopped = false;
    }
    /// <summary>
    /// Stop timestamping
    /// </summary>
    public void Stop()
    {
      // After Stop, TimeLeft returns this snapshot. It is negative if the deadline had already
      // passed.
      m_stopped = true;
      m_stoptime = DateTime.Now;
      m_left = m_finish.Subtract(m_stoptime);
      m_elapsed = m_stoptime.Subtract(m_start);
      if(m_elapsed.Ticks < 0)
      {
        tickselapsed = m_elapsed.Ticks;
      }
    }

    /// <summary>
    /// Inspect envelop
    /// </summary>
    public TimeSpan Delay
    {
      get { return m_delay; }
      // Does not move the current deadline; the new delay takes effect at the next Start.
      set { m_delay = value; }
    }

    /// <summary>
    /// whether deadline reached
    /// </summary>
    public bool IsExpired
    {
      get
      {
        if (m_stopped)
          return m_left <= TimeSpan.Zero;
        DateTime now = DateTime.Now;
        // Expired once now is at or past m_finish.
        if (DateTime.Compare(now, m_finish) < 0)
          return false;
        return true;
      }
    }

    /// <summary>
    /// Elapsed time in msec
    /// </summary>
    public double Elapsedmsec
    {
      // Set only by Stop, so it reads 0 until then. For example, 15,000 ticks gives 1.5.
      get { return m_elapsed.Ticks / 10000.0; }
    }
    /// <summary>
    /// Time remaining between now and deadline in ms as a TimeSpan
    /// </summary>
    public TimeSpan TimeLeft
    {
      get
      {
        if (m_stopped)
          return m_left;
        if (IsExpired)
          return TimeSpan.Zero;
        return m_finish.Subtract(DateTime.Now);
      }
      // Restarts the timer: start is now, and the deadline is now plus value.
      set
      {
        m_start = DateTime.Now;
        m_stopped = false;
        m_delay = value;
        m_finish = DateTime.Now.Add(value);
      }
    }
    /// <summary>
    /// Wait period equal to the quarantine
    /// </summary>
    public void Wait()
    {
      // TimeLeft is read again for the sleep. Exceptions from Thread.Sleep are logged instead of
      // thrown.
      if (TimeLeft.CompareTo(TimeSpan.Zero) > 0)
      {
        try
        {
          System.Threading.Thread.Sleep(TimeLeft);
        }
        catch (Exception e)
        {
          HWEnv.WriteErrorLine("TimeLeft is not positive {0} {1}", TimeLeft, e);
        }
      }
    }
    /// <summary>
    /// Expand the envelop
    /// </summary>
    /// <param name="delay"></param>
    public void Add(TimeSpan delay)
    {
      // Moves only the current deadline. m_delay is unchanged, so the next Start drops the
      // extension.
      m_sec += (int)delay.TotalMilliseconds;
      m_finish = m_finish.Add(delay);
    }
    /// <summary>
    /// Extend quarantine if needed 
    /// </summary>
    /// <param name="ts"></param>
    public void Max(TimeStamp ts)
    {
      // Adopts the later deadline by restarting with the other's remaining time. This also resets
      // StartingTime to now.
      if (TimeLeft < ts.TimeLeft)
        TimeLeft = ts.TimeLeft;
    }

    public string ToStringmSec()
    {
      // Milliseconds is the 0 to 999 component, not the total. For example, 1.25 s elapsed gives
      // "250".
      return m_elapsed.Milliseconds.ToString();
    }
    /// <summary>
    /// Releveant for studies
    /// </summary>
    public DateTime StartingTime
    {
      get
      {
        return m_start;
      }
    }
  }
  /// <summary>
  /// A system memory allocation class dedicated to accelerated image aquitions.
  /// </summary>
  public static class Memory
  {
    // mem states
    public const uint ovr = (uint)(5 << 20);// 5M
    public const uint PAGE_NOACCESS = 0x01;
    public const uint PAGE_READONLY = 0x02;
    public const uint PAGE_READWRITE = 0x04;
    public const uint PAGE_WRITECOPY = 0x08;
    public const uint PAGE_EXECUTE = 0x10;
    public const uint PAGE_EXECUTE_READ = 0x20;
    public const uint PAGE_EXECUTE_READWRITE = 0x40;
    public const uint PAGE_EXECUTE_WRITECOPY = 0x80;
    public const uint PAGE_GUARD = 0x100;
    public const uint PAGE_NOCACHE = 0x200;
    public const uint PAGE_WRITECOMBINE = 0x400;
    public const uint MEM_COMMIT = 0x1000;
    public const uint MEM_RESERVE = 0x2000;
    public const uint MEM_DECOMMIT = 0x4000;
    public const uint MEM_RELEASE = 0x8000;
    public const uint MEM_FREE = 0x10000;
    public const uint MEM_PRIVATE = 0x20000;
    public const uint MEM_MAPPED = 0x40000;
    public const uint MEM_RESET = 0x80000;
    public const uint MEM_TOP_DOWN = 0x100000;
    public const uint MEM_WRITE_WATCH = 0x200000;

    // allocated memory adres and size
    static IntPtr m_adr = IntPtr.Zero;
    /// <summary>
    /// Address of application buffer
    /// </summary>
    public static IntPtr adr
    {
      get { return m_adr; }
      set { m_adr = value; }
    }
    /// <summary>
    /// Size of buffer
    /// </summary>
    public static uint len = 0;
    /// <summary>
    /// GET the buffer size
    /// </summary>
    public static int Len
    {
      get { return (int)len; }
    }
    /// <summary>
    /// GET the buffer address
    /// </summary>
    public static IntPtr Mem
    {
      get { return adr;}
    }
    /// <summary>
    /// Set the new buffer size
    /// </summary>
    /// <param name="nb"></param>
    public static void Resize(int nb)
    {
      // Only records the length; nothing is reallocated until Open or Require.
      if (nb < 0)
        throw new ArgumentOutOfRangeException("length", nb, "invalid memory buffer length");
      len = (uint)nb;
    }

    // allocator
    public static IntPtr Alloc(UInt32 n) 
    { 
      // n is cast to int, so it must not exceed int.MaxValue.
      return System.Runtime.InteropServices.Marshal.AllocHGlobal((int)n); 
    }
    public static void Free(IntPtr a)
    {
      System.Runtime.InteropServices.Marshal.FreeHGlobal(a); 
    }


    static bool opened = false;
    //Open mem buffer? 
    public static bool Opened
    {
      get { return opened; }
    }
    public static void Alloc()
    {
      adr = Alloc(len);
      opened = true;
    }
    public static void Free()
    {
      Free(adr);
      adr = IntPtr.Zero;
      opened = false;
    }

    private static void Lock()
    {
    }
    public static uint wsmin = 0, wsmax = 0;
    public static bool wsok = false;
    /// <summary>
    /// Adds the buffer plus ovr (5 &lt;&lt; 20 = 5,242,880) to the values noted by Init. For
    /// example, wsmin 204,800 with len 10,485,760 gives a min of 15,933,440. Does nothing unless
    /// Init succeeded.
    /// </summary>
    private static void IncWs()
    {
      if (wsok && !SetWs(wsmin + len + ovr, wsmax + len + ovr))
        HWEnv.WriteLine("Can't change working set \r");
    }
    /// <summary>
    /// Restores the values noted by Init; the result is ignored.
    /// </summary>
    private static void DecWs()
    {
      if (wsok)
        SetWs(wsmin, wsmax);
    }
    private static void Unlock()
    {
    }
    /// <summary>
    /// Open an acquitision buffer
    /// Prepare pointer to stuff
    /// </summary>
    public static void Open()
    {
      // Allocates len bytes, then grows the working set to cover them. Resize must run first.
      Alloc();
      IncWs();
      Lock();
    }
    /// <summary>
    /// Close an acquisition buffer
    /// </summary>
    public static void Close()
    {
      // No-op when not open. The buffer is freed before the working set shrinks.
      if (!opened)
        return ;
      Unlock();
      Free();
      DecWs();
    }
    /// <summary>
    /// Reset the acquisquisition buffer
    /// </summary>
    /// <param name="_len"></param>
    /// <returns></returns>
    public static bool Require(int _len)
    {
      // Returns true on first allocation. Returns false when the current buffer was large enough
      // (kept as is) or had to be replaced. A replacement is fresh memory, so old contents are
      // gone. The buffer never shrinks.
      bool anyway = true;
      if (opened)
      {
        if (_len <= Len)
          return false;
        anyway = false;
        Close();
      }
      Resize(_len);
      Open();
      return anyway;
    }

    /// <summary>
    /// Must run before Open; otherwise wsok stays false and the working set is never adjusted.
    /// </summary>
    public static void Init()
    {
      NoteWs();
    }
    private static void NoteWs()
    {
      wsok = GetWs();
      if (wsok)
        ShowWs();
      else
        HWEnv.WriteLine("Can't get working set\r");
    }

    public static void Cleanup()
    {
      // Frees the buffer directly. Unlike Close, it leaves the working set and Opened unchanged.
      if (adr != IntPtr.Zero)
      {
        System.Runtime.InteropServices.Marshal.FreeHGlobal(adr);
        adr = IntPtr.Zero;
      }
    }

    private static bool GetWs()
    {
      System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
      // The working-set bounds are a Windows notion; where the system keeps none (Linux) the
      // read throws and the working set counts as not available.
      try
      {
        wsmin = (uint)p.MinWorkingSet;
        wsmax = (uint)p.MaxWorkingSet;
      }
      catch (Exception)
      {
        return false;
      }
      // Success is judged only by WorkingSet64 being non-zero.
      return p.WorkingSet64 != 0;
    }
    private static bool SetWs(uint mi, uint ma)
    {
      System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
      if ((long)ma > (long)p.MaxWorkingSet)
        p.MaxWorkingSet = (IntPtr)(long)ma;
      p.MinWorkingSet = (IntPtr)(long)mi;
      p.MaxWorkingSet = (IntPtr)(long)ma;
      return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 != 0;
    }
    public static string ShowWs()
    {
      uint mi = 0, ma=0;
      System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
      mi = (uint)p.MinWorkingSet;
      ma = (uint)p.MaxWorkingSet;
      string s = string.Format("Working Set: min={0}, max={1}", mi, ma);
      HWEnv.WriteLine("{0}\r", s);
      return s;
    }

  }
}

namespace melvania.lib.HWEnv
{
	public class InvalidHandleException : System.ApplicationException
	{
		public InvalidHandleException( string _msg )
			: base( _msg )
		{
		}
	}
}
