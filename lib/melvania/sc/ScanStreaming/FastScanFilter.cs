/*
 * Streams raw scan buffers through an IC7ProcBuffers processor and ends the scan on elapsed time,
 * pan position, a stalled pan encoder or a stop request. Each sample goes to RunProcBuf, which
 * passes pointers to ProcBuf through the shared m_procBufPars object and runs it via TimedFunction
 * with a 2000 ms limit. In C5 mode ProcBuf writes a section header into an output packet and the
 * processor's SaveRec callback appends records; for record types in the 1300s the processor calls
 * SaveCoil, which delivers its own packets. OnInPinAfterReceiveConnection must run before samples,
 * since it sizes packets, builds the header and configures the processor.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;

using norlania.lib.math;
using norlania.lib.math.scan;
using norlania.lib.system;

namespace melvania.sc.ScanStreaming
{
	[DeclareBaseOutPin("OUT")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class FastScanFilter: BasePacketFilter, IProgressUpdateFilter
	{
        protected  BaseOutputPin m_OutPin;
        /// <summary>
        /// Divisor for coil timing in SaveCoil: the start time is divided by 250 and the time step
        /// becomes tstep*1e6/250.
        /// </summary>
        private const double m_qrate = 250.0;
        /// <summary>
        /// E.g. a requested time of 60 s gives a hard limit 150 s after the first sample.
        /// </summary>
        private const double SCAN_TIME_COEFF = 2.5; // time limit coefficient
        /// <summary>
        /// Word count of the coil header that FilterPointsByAngle copies and FormatNextCoil fills;
        /// SaveCoil's packets place points two words later, at word 14.
        /// </summary>
        public const int CoilHeaderLength = 12;

        /// <summary>
        /// Last percentage reported by SetProgress; -1 makes sure the first computed value is
        /// reported.
        /// </summary>
        private int m_prev = -1;
        private double m_endPrSeg = 100.0;
		
		ScanRecordParams m_sparm ;
        /// <summary>
        /// Bytes received; each sample adds its quad count times four.
        /// </summary>
        private ulong m_Done = 0;
        private int m_NInpBuffers = 0;
        private int m_NOutBuf = 0;
        private int m_NOutRec = 0;
        private bool m_ScanStarted = false;
        /// <summary>
        /// Requested duration, added to DateTime ticks of 100 ns, so 10 s is 100000000.
        /// </summary>
        private long m_ScanTime = 0;
        private long m_ScanEndTime = 0; // estimated nominal time limit
        private long m_ScanStopTime = 0;
        private long m_ScanStartTime = 0;
        private long m_NominalEndTime = 0;
        /// <summary>
        /// Pan bounds in units of 1&lt;&lt;28 per full turn; both are shifted on the first sample
        /// to follow the actual start position.
        /// </summary>
        private int m_StartPan = 0;
        private int m_EndPan = 0;
        /// <summary>
        /// Encoder zero index, subtracted from coil point azimuths when UseAbsoluteAzimuth is set.
        /// </summary>
        private int m_ZeroPanIndex = 0;
        private const int CHECK_PAN_COUNT = 10;
        private const long CHECK_PAN_START = 100000000; // Check pan only after 10 sec of scan
        private const double PAN_SPEED_CHECK_LIMIT = 0.25; // limit 25% of nominal
        private const double PAN_SPEED_CHECK_LIMIT2 = 0.05; // limit 5% of nominal after EndTime
        private const int TIME_LIMIT = 2000;    // 2 sec
        private IncrementEventHandler m_Progress;

        public ulong Received { get { return m_Done; } }
        public IncrementEventHandler Progress { get { return m_Progress; } set { m_Progress = value; } }
        #region Progress calculation
        double m_startPrSeg = 0;

        /// <summary>
        /// Sets the percentage range SetProgress interpolates across, from _start at scan start to
        /// _end at the nominal end.
        /// </summary>
        public void SetProgressSegment(Double _start, Double _end)
        {
            m_startPrSeg = _start;
            m_endPrSeg = _end;
        }
        #endregion
        private const long MAGIC_NUMBER = 0x4D454F4850525553; // Magic number
        #region Marshalling to C
        /// <summary>
        /// Carries pointers and lengths between RunProcBuf and ProcBuf, because ProcBuf runs
        /// through TimedFunction with only an unused object argument; lengths are in 32-bit words.
        /// </summary>
        private class ProcBufParams
        {
            internal IntPtr Inp;
            internal IntPtr Out;
            internal uint InpLen;
            internal uint OutLen;
        }
        #endregion
        ProcBufParams m_procBufPars= new ProcBufParams ();
 
        #region constructors
        /// <summary>
        /// Constructor with parameters - chain of filters connected to this filter
        /// </summary>
        /// <param name="_chain">Filters</param>
        /// <param name="_sparm">Scan parameters</param>		
        public FastScanFilter(IFilterChain _chain, ScanRecordParams _sparm)
            : base("FastScan", _chain)
        {
            m_OutPin = base.OutPins["OUT"] as BaseOutputPin;
            m_Done = 0;
            m_sparm = _sparm;
            m_ScanTime = _sparm.time;
            m_startPrSeg = _sparm.prStart;
            m_endPrSeg = _sparm.prEnd;

            m_ScanStarted = false;
            // Degrees to 1<<28 units per turn: 90 degrees becomes 67108864.
            m_StartPan = (int)(_sparm.PanStart * ((1 << 28) / 360.0));
            m_EndPan  = (int)(_sparm.PanEnd * ((1 << 28) / 360.0)); 
            // A status object is created when absent so the processor and SetStatus have one to
            // write to.
            if(_sparm.ScanStatus== null)
            {
                _sparm.ScanStatus = new ScanStatusData();
            } 
            m_SlowProcess = _sparm.SlowProcess;
            // The processor reports C5 records through SaveRec; they land only while ProcBuf has
            // set m_outBuf.
            m_SlowProcess.SetSave(SaveRec);
            m_status = _sparm.ScanStatus;
            m_SlowProcess.SetScanStatistics(m_status);

            m_tag = (int)_sparm.rType;
            // Record types 1300 to 1399 select coil mode: e.g. 1325 registers SaveCoil with the
            // processor's Proc when present, turns off C5 records and continues as tag 1225.
            if (m_tag/100==13) {
                if(m_SlowProcess.Proc != null)m_SlowProcess.Proc.SetSaveCoilCallback(SaveCoil);
                m_SaveC5Records = false;
                m_tag -= 100;
            }

            // For tag 1225 the last digit 5 is not 4, so IsCalibr is true, and the tens digit
            // gives PassNumber 2.
            m_status.IsCalibr = (m_tag % CHECK_PAN_COUNT) != 4;
            m_status.PassNumber = (m_tag%100)/CHECK_PAN_COUNT;
            // Sets m_EncPan, m_EncMirr and m_ZeroPanIndex, used later by the pan check and
            // SetSectHeader, and may clear ScanTermination bits.
            SetEncoderDataAndMask(_sparm._encData);
            m_startPan = _sparm.PanStart / 360.0;
            if(m_ScanTime != 0)
                m_speedPan = (_sparm.PanEnd - _sparm.PanStart)/360.0/m_ScanTime;
            m_timfunc = new TimedFunction(ProcBuf, TIME_LIMIT, HWEnv.TraceError, ProcBufferFailed);
            m_NOutBuf =  m_NOutRec = 0;
		}
        public void SetStopRequest()
        {
            StopEvent.Set();
        }
        #endregion

        #region Filter's method's implementation

        /// <summary>
        /// Raising StopEvent makes the next ProcessSample return before any processing.
        /// </summary>
        public override void  OnEmptyQueue()
        {
 	        WriteToLog("StopFilter: Stop stream as 10 sec. timeout");
            StopEvent.Set();
        }
        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            m_OutPin.Format = _in.Format;
            if(m_SaveC5Records)
            {
                // C5 packets get 1024 bytes more than input packets, or the current output size
                // grows by 1024 when the input reports size 0.
                if(_in.PacketSize !=0 )  m_OutPin.PacketSize = _in.PacketSize+1024;
                else m_OutPin.PacketSize+=1024;
            }
            else
            {
                // E.g. VRes 10 gives 10*360*1.2 = 4320 points of 16 bytes plus 64, so 69184 bytes.
                int bsize = (int)(m_sparm.VRes * 360.0 * 1.2*16.0+48.0+16.0); // max possible size of C7 full turn output record
                m_OutPin.PacketSize = Math.Max(m_OutPin.PacketSize, bsize);
            }
            // Static, so it counts connections across all instances; the C7 error report prints
            // it.
            m_StreamRuns++;
            // SetSectHeader must come first: it fills m_mtype and m_wlen, which InitProcBuffer
            // passes to the processor.
            SetSectHeader(_in.Format);
            InitProcBuffer();
        }
        /// <summary>
        /// Bit 0 of ScanTermination enables time-based termination and progress; bit 1 enables the
        /// pan-speed check.
        /// </summary>
        private bool CheckTime()
        {
            return ((int)m_sparm.ScanTermination & 1) != 0;
        }
        private bool CheckPanSpeed()
        {
            return ((int)m_sparm.ScanTermination & 2) != 0;
        }
        protected override bool ProcessSample(PacketSample smp)
        {
            uint packetLen = smp.PayLoadCountQuads;
            m_Done += ((ulong)packetLen) << 2;

            // Captured before the first-sample block sets m_ScanStarted, so the pan bounds are
            // realigned only once.
            bool saveScanStarted = m_ScanStarted;
            System.DateTime StCur = System.DateTime.UtcNow;
            long curTicks = StCur.Ticks;
            // SetProgress reads this as the current time.
            m_ScanStopTime = curTicks;
            if (!m_ScanStarted)
            {
                // First sample only: the nominal end and the hard limit are measured from here,
                // not from construction.
                m_NominalEndTime = curTicks + m_ScanTime;
                m_ScanEndTime = curTicks + (long)(m_ScanTime * SCAN_TIME_COEFF); // time limit
                WriteToLog(string.Format("FastScanFilter: Scan Started, UTC time={0:HH:mm.ss.fff} Azimuth Check Option {1}", StCur, m_sparm.CheckPanOptions));
                WriteToLog(string.Format("Nominal End time: {0:HH:mm.ss.fff}, End time limit: {1:HH:mm.ss.fff}", new System.DateTime(m_NominalEndTime), new System.DateTime(m_ScanEndTime)));
                WriteToLog(string.Format("UseAbsoluteAzimuth: {0}, ZeroPanAngle: {1:F3}", m_sparm.UseAbsoluteAzimuth, m_ZeroPanIndex / ((double)(1 << 28) / 360.0)));

				// Progress is reported only when the full pan check is selected.
				if (m_sparm.CheckPanOptions != PanCheckOptions.CheckPan) m_sparm.EnableProgress = false;

                // Without time termination the end times are zeroed; the pan check then treats the
                // whole scan as past the nominal end and uses the 5% limit.
                if( !CheckTime()) 
                {
                    m_ScanEndTime = m_NominalEndTime = 0;
                    m_ScanStopTime = 0;
                }
                m_ScanStarted = true;
                m_lastFTime = m_ScanStartTime = curTicks;
            }
            // Once stopped, remaining samples are consumed without processing.
            if (StopEvent.IsSet) return true;
            if(CheckTime() && m_sparm.EnableProgress) SetProgress();

            m_NInpBuffers++;
            // C5 mode: one output packet per input packet; a failed RunProcBuf still delivers the
            // packet, with an empty payload.
            if(m_SaveC5Records)
            {
                // When getBuffer returns null it has already set status 4 and raised StopEvent.
                PacketSample smpOut = getBuffer();
                if (smpOut == null)
                    return false;
                bool bOk = RunProcBuf(smp.GetIntPtrBuf(), packetLen, smpOut.GetIntPtrBuf());
                uint outLen = 0;
                if(bOk) outLen = m_procBufPars.OutLen;
                smpOut.PayLoadCountQuads = outLen;
                m_OutPin.Deliver(smpOut);
            }
            else
            {
                // Coil mode: SaveCoil delivers packets from inside ProcBuf and clears m_sendOk
                // when it cannot get a buffer.
                m_sendOk = true;
                RunProcBuf(smp.GetIntPtrBuf(), packetLen, IntPtr.Zero);
                if (!m_sendOk) return false;
            }

            long tcur = curTicks;
            long dtime = tcur - m_ScanStartTime;
            long dtick = tcur - m_lastFTime;
            // The pan-speed check runs only after 10 s of scanning and outside 10 s either side of
            // the nominal end; otherwise the reference pan and time simply follow each sample.
            if (CheckPanSpeed() && dtime >= CHECK_PAN_START && Math.Abs(tcur - m_NominalEndTime) >= CHECK_PAN_START)
            {
                // Compare once at least 1 s (10000000 ticks) has passed since the reference
                // sample.
                if (dtick >= 10000000)
                {
                    // Pan movement in turns, wrapped by subtracting the nearest whole number into
                    // -0.5..0.5; e.g. 0.98 turns becomes -0.02.
                    double dpan = (m_lastPan - m_lastFPan) / (double)m_EncPan;
                    dpan -= Math.Round(dpan);
                    // Ratio to nominal speed; e.g. 0.2 is below the 0.25 limit and counts as slow,
                    // while after the nominal end only values below 0.05 count.
                    double speed = dpan / dtick;
                    speed /= m_speedPan;
                    double lim = tcur > m_NominalEndTime ? PAN_SPEED_CHECK_LIMIT2 : PAN_SPEED_CHECK_LIMIT;
                    if (speed < lim)
                    {
                        // The scan aborts with status 2 on the 11th consecutive slow interval; any
                        // normal interval resets the count.
                        if (++m_nPanErr > CHECK_PAN_COUNT)
                        {
                            WriteToLog(string.Format("******** FastScanFilter: Pan encoder out of schedule! Time passed: {0:F3} sec, speed: {1:F2}% of nominal",
                                dtime / 10000000, speed * 100));
                            WriteToLog(string.Format("******** dtime= {0} ticks, dpan={1} arcsec", dtick, dpan * 1296000));
                            WriteToLog(string.Format("******** LastPan={0}, want {1}", m_lastPan, (m_startPan + dtime * m_speedPan) * m_EncPan));
                            WriteToLog("******** Scan is Aborted *********");
                            SetStatus(2);
                        }
                    }
                    else m_nPanErr = 0;
                    m_lastFPan = m_lastPan;
                    m_lastFTime = tcur;
                }
            }
            else
            {
                m_lastFPan = m_lastPan;
                m_lastFTime = tcur;
            }

            bool finished = false;
            if (CheckTime())
            {
                int curPan = m_SlowProcess.GetCurPan();
                if (!saveScanStarted)
                {
                    // On the first sample both bounds shift together by the amount
                    // MyMath.RFraction derives from the current pan's offset to the configured
                    // start over a full turn.
                    int df = (int)MyMath.RFraction((double)(curPan - m_StartPan), (double)(1 << 28));
                    m_StartPan -= df;
                    m_EndPan -= df;
                }

                int dpan = 372827; // 0.5 deg
                // Finished past the hard limit, or past the nominal end once pan is within 0.5
                // degree of the end pan or IsCalibr is set.
                finished = tcur >= m_ScanEndTime || (tcur >= m_NominalEndTime && (curPan >= m_EndPan - dpan || m_status.IsCalibr));
            }
            // Normal completion sends end of stream downstream and records status 0; a pending
            // stop request instead records status 3.
            if (finished)
            {
                WriteToLog(string.Format("FastScanFilter: Stopping Scan - Required time passed, UTC time={0:HH:mm.ss.fff}", StCur));
                WriteToLog(string.Format("FastScanFilter: MaxDPan={0:F3} deg", m_maxdpan * 360));
                double apf = m_SlowProcess.GetCurPan() / ((double)(1 << 28) / 360.0);
                // Last pan in encoder counts converted back to degrees for the log.
                double lpf = m_lastPan * 360.0 / m_EncPan;
                HWEnv.WriteLine("Stopping Scan - Required time passed in {0} at Azimuth Angle {1:F3} (lastpan={2:F3})",
                    GetType(), apf, lpf);
                m_OutPin.DeliverEndOfStream();
				SetStatus(0);
            }
            else if (StopEvent.IsSet)
            {
                WriteToLog("FastScanFilter: Some StopRequest");
                SetStatus(3);
            }
            return true;
        }
         /// <summary>
         /// Returns false once Stop has closed and cleared m_timfunc. Durations are kept in
         /// milliseconds; calls over 1000 ms, half of TIME_LIMIT, are counted in m_NHalf.
         /// </summary>
         private bool RunProcBuf(IntPtr inpbuf, uint inplen, IntPtr outbuf)
         {
             m_procBufPars.Inp = inpbuf;
             m_procBufPars.InpLen = inplen;
             m_procBufPars.Out = outbuf;
             if (m_timfunc == null) return false;
             var t = System.DateTime.UtcNow.Ticks;
             bool ret = m_timfunc.Run(null,"RunProcBuf");
             t = (System.DateTime.UtcNow.Ticks - t) / 10000;
             m_SumTime += t;
             m_maxTime = Math.Max(m_maxTime, t);
             m_NTimes++;
             if (t > 1000) ++m_NHalf;
             return ret;
         }
        private PacketSample getBuffer()
        {
            // An exception from the pin becomes status 4 and a null return, on which callers abort
            // their delivery.
            try { return (PacketSample)m_OutPin.GetDeliveryBuffer(); }
            catch (Exception ex){
                HWEnv.WriteErrorLine("FastScanFilter: Exception during GetDeliveryBuffer {0}- Aborting Scan", ex);
                SetStatus(4);
                return null;
            }
        }
        /// <summary>
        /// Status values written in this file: 0 normal end, 1 inner error, 2 pan stall, 3 stop
        /// request, 4 output buffer failure; buffer counts are copied and StopEvent raised.
        /// </summary>
        private void SetStatus(int status)
        {
            m_status.ScanStatus = status;
            m_status.NInpBuffers = m_NInpBuffers;
            m_status.NOutBuffers = m_NOutBuf;
            StopEvent.Set();
        }
        private void SetProgress()
        {
            // Fraction of nominal time remaining, clamped to 0..1; e.g. range 20..80 with a
            // quarter remaining gives 20*0.25+80*0.75 = 65, rounded by adding 0.5.
            double coeff = (m_NominalEndTime - m_ScanStopTime) / (double)m_ScanTime; 
            coeff = Math.Max(0.0,Math.Min(1.0, coeff));
            int prc = (int)(m_startPrSeg*coeff + m_endPrSeg*(1.0-coeff)+0.5);
            // Only changes are forwarded, so the handler is not called repeatedly with the same
            // percentage.
            if (prc != m_prev)
            {
                m_prev = prc;
                if(m_Progress != null)m_Progress(prc);
            }
        }
		// Print log statistics AFTER stream is stopped
		public override void PrintStatistics(TextWriter _log)
		{
		    base.PrintStatistics(_log);
            // Ticks per second, converting tick counts for the log.
            double sfer = 1.0e+7;
            _log.WriteLine(string.Format(" Stream stopped after {0} data received, requested time={1:F3} s, total time={2:F3} s", 
                m_Done, m_ScanTime/sfer, (m_lastFTime-m_ScanStartTime)/sfer));
			_log.WriteLine("Input Buffers: " + m_NInpBuffers);
            _log.WriteLine("Output Buffers: " + m_NOutBuf);
            _log.WriteLine("Output Records: " + m_NOutRec);
            // Angle-info scans, tags ending in 2, stop here and skip the status statistics.
            if (m_tag % CHECK_PAN_COUNT == 2) return;
            bool err;
            int nc7err;
            m_status.PrintStatistics(_log, GetSourceName, out err, out nc7err);
            if(err && !m_streamErrorsPrinted)
            {
                // Reported once per instance, when forced by ReportC7Errors or when there are over
                // 10000 errors or more than five input buffers.
                if(ReportC7Errors || nc7err > 10000 || m_NInpBuffers > 5) 
                {
                    HWEnv.WriteErrorLine("Errors in C7 stream: " + "stream run=" + m_StreamRuns + " NErrors=" +nc7err);
                    m_streamErrorsPrinted = true;
                }
            }
            _log.WriteLine("Timed calls statistics: average={0:F0} msec, max={1:F0} msec, exceed limit/2: {2:F4}%",
              m_SumTime / m_NTimes, m_maxTime, m_NHalf*100.0/m_NTimes);
		}
        /// <summary>
        /// Name of the RecordSourceCodeVerbose value defined for the id, otherwise two hex digits,
        /// e.g. 26 gives 1A.
        /// </summary>
        public static string GetSourceName(int id)
        {
            if (Enum.IsDefined(typeof(RecordSourceCodeVerbose), (short)id)) return ((RecordSourceCodeVerbose)(short)id).ToString();
            return string.Format("{0:X2}", id);
        }
        /// <summary>
        /// Word offsets within each 4-word coil point.
        /// </summary>
        public enum CoilPoints {AzimuthAngle, MirrorAngle, Intensity, Distance};
        /// <summary>
        /// Word offsets within the 12-word coil header; FilterPointsByAngle reads PointsCount from
        /// it.
        /// </summary>
        public enum Coilheader {Unused, ExternalClock=2, InternalClock=4, StartAngle=6, EndAngle=7, MirrorStep=8, TimeStep=9,CoilNumber=10, PointsCount=11 };
        protected override bool OnInnerError(Exception e)
		{
			// Status 1 is written directly, without raising StopEvent, before the base class
			// handles the error.
			m_status.ScanStatus = 1;
            if (e != null) { HWEnv.WriteLine(e.ToString()); }
            else { HWEnv.WriteLine("Unknown error!!!"); }
            return base.OnInnerError(e);
		}
        protected override bool ProcessEndOfStream(string name)
        {
            m_ScanStopTime = System.DateTime.UtcNow.Ticks;
            HWEnv.WriteLine("EndOfStream in {0} at Azimuth Angle {1:F3}",
                GetType(), m_SlowProcess.GetCurPan() / ((double)(1 << 28) / 360.0));
            // Ends the processor's segment; Stop does the same.
            m_SlowProcess.EndSegment();
            return base.ProcessEndOfStream(name);
        }
		public override bool OnReceiveEndOfStream(string pinname)
		{
			WriteToLog("FastScanFilter: EndOfStream Received");
			return base.OnReceiveEndOfStream(pinname);
		}
        public override void Stop()
        {
            // With m_timfunc cleared here, RunProcBuf returns false for any later sample.
            m_ScanStopTime = System.DateTime.UtcNow.Ticks;
            m_SlowProcess.EndSegment();
            if(m_timfunc != null) m_timfunc.Close();
            m_timfunc = null;
            base.Stop();
        }
        ~FastScanFilter()
        {
            if(m_timfunc != null) m_timfunc.Close();
            m_timfunc = null;
        }
        #endregion
        #region local methods
        public void SetEncoderDataAndMask(IEncoderData _enc)
        {
            // Without an encoder the pan check cannot run, so CheckPan is downgraded and the
            // pan-speed bit cleared; the encoder counts then stay 0.
            if (_enc == null) 
            { 
                if(m_sparm.CheckPanOptions == (PanCheckOptions.CheckPan)) 
                {
                    HWEnv.WriteErrorLine("*** Inconsistent Encoder / PanCheckOption ");
                    m_sparm.CheckPanOptions = PanCheckOptions.NoCheckPan;
                    m_sparm.ScanTermination &= ~ScanTerminationOptions.CheckPanSpeed;
                }            
            }
            else 
            { 
                m_EncPan = _enc.EncPan;
                m_EncMirr= _enc.EncMirror;
                m_ZeroPanIndex = _enc.ZeroPanIndex;
            }
            // A zero requested time disables time termination.
            if (m_sparm.time == 0) m_sparm.ScanTermination &= ~ScanTerminationOptions.CheckTime;
        }

        private void SetSectHeader(StreamFormatDescriptor _FormatDescriptor)
        {
            RecordStreamDescriptorV2 rsd = _FormatDescriptor as RecordStreamDescriptorV2;
            if (rsd == null)
            {
                throw new ApplicationException(string.Format("Incompatible StreamFormat Descriptor  {0}", _FormatDescriptor.GetType()));
            }
            C5RecordV2Descriptor c5desc = null;

            // If several C5 descriptors exist, the last one iterated is used.
            foreach(System.Collections.DictionaryEntry de in rsd.Records)
            {
                RecordFormatDescriptor d = de.Value as RecordFormatDescriptor;
                if(d is C5RecordV2Descriptor) c5desc = (C5RecordV2Descriptor)d;
            }
            m_wlen = (int)c5desc.getTimeMarkerFactor;
            m_mtype = c5desc.RecordType;
            // Header words come from GetC5Header using the encoder counts and tag already set.
            m_SectHeader = GetC5Header.CreateHeader(c5desc, m_EncMirr, m_EncPan, m_tag);
        }
        private void ProcBufferFailed()
        {
            // Only the first timeout is reported and dumped.
            if (m_failPrinted) return;
            m_failPrinted = true;
            HWEnv.WriteErrorLine("Timeout in ProcBuf function in FastScanFilter. Thread: {0}", Thread.CurrentThread.Name);
            string fname = m_sparm.rFile.FileName;
            if (fname == null) return;
            IntPtr inpp = m_procBufPars.Inp;
            // InpLen is in 32-bit words, so the dump takes four bytes per word and goes to
            // $$BadBlock.dat beside the record file.
            int len = (int)m_procBufPars.InpLen*4;
            string dumpName = Path.Combine(Path.GetDirectoryName(fname), "$$BadBlock.dat");
            FileStream fd = new FileStream(dumpName, FileMode.Create, FileAccess.Write);
            byte[] bdump = new byte[len];
            Marshal.Copy(inpp, bdump, 0, len);
            fd.Write(bdump, 0, len);
            fd.Close();
            HWEnv.WriteErrorLine("Bad block is saved in {0}", dumpName);
        }
        private unsafe void ProcBuf(object xxx)
        {
            IntPtr Inputbuf = m_procBufPars.Inp;
            uint len = m_procBufPars.InpLen;
            IntPtr OutputBuf = m_procBufPars.Out;
            m_procBufPars.OutLen = 0;
            int lenl = (int)len;
            int* inpbuf = (int*)Inputbuf;
            int* outbuf = (int*)OutputBuf;
            // Word index into the output buffer, shared with SaveRec while the processor runs.
            m_outPtr = 0;
            // Tag ending in 2: input is not processed; output gets a 2-word header of tag and byte
            // length plus a raw copy in maintenance mode, or a fixed 3-word record otherwise.
            if (m_tag % CHECK_PAN_COUNT == 2) // angle info
            {
                if (outbuf != null)
                {
                    if (m_sparm.IsMaint)
                    {
                        // Logs bit statistics of the input before it is copied.
                        CheckBuffer(inpbuf, lenl);
                        *outbuf = m_tag;
                        *(outbuf + 1) = lenl * 4;
                        for (int i = 0; i < lenl; i++) outbuf[i + 2] = inpbuf[i];
                        m_outPtr = lenl + 2;
                    }
                    else
                    {
                        *outbuf = 0;
                        *(outbuf + 1) = 4;
                        *(outbuf + 2) = 0x00585858;
                        m_outPtr = 3;
                    }
                }
                m_NOutBuf++;
                m_procBufPars.OutLen = (uint)m_outPtr;
                return;
            }
            // The section header goes first so SaveRec appends records behind it.
            if (m_SaveC5Records)
            {
                if (outbuf != null)
                {
                    foreach (int n in m_SectHeader) outbuf[m_outPtr++] = (int)n;
                }
            }
            // m_outBuf is valid only around ProcBuffer, so SaveRec can write only during this
            // call.
            m_outBuf = OutputBuf;
            m_status.BufId = m_NOutBuf;
            m_status.BufLength = (int)len;
            m_status.BufStart = (IntPtr)inpbuf;
            m_SlowProcess.ProcBuffer(0, (IntPtr)inpbuf, (int)len * 4);
            // Pan masked to 28 bits and scaled to encoder counts: half a turn, 134217728, with
            // EncPan 40000 gives 20000.
            m_lastPan = (int)((m_SlowProcess.GetCurPan() & 0xFFFFFFF) * (long)m_EncPan >> 28);
            m_outBuf = IntPtr.Zero;

            // Header word 1 becomes the byte count after the first two words; if no record
            // followed the header, OutLen stays 0 and the buffer is not counted.
            if (m_SaveC5Records)
            {
                if (outbuf != null)
                {
                    *(outbuf + 1) = (m_outPtr - 2) << 2;
                }
                if (m_outPtr == m_SectHeader.Length) return;
            }
            m_NOutBuf++;
            m_procBufPars.OutLen = (uint)m_outPtr;
        }

        /// <summary>
        /// Counts set bits per position across all words and finds the first least-set position;
        /// anything but bit 31 is logged as a shift, e.g. bit 29 gives 2.
        /// </summary>
        private unsafe void CheckBuffer(int* outbuf, int len)
        {
            int[] nb = new int[32];
            for (int i = 0; i < len; i++)
            {
                int a = *outbuf++;
                for (int j = 0; j < 32; j++)
                {
                    nb[j] += a & 1;
                    a >>= 1;
                }
            }
            string s = "";
            for (int j = 0; j < 32; j++) { s += " " + nb[j]; }
            HWEnv.WriteLine("Bits statistics:" + s);
            int idx = 0;
            for (int i = 1; i < 32; i++)
                if (nb[i] < nb[idx]) idx = i;
            if (idx != 31) HWEnv.WriteErrorLine("FastScanFilter -- error: possible shift by {0} bits", 31 - idx);
        }
        const int ANGLE_MASK=0x0FFFFFFF;
        const int MagicNumber0 = 0x50525553;
        const int MagicNumber1 = 0x4D454F48;
        /// <summary>
        /// Splits npts points into as many output packets as needed; e.g. 1000 points with room for
        /// 400 per packet gives 400, 400 and 200.
        /// </summary>
        private unsafe void SaveCoil(int npts, int[] _pts, long _tstart, int _tstep, int _vstep, int _ncoil)
        {
            // Skipped in C5 mode and after a stop.
            if (m_SaveC5Records || StopEvent.IsSet) return;
            int lenbuf = 0;
            while (lenbuf < npts)
            {
                PacketSample smpOut = getBuffer();
                if (smpOut == null)
                {
                    // Makes ProcessSample return false after ProcBuf.
                    m_sendOk = false;
                    return;
                }
                IntPtr bbuf = smpOut.GetIntPtrBuf();
                // Room for points after 16 bytes are reserved; each packet takes what remains of
                // npts up to that.
                int maxlen = (int)(smpOut.Count - 16) / 4;
                int olen = Math.Min(maxlen,npts-lenbuf);
                // Header words: tag plus 1300, byte count after the first two words (48 plus 16
                // per point), magic number, zero, start time of this packet's first point, mirror
                // angles of its first and last points, steps, coil number and point count.
                int* baseptr =(int*) bbuf;
                *baseptr = m_tag % 100 + 1300;  // Coil
                *(baseptr + 1) = olen * 16 + 48;
                *((long*)(baseptr + 2)) = MAGIC_NUMBER;
                *((long*)(baseptr + 4)) = 0;
                *((long*)(baseptr + 6)) = (long)((_tstart + _tstep * lenbuf) / m_qrate);
                *(baseptr + 8) = _pts[4 * lenbuf + 1];
                *(baseptr + 9) = _pts[4 * (lenbuf + olen) - 3];
                *(baseptr + 10) = _vstep;
                *(baseptr + 11) = (int)(_tstep * 1000000.0 / m_qrate);
                *(baseptr + 12) = _ncoil;
                *(baseptr + 13) = olen;

                // Points start after the 12-word header and the two leading words.
                int At = CoilHeaderLength + 2;
                for (int i = 0;i<olen*4;i++) baseptr[At+i] = _pts[4 * lenbuf+i];
                // Azimuths are made relative to the encoder zero index.
                if(m_sparm.UseAbsoluteAzimuth)
                {
                    for(int i=0;i<olen;i++) baseptr[At+4*i+(int)CoilPoints.AzimuthAngle] -= m_ZeroPanIndex;
                }
                // Payload in 32-bit words: header plus four words per point.
                smpOut.PayLoadCountQuads = (uint)(At+olen*4);
                m_OutPin.Deliver(smpOut);
                lenbuf += olen;
            }
        }
        private unsafe void SaveRec(IntPtr buf, int len)
        {
            // C5 mode only: copies len bytes as words at m_outPtr into the buffer ProcBuf exposed.
            if (m_SaveC5Records)
            {
                len /= 4;
                int* p = (int*)buf;
                int* pd = (int*)m_outBuf;
                for (int i = 0; i < len; i++)
                    pd[m_outPtr++] = p[i];
                m_NOutRec++;
            }
        }
        /// <summary>
        /// Copies the 12-word header and finds the first and last points whose 28-bit mirror angle
        /// lies between 1&lt;&lt;25 and 7&lt;&lt;25, 45 to 315 degrees of a 1&lt;&lt;28 turn.
        /// Returns true with p and imax at -1 when none qualifies; otherwise p is the first index
        /// and imax one past the last.
        /// </summary>
        public static unsafe bool FilterPointsByAngle(int* InputBuffer, int* OutputBuffer, out int imax, out int p)
        {
            p = -1;
            int imp = *(InputBuffer + (int)Coilheader.PointsCount);
            for (int i = 0; i < CoilHeaderLength; i++) OutputBuffer[i] = InputBuffer[i];
            imax=-1;
            int imin = -1;
            for (int i = 0; i < imp; i++)
            {
                int an = InputBuffer[CoilHeaderLength + 4 * i + (int)CoilPoints.MirrorAngle]&ANGLE_MASK;
                if(an >= (1<<25) && an <=(7<<25))
                {
                    imin = i;
                    break;
                }
            }
            if(imin < 0) return true; // No points inside
            for (int i = imp-1; i >=imin; i--)
            {
                int an = InputBuffer[CoilHeaderLength + 4 * i + (int)CoilPoints.MirrorAngle]&ANGLE_MASK;
                if(an >= (1<<25) && an <=(7<<25))
                {
                    imax = i+1;
                    break;
                }
            }
            p = imin;
            return false;
        }
        // modifies p - stating position!!! Return points in B[],B buffer overwritten
        // Return: npts
        public static unsafe int FormatNextCoil(int* W, int* B, int imax, int limpts, int drate, ref int p)
        {
           // Takes every drate-th point from p before imax, capped at limpts; e.g. p=10, imax=101,
           // drate=4 gives nl=90/4+1=23 points, indices 10 to 98, and p becomes 101 so the next
           // call returns 0.
           if (p >= imax) return 0;
           int nl = (imax - p - 1) / drate + 1;
           nl = Math.Min(nl, limpts);
           // W0 points at point p; the step fields are scaled by drate and the time advanced by
           // word 9 times p divided by 1000000.
           int* W0 = W + p *4+ CoilHeaderLength;
           *B = MagicNumber0;
           *(B+1) = MagicNumber1;
           *(B+6) = *(W0+1);
           *(B+7) = W0[(int)CoilPoints.MirrorAngle + 4 * drate * (nl - 1)];
           *(B+11) = nl;
           *(B+8) = *(W+8) * drate;
           *(B+9) = *(W+9) * drate;
            *((long*)(B+4)) = *((long*)(W+4)) + (int)(*(W+9) * (long)p / 1000000);
           int* pp = B+CoilHeaderLength;
           for (int i = 0; i < nl; i++)
           {
               int d = i * drate*4;
               for (int j = 0; j < 4; j++) *pp++=W0[d+j];
           }
           // Capped so p never passes imax.
           p = Math.Min(p+nl*drate, imax);
           return nl;
        }
        #endregion

        /// <summary>
        /// Cleared by the constructor in coil mode.
        /// </summary>
        private bool m_SaveC5Records = true;
        private static int m_StreamRuns = 0;
        /// <summary>
        /// Forces the C7 error report in PrintStatistics regardless of counts.
        /// </summary>
        public static bool ReportC7Errors;
        #region local variables
        private IC7ProcBuffers m_SlowProcess;
        private int[] m_SectHeader;

        private int m_outPtr;
        private IntPtr m_outBuf;
        private int m_lastPan = 0;
        private int m_EncPan = 0;
        private int m_EncMirr = 0;
        private int m_wlen = 0;
        private int m_tag=0;
        private int m_mtype=0;

		private int m_lastpass = -1;
        private ScanStatusData m_status;
        private bool m_sendOk;
        private TimedFunction m_timfunc;

        private double m_SumTime = 0;
        private double m_maxTime = 0;
        private int m_NTimes = 0;
        private int m_NHalf = 0;
        bool m_streamErrorsPrinted;
        bool m_failPrinted;
        /// <summary>
        /// Angle areas and stream info go to the processor only for areaNumber 0, with marker
        /// angles scaled by A or a default of plus or minus 36000; SetTag is sent on every
        /// connection.
        /// </summary>
        private void InitProcBuffer()
        {
            int mod = ((int)m_sparm.rType / CHECK_PAN_COUNT) % CHECK_PAN_COUNT;
            if (m_sparm.areaNumber == 0)
            {
                double A = 39.55078125;
                double cnv = m_sparm._encData.AXR * A;
                double hres = m_sparm.VRes;
                double vres = m_sparm.HRes;
                double[][] areas = m_sparm.areas;
                int[] pasLimits = m_sparm._encData.MarkerAngles != null ?
                    new int[] {(int)(m_sparm._encData.MarkerAngles[0] * A), (int)(m_sparm._encData.MarkerAngles[1] * A)} :
                    new int[] {-36000, 36000};
                m_SlowProcess.SetAngleInfo(cnv, vres, hres, areas, pasLimits, m_sparm.CheckPanOptions);
                m_SlowProcess.SetStreamInfo(m_mtype, m_wlen, m_EncPan, m_EncMirr);
                m_lastpass = mod;
            }
            m_SlowProcess.SetTag((int)m_sparm.rType, true);
        }
        #endregion

        /// <summary>
        /// Start pan in turns.
        /// </summary>
        private double m_startPan;
        private double m_speedPan;
        /// <summary>
        /// Reference pan and time for the next speed comparison.
        /// </summary>
        private int m_lastFPan;
        private long m_lastFTime;
        /// <summary>
        /// Consecutive slow intervals.
        /// </summary>
        private int m_nPanErr;
        double m_maxdpan;
	}
}
