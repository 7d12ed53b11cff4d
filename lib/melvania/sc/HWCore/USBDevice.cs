using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// The link to a scanner head as a whole: ready or not, can be reset.
    /// </summary>
    public interface IInterface
    {
        bool Ready { get; }
        void Reset();
    }

    public interface IUSBDevice : IInterface
    {
        UsbCom USB { get; }
        bool Connected { get; }
    }

    /// <summary>
    /// The one USB link to the scanner head (UsbCom chosen by platform in UsbCom.OpenComm). It is
    /// opened by OpenScanner, told of plugging by the device notifier (INotifiable), and not
    /// opened at all in emulation mode.
    /// </summary>
    public class USBDevice : IUSBDevice, INotifiable
    {
        static USBDevice s_instance;
        static readonly object s_lock = new object();

        UsbCom m_usb;
        int m_devnum;

        /// <summary>
        /// No device is opened while set; taken from HWDebugging.EmulationMode until set.
        /// </summary>
        public static bool EmulationMode
        {
            get { return s_emulation ?? HWDebugging.EmulationMode; }
            set { s_emulation = value; }
        }
        static bool? s_emulation;

        public static USBDevice Instance
        {
            get
            {
                lock (s_lock)
                {
                    if (s_instance == null)
                        s_instance = new USBDevice();
                    return s_instance;
                }
            }
        }

        /// <summary>
        /// Opens scanner number devnum on the bus; false when there is none.
        /// </summary>
        public static bool OpenScanner(int devnum)
        {
            USBDevice d = Instance;
            d.m_devnum = devnum;
            return d.Open();
        }

        public static void DisposeInstance()
        {
            lock (s_lock)
            {
                if (s_instance != null)
                    s_instance.Close();
                s_instance = null;
            }
        }

        public UsbCom USB { get { return m_usb; } }

        public bool Connected { get { return m_usb != null && m_usb.Connected; } }

        public bool Ready { get { return !EmulationMode && Connected; } }

        public string Name { get { return "USBDevice"; } }

        public bool Open()
        {
            if (EmulationMode)
                return false;
            try
            {
                if (m_usb == null)
                    m_usb = UsbCom.OpenComm();
                if (m_usb.FindDevices() <= m_devnum)
                    return false;
                m_usb.Open(m_devnum);
                return m_usb.Connected;
            }
            catch (Exception e)
            {
                HWEnv.WriteLine("USBDevice: can't open scanner {0}: {1}", m_devnum, e.Message);
                return false;
            }
        }

        public void Reopen()
        {
            if (m_usb == null)
            {
                Open();
                return;
            }
            try
            {
                m_usb.Reopen();
            }
            catch (Exception e)
            {
                HWEnv.WriteLine("USBDevice: reopen failed: {0}", e.Message);
            }
        }

        public void Reset()
        {
            Close();
            Open();
        }

        void Close()
        {
            if (m_usb != null)
                m_usb.Close();
        }

        public bool OnConnect(Guid classguid, string devid)
        {
            return Open();
        }

        public bool OnDisconnect(string devid)
        {
            Close();
            return true;
        }

        public void OnNotificationStart() { }

        public void OnNotificationStop() { }
    }

    /// <summary>
    /// The embedded controller's registers (EMB) of the scanner head.
    /// </summary>
    public interface IEMB
    {
        uint this[EMB adr] { get; set; }
        uint ReadEmb(EMB adr);
        bool Ready { get; }
        uint Errors { get; }
        bool EmulationMode { get; }
    }

    /// <summary>
    /// EMB registers over the USB link: vendor request 0x21, register number in wIndex, the
    /// 32-bit value in the 4 data bytes. In emulation every register reads 0 and writes go
    /// nowhere.
    /// </summary>
    public class EmbUSB : IEMB
    {
        const int EmbRequest = 0x21;
        uint m_errors;

        public IUSBDevice USBAsync { get { return USBDevice.Instance; } }

        public bool EmulationMode { get { return HWDebugging.EmulationMode; } }

        public bool Ready { get { return !EmulationMode && USBAsync.Ready; } }

        public uint Errors { get { return m_errors; } }

        public uint this[EMB adr]
        {
            get { return ReadEmb(adr); }
            set { WriteEmb(adr, value); }
        }

        public uint ReadEmb(EMB adr)
        {
            if (EmulationMode || !USBAsync.Ready)
                return 0;
            byte[] b = new byte[4];
            if (!USBAsync.USB.ControlRead(EmbRequest, 0, (int)adr, 4, b))
            {
                m_errors++;
                return 0;
            }
            return BitConverter.ToUInt32(b, 0);
        }

        void WriteEmb(EMB adr, uint value)
        {
            if (EmulationMode || !USBAsync.Ready)
                return;
            if (!USBAsync.USB.ControlWrite(EmbRequest, 0, (int)adr, 4, BitConverter.GetBytes(value)))
                m_errors++;
        }
    }
}
