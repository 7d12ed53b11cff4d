/*
 * Tracks whether the scanner's USB device is present and reports changes to listeners. The
 * parameterless InitNotifier sets Status as the environment's device callback. InitNotifier(true)
 * subscribes that callback to a DeviceNotifier, opens the scanner and starts the notifier outside
 * Unix. Status then raises ScannerStateChanged and initialises or shuts down the scanner library.
 * CheckDriver and CheckActiveDevice are separate probes for the WinUSB service and for a matching
 * connected device. Dispose undoes the notifier setup.
 */
using System;
using Microsoft.Win32;
using System.Management;
using System.Runtime.InteropServices;
using melvania.lib.HWEnv;
using melvania.lib.Gen;

using melvania.sc.HWCore;
using norlania.lib.system;

namespace melvania.sc.RalvivikBridge
{
    public static class ScannerNotifier
    {
        public static event ScannerStateListener ScannerStateChanged;
        public static DeviceNotifier m_Notifier = null;


        /// <summary>
        /// Initialises the library whenever emulation is on, or when the device is ready and both
        /// ScannerEnv.Modules and OpModes exist. It then notifies listeners, and ScannerOff runs
        /// only after listeners have seen the Off state.
        /// </summary>
        public static void Status(INotifiable dev, Boolean isReady)
        {
            if ((isReady && (ScannerEnv.Modules != null) && (ScannerEnv.OpModes != null)) || HWDebugging.EmulationMode)
            {
                ScannerLibBase.Init();
            }

            if (ScannerStateChanged != null) ScannerStateChanged(isReady ? ScannerState.Ready : ScannerState.Off);
            if (!isReady) ScannerLibBase.ScannerOff();
        }

        /// <summary>
        /// Emulation mode counts as ready whether or not a device exists.
        /// </summary>
        public static Boolean ScannerReady
        { get { return (HWDebugging.EmulationMode || ((USBDevice.Instance != null) && USBDevice.Instance.Ready)); } }

        public static ScannerState DeviceState
        {
            get
            {
                if (HWDebugging.EmulationMode) return ScannerState.Ready;
                if (!ScannerReady) return ScannerState.Off;
                return ScannerState.Ready;
            }
        }

        /// <summary>
        /// With a notifier it unsubscribes, disposes and clears it; without one it disposes the USB
        /// device instance instead.
        /// </summary>
        public static void Dispose()
        {

            if (m_Notifier != null)
            {
                HWEnv.WriteLine("Removing notifier");
                m_Notifier.OnDeviceChanged -= ScannerEnv.OnDev;
                m_Notifier.Dispose();
                m_Notifier = null;
            }
            else
            {
                USBDevice.DisposeInstance();
            }
        }

        /// <summary>
        /// On Unix it returns true without checking; elsewhere it only tests whether the WinUSB
        /// service registry key exists.
        /// </summary>
        public static Boolean CheckDriver()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix) // unix or macos 
            {
                return true;
            }
            RegistryKey rk0 = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\WinUSB");
            if (rk0 == null) return false;

            return true;

        }

        /// <summary>
        /// Walks every WMI controller-to-device association and opens each dependent device.
        /// Entries whose path, object, DeviceID or ClassGuid cannot be read are logged and skipped.
        /// A device counts only when its class GUID equals UsbCom.m_ClassGUID and its DeviceID
        /// contains one of the two ID strings below; any other exception makes the result false.
        /// </summary>
        public static Boolean CheckActiveDevice()
        {
            try
            {
                var dr = new ManagementClass("Win32_USBControllerDevice");
                ManagementObjectCollection usbDevices = dr.GetInstances();

                foreach (ManagementObject Mo in usbDevices)
                {
                    String str = null;
                    try
                    {
                        str = Mo["Dependent"].ToString();
                    }
                    catch (Exception)
                    {
                        HWEnv.WriteLine("Dependent for {0} is absent", Mo.ToString());
                        continue;
                    }
                    using (ManagementObject Mo1 = new ManagementObject(str)) // device instance
                    {
                        try
                        {
                            Mo1.Get();
                        }
                        catch (Exception)
                        {
                            HWEnv.WriteLine("Failed to Get() from {0}", Mo1.ToString());
                            continue;
                        }
                        String devid = null;
                        try
                        {
                            devid = Mo1["DeviceID"].ToString();
                        }
                        catch (Exception)
                        {
                            HWEnv.WriteLine("DeviceID for {0} is absent", Mo1.ToString());
                            continue;
                        }

                        // This ID pair is only logged as the internal hub and is never counted as
                        // the scanner.
                        if (devid.IndexOf(@"VID_0424&PID_2502") != -1)
                        {
                            HWEnv.WriteLine(@"Torsara internal USB HUB connected to PC");
                            continue;
                        }

                        Object ooo = Mo1["ClassGuid"];
                        if (ooo == null)
                        {
                            HWEnv.WriteLine("ClassGuid for {0} is absent", Mo1.ToString());
                            continue;
                        }
                        str = ooo.ToString();
                        var i = new Guid(str);
                        if (!UsbCom.m_ClassGUID.Equals(i)) continue;
                        if (devid.IndexOf(@"VID_04B4&PID_1004") == -1 && devid.IndexOf(@"VID_22BD&PID_1001") == -1) continue;
                        HWEnv.WriteLine(@"Scanner device connected to PC(driver {0})", "WinUSB");

                        return true;
                    }
                }
                HWEnv.WriteLine(@"No scanner device connected to PC");
                return false;
            }
            catch (Exception e)
            {
                HWEnv.WriteLine(@"--EXCEPTION-- in CheckActiveDevice: {0}", e.Message);
                HWEnv.WriteLine(e.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Returns true at once if a notifier already exists. A missing driver is only logged, and
        /// _act false returns false without creating anything. On Unix the notifier is subscribed
        /// but never given the device or started. If opening fails, the subscription is undone and
        /// the notifier cleared before the exception is rethrown.
        /// </summary>
        public static Boolean InitNotifier(Boolean _act)
        {

            if (m_Notifier != null) return true;
            if (!CheckDriver())
            {
                HWEnv.WriteErrorLine("Scanner driver not installed");
            }

            if (_act)
            {
                // Create notifier

                m_Notifier = new DeviceNotifier();

                m_Notifier.OnDeviceChanged += ScannerEnv.OnDev;
                Env.WriteLine("Activating USB Scanner Connection Notification ");

                try
                {
                    // seek for a device and init it
                    if (USBDevice.Instance == null)
                    {
                        USBDevice.OpenScanner(0); // opening device
                    }

                    // start notifier
                    if (Environment.OSVersion.Platform != PlatformID.Unix)
                    {
                        m_Notifier.AddDevice(USBDevice.Instance);
                        m_Notifier.Start();
                    }
                    // init base
                    Env.WriteLine("Base inited");

                    return true;
                }
                catch (Exception ee)
                {
                    Env.WriteLine("Error:" + ee.Message);
                    HWEnv.WriteLine("Removing notifier");
                    m_Notifier.OnDeviceChanged -= ScannerEnv.OnDev;
                    m_Notifier = null;
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// The += in InitNotifier(bool) takes the delegate held in ScannerEnv.OnDev at that moment,
        /// so this must run first for Status to receive device changes.
        /// </summary>
        public static void InitNotifier()
        {
            ScannerEnv.OnDev = ScannerNotifier.Status;
        }
    }

}
