/*
 * Implements the scanner transport on Windows through WinUSB. FindDevices snapshots the device
 * paths for the interface GUID into devs, and every open ends in Open(string), which opens an
 * overlapped file handle and derives the interface handle husb; Connected reports whether husb is
 * valid. Control transfers pin managed arrays and call the pointer overload, which retries with
 * pipe resets. Synchronous pipe reads and writes, and the overlapped
 * BeginDataXfer/WaitAndFinishDataXfer pair, run on the same handle. Native failures are logged
 * through WinError, and a missing handle or ERROR_INVALID_HANDLE becomes an InvalidHandleException
 * via ReportNotConnected.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using melvania.lib.HWEnv;
using System.Linq;

namespace melvania.sc.HWCore
{
    public class UsbComWin: UsbCom
    {
        #region Variables

        protected System.Guid    guid;
        /// <summary>
        /// WinUSB interface handle. It is null until Open(string) succeeds and again after Close,
        /// and every call to CheckConnected throws while it is null or invalid.
        /// </summary>
        protected SafeWinUsbHandle    husb                      = null;
        /// <summary>
        /// Device file handle from CreateFile. husb is initialized from it, and Close releases husb
        /// before this handle.
        /// </summary>
        protected SafeFileHandle      hdev                      = null;         // Selected device
        /// <summary>
        /// Set by Open(string) even when opening fails and cleared by Close, so Reopen retries the
        /// same path only until the next Close.
        /// </summary>
        protected string              devpath                   = null;         // last accessed device path

        private static int resetCounter = 0;

        /// <summary>
        /// Snapshot from the last FindDevices. Open(int) indexes into it, so device numbers only
        /// hold until the next enumeration.
        /// </summary>
        protected string[] devs = new string[0];

        #endregion Variables

        #region Functions

        public UsbComWin(Guid g)
        {
            guid = g;
        }

        #region Class definition
        [DllImport("Kernel32.dll", SetLastError = true)]
        public extern static SafeFileHandle CreateFile(String lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode, IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile);
        #endregion Class definition  

        public override int FindDevices()
        {
            using(DeviceInfoSet ds = new DeviceInfoSet(guid))
            {
                devs = ds.GetPaths().ToArray();
            }
            return DeviceCount;
        }

        public override int DeviceCount
        {
            get
            {
                return devs.Length;
            }
        }

        public override void Open(int devnum)   // open specific device number
        {
            // Valid numbers run from 0 to DeviceCount - 1: with two devices found, 2 throws.
            if(devnum < 0 || devnum >= DeviceCount)
            {
                throw new ArgumentOutOfRangeException("devnum", "Device number out of range");
            }

            Open(devs[devnum]);
        }   // open specific device number

        public override void Open()                  // reopen last device, or the last device found using FindDevices
        {
            // Closing first also clears devpath, so this always re-enumerates and opens the first
            // path found, not necessarily the previous device.
            Close();

            if(FindDevices() == 0)  // look for devices
            {
                throw new ApplicationException("UsbComWin: device(s) not found");
            }

            Open(0);                // open device number 0
        }

        public override void Reopen()               // reopen last device
        {
            // devpath survives only between Open(string) and the next Close, so after a Close this
            // falls back to enumeration.
            if(devpath != null)
            {
                Open(devpath);      // open only if it was attempted before
            }
            else
            {
                Open();             // otherwise just open a default device
            }
        }

        public override void Close()
        {
            devpath = null;

            CloseUsb();

            if(hdev != null)
            {
                hdev.Close();
                hdev = null;
            }
        }

        public override bool IsPresent()
        {
            try
            {
                using(DeviceInfoSet ds = new DeviceInfoSet(guid))
                {
                    return ds.IsPresent();
                }
            }
            catch(Exception e)
            {
                HWEnv.WriteLine("Error in IsPresent(): {0}", e.Message);
            }
            return false;
        }

        public override bool Connected
        {
            get
            {
                return husb != null && !husb.IsInvalid;
            }
        }

        public override bool InitWinUsbHardware(string path)
        {
            return true;                // nothing to do
        }

        unsafe public override bool ControlTransfer(int type, int rqst, int val, int index, ref uint actlen, byte[] data, uint len)
        {
            uint cLen = len;
            bool ok;

            // Pins data so its address stays fixed during the native call. actlen is left
            // untouched unless the transfer reports success.
            fixed(byte* p = data)
            {
                ok = ControlTransfer(type, rqst, val, index, ref cLen, p);
            }
            if(ok)
            {
                actlen = cLen;
            }

            return ok;
        }

        public override bool ControlTransfer(int type, int req, int val, int index, ref uint len, byte[] data)
        {
            // Requests the whole array length. ControlRead uses this overload and then compares
            // the actual length with its own len.
            return ControlTransfer(type, req, val, index, ref len, data, (uint)data.Length);
        }

        unsafe public override void WritePipe(byte pipe, byte[] data, int len, out int lenout)
        {
            fixed(byte* p = data)
            {
                WritePipe(pipe, len, p, out lenout);
            }
        }

        unsafe public override void ReadPipe(byte pipe, byte[] data, out int actlen)
        {
            fixed(byte* p = data)
            {
                ReadPipe(pipe, data.Length, p, out actlen);
            }
        }

        public override bool ResetPipe()
        {
            // Cleared first so the flag reflects only this reset. The fixed endpoint 0x82 is also
            // the one used by FlushPipe, AbortPipe, SetTimeOut and SetUp.
            ProbablyDisconnected = false;
            bool ok = WinUsb.WinUsb_ResetPipe(husb, 0x82);
            if(!ok) 
            {
                var err = Marshal.GetLastWin32Error();
                // Error 22 is taken as a sign that the device was unplugged. ControlTransfer's
                // retry loop stops when it sees the flag.
                if(err == 22)                           // ERROR_BAD_COMMAND - device probably unplugged
                {
                    ProbablyDisconnected = true;
                }
                WinError(err, "ResetPipe");
            }
            return ok;
        }

        public override bool FlushPipe()
        {
            return CheckWinError(WinUsb.WinUsb_FlushPipe(husb, 0x82), "FlushPipe");
        }

        public override bool AbortPipe()
        {
            return CheckWinError(WinUsb.WinUsb_AbortPipe(husb, 0x82), "AbortPipe");
        }
 
        public override IUsbBuf GetBuf(int len, int id = 0)
        {
            return new UsbBufWin(this, len, id);
        }

        public override void Free()
        {
            Close();
        }

        public override bool SetTimeOut(int ms)
        {
            // Rejected before the cast to uint, which would otherwise turn -1 into 0xFFFFFFFF.
            if ( ms < 0 )
                throw new ArgumentOutOfRangeException("ms", "negative USB timeout value");
            var i = (uint)ms;
            // Policy 3 with a 4-byte value sets the transfer timeout in milliseconds, on endpoint
            // 0x82 only. WritePipe sets its own pipe's timeout to 500 ms before each write.
            var p = CheckWinError(WinUsb.WinUsb_SetPipePolicy(husb, 0x82, 3/*PIPE_TRANSFER_TIMEOUT*/, 4, ref i), "Set timeout using SetPipePolicy");

            return p;
        }

        public override bool SetUp()
        {
            var i = 0x1U;
            return CheckWinError(WinUsb.WinUsb_SetPipePolicy(husb, 0x82, 2/*AUTO_CLEAR_STALL*/, 4, ref i), "Set auto clear stall using SetPipePolicy");
        }
        #endregion Functions

        #region Support Functions

        protected void Open(string path)
        {
            Close();
            devpath = path;

            // Opens an existing device with read/write access and read/write sharing. The
            // overlapped flag is what lets BeginDataXfer issue reads that complete later.
            hdev = CreateFile(
                path,
                0xC0000000,                     // generic read | generic write
                   3,                           // share read | share write
                IntPtr.Zero,  3,                // open existing
                0x40000000,                     // overlapped
                IntPtr.Zero
                );

            // Failures here are only logged, not thrown. husb then stays null, and the next
            // operation that checks Connected throws instead.
            if(hdev.IsInvalid)
            {
                WinError("Open device");
            }
            else if(!WinUsb.WinUsb_Initialize(hdev, out husb))
            {
                // Read before CloseUsb so the reported code is the one from WinUsb_Initialize, not
                // one left by releasing the handle.
                var err = Marshal.GetLastWin32Error ();
                CloseUsb();
                WinError(err, "Open WinUsb");
            }
        }

        public void WinError(int err, string msg="")
        {
            var we = new System.ComponentModel.Win32Exception(err);
            // Prints msg, a colon, the system message, then the code in decimal and hex. For
            // example, err 22 with msg "ResetPipe" prints "ResetPipe: <message> (22 0x16)", and an
            // empty msg drops the prefix.
            HWEnv.WriteErrorLine("{2}{3}{0} ({1} 0x{1:X})", we.Message, err, msg, msg=="" ? "" : ": ");
        }

        public void WinError(string msg = "")
        {
            var err = Marshal.GetLastWin32Error();
            WinError(err,msg);
        }

        public bool CheckWinError(bool res, string msg = "")
        {
            if(!res)
            {
                WinError(msg);
            }
            return res;
        }

        protected void CloseUsb()
        {
            if(husb != null)
            {
                husb.Close();
                husb = null;
            }
        }
#endregion Support Functions

        public override void Dispose()
        {
            Close();
        }

        public void CheckConnected(string msg)
        {
            if(!Connected)
            {
                ReportNotConnected(msg);
            }
        }

        protected void ReportNotConnected(string msg) // shortcut means - operation aborted
        {
            HWEnv.WriteErrorLine("{0}: Invalid Handle - (device disconnected) aborting operation", msg);
            throw new InvalidHandleException(string.Format("{0}: invalid handle - operation aborted", msg));
        }

        protected void WinErrorNotConnectedFatal(string msg)
        {
            var err = Marshal.GetLastWin32Error();
            WinError(err, msg);
            // Only ERROR_INVALID_HANDLE escalates to an exception. Any other code is just logged,
            // and the caller carries on to its own failure handling.
            if(err == 6)                                // ERROR_INVALID_HANDLE
            {
                ReportNotConnected(msg);
            }
        }

        //----------------------------------------------------------------------
        // assignment Method
        //
        unsafe public bool ControlTransfer(int type, int req, int value, int index, ref uint len, byte* data)
        {
            // Builds the setup packet by narrowing each argument to its field width. The same
            // packet is reused for every retry.
            WINUSB_SETUP_PACKET spkt = default(WINUSB_SETUP_PACKET);

            spkt.RequestType = (byte)type;
            spkt.Request     = (byte)req;
            spkt.Value       = (ushort)value;
            spkt.Index       = (ushort)index;
            spkt.Length      = (ushort)len;

            resetCounter ++;

            uint rLen   = 0;
            var  nLen   = len;
            var  else_block = true;

            // This check is outside the try, so a missing handle here propagates as
            // InvalidHandleException. The same check inside the retry loop is caught below and
            // replaced by the generic exception.
            CheckConnected("ControlTransfer");
            //---------------------------------------------------------------------
            // Initial attempt
            //
            try
            {
                if ( WinUsb.WinUsb_ControlTransfer(husb, spkt, new IntPtr(data), nLen, out rLen, IntPtr.Zero) )
                {
                    len = rLen;        // return the actual number of bytes transfered
                    return true;
                }
                else
                {
                    WinErrorNotConnectedFatal("ControlTransfer");
                } // else

                //------------------------------------
                // retries if so desired
                //
                int i;
                if(else_block)
                {
                    // Up to 50 more attempts, each preceded by a reset of endpoint 0x82. The loop
                    // ends early when that reset reports a likely unplug.
                    for(i = 0; i < 50; i++)
                    {
                        CheckConnected("ControlTransfer");
                        ResetPipe();

                        if(ProbablyDisconnected)                 // no need in further activity if we probably got USB unplugged
                            break;

                        if(WinUsb.WinUsb_ControlTransfer(husb, spkt, new IntPtr(data), nLen, out rLen, IntPtr.Zero))
                        {
                            HWEnv.WriteLine("ControlTransfer - Control transfer succeeded after {0} retrys", i + 1);
                            len = rLen;
                            return true;
                        }
                    }
                    HWEnv.WriteErrorLine("ControlTransfer - Control transfer not successfull after {0} retrys", i + 1);
                }
            } // try
            catch(Exception e)
            {
                if(e is System.Threading.ThreadAbortException)
                {
                    return true;                    // return success
                }
                HWEnv.WriteErrorLine("ControlTransfer - exception {0}", e);
            } // catch

            // Every failure path ends here, so this overload never returns false: callers get
            // either true or an exception.
            throw new Exception("Control transfer start failed");

        }        // ControlTransfer

        unsafe protected void WritePipe(byte pipe, int len, byte* data, out int lenout)
        {
            CheckConnected("WritePipe");
            try
            {
                // WinUsb_SetPipePolicy
                var timeout = 500U;
                // Sets a 500 ms timeout on the given pipe before each write. If that fails, the
                // write is abandoned.
                if(!WinUsb.WinUsb_SetPipePolicy(husb, pipe, 3/*PIPE_TRANSFER_TIMEOUT*/, 4, ref timeout))
                {
                    WinError(string.Format("Error setting timeout for EP{0:X}", pipe));
                    throw new Exception("SetPipePolicy error");
                }
                if(WinUsb.WinUsb_WritePipe(husb, pipe, new IntPtr(data), len, out lenout, IntPtr.Zero))
                {
                    // ok
                    return;
                }
                else
                {
                    WinErrorNotConnectedFatal("WritePipe");
                }
            }
            catch(Exception e)
            {
                HWEnv.WriteErrorLine("WritePipe: exception {0}", e);
            }
            // Any failure inside the try, including an InvalidHandleException, is logged and
            // replaced by this generic exception. Only the CheckConnected call before the try lets
            // InvalidHandleException through.
            throw new Exception("Write Pipe transfer failed");
        }

        unsafe protected void ReadPipe(byte pipe, int len, byte* data, out int lenout)
        {
            CheckConnected("ReadPipe");

            try
            {
                // No timeout is set here, so reads use whatever policy the pipe already has, such
                // as the one SetTimeOut set for 0x82.
                if(WinUsb.WinUsb_ReadPipe(husb, pipe, new IntPtr(data), len, out lenout, IntPtr.Zero))
                {
                    return;
                }
                else
                {
                    WinErrorNotConnectedFatal("ReadPipe");
                }
            }
            catch(Exception e)
            {
                HWEnv.WriteErrorLine("ReadPipe: exception {0}", e);
            }
            throw new Exception("Read Pipe transfer failed");
        }


        //---------------------------------------------------------------------
        // Special read pipe
        //

        private static bool m_bflushed = false;

        /// <summary>
        /// m_bflushed is static, so the flush runs once per process across all instances. The
        /// finally block marks it done even when the flush fails, so it is never retried.
        /// </summary>
        protected void FlushPipeOnce()
        {
            if(m_bflushed)
                return;

            try
            {
                if(!WinUsb.WinUsb_FlushPipe(husb, 0x82))
                {
                    WinError("FlushPipe");
                }
            }
            catch(Exception e)
            {
                HWEnv.WriteErrorLine("Failed to FlushPipe: {0}", e.Message);
            }
            finally
            {
                m_bflushed = true;
            }
        }

        /// <summary>
        /// Static: holds the error code from the most recent failed read start in BeginDataXfer, on
        /// any instance.
        /// </summary>
        public static int ReadPipeErrorCode = 0;

        unsafe public bool BeginDataXfer(int ep, IntPtr buf, int bufLen, NativeOverlapped* ov)
        {
            try
            {
                FlushPipeOnce();

                // Overlapped read: no byte-count pointer is passed because the length comes later
                // from WaitAndFinishDataXfer. buf and ov must stay valid until then.
                if(!WinUsb.WinUsb_ReadPipe(husb, (byte)ep, buf, bufLen, IntPtr.Zero, new IntPtr(ov)))
                {
                    ReadPipeErrorCode = Marshal.GetLastWin32Error();
                    // 997 means the read was queued and is still pending, which counts as a
                    // successful start.
                    if(ReadPipeErrorCode != 997)        // ERROR_IO_PENDING
                    {
                        WinError(ReadPipeErrorCode, "Start ReadPipe");
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                } 
            }
            catch(Exception e)
            {
                if(e is AccessViolationException) HWEnv.WriteErrorLine("Start ReadPipe: Access violation: {0}", e.ToString());
                return false;
            } // catch
            return true;    // successful start of IO
        } // BeginDataXfer

        unsafe public bool WaitAndFinishDataXfer(ref int bufLen, NativeOverlapped* ovp)
        {
            bool ok = false;
            CheckConnected("WaitAndFinishDataXfer");
            try
            {
                // bWait of 1 blocks until the read finishes, and bufLen receives the number of
                // bytes transferred.
                ok = WinUsb.WinUsb_GetOverlappedResult(husb, new IntPtr(ovp), ref bufLen, 1 /* Wait */);
            }
            catch(Exception e)
            {
                HWEnv.WriteErrorLine("WaitAndFinishDataXfer: {0}", e);
                // On an exception, the static LogUsbState hook is invoked if one is assigned, and
                // the method returns false.
                var a = BY7XModuleBase.LogUsbState;
                if(a != null)
                    a();
            }
            return ok;
        } // WaitAndFinish...

    }
}
