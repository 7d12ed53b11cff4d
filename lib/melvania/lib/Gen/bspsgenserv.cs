/*
 * Runs a dataflow pipeline on several threads. Sync points are stages that read results from
 * source connectors and write input into result connectors; each connector is a fixed ring of
 * slots whose processing function runs on a worker. Every worker loops: under one static lock it
 * picks any connector with an unprocessed slot, or else any open sync point whose inputs have
 * results and whose outputs have space, and then runs that work outside the lock. Closing flows
 * downstream, and the run ends when all sync points are closed or the abort flag is set.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace melvania.lib.Gen {
    public class PSChain {

        public PSChain() {
            m_SPoints = new PSSyncPoint[0];
            m_Connectors = new PSConnector[0];
        }

        public void
        AddSPoint(PSSyncPoint _pt) {
            int N = m_SPoints.Length;
            // Each call copies into an array one element longer and swaps it in.
            PSSyncPoint[] ar = new PSSyncPoint[N + 1];
            for (int i = 0; i < N; ++i) ar[i] = m_SPoints[i];
            ar[N] = _pt;
            m_SPoints = ar;
        }

        public void
        AddConnector(PSConnector _pt) {
            int N = m_Connectors.Length;
            PSConnector[] ar = new PSConnector[N + 1];
            for (int i = 0; i < N; ++i) ar[i] = m_Connectors[i];
            ar[N] = _pt;
            m_Connectors = ar;
        }

        /// <summary>
        /// The lock is static, so scheduling choices for all chains in the process go through this
        /// single lock.
        /// </summary>
        internal static object m_lockObj = new object();

        private void
        Process(object _pr) {
            int pr = (int)_pr;
            for(;;) {
                // Abort is noticed only between work items; work already running is not
                // interrupted.
                if (m_AbortFlag) return;
                // choose next work
                int K = -1;
                lock(m_lockObj) {
                    int j = m_Connectors.Length;
                    // Connector work is preferred over stage work and is scanned from the last
                    // added; WantWork claims the item under the lock so that no other thread picks
                    // it.
                    while( (--j) >= 0 ) if ( m_Connectors[j].WantWork()) {
                            K = j;
                            break;
                        }
                }

                if ( K >= 0 ) {
                    m_Connectors[K].Work();
                    continue;
                }

                bool allClosed = true;
                lock(m_lockObj) {
                    int j = m_SPoints.Length;
                    while( (--j) >= 0 )
                        if( !m_SPoints[j].IsClosed() ) {
                            allClosed = false;
                            if( m_SPoints[j].WantWork() ) {
                                K = j;
                                break;
                            }
                        }
                }

                // If nothing can run now, the worker exits only when every sync point is closed;
                // otherwise it sleeps 100 ms and polls again.
                if( K < 0 ) {
                    // check if all jobs closed
                    if( allClosed ) return;
                }

                if ( K >= 0 ) {
                    // The worker index is passed to the stage; clearing its active flag afterwards
                    // lets the stage be scheduled again.
                    m_SPoints[K].Work(pr);
                    m_SPoints[K].ResetActive();
                } else
                    System.Threading.Thread.Sleep(100);
            }
        }

        public bool
        Work(int _NCNT) {
            System.Threading.Thread[] wr = new System.Threading.Thread[_NCNT];
            // Threads get indexes 1 to _NCNT-1 and the calling thread runs as index 0, so _NCNT
            // counts the caller and slot 0 of the array stays empty. With _NCNT=1, all work runs
            // on the caller.
            for (int i = 1; i < _NCNT; ++i) {
                wr[i] = new System.Threading.Thread(new ParameterizedThreadStart(Process));
                wr[i].Start(i);
            }
            Process((object)0);
            for (int i = 1; i < _NCNT; ++i) wr[i].Join();
            // After an abort, every stage gets Abort, and the method returns false.
            if (m_AbortFlag)
                foreach( PSSyncPoint _pt in m_SPoints ) _pt.Abort();
            return !m_AbortFlag;
        }

        public void
        SetAbortFlag() {
            m_AbortFlag = true;
        }
        private PSConnector[] m_Connectors;
        private PSSyncPoint[] m_SPoints;

        private bool m_AbortFlag;
    }


    
    public class PSConnector {
        public
        PSConnector(int _N,
                    Func<object,object,bool> _proc,
                    Func<object> _genSrc,
                    Func<object> _genRes) {
            m_N        = _N;
            // Both rings are filled once with objects from the factories and then reused; slots
            // are addressed by counter modulo _N.
            m_ArrSrc    = new object[_N];
            m_ArrRes   = new object[_N];
            for (int i = 0; i < _N; ++i ) {
                m_ArrSrc[i]  = _genSrc();
                m_ArrRes[i] = _genRes();
            }
            m_Proc = _proc;
            // m_p2 counts slots filled by the producer, m_p1 counts slots taken for processing,
            // and m_p0 counts results released by the consumer; they keep m_p0 <= m_p1 <= m_p2 <=
            // m_p0 + _N.
            m_p0 = m_p1 = m_p2 = 0;
            m_Closed = m_Closing = false;
        }

        public bool HaveSrcSpace() {
            // With _N=2 and nothing released, two SetSrc calls make this false until ReleaseResult
            // frees a slot.
            return (m_p2 < m_p0 + m_N) && !m_Closing;
        }

        public object GetSrcSpace() {
            return m_ArrSrc[m_p2 % m_N];
        }

        public void SetSrc() {
            m_p2 += 1;
        }

        public bool HaveResult() {
            if (m_Closed)
                return false;
            if (m_p0 < m_p1)
                return m_ArrRes[m_p0 % m_N] != null;
            return false;
        }
        public object
        GetResult() {
            return m_ArrRes[m_p0 % m_N];
        }
        public void
        ReleaseResult() {
            ++m_p0;
            // Once closing, the connector closes fully after the last produced result is released.
            if (m_Closing && (m_p0 == m_p2))
                CloseRes();
        }
        public bool
        IsClosed() {
            return m_Closed;
        }
        internal void CloseSrc() {
            m_Closing = true;
            // With nothing outstanding it closes at once; otherwise ReleaseResult finishes the
            // closing.
            if (m_p0 == m_p2) CloseRes();
        }

        internal void CloseRes() {
            m_Closing = m_Closed = true;
        }

        internal bool WantWork() {
            // m_AskWork marks an item as claimed between WantWork and Work, so only one thread
            // takes slot m_p1.
            if (m_AskWork || m_Closed || m_p1 == m_p2)
                return false;
            m_AskWork = true;
            return true;
        }

        internal void Work() {
            int K  = m_p1 % m_N;
            object _tmp = m_ArrRes[K];
            // The result object is taken out and the counters are advanced before the possibly
            // long call, so other threads can claim the next slot while this one runs.
            m_ArrRes[K] = null;
            ++m_p1;
            m_AskWork = false;
            m_Proc(m_ArrSrc[K], _tmp);
            m_ArrRes[K]   = _tmp;
        }

        private int    m_N;
        private object[]   m_ArrSrc;
        private object[]   m_ArrRes;
        private Func<object,object,bool> m_Proc;
        private int    m_p0;
        private int    m_p1;
        private int    m_p2;

        private bool   m_Closing;
        private bool   m_Closed;
        private bool   m_AskWork;
    }



    public abstract class PSSyncPoint {
        public
        abstract void  Work(int _prId);
        // close itself while not lose support
        public
        abstract void  Close();
        public void  CloseSP() {
            // Upstream connectors close at once and drop their unread results, while downstream
            // ones only stop taking input and close once drained.
            if( QSrc != null ) {
                foreach( PSConnector _pt in QSrc ) _pt.CloseRes();
            }
            if( QRes != null ) {
                foreach( PSConnector _pt in QRes ) _pt.CloseSrc();
            }
            m_Closed = true;
        }
        internal
        bool  WantWork() {
            // m_Active keeps a stage on one thread at a time until ResetActive is called.
            if( m_Active || m_Closed ) return false;
            if( !TestResults() ) return false;
            if( !TestSources() ) return false;
            m_Active = true;
            return true;
        }
        // true if we have space for writing
        // false if sync point closed or don't have space
        public virtual
        bool  TestResults() {
            bool closed = true;
            bool haveSP = true;
            // Closed outputs are ignored and only open ones must have room; when no open output
            // remains, the stage closes itself through Close.
            foreach( PSConnector _pt in QRes ) {
                if( !_pt.IsClosed() ) {
                    closed = false;
                    haveSP &= _pt.HaveSrcSpace();
                }
            }
            // all results closed
            if( closed ) {
                Close();
                return false;
            }
            return haveSP;
        }
        // true if all sources have result
        public virtual
        bool  TestSources() {
            bool closed = false;
            bool haveResult = true;
            // A stage with no source connectors passes this test.
            foreach( PSConnector _pt in QSrc ) {
                if( _pt.IsClosed() ) closed = true;
                haveResult &= _pt.HaveResult();
            }
            // Any closed source closes the stage, even if other sources still have results.
            if( closed ) {
                Close();
                return false;
            }
            return haveResult;
        }
        internal
        void  ResetActive() {
            m_Active = false;
        }
        public
        abstract void  Abort(); // break the main function, close all!!!!
        internal
        bool   IsClosed() {
            return m_Closed;
        }
        private bool m_Closed;
        private bool m_Active;
        protected
        PSSyncPoint() { }
        protected
        PSConnector[] QSrc,QRes;
    }
}
