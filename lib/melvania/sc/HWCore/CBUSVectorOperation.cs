using System;
using System.Linq;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Holder of CBUS write vectors
    /// </summary>
    public class CBUSVectorOperation
    {

        /// <summary>
        /// The write arrays are indexed in step, so op n is paired with argument n. The length
        /// comes from nwrites.
        /// </summary>
        public UInt16[] m_WriteOps;
        public UInt16[] m_WriteArgs;
        /// <summary>
        /// The read arrays stay null when nreads is 0, so SetReadOps must not be called on such an
        /// instance.
        /// </summary>
        public UInt16[] m_ReadOps;
        public UInt16[] m_ReadResults;
        public string m_name;
        public int m_address;
        /// <summary>
        /// Construct        /// </summary>
        /// <param name="name">Name of the Vector operation</param>
        /// <param name="dev">CBUS address</param>
        /// <param name="nwrites">LengthFormat of write data</param>
        /// <param name="nreads">Length of CBUS to check</param>
        public CBUSVectorOperation(string name, int dev, int nwrites, int nreads)
        {
            m_WriteOps = new UInt16[nwrites];
            m_WriteArgs = new UInt16[nwrites];
            if (nreads != 0)
            {
                m_ReadOps = new UInt16[nreads];
                m_ReadResults = new UInt16[nreads];
            }
            m_name = name;
            m_address = dev;
        }
        /// <summary>
        /// Set the write data
        /// </summary>
        /// <param name="args">Input arguments</param>
        public void SetWriteArgs(int[] args)
        {
            // Each value is cut to 16 bits. An args array longer than nwrites throws
            // IndexOutOfRangeException, while a shorter one leaves the remaining entries at 0.
            for (int n = 0; n < args.Length; n++)
            {
                m_WriteArgs[n] = (UInt16)args[n];
            }
        }
        /// <summary>
        /// Set the write operations
        /// </summary>
        /// <param name="ops"></param>
        public void SetWriteOps(int[] ops)
        {
            for (int n = 0; n < ops.Length; n++)
            {
                m_WriteOps[n] = (UInt16)ops[n];
            }
        }
        /// <summary>
        /// Set the readback operations
        /// </summary>
        /// <param name="ops">The operations to read back from</param>
        public void SetReadOps(int[] ops)
        {
            for (int n = 0; n < ops.Length; n++)
            {
                m_ReadOps[n] = (UInt16)ops[n];
            }
        }

    }
}
