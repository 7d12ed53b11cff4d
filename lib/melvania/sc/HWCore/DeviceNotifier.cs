/*
 * Tracks USB device arrivals and removals through WMI and passes each one to the registered
 * INotifiable objects, which decide whether it concerns them. Start calls OnNotificationStart on
 * each object and reads every currently connected USB controller association. It offers each
 * device's class GUID and DeviceID to every object through OnConnect, then starts two watchers
 * that poll for later creations and deletions. Whenever an object accepts a device,
 * OnDeviceChanged is raised. InternalStop detaches the watchers and calls OnNotificationStop on
 * each object; Stop, Dispose, the finalizer and the arrival error paths share it.
 */
namespace melvania.sc.HWCore {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Management;
    using System.IO;

    using melvania.lib.HWEnv;

    /// <summary>
    /// Raised once per registered object that accepts an event: connected is true for an arrival or
    /// the initial scan, false for a removal.
    /// </summary>
    public delegate void DeviceStateChanged( INotifiable dev, bool connected );

    /// The DeviceNotifier class provides the application with Notification
    /// of arrivals and removals of USB devices. This implementation
    /// uses Windows Management Instrumentation (WMI) to listen for creation and
    /// deletion of Win32_USBControllerDevice instances.
    /// WMI provides notifications when **ANY** device is connected and disconnected from
    /// the system. Each notification is passed to the registered devices, which
    /// decide themselves whether the device is of interest.
    public sealed class DeviceNotifier {

        /// <summary>
        /// Only the arrival handler checks this flag; the initial scan in Start and the removal
        /// handler raise OnDeviceChanged regardless of it.
        /// </summary>
        public static bool EnableOnDeviceChanged = true;
        private static bool noDriver=false;

        /// <summary>
        /// Restricts both event queries to controller-to-device association instances; the
        /// Dependent property of each instance holds the WMI path of the attached device.
        /// </summary>
        private const string wmi_query_condition = "(TargetInstance ISA 'Win32_USBControllerDevice')";

        /// <summary>
        /// Registered objects in insertion order, which is also the order in which every handler
        /// notifies them.
        /// </summary>
        private ArrayList m_Devices;
        private ManagementEventWatcher m_ArrivedWatcher;
        private ManagementEventWatcher m_RemovedWatcher;
        public event DeviceStateChanged OnDeviceChanged;

        public DeviceNotifier() {
            m_Devices = new ArrayList();
            m_ArrivedWatcher = null;
            m_RemovedWatcher = null;
        }

        public static bool HasDriver { get { return !noDriver; } }

        /// Registers a device that should receive connect and disconnect notifications.
        public void AddDevice( INotifiable dev ) {
            // Duplicates are rejected, as judged by ArrayList.Contains, which compares with
            // Equals.
            if ( m_Devices.Contains( dev ) ) {
                throw new Exception( "DeviceNotifier:Attempt to add device second time" );
            }
            m_Devices.Add( dev );
        }

        /// Removes a device so that it will no longer receive notifications.
        public void RemoveDevice( INotifiable dev ) {
            // Removing an object that was never added throws rather than being ignored.
            if ( !m_Devices.Contains( dev ) ) {
                throw new Exception( "DeviceNotifier:Attempt to remove non-existing device" );
            }
            m_Devices.Remove( dev );
        }

        public void Start() {
            // Only objects registered at this point receive OnNotificationStart, and they receive
            // it before any OnConnect; null entries are skipped.
            foreach ( INotifiable dev in m_Devices ) {
                if ( dev != null )
                    dev.OnNotificationStart();
            }

            // Keyed by DeviceID, so a device reached through several controller associations is
            // offered only once; a later association overwrites the earlier GUID.
            Dictionary<string, Guid> detectedDevices = new Dictionary<string, Guid>();

            ManagementClass mgmtClass = new ManagementClass( "Win32_USBControllerDevice" );
            ManagementObjectCollection devs = mgmtClass.GetInstances();

            // get info of all currently connected USB devices'
            foreach ( ManagementObject dev in devs ) {
                // Dependent is an object path; Get() loads that device's properties so ClassGuid
                // and DeviceID can be read.
                using ( ManagementObject pnpDev = new ManagementObject( dev[ "Dependent" ].ToString() ) ) {
                    pnpDev.Get();
                    object o = pnpDev[ "ClassGuid" ];
                    // Devices without a ClassGuid are left out of the initial scan entirely.
                    if ( o == null )
                        continue;
                    Guid guid = new Guid( o.ToString() );
                    string devId = pnpDev[ "DeviceID" ].ToString();
                    detectedDevices[ devId ] = guid;
                }
            }

            // Setup filter to receive notification if device connects in the future
            WqlEventQuery arriveQuery = new WqlEventQuery();
            arriveQuery.EventClassName = "__InstanceCreationEvent";
            // WMI polls at this interval, so arrivals and removals can be reported up to about one
            // second late.
            arriveQuery.WithinInterval = new TimeSpan( 0, 0, 1 );
            arriveQuery.Condition = wmi_query_condition;

            // Setup filter to receive notification is device disconnects in the future
            WqlEventQuery removeQuery = new WqlEventQuery();
            removeQuery.EventClassName = "__InstanceDeletionEvent";
            removeQuery.WithinInterval = new TimeSpan( 0, 0, 1 );
            removeQuery.Condition = wmi_query_condition;

            // Get the current state of currently connected devices.
            foreach ( KeyValuePair<string, Guid> detectedDevice in detectedDevices ) {
                foreach ( INotifiable dev in m_Devices ) {
                    if ( dev != null ) {
                        bool result = false;
                        try {
                            result = dev.OnConnect( detectedDevice.Value, detectedDevice.Key );
                        } catch ( Exception ex ) {
                            HWEnv.WriteLine( "Error: " + ex.Message );
                            // The watchers are still null here, so InternalStop only calls
                            // OnNotificationStop on each object; the name it returns is added to
                            // the thrown message.
                            string remainingDevices = InternalStop();
                            throw new Exception( string.Format( "DeviceNotifier:Start:OnConnect: {0} {1} {2}", dev.Name, detectedDevice.Value, remainingDevices ) );
                        }
                        if ( OnDeviceChanged != null && result ) {
                            HWEnv.WriteLine( "Calling OnDeviceChanged" );
                            OnDeviceChanged( dev, true );
                        }
                    }
                }
            }

            // Setup Watcher for Device arrived notifications:
            m_ArrivedWatcher = new ManagementEventWatcher( arriveQuery );
            // The Stopped and Disposed handlers do nothing and are attached only to the arrival
            // watcher.
            m_ArrivedWatcher.Stopped += new StoppedEventHandler( StoppedH );
            m_ArrivedWatcher.Disposed += new EventHandler( DisposedH );
            m_ArrivedWatcher.EventArrived += new EventArrivedEventHandler( this.OnUsbDevArrived );
            m_ArrivedWatcher.Start();
            HWEnv.WriteLine( "OnUSBDevArrived added" );

            // Setup Watcher for remove notifications:
            m_RemovedWatcher = new ManagementEventWatcher( removeQuery );
            m_RemovedWatcher.EventArrived += new EventArrivedEventHandler( this.OnFWDevRemoved );
            m_RemovedWatcher.Start();
        }
        /// <summary>
        /// InternalStop catches failures of OnNotificationStop itself, so this only throws if
        /// stopping or disposing a watcher fails; numStop is then still empty.
        /// </summary>
        public void Stop() {
            string numStop = string.Empty;
            try {
                numStop = InternalStop();
            } catch ( Exception ex ) {
                HWEnv.WriteLine( "Error: " + ex.Message );
                throw new Exception( "DeviceNotifier:Stop:" + numStop );
            }
        }
        private void StoppedH( object ob, StoppedEventArgs args ) {
        }
        private void DisposedH( object ob, System.EventArgs args ) {
        }

        /// Event handler for WMI device arrived Events. Extracts the class guid and
        /// device id of the new device, passes them to every registered device and
        /// triggers an event for each device that accepts it.
        private void OnUsbDevArrived( object sender, EventArrivedEventArgs e ) {
            // This outer catch logs every exception, including the one rethrown below, so nothing
            // leaves the handler on the WMI callback thread.
            try {
                ManagementBaseObject mgmtObj = ( ManagementBaseObject ) e.NewEvent[ "TargetInstance" ];
                using ( ManagementObject pnpDev = new ManagementObject( mgmtObj[ "Dependent" ].ToString() ) ) {
                    pnpDev.Get();
                    object o = pnpDev[ "ClassGuid" ];
                    if ( o == null ) {
                        HWEnv.WriteLine( "OnUSBDevArrived, ClassGuid == null" );
                        return;
                    }
                    Guid guid = new Guid( o.ToString() );
                    string devId
                      = pnpDev[ "DeviceID" ].ToString();
                    HWEnv.WriteLine( "OnUSBDevArrived, DeviceID ={0}", devId );

                    // Unlike Start, null entries are not skipped here.
                    foreach ( INotifiable dev in m_Devices ) {
                        bool result = false;
                        try {
                            result = dev.OnConnect( guid, devId );
                        } catch ( Exception ex ) {
                            HWEnv.WriteLine( "Error: " + ex.Message );
                            // Stops both watchers, so no further arrivals or removals are
                            // delivered until Start is called again.
                            string remainingDevices = InternalStop();
                            string error = "DeviceNotifier:OnUsbDevArrived:OnConnect:" + dev.Name;
                            if ( !remainingDevices.Equals( string.Empty ) )
                                error += " Attempt to stop failed:" + remainingDevices;
                            throw new Exception( error );
                        }
                        // The gate applies to every object in this loop, but OnConnect is still
                        // called even when the event is disabled.
                        if ( EnableOnDeviceChanged && OnDeviceChanged != null ) {
                            if ( result ) {
                                HWEnv.WriteLine( "Calling OnDeviceChanged" );
                                OnDeviceChanged( dev, true );
                            }
                        }
                    }
                }
            } catch ( Exception ex ) {
                HWEnv.WriteLine( "Exception in OnUSBDevArrived {0}", ex );
            }
        }

        /// Event handler for WMI device removed Events. Extracts the device id
        /// of the removed device, passes it to every registered device and
        /// triggers an event for each device that reports a disconnect.
        private void OnFWDevRemoved( object sender, EventArrivedEventArgs e ) {
            // There is no outer catch here, so an exception rethrown from OnDisconnect leaves the
            // handler, and the watchers stay running.
            ManagementBaseObject mgmtObj = ( ManagementBaseObject ) e.NewEvent[ "TargetInstance" ];
            using ( ManagementObject pnpDev = new ManagementObject( mgmtObj[ "Dependent" ].ToString() ) ) {
                // The device is already gone, so Get() is not called; the ID is parsed from the
                // path instead, e.g. Win32_PnPEntity.DeviceID="USB\\A\\1" yields USB\\A\\1 between
                // the prefix and the next quote.
                string devId = pnpDev.Path.RelativePath;
                string target = pnpDev.Path.ClassName + ".DeviceID=\"";
                int start = devId.IndexOf( target );
                if ( start >= 0 ) {
                    start += target.Length;
                    int end = devId.IndexOf( "\"", start );
                    // If no closing quote follows, the ID runs to the end of the path.
                    if ( end < 0 ) {
                        end = devId.Length;
                    }
                    string modId = devId.Substring( start, end - start );
                    // Paths escape each backslash by doubling it; undoing this turns USB\\A\\1
                    // into USB\A\1, the same form as the DeviceID property passed to OnConnect.
                    modId = modId.Replace( "\\\\", "\\" );
                    foreach ( INotifiable dev in m_Devices ) {
                        bool result = false;
                        try {
                            result = dev.OnDisconnect( modId );
                        } catch ( Exception ex ) {
                            HWEnv.WriteLine( "Error: " + ex.Message );
                            string error = "DeviceNotifier:OnFWDevRemoved:OnDisconnect:" + dev.Name;
                            throw new Exception( error );
                        }

                        if ( OnDeviceChanged != null ) {
                            if ( result ) {
                                HWEnv.WriteLine( "Calling OnDeviceChanged" );
                                OnDeviceChanged( dev, false );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks each handler before stopping so no further callbacks arrive, and nulls the
        /// fields so repeated calls skip the watchers. OnNotificationStop still runs on every
        /// object on each call. It returns the name of the last object whose OnNotificationStop
        /// threw, or an empty string.
        /// </summary>
        private string InternalStop() {
            if ( m_ArrivedWatcher != null ) {
                m_ArrivedWatcher.EventArrived -= new EventArrivedEventHandler( this.OnUsbDevArrived );
                m_ArrivedWatcher.Stop();
                m_ArrivedWatcher.Dispose();
                m_ArrivedWatcher = null;
            }
            if ( m_RemovedWatcher != null ) {
                m_RemovedWatcher.EventArrived -= new EventArrivedEventHandler( this.OnFWDevRemoved );
                m_RemovedWatcher.Stop();
                m_RemovedWatcher.Dispose();
                m_RemovedWatcher = null;
            }
            string erroneousDev = string.Empty;
            foreach ( INotifiable dev in m_Devices ) {
                try {
                    dev.OnNotificationStop();
                } catch ( Exception ex ) {
                    HWEnv.WriteLine( "Error: " + ex.Message );
                    erroneousDev = dev.Name;
                }
            }
            return erroneousDev;
        }

        /// <summary>
        /// Only calls InternalStop, so it can run more than once; each call repeats
        /// OnNotificationStop on every object.
        /// </summary>
        public void Dispose() {
            InternalStop();
        }

        /// <summary>
        /// Runs on the finalizer thread and calls OnNotificationStop on every registered object
        /// again, even if Stop or Dispose already ran.
        /// </summary>
        ~DeviceNotifier() {
            Dispose();
        }
    }
}
