using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace melvania.lib.Streaming
{
    /* Filter processing samples taken from the queues of its input pins */
    public abstract class BaseStreamFilter : BaseChainedFilter
    {
                      
        /// <summary>
        /// How long Run waits, in milliseconds, for a new sample before calling OnEmptyQueue.
        /// </summary>
        protected const int StreamTimeout = 30000;

        /* called to process sample */
        protected abstract bool ProcessSample(string name, CMediaSample smp);
        /* signalled when a sample or end of stream arrives on incoming pins */
        protected AutoResetEvent m_Ready = new AutoResetEvent(false);
                              
              
        public BaseStreamFilter(string name, IFilterChain _chain) 
            : base(name, _chain)
        {
            
        }

        public override bool OnAfterReceiveSample(string pinname, CMediaSample smp)
        {
            m_Ready.Set();
         
            return true;
        }
        public override bool OnReceiveEndOfStream(string pinname)
        {
            m_Ready.Set();
            return true;
        }

        #region private members

        protected virtual bool ProcessEndOfStream(string name)
        {
            // propagate end of stream to all out pins
            if (m_OutPins != null)
                for (int i = 0; i < m_OutPins.Length; i++)
                    if (m_OutPins[i].ConnectedTo != null)
                        m_OutPins[i].DeliverEndOfStream();
            return true;
        }
        #endregion
        /// <summary>
        /// End of stream is pushed into every connected input, so this filter drains and stops. It
        /// then waits for its own thread to finish.
        /// </summary>
        protected override void OnOuterError(BaseFilter errorsrc)
        {
            /* Safe stop here*/
            try
            {
                int k = m_InPins != null ? m_InPins.Length : 0;
                for (int i = 0; i < k; i++)
                {
                    if (m_InPins[i].ConnectedTo != null)
                        m_InPins[i].EndOfStream();
                }
                // To be sure output filters are down
                SyncWaitStop();
            }
            finally
            {
                base.OnOuterError(errorsrc);
            }
        }

        /* called when waiting for incoming samples times out */
        public virtual void OnEmptyQueue()
        {
            // The text says 10 sec, while the wait that triggers it is StreamTimeout.
            WriteToLog(String.Format("10 sec. timeout: {0}", GetType().FullName));
        }

        /* This function is the main one for majority streaming filters.
         * It waits for all input pins having samples in queue.
         * If so it takes them and calls ProcessSample() 
         */

        public override bool Run()
        {
            try
            {
                int nPins = m_InPins.Length;

                for (int i = 0; i < nPins; i++)
                {
                    BaseInputQueuePin pin = m_InPins[i] as BaseInputQueuePin;
                    if (pin != null)
                    {
                        Queue samples = pin.Samples;
                        CMediaSample smp = null;
                        if (samples.Count > 0)
                        {
                            smp = samples.Dequeue() as CMediaSample;
                            if (smp != null)
                            {
                                // End of stream ends the thread when ProcessEndOfStream returns
                                // true, since Run then returns false.
                                if (smp is EndOfStreamSample)
                                    return !ProcessEndOfStream(pin.Name);
                                // A sample is returned to its pool only if ProcessSample returns
                                // true. On false, ownership stays with ProcessSample.
                                if (ProcessSample(pin.Name, smp))
                                {
                                    /* release processed samples only */
                                    smp.Dispose();
                                }
                            }
                            return true;
                        }
                    }
                }

                bool ret = m_Ready.WaitOne(StreamTimeout, false);
                if (!ret)
                    OnEmptyQueue();

                return true;
            }
            catch (Exception e)
            {
                HWEnv.HWEnv.WriteErrorLine("Error in BaseStreamFilter.Run:{0}: {1}",this.GetType(),e.Message);
                WriteToLog(e.StackTrace);
                if(m_Log!=null)
                    PrintStatistics(m_Log);
                return false;
            }
        }

        /// <summary>
        /// For each output pin, a DeclarePinLink naming it adds an extra queued input pin that is
        /// linked to that output.
        /// </summary>
        protected override void OnAfterCreatePin(IPin pin, ArrayList inpins, ArrayList outpins)
        {
            /* attached output pin could have optional link to extra input pin  */
            BaseOutputPin outpin = pin as BaseOutputPin;
            if (outpin != null)
            {
                Type thistype = GetType();

                foreach (Attribute attr in thistype.GetCustomAttributes(true))
                {
                    DeclarePinLink linkA = attr as DeclarePinLink;
                    if (linkA != null)
                    {
                        if (linkA.Link == outpin.Name)
                        {
                            IPin ipin = new BaseInputQueueLinkedPin(this, linkA.Name, outpin as BaseOutputPin,0);
                            inpins.Add(ipin);
                        }
                    }
                }
            }
        }
    }
}
