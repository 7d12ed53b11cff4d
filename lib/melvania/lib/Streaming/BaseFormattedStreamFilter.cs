using melvania.lib.StreamFormats;

namespace melvania.lib.Streaming {
    public abstract class BaseFormattedStreamFilter : BaseStreamFilter {
        protected StreamFormatDescriptor m_InputFormat;
        protected StreamFormatDescriptor m_OutputFormat;

        public BaseFormattedStreamFilter(string name, IFilterChain _chain) : base(name, _chain) { }

        /// <summary>
        /// The filter is to produce this output format.
        /// </summary>
        public virtual StreamFormatDescriptor OutputFormat {
            set { m_OutputFormat = value; }
        }

        /// <summary>
        /// m_InputFormat keeps its default until an input pin connects, and each later connection
        /// overwrites it with that pin's format.
        /// </summary>
        public override void OnInPinAfterReceiveConnection(IPin _in) {
            m_InputFormat = _in.Format; // If we receive a connection, assume that will be the accurate description of the input. Maybe.
        }
    }
}
