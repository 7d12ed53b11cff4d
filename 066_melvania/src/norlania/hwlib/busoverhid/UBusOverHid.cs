/*
 * Sends six-byte command frames to a microprocessor through a HID device and reads back one answer
 * byte. The constructor picks the HID backend by platform. Init stores the vendor and product ids
 * and searches for the device. Cmd uses that device, and on any failed write or read it calls
 * Reset, which reruns Init with the stored ids, so Init should run before Cmd for retries to reach
 * the right device.
 */
using System;
using System.Windows.Forms;
using norlania.lib.system;
using norlania.hwlib.bus;

namespace norlania.hwlib.busoverhid
{
    /// <summary>
    /// Microprocessor bus over USB/HID
    /// </summary>
    public class UBusOverHid : IABUS
    {
        private short m_vid = 0;
        private HID_PIDS m_pid = HID_PIDS.PID_NULL;
        ///<summary>
        /// Internal CMD id for communication over bus.
        /// </summary>
        private const byte OUT_UBUS_CMDID = 0x01;
        private IHID MyHid;
        
        public IHID HID
        {
            set
            {
                MyHid = value;
            }
            get
            {
                return MyHid;
            }
        }

       
        public bool Init(short VID, HID_PIDS PID)
        {
            m_vid = VID;
            m_pid = PID;
            return MyHid.FindTheHid(VID, PID);
        }

        public byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
        {
            bool b = false;
            byte answ = 0;

            // With no HID object or no ready device, nothing is sent and 0 is returned.
            if (!this.Ready)
            {
                return 0;
            }

            byte adr = (byte)ADR;
            byte cmd = (byte)CMD;
            byte[] buf = null;
            // The checksum is the byte sum of the four payload bytes, wrapping at 256, without the
            // report id; e.g. adr 2, cmd 3, P0 200, P1 100 sums to 305, sent as 49.
            byte cs = (byte)(adr + cmd + P0 + P1);
 
            buf = new byte[6];
            buf[0] = OUT_UBUS_CMDID;
            buf[1] = adr;
            buf[2] = cmd;
            buf[3] = P0;
            buf[4] = P1;
            buf[5] = cs;

            // Up to 20 write attempts, each failure followed by a device search; if all fail,
            // ExceptionUBus is thrown and no read is tried.
            for (int i = 0; i < 20; i++)
            {
                b = MyHid.WriteOutputReport(buf);
                if (b == true) break;

                Reset();
            }

            if (b == false) throw new ExceptionUBus("Write failed");

            
            // Reading uses the same 20-attempt loop; on the final failure the command is printed
            // before throwing.
            for (int i = 0; i < 20; i++)
            {
                b = MyHid.Report(ref answ);
                if (b == true) break;
               Reset();
            }
            
            if (b == false)
            {
                Console.WriteLine("UBUS Read failed ADR:{0} CMD:{1} P0:{2} P1:{3} ", ADR, CMD, P0, P1);
                throw new ExceptionUBus("Read failed");
            }
            return answ;
            
        }

        /// <summary>
        /// Any exception from Cmd is swallowed and turned into a return of 1.
        /// </summary>
        public byte CmdSafe(UBUS_A ADR, ABUS_CMD CMD, HID_SIGNALS P0, byte P1)
        {
            try
            {
                return Cmd(ADR, CMD, (byte)P0, P1);
            }
            catch
            {
                return 1;
            }
        }

        public bool Ready
        {
            get
            {
                return (MyHid != null) && MyHid.Ready();
            }
        }

        public void Reset()
        {
            this.Init(m_vid, m_pid);
        }

        public UBusOverHid()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Unix: MyHid = new HidApi(); break;
                default: MyHid = new Hid(); break;
            }
        }
    };
}
