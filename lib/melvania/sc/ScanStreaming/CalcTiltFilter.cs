/*
 * Splits packets of 32-bit words into records that each start with a negative header word. Pan
 * encoder records update the pan position, speed and progress, and tilt records add rows of the
 * form 1, cos(pan), sin(pan), tilt to one 3x3 system for X and one for Y. ProcessSample walks each
 * packet, keeps a record that is cut off at the end of a packet in m_bndrec until the next call,
 * and passes whole records to ProcRec. ProcRec updates the pan state or calls AddTilt. Close
 * solves both systems once and writes six coefficients into the shared CalcTiltData, after which
 * tilt records are ignored.
 */
using System;
using St = melvania.lib.Streaming;
using melvania.lib.Streaming;
using melvania.lib.HWEnv;
using norlania.lib.math;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Filter calculating the tilt.
    /// </summary>

    [DeclareBaseOutPin("OUT")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class CalcTiltFilter : BasePacketFilter, IProgressUpdateFilter
    {
        /// <summary>
        /// Link to the structure containing tilt parameters to fill in
        /// </summary>
        private CalcTiltData
            m_sparm;
        
        private IncrementEventHandler
            m_Progress = null;
        
        /// <summary>
        /// m_prev starts at -1 so the first progress value is always reported, and m_lastTPan at -1
        /// marks that no pan record has been seen yet.
        /// </summary>
        private int
            m_lastPan,			// last pan position
            m_EncPan,			// Encoder resolution
            m_PanSum,			// sum of the encoder readings so far
            m_ntiltData,		// number of tilt measurements
            m_prev = -1,
            m_lastTPan = -1;

        private double
            m_speed;			// speed pan position/timestamp
        
        private SQMatr
            m_MX,				// matrix for solving 3x3
            m_MY;

        private double[]
            m_line;				// buffer lines for the matrix

        /// <summary>
        /// A positive m_recready is the count of words of a split record already kept in m_bndrec,
        /// and -1 means the split record is being skipped. m_recleft is the number of its words
        /// still to come.
        /// </summary>
        private int
            m_recready = -1,	// recovery "data ready for recovery"
            m_recleft;			// recovery: unknown area

        /// <summary>
        /// slen is masked to 7 bits, so a record has at most 127 words and fits in 128 entries.
        /// </summary>
        private int[]
            m_bndrec;

        protected melvania.lib.Streaming.BaseOutputPin
            m_OutPin;

        private bool
            m_closed;

        /// <summary>
        /// The handler receives a percentage from 0 to 100, and is called only when that value
        /// changes.
        /// </summary>
        public IncrementEventHandler Progress
        {
            get { return m_Progress; }
            set { m_Progress = value; }
        }

        //----------------
        // Constructors:

        public CalcTiltFilter(IFilterChain _chain, CalcTiltData _sparm) : base("FastScan", _chain)
        {
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
            m_sparm = _sparm;
            m_EncPan = m_sparm.EncPan;
            m_MX = new SQMatr(3);
            m_MY = new SQMatr(3);
            m_line = new double[4];
            m_bndrec = new int[128];
        }

        //----------------------

        public void SetStopRequest()
        {
            // Setting the stop event makes ProcessSample drop later packets. It does not call
            // Close.
            StopEvent.Set();
        }

        public override void  OnEmptyQueue()
        {
            WriteToLog("StopFilter: Stop stream as 10 sec. timeout");
            StopEvent.Set();
        }
        //------------------------

        public override void OnInPinAfterReceiveConnection(melvania.lib.Streaming.IPin _in)
        {
            m_OutPin.Format = _in.Format;
            // The output packet size is the input size plus 1024, or the current output size plus
            // 1024 when the input reports 0.
            if (_in.PacketSize != 0)
                m_OutPin.PacketSize = _in.PacketSize + 1024;
            else
                m_OutPin.PacketSize = m_OutPin.PacketSize + 1024;
        }
        //------------------------------
        
        unsafe protected override bool ProcessSample(melvania.lib.Streaming.PacketSample smp)
        {
            if (StopEvent.IsSet)
                return true;

            // tlen counts 32-bit words, not bytes.
            int tlen = (int)smp.PayLoadCountQuads;
            int* buf = (int*)smp.GetIntPtrBuf();

            //----------------------------------------
            // recovery of previously lost structure:

            if (m_recleft > 0)
            {
                // navail is the number of leading words of this packet that belong to the pending
                // record. For example, with m_recleft 5 and tlen 3, all 3 words are taken, 2 are
                // still owed, and the method returns to wait for the next packet.
                int navail = Math.Min(m_recleft, Math.Max(tlen, 0));
                // Words are stored only when the start of the record was kept, which means its
                // type was accepted.
                if (m_recready > 0)
                {
                    for (int i = 0; i < navail; i++)
                        m_bndrec[i + m_recready] = buf[i];
                    m_recready += navail;
                }
                buf += navail;
                tlen -= navail;
                m_recleft -= navail;
                if (m_recleft > 0)
                    return true;
                if (m_recready > 0)
                {
                    fixed (int *pb = m_bndrec)
                        ProcRec(pb, m_recready);
                }
            }
            // Clears the recovery state once a split record is complete, or when none was pending.
            m_recready = -1;
            m_recleft = 0;

            //-- next data to scan:

            while (tlen > 0)
            {
                // A header has its top bit set. Non-negative words and this one marker value are
                // skipped a word at a time.
                if (*buf >= 0 || *buf == unchecked((int)0x81FF0000))
                {
                    // dummy word - not used currently; just skip it.
                    buf++;
                    tlen--;
                }
                else
                {
                    int hd = * buf;
                    // Bits 24-30 give the record length including the header, and bits 16-23 give
                    // the type. For example, 0x85410000 gives slen 5 and type 0x41.
                    int slen = (hd >> 24) & 0x7f;
                    int type = (hd >> 16) & 0xff;
                    bool isok = type == 0x41 || type == 0x55 || type == 0x50;
                    int i;

                    if (slen == 0)
                    {
                        // zero-length header - skip the header word.
                        buf++;
                        tlen--;
                        continue;
                    }

                    // The record runs past the end of the packet. The body words of such a record
                    // are not checked for negative values the way whole records are.
                    if (tlen < slen)
                    {
                        // next block to recover
                        if (isok)
                        {
                            for (i = 0; i < tlen; i++)
                                m_bndrec[i] = buf[i];
                            m_recready = tlen;
                        }
                        else
                            m_recready = -1;
                        m_recleft = slen - tlen;
                        break;
                    }

                    // A negative word inside the record means a new header came early. The scan
                    // resumes at that word and the cut-short record is dropped.
                    bool allok = true;
                    for (i = 1; i < slen; i++)
                    {
                        if (buf[i] < 0)
                        {
                            tlen -= i;
                            buf += i;
                            allok = false;
                            break;
                        }
                    }

                    if (allok)
                    {
                        // Records of other types are skipped whole.
                        if (isok) ProcRec(buf, slen);
                        tlen -= slen;
                        buf += slen;
                    }
                }
            }
            return true;
        }
        //---------------------

        unsafe private void ProcRec(int *buf, int len)
        {
            // A record needs at least a header and a trailing timestamp word.
            if (len < 2)
                return;

            int type = (*buf >> 16) & 0xff;
            // The last word of every record is a timestamp, which is doubled here.
            int tstamp = buf[len - 1] * 2;

            if (type == 0x41)
            {
                // panorama movement (timer):

                int nxy = (*(buf + 1)) & 0xffffff;

                // The first pan record only sets the baseline for position and time.
                if (m_lastTPan == -1)
                {
                    m_lastTPan = tstamp;
                    m_lastPan = nxy;
                    return;
                }
                // If the position has not changed, the old speed and timestamp are kept.
                if (m_lastPan == nxy)
                    return;

                // The difference is wrapped to half a turn. With EncPan 10000, going from 9990 to
                // 10 gives dpos -9980, which becomes +20.
                int dpos = nxy - m_lastPan;
                if (dpos > m_EncPan / 2) dpos -= m_EncPan;
                if (dpos < -m_EncPan / 2) dpos += m_EncPan;
                m_PanSum += dpos;

                // Speed is in encoder counts per timestamp unit, and AddTilt uses it to estimate
                // the pan position between pan records.
                m_speed = ((double)dpos) / (tstamp - m_lastTPan);
                m_lastTPan = tstamp;
                m_lastPan = nxy;
                if (m_Progress != null)
                {
                    // Progress is the fraction of one full turn in m_PanSum, clamped to the range
                    // 0 to 1 and turned into a whole percent.
                    double progr = ((double)m_PanSum) / m_EncPan;
                    progr = Math.Max(0, Math.Min(1, progr));
                    int newp = (int)(progr * 100);

                    if (newp != m_prev)
                    {
                        m_Progress(newp);
                        m_prev = newp;
                    }
                    else
                    {
                        // If the reported percent stays at 99 for a second pan record, the scan is
                        // ended.
                        if (newp == 99)
                        {
                            StopEvent.Set(); 
                            Close();
                            return;
                        }
                    }
                }

                // More than one full turn of accumulated movement also ends the scan.
                if (m_PanSum > m_EncPan)
                {
                    StopEvent.Set();
                    Close();
                }
                return;
            }

            // so far processing FrenTilt only:

            if (m_closed)
                return;

            if (type == 0x50)
            {
                // gantry data:
                if (len < 5)
                    return;
                // Shifting left by 8 and then arithmetically right by 8 sign-extends the low 24
                // bits. For example, 0x00FFFFFF becomes -1.
                int tiltx = (buf[2] << 8) >> 8;
                int tilty = (buf[4] << 8) >> 8;
                AddTilt(tstamp, tiltx, tilty);
            }
            else if (type == 0x55)
            {
                // FrenTilt device version 1:
                if (len >= 7 && ((*(buf + 1)) >> 24) == 0x01)
                {
                    // Adding 0x800000 before the sign extension recenters an offset value:
                    // 0x800000 becomes 0, and 0 becomes -8388608.
                    int tiltx = ((buf[4] + 0x800000) << 8) >> 8;
                    int tilty = ((buf[6] + 0x800000) << 8) >> 8;
                    AddTilt(tstamp, tiltx, tilty);
                }
            }
        }
        // =========================

        private void AddTilt(int time, int tiltx, int tilty)
        {
            // calculate PAN angle:

            double pangl = m_lastPan + m_speed * (time - m_lastTPan);
            // The pan position at the tilt timestamp is extrapolated from the last pan record and
            // speed, then turned into radians over one encoder turn.
            pangl = pangl / m_EncPan * 2 * Math.PI;
            m_line[0] = 1;
            m_line[1] = Math.Cos(pangl);
            m_line[2] = Math.Sin(pangl);
            // A zero reading is left out of that axis's fit, but m_ntiltData still counts the
            // call.
            if (tiltx != 0)
            {
                m_line[3] = tiltx; ;
                m_MX.AddLine(m_line, 1);
            }
            if (tilty != 0)
            {
                m_line[3] = tilty;
                m_MY.AddLine(m_line, 1);
            }
            m_ntiltData++;
        }

        //--------------------------

        public void Close()
        {
            // Close is reached from several paths, so only the first call computes and stores
            // results.
            if (m_closed)
                return;
            m_closed = true;

            HWEnv.WriteLine("CalcTiltFilter: NPulses={0}", m_ntiltData);

            // TiltData holds the X coefficients in entries 0-2 and the Y coefficients in entries
            // 3-5. Entries stay zero when GetBest reports failure.
            m_sparm.TiltData = new double[6];
            // m_line is reused as the output buffer for the solution.
            bool isok = m_MX.GetBest(m_line);
            if (isok)
                Array.Copy(m_line, m_sparm.TiltData, 3);
            isok = m_MY.GetBest(m_line);
            if (isok)
                Array.Copy(m_line, 0, m_sparm.TiltData, 3, 3);
        }
        //-------------------

        protected override bool OnInnerError(Exception e)
        {
            return base.OnInnerError(e);
        }

        /// <summary>
        /// Results are stored before the base class handles end of stream.
        /// </summary>
        protected override bool ProcessEndOfStream(string name)
        {
            Close();
            return base.ProcessEndOfStream(name);
        }

        public override bool OnReceiveEndOfStream(string pinname)
        {
            Close();
            return base.OnReceiveEndOfStream(pinname);
        }

        public override void Stop()
        {
            // Closing before the base stop stores the results even when the stream is stopped
            // early.
            Close();
            base.Stop();
        }

        ~CalcTiltFilter()
        {
            // The finalizer calls Close as a last path to fill in TiltData if nothing else did.
            Close();
        }
    }
}
