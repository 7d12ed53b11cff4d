/*
 * Reads, through SetupAPI, information about the installed driver of the first present device that
 * exposes a given device interface class. getInfo enumerates the device set, turns on the install
 * flags for excluded and installed drivers, builds the compatible driver list and copies its first
 * entry into the static DriverInfoData. WriteDriverInfo calls it for a fixed interface GUID and
 * prints that entry's date and description. DriverInfoData is shared state and holds a result only
 * after getInfo returns true.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace melvania.lib.HWEnv
{
	public class DriverInfo
	{
		public DriverInfo()
		{
		}
		#region WinAPI
		private const int DIGCF_PRESENT = 0x2;
		private const int DIGCF_INTERFACEDEVICE  = 0x00000010;
		private const int DI_FLAGSEX_ALLOWEXCLUDEDDRVS  = 0x00000800;
		private const int SPDIT_COMPATDRIVER   = 2;
		private const int DI_FLAGSEX_INSTALLEDDRIVER          = 0x04000000;

		[DllImport("setupapi.dll", EntryPoint="SetupDiGetClassDevsA")] 
		private static extern IntPtr SetupDiGetClassDevsA(ref System.Guid classGuid, uint enumerator, IntPtr hwndParent, uint flags);

		[DllImport("setupapi.dll", EntryPoint="SetupDiEnumDeviceInfo")] 
		private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, SP_DEVINFO_DATA deviceInfoData);

		[DllImport("setupapi.dll", EntryPoint="SetupDiDestroyDeviceInfoList")] 
		private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

		/// <summary>
		/// Declared as classes so each is passed to the native calls by reference; cbSize is set
		/// before each is used.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)] 
			public class SP_DEVINFO_DATA
		{
			public int cbSize;
			public Guid ClassGuid;
			public int DevInst;
			public ulong Reserved;
		}

		[DllImport("setupapi.dll", EntryPoint="SetupDiGetDeviceInstallParams")] 
		private static extern bool SetupDiGetDeviceInstallParams(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, [In, Out] SP_DEVINSTALL_PARAMS deviceInstallParams);

		[StructLayout(LayoutKind.Sequential)] 
			public class SP_DEVINSTALL_PARAMS
		{
			public int cbSize;
			public int Flags;
			public int FlagsEx;
			public int hwndParent;
			public int InstallMsgHandler;
			public int InstallMsgHandlerContext;
			public int FileQueue;
			public int ClassInstallReserved;
			public int Reserved;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string DriverPath;
		}

		[DllImport("setupapi.dll", EntryPoint="SetupDiSetDeviceInstallParams")] 
		private static extern bool SetupDiSetDeviceInstallParams(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, SP_DEVINSTALL_PARAMS deviceInstallParams);

		[DllImport("setupapi.dll", EntryPoint="SetupDiBuildDriverInfoList")] 
		private static extern bool SetupDiBuildDriverInfoList(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, uint driverType);

		[DllImport("setupapi.dll", EntryPoint="SetupDiEnumDriverInfo")] 
		private static extern bool SetupDiEnumDriverInfo(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, uint driverType, uint memberIndex, [In, Out] SP_DRVINFO_DATA driverInfoData);

		[StructLayout(LayoutKind.Sequential)] 
			public class SP_DRVINFO_DATA
		{
			public int cbSize = 796;
			public int DriverType;
			public int Reserved;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string   Description;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string   MfgName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string   ProviderName;
			public System.Runtime.InteropServices.ComTypes.FILETIME DriverDate;
			public long DriverVersion;
		}


		#endregion



		/// <summary>
		/// Filled by getInfo and read by WriteDriverInfo; if getInfo fails, the fields keep their
		/// previous or default values.
		/// </summary>
		private static DriverInfo.SP_DRVINFO_DATA DriverInfoData =  new SP_DRVINFO_DATA();

		public static bool getInfo(System.Guid guid)
		{
			SP_DEVINFO_DATA DeviceInfoData=  new SP_DEVINFO_DATA();
			SP_DEVINSTALL_PARAMS DeviceInstallParams = new SP_DEVINSTALL_PARAMS();
			// The enumerator argument 0 passes no enumerator filter. DIGCF_PRESENT limits the set
			// to devices now present, and DIGCF_INTERFACEDEVICE treats guid as a device interface
			// class.
			IntPtr hDevInfo = SetupDiGetClassDevsA(ref guid, 0, IntPtr.Zero, DIGCF_PRESENT | DIGCF_INTERFACEDEVICE );
			// -1 is INVALID_HANDLE_VALUE, returned when the device set cannot be created.
			if(hDevInfo.ToInt32()==-1) return false;
			DeviceInfoData.cbSize=28;
			DeviceInfoData.ClassGuid =System.Guid.Empty; // optional
			// Only index 0 is read, so only the first matching device is examined.
			bool fSuccess = SetupDiEnumDeviceInfo(hDevInfo, 0, DeviceInfoData);
			if(!fSuccess) 
			{
				SetupDiDestroyDeviceInfoList(hDevInfo);
				return false;
			}
			DeviceInstallParams.cbSize=Marshal.SizeOf(DeviceInstallParams);
			if(!SetupDiGetDeviceInstallParams(hDevInfo,DeviceInfoData,DeviceInstallParams))
				return false;
			// The extended flags are added to the values just read rather than replacing them.
			// They are written back before the list is built, so the build uses them.
			DeviceInstallParams.FlagsEx|=DI_FLAGSEX_ALLOWEXCLUDEDDRVS|DI_FLAGSEX_INSTALLEDDRIVER;
			if(SetupDiSetDeviceInstallParams(hDevInfo,DeviceInfoData,DeviceInstallParams))
			{
				if(!SetupDiBuildDriverInfoList(hDevInfo, DeviceInfoData, SPDIT_COMPATDRIVER))
					return false;
				// Index 0 takes the first entry of the compatible driver list, and [In, Out]
				// copies the native fields back into DriverInfoData.
				if(!SetupDiEnumDriverInfo(hDevInfo, DeviceInfoData, SPDIT_COMPATDRIVER,0,DriverInfoData))
					return false;
				return true;
			}
			return false;
		}

		public static bool WriteDriverInfo(TextWriter tw)
		{
			tw.WriteLine("Driver information:");
			Guid g=new Guid("2efece59-aa19-417b-84ca-25d9459925ea");
			try
			{
				if(!DriverInfo.getInfo(g))
				{
					tw.WriteLine("Not found");
					return false;
				}
				// The FILETIME halves are ints, so the low half goes through uint to avoid sign
				// extension: a low half of -1 adds 4,294,967,295 instead of subtracting 1. The sum
				// counts 100-nanosecond intervals in UTC.
				long l=((long)DriverInfoData.DriverDate.dwHighDateTime<<32)+(long)(uint)DriverInfoData.DriverDate.dwLowDateTime;
				System.DateTime dt=System.DateTime.FromFileTimeUtc(l);
				tw.WriteLine("DriverDate    {0}",dt);
				tw.WriteLine("Description    {0}",DriverInfoData.Description);
			}
			catch(Exception ex)
			{
				// Any exception from the interop calls is reported on the writer and yields false.
				tw.WriteLine("Error:    {0}",ex.Message);
				return false;
			}
			return true;
		}
	}
}
