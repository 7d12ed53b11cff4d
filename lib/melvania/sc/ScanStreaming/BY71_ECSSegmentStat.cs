/*
 * Runs the BY71 extraction over an incoming stream only to feed statistics to a processor. The
 * segment adds one filter, and that filter declares only an input pin. When its input connects,
 * the filter looks up the C5 record descriptor in the stream format and builds the extractor, with
 * a stat process wired to the processor. Every packet is then passed to the extractor, and the
 * extractor is closed at end of stream. All output buffers the extractor asks for come from a
 * single work buffer.
 */
using System.Collections;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Segment that runs the BY71 extractor over the stream and hands what it extracts (spectra,
    /// encoders, tilt) to a processor instead of writing it.
    /// </summary>
    public class BY71_ECSSegmentStat : ChainSegment
    {
        private ScanRecordParams m_sparm;
        private IBY71Processor m_proc;

        public BY71_ECSSegmentStat(IFilterChain _h, ScanRecordParams sparm, IUpdater iupd, IBY71Processor processor)
            : base(_h)
        {
            m_sparm = sparm;
            m_proc = processor;
        }

        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            new BY71_ECSFilterStat(this, m_sparm, m_proc);
        }
    }

    /// <summary>
    /// End filter of BY71_ECSSegmentStat; the extractor's sections are only counted by the
    /// processor, so one work buffer serves them all.
    /// </summary>
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class BY71_ECSFilterStat : BasePacketFilter
    {
        private ScanRecordParams m_sparm;
        private IBY71Processor m_proc;
        private BY71C5ExtractCompress m_Extract;
        private PacketSample m_Work;

        public BY71_ECSFilterStat(IFilterChain _chain, ScanRecordParams sparm, IBY71Processor processor)
            : base("BY71_ECSStat", _chain)
        {
            m_sparm = sparm;
            m_proc = processor;
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);
            C5RecordV2Descriptor c5desc = null;
            RecordStreamDescriptorV2 rsd = _in.Format as RecordStreamDescriptorV2;
            // If several records are C5 descriptors, the last one enumerated is used. If the
            // format is not a V2 record stream, c5desc reaches Init as null.
            if (rsd != null)
                foreach (DictionaryEntry de in rsd.Records)
                    if (de.Value is C5RecordV2Descriptor) c5desc = (C5RecordV2Descriptor)de.Value;
            // The work buffer is created for each connection and sized to the input packet size.
            m_Work = new PacketSample(_in.PacketSize);
            BY71C5StatProcess stat = new BY71C5StatProcess();
            stat.SetStatProcessor(m_proc);
            m_Extract = new BY71C5ExtractCompressSafe();
            m_Extract.Init(c5desc, m_sparm._encData, m_sparm.areas, Swap, (int)m_sparm.rType, stat);
        }

        /// <summary>
        /// This is the extractor's buffer-exchange callback. It ignores the filled buffer and its
        /// length and returns m_Work every time, so each output overwrites the previous one.
        /// </summary>
        private PacketSample Swap(PacketSample buf, int PayloadLength)
        {
            return m_Work;
        }

        protected override bool ProcessSample(PacketSample smp)
        {
            // The length is given in quads, not bytes.
            m_Extract.ProcessBuffer(smp, smp.PayLoadCountQuads);
            return true;
        }

        protected override bool ProcessEndOfStream(string name)
        {
            // The extractor is closed before the base class handles the end of stream.
            m_Extract.Close();
            return base.ProcessEndOfStream(name);
        }
    }
}
