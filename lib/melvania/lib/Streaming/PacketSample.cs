/*
 * Provides a fixed-size packet buffer backed by a MemBLite block and accessed as 32-bit words. The
 * payload length is tracked separately from the buffer capacity, and SwapBuffers lets two samples
 * trade their buffers without copying.
 */
using System;
using melvania.lib.StreamFormats;

namespace melvania.lib.Streaming
{
    [DeclareSampleMember("DATA", typeof(MemBLite))]    
    [DeclareSampleMember("DONE", typeof(int))]    
    public class PacketSample : CMediaSample, IWordMemRW, IWordMem
    {
        protected MemBLite m_Mem;
        protected UInt32 m_PayLoadCountQuads; // how many longwords on payload
        protected UInt32 m_size; // packet buffer size in bytes

        #region CChunk implementation 
        
        public UInt32 PayLoadCountBytes
        {
            get { return m_PayLoadCountQuads * 4; }
            // Stored in whole words, so bytes are truncated: setting 10 reads back as 8.
            set { m_PayLoadCountQuads = value / 4; }
        }

        public UInt32 PayLoadCountQuads
        {
            get { return m_PayLoadCountQuads; }
            set
            {
                UInt32 num = value;
                m_PayLoadCountQuads = num;
            }
        }
        #endregion

        public PacketSample(int packet)
        {
            // m_size determines Count; SwapBuffers moves it together with the memory.
            m_size = (UInt32)packet;
            m_Mem = new MemBLite(packet,true);
        }

        #region IWordMemRW Members

        public unsafe IntPtr GetIntPtrBuf()
        {
            IntPtr buf = (IntPtr)m_Mem._GetBuf();
            return buf;
        }

        public override void Destroy()
        {
            if (m_Mem != null)
            {
                m_Mem.Dispose();
            }

            // After Destroy the memory is gone, and the indexers, Length and SizeBytes must not be
            // used.
            m_Mem = null;
        }
        #endregion

        #region IWordMem Members

        public IWordMem GetIWordBuffer
        {
            get { return this; }
        }
        /// <summary>
        /// Exchanges memory, payload length and size together, so each sample stays consistent with
        /// the buffer it now holds.
        /// </summary>
        public void SwapBuffers(PacketSample _smp)
        {
            MemBLite tmp = _smp.m_Mem;
            _smp.m_Mem = this.m_Mem;
            this.m_Mem = tmp;
            UInt32 t = _smp.PayLoadCountQuads;
            _smp.PayLoadCountQuads = this.PayLoadCountQuads;
            this.PayLoadCountQuads = t;
            t = _smp.m_size;
            _smp.m_size = this.m_size;
            this.m_size = t;
        }
        public UInt32 Count
        {
            // Capacity in words: a 1024-byte packet gives 256.
            get { return m_size / 4; }
        }
        public int Length
        {
            get { return m_Mem.Length; }
        }
        unsafe UInt32 IWordMem.this[UInt32 n]
        {
            get
            {
                UInt32* i32 = (UInt32*)m_Mem._GetPtr((int)n * 4);
                return *i32;
            }
        }
        #endregion

        /// <summary>
        /// Reads or writes word n at byte offset n*4; for example, word 3 covers bytes 12 to 15. n
        /// must be below Count to stay inside the buffer.
        /// </summary>
        new public unsafe UInt32 this[UInt32 n]
        {
            get
            {
                UInt32*i32 = (UInt32 *)m_Mem._GetPtr((int)n*4);
                return *i32 ;
            }
            set
            {
                UInt32*i32 = (UInt32 *)m_Mem._GetPtr((int)n*4);
                *i32 = value ;
            }
        }
        public UInt32 this[int i]
        {
            get { return this[(UInt32)i]; }
        }

        public int SizeBytes
        {
            get { return m_Mem.Length; }
        }
    }
}
