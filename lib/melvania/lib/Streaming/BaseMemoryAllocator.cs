/*
 * Keeps a pool of reusable media samples for one pin. Commit pre-creates the configured number of
 * samples, and GetBuffer hands one out, creating extra ones when the pool runs dry. A sample's
 * Dispose comes back through NotifyFree, which returns it to the pool only while the pool is below
 * its size. Decommit destroys whatever is in the pool at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using melvania.lib.HWEnv;

namespace melvania.lib.Streaming
{
    public class BaseMemoryAllocator : IMemoryAllocator
    {
        private int m_MaxSamples;
        private Type m_Type;
        private Queue m_Pool = Queue.Synchronized(new Queue());
        private bool m_Commited;
        private IPin m_HostPin;

        /// <summary>
        /// Total number of samples created: set to the pool size on Commit and raised by one for
        /// each extra sample made in GetBuffer.
        /// </summary>
        public int m_samples;

        public BaseMemoryAllocator(int size, Type type, IPin _host)
        {
            m_MaxSamples = size;
            m_Type = type;
            m_HostPin = _host;
        }

        #region IMemoryAllocator Members
        public virtual bool Commit()
        {
            // Committing twice creates no extra samples.
            if (m_Commited) return true;

            if (m_MaxSamples > 0)
            {
                for (int i = 0; i < m_MaxSamples; i++)
                    m_Pool.Enqueue(CreateNewSample());
            }

            m_Commited = true;
            m_samples = m_MaxSamples;
            return true;
        }

        public virtual bool Decommit()
        {
            if (!m_Commited)
                return true;
            foreach (CMediaSample smp in m_Pool)
            {
                smp.Destroy();
            }
            m_Pool.Clear();
            
            m_Commited = false;
            return true;
        }

        public virtual CMediaSample GetBuffer()
        {
            CMediaSample smp = null;
            if (m_Commited)
            {
                if (m_Pool.Count > 0)
                    smp = m_Pool.Dequeue() as CMediaSample;
                // The pool is empty, so a new sample is made beyond the pool size. Example: with
                // size 4 and five buffers taken without any frees, the fifth is new and m_samples
                // becomes 5.
                if (smp == null)
                {
                    m_samples++;
                    try
                    {
                        smp = CreateNewSample();
                    }
                    catch (Exception e)
                    {
                        HWEnv.HWEnv.WriteErrorLine("Exception: Failed to allocate sample {0}", e);
                        HWEnv.HWEnv.WriteErrorLine("Samples Allocated {0}", this.m_MaxSamples);
                        HWEnv.HWEnv.WriteLine("Thread:{0} StackTrace: {1}",System.Threading.Thread.CurrentThread.Name,new System.Diagnostics.StackTrace());
                        
                        // Creation failures surface as OutOfMemoryException, which BaseFilter's
                        // thread loop treats as fatal and leaves.
                        throw new OutOfMemoryException("GetBufferFailed");
                    }
                }
                smp.Owner = this;
            }
             
            smp.IsInUse = true;
            return smp;
        }

        public void NotifyFree(CMediaSample smp)
        {
            smp.Owner = null;
            // Samples returned while the allocator is decommitted, or while the pool is full, are
            // dropped with no owner. In the example above, freeing all five refills the pool to 4
            // and drops the fifth.
            if ((m_Commited) && (m_Pool.Count < m_MaxSamples))
            {
                smp.IsInUse = false;
                smp.Owner = this;
                m_Pool.Enqueue(smp);
            }
        }
        #endregion

        protected virtual CMediaSample CreateNewSample()
        {    
            // Uses the type's parameterless constructor, public or not; sample types that need
            // constructor arguments, such as PacketSample, require an override.
            CMediaSample smp = m_Type.InvokeMember(null, System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.CreateInstance, null, null, null) as CMediaSample;
            return smp;
        }

        public int SampleCount
        {
            get { return m_MaxSamples; }
        }

        public bool Commited 
        {
            get { return m_Commited; }
        }
    }
}
