/*
 * Implements ISelfCreator over a MemB buffer of fixed size: Clear drops the buffer, and GetObject
 * builds a new one of the same size when needed.
 */
using System.Windows.Forms;
using norlania.lib.math;
using norlania.lib.discovery;

namespace melvania.lib.Gen
{
    public class TSelfCreator : ISelfCreator
    {
        private MemB m_mem = null;
        private int m_sz;
        public TSelfCreator(int sz)
        {
            m_mem = new MemB(sz);
            m_sz = sz;
        }

        public virtual bool IsAlive
        {
            get { return m_mem != null; }
        }

        public virtual void Clear()
        {
            m_mem = null;
        }

        public virtual object GetObject()
        {
            if (IsAlive)
            {
                return m_mem;
            }
            return m_mem = new MemB(m_sz);
        }

    }

}   // namespace melvania.lib.Gen
