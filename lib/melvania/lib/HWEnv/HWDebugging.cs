/*
 * Process-wide debugging, emulation and motor-timing switches, read from AppConfig with a default
 * supplied next to each key. The static fields are read once, when the class is first used.
 * TraceContext groups the trace flags, and Trace holds the active instance. PushTrace saves a copy
 * of Trace on a stack and PopTrace replaces Trace with the last saved copy, so the two calls must
 * be paired. DiagnosticMessage logs through HWEnv and also throws when SoftDiagnostics is off.
 */
using System;
namespace melvania.lib.HWEnv
{
using norlania.lib.system;
    public static class HWDebugging
    {
        public class TraceContext
        {
            /// <summary>
            /// Field initializers read AppConfig for every new TraceContext, so a fresh instance
            /// reflects configuration rather than flags changed at run time.
            /// </summary>
            public bool trace = AppConfig.GetBool("HWDebugging.Trace.trace", false);
            /// <summary>
            /// Not read from configuration, so it starts false.
            /// </summary>
            public bool EnableAutoEmulation;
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

            public void Push(System.Collections.Stack _st)
            {
                // MemberwiseClone copies each bool, so the pushed context is unaffected by later
                // flag changes on this instance.
                _st.Push(MemberwiseClone());
            }

            public void SetDebuggingMode(bool bDbg)
            {
                // Switches eight trace and forced-mode flags together. The others, such as
                // SoftDiagnostics and IgnoreCBUSErrors, keep their values.
                trace = bDbg;
                ForcedWriteMode = bDbg;
                ForcedReadMode = bDbg;
                SPItrace = bDbg;
                EMBtrace = bDbg;
                TraceConvolutionTable = bDbg;
                CBUSTrace = bDbg;
                VerifyConvolutionTable = bDbg;
            }
        }

        public static TraceContext Trace = new TraceContext();
        public static bool CameraDoEvents = AppConfig.GetBool("Camera.DoEvents",false);
        public static int CameraDelay = AppConfig.GetInt("Camera.Delay", 3000);

        public static bool EmulationMode = AppConfig.GetBool("SDK.EmulationMode",false);

        public static bool ContinueScanAfterCameraError = AppConfig.GetBool("HWDebugging.ContinueScanAfterCameraError",false);
        public static int EmulationScannerID = AppConfig.GetInt("SDK.EmulationScannerID", 5010); 
        public static string EmulationC3DFile = AppConfig.GetString("SDK.EmulationC3DFile", "");
        /// <summary>
        /// Unlike the other file settings, this one defaults to null rather than an empty string.
        /// </summary>
        public static string StreamDatFile = AppConfig.GetString("SDK.EmulationC3DFileOut", null);
        public static string EmulationRIFile = AppConfig.GetString("SDK.EmulationRIFile", "");
        public static bool StreamFromFile = AppConfig.GetBool("SDK.StreamFromFile",false);
        public static bool UseOlympusDrive = AppConfig.GetBool("SDK.UseOlympusDrive", true);
        public static bool Verbose = AppConfig.GetBool("SDK.Verbose", false);
        public static int MotorStabilizationTime = AppConfig.GetInt("SDK.MotorStabilizationTime", 500);
        public static double MotorStabilizationAccuracy = AppConfig.GetDouble("SDK.MotorStabilizationAccuracy", 0.006);
        public static int MotorStabilizationCount = AppConfig.GetInt("SDK.MotorStabilizationCount", 3);
        /// <summary>
        /// 15 * 1000 gives a default of 15000.
        /// </summary>
        public static int MotorStabilizationMaxWait = AppConfig.GetInt("SDK.MotorStabilizationMaxWait", 15 * 1000);

        public static bool UseFileForStreaming()
        {
            // File streaming needs all three at once: emulation mode, the stream-from-file switch
            // and a non-empty C3D file name.
            return EmulationMode && StreamFromFile && !String.IsNullOrEmpty(EmulationC3DFile);
        }

        public static void DiagnosticMessage(string msg)
        {
            HWEnv.WriteLine(msg);
            // With SoftDiagnostics at its default of true the message is only logged. When it is
            // false, the message is logged and then thrown as ApplicationException.
            if (!HWDebugging.Trace.SoftDiagnostics)
                throw new System.ApplicationException(msg);
        }
        static System.Collections.Stack m_Traces = new System.Collections.Stack();
        public static void PushTrace()
        {
            Trace.Push(m_Traces);
        }

        public static void PopTrace()
        {
            // Restores the last pushed copy. Stack.Pop throws InvalidOperationException if
            // PopTrace runs more often than PushTrace.
            Trace = (TraceContext) m_Traces.Pop();
        }
    };
}
