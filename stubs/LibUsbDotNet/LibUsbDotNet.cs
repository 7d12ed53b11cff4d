// Stand-in for the LibUsbDotNet USB library (UsbComLib, UsbBuf in 026 reach the scanner head
// through it on Linux). Only the members the project calls. No USB bus is reached: the device list
// is empty, so no scanner is ever found and opening one fails as with no scanner plugged in.
using System;
using System.Collections.Generic;
using System.Threading;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        static readonly UsbRegDeviceList s_devices = new UsbRegDeviceList();

        /// <summary>The devices on the bus: none here.</summary>
        public static UsbRegDeviceList AllDevices { get { return s_devices; } }

        public static void Exit() { }

        public abstract UsbDeviceInfo Info { get; }
        public abstract bool IsOpen { get; }
        public abstract bool Close();
        public abstract bool ControlTransfer(ref UsbSetupPacket setupPacket, object buffer, int bufferLength, out int lengthTransferred);
        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);
        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);
    }

    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
        bool ReleaseInterface(int interfaceID);
    }

    public class UsbDeviceInfo
    {
        public UsbDeviceDescriptor Descriptor { get; private set; }
        public string ManufacturerString { get; private set; }
        public string ProductString { get; private set; }
    }

    public class UsbDeviceDescriptor
    {
        public short VendorID { get; private set; }
        public short ProductID { get; private set; }
        public short BcdDevice { get; private set; }
    }

    public abstract class UsbEndpointWriter
    {
        public abstract ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength);
    }

    public abstract class UsbEndpointReader
    {
        public abstract ErrorCode Read(byte[] buffer, int offset, int count, int timeout, out int transferLength);
        public abstract ErrorCode SubmitAsyncTransfer(IntPtr buffer, int offset, int length, int timeout, out UsbTransfer transferContext);
        public abstract bool Reset();
        public abstract bool Flush();
        public abstract bool Abort();
    }

    public abstract class UsbTransfer : IDisposable
    {
        public abstract WaitHandle AsyncWaitHandle { get; }
        public abstract ErrorCode Wait(out int transferredCount);
        public abstract void Dispose();
    }
}

namespace LibUsbDotNet.Main
{
    public enum ErrorCode
    {
        None = 0,
        DeviceNotFound = -5,
    }

    public enum ReadEndpointID : byte
    {
        Ep02 = 0x82,
    }

    public enum WriteEndpointID : byte
    {
        Ep02 = 0x02,
    }

    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Value;
        public short Index;
        public short Length;

        public UsbSetupPacket(byte requestType, byte request, int value, int index, int length)
        {
            RequestType = requestType;
            Request = request;
            Value = (short)value;
            Index = (short)index;
            Length = (short)length;
        }
    }

    /// <summary>Selects devices by vendor and product id.</summary>
    public class UsbDeviceFinder
    {
        public int Vid { get; private set; }
        public int Pid { get; private set; }

        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }
    }

    /// <summary>A device on the bus, before it is opened.</summary>
    public abstract class UsbRegistry
    {
        public abstract bool Open(out UsbDevice usbDevice);
    }

    public class UsbRegDeviceList : List<UsbRegistry>
    {
        public UsbRegDeviceList FindAll(UsbDeviceFinder finder)
        {
            // No device is on the bus, so no device matches.
            return new UsbRegDeviceList();
        }

        public UsbRegistry Find(UsbDeviceFinder finder)
        {
            return null;
        }
    }
}
