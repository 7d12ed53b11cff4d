/*
 * Runs a callback on one reusable worker thread and waits only a fixed number of milliseconds for
 * it to finish. Run hands the argument to the worker through m_callobj, wakes it with m_go, then
 * waits on m_ready. If the callback overruns, the worker is aborted and the fail action runs. The
 * next Run starts a new worker.
 */
using System;
using System.Threading;

namespace norlania.lib.system {
	public class TimedFunction
	{
	    private Action<object> m_func;
		private int m_time;
		private object m_callobj;
        private Thread m_thread;
        private AutoResetEvent m_go = new AutoResetEvent(false);
        private AutoResetEvent m_ready = new AutoResetEvent(false);
        private bool m_close;
        private bool m_res;

        Action<Exception> m_printexp;
        Action m_fail;

        public TimedFunction(Action<object> _func, int _time, Action<Exception> _printexp, Action _fail) {
            m_time = _time;
            m_func = _func;

            m_fail = _fail;
            m_printexp = _printexp;
        }

        public bool Run(object _obj, string _name) {
			// The lock lets only one call at a time use the shared argument, result and events.
			lock (this) {
				if (m_thread == null) {
					m_thread = new Thread(RunFunc);
					m_thread.Name = _name;
					m_thread.IsBackground = true;
					m_thread.Start();
				}

				m_callobj = _obj;
                m_go.Set();

				// m_time is the timeout in milliseconds, and SetTime can change it between calls.
				bool nodelay = m_ready.WaitOne(m_time);
				m_ready.Reset();
				m_callobj = null;

				if (nodelay) {
				    // True only when the callback returned without throwing, because the worker
				    // sets m_res to true only after the call.
				    return m_res;
				}

			    m_thread.Abort();
			    // The thread is dropped so the next Run starts a fresh worker.
			    m_thread = null;

                m_fail.Invoke();

				return false;
			}
		}

        public void SetTime(int _time) {
            m_time = _time;
        }

		public void Close() {
			lock(this) {
				if (m_thread != null) {
					m_close = true;
					m_go.Set();
                    // The worker gets one second to leave its loop after seeing m_close before it
                    // is aborted.
                    bool joined = m_thread.Join(1000);

					if ( !joined )
						m_thread.Abort();

					m_thread = null;
				}
			}
		}

		~TimedFunction() {
			Close();
		}

		//--- internal threaded function
		private void RunFunc() {
			while (true) {
				m_go.WaitOne(); //--wait until ready flag set
				if (m_close) {
					break;
				}

				try {
				    m_res = false;
					m_func.Invoke(m_callobj);
				    m_res = true;
				}
				catch (ThreadAbortException e) {
					m_printexp(e);
					// An abort is still reported through m_printexp and then rethrown, which ends
					// the worker loop.
					throw;
				}
				catch (Exception e) {
					m_printexp(e);
				}

				m_ready.Set();
			}
		}
	}
}
