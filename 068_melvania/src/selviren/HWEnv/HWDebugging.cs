/*
 * Configuration for camera timing, emulation and streaming from file, and motor stabilization,
 * read from AppConfig once when the class is first used. Later config changes are not seen. A set
 * of trace and diagnostic switches is held in a replaceable TraceContext. PushTrace saves a
 * snapshot of the current switches on a private stack and PopTrace restores the most recent one,
 * so calls must pair. DiagnosticMessage always prints and throws only when soft diagnostics are
 * off.
 */
using System;
using System.Collections;
using norlania.lib.api;
using norlania.lib.system;

using norlania.lib.console;
using System.Collections.Generic;

namespace melvania.lib.HWEnv
{
  public static class HWDebugging
  {
    static public bool CameraDoEvents = AppConfig.GetBool("Camera.DoEvents", false);
    static public int CameraDelay = AppConfig.GetInt("Camera.Delay", 3000);

    static public TraceContext Trace = new TraceContext();

    static public bool EmulationMode = AppConfig.GetBool("SDK.EmulationMode", false);
    static public bool ContinueScanAfterCameraError = AppConfig.GetBool("HWDebugging.ContinueScanAfterCameraError", false);
    static public int EmulationScannerID = AppConfig.GetInt("SDK.EmulationScannerID", 5010);
    static public string EmulationC3DFile = AppConfig.GetString("SDK.EmulationC3DFile", "");
    /// <summary>
    /// Defaults to null, where the other file settings default to the empty string.
    /// </summary>
    static public string StreamDatFile = AppConfig.GetString("SDK.EmulationC3DFileOut", null);
    static public string EmulationRIFile = AppConfig.GetString("SDK.EmulationRIFile", "");
    static public bool StreamFromFile = AppConfig.GetBool("SDK.StreamFromFile", false);

    static public bool UseFileForStreaming()
    {
      // All three conditions must hold, so StreamFromFile alone does nothing outside emulation
      // mode or without a C3D file name.
      return EmulationMode && StreamFromFile && !string.IsNullOrEmpty(EmulationC3DFile);
    }

    static public bool UseOlympusDrive = AppConfig.GetBool("SDK.UseOlympusDrive", true);

    static public bool Verbose = AppConfig.GetBool("SDK.Verbose", false);

    static public int MotorStabilizationTime = AppConfig.GetInt("SDK.MotorStabilizationTime", 200);
    static public double MotorStabilizationAccuracy = AppConfig.GetDouble("SDK.MotorStabilizationAccuracy", 0.002);

    /// <summary>
    /// Holds TraceContext snapshots saved by PushTrace, latest on top.
    /// </summary>
    static private Stack m_Traces=new Stack();

    /// <summary>
    /// Each new instance reads its switches from AppConfig, so a fresh TraceContext starts from
    /// configured values, not from the current Trace.
    /// </summary>
    public class TraceContext
    {
      public bool trace = AppConfig.GetBool("HWDebugging.Trace.trace", false);
      public bool ForcedWriteMode = AppConfig.GetBool("HWDebugging.Trace.ForcedWriteMode", false);
      public bool ForcedReadMode = AppConfig.GetBool("HWDebugging.Trace.ForcedReadMode", false);
      public bool SoftDiagnostics = AppConfig.GetBool("HWDebugging.Trace.SoftDiagnostics", true);
      public bool CheckSPIOP = AppConfig.GetBool("HWDebugging.Trace.CheckSPIOP", true);
      public bool BBUStrace = AppConfig.GetBool("HWDebugging.Trace.BBUStrace", false);
      public bool SPItrace = AppConfig.GetBool("HWDebugging.Trace.SPItrace", false);
      public bool EMBtrace = AppConfig.GetBool("HWDebugging.Trace.EMBtrace", false);
      public bool CheckCBUSXMT = AppConfig.GetBool("HWDebugging.Trace.CheckCBUSXMT", false);
      public bool TraceConvolutionTable = AppConfig.GetBool("HWDebugging.Trace.TraceConvolutionTable", false);
      public bool CBUSTrace = AppConfig.GetBool("HWDebugging.Trace.CBUSTrace", false);
      public bool LSFTTrace = AppConfig.GetBool("HWDebugging.Trace.LSFTTrace", false);
      public bool ResetTrace = AppConfig.GetBool("HWDebugging.Trace.ResetTrace", false);
      public bool IgnoreCBUSErrors = AppConfig.GetBool("HWDebugging.Trace.IgnoreCBUSErrors", false);
      public bool PrintStreamStatistics = AppConfig.GetBool("HWDebugging.Trace.PrintStreamStatistics", true);
      public bool DumpHexPacket = AppConfig.GetBool("HWDebugging.Trace.DumpHexPacket", false);
      public bool VerifyConvolutionTable = AppConfig.GetBool("HWDebugging.Trace.VerifyConvolutionTable", false);
      public bool TracePrepareForScan = AppConfig.GetBool("HWDebugging.Trace.TracePrepareForScan", false);
      public bool TraceStreamEvents = AppConfig.GetBool("HWDebugging.Trace.TraceStreamEvents", false);
      public bool DumpSPIRegisters = AppConfig.GetBool("HWDebugging.Trace.DumpSPIRegisters", false);
      public bool VerifyRegisters = AppConfig.GetBool("HWDebugging.Trace.VerifyRegisters", false);

      /// <summary>
      /// MemberwiseClone is a shallow copy, but every field is a bool, so the snapshot is fully
      /// independent of later changes to this instance.
      /// </summary>
      public void Push(Stack _st)
      {
        _st.Push(this.MemberwiseClone());
      }

      /// <summary>
      /// Sets only eight of the switches; SoftDiagnostics, CheckSPIOP, BBUStrace, the reset, stream
      /// and register switches, and IgnoreCBUSErrors keep their values.
      /// </summary>
      public void SetDebuggingMode(bool bDbg)
      {
        trace = bDbg;
        ForcedWriteMode = bDbg;
        ForcedReadMode = bDbg;
        SPItrace = bDbg;
        EMBtrace = bDbg;
        TraceConvolutionTable = bDbg;
        CBUSTrace = bDbg;
        VerifyConvolutionTable = bDbg;
      }
      
      /// <summary>
      /// Not read from AppConfig; it starts false and is saved and restored by PushTrace and
      /// PopTrace like the other fields.
      /// </summary>
      public bool EnableAutoEmulation = false;
    }

    /// <summary>
    /// Prints the message first, so it is logged even when SoftDiagnostics is false and the
    /// exception is thrown.
    /// </summary>
    static public void DiagnosticMessage(string msg)
    {
      HWEnv.WriteLine(msg);
      if (!Trace.SoftDiagnostics) throw new ApplicationException(msg);
    }

    static public void PushTrace()
    {
      Trace.Push(m_Traces);
    }

    /// <summary>
    /// Replaces Trace with the saved snapshot; on an empty stack Stack.Pop throws
    /// InvalidOperationException and Trace is left unchanged.
    /// </summary>
    static public void PopTrace()
    {
      Trace = (TraceContext) m_Traces.Pop();
    }
  }

  public class InvalidHandleException : ApplicationException
  {
    public InvalidHandleException(string _msg)
      : base(_msg)
    {}
  }
}
