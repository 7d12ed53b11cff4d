/*
 * Heartbeat signal shared by name. The owner creates a named manual-reset event, and a background
 * thread sets it once every period milliseconds for as long as continueEvent is signalled. Any
 * process can call IsAlive with the same name: it consumes the heartbeat by resetting the event,
 * so the next call reports alive only if the owner has set it again since. Pause and Continue gate
 * the heartbeat thread; Dispose ends it.
 */
using System;
using System.Threading;
using System.Reflection;

namespace norlania.lib.system {
    public class WatchDog : IDisposable, IWatchDogControl {
        private static readonly norlania.lib.log.IBSILog m_log = norlania.lib.log.NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Public shared slot for a watchdog instance.
        /// </summary>
        public static WatchDog Default = null;

        Thread watchDogAutoUpdate;
        EventWaitHandle watchDogEvent;
        EventWaitHandle continueEvent;
        int period;

        public WatchDog(string _name, int _period) {
            try {
                // The event starts signalled, so the first IsAlive check after creation reports
                // alive.
                watchDogEvent = new EventWaitHandle(true, EventResetMode.ManualReset, _name);
                // continueEvent starts signalled, so the heartbeat thread runs at once.
                continueEvent = new EventWaitHandle(true, EventResetMode.ManualReset);

                period = _period;
                watchDogAutoUpdate = new Thread(_UpdateStatus);
                watchDogAutoUpdate.IsBackground = true;
                watchDogAutoUpdate.Start();

                m_log.Info("WatchDog started: "+_name);
            }
            catch (Exception e) {
                m_log.Error("Can not start WatchDog: " + e.Message, e);
            }
        }

        public void Stop() {
            
        }
        
        public void Start() {
           
        }

        // mark our watchdog as active
        public void MarkActive() {
            watchDogEvent.Set();
        }

        public void Pause() {
            // The heartbeat thread blocks at its next wait on continueEvent; after a checker
            // consumes the last heartbeat, IsAlive starts to report false.
            continueEvent.Reset();
        }

        public void Continue() {
            continueEvent.Set();
        }

        public bool IsPaused() {
            // Paused means continueEvent is not signalled; the zero timeout keeps this check from
            // blocking.
            return !continueEvent.WaitOne(0);
        }

        #region static helper to check our state

        // check if some watchdog is alive
        public static bool IsAlive(string _name) {
            try {
                EventWaitHandle signal = EventWaitHandle.OpenExisting(_name);

                // A checker must poll less often than the owner's period, or it may read false
                // between beats; e.g. with a 1000 ms period, checks every 5000 ms always find the
                // event set while the owner runs.
                if (signal.WaitOne(0)) {
                    // flag is signalled, the watchdog marked itself active; reset it for the next check
                    signal.Reset();
                    signal.Close();

                    return true;
                }

                // flag not signalled since the last check, the watchdog is not active
                signal.Close();
                return false;
            }
            catch (WaitHandleCannotBeOpenedException /*e*/) {
                // our watchdog not avaiable, so we considering it alive
                return true;
            }
            catch (Exception e) {
                // Any other error is logged, and the method falls through to return true as well.
                m_log.Error("WatchDog: " + e.Message, e);
            }

            // this should never happened
            return true;
        }

        // check if watchdog are well defined
        public static bool IsAvailable(string _name) {
            try {
                EventWaitHandle signal = EventWaitHandle.OpenExisting(_name);

                // True means only that an event with this name can be opened; it says nothing
                // about whether it is currently set.
                signal.Close();
                return true;
            }
            catch (Exception /*e*/) {
                return false;
            }
        }

        #endregion

        #region IDisposable implementation

        public void Dispose() {
            try {
                watchDogEvent.Close();
                // Setting the field to null also ends the heartbeat loop at its next test of
                // watchDogEvent.
                watchDogEvent = null;
                watchDogAutoUpdate.Abort();
            } catch (Exception e) {
                // If the constructor failed, these fields may be null and the resulting exception
                // is only logged here.
                m_log.Error("WatchDog dispose: " + e.Message);
            }
        }

        #endregion

        #region internal threaded function

        private void _UpdateStatus() {
            try {
                // Any exception, including the abort from Dispose or use of the closed event, is
                // logged at Info level and ends the thread.
                while (watchDogEvent != null)
                {
                  continueEvent.WaitOne();
                  MarkActive();
                  Thread.Sleep(period);
                }
            } catch (Exception e) {
                m_log.Info("WatchDog exit: " + e.Message);
            }
        }

        #endregion
    }
} // end namespace
