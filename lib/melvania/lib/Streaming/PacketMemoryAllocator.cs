/*
 * Allocator variant whose samples are PacketSample objects of a fixed byte size, created directly
 * because PacketSample has only a constructor that takes the size.
 */
using System.Collections;

namespace melvania.lib.Streaming
{
    public class PacketMemoryAllocator : BaseMemoryAllocator
    {
        static public Hashtable Statistics = new Hashtable();
        
        private int m_PacketSize;

        public int m_PacketsCount; 

        public PacketMemoryAllocator(int size, int packet, IPin _host)
            : base(size, typeof(PacketSample), _host)
        {
            m_PacketSize = packet;
        }

        #region BaseMemoryAllocator members
        protected override CMediaSample CreateNewSample()
        {
            return new PacketSample(m_PacketSize);
        }
        #endregion
    }
}
