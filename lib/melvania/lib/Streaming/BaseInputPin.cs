/*
 * Implements the input side of a pin connection. It negotiates format and packet size with the
 * upstream output pin, creates the allocator that supplies this pin's samples, and forwards
 * arriving samples and end of stream to the host filter's callbacks. BaseInputQueuePin adds a
 * synchronized queue that the host's Run loop drains, and PacketInputPin backs it with a pool of
 * packet samples.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using melvania.lib.StreamFormats;


namespace melvania.lib.Streaming 
{ 
    public abstract class BaseInputPin : BasePin
    {
        private BaseOutputPin m_Connected;
        internal IMemoryAllocator m_Allocator;
        protected int m_PoolSize;

        /// <summary>
        /// The setter keeps only BaseOutputPin connectors; anything else is stored as null, which
        /// ReceiveConnection then reports as a failed connection.
        /// </summary>
        public override IPin ConnectedTo
        {
            get { return m_Connected; }
            set { m_Connected = value as BaseOutputPin; }
        }

        /* Interface to allocator */
        public abstract IMemoryAllocator CreateAllocator();

        public int SampleCount
        {
            // Reports the allocator's configured pool size, not the number of samples currently
            // handed out; it is 0 until a connection creates the allocator.
            get { if (m_Allocator == null) return 0; return m_Allocator.SampleCount; }
        }


        public BaseInputPin(IFilter host, string name, int pool) : base(host, name, PinDir.Input)
        {

            m_PoolSize = pool;
        }

        /* At startup, after connection, host filter is notified about pin's properties */
        public override bool ReceiveConnection(IPin connector)
        {
            if (CompleteConnect(connector))
            {
                Format = connector.Format;
                // A nonzero upstream size wins, and the host is told afterwards. Otherwise the
                // host is notified first so it can choose PacketSize, which is then pushed back
                // upstream. Example: upstream reports 0, the host sets 1024, and both pins end up
                // with 1024.
                if (connector.PacketSize != 0)
                {
                    PacketSize = connector.PacketSize;
                    m_Host.OnInPinAfterReceiveConnection(this);
                }
                else
                {
                    m_Host.OnInPinAfterReceiveConnection(this);
                    connector.PacketSize = PacketSize;
                }
                ConnectedTo = connector;
                // The allocator is created only after the packet size is settled, because
                // PacketInputPin sizes every allocated sample from PacketSize.
                m_Allocator = CreateAllocator();
                return (ConnectedTo != null);
            }
            ConnectedTo = null;
            return false;
        }

        public override bool Disconnect()
        {
            if (m_Allocator != null)
            {
                // Decommit destroys the samples still in the pool; samples held elsewhere at that
                // moment are not reached.
                m_Allocator.Decommit();
                m_Allocator = null;
            }
            return base.Disconnect();
        }
        #region BasePin implementation
        public override bool Inactive()
        {
            // Both Inactive and Active return false while no allocator exists, that is before a
            // successful ReceiveConnection or after Disconnect.
            if (m_Allocator == null)
                return false;

            return m_Allocator.Decommit();
        }

        public override bool Active()
        {
            if (m_Allocator == null)
                return false;

            return m_Allocator.Commit();
        }

        public virtual bool BeforeReceive(CMediaSample smp)
        {
            // Lets the host refuse a sample before it is stored; BaseDeferredStreamFilter uses
            // this to reject samples when its queue is full.
            if (Host != null)
                return Host.OnBeforeReceiveSample(Name, smp);

            return true;

        }

        public virtual bool Receive(CMediaSample smp)
        {
            if (Host != null)
                return Host.OnAfterReceiveSample(Name, smp);

            return true;
        }

        public override bool EndOfStream()
        {
            if (Host != null)
                return Host.OnReceiveEndOfStream(Name);
            return true;
        }
        #endregion

    }

    public abstract class BaseInputQueuePin : BaseInputPin
    {
        /// <summary>
        /// High-water mark of the queue length, updated on every Receive.
        /// </summary>
        public int MaxLength;
        protected Queue m_Samples;
        public Queue Samples
        {
            get { return m_Samples; }
        }
        public BaseInputQueuePin(IFilter host, string name, int pool)
            : base(host, name, pool)
        {
            Queue tmp = new Queue();
            // The synchronized wrapper serializes Enqueue on the receiving side and Dequeue in the
            // host's Run when they happen on different threads.
            m_Samples = Queue.Synchronized(tmp);
        }
        public override bool Receive(CMediaSample smp)
        {
            // The sample is enqueued before the host callback, so when BaseStreamFilter's
            // OnAfterReceiveSample sets m_Ready, the sample is already visible to Run.
            m_Samples.Enqueue(smp);
            MaxLength = Math.Max(MaxLength, m_Samples.Count);
            return base.Receive(smp);
        }
        public override bool EndOfStream()
        {
            // End of stream travels as a marker sample in the same queue, so it is seen only after
            // all earlier samples; the host gets OnAfterReceiveSample for it, not
            // OnReceiveEndOfStream.
            return Receive(new EndOfStreamSample());
        }
    }

    public abstract class BasePacketInputPin : BaseInputQueuePin
    {
        public BasePacketInputPin(IFilter host, string name, int pool)
            : base(host, name, pool)
        {
        }
    }

    public class PacketInputPin : BasePacketInputPin
    {
        public PacketInputPin(IFilter host, string name, int pool)
            : base(host, name, pool)
        {
        }

        /* Write an allocator object to create sample objects of a PacketSample type */
        #region implementation of Base Input Pin abstract methods
        public override IMemoryAllocator CreateAllocator()
        {
            int packetsize = PacketSize;
            // The pool holds m_PoolSize packet samples, each PacketSize bytes long.
            return new PacketMemoryAllocator(m_PoolSize, PacketSize, this);
        }
        #endregion
    }

}
