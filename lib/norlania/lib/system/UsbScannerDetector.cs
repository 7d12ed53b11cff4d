/*
 * Tracks whether a matching USB scanner is plugged in, using WMI. One shared instance is created
 * on the first OnConnect, OnDisconnect or IsConnected call. Its constructor starts two watchers
 * for USB controller device creation and deletion. On each such event the Win32_PnpEntity query
 * runs again, and the subscribed delegates fire only when the connected state actually flips.
 * Close stops the watchers and discards the instance.
 */
using System;
using System.Management;
using System.Reflection;

namespace norlania.lib.system {
    public class UsbScannerDetector {
        public delegate void Connect();

        private static readonly norlania.lib.log.IBSILog m_log = norlania.lib.log.NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Connect routineConnect;
        private Connect routineDisconnect;

        /// <summary>
        /// Shared instance for all static methods; it stays null until the first subscription or
        /// state request, and again after Close.
        /// </summary>
        private static UsbScannerDetector Default;
        private ManagementEventWatcher winsert,
                                        wdelete;

        /// <summary>
        /// Cached connection state; it changes only in RegisterHandlers and in the two event
        /// handlers.
        /// </summary>
        private bool m_connected;

        /// <summary>
        /// Runs a fresh query each time it is read. A match needs a device id containing USB and a
        /// caption containing the fixed name in the query. A failed query is logged and reads as
        /// not connected.
        /// </summary>
        private bool Connected {
            get {
                try {
                    var scope = new ManagementScope("\\root\\cimv2");
                    var query = new ObjectQuery(@"select * from Win32_PnpEntity where deviceid like ""%USB%"" and caption like ""%Torsara%""");

                    var moSearcher = new ManagementObjectSearcher(scope, query);
                    var colQueryCollection = moSearcher.Get();

                    return colQueryCollection.Count > 0;
                } catch (Exception e) {
                    m_log.Error(e.Message, e);
                    return false;
                }
            }
        }

        // subscribe to plug-in event
        public static void OnConnect( Connect r ) {
            if (Default == null)
                Default = new UsbScannerDetector();

            // Subscribing through here creates the shared instance, and with it the watchers, on
            // first use.
            Default.routineConnect += r;
        }

        public static void OnConnectRemove(Connect r) {
            if (Default == null)
                return;

            try {
                // Removing a delegate that was never added leaves the list unchanged.
                Default.routineConnect -= r;
            } catch (Exception e) {
                m_log.Error(e.Message, e);
            }
        }

        // subscribe to plug-in event
        public static void OnDisconnect( Connect r ) {
            if (Default == null)
                Default = new UsbScannerDetector();

            Default.routineDisconnect += r;
        }

        public static void OnDisconnectRemove(Connect r) {
            if (Default == null)
                return;

            try {
                Default.routineDisconnect -= r;
            }
            catch (Exception e) {
                m_log.Error(e.Message, e);
            }
        }

        // close the usb monitor
        public static void Close( ) {
            if (Default == null)
                return;

            Default.Stop();                
            // After this, a new subscription builds a fresh instance, and delegates added to the
            // old one are not carried over.
            Default = null;
        }

        // get usb scanner connection state, subscribe first!
        public static bool IsConnected( ) {
            if (Default == null)
                Default = new UsbScannerDetector();

            // Returns the cached flag rather than querying, so it reflects the last creation or
            // deletion event seen, or the check made at start-up.
            return Default.m_connected;
        }

        #region constructor
        private UsbScannerDetector() {
            RegisterHandlers();
        }
        #endregion

        #region management windows
        private void RegisterHandlers() {
            ManagementScope m_scope = new ManagementScope("root\\CIMV2");
            // Privileges are enabled on the scope before the watchers are created with it.
            m_scope.Options.EnablePrivileges = true;

            try {
                //Register for device event. Refer http://msdn.microsoft.com/en-us/library/aa394124(VS.85).aspx
                WqlEventQuery q = new WqlEventQuery();
                q.EventClassName = "__InstanceDeletionEvent";

                // WMI polls for these events every 3 seconds, so a plug or unplug can be noticed
                // up to that much later.
                q.WithinInterval = new TimeSpan(0, 0, 3);
                // The condition matches any USB controller device, not only the scanner, so the
                // handlers filter by querying again.
                q.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                wdelete = new ManagementEventWatcher(m_scope, q);
                wdelete.EventArrived += USBRemoved;
                // start listening for events
                wdelete.Start();

                q = new WqlEventQuery();
                q.EventClassName = "__InstanceCreationEvent";
                q.WithinInterval = new TimeSpan(0, 0, 3);
                q.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                winsert = new ManagementEventWatcher(m_scope, q);
                winsert.EventArrived += USBAdded;
                // start listening for events
                winsert.Start();
                // The initial state is read only after both watchers are running.
                m_connected = Connected;
            }
            catch (Exception e) {
                m_log.Error(e.Message, e);

                // If any step failed, whichever watchers were already created are stopped and
                // m_connected stays false.
                if (winsert != null)
                    winsert.Stop();
                if (wdelete != null)
                    wdelete.Stop();
            }
        }

        private void USBAdded(object sender, EventArgs e) {
            // Already connected: another device arriving cannot change that, so the query is
            // skipped.
            if (m_connected)
                return;
            m_connected = Connected;

            // if connected and routine are available - call it
            if (m_connected && routineConnect != null)
                routineConnect();
        }

        private void USBRemoved(object sender, EventArgs e) {
            // Already disconnected: a removal cannot change that, so the query is skipped.
            if (!m_connected)
                return;
            m_connected = Connected;

            // if the scanner are disconnected and routine are available - call it
            if (!m_connected && routineDisconnect != null)
                routineDisconnect();
        }

        // stop management
        private void Stop() {
            try {
                if (winsert != null)
                    winsert.Stop();

                if (wdelete != null)
                    wdelete.Stop();
            }
            catch (Exception /*e*/) {
            }
        }
        #endregion
    }
}
