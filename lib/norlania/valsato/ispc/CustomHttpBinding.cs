using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace norlania.valsato.ispc
{
    /// <summary>
    /// Keeps the BasicHttpBinding settings surface, but the channel uses a binary encoder over its
    /// own HTTP transport instead.
    /// </summary>
    public class CustomHttpBinding : BasicHttpBinding
    {
        private readonly HttpTransportBindingElement transport;

        public CustomHttpBinding()
        {
            this.transport = new HttpTransportBindingElement();
        }

        public long MaxMessageSize
        {
            set
            {
                this.transport.MaxReceivedMessageSize = Math.Min(value, int.MaxValue);
                // Values above Int32.MaxValue are capped there. The buffer size must also not be
                // smaller than the received size.
                this.transport.MaxBufferSize = (int)Math.Min(value, int.MaxValue);
            }
        }

        /// <summary>
        /// Only the encoder and transport are returned, so base binding settings such as security
        /// or text encoding have no effect here; the reader quotas go to the binary encoder.
        /// </summary>
        public override BindingElementCollection CreateBindingElements()
        {
            var binaryEncoder = new BinaryMessageEncodingBindingElement();
            this.ReaderQuotas.CopyTo(binaryEncoder.ReaderQuotas);
            return new BindingElementCollection(new BindingElement[] { binaryEncoder, this.transport });
        }
    }
}
