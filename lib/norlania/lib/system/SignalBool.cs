/*
 * Wraps a named manual-reset event as a boolean flag that stays set until it is cleared
 * explicitly. An instance creates or opens the event by name and owns its handle until Dispose.
 * The static GetState and SetState open an existing event by name for a single read or write and
 * close it again.
 */
using System;
using System.Threading;
using System.Reflection;

namespace norlania.lib.system {
    public class SignalBool : IDisposable {
        private static readonly norlania.lib.log.IBSILog m_log = norlania.lib.log.NORLANIALog.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        EventWaitHandle signalEvent;

        public SignalBool(string _name, bool _state) {
            // If an event with this name already exists, the handle refers to it and _state does
            // not change its current state.
            signalEvent = new EventWaitHandle(_state, EventResetMode.ManualReset, _name);
        }

        public bool State {
            get {
                try {
                    // A zero timeout only tests the event, so the getter never blocks; any
                    // exception is reported as false.
                    if (signalEvent.WaitOne(0))
                        return true;
                    return false;
                }
                catch (Exception /*e*/) {
                    return false;
                }
            }
            set {
                try {
                    // Failures while setting or clearing are swallowed, so the caller gets no sign
                    // that the write did not happen.
                    if (value)
                        signalEvent.Set();
                    else
                        signalEvent.Reset();
                }
                catch (Exception /*e*/) {
                }
            }
        }

        public static bool GetState(string _name) {
            try {
                // A name with no existing event lands in the catch and counts as false; this
                // method never creates the event.
                EventWaitHandle sig = EventWaitHandle.OpenExisting(_name);
                if (sig.WaitOne(0)) {
                    sig.Close();
                    return true;
                }

                sig.Close();
                return false;
            }
            catch (WaitHandleCannotBeOpenedException /*e*/) {
                return false;
            } catch (Exception /*e*/) {
                return false;
            }

        }

        public static void SetState(string _name, bool _state) {
            try {
                // If no event with this name exists, OpenExisting throws and the catch ignores it,
                // so the call does nothing.
                EventWaitHandle sig = EventWaitHandle.OpenExisting(_name);
                if (_state)
                    sig.Set();
                else
                    sig.Reset();
                sig.Close();
            } catch (Exception /*e*/) {
            }
        }

        public void Dispose() {
            if( signalEvent != null )
                signalEvent.Close();
        }
    }
} // --- end namespace
