/*
 * Holds a pin's direction, name, host filter, stream format and packet size, and runs the
 * two-sided connect handshake. The pin that starts the connection records its peer first, then
 * calls the peer's ReceiveConnection and its own CompleteConnect. If either refuses, the link is
 * undone on both sides. Disconnect is mutual, with each side clearing its link and telling the
 * other. The activation, run and end-of-stream hooks report success by default, for subclasses to
 * override.
 */
using melvania.lib.StreamFormats;

namespace melvania.lib.Streaming
{
    public abstract class BasePin : IPin
    {
        private PinDir m_Dir;
        private string m_Name;
        protected IFilter m_Host;
        protected StreamFormatDescriptor m_Format;
        public int m_PacketSize;
               
        public abstract IPin ConnectedTo { get; set; }

        public virtual StreamFormatDescriptor Format
        {
            get { return m_Format; }
            set { m_Format = value; }
        }

        public virtual bool IsLinked { get { return false; } }
        public virtual IPin LinkedTo { get { return null; } }

        public virtual int PacketSize
        {
            get { return m_PacketSize; }
            set { m_PacketSize = value; }
        }

        public BasePin(IFilter host, string name, PinDir dir)
        {
            m_Dir = dir;
            m_Name = name;
            m_Host = host;
        }

        #region IPin Members

        public bool Connect(IPin receive_pin)
        {
            return Connect(receive_pin, false);
        }

        public bool Reconnect(IPin receive_pin)
        {
            return Connect(receive_pin, true);
        }

        /// <summary>
        /// ConnectedTo is set before the peer is asked, so the peer's callbacks already see this
        /// pin as linked. If the handshake fails, both sides are rolled back to disconnected.
        /// </summary>
        private bool Connect(IPin receive_pin, bool reconnect)
        {
            // A second Connect on a linked pin fails. Reconnect skips this check and overwrites
            // the current link, and the old peer is not told.
            if (ConnectedTo!=null && !reconnect)
                return false;

            ConnectedTo = receive_pin;

            if(receive_pin.ReceiveConnection(this))
            {
                if (CompleteConnect(receive_pin))
                {
                    return true;
                }
                receive_pin.Disconnect(); // goes back to not connected
            }
            ConnectedTo = null; // go back to complete disconnect
            return false;
        }

        /// <summary>
        /// This is the peer side of the handshake. It fails if CompleteConnect refuses, or if the
        /// subclass's ConnectedTo setter stores null, as BaseInputPin does for any peer that is not
        /// a BaseOutputPin.
        /// </summary>
        public virtual bool ReceiveConnection(IPin connector)
        {
            if (CompleteConnect(connector))
            {
                ConnectedTo = connector;
                return (ConnectedTo != null);
            }
            ConnectedTo = null;
            return false;
        }

        /// <summary>
        /// Clearing ConnectedTo before calling the peer stops the mutual Disconnect calls from
        /// recursing forever.
        /// </summary>
        public virtual bool Disconnect()
        {
            if (ConnectedTo != null)
            {
                IPin old = ConnectedTo;
                ConnectedTo = null;
                old.Disconnect();
            }
            return true;
        }

        public PinDir Dir
        {
            get { return m_Dir; }
        }

        public string Name
        {
            get { return m_Name; }
        }
        public IFilter Host
        {
            get { return m_Host; }
        }


        #endregion

        /// <summary>
        /// Both sides call this hook during the handshake, and returning false makes Connect roll
        /// back.
        /// </summary>
        public virtual bool CompleteConnect(IPin receive_pin)
        {
            return true;
        }

        /// <summary>
        /// These defaults report success. BaseInputPin overrides both to commit or decommit its
        /// allocator.
        /// </summary>
        public virtual bool Inactive()
        { return true; }

        public virtual bool Active()
        { return true; }

        public virtual bool Run() { return true; }
        public virtual bool EndOfStream() { return true; }
    }

}
