/*
 * Defines the USB access contract for the scanner and picks the backend. OpenComm returns a
 * UsbComLib built from the vendor and product IDs on Unix or when ForceLibUsb is set, and
 * otherwise a WinUSB-based UsbComWin. Subclasses supply discovery, open and close, pipe I/O and
 * the raw ControlTransfer. The base builds vendor control reads and writes on ControlTransfer, and
 * ControlWriteX splits long payloads into 512-byte writes. The static flags and
 * FinalDisposeHandler are process-wide settings shared by every instance.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using melvania.lib.HWEnv;
using System.Linq;

namespace melvania.sc.HWCore
{
    abstract public class UsbCom: IUSB0, IDisposable
    {
        public const int ScannerVID = 0x22B9;
        public const int ScannerPID = 0x1001;

#region Variables
        /// <summary>
        /// Chunk size used by ControlWriteX: 0x200 is 512 bytes, so a 1300-byte payload goes out as
        /// 512, 512 and 276 bytes.
        /// </summary>
        protected const uint MaxPacketLength = 0x200;

        /// <summary>
        /// Copied from the static DeviceInterfaceGUIDNew when the instance is built, so later
        /// assignments to that static leave existing instances unchanged.
        /// </summary>
        protected readonly Guid m_DeviceInterfaceGUID = DeviceInterfaceGUIDNew;

        public static System.Guid m_ClassGUID = new System.Guid("{6bdd1fc6-810f-11d0-bec7-08002be2092f}");
        public static Guid DeviceInterfaceGUIDNew = new Guid("{95b80895-a54c-4157-9ddc-28da9b53add6}");

        public static bool   ConsoleTrace = false;
        public static bool   ForceLibUsb  = false;

        /// <summary>
        /// UsbComWin clears this at the start of each ResetPipe and sets it when the reset fails
        /// with error 22. Its control-transfer retry loop stops as soon as the flag is set.
        /// </summary>
        public bool ProbablyDisconnected      = false;                      // Requested detection of USB disconnection

        public static Action FinalDisposeHandler=null;
#endregion

#region Functions
        protected UsbCom()
        {
        }

        public virtual Guid ClassGUID
        {
            get
            {
                return m_ClassGUID;
            }
        }


        public abstract bool   Connected {get;}
        public abstract bool   InitWinUsbHardware(string path);
        public abstract void   Dispose();
        public abstract bool   IsPresent();
        public abstract int    FindDevices();
        public abstract int    DeviceCount {get;}
        public abstract void   Open(int devnum);              // open specific device defined by device description and number
        public abstract void   Open();                        // reopen last device, or the last device found using FindDevices
        public abstract void   Reopen();                      // reopen last device
        public abstract void   Close();                       // close current device, if open
        /// <summary>
        /// len is in/out: on entry it holds the requested length, and on success the number of
        /// bytes actually moved, which ControlRead and ControlWrite compare with the request.
        /// </summary>
        public abstract bool   ControlTransfer(int type, int req, int value, int index, ref uint len, byte[] data);
        public abstract bool   ControlTransfer(int type, int req, int value, int index, ref uint len, byte[] data, uint datalength);
        public abstract void   WritePipe(byte pipe, byte[] data, int len, out int lenin);
        public abstract void   ReadPipe(byte pipe, byte[] data, out int actlen);
        public abstract void   Free();
        public abstract bool   ResetPipe();
        public abstract bool   FlushPipe();
        public abstract bool   AbortPipe();
        public abstract bool   SetTimeOut(int ms);
        public abstract bool   SetUp();
        public abstract IUsbBuf GetBuf(int len, int id=0);

        //-------------------------------------------------------------------
        // Common functions
        //
        public bool ControlRead(int req, int val, int index, uint len, [JetBrains.Annotations.NotNull] byte[] data)
        {
            uint  transferLength = len;
            // bmRequestType per the USB standard: 0x80 marks device-to-host, 0x40 selects a vendor
            // request, and recipient bits of 0 mean the device.
            int type = 0x80| 0x40;      // VENDOR, DEVICE, get
            bool ok = ControlTransfer(type, req, val, index, ref transferLength, data);

            // A short transfer counts as failure: asking for 2 bytes and getting 1 returns false
            // even though the transfer itself succeeded.
            return ok && (transferLength == len);
        }

        public bool ControlWrite(int req, int val, int index, uint len, [JetBrains.Annotations.NotNull] byte[] data)
        {
            uint  transferLength = len;
            int  type = 0x40;            // VENDOR, DEVICE, see 4.11.3 in the USB2.0 spec

            bool ok = ControlTransfer(type, req, val, index, ref transferLength, data, len);

            return ok && (transferLength == len);
        }

        public bool ControlWriteX(int req, int val, int index, uint l, byte[] p)
        {
            byte[] packet   = new byte[MaxPacketLength];
            uint   tLen     = 0;
            bool   ok       = true;

            tLen = 0;
            // Stops at the first chunk that fails. With l of 0 nothing is sent and the result is
            // true.
            while(ok && (tLen < l))
            {
                var sLen = (uint)Math.Min(packet.Length, (int)(l - tLen));    // packet size
                // Only a final partial chunk clears the buffer, so no bytes from the previous full
                // chunk remain after the copied data.
                if(sLen < packet.Length)
                    Array.Clear(packet, 0, packet.Length);   // make 0 if not all filled

                Buffer.BlockCopy(p, (int)tLen, packet, 0, (int)sLen);

                ok = ok && ControlWrite(req, val, index, sLen, packet);
                tLen = tLen + sLen;
            }

            return ok;
        }

        /// <summary>
        /// Default for transports that cannot set a transfer size: returns 1 and ignores ep and
        /// size.
        /// </summary>
        public virtual int SetXferSize(int ep, int size)    // transfer size not supported by default
        {
            return 1;
        }

        //----------------------------------------------------------------------
        //  Obtain an object of UsbCom class based on the OS running
        //
        public static UsbCom OpenComm()
        {
            if ( Environment.OSVersion.Platform == PlatformID.Unix || ForceLibUsb)
            {
                return new UsbComLib(ScannerVID, ScannerPID);
            }
            else
            {
                return new UsbComWin(DeviceInterfaceGUIDNew);
            }
        }

        public static void OnFinalDispose()
        {
            // Does nothing when no handler has been assigned.
            if(FinalDisposeHandler == null)
            {
                return;
            }
            FinalDisposeHandler();
        }

#endregion Functions
    }
}
