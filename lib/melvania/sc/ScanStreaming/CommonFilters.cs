/*
 * Assembles packet-filter chains for scanning and for extracting streams to files, and provides
 * the sample types and helpers those chains use. ScanChain puts a ScanFilter at the head,
 * configured from an IStreamScanHelper, and derived chains and segments add further filters in
 * BuildChainComponents after the base class has built its own. A StopFilter is added only when a
 * nonzero size is given, and log or save filters only when a target file name is given.
 * ObjectSample carries any object as its payload; ObjectSampleInputPin hands its factory to
 * ObjectSampleAllocator, which calls it once for each new sample. ScanHelperNoADC builds a stream
 * descriptor that holds only encoder records.
 */
using System.IO;
using System;
using System.Collections;
using melvania.lib.Streaming;
using melvania.lib;
using melvania.lib.Interfaces;
using melvania.lib.StreamFormats;
using System.Runtime.CompilerServices;
using melvania.sc.HWCore;
using norlania.lib.math;
using BYTE = System.Byte;
using UINT = System.UInt32;
using LONG = System.Int32;
using DWORD = System.UInt32;
using norlania.lib.math.scan;
using melvania.lib.HWEnv;
namespace melvania.sc.ScanStreaming
{
    public class ScanChain : ScanChainBase
    {
        IStreamScanHelper m_Helper;
        /// <summary>
        /// Only the setter is overridden here, and it stores the value in the inherited m_Format.
        /// </summary>
        public override StreamFormatDescriptor StreamFormat 
        {
            set 
            {
                m_Format = value;
            }
        }
        public ScanChain(IStreamScanHelper _h)
            :base()
        {
            m_Helper = _h;
        }

        /// <summary>
        /// The scan filter is the head of the chain, and the debug hex dump filter is added only
        /// when tracing is on.
        /// </summary>
        public override void BuildChainComponents()
        {
           ScanFilter fil = new ScanFilter(this, m_Helper);
           // InitialSkip is read from the helper once, when the chain is built, so later changes
           // to the helper do not reach this filter.
           fil.InitialSkip = m_Helper.InitialSkip;
            m_HeadFilter = fil;
           // The trace flag is checked only at build time. The dump filter is constructed with
           // this chain and is not kept in a field.
           if (melvania.lib.HWEnv.HWDebugging.Trace.DumpHexPacket) new TestHexDumpFilter(this);
       }
    }  
    public class ScanStopChain : ScanChain
    {
        public UInt64 m_size;
           protected StopFilter m_Stop;

        public ScanStopChain(IStreamScanHelper _h, UInt64 _size)
            : base(_h)
        {
                    m_size = _size;
        }

        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
                // A size of 0 means no StopFilter is added, so the chain runs until cancelled.
                if (m_size != 0)
                {
                    m_Stop = new StopFilter(this, m_Cancel, m_size);
                }
        }
        /// <summary>
        /// Stays null when the chain was built with a size of 0, or before BuildChainComponents has
        /// run.
        /// </summary>
        public StopFilter StopFilter { get { return m_Stop; } }
    }
    public class StreamWriteSegment : ChainSegment
    {
        string m_FileName;
        public StreamWriteSegment(IFilterChain _h, string _fname):
            base(_h)
        {
            m_FileName = _fname;
        }
        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
             // The save filter is constructed after the base segment's own components, writing to
             // the file name given to the constructor.
             new RawFormattedSaveFilter(this, m_FileName);
        }
    }
    public class StreamTerminatorSegment : ChainSegment
    {
        public StreamTerminatorSegment(IFilterChain _h) :
            base(_h)
        {
        }
        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            // The terminator filter is constructed under the name "Terminator".
            new HardwareTests.TestTerminatorFilter(this, "Terminator");
        }
    }
    [DeclareBaseOutPin("OUT")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class TestHexDumpFilter : BasePacketFilter
    {
        protected BaseOutputPin m_OutPin;
        public TestHexDumpFilter(FilterChain _chain) :
            base("TestHexDumpFilter", _chain)
        {
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
        }
        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            // Copying the format and packet size makes the output pin describe the same packets
            // that the input pin accepted.
            m_OutPin.Format = _in.Format;
            m_OutPin.PacketSize = _in.PacketSize;
        }
        protected override bool ProcessSample(PacketSample _pkt)
        {
            // Gets an output buffer, exchanges it with the incoming packet through SwapBuffers and
            // delivers it downstream.
            var buf = m_OutPin.GetDeliveryBuffer() as PacketSample;
            buf.SwapBuffers(_pkt);
            m_OutPin.Deliver(buf);

            // Returning true reports the sample as handled.
            return true;
        }
    }

    public class BA83FileExtractStopChain : FileStreamChain
    {
        public UInt64 m_size;
        protected StopFilter m_Stop;
        string m_FromFile = "";
        string m_ToFile = "";

        /// <summary>
        /// A null _ToFile means no log filter is added.
        /// </summary>
        public BA83FileExtractStopChain(IStreamScanHelper _h, UInt64 _size, string _FromFile, string _ToFile)
            : base( _FromFile)
        {
            m_ToFile = _ToFile;
            m_FromFile = _FromFile;
            m_size = _size;
        }

        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            if (m_size != 0)
            {
                m_Stop = new StopFilter(this, m_Cancel, m_size);
            }
            // This check is only against null, so an empty string still adds a log filter;
            // BA83ScanExtractStopChain skips both null and empty names.
            if (m_ToFile != null)
                new RawFormattedLogFilter(this, m_ToFile);
        }
    }
    public class BA83ScanExtractStopChain : ScanStopChain
    {

        string m_ToFile = "";

        /// <summary>
        /// This constructor leaves m_ToFile as an empty string, so no log filter is added.
        /// </summary>
        public BA83ScanExtractStopChain(IStreamScanHelper _h, UInt64 _size):base(_h,_size)
        {
        }
        public BA83ScanExtractStopChain(IStreamScanHelper _h, UInt64 _size,  string _ToFile):
            base(_h, _size)
        {
            m_ToFile = _ToFile;
        }

        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            if (!string.IsNullOrEmpty(m_ToFile))
                new RawFormattedLogFilter(this, m_ToFile);

        }
    }
    [DeclareSampleMember("DONE", typeof(Int32))]
    [DeclareSampleMember("DATA", typeof(object))]
    public class ObjectSample : CMediaSample
    {
         public object m_data;
         public ObjectSample(object _dat)
         {
             m_data = _dat;
         }

         /// <summary>
         /// Does nothing when a sample is destroyed.
         /// </summary>
         public override void Destroy()
         {
             return;
         }
        /// <summary>
        /// Returns the old payload so the caller can keep or reuse it.
        /// </summary>
        public object SwapBuffers(object _dat)
        {
            var ad = m_data;
            // The new payload replaces the old one, and the old one goes back to the caller.
            m_data = _dat;
            return ad;
        }
    }
    public class ObjectSampleAllocator : BaseMemoryAllocator
    {
        /// <summary>
        /// Static, so a single table is shared by every allocator instance.
        /// </summary>
        public static Hashtable Statistics = new Hashtable();
        public int m_PacketsCount;
        protected SampleDataFactory m_Factory;
        public ObjectSampleAllocator(Int32 size, IPin _host,SampleDataFactory _fact) :
             base(size, typeof(ObjectSample), _host)
        {
            m_Factory = _fact;
        }
        protected override CMediaSample CreateNewSample()
        {
            // Each new sample gets its payload from the factory passed in at construction, so the
            // factory must not be null when samples are created.
            return new ObjectSample(m_Factory());
        }

    }
    public class ObjectSampleInputPin : BasePacketInputPin
    {
       public SampleDataFactory m_Factory;
       public ObjectSampleInputPin(IFilter host, string name, Int32 pool) :
             base(host, name, pool)
         {
         }
         /// <summary>
         /// m_Factory must be set before the allocator is made, because each new sample calls it.
         /// </summary>
         public override IMemoryAllocator CreateAllocator()
         {
             return new ObjectSampleAllocator(m_PoolSize, this,m_Factory);
         }
     }

    public class ScanHelperNoADC : StreamScanHelper
    {
        protected const DeviceType dev = DeviceType.UNKNOWN;
        protected IEncoderData enc;
        public ScanHelperNoADC(IMCBspModule _m, IEncoderData _enc):
            base(_m)
        {
            enc = _enc;
        }

        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            // The base descriptor is built first, then encoder records are appended to it before
            // it is returned.
            RecordStreamDescriptorV2 desc = GetStreamRecordDescriptor();
            AddEncoders(desc);
            return desc;
        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool PrepareForScan()
        {
            return false;
        }

        public override void PrintDescription(TextWriter log)
        {
            log.WriteLine("ScanHelperNoADC");
        }
        protected void AddEncoders(RecordStreamDescriptorV2 desc)
        {
            // Without encoder data, no encoder records are added. A pulse count of 0 also skips
            // that channel.
            if (enc == null) return;
            AddEncoder(desc, 0, enc.EncMirror);
            AddEncoder(desc, 1, enc.EncPan);
        }
        /// <summary>
        /// id 0 is used for the mirror encoder and id 1 for the pan encoder; count becomes the
        /// encoder's pulse count and is cast to UInt32.
        /// </summary>
        protected void AddEncoder(RecordStreamDescriptorV2 desc, int id, int count)
        {
            if (count == 0) return;
            EncoderRecordV2Descriptor ed = new EncoderRecordV2Descriptor((UInt16)id);
            ed.m_EncoderPulses = (UInt32)count;
            ed.m_DeviceType = dev;
            // The record is keyed by the descriptor's source id, so each encoder id gives one
            // entry.
            desc.Records.Add(ed.getSourceID, ed);
        }
    }

    public interface IStreamScanHelper
    {
        StreamFormatDescriptor CreateStreamDescriptor();
        bool PrepareForScan();
        IMCBspModule getCommunicationModule();
        void PrintDescription(TextWriter _log);
        /// <summary>
        /// ScanChain copies this value into its ScanFilter when it builds its components.
        /// </summary>
        int InitialSkip { get; }
    }

    public delegate PacketSample ProcessByteArray(PacketSample buf, int PayloadLength);

    public delegate object SampleDataFactory();

}
