/*
 * Points the media interface at a removable drive and sends scan, log and file paths to that
 * drive's root. GetRemovableDriveX finds the drive and caches it in saveDI. On Unix it picks the
 * largest mount under /media or /run/media, and on Windows the first ready drive of type
 * Removable. SetMediaConnectionState keeps the connection flag in step with that cache, and it
 * clears the cache on disconnect. Most queries rescan first, and updatePath rejects paths that
 * resolve outside the drive. On Unix, check-disk, flush and dismount do nothing. Scanning and
 * CheckDisk lock the same instance, so they never run at the same time.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Management;
using JetBrains.Annotations;
using norlania.lib.log;
using norlania.lib.system;
using norlania.valsato.ispc;

namespace norlania.valsato.media
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SPCMedia:FixedMedia
    {
        /// <summary>
        /// 2^30 bytes. It is the smallest total size a Unix drive can have and still be picked, and
        /// it is the divisor for the GB figures in the messages.
        /// </summary>
        private const int Gigabyte = 1073741824;
        /// <summary>
        /// Returned on Windows when no removable drive is found; KeepOnDrive skips its containment
        /// check for this value.
        /// </summary>
        const string NoRemovable = "?:\\";

        /// <summary>
        /// Static, so shared by every instance. It is cleared on disconnect so the next found drive
        /// is reported again.
        /// </summary>
        static private bool _diagnosticsPrinted = false;
        /// <summary>
        /// Never reset, so the Unix list of all drives is logged once per process.
        /// </summary>
        static private bool _allDrivesDiagnosticsPrinted = false;
        /// <summary>
        /// Cached removable drive, null when none is known. It is separate from the private field
        /// of the same name in FixedMedia.
        /// </summary>
        private DriveInfo saveDI;

        /// <summary>
        /// True while ChkDsk runs, which makes IsMediaReady report false on Windows.
        /// </summary>
        private bool CheckPending;
        private bool MediaConnectionState;

        private string _connectionInfoString = "";
        

        public SPCMedia(IEnvironmentDescription _env) : base(_env) {}
        

        public override bool IsMediaReady()
        {
            if (System.Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // On Unix readiness depends only on the cache and the connection flag; a failed
                // check also drops the cache.
                if (saveDI!=null && MediaConnectionState)
                {
                    return true;
                }
                saveDI = null;
                return false;
            }
            return saveDI != null && saveDI.IsReady && !CheckPending && MediaConnectionState;
        }

       public override bool IsMediaRemovable()
        {
            return true;
        }

        public override bool IsMediaPresent()
        {
            // Called to refresh saveDI; a drive that is no longer ready is dropped so the next
            // call rescans.
            GetRemovableDrive();
            if (saveDI == null)
            {
                return false;
            }
            bool result = saveDI.IsReady;
            if (!result)
            {
                saveDI = null;
            }
            return result;
        }

        /// <summary>
        /// for base media-return the root device that is not write protected
        /// for network drive media - returns the root for the network drive-path is ignored
        /// for removable media - the root of the removable drive - path ignored
        /// </summary>
        /// <param name="_path"></param>
        /// <returns></returns>
        public override string GetScanDrive(string _path)
        {
            return GetRemovableDrive();
        }

        public override string GetRemovableDrive()
        {
            // Unix rescans on every call and returns null when nothing is found. Windows rescans
            // only when nothing is cached and returns NoRemovable in that case.
            if (System.Environment.OSVersion.Platform==PlatformID.Unix)
            {
                GetRemovableDriveX();
                if (saveDI!=null)
                {
                    return saveDI.Name;
                }
                return null;
            }
            if (saveDI != null)
            {
                return saveDI.Name;
            }
            GetRemovableDriveX();
            if (saveDI == null)
            {
                return NoRemovable;
            }
            return saveDI.Name;
        }

        public override string GetConnectionInfoString()
        {
            return _connectionInfoString;
        }

        string GetFormat(string dev)
        {
            string result = string.Empty;
            // Runs the command through bash and keeps its output in result.
            RunApplication.StartCommand("/bin/bash", "runasroot.sh blkid " + dev, ref result);
            // Output is split on '=' with empty pieces dropped, and the last piece is kept, e.g.
            // "a=b=c" gives "c"; output with no pieces gives "unknown".
            string[] strings = result.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
            if (strings.Length > 0)
            {
                return strings[strings.Length - 1];
            }
            return "unknown";
        }

        bool GetRemovableDriveX()
        {
            // Shares the instance lock with CheckDisk.
            lock (this)
            {
                var drives = DriveInfo.GetDrives();
                if (System.Environment.OSVersion.Platform==PlatformID.Unix)
                {
                    string lastRemovable = "?";
                    if (saveDI != null)
                    {
                        lastRemovable = saveDI.Name;
                    }
                    saveDI = null;
                    DriveInfo foundDrive = null;
                    // Drives smaller than 1 GiB are never picked; with 8 GiB and 32 GiB mounts the
                    // 32 GiB one wins, and with equal sizes the later one wins because of >=.
                    long maxSize = Gigabyte;
                    foreach (var drive in drives)
                    {
                        if (!_allDrivesDiagnosticsPrinted)
                        {
                            double gbytes = drive.TotalFreeSpace / (1.0 * Gigabyte);
                            _connectionInfoString = string.Format("Found drive {0} format: {1} freeSpace {2:F1}GB Type {3} ready: {4}", drive.Name, drive.DriveFormat, gbytes, drive.DriveType, drive.IsReady);
                            WriteLog(_connectionInfoString);
                        }
                        // Cleared after each drive, so afterwards the string holds only the
                        // removable-media message.
                        _connectionInfoString = "";
                        if (drive.Name.StartsWith("/media/") || drive.Name.StartsWith("/run/media/"))
                        {//search for the largest non-internal media
                            if (!drive.Name.StartsWith("/media/emmcboot")
                                    && drive.TotalSize >= maxSize)
                            {
                                maxSize = drive.TotalSize;
                                foundDrive = drive;
                            }
                        }
                    }
                    _allDrivesDiagnosticsPrinted = true;
                    if (foundDrive!=null)
                    {
                        // Reported only when the chosen drive differs from the previous one and
                        // nothing has been reported since the last disconnect.
                        if (!lastRemovable.Equals(foundDrive.Name))
                        {
                        if (!_diagnosticsPrinted) //statics not reset on scanner to scanner swap
                        {
                            // The format shown comes from this fixed device node, not from
                            // foundDrive.
                            string format = GetFormat("/dev/mmcblk1p1");
                            Console.WriteLine("Old drive {0}", lastRemovable);
                            _connectionInfoString = string.Format("Found removable media {0} format: {1} freeSpace {2:F1}GB ready: {3}", foundDrive.Name, format, foundDrive.TotalFreeSpace / (1.0 * Gigabyte), foundDrive.IsReady);
                            Console.WriteLine(_connectionInfoString);
                            LogInfo(_connectionInfoString);
                            _diagnosticsPrinted = true;
                        }
                        }
                        // Connecting does not clear saveDI, so the assignment below survives.
                        SetMediaConnectionState(true);
                        saveDI = foundDrive;
                        return true;
                    }
                    else
                    {
                        // Disconnecting clears saveDI and the diagnostics flag.
                        SetMediaConnectionState(false);
                        return false;
                    }
                }
                //search for Removable Media on Windows
                foreach (DriveInfo drive in drives)
                {
                    // The first drive that is both Removable and ready is taken and cached.
                    if (drive.DriveType == DriveType.Removable && drive.IsReady)
                    {
                        if (!_diagnosticsPrinted)
                        {
                            double gbytes = drive.TotalFreeSpace / (1.0 * Gigabyte);
                            _connectionInfoString = string.Format("Found drive {0} format: {1} freeSpace {2:F1}GB Type {3} ready: {4}", drive.Name, drive.DriveFormat, gbytes, drive.DriveType, drive.IsReady);
                            WriteLog(_connectionInfoString);
                        }
                        saveDI = drive;
                        _diagnosticsPrinted = true;
                        return true;
                    }
                }
                // saveDI was not cleared on this path, so a previously cached drive is kept and
                // still counts as connected; the state is disconnected only when nothing was
                // cached.
                if (saveDI == null)
                {
                    SetMediaConnectionState(false);
                    return false;
                }
                SetMediaConnectionState(true);
                _diagnosticsPrinted = true;
                return true;
            }
         }

        /// <summary>
        /// The base size and format helpers therefore measure the removable drive.
        /// </summary>
        protected override string GetC3DDrive()
        {
            return GetRemovableDrive();
        }

        public override string GetLogFolder()
        {
            string drive = GetRemovableDrive();
            return GetLogFolderX(drive);
        }

        public override string GetLogFolderX(string _drive)
        {
            // Returns "" when no drive is present; IsMediaPresent rescans first.
            if (!IsMediaPresent()) { return ""; }
            string result = Path.Combine(_drive, "Log");

            return result;
        }

        public override long GetTotalSize()
        {
            try
            {
                // Rescans first so the size belongs to the drive mounted now.
                GetRemovableDriveX();
                if (saveDI != null && saveDI.IsReady)
                {
                    return saveDI.TotalSize;
                }
            }
            catch (Exception e)
            {
                LogError("Error:" + e.Message);
            }
            return 0;
        }

        public override long GetFreeSpace()
        {
            try
            {
                GetRemovableDriveX();
                if (saveDI != null && saveDI.IsReady)
                {
                    return saveDI.AvailableFreeSpace;
                }
            }
            catch (Exception e)
            {
                LogError("Error:" + e.Message);
            }
            return 0;
        }

        public override DriveFormat GetDriveFormat()
        {
            try
            {
                GetRemovableDriveX();
                if (saveDI != null && saveDI.IsReady)
                {
                    return (DriveFormat)Enum.Parse(typeof(DriveFormat), saveDI.DriveFormat, true);
                }
            }
            catch (Exception e)
            {
                LogError("Error:" + e.Message);
            }
            return DriveFormat.FAT32;
        }

        /// <summary>
        /// Same mapping as the base class, but onto the removable root, with each result checked by
        /// KeepOnDrive. With root "F:\", "C:\data\x" and "data\x" both give "F:\data\x".
        /// </summary>
        protected override string updatePath(string path)
        {
            var removable = GetRemovableDrive();
            if (path == null)
            {
                return (removable);
            }
            if (path.StartsWith(removable))
            {
                return KeepOnDrive(removable, path);
            }
            if (path.Length < 2 || path[1] != ':')
            {
                return KeepOnDrive(removable, removable + path);
            }
            if (path.Length > 2)
            {
                return KeepOnDrive(removable, removable + path.Substring(3));
            }
            return removable;
        }

        /// <summary>
        /// Both paths are made full and given a trailing separator before the prefix test, so
        /// "/media/usb2/" never matches root "/media/usb/", and "/media/usb/../etc" resolves to
        /// "/etc/" and throws.
        /// </summary>
        private string KeepOnDrive(string root, string path)
        {
            if (root == NoRemovable)
            {
                return path;
            }
            string baseDir = appendSlash(Path.GetFullPath(root));
            string full = appendSlash(Path.GetFullPath(path));
            // Unix paths are compared case-sensitively; other platforms ignore case.
            StringComparison cmp = System.Environment.OSVersion.Platform == PlatformID.Unix
                ? StringComparison.Ordinal
                : StringComparison.OrdinalIgnoreCase;
            if (!full.StartsWith(baseDir, cmp))
            {
                throw new UnauthorizedAccessException("Path is outside the removable media: " + path);
            }
            return path;
        }

        public override bool ForceCheckDisk
        {
            get
            {
                // Always false on Unix, whatever was set.
                if (System.Environment.OSVersion.Platform==PlatformID.Unix)
                {
                    return false;
                }
                return m_ForceCheckDisk;
            }
            set { m_ForceCheckDisk = value; }
        }

		public override bool IsMediaWriteProtected()
		{
            // Mono is detected by whether the Mono.Runtime type can be loaded.
            Type type = Type.GetType("Mono.Runtime");
		    bool isMono = false;
            if (type!=null)
            {
                isMono = true;
            }
            if (System.Environment.OSVersion.Platform==PlatformID.Unix || isMono)
            {
                return false;
            }
            // The WMI device id is the first two characters of the drive name, e.g. "F:\" gives
            // "F:".
            string drvPath = string.Format("win32_logicaldisk.deviceid='{0}'", (saveDI.Name).Substring(0, 2));
            var drv = new ManagementObject(drvPath);
            drv.Get();
            // True only when the WMI Access property reads exactly "1".
            bool res = DrivePropertyValue(drv, "Access") == "1";
            return res;
		}

	    private string DrivePropertyValue(ManagementObject drive, string field)
	    {
	        // Returns the first property with this name and a non-null value, or "" if none.
	        foreach (PropertyData propertyData in drive.Properties)
	        {
	            if (propertyData.Name == field && propertyData.Value != null)
	            {
                    return propertyData.Value.ToString();
	            }
	        }
            return "";
	    }

	    public override string[] GetFilesList(string path, string mask)
	    {
            try
            {
                string upath = appendSlash(updatePath(path));
                if (!Directory.Exists(upath)) 
                {
                    Directory.CreateDirectory(upath);
                }
                string[] result = Directory.GetFiles(upath, mask);
                return result;
            }
		    catch (Exception e)
            {
				// The UnauthorizedAccessException from KeepOnDrive is not an IOException, so it
				// gets logged.
				if (!(e is IOException))
				{
				    LogError("Error:" + e);
				}
            }
            return emptyStringArray;
	    }

	    /// <summary>
        /// Writes dirty bit to removable media for chkdsk
        /// </summary>
        public override void CheckDisk()
        {
            // Check-disk does nothing on Unix.
            if (System.Environment.OSVersion.Platform==PlatformID.Unix)
            {
                return;
            }
            lock (this)
            {
                // Skipped when ForceCheckDisk is false.
                if (!ForceCheckDisk) { return; }
                try
                {
					// Set inside the lock and cleared in finally, so readiness drops only while
					// ChkDsk runs, even if it throws.
					CheckPending = true;
                    string drive = null;
                    if (saveDI != null && saveDI.IsReady)
                    {
                        drive = saveDI.Name;
                        // "F:\" becomes "F:" for ChkDsk.
                        drive = drive.Substring(0, 2);
                        CheckDiskStatic.ChkDsk(drive);
                    }
                }
                finally
                {
					CheckPending = false;
                }
            }
        }

        public override string  GetC3DPath()
        {
            var path = GetRemovableDrive();
            // Returns null when no drive is found; on Unix GetRemovableDrive returns null in that
            // case.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // A cached scan path is reused only while its folder still exists; otherwise a "Scan"
            // folder at the drive root is used, e.g. "F:\Scan".
            if (!string.IsNullOrEmpty(MC3DPath) && Directory.Exists(MC3DPath))
            {
                return MC3DPath;
            }
            path = Path.Combine(path, "Scan"); 
            MC3DPath = path;
            try
            {
                if (!Directory.Exists(MC3DPath))
                {
                    Directory.CreateDirectory(MC3DPath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create C3DFolder: {0}", e);
            }
            return MC3DPath;
	    }

        public override void SetMediaConnectionState(bool _connected)
        {
            // Going offline drops the cached drive and re-arms the discovery message.
            if (!_connected)
            {
                saveDI = null;
                _diagnosticsPrinted = false;
            }
            MediaConnectionState = _connected;
        }

		public override void FlushVolume()
		{
            if (System.Environment.OSVersion.Platform==PlatformID.Unix)
            {
                return;
            }
            var volume = new DiskVolume();
            var removableDrive = GetRemovableDrive();
            Console.WriteLine("Removable Drive Flush {0}",removableDrive);
			// The drive letter plus a colon, e.g. "F:\" gives "F:".
			volume.OpenVolume(removableDrive[0] + ":");//drive name is "F:\\"
			volume.FlushCache();
			volume.CloseVolume();
		}

		public override void DismountAll()
		{
            if (System.Environment.OSVersion.Platform==PlatformID.Unix)
            {
                return;
            }
			DiskVolume volume = new DiskVolume();
			volume.OpenVolume(Path.GetPathRoot(Environment.ApplicationDirectory));
			volume.FlushCache();
			volume.Lock();
			volume.Dismount();
            // The && stops early, so saveDI is non-null whenever IsReady is read; the removable
            // drive is dismounted only if a scan finds it ready.
            if (GetRemovableDriveX() && saveDI.IsReady)
            {
                DiskVolume volume2 = new DiskVolume();
                volume2.OpenVolume(GetRemovableDrive()[0] + ":");
                volume2.FlushCache();
                volume2.Lock();
                volume2.Dismount();
            }
		}
    }
}
