/*
 * Sets up a converting LVDS ADC board for a scan and describes the record stream it will send.
 * PrepareForScan turns dump mode off, clears the convolution nodes, loads one node per parameter
 * entry, prepares the LVDS module and puts the digital board in Work iso mode.
 * CreateStreamDescriptor starts from the USB record descriptor, lets the subclass add its data
 * records, then adds an encoder record for each encoder with a nonzero pulse count. The subclasses
 * differ only in those data records: C4 adds one per channel, C5 and C7 add one compressed record,
 * and A0 adds one combined record.
 */
using System;
using System.IO;
using melvania.lib.Interfaces;
using melvania.lib.StreamFormats;
using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Helper of a converting ADC board: loads one convolution node per channel of the pass and
    /// describes the records the board then sends, with the two encoders.
    /// </summary>
    public abstract class ConvolutionHelper : StreamScanHelper
    {
        /// <summary>
        /// Must not be null, because PrepareForScan, FreqMask and PrintDescription iterate it
        /// without a check. An empty array gives no nodes and a WindowLength of 0.
        /// </summary>
        protected IConvParameters[] m_Conv;
        /// <summary>
        /// May be null; then no encoder records are added and A0 leaves its pulse counts unset.
        /// </summary>
        protected IEncoderData m_Enc;

        protected ConvolutionHelper(IMCBspModule _m, IConvParameters[] _cp, IEncoderData _enc)
            : base(_m)
        {
            m_Conv = _cp;
            m_Enc = _enc;
        }

        public override bool PrepareForScan()
        {
            LVDSModule lvds = Digital.LVDS;
            lvds.SetDumpMode(false);
            // The reset comes before the loop, so the nodes of this pass are loaded onto a cleared
            // set.
            lvds.ResetConvolutionNodes();
            foreach (IConvParameters c in m_Conv)
                lvds.SetConvolutionNode(new ConvolutionNode((uint)c.ID, (uint)c.ADC0, (uint)c.ADC1, (uint)c.WindowLength, (uint)c.NPeriods));
            lvds.PrepareForScan();
            Digital.IsoMode = IsoType.Work;
            // Always returns true, since nothing here reports a failed step.
            return true;
        }

        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            RecordStreamDescriptorV2 desc = GetStreamRecordDescriptor();
            AddRecords(desc);
            if (m_Enc != null)
            {
                AddEncoder(desc, 0, m_Enc.EncMirror);
                AddEncoder(desc, 1, m_Enc.EncPan);
            }
            return desc;
        }

        protected abstract void AddRecords(RecordStreamDescriptorV2 desc);

        protected void AddEncoder(RecordStreamDescriptorV2 desc, int id, int count)
        {
            // A count of zero adds no record. For example, EncMirror 4096 with EncPan 0 gives only
            // an encoder record with id 0.
            if (count == 0) return;
            EncoderRecordV2Descriptor ed = new EncoderRecordV2Descriptor((UInt16)id);
            ed.m_EncoderPulses = (UInt32)count;
            desc.Records.Add(ed.getSourceID, ed);
        }

        /// <summary>
        /// One bit per channel id of the pass.
        /// </summary>
        protected uint FreqMask
        {
            get
            {
                uint mask = 0;
                foreach (IConvParameters c in m_Conv)
                    mask |= 1u << c.ID;
                return mask;
            }
        }

        protected uint WindowLength
        {
            // Only the first channel's window length is used.
            get { return m_Conv.Length > 0 ? (uint)m_Conv[0].WindowLength : 0; }
        }

        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("{0} : {1} channels", GetType().Name, m_Conv.Length);
            foreach (IConvParameters c in m_Conv)
                _log.WriteLine("  Conv {0}: ADC {1},{2} window {3} periods {4}", c.ID, c.ADC0, c.ADC1, c.WindowLength, c.NPeriods);
        }
    }

    /// <summary>
    /// C4 boards send one convolution record per channel.
    /// </summary>
    public class ConvolutionHelperBA83_C4 : ConvolutionHelper
    {
        public ConvolutionHelperBA83_C4(IMCBspModule _m, IConvParameters[] _cp, IEncoderData _enc) : base(_m, _cp, _enc) { }

        protected override void AddRecords(RecordStreamDescriptorV2 desc)
        {
            foreach (IConvParameters c in m_Conv)
            {
                ConvolutionRecordV2Descriptor cd = new ConvolutionRecordV2Descriptor((UInt16)c.ID);
                cd.m_WP = (uint)c.WindowLength;
                cd.m_WW = (uint)c.NPeriods;
                cd.m_ChannelA = (uint)c.ADC0;
                cd.m_ChannelB = (uint)c.ADC1;
                desc.Records.Add(cd.getSourceID, cd);
            }
        }
    }

    /// <summary>
    /// C5 boards send the compressed mirror record of type 5.
    /// </summary>
    public class ConvolutionHelperBA83_C5 : ConvolutionHelper
    {
        public ConvolutionHelperBA83_C5(IMCBspModule _m, IConvParameters[] _cp, IEncoderData _enc) : base(_m, _cp, _enc) { }

        /// <summary>
        /// The record type becomes the source id of the descriptor; ConvolutionHelperBA87_C7
        /// overrides it to 7.
        /// </summary>
        protected virtual UInt16 RecordType { get { return 5; } }

        protected override void AddRecords(RecordStreamDescriptorV2 desc)
        {
            C5RecordV2Descriptor cd = new C5RecordV2Descriptor(RecordType);
            cd.m_WW = WindowLength;
            cd.m_FreqMask = FreqMask;
            desc.Records.Add(cd.getSourceID, cd);
        }
    }

    /// <summary>
    /// BA87 C5 boards use the BA83 C5 behaviour unchanged, including the type 5 record.
    /// </summary>
    public class ConvolutionHelperBA87_C5 : ConvolutionHelperBA83_C5
    {
        public ConvolutionHelperBA87_C5(IMCBspModule _m, IConvParameters[] _cp, IEncoderData _enc) : base(_m, _cp, _enc) { }
    }

    /// <summary>
    /// C7 boards send the compressed mirror record of type 7.
    /// </summary>
    public class ConvolutionHelperBA87_C7 : ConvolutionHelperBA83_C5
    {
        public ConvolutionHelperBA87_C7(IMCBspModule _m, IConvParameters[] _cp, IEncoderData _enc) : base(_m, _cp, _enc) { }

        protected override UInt16 RecordType { get { return 7; } }
    }

    /// <summary>
    /// A0 boards send the combined record of type 0, encoder pulses included.
    /// </summary>
    public class ConvolutionHelperBA83_A0 : ConvolutionHelper
    {
        public ConvolutionHelperBA83_A0(IMCBspModule _m, IConvParameters[] _cp, IEncoderData _enc) : base(_m, _cp, _enc) { }

        protected override void AddRecords(RecordStreamDescriptorV2 desc)
        {
            CombinedRecordV2Descriptor cd = new CombinedRecordV2Descriptor(0);
            cd.m_WW = WindowLength;
            cd.m_FreqMask = FreqMask;
            // When m_Enc is set, CreateStreamDescriptor also adds separate encoder records for
            // nonzero counts, so the pulse counts then appear in both places.
            if (m_Enc != null)
            {
                cd.m_MirrorEncoderPulses = (uint)m_Enc.EncMirror;
                cd.m_PanEncoderPulses = (uint)m_Enc.EncPan;
            }
            desc.Records.Add(cd.getSourceID, cd);
        }
    }
}
