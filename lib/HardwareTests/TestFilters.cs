/*
 * Test stages for a packet filter chain: each filter takes packets from its IN pin, hands them to
 * a pluggable processor or extractor, and then forwards, fans out or just counts them. On
 * connection a filter copies the upstream format into its processor and output pins, so that
 * callback has to run before the first packet. Forwarding filters do not send the input sample
 * itself but a delivery buffer from OUT after SwapBuffers with it. DumpExtractFilter splits one
 * stream into per-channel chart buffers that its extractor fills and the filter delivers on up to
 * four pins.
 */
using System.Linq;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;
using melvania.sc.ScanStreaming;
using norlania.lib.math;

namespace HardwareTests
{
    /// <summary>
    /// Runs each packet through an IStreamProcessor and then passes the same data on; the processor
    /// keeps its own statistics, which PrintStatistics forwards to the log.
    /// </summary>
    [DeclareBaseOutPin("OUT")]
    [DeclareInPin("IN",typeof(PacketInputPin),50)]
    public class TestRecordAnalysisFilter : BasePacketFilter
    {
        public IStreamProcessor m_StreamProcessor;
        protected BaseOutputPin m_OutPin;

        public TestRecordAnalysisFilter(IFilterChain _chain,IStreamProcessor _ex) : 
            base("RECORDANALISYS",_chain)
        {
            m_StreamProcessor = _ex;
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);
            // The processor and the downstream pins take the input's format and packet size, so
            // everything after this filter sees the same layout as its input.
            m_StreamProcessor.StreamFormat = _in.Format;
            m_OutPin.Format = _in.Format;
            m_OutPin.m_PacketSize = _in.PacketSize;
        }

        public override void PrintStatistics(System.IO.TextWriter _log)
        {
            m_StreamProcessor.PrintStatistics(_log);
        }

        protected override bool ProcessSample(PacketSample _pkt)
        {
            // The processor reads the payload before the data is handed on.
            m_StreamProcessor.ProcessBuffer(_pkt, _pkt.PayLoadCountQuads);
            PacketSample _buf2 = m_OutPin.GetDeliveryBuffer() as PacketSample;
            _buf2.SwapBuffers(_pkt);
            m_OutPin.Deliver(_buf2);

            return true;
        }
    }

    /// <summary>
    /// Cuts the stream into V2 records with the extractor, which counts them; a record may span
    /// packets. Packets pass on unchanged.
    /// </summary>
    [DeclareBaseOutPin("OUT")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class TestRecordV2Filter : BasePacketFilter
    {
        public RecordV2Extractor m_Extractor;
        protected BaseOutputPin m_OutPin;
        private BYRecord m_Record = new BYRecord();

        public TestRecordV2Filter(IFilterChain _chain, RecordV2Extractor _ex) :
            base("RECORDV2", _chain)
        {
            m_Extractor = _ex;
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);
            m_Extractor.StreamFormat = _in.Format;
            m_OutPin.Format = _in.Format;
            m_OutPin.m_PacketSize = _in.PacketSize;
        }

        protected override bool ProcessSample(PacketSample _pkt)
        {
            // ExtractRecord advances ind by reference; m_Record lives across calls, so a record
            // cut off at the end of one packet is finished from the start of the next, and it is
            // reset only once complete.
            uint count = _pkt.PayLoadCountQuads;
            uint ind = 0;
            while (ind < count)
            {
                m_Extractor.ExtractRecord(_pkt, ref ind, m_Record, count);
                if (m_Record.state == RecordState.RecordComplete)
                    m_Record.Reset();
            }
            PacketSample _buf2 = m_OutPin.GetDeliveryBuffer() as PacketSample;
            _buf2.SwapBuffers(_pkt);
            m_OutPin.Deliver(_buf2);
            return true;
        }
    }

    /// <summary>
    /// Chain end point: counts the packets it receives, drops them and reports the count in
    /// PrintStatistics.
    /// </summary>
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class TestTerminatorFilter : BasePacketFilter
    {
        public int PacketCounter;
        public string m_Name;

        public TestTerminatorFilter(IFilterChain _chain, string _name) :
            base(_name, _chain)
        {
            m_Name = _name;
        }

        protected override bool ProcessSample(PacketSample smp)
        {
            PacketCounter++;
            return true;
        }

        public override void PrintStatistics(TextWriter _log)
        {
            _log.WriteLine("Test Terminator: processed {0} packets", PacketCounter);
        }
    }

    /// <summary>
    /// Splits one input stream into per-channel output packets: the extractor writes each channel
    /// into its own buffer and, through the SwapBuffers callback, asks the filter to deliver full
    /// buffers and supply fresh ones.
    /// </summary>
    [DeclareBaseOutPin("OUTA")]
    [DeclareBaseOutPin("OUTB")]
    [DeclareBaseOutPin("OUTC")]
    [DeclareBaseOutPin("OUTD")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class DumpExtractFilter : BasePacketFilter
    {
        public IChartBufferExtractor m_Extractor;
        public int m_Channels;
        bool m_PoolInitialized;
        uint m_Points;
        PacketSample[] _minipool;

        public DumpExtractFilter(IFilterChain _chain, IChartBufferExtractor _ex) :
            base("DumpExtract", _chain)
        {
            m_Extractor = _ex;
            m_Extractor.BufferSwapper = SwapBuffers;
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);
            m_Extractor.StreamFormat = _in.Format;
            int i_chan = m_Extractor.Channels;
            m_Points = m_Extractor.PointsPerBuffer;
            // Every output carries chart points from -8192 to 8191, the signed 14-bit range.
            ChartStreamFormatDescriptorV1 _format = new ChartStreamFormatDescriptorV1(-8192, 8191);
            foreach (BaseOutputPin _pin in m_OutPins)
            {
                // Packet size is four times PointsPerBuffer, e.g. 4096 for 1024 points.
                _pin.PacketSize = (int)(m_Points * 4);
                _pin.Format = _format;
            } // end foreach 
            m_Channels = m_Extractor.Channels;
            // One pool slot per extractor channel; slot i is filled from pin i, so the channel
            // count must not exceed the four declared output pins.
            _minipool = new PacketSample[i_chan];
        }

        protected IWordMemRW[] SwapBuffers(IWordMemRW[] _bufs, uint _count)
        {
            // A buffer that is not exactly full is handed back unchanged for the extractor to keep
            // filling; with 1024 points per buffer, a call with count 600 delivers nothing.
            if (_count != m_Points) return _bufs;
            for (int i = 0; i < _bufs.Length; i++)
            {
                PacketSample _samp = _bufs[i] as PacketSample;
                _samp.PayLoadCountQuads = _count;
                // Buffer i always goes to pin i and its replacement comes from the same pin; the
                // same _minipool array is returned each time with new contents.
                m_OutPins[i].Deliver(_samp);
                _minipool[i] = (PacketSample)m_OutPins[i].GetDeliveryBuffer();
            } // end for 
            return _minipool;
        }

        protected override bool ProcessSample(PacketSample _pkt)
        {
            // Filled on the first packet, because channel count and pool size are only known after
            // OnInPinAfterReceiveConnection.
            if (!m_PoolInitialized)
            {
                // First pass only - take buffers from output pins to initialize pool
                for (int i = 0; i < m_Channels; i++)
                {
                    _minipool[i] = (PacketSample)m_OutPins[i].GetDeliveryBuffer();
                } // end for 
                m_Extractor.SetOutputBuffers(_minipool);
                m_PoolInitialized = true;
            } // end if 
            m_Extractor.ProcessBuffer(_pkt, _pkt.PayLoadCountQuads);
            return true;
        } // end ProcessSample

        public override void PrintStatistics(TextWriter _log)
        {
            m_Extractor.PrintStatistics(_log);
        } // end PrintStatistics
    }
}
