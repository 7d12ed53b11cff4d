using System;

using melvania.lib.HWEnv;

using LibUsbDotNet;
using LibUsbDotNet.Main;

using System.Threading;

using Interfaces = melvania.lib.Interfaces;

namespace melvania.sc.HWCore
{
    // A base class for asynchronous read operations 
    public abstract class OverlappedIsoch
    {
        // Delegates and events

        /// <summary>
        /// GetNewBuffer is the client interface function to get a new buffer 
        /// pointer to read in as soon as a read-out buffer has been read
        /// the first param is the buffer # to be read in.
        /// </summary>
        public delegate IntPtr GetNewBufferDelegate(int i);
        /// <summary>
        /// The second client interface function to deliver a full buffer 
        /// right after it has been read-in.
        /// </summary>
        public delegate void DeliverBufferDelegate();		//2.  Delivers the buffer to the developer

        protected ICommunicationModule Digital;

        protected OverlappedIsoch(ICommunicationModule _m)
        {
            Digital = _m;
        }

        public abstract void  DoReadStreamOverlapped(IntPtr[] data, UInt32 _bufsize, GetNewBufferDelegate _new, DeliverBufferDelegate _deliver, ManualResetEventSlim _Cancel);
        private const UInt32 SpecialWord = 0x81FF0000;
        /// <summary>
        /// Fills the buffer with SpecialWord so unwritten words can be told apart from received
        /// data. Only whole 32-bit words are written; a trailing remainder of len % 4 bytes is left
        /// as is.
        /// </summary>
        public static void ZeroBuf(IntPtr buf, UInt32 len)
        {
            unsafe
            {
                uint* p = (uint*)buf.ToPointer();
                for (int i = 0; i < (len / 4); p[i++] = SpecialWord) ;
            }
        }
    }			// class OverlappedIsoch


    public class OverlappedIsochUSB : OverlappedIsoch
    {
        public static int TimeOut = 5 * 1000;   // set to -1 for infinity

        public OverlappedIsochUSB(ICommunicationModule _m) : base(_m) { }
        /// <summary>
        /// Hot-plug notifications are turned off for the duration and restored in finally. A
        /// negative attempt result triggers a reopen and a retry, up to 10 attempts.
        /// </summary>
        public override void DoReadStreamOverlapped(
            IntPtr[] data,
            UInt32 _bufsize,
            GetNewBufferDelegate _new,
            DeliverBufferDelegate _deliver,
            ManualResetEventSlim _Cancel)
        {
            // Filter out LibUsb's HotPlug events which get confused
            // when the device is in bursting. They look like catastrophic
            // errors to LibUsb (device disconnected), and generate an
            // OnDeviceNotify event, which we can ignore here.
            bool OnDeviceNotifyEnableSave = DeviceNotifier.EnableOnDeviceChanged;
            try
            {
                DeviceNotifier.EnableOnDeviceChanged = false;

                // we can't identify expected, but infrequent, errors like host overflow or
                // underrrun, hence, we just keep repeating as long as long as it takes
                const int cNofAttempts = 10;
                for (int i=0; i < cNofAttempts; i++)
                {
                    int rslt = TryReadStreamOverlapped(data, _bufsize, _new, _deliver, _Cancel);
                    HWEnv.WriteLine("TryReadStreamOverlapped (attempt {1}) returned {0}", rslt, i);

                    if (rslt >= 0)
                    {
                        // no fatal error detected: normal exit
                        break;
                    }

                    // fatal error detected
                    if (USBDevice.Instance == null || !ReopenUsb())
                        break; // can't recover
                }
            }
            finally
            {
                DeviceNotifier.EnableOnDeviceChanged = OnDeviceNotifyEnableSave;
            }
        }

        /// <summary>
        /// Up to 50 reopen attempts, 100 ms apart; each must reopen, report connected, and survive
        /// ResetPipe.
        /// </summary>
        public bool ReopenUsb()
        {
            USBDevice usb = USBDevice.Instance;
            if (usb == null)
                return false;
            for (int troy = 0; troy < 50; troy++)
            {
                HWEnv.WriteLine("Attempt {0} to reconnect USB", troy + 1);

                try
                {
                    usb.Reopen();
                }
                catch (Exception e)
                {
                    HWEnv.WriteErrorLine("Failed to reopen USB: {0}", e.Message);
                    Thread.Sleep(100);
                    continue;
                }

                if (!usb.Connected)
                {
                    HWEnv.WriteErrorLine("USB not connected");
                    Thread.Sleep(100);
                    continue;
                }

                UsbCom usblib = usb.USB;
                usblib.ResetPipe();
                if (usblib.ProbablyDisconnected)
                {
                    HWEnv.WriteErrorLine("USB looks disconnected after ResetPipe");
                    Thread.Sleep(100);
                    continue;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when cancelled, -1 when a start failed or the device looks disconnected so the
        /// caller may reopen and retry, and 1 otherwise.
        /// </summary>
        public int TryReadStreamOverlapped(IntPtr[] data, UInt32 _bufsize, GetNewBufferDelegate _new, DeliverBufferDelegate _deliver, ManualResetEventSlim _Cancel)
        {
            int retVal = 0; // number of buffers delivered by this function
            UsbCom usb = USBDevice.Instance.USB;
            int nbufs = data.Length;
            UInt32 tot_errcount = 0;
            UInt32 cur_errcount = 0;
            UInt32 nzerobufs = 0;
            bool terminatedByOperator = false;

            if (TimeOut >= 0)
                usb.SetTimeOut(TimeOut);

            usb.SetUp(); // some registry set-ups

            // Every buffer is pre-filled before the first transfers are submitted.
            for (int i = 0; i < nbufs; ZeroBuf(data[i], _bufsize), i++) ;

            // Raised priority lowers the chance of the host falling behind the stream; the finally
            // block restores it even on an exception.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            try
            {
                using (var buffers = new OverlappedBuffers(_bufsize, nbufs, usb))
                {
                    if (!buffers.StartAll(data))  
                        return -1;	// this can happen if we clog the USB -- flush out and repeat.

                    WaitHandle[] handles = new WaitHandle[2];
                    handles[0] = _Cancel.WaitHandle;

                    int ibuf;
                    // wait on buffers until there's no buffer completed or a Cancel event arrived
                    while (true)    // will be broken by Completion of Isoch Data operation
                    {
                        // The index is captured before waiting, because buffers.Next() moves it at
                        // the end of the loop.
                        ibuf = buffers.Index;
                        // Note: the AsyncWaitHandle of the usbtransfer that started this read is provided
                        handles[1] = buffers.GetWaitHandle();

                        // wait on the Cancel or Read complete event,  note that  STOP is secured by pressing BREAK.
                        int i = WaitHandle.WaitAny(handles);
                        // Cancel sits at index 0, so it wins when both handles are signalled.
                        if (i == 0)
                        {
                            // the cancel event arrived
                            HWEnv.WriteLine("OverlappedIO: Cancel event arrived. Resetting the pipe");
                            usb.AbortPipe(); // here we reset the pipe on the send side (stops Acquiring data)
                            HWEnv.WriteLine("DoReadStreamOverlapped end loop: The Cancel Event arrived");
                            terminatedByOperator = true;
                            break;
                        }

                        uint bytes = _bufsize;
                        uint receivedBytesCnt = 0;

                        if (!buffers.GetData(out bytes))
                        {
                            break;
                        }

                        receivedBytesCnt = bytes;

                        if (bytes != 0)
                        {
                            // The client supplies a replacement buffer for slot ibuf before the
                            // filled one is delivered; the new pointer is then resubmitted.
                            data[ibuf] = _new(ibuf);	// get a new buffer that the client has collected on ibuf 
                            _deliver();		// and deliver the buffer
                            retVal++;
                            if (data[ibuf] == IntPtr.Zero)
                            {
                                HWEnv.WriteErrorLine("DoReadStreamOverlapped end loop: _new returned zero");
                                break;
                            }

                            // The replacement is refilled with SpecialWord before reuse.
                            ZeroBuf(data[ibuf], _bufsize);	// before re-using it, zero it to
                        }
                        else
                        {
                            // An empty read is only counted; the same buffer is resubmitted
                            // unchanged.
                            nzerobufs++;
                        }

                        bytes = _bufsize;

                        // restart the read off ibuf
                        if (!buffers.StartRead(data[ibuf]))
                            break;

                        // A full transfer resets the run of consecutive errors. More than 20 in a
                        // row, or more than 1000 in total, ends the stream.
                        if (receivedBytesCnt == _bufsize)
                        {
                            cur_errcount = 0;
                        }
                        else
                        {
                            ++tot_errcount;
                            ++cur_errcount;
                            if (cur_errcount > 20 || tot_errcount > 1000)
                            {
                                HWEnv.WriteErrorLine("Exceeded Error Count of {0} total error and {1} continuous errors",
                                    tot_errcount, cur_errcount);
                                break;
                            }
                        }

                        buffers.Next();
                    }
                }           // end of using 

                // Both pipe calls run on every non-exception exit from the loop, including after
                // cancellation.
                usb.AbortPipe();
                usb.ResetPipe();
            }
            finally
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
            }

            HWEnv.WriteLine("Number of delivered buffers by DoReadStreamOverlapped: {0}", retVal);

            if (tot_errcount != 0 || cur_errcount != 0)
            {
                HWEnv.WriteErrorLine("Non zero error count(s) of {0} total error; {1} continuous errors"
                    + ", {2} zero bufs", tot_errcount, cur_errcount, nzerobufs);
            }

            if (terminatedByOperator)
                return 0; // the operator terminated the process by pressing "Stop"

            if (usb.ProbablyDisconnected)
                return -1; // this can happen if we clog the USB -- flush out and repeat.
                
            return 1;
        }   // fn DoReadStreamOverlapped
    }			// class OverlappedIsochUSB
}
