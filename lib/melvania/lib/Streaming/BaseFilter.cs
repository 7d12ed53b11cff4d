using System;
using System.Collections;
using System.Threading;
using melvania.lib.HWEnv;
using System.IO;

namespace melvania.lib.Streaming
{
    /* generic filter implementation using IPin as a queue interface and a thread here to manage queues */
    public abstract class BaseFilter : IFilter
    {

        protected StreamWriter m_Log;

        public StreamWriter Log
        {
            get { return m_Log; }
        }

        public abstract void OnInPinAfterReceiveConnection(IPin _in);

        public abstract bool Run();

        #region IFilter Members

        public Hashtable OutPins /* output pins must implement IPin, able to consume MediaSamples() */
        {
            get
            {
                Hashtable pins = new Hashtable();
                if (m_OutPins != null)
                    for (int i = 0; i < m_OutPins.Length; i++)
                        pins[m_OutPins[i].Name] = m_OutPins[i];

                return pins;
            }
        }
        public Hashtable InPins /* input pins must inherit from BaseQuePin */
        {
            get
            {
                Hashtable pins = new Hashtable();
                if (m_InPins != null)
                    for (int i = 0; i < m_InPins.Length; i++)
                        pins[m_InPins[i].Name] = m_InPins[i];

                return pins;
            }
        }

        #endregion


        /* will write output pins */
        protected BaseOutputPin[] m_OutPins;
        /* will read input pins */
        protected BaseInputPin[] m_InPins;

        /* processing thread handle */
        protected System.Threading.Thread m_Thread;

        /* stopping trigger: 0 means trigger is off */
        protected int m_stop = 1;

        private ManualResetEventSlim m_Cancel = null;

        /// <summary>
        /// Pins are built from DeclarePinAttr attributes on the concrete type, so a derived class
        /// declares its pins rather than creating them in code.
        /// </summary>
        public BaseFilter(ManualResetEventSlim _Cancel)
        {

            m_Cancel = _Cancel;

            ArrayList lOutPins = new ArrayList();
            ArrayList lInPins = new ArrayList();

            Type thistype = GetType();

            /* First collects all links tagged with DeclarePin attributes */
            foreach (Attribute attr in thistype.GetCustomAttributes(true))
            {
                DeclarePinAttr pinA = attr as DeclarePinAttr;
                if (pinA != null)
                {
                    IPin pin = pinA.Instance(this);
                    if (pin != null)
                    {
                        if (pin.Dir == PinDir.Output)
                            lOutPins.Add(pin as BaseOutputPin);
                        else
                            lInPins.Add(pin as BaseInputPin);
                        /* derived classes can create pins explicitly
                           from the attached pins
                         */
                        OnAfterCreatePin(pin, lInPins, lOutPins);
                    }
                }
            }

            // An empty pin list is stored as null, not as an empty array. Code that reads m_InPins
            // or m_OutPins must check for null.
            if (lOutPins.Count > 0)
                m_OutPins = lOutPins.ToArray(typeof(BaseOutputPin)) as BaseOutputPin[];
            else
                m_OutPins = null;

            if (lInPins.Count > 0) 
                m_InPins = lInPins.ToArray(typeof(BaseInputPin)) as BaseInputPin[];
            else
                m_InPins = null;
        }

        virtual public void PrintStatistics(TextWriter _log)
        {
        }

        /* could be redefined in derived class */
        protected virtual void OnAfterCreatePin(IPin pin, ArrayList inpins, ArrayList outpins)
        {
        }

        #region IFilter members
        

        public int Stopped
        {
            get { return m_stop; }
        }

        public ManualResetEventSlim StopEvent 
        {
            get {return m_Cancel;}
            set {m_Cancel = value;}
        } 
        #endregion

        /// <summary>
        /// The loop runs Run until it returns false. An exception is reported to the whole graph;
        /// the thread keeps running unless it is out of memory or an InvalidHandleException.
        /// </summary>
        private void ThreadProc()
        {
             bool ret = true;
             while (true)
            {
                try
                {
                    /*main processing loop */
                    ret = Run() ;
                    if (!ret)
                    {
                        /* here we are if we need exit processing loop and quit thread */
                        break;
                    }
                }
                catch (Exception e)
                {
                    ProcessError(e);
                    if (e is OutOfMemoryException || e is InvalidHandleException)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>This function collects all filters connected to current (head) one
        /// </summary>
        public void CollectGraph(BaseFilter head, Hashtable graph)
        {
            graph.Add(head, 0);
            if (head.m_InPins != null)
            {
                for (int i = 0; i < head.m_InPins.Length; i++)
                {
                    if (head.m_InPins[i].ConnectedTo != null)
                    {
                        BaseFilter nextFilter = head.m_InPins[i].ConnectedTo.Host as BaseFilter;
                        if (nextFilter != null && !graph.Contains(nextFilter))
                        {
                            CollectGraph(nextFilter, graph);
                        }
                    }
                }
            }
            if (head.m_OutPins != null)
            {
                for (int i = 0; i < head.m_OutPins.Length; i++)
                {
                    if (head.m_OutPins[i].ConnectedTo != null)
                    {
                        BaseFilter nextFilter = head.m_OutPins[i].ConnectedTo.Host as BaseFilter;
                        if (nextFilter != null && !graph.Contains(nextFilter))
                        {
                            CollectGraph(nextFilter, graph);
                        }
                    }

                }
            }
           
        }

        /// <summary>
        /// Connected filters are told first, through OnOuterError, and then this filter's own
        /// handler runs. The result of that handler is returned.
        /// </summary>
        protected bool ProcessError(Exception e)
        {
            Hashtable graph = new Hashtable();
            CollectGraph(this, graph); // collects all related filters
            // This cycle notifies all filters unless host fileter
            foreach( BaseFilter next in graph.Keys )
            {
                if (next != this)
                    next.OnOuterError(this);
            }
            return OnInnerError(e);
        }

        protected virtual bool OnInnerError(Exception e)
        {
            if(e!=null)
            {
                WriteToLog("{0}", e.Message);
                WriteToLog("{0}", e.StackTrace);
            }
            else
                WriteToLog("Unknown error!!!");

            return false;
        }

        protected virtual void OnOuterError(BaseFilter errorsrc)
        {
        }

        protected void WriteToLog(string fmt, params object[] arg)
        {
            if (m_Log != null)
                m_Log.WriteLine(fmt, arg);
            else
                HWEnv.HWEnv.WriteLine(fmt, arg);
        }
        #region Control routines

        /* Called to start the filter
        returns FALSE if the filter
        is already running 
         */
        public bool _Start()
        {
            // m_stop is reset even when the thread already exists, so calling _Start on a running
            // filter clears a pending stop.
            m_stop = 0;
            if (m_Thread != null)
                return false;

            /* enter processing loop to transform data */

            if (m_OutPins!=null) 
                for (int i=0; i<m_OutPins.Length;i++) m_OutPins[i].Active();

            ThreadStart thr = new ThreadStart(this.ThreadProc);
            m_Thread = new System.Threading.Thread(thr);
            m_Thread.Name = GetType().Name;

            m_Thread.Start();

           
            return true;
        }
        public virtual void Start()
        {
        }
        public virtual void Stop()
        {
        }

        /* Stops filter
         */
        public bool _Stop()
        {
            System.Threading.Interlocked.Increment(ref m_stop);

            if (m_Thread != null)
            {
                // Waits up to 5 s for the thread and aborts it if it is still alive. The output
                // pools are decommitted only after the thread is gone.
                if (m_Thread.IsAlive && !m_Thread.Join(5000))
                {
                    if (m_Thread.IsAlive)
                    {
                        HWEnv.HWEnv.WriteLine("Failed to wait for join Thread {0}; Aborting ",
                            m_Thread.Name);
                        m_Thread.Abort();
                    }
                }
                m_Thread = null;

                if (m_OutPins != null)
                    for (int i = 0; i < m_OutPins.Length; i++) m_OutPins[i].Inactive();
            }
            
            return true;
        }

        /* starts processing
         * this method is fully synchronous and blocks up to the end of filter Run
         */
        public virtual bool StartSync()
        {
            _Start();
            SyncWaitStop();
            return true;
        }

        /* SyncWaitStop() - is to be called only AFTER stop event is set 
         */
        public virtual void SyncWaitStop()
        {
            // The countdown only advances once StopEvent is set. After three 5 s waits past that
            // point, the thread is aborted; the message's 10 sec does not match this.
            int toomuch = 2;
            try
            {
                if (m_Thread != null)
                {
                    /* we have to be patient here */
                    while (!m_Thread.Join(5000))
                    {
                        if (toomuch < 0)
                        {
                            string msg = 
                                String.Format(
                                "Filter {0} is not responding to StopEvent for {1} sec. Aborting the filter",
                                m_Thread.Name,
                                10
                                );
                                HWEnv.HWEnv.WriteErrorLine(msg);
                                m_Thread.Abort();
                        }
                          
                        if(StopEvent.IsSet)
                            toomuch--;
                    }
                }
            }
            catch(Exception e)
            {
                HWEnv.HWEnv.WriteLine(" Exception in thread {0} SyncWaitStop {1}",this.GetType(), e);
            }
        }
        #endregion

        /* This callback is used only when pin has it's own queue managemnet */
        public virtual bool OnBeforeReceiveSample(string pinname, CMediaSample smp)
        {
            return true;
        }

        /* This function is a callback, invoked by IPin object of current filter
         * just after pin has received a sample and pushed it in the queue.
         * derived classes could check number/load of the queues and always use proper
         * queue of the incoming samples
         * return TRUE only if sample is successfuly written somewhere in the processing graph
         */
        public virtual bool OnAfterReceiveSample(string pinname, CMediaSample smp)
        {
            return true;
        }

        /* redefine, if user wants flow control by reacting to unregistred End of Stream sample */
        public virtual bool OnReceiveEndOfStream(string pinname)
        {
            return true;
        }
    }
}
