/*
 * Wraps one asynchronous LibUsb read into caller-supplied memory: StartRead submits a transfer of
 * the fixed length, GetWaitHandle exposes its completion handle, and GetReadResult waits for it
 * and returns the byte count. Each new read, and each result, releases the previous transfer.
 */
using System;

using LibUsbDotNet;
using LibUsbDotNet.Main;


using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    // A buffer object suitable for asynchronous read operations on an UsbEndpointReader object
    public class UsbBuf : IUsbBuf, IDisposable
    {
        private UsbEndpointReader Reader;
        private UsbComLib dev;
        private Int32 Length; // expected Length of data to be read

        private UsbTransfer Transfer;

        /// <summary>
        /// Memory belongs to the caller; Free and Dispose release only the transfer, never this
        /// buffer.
        /// </summary>
        IntPtr mem;

        int id;
        public UsbBuf(UsbComLib dev, Int32 len, int id = 0)
        {
            this.dev = dev;
            this.id = id;
            this.Reader = dev.GetReader();
            this.Length = len;
        }

        public int Id { get { return id; } }

        public void Dispose()
        {
            Free();
        }

        public void StartRead(IntPtr newmem)
        {
            Free();
            mem = newmem;
            dev.CheckError(
                Reader.SubmitAsyncTransfer(mem, 0, Length, dev.TimeOut, out Transfer),
                "SubmitAsyncTransfer");
        }

        public Int32 GetReadResult()
        {
            Int32 bytes;
            ErrorCode ec = Transfer.Wait(out bytes);
            Free();
            // Logged, not thrown, as in UsbBufWin: the stream loop counts a short read as an error.
            if (ec != ErrorCode.None)
                HWEnv.WriteErrorLine("UsbBuf[{0}]: Transfer.Wait: LibUsb error: {1}", id, ec);
            return bytes;
        }

        public System.Threading.WaitHandle GetWaitHandle()
        {
            // Valid only after StartRead and before GetReadResult or Free, since both of those
            // dispose the transfer.
            if (Transfer == null)
                throw new ApplicationException("UsbBuf: internal error -- null Transfer");
            return Transfer.AsyncWaitHandle;
        }

        public void Abort()
        {
            // Aborts the endpoint reader itself rather than only this buffer's transfer.
            Reader.Abort();
        }

        public void Free()
        {
            if (Transfer != null)
            {
                Transfer.Dispose();
                Transfer = null;
            }
        }
    }
}
