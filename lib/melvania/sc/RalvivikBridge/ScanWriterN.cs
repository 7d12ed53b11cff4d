/*
 * Writes scan metadata into a record file as comment entries. The file is either opened from disk
 * by name or passed in. Callers add name=value parameters and indexed thermo readings, then
 * SaveParameters stores run details and the scan parameter content, and SaveLogFileText stores a
 * byte copy of the current log. Close releases the file, and the finalizer also calls Close.
 */
using System;
using System.Collections;
using System.IO;

using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.lib.Streaming;
using melvania.sc.ScanStreaming;
using norlania.valsato.ispc;
using norlania.valsato.media;
using RecFile=melvania.lib.Streaming.RecFile;

// ReSharper disable once CheckNamespace
namespace melvania.sc.RalvivikBridge
{
  public class ScanWriterN :ScanWriterNBase
  {
    /// <summary>
    /// Set by the caller; AddParam needs it non-null, while SaveParameters skips it when null.
    /// </summary>
    public ScanHeaderInfo Params;

    protected IRecFile rfile;

    public ScanWriterN(string fn)
    {
      rfile = OpenDiskC3DFile(fn);
    }

    public ScanWriterN(IRecFile _rf)
    {
      rfile = _rf;
    }

    protected ScanWriterN()
    {
    }

    public IRecFile recfile { get { return rfile; } }

    public void AddParam(string name, string val)
    {
      Params.Info.Add(name, val);
    }

    public void NoteThermo(string moment, double[] t)
    {
      int n = t.Length;
      // Each value gets the moment plus its index as key, e.g. moment "T" with {20.5, 21} writes
      // "T0=20.5" and "T1=21".
      for (int i = 0; i < n; i++)
      {
        string s = String.Format("{0}{1}={2}", moment, i, t[i]);
        rfile.AddComment(s);
        Env.WriteLine(s);
      }
    }

    /// <summary>
    /// Save really used scan parameters to container - may be different from that in console
    /// </summary>
    public void SaveParameters()
    {
      DateTime dt = DateTime.UtcNow;
      rfile.AddComment("ScanTime=" + dt.ToString());
      rfile.AddComment("PrvName=" + Scan.OpModes.ScanParametersFile);
      rfile.AddComment("Configuration=" + OperationModeManager.Instance.GetConfigurationX());
      rfile.AddComment("ScannerId=" + Scan.Modules.GetCommunicationModule().ScannerId);

      if (Params != null)
        foreach (DictionaryEntry de in Params.Info)
          rfile.AddComment(de.Key.ToString()+"="+de.Value.ToString());

      // Sources in order: in-memory content, then the named file if it exists, then XML built from
      // the environment content and packed; nothing is written if all yield null.
      byte[] prvBytes = null;
      if (Scan.OpModes.ScanParametersContent != null)
        prvBytes = Scan.OpModes.ScanParametersContent;
      else if (Scan.OpModes.ScanParametersFile != null && File.Exists(Scan.OpModes.ScanParametersFile))
      {
        FileStream f = File.OpenRead(Scan.OpModes.ScanParametersFile);
        prvBytes = new byte[f.Length];
        f.Read(prvBytes, 0, (int)f.Length);
        f.Close();
      }
      else
      {
        string s = ((IPrvContent)ScannerEnv.PrvContent).Content2XML();
        if (s!=null)
          prvBytes = Crunch.Pack(s);
      }
      if (prvBytes != null)
        rfile.AddComment("PrvFile=", prvBytes);
    }

    private static void Error(string msg, Exception e)
    {
      if (e != null)
        Env.WriteLine("{0}: {1}", msg, e.Message);
      else
        Env.WriteLine(msg);

      Env.ErrMessage(msg);

      // Always throws after reporting, so callers never continue past a call to Error.
      throw new ApplicationException(msg, e);
    }

    public static IRecFile OpenDiskC3DFile(String fn)
    {
      try
      {
        var rfile = new RecFile(fn);
        rfile.NeedAlign = true;
        return rfile;
      }
      catch (Exception e)
      {
        Error(String.Format("Can't create scan data file {0}", fn), e);
        // Unreachable, because Error always throws.
        return null; // avoid compiler msg type
      }

    }

    public void Close()
    {
      if (rfile != null)
        try
        {
          rfile.Close();
          // The field is cleared only once the file reports closed, so a later Close retries;
          // exceptions are swallowed so the finalizer can call this safely.
          if (rfile.Closed())
            rfile = null;
        }
        catch { }
    }

    ~ScanWriterN()
    {
      Close();
    }

    /// <summary>
    /// Save log to FileContainer
    /// </summary>
    /// <param name="_mlog">Source of the log data</param>
    /// <param name="_lfn">Log file name, replaced by the name reported by the log source</param>
    public void SaveLogFileText(IGetLogData _mlog, string _lfn)
    {
      FileStream logreader = null;
      if (_mlog == null)
        return;
      // Held during the copy so other code locking the same object is kept out meanwhile.
      lock(m_Log._LogSyncObject)
      {
        logreader = _mlog.GetLogReader();
        // The caller's name is replaced here and used only when the source returns no reader.
        _lfn = _mlog.GetLogName();

        // read log in original order. It can be, that log will be closed before completion of band upload
        bool leave = false;
        try
        {
          // Without a reader, the file is opened read-only but shared for writing so the logger
          // can continue; leave marks that this method owns it and must close it.
          if (logreader == null)
          {
            logreader = File.Open(_lfn, FileMode.Open, FileAccess.Read, FileShare.Write);
            leave = true;
          }
          // The length is taken once, so bytes written after this point are not copied.
          int ll = (int) logreader.Length; //actual length of written logfile
          byte[] logt = new byte[ll];
          long pos;
          // The position is saved and restored so a reader owned by the log source keeps its place
          // after reading from the start.
          pos = logreader.Position;
          logreader.Seek(0, SeekOrigin.Begin);
          logreader.Read(logt, 0, ll);
          if (leave)
            logreader.Close();
          else
            logreader.Seek(pos, SeekOrigin.Begin);
          rfile.AddComment("LogFileText=", logt);
          LogWin.Default.Log.WriteLine("Log saved to scan, length={0} bytes", ll);
        }
        catch (Exception ex)
        {
          // Failures are only traced, not rethrown; a reader this method opened is still closed.
          LogWin.TraceError(ex);
          if (logreader != null)
            if (leave)
              logreader.Close();
        }
      }
    }
  }
}
