using System;
using System.IO;
using System.Runtime.InteropServices;

namespace melvania.lib.HWEnv
{
  /// <summary>
  /// Reads the compatible driver of the first present device of a device interface class through
  /// SetupAPI.
  /// </summary>
  public class DriverInfo
  {
    //
    //Flags for SP_DEVINFO_DATA Interface buttons
    //
    const int DIGCF_PRESENT = 0x2;
    const int DIGCF_INTERFACEDEVICE = 0x10;
    //Flags for SP_DEVINSTALL_PARAMS
    const int DI_FLAGSEX_ALLOWEXCLUDEDDRVS = 0x0800;
    //Flags for SetupDiBuildDriverInfoList
    const int SPDIT_COMPATDRIVER = 0x00000002;
    //Flags for SP_DEVINSTALL_PARAMS
    const int DI_FLAGSEX_INSTALLEDDRIVER = 0x04000000;

    /// <summary>
    /// ANSI entry point; the structures below use the 32-bit ANSI layouts.
    /// </summary>
    [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevsA")]
    private static extern IntPtr SetupDiGetClassDevsA(ref //class GUID
      Guid ClassGuid, //enumeration
      UInt32 Enumerator, //Parent window
      IntPtr hwndParent, //Flags describing what to enumerate.
      UInt32 Flags);

    [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo")]
    private static extern bool SetupDiEnumDeviceInfo(//Handle to Device Information
      IntPtr DeviceInfoSet, //index to SP_DEVINFO_DATA structure
      UInt32 MemberIndex, //SP_DEVINFO_DATA structure
      SP_DEVINFO_DATA DeviceInfoData);

    /// <summary>
    /// Destroys a Device Information Set
    /// </summary>
    /// <param name="DeviceInfoSet">Handle For A Device Information Set</param>
    /// <returns>Unmanaged BOOL</returns>
    [DllImport("setupapi.dll")]
    private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

    [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInstallParams")]
    private static extern bool SetupDiGetDeviceInstallParams(//Handle to Device Information
      IntPtr DeviceInfoSet, //Device Info Data
      DriverInfo.SP_DEVINFO_DATA DeviceInfoData,[In, Out] DriverInfo.SP_DEVINSTALL_PARAMS DeviceInstallParams);

    [DllImport("setupapi.dll", EntryPoint = "SetupDiSetDeviceInstallParams")]
    private static extern bool SetupDiSetDeviceInstallParams(IntPtr DeviceInfoSet, DriverInfo.SP_DEVINFO_DATA DeviceInfoData, DriverInfo.SP_DEVINSTALL_PARAMS DeviceInstallParams);

    [DllImport("setupapi.dll", EntryPoint = "SetupDiBuildDriverInfoList")]
    private static extern bool SetupDiBuildDriverInfoList(//Handle to Device Information
      IntPtr DeviceInfoSet, //Device Info Data
      DriverInfo.SP_DEVINFO_DATA DeviceInfoData, //Flags describing driver type
      UInt32 DriverType);

    [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDriverInfo")]
    private static extern bool SetupDiEnumDriverInfo(//Handle to Device Information
      IntPtr DeviceInfoSet, //Device Info Data
      DriverInfo.SP_DEVINFO_DATA DeviceInfoData, //Flags describing driver type
      UInt32 DriverType, //index
      UInt32 MemberIndex, [In, Out] DriverInfo.SP_DRVINFO_DATA DriverInfoData);
    /// <summary>
    /// Declared as classes so the native side receives a pointer. [In, Out] copies the results back
    /// into the managed object.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SP_DEVINFO_DATA
    {
      public int cbSize;
      public System.Guid ClassGuid;
      public int DevInst;
      public UInt64 Reserved;
    }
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
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string DriverPath;
    }
    [StructLayout(LayoutKind.Sequential)]
    public class SP_DRVINFO_DATA
    {
      /// <summary>
      /// 796 is the 32-bit ANSI size: 4 + 4 + 4 + 3 * 256 + 8 + 8. SetupAPI rejects a cbSize that
      /// does not match.
      /// </summary>
      public int cbSize = 796;
      public int DriverType;
      public int Reserved;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string Description;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string MfgName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string ProviderName;
      public System.Runtime.InteropServices.ComTypes.FILETIME DriverDate;
      public long DriverVersion;
    }
    //Driver information object
    private static SP_DRVINFO_DATA DriverInfoData = new SP_DRVINFO_DATA();
    /// <summary>
    /// Populates the DriverInfoData with Driver Information
    /// </summary>
    /// <param name="guid">DeviceClass from the constnts class</param>
    /// <returns><c>True</c> method succeeds</returns>
    public static bool getInfo(Guid guid)
    {
      //fills SP_DEVINFO_DATA
      SP_DEVINFO_DATA devInfoData = new SP_DEVINFO_DATA();
      SP_DEVINSTALL_PARAMS devParams = new SP_DEVINSTALL_PARAMS();
      //get handle to the deviceinfo structure with the installed devices matchign the device class guid that were found 
      IntPtr hDevInfo = SetupDiGetClassDevsA(ref guid, 0, IntPtr.Zero, DIGCF_PRESENT | DIGCF_INTERFACEDEVICE);
      // -1 is INVALID_HANDLE_VALUE.
      if ((hDevInfo.ToInt32() == -1))
        return false;
      // 28 is the 32-bit native size: 4 + 16 + 4 + 4.
      devInfoData.cbSize = 28;
      devInfoData.ClassGuid = Guid.Empty;
      // Only the first device, at index 0, is inspected.
      if (!SetupDiEnumDeviceInfo(hDevInfo, 0, devInfoData))
      {
        SetupDiDestroyDeviceInfoList(hDevInfo);
        return false;
      }
      // 296 is nine 4-byte fields (36) plus the 260-character DriverPath.
      devParams.cbSize = 296;
      if (!SetupDiGetDeviceInstallParams(hDevInfo, devInfoData, devParams))
        return false;
      // The flags must be stored before SetupDiBuildDriverInfoList so that the list includes
      // excluded drivers and the installed driver.
      devParams.FlagsEx = (devParams.FlagsEx | (DI_FLAGSEX_ALLOWEXCLUDEDDRVS | DI_FLAGSEX_INSTALLEDDRIVER));
      //this method sets all the device params of the currently selected DEVINFO element.
      //set our flags in the installparams
      if (SetupDiSetDeviceInstallParams(hDevInfo, devInfoData, devParams))
      {
        //adds driverinfostructure to the device info set for each driver installed for the device.
        if (!SetupDiBuildDriverInfoList(hDevInfo, devInfoData, SPDIT_COMPATDRIVER))
          return false;
        // The result goes into the static DriverInfoData, which every call shares.
        if (!SetupDiEnumDriverInfo(hDevInfo, devInfoData, SPDIT_COMPATDRIVER, 0, DriverInfoData))
          return false;
        return true;
      }
      else
      {
        return false;
      }
    }
    public static bool WriteDriverInfo(TextWriter tw)
    {
      tw.WriteLine("Driver information:");
      try
      {
        if (!getInfo(new System.Guid("2efece59-aa19-417b-84ca-25d9459925ea")))
        {
          tw.WriteLine("Not found");
          return false;
        }
        // FILETIME counts 100-ns intervals since 1601 UTC, split into high and low 32-bit halves.
        Int64 datetimefileformat =
        ((Int64)DriverInfoData.DriverDate.dwHighDateTime << 32) +
        unchecked((UInt32)DriverInfoData.DriverDate.dwLowDateTime);
        DateTime dt = DateTime.FromFileTimeUtc(datetimefileformat);
        tw.WriteLine("DriverDate    {0}", dt);
        tw.WriteLine("Description    {0}",
        DriverInfoData.Description);
      }
      catch (Exception e)
      {
        tw.WriteLine("Error:    {0}", e.Message);
        return false;
      }
      return true;
    }
  }
}
