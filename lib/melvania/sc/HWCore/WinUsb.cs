/*
 * Declares the winusb.dll entry points that UsbComWin calls, a SafeHandle subclass that frees the
 * WinUSB interface handle, and the setup packet passed to control transfers. Every import sets
 * SetLastError, which is what makes Marshal.GetLastWin32Error return the codes that callers check,
 * such as 6, 22 and 997.
 */
#region Using Directives

using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using melvania.lib.HWEnv;

#endregion Using Directives

namespace melvania.sc.HWCore
{
    #region WinUsb Class

    public class WinUsb
    {
        #region PInvoke Methods

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_FlushPipe(
            SafeWinUsbHandle InterfaceHandle,
            byte PipeID);

        [DllImport("winusb.dll", SetLastError = true )]
        public static extern bool WinUsb_ResetPipe(
            SafeWinUsbHandle InterfaceHandle,
            byte PipeID);

        [DllImport("winusb.dll", SetLastError = true )]
        public static extern bool WinUsb_AbortPipe(
            SafeWinUsbHandle InterfaceHandle,
            byte PipeID);

        /// <summary>
        /// The marshaller builds the SafeWinUsbHandle for the out parameter through its private
        /// parameterless constructor.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_Initialize(
            SafeFileHandle DeviceHandle,
            out SafeWinUsbHandle InterfaceHandle);
            
        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_ControlTransfer(
            SafeWinUsbHandle InterfaceHandle,
            WINUSB_SETUP_PACKET SetupPacket,
            IntPtr Buffer,
            uint BufferLength,
            out uint LengthTransferred,
            IntPtr over);
        
        [DllImport("winusb.dll", SetLastError = true )]
        public static extern bool WinUsb_Free(
            IntPtr InterfaceHandle);
        
        /// <summary>
        /// Reports the byte count directly through an out parameter, which suits synchronous reads
        /// and writes.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_ReadPipe(
            SafeWinUsbHandle InterfaceHandle,
            byte PipeID,
            IntPtr Buffer,
            int BufferLength,
            out int LengthTransferred,
            IntPtr over);

        /// <summary>
        /// Takes the count as a raw pointer so overlapped reads can pass IntPtr.Zero and collect
        /// the length later from WinUsb_GetOverlappedResult.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_ReadPipe(
            SafeWinUsbHandle InterfaceHandle,
            byte PipeID,
            IntPtr Buffer,
            int BufferLength,
            IntPtr LengthTransferred,
            IntPtr over);

        /// <summary>
        /// Value is passed by reference, with ValueLength giving its size. Callers here always pass
        /// a 4-byte uint.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_SetPipePolicy(
            SafeWinUsbHandle InterfaceHandle,
            byte PipeID,
            uint PolicyType,
            uint ValueLength,
            ref uint Value);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_WritePipe(
            SafeWinUsbHandle InterfaceHandle,
            byte PipeID,
            IntPtr Buffer,
            int BufferLength,
            out int LengthTransferred,
            IntPtr over);

        /// <summary>
        /// A nonzero bWait makes the call block until the overlapped operation completes.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_GetOverlappedResult(SafeWinUsbHandle InterfaceHandle, IntPtr lpOverlapped, ref int lpNumberOfBytesTransferred, int bWait);

        #endregion PInvoke Methods

    }

    #endregion WinUsb Class

    #region SafeWinUsbHandle class

    /// <summary>
    /// Handle values of 0 or -1 count as invalid, which Connected relies on. ownsHandle true means
    /// ReleaseHandle runs on Close or finalization.
    /// </summary>
    public class SafeWinUsbHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        SafeWinUsbHandle()
            : base(true)
        {}

        protected override bool ReleaseHandle()
        {
            // The release result is WinUsb_Free's return value, so a false result is reported as a
            // failed release.
            return WinUsb.WinUsb_Free(this.handle );
        }
    }

    #endregion SafeWinUsbHandle class

    /// <summary>
    /// The setup packet of a control transfer, as winusb takes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WINUSB_SETUP_PACKET
    {
        /// <summary>
        /// Pack = 1 keeps the struct at 8 bytes (1+1+2+2+2), matching the USB setup packet fields
        /// bmRequestType, bRequest, wValue, wIndex and wLength.
        /// </summary>
        public byte RequestType;
        public byte Request;
        public ushort Value;
        public ushort Index;
        public ushort Length;
    }
}
