/*
 * Implements the UsbCom transport on LibUsbDotNet for devices matching one vendor/product ID pair.
 * FindDevices caches matching registry entries in devs. Open picks an entry, opens it, sets
 * configuration 1, claims interface 0 and keeps the entry in devreg so Reopen can return to the
 * same device. Control transfers open the first device if none is open. Pipe transfers use a fixed
 * 500 ms timeout and turn LibUsb error codes into exceptions. Dispose and the finalizer both go
 * through Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore {
    public class UsbComLib : UsbCom {
	protected UsbDevice Dev=null;
	protected UsbDeviceFinder finder;
	/// <summary>
	/// Set by Open(UsbRegistry) and cleared by Close, so Reopen falls back to a fresh search
	/// whenever it is null.
	/// </summary>
	protected UsbRegistry devreg=null;

	protected int timeout=0;
	public int TimeOut { get { return timeout; } }
		
	protected UsbRegistry[] devs=new UsbRegistry[0];


	public UsbComLib(int VID, int PID) {
	    finder=new UsbDeviceFinder(VID,PID);
	    // Hands the static FinalDispose to UsbCom as its final dispose handler.
	    UsbCom.FinalDisposeHandler=FinalDispose;
	}

	protected static void ProcessExitHandler(object sender, EventArgs ea) {
	    CriticalMessage("Process exit handler started");
	    UsbDevice.Exit();
	    CriticalMessage("Process exit handler completed");
	}

	public static void FinalDispose() {
	    CriticalMessage("UsbComLib: final dispose started");
	    UsbDevice.Exit();
	    CriticalMessage("UsbComLib: final dispose completed");
	}

	/// <summary>
	/// Errors from HWEnv are swallowed so these shutdown messages never throw.
	/// </summary>
	protected static void CriticalMessage(string msg) {
	    if(ConsoleTrace) { Console.WriteLine(msg); }
	    try {
		HWEnv.WriteLine(msg);
	    } catch { }
	}

	public static void List() {
	    UsbDevice dev;
	    UsbRegDeviceList devList=UsbDevice.AllDevices;
	    foreach(UsbRegistry reg in devList) {
		if(reg.Open(out dev)) {
		    Console.WriteLine("{0:X}:{1:X} - {2}:{3}, BCD {4}", 
				      dev.Info.Descriptor.VendorID,
				      dev.Info.Descriptor.ProductID,
				      dev.Info.ManufacturerString,
				      dev.Info.ProductString,
				      dev.Info.Descriptor.BcdDevice);
		    dev.Close();
		}
	    }
	}

	public override int FindDevices() {
	    // Replaces the cached list; indices passed to Open(int) refer to this array.
	    devs=UsbDevice.AllDevices.FindAll(finder).ToArray();
	    return DeviceCount;
	}

	public override int DeviceCount { get { return devs.Length; } }
		
	public override void Open(int devnum) {
	    if(devnum<0 || devnum>=DeviceCount) { throw new ArgumentOutOfRangeException("devnum","Device number out of range"); }
	    Open(devs[devnum]);
	}

	public override void Open() {
	    // Closes first, then searches anew and opens the first match; throws if nothing matches.
	    Close();
	    if(FindDevices()==0) { throw new ApplicationException("UsbComLib: device(s) not found"); }
	    Open(0);
	}

	public override void Reopen() {
	    if(devreg!=null) { Open(devreg); }
	    else { Open(); }
	}

	public override void Close() {
	    // Cleared before closing, so after Close a Reopen searches again instead of reusing the
	    // old entry.
	    devreg=null;
	    if(Dev!=null) {
		if(Dev.IsOpen) {
		    IUsbDevice wholeUsbDevice = Dev as IUsbDevice;
		    if (!ReferenceEquals(wholeUsbDevice, null)) {
			wholeUsbDevice.ReleaseInterface(0);
		    }
		    HWEnv.WriteLine("Closing usb device {0}",new System.Diagnostics.StackTrace());
		    Dev.Close();
		}
		Dev=null;
	    }

	}

	public override bool IsPresent()
	{
	    try {
		return UsbDevice.AllDevices.Find(finder) != null;
	    } catch (Exception ex) {
		HWEnv.WriteLine("Error in IsPresent: {0}", ex.Message);
	    }
	    return false;
	}

	public override bool Connected { get { return Dev!=null && Dev.IsOpen; } }

#region communication function implementation
	public override bool InitWinUsbHardware(string path) {
	    // STUB  this function is for the WinUSB driver only!!!
	    return true;
	}

	public override bool ControlTransfer(int type, int rqst, int val, int index, ref uint actlen, [JetBrains.Annotations.NotNull] byte[] data, uint len)
	{
	    int transferred;
	    // The packet length comes from len, not data.Length; for example, a 64-byte buffer with
	    // len 8 moves at most 8 bytes.
	    UsbSetupPacket pkt=new UsbSetupPacket((byte)type,(byte)rqst,val,index,(int)len);
	    // With no device, Open searches and opens the first match, and it throws when none is
	    // found.
	    if(Dev==null) {
		HWEnv.WriteErrorLine("Null usb device - reopening {0}",new System.Diagnostics.StackTrace(true));
		Open();
		if(Dev==null) {
		    HWEnv.WriteErrorLine("Null usb device {0}",new System.Diagnostics.StackTrace(true));
		    return false;
		}
	    }
	    bool res=Dev.ControlTransfer(ref pkt,data,(int)len,out transferred);
	    // actlen is written only on success and otherwise keeps the caller's value.
	    if(res) { actlen=(uint)transferred; }
	    return res;
	}

	public override bool ControlTransfer(int type, int req, int val, int index, ref uint len, [JetBrains.Annotations.NotNull] byte[] data)
	{
	    // Uses the whole buffer as the transfer length.
	    return ControlTransfer(type,req,val,index,ref len,data,(uint)data.Length);
	}

	public override void WritePipe(byte pipe, byte[] data, int len, out int lenout)
	{
	    UsbEndpointWriter writer=Dev.OpenEndpointWriter((WriteEndpointID)pipe);
	    // Fixed 500 ms timeout; any error code other than None throws through CheckError.
	    ErrorCode ec=writer.Write(data,0,len,500,out lenout);
	    CheckError(ec,"WritePipe");
	}

	public override void ReadPipe(byte pipe, byte[] data, out int actlen) {
	    UsbEndpointReader reader=Dev.OpenEndpointReader((ReadEndpointID)pipe);
	    ErrorCode ec=reader.Read(data,0,data.Length,500,out actlen);
	    CheckError(ec,"ReadPipe");
	}

	public override bool ResetPipe()
	{
	    UsbEndpointReader reader=GetReader();
	    return reader.Reset();
	}

	public override bool FlushPipe()
	{
	    UsbEndpointReader reader=GetReader();
	    return reader.Flush();
	}

	public override bool AbortPipe()
	{
	    UsbEndpointReader reader=GetReader();
	    return reader.Abort();
	}

	public override IUsbBuf GetBuf(int len,int id=0) {
	    return new UsbBuf(this,len,id);
	}

	public override void Free() { Dispose(); }

	public override bool SetTimeOut(int ms) {
	    if(ms<0) { throw new ArgumentOutOfRangeException("ms", "negative USB timeout value"); }
	    timeout=ms;
	    return true;
	}

	public override bool SetUp() { return true; }
#endregion

	protected void Open(UsbRegistry reg) {
	    Close();
	    devreg=reg;
	    // LibUsb fills Dev through the out parameter; InitDev throws if it stays null.
	    reg.Open(out Dev);
	    InitDev();
	}

	protected void InitDev() {
	    if(Dev==null) {
            throw new Exception("UsbComLib: can't open device");
	    }
	    IUsbDevice wholeUsbDevice = Dev as IUsbDevice;
	    // Setting the configuration and claiming the interface are done only for devices exposing
	    // IUsbDevice.
	    if (!ReferenceEquals(wholeUsbDevice, null)) {
		wholeUsbDevice.SetConfiguration(1);
		wholeUsbDevice.ClaimInterface(0);
	    }
	}

	~UsbComLib() {
	    Dispose(false);
	}
	protected void Dispose(bool disposing) {
	    Close();
	}

	public override void Dispose() {
	    Dispose(true);
	    GC.SuppressFinalize(this);
	}

	//helper functions
	public void CheckError(ErrorCode rc,string msg="") {
	    if(rc==ErrorCode.None) { return; }
	    // For example, msg "ReadPipe" with IoTimedOut gives "ReadPipe: LibUsb error: IoTimedOut",
	    // and an empty msg drops both the prefix and the colon.
	    throw new ApplicationException(string.Format("{1}{2}LibUsb error: {0}",rc,msg,msg==""?"":": "));
	}

	/// <summary>
	/// ResetPipe, FlushPipe and AbortPipe all act on this endpoint 2 reader.
	/// </summary>
	public UsbEndpointReader GetReader() { return Dev.OpenEndpointReader(ReadEndpointID.Ep02); }

		
    };
}
