using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using melvania.sc.Deflection;
using melvania.sc.RalvivikBridge;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using Xunit;

namespace melvania.Tests
{
    /// <summary>
    /// A raw scanner stream made in the test: the records the digital board sends during a
    /// spherical scan (mirror and pan encoder records, C7 point records), and a chain that
    /// delivers them as stream samples.
    /// </summary>
    static class SyntheticStream
    {
        /// <summary>
        /// The head stream of a 10 x 90 degree area (pan 10 to 20.5) at 2 x 4 points per degree
        /// on the scanner of zendenix/scan.zendenix, written the way the recorder writes it, for
        /// the emulated scanner to replay (SDK.StreamFromFile, SDK.EmulationC3DFile); the mirror
        /// turns at about 170 turns/s, within the 200 the reader of the scan file accepts.
        /// </summary>
        public static string WriteHeadStream(string stream)
        {
            HWDebugging.EmulationMode = true;
            HWDebugging.CameraDelay = 0;
            Assert.True(ScannerEnv.SetPrvContent(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zendenix", "scan.zendenix"))));
            ScannerLibBase.InitScannerLib();
            ScannerLibBase.InitErrorHandler = new ErrorHandler();
            Assert.True(new ScannerLibBase().InitParameters(new DeflectionModuleManagerBuilder()));
            try
            {
                IEncoderData enc = ScannerEnv.OpModes.GetEncoderData();
                var recs = Scan(1024, enc.EncMirror, enc.EncPan, 21, 1440, 16, 10, 20.5,
                    (c, i) => new short[] { 0, 2000, 2000, 0, 0, 0, 2000, 2000, 0, 4000 });
                new StreamWriteSegment(new SampleChain(Descriptor(1024, enc.EncMirror, enc.EncPan),
                    Words(recs), 0x10000), stream).RunSyncForced();
            }
            finally
            {
                ScannerLibBase.DeviceClose();
            }
            return stream;
        }

        /// <summary>
        /// The USB record stream of a C7 board with its mirror and pan encoders.
        /// </summary>
        public static RecordStreamDescriptorV2 Descriptor(uint ww, int npMirror, int npPan)
        {
            var desc = new RecordStreamDescriptorV2USB();
            var c7 = new C5RecordV2Descriptor(7) { m_WW = ww, m_FreqMask = 15 };
            desc.Records.Add(c7.getSourceID, c7);
            var mirror = new EncoderRecordV2Descriptor(0) { m_EncoderPulses = (uint)npMirror };
            var pan = new EncoderRecordV2Descriptor(1) { m_EncoderPulses = (uint)npPan };
            desc.Records.Add(mirror.getSourceID, mirror);
            desc.Records.Add(pan.getSourceID, pan);
            return desc;
        }

        /// <summary>
        /// ncoil mirror turns of npts points each, perRec points to a C7 record, each record led by
        /// a mirror and a pan record; the pan turns from pan0 to pan1 degrees over the scan.
        /// point(coil, i) gives the ten channel values of a point (sin half, then cos half).
        /// </summary>
        public static List<int[]> Scan(int ww, int npMirror, int npPan, int ncoil, int npts, int perRec,
            double pan0, double pan1, Func<int, int, short[]> point)
        {
            var recs = new List<int[]>();
            int time = 1000;
            for (int c = 0; c < ncoil; c++)
                for (int i0 = 0; i0 < npts; i0 += perRec)
                {
                    double pan = pan0 + (pan1 - pan0) * (c * npts + i0) / (ncoil * npts);
                    recs.Add(new[] { Header(3, 0x40, recs.Count), Pulses(360.0 * i0 / npts, npMirror), time });
                    recs.Add(new[] { Header(3, 0x41, recs.Count), Pulses(pan, npPan), time });
                    var bits = new BitWords();
                    int n = Math.Min(perRec, npts - i0);
                    for (int i = 0; i < n; i++)
                        foreach (short v in point(c, i0 + i))
                            bits.Put(((v & 0xFFFF) << 1) | 1, 17);
                    List<int> data = bits.Close();
                    var rec = new int[data.Count + 2];
                    rec[0] = Header(rec.Length, 0xA7, recs.Count);
                    data.CopyTo(rec, 1);
                    rec[rec.Length - 1] = time;
                    recs.Add(rec);
                    time += n * ww;
                }
            return recs;
        }

        public static int[] Words(List<int[]> recs)
        {
            var words = new List<int>();
            foreach (int[] r in recs) words.AddRange(r);
            return words.ToArray();
        }

        static int Header(int size, int type, int seq)
        {
            return unchecked((int)0x80000000) | (size << 24) | (type << 16) | (seq & 0xFFFF);
        }

        static int Pulses(double deg, int np)
        {
            return (int)(((long)Math.Round(deg / 360.0 * np) % np + np) % np);
        }

        /// <summary>
        /// Fields packed LSB first into 31-bit words, a field that does not fit below the remaining
        /// bits going on in a new word, as the C7 point reader takes them.
        /// </summary>
        class BitWords
        {
            List<int> m_words = new List<int>();
            int m_cur, m_avail = 31;

            public void Put(int field, int k)
            {
                if (k < m_avail)
                {
                    m_cur |= (field & ((1 << k) - 1)) << (31 - m_avail);
                    m_avail -= k;
                    return;
                }
                int lo = m_avail;
                m_cur |= (field & ((1 << lo) - 1)) << (31 - m_avail);
                m_words.Add(m_cur);
                m_cur = (field >> lo) & ((1 << (k - lo)) - 1);
                m_avail = 31 - (k - lo);
            }

            public List<int> Close()
            {
                m_words.Add(m_cur);
                return m_words;
            }
        }
    }

    /// <summary>
    /// Chain whose head delivers the given words as stream samples of packetBytes bytes.
    /// </summary>
    class SampleChain : ScanChainBase
    {
        StreamFormatDescriptor m_fmt;
        int[] m_words;
        int m_packet;

        public SampleChain(StreamFormatDescriptor fmt, int[] words, int packetBytes)
        {
            m_fmt = fmt;
            m_words = words;
            m_packet = packetBytes;
        }

        public override StreamFormatDescriptor StreamFormat { set { m_fmt = value; } }

        public override void BuildChainComponents()
        {
            m_HeadFilter = new SampleSource(this, m_fmt, m_words, m_packet);
        }

        [DeclareBaseOutPin("OUT")]
        class SampleSource : BasePacketFilter
        {
            BaseOutputPin m_OutPin;
            int[] m_words;
            ManualResetEventSlim m_Start = new ManualResetEventSlim(false);

            public SampleSource(FilterChain chain, StreamFormatDescriptor fmt, int[] words, int packetBytes)
                : base("Samples", chain)
            {
                m_words = words;
                m_OutPin = OutPins["OUT"] as BaseOutputPin;
                m_OutPin.PacketSize = packetBytes;
                m_OutPin.Format = fmt;
            }

            public override void OnInPinAfterReceiveConnection(IPin _in) { }

            public override void Start()
            {
                base.Start();
                m_Start.Set();
            }

            public override bool Run()
            {
                m_Start.Wait(10000);
                for (int i = 0; i < m_words.Length; )
                {
                    var smp = (PacketSample)m_OutPin.GetDeliveryBuffer();
                    int n = Math.Min(smp.SizeBytes / 4, m_words.Length - i);
                    Marshal.Copy(m_words, i, smp.GetIntPtrBuf(), n);
                    smp.PayLoadCountQuads = (uint)n;
                    m_OutPin.Deliver(smp);
                    i += n;
                }
                m_OutPin.DeliverEndOfStream();
                return false;
            }

            protected override bool ProcessSample(PacketSample smp) { return false; }
        }
    }
}
