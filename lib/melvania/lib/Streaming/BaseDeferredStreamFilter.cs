/*
 * Runs ProcessSample through an asynchronous delegate call, so the filter's own Run loop keeps
 * polling its input queues while a sample is being processed. Each input pin owns one
 * DeferredCallInfo at the same index as in m_InPins, and that slot holds at most one outstanding
 * call. Run ends a pin's previous call before it dequeues the next sample and starts a new call
 * for it. OnBeforeReceiveSample caps each queue at MaxSamplesToStore and counts refused samples,
 * and PrintStatistics reports that count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace melvania.lib.Streaming
{
    /* Samples are processed asynchronously: ProcessSample() is invoked through a delegate,
     * with at most one pending call per input pin. A sample is released only when
     * ProcessSample() returns true. Samples arriving at a full queue are rejected.
     */

    public abstract class BaseDeferredStreamFilter : BaseFormattedStreamFilter
    {

        
        public int MaxSamplesToStore
        {
            get{ return m_MaxSamplesToStore;}
            set{ m_MaxSamplesToStore = value;}
        }
        /// <summary>
        /// The limit is checked in OnBeforeReceiveSample with a strict greater-than: with the
        /// default 20, a queue holding 20 still accepts a sample, so refusals start only once it
        /// holds 21.
        /// </summary>
        private int m_MaxSamplesToStore = 20;
        public int RejectedSamples = 0;
              
        /// <summary>
        /// Tracks the single asynchronous ProcessSample call of one input pin together with the
        /// sample it was given, so that sample can be released when the call is ended.
        /// </summary>
        class DeferredCallInfo
        {
            private BaseInputPin m_pin;
            private IAsyncResult m_result;
            private CMediaSample m_smp;
            private DeferredProcessSample m_dlgt;

            public bool IsCompleted 
            {
                get
                {
                    // No outstanding call counts as completed, which lets Run start the first call
                    // on this pin.
                    if (m_result == null) return true;
                    m_result.AsyncWaitHandle.WaitOne(1, true); // 1 ms, place for others to run
                    return m_result.IsCompleted;
                }
            }  
        
            public void BeginInvoke(CMediaSample smp)
            {
                m_smp = smp;
                m_result = m_dlgt.BeginInvoke(m_pin.Name, smp, null, null);
            }

            public void EndInvoke()
            {
                
                // The fields are cleared before the delegate's EndInvoke, so the slot reads as
                // idle even if EndInvoke rethrows an exception raised inside ProcessSample; that
                // exception then reaches the catch in Run, which stops the filter thread.
                if (m_result != null)
                {
                    IAsyncResult res = m_result;
                    CMediaSample sample_copy = m_smp;
                    m_result = null;
                    m_smp = null;
                    if (m_dlgt.EndInvoke(res) == true)
                    // release only processed samples
                        sample_copy.Dispose();

                }
            }
            public DeferredCallInfo(BaseDeferredStreamFilter parent, BaseInputPin pin)
            {
                m_pin = pin;
                m_result = null;
                m_dlgt = new DeferredProcessSample(parent.ProcessSample);
            }
        }

        DeferredCallInfo[] m_CallInfo;
        public BaseDeferredStreamFilter(string name, IFilterChain _chain)
            : base(name, _chain)
        {
            // Slots are indexed like m_InPins, and Run looks up m_CallInfo[i] with the same i as
            // the pin, so both arrays must keep the same order.
            m_CallInfo = new DeferredCallInfo[m_InPins.Length];
            for (int i = 0; i < m_CallInfo.Length; i++)
            {
                m_CallInfo[i] = new DeferredCallInfo(this, m_InPins[i]);
            }
        }

        public override bool OnBeforeReceiveSample(string pinname, CMediaSample smp)
        {
            int nPins = m_InPins.Length;
            for (int i = 0; i < nPins; i++)
            {
                if (m_InPins[i].Name == pinname)
                {
                    BaseInputQueuePin pin = m_InPins[i] as BaseInputQueuePin;
                    if (pin != null)
                    {
                        // Only queue pins are limited; returning false passes the refusal back
                        // through the pin's BeforeReceive.
                        if (pin.Samples.Count > m_MaxSamplesToStore)
                        {
                            RejectedSamples++;
                            return false;
                        }
                    }
                    break;
                }
            }
            // Pins without a queue, and pins under the limit, defer to the base class decision.
            return base.OnBeforeReceiveSample(pinname, smp);
        }

        /// <summary>
        /// Handles at most one pin per pass: the first pin that has queued samples and whose
        /// previous call has finished gets its next sample started. Run then returns true, so
        /// BaseFilter's thread loop calls it again; returning false ends that loop.
        /// </summary>
        public override bool Run()
        {
            try
            {
                int nPins = m_InPins.Length;
                bool pending = false;
                
                for (int i = 0; i < nPins; i++)
                {
                    BaseInputQueuePin pin = m_InPins[i] as BaseInputQueuePin;
                    if (pin != null)
                    {
                        Queue samples = pin.Samples;
                        CMediaSample smp = null;
                        int n = samples.Count;
                        if (n > 0)
                        {
                            // Polling IsCompleted waits up to 1 ms per busy pin, which paces the
                            // loop while calls are running.
                            if (m_CallInfo[i].IsCompleted)
                            {
                                // Ending the previous call first disposes its sample if
                                // ProcessSample returned true, and it keeps each pin to one call
                                // at a time.
                                m_CallInfo[i].EndInvoke();

                                smp = samples.Dequeue() as CMediaSample;
                                if (smp != null)
                                {
                                    // The end-of-stream marker is handled only after this pin's
                                    // previous call has ended; when ProcessEndOfStream returns
                                    // true, Run returns false and the filter thread stops.
                                    if (smp is EndOfStreamSample)
                                        return !ProcessEndOfStream(pin.Name);
                                    m_CallInfo[i].BeginInvoke(smp);
                                }
                                return true;
                            }
                            // Samples are waiting but this pin's call is still running, so the
                            // remaining pins are checked.
                            pending = true;
                        }
                    }
                }
               
                // While work is in flight, Run returns at once instead of blocking, so completed
                // calls are noticed promptly.
                if (pending)
                    return true;
                // Nothing is queued, so Run sleeps until a pin signals m_Ready or one second
                // passes; the result is ignored because the next pass rechecks the queues anyway.
                bool ret = m_Ready.WaitOne(1000, false);
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including one rethrown by EndInvoke, is logged, and returning
                // false stops the filter thread.
                WriteToLog("Error in BaseStreamFilter:" + e.Message);
                WriteToLog(e.StackTrace);
                return false;
            }
        }

        public override void PrintStatistics(TextWriter _log)
        {
 	         base.PrintStatistics(_log);
             _log.WriteLine("Deferred Processing: {0} Samples rejected", RejectedSamples);
        }
    }
}
