/*
 * Declares the WCF contract for a maintenance service: IMaintOperations lists the remotely
 * callable operations, and ZoneInfo is the one custom serialized type, returned by GetZone. A
 * constant holds an interface version number, and the OPER enum names operation codes numbered by
 * declaration order.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace MaintLib
{
    [DataContract]
    public class ZoneInfo
    {
        /// <summary>
        /// DataContractSerializer builds instances without running constructors or field
        /// initializers, so a member missing from the message leaves zone null and gmt
        /// TimeSpan.Zero rather than "" and TimeSpan.MaxValue.
        /// </summary>
        [DataMember]
        public string zone = "";
        [DataMember]
        public TimeSpan gmt = TimeSpan.MaxValue;
        /// <summary>
        /// As the only constructor, it overwrites both initializers, so objects built in code never
        /// keep the default values.
        /// </summary>
        public ZoneInfo(string z, TimeSpan g)
        {
            zone = z;
            gmt = g;
        }
    }

    /// <summary>
    /// Only members marked OperationContract are exposed to clients, and renaming one or changing
    /// its parameters changes the wire contract that existing clients call.
    /// </summary>
    [ServiceContract]
    public interface IMaintOperations
    {
        [OperationContract]
        bool SetTime(string time);
        [OperationContract]
        bool SetZone(string zpath);
        [OperationContract]
        bool NewSoft(string path);
        [OperationContract]
        bool SetSSID(string ssid);
        [OperationContract]
        bool SetPass(string pass);
        [OperationContract]
        bool NextBoot(string sfrSD);
        [OperationContract]
        bool Restore(string filename);
        [OperationContract]
        bool Backup(string filename);
        [OperationContract]
        bool Test(string value);
        [OperationContract]
        bool Ping();
        [OperationContract]
        ZoneInfo GetZone();
        [OperationContract]
        string GetTime();
        [OperationContract]
        int BootDrive();
        [OperationContract]
        bool Transfer(byte[] data, int len, int status);
        [OperationContract]
        string TransferedFileName();
        [OperationContract]
        string GetLog();
        [OperationContract]
        string GetVersion();
        [OperationContract]
        bool SetIp(string ip);
        [OperationContract]
        string GetFileList(string dir);
        [OperationContract]
        bool SystemInstalled();
        [OperationContract]
        int InterfaceVersion();
        /// <summary>
        /// WCF sends out parameters back in the reply message together with the bool result, so the
        /// client gets data only once the call returns.
        /// </summary>
        [OperationContract]
        bool GetFile(out byte[] data, string fn);
        [OperationContract]
        bool ShutDown(bool restart);
        [OperationContract]
        bool NewZendenix(string path);
        [OperationContract]
        bool SetChannel(int ch);
        [OperationContract]
        int GetChannel();
        [OperationContract]
        bool UpdateWiFi(string mac);
        [OperationContract]
        bool InstallPackage(string path);
        [OperationContract]
        string GetWiFiMode();
        [OperationContract]
        bool SetWiFiMode(string m);
        [OperationContract]
        string SupportedChannels(bool aMode);
        /// <summary>
        /// As with GetFile, data comes back in the reply, here next to an int result instead of a
        /// bool.
        /// </summary>
        [OperationContract]
        int ReverseTransfer(string fn, out byte[] data);
        [OperationContract]
        string GetRemovableDrive();
        [OperationContract]
        bool DeleteFile(string _path);
        [OperationContract]
        bool MoveFile(string _pathFrom, string _pathTo);
        [OperationContract]
        bool CopyFile(string _pathFrom, string _pathTo);
        [OperationContract]
        string GetDirList(string dir);
        [OperationContract]
        bool DeleteDir(string _path);
        [OperationContract]
        bool MoveDir(string _pathFrom, string _pathTo);
        [OperationContract]
        bool CopyDir(string _pathFrom, string _pathTo);
        [OperationContract]
        bool GetWiFiOn();
        [OperationContract]
        bool SetWiFiOn(bool on);
        [OperationContract]
        bool EnableExFat();
        [OperationContract]
        string GetMac();
        [OperationContract]
        bool SetMac(string mac);
    }

    public static class MaintInterfaceVersionStatic
    {
        /// <summary>
        /// A const is copied into every assembly compiled against it, so a client built earlier
        /// keeps the old number until it is rebuilt.
        /// </summary>
        public const int InterfaceVersion = 14;
    }

    /// <summary>
    /// Values come from declaration order starting at Undefined = 0, so NextBoot is 6, and
    /// inserting or removing a member shifts every later code and the numbers in the trailing
    /// comments.
    /// </summary>
    public enum OPER
    {
        Undefined,
        SetTime,
        SetZone,
        NewSoft,
        SetSSID,
        SetPass,
        NextBoot, // 6
        Restore, // 7
        Backup, // 8
        Test, // 9
        Ping, // 10
        GetZone, // 11
        GetTime, // 12
        BootDrive, // 13
        Transfer,// 14
        GetLog, // 15
        GetVersion, // 16
        SetIp, // 17
        GetFileList, // 18
        SystemInstalled, // 19
        InterfaceVersion, // 20
        GetFiles, // 21
        ShutDown, // 22
        NewZendenix, // 23
        SetChannel, // 24
        GetChannel, // 25
        UpdateWiFi, // 26
        Debian, // 27
        SetWiFiMode, // 28
        GetWiFiMode, // 29
        SupportedChannels, // 30
        CopyFiles, // 31
        MoveFiles, // 32
        DelFiles, // 33
        GetDirs, // 34
        GetWiFiOn, // 35
        SetWiFiOn, // 36
        EnableExFat, // 37
        /// <summary>
        /// As the last of 39 members, SetMac takes the highest value, 38.
        /// </summary>
        SetMac // 38
    }
}
