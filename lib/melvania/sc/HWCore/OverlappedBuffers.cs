using System;
using System.Threading;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// A ring of USB read buffers for the stream: all are started at once, then the one at Index
    /// is waited for, its data taken, restarted, and Next moves on to the following one.
    /// </summary>
    public class OverlappedBuffers : IDisposable
    {
        private readonly IUsbBuf[] m_bufs;
        private int m_index;

        public OverlappedBuffers(uint bufsize, int n, UsbCom usb)
        {
            m_bufs = new IUsbBuf[n];
            for (int i = 0; i < n; i++)
                m_bufs[i] = usb.GetBuf((int)bufsize, i);
        }

        public int Index { get { return m_index; } }

        public bool StartAll(IntPtr[] data)
        {
            m_index = 0;
            for (int i = 0; i < m_bufs.Length; i++)
                if (!Start(i, data[i]))
                    return false;
            return true;
        }

        private bool Start(int i, IntPtr mem)
        {
            try
            {
                m_bufs[i].StartRead(mem);
                return true;
            }
            catch (Exception e)
            {
                HWEnv.WriteErrorLine("OverlappedBuffers: read on buffer {0} could not start: {1}", i, e.Message);
                return false;
            }
        }

        public WaitHandle GetWaitHandle()
        {
            return m_bufs[m_index].GetWaitHandle();
        }

        /// <summary>
        /// The byte count of the completed read at Index; false when the read failed.
        /// </summary>
        public bool GetData(out uint bytes)
        {
            int n = m_bufs[m_index].GetReadResult();
            bytes = n < 0 ? 0 : (uint)n;
            return n >= 0;
        }

        public bool StartRead(IntPtr mem)
        {
            return Start(m_index, mem);
        }

        public void Next()
        {
            m_index = (m_index + 1) % m_bufs.Length;
        }

        public void Dispose()
        {
            foreach (IUsbBuf b in m_bufs)
            {
                b.Abort();
                b.Dispose();
            }
        }
    }
}
