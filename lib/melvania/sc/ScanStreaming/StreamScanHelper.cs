using System.IO;
using melvania.lib.StreamFormats;
using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Base of the helpers that set the digital board up for one kind of stream and describe the
    /// stream it sends; the live scan filter asks it for both.
    /// </summary>
    public abstract class StreamScanHelper : IStreamScanHelper
    {
        protected IMCBspModule Digital;

        protected StreamScanHelper(IMCBspModule _m)
        {
            Digital = _m;
        }

        public abstract StreamFormatDescriptor CreateStreamDescriptor();
        public abstract bool PrepareForScan();
        public abstract void PrintDescription(TextWriter _log);

        public IMCBspModule getCommunicationModule()
        {
            return Digital;
        }

        /// <summary>
        /// Buffers to drop when the stream starts; none by default.
        /// </summary>
        public virtual int InitialSkip { get { return 0; } }

        /// <summary>
        /// An empty record stream descriptor of the USB link; the helpers add their records.
        /// </summary>
        protected RecordStreamDescriptorV2 GetStreamRecordDescriptor()
        {
            return new RecordStreamDescriptorV2USB();
        }
    }
}
