using System;
using System.IO;
using System.Threading;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Head of a live scan chain: prepares the board through the helper, starts the data stream
    /// and delivers the buffers the USB link reads, until the chain is cancelled.
    /// </summary>
    [DeclareBaseOutPin("OUT")]
    public class ScanFilter : BasePacketFilter
    {
        protected BaseOutputPin m_OutPin;
        protected IStreamScanHelper m_Helper;
        protected ManualResetEventSlim m_Start;
        /// <summary>
        /// Number of buffers dropped at the start of the stream.
        /// </summary>
        public int InitialSkip;
        private PacketSample[] m_Samples;
        private PacketSample m_Filled;
        private int m_Delivered;

        public ScanFilter(FilterChain _chain, IStreamScanHelper _h)
            : base("ScanFilter", _chain)
        {
            m_Helper = _h;
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
            m_OutPin.PacketSize = (int)m_Helper.getCommunicationModule().RSize;
            m_Start = new ManualResetEventSlim(false);
            OutputFormat = m_Helper.CreateStreamDescriptor();
        }

        override public StreamFormatDescriptor OutputFormat
        {
            set
            {
                base.OutputFormat = value;
                m_OutPin.Format = value;
            }
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
        }

        public override void Start()
        {
            base.Start();
            m_Start.Set();
        }

        /// <summary>
        /// One pass reads the whole stream: it ends on cancel or when the link gives up.
        /// </summary>
        override public bool Run()
        {
            WaitHandle[] waitHandles = new[] { StopEvent.WaitHandle, m_Start.WaitHandle };
            int r = WaitHandle.WaitAny(waitHandles, 10000, false);
            if (r != 1)
            {
                WriteToLog("ScanFilter: no start");
                m_OutPin.DeliverEndOfStream();
                return false;
            }
            IMCBspModule cm = m_Helper.getCommunicationModule();
            m_Helper.PrepareForScan();
            int nbufs = 4;
            m_Samples = new PacketSample[nbufs];
            IntPtr[] data = new IntPtr[nbufs];
            for (int i = 0; i < nbufs; i++)
            {
                m_Samples[i] = (PacketSample)m_OutPin.GetDeliveryBuffer();
                data[i] = m_Samples[i].GetIntPtrBuf();
            }
            m_Delivered = 0;
            try
            {
                cm.StartDataStream();
                new OverlappedIsochUSB(cm).DoReadStreamOverlapped(data, (uint)m_OutPin.PacketSize, NewBuffer, DeliverBuffer, StopEvent);
            }
            finally
            {
                cm.StopDataStream();
                foreach (PacketSample s in m_Samples)
                    if (s != null) s.Dispose();
                m_OutPin.DeliverEndOfStream();
            }
            return false;
        }

        /// <summary>
        /// The buffer read into slot i is kept for DeliverBuffer and the slot gets a new one.
        /// </summary>
        private IntPtr NewBuffer(int i)
        {
            m_Filled = m_Samples[i];
            m_Filled.PayLoadCountBytes = (uint)m_OutPin.PacketSize;
            m_Samples[i] = (PacketSample)m_OutPin.GetDeliveryBuffer();
            return m_Samples[i].GetIntPtrBuf();
        }

        private void DeliverBuffer()
        {
            PacketSample smp = m_Filled;
            m_Filled = null;
            if (m_Delivered++ < InitialSkip)
                smp.Dispose();
            else
                m_OutPin.Deliver(smp);
        }

        sealed override protected bool ProcessSample(PacketSample smp) { return false; }
    }

    /// <summary>
    /// Passes the stream on up to a given length and then stops the chain. Margin adds to the
    /// length of every stop filter.
    /// </summary>
    [DeclareBaseOutPin("OUT")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class StopFilter : BasePacketFilter
    {
        public static ulong Margin = 0x00100000;
        protected BaseOutputPin m_OutPin;
        private ManualResetEventSlim m_Stop;
        private ulong m_Size;
        private ulong m_Done;

        public StopFilter(IFilterChain _chain, ManualResetEventSlim _stop, ulong _size)
            : base("StopFilter", _chain)
        {
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
            m_Stop = _stop;
            m_Size = _size;
        }

        public void SetStopRequest()
        {
            m_Stop.Set();
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            m_OutPin.Format = _in.Format;
            m_OutPin.PacketSize = _in.PacketSize;
        }

        /// <summary>
        /// The packet that crosses the limit is cut at it; anything after the limit is dropped.
        /// </summary>
        protected override bool ProcessSample(PacketSample _pkt)
        {
            ulong limit = m_Size + Margin;
            if (m_Done >= limit)
                return true;
            ulong len = _pkt.PayLoadCountBytes;
            if (m_Done + len >= limit)
            {
                len = limit - m_Done;
                _pkt.PayLoadCountBytes = (uint)len;
            }
            m_Done += len;
            var buf = m_OutPin.GetDeliveryBuffer() as PacketSample;
            buf.SwapBuffers(_pkt);
            m_OutPin.Deliver(buf);
            if (m_Done >= limit)
            {
                WriteToLog("StopFilter: Stop stream after {0} bytes", m_Done);
                m_Stop.Set();
            }
            return true;
        }
    }

    /// <summary>
    /// Writes the stream to a file: the stream format descriptor first, then the raw data, the
    /// layout FileStreamChain reads back.
    /// </summary>
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class RawFormattedSaveFilter : BasePacketFilter
    {
        protected string m_FileName;
        protected FileStream m_File;
        private byte[] m_Buf;

        public RawFormattedSaveFilter(IFilterChain _chain, string _fname)
            : this("RawFormattedSave", _chain, _fname) { }

        protected RawFormattedSaveFilter(string _name, IFilterChain _chain, string _fname)
            : base(_name, _chain)
        {
            m_FileName = _fname;
        }

        /// <summary>
        /// The file is made when the input connects, since the descriptor comes with the
        /// connection.
        /// </summary>
        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            m_InputFormat = _in.Format;
            m_File = new FileStream(m_FileName, FileMode.Create, FileAccess.Write);
            m_InputFormat.Serialize(m_File);
        }

        protected unsafe void Write(PacketSample smp)
        {
            int size = (int)smp.PayLoadCountBytes;
            if (size <= 0 || m_File == null)
                return;
            if (m_Buf == null || m_Buf.Length < size)
                m_Buf = new byte[size];
            using (UnmanagedMemoryStream ums = new UnmanagedMemoryStream((byte*)smp.GetIntPtrBuf().ToPointer(), size))
                ums.Read(m_Buf, 0, size);
            m_File.Write(m_Buf, 0, size);
        }

        protected override bool ProcessSample(PacketSample smp)
        {
            Write(smp);
            return true;
        }

        protected override bool ProcessEndOfStream(string name)
        {
            if (m_File != null)
                m_File.Close();
            m_File = null;
            return base.ProcessEndOfStream(name);
        }
    }

    /// <summary>
    /// Same file as RawFormattedSaveFilter, written on the way: every packet is passed on
    /// unchanged.
    /// </summary>
    [DeclareBaseOutPin("OUT")]
    public class RawFormattedLogFilter : RawFormattedSaveFilter
    {
        protected BaseOutputPin m_OutPin;

        public RawFormattedLogFilter(IFilterChain _chain, string _fname)
            : base("RawFormattedLog", _chain, _fname)
        {
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);
            m_OutPin.Format = _in.Format;
            m_OutPin.PacketSize = _in.PacketSize;
        }

        protected override bool ProcessSample(PacketSample _pkt)
        {
            Write(_pkt);
            var buf = m_OutPin.GetDeliveryBuffer() as PacketSample;
            buf.SwapBuffers(_pkt);
            m_OutPin.Deliver(buf);
            return true;
        }
    }

    /// <summary>
    /// End of a scan chain: the packets already hold whole records, which go into the rec file
    /// as they are.
    /// </summary>
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class UnformattedSaveFilter : BasePacketFilter
    {
        protected IRecFile m_File;

        public UnformattedSaveFilter(IFilterChain _chain, IRecFile _file)
            : base("UnformattedSave", _chain)
        {
            m_File = _file;
        }

        protected override bool ProcessSample(PacketSample smp)
        {
            int size = (int)smp.PayLoadCountBytes;
            if (size > 0)
                m_File.AddRaw(smp.GetIntPtrBuf(), size);
            return true;
        }
    }
}
