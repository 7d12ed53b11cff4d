/*
 * Passes each sample to OUT unchanged and reports progress as the percentage of FullTime elapsed,
 * in wall-clock ticks, since the first sample after FullTime was set. The handler fires only when
 * the whole-number percentage changes, and the static DisableProgressUpdate turns reporting off
 * for every instance.
 */
using System;

namespace melvania.lib.Streaming
{
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    [DeclareBaseOutPin("OUT")]
    public class ProgressUpdateFilter : BasePacketFilter, IProgressUpdateFilter
    {
        public static bool DisableProgressUpdate;
        private IncrementEventHandler m_Progress = null;

        public ProgressUpdateFilter(IFilterChain _ch)
            : base("ProgressUpdate", _ch)
        { }
        public IncrementEventHandler Progress
        {
            get { return m_Progress; }
            set { m_Progress = value; }
        }
        private int m_prev = -1;
        long m_FullTime;
        long EndTime;
        bool qStarted;
        protected override bool ProcessSample(string name, CMediaSample smp)
        {
            long dd = DateTime.UtcNow.Ticks;
            if (!qStarted)
            {
                EndTime = dd + m_FullTime;
            }
            qStarted = true;

            m_OutPins[0].Deliver(smp);

            if (!DisableProgressUpdate)
            {
                // For example, with FullTime 10,000,000 ticks and 250 ms after the first sample,
                // EndTime-dd is 7,500,000, d is 0.25 and x is 25; later samples clamp to 100.
                double d = 1.0 - ((double)(EndTime - dd)) / (double)m_FullTime;
                int x = (int)(d * 100.0);
                if (x < 0)
                    x = 0;
                if (x > 100)
                    x = 100;
                if (m_prev != x)
                {
                    m_prev = x;
                    if (m_Progress != null)
                        m_Progress(x);
                }
            }
            return false;
        }
        public long FullTime
        {
            set
            {
                // Kept at least 1 so the division never sees zero; clearing qStarted restarts the
                // clock at the next sample.
                m_FullTime = Math.Max(value, 1);
                qStarted = false;
            }
        }
        protected override bool OnInnerError(Exception e)
        {
            if (e != null)
                HWEnv.HWEnv.WriteLine(e.ToString());
            else
                HWEnv.HWEnv.WriteLine("Unknown error!!!");
            return base.OnInnerError(e);
        }
        protected override bool ProcessSample(PacketSample smp)
        {
            return false;
        }
        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            // Copies the input format and packet size to OUT, which AutoConnectChain then passes
            // to the next filter.
            m_InputFormat = _in.Format;
            BaseOutputPin ocp = OutPins["OUT"] as BaseOutputPin;
            ocp.Format = _in.Format;
            ocp.PacketSize = _in.PacketSize;
        }
    }
}
