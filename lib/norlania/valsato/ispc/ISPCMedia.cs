/*
 * Declares the storage-media contract: readiness, presence and removability checks, size and
 * free-space figures, file reads, listing and deletion, and work, log and scan folder lookup.
 * Members marked OperationContract are exposed to WCF clients. The others, such as the log
 * writers, volume flushing and dismounting, can only be called by in-process code that holds the
 * interface.
 */
using System.ServiceModel;
using System.IO;
using norlania.lib.system;

namespace norlania.valsato.ispc
{

    [ServiceContract]
    public interface ISPCMedia
    {
        [OperationContract]
        bool IsMediaReady();
        [OperationContract]
        void CheckMediaState();
        [OperationContract]
        bool IsMediaRemovable();
        [OperationContract]
        bool IsMediaPresent();
        [OperationContract]
        long GetFreeSpace();
        [OperationContract]
        byte[] GetContentBytes( string path );
        [OperationContract]
        string GetContentString( string path );
        [OperationContract]
        bool DeleteFile(string path);
        [OperationContract]
        string[] GetFilesList( string path, string mask );
        [OperationContract]
        string GetScanDrive( string path );
        [OperationContract]
        string GetRemovableDrive();
        [OperationContract]
        long GetTotalSize();
        [OperationContract]
        string GetWorkFolder();
        /// <summary>
        /// GetLogFolder down to DismountAll carry no OperationContract, so a WCF client proxy
        /// generated from this contract does not contain them.
        /// </summary>
        string GetLogFolder();
		string GetLogFolderX( string _drive );
        string GetConnectionInfoString( );
        [OperationContract]
        void SetApplicationFolder( string _path );
        void CheckDisk();
        bool ForceCheckDisk { get; set; }
		/// <summary>
		/// The JetBrains NotNull annotation tells static analysis that the returned path is never
		/// null; nothing enforces it at run time.
		/// </summary>
		[JetBrains.Annotations.NotNull]
		string SetC3DPath( string _path );
		string GetC3DPath( );
        bool IsMediaWriteProtected();
        void SetMediaConnectionState( bool _connected );
        IEnvironmentDescription Environment {get; }
        TextWriter LogInf { get; set; }
        TextWriter LogX { get; set; }
        void FlushVolume();
        void DismountAll();
        [OperationContract]
        DriveFormat GetDriveFormat();
    }
}
