/*
 * Gives file and drive access for data kept on the local fixed disk. Scan, log and work folders
 * default to folders under the environment's application directory and are created on first use.
 * Size and format queries look at the volume that holds the scan path, so they return 0 or FAT32
 * until that path is set. Reads, deletes and listings go through the overridable updatePath, which
 * lets a subclass send them to another drive. Most failures are caught and logged, and the method
 * returns an empty, zero or false result instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using JetBrains.Annotations;
using norlania.lib.log;
using norlania.lib.system;
using norlania.valsato.ispc;

namespace norlania.valsato.media
{
    /// <summary>
    /// With InstanceContextMode.Single, WCF serves every call from one instance, so all fields here
    /// are shared across calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class FixedMedia : ISPCMedia
    {
        /// <summary>
        /// Every failed listing returns this same shared array instance.
        /// </summary>
        protected static string[] emptyStringArray = new string[0];

        [NotNull]
        private readonly IEnvironmentDescription m_Environment;

        /// <summary>
        /// Both writers start as TextWriter.Null, so logged lines are discarded until a caller
        /// assigns a real writer.
        /// </summary>
        private TextWriter logInf = TextWriter.Null;

        private TextWriter _logX = TextWriter.Null;
        protected string m_C3DPath = "";
        protected string m_workFolder = "";
        /// <summary>
        /// Read only through ForceCheckDisk; CheckDisk in this class ignores it.
        /// </summary>
        protected bool m_ForceCheckDisk = true;
        /// <summary>
        /// Written only by GetTotalSize and never read back.
        /// </summary>
        private System.IO.DriveInfo saveDI;

        public FixedMedia(IEnvironmentDescription _env)
        {
            m_Environment = _env;
        }

        

        protected void WriteLog(string _str)
        {
            // Lines go to LogX only once the info writer has been replaced as well; with the
            // default writers everything goes to the console.
            if (LogX != null && logInf != TextWriter.Null)
            {
                LogX.WriteLine(_str);
            }
            else
            {
                System.Console.WriteLine(_str);
            }
        }

        #region ISPCMedia Members

       
		public IEnvironmentDescription Environment
		{
			get { return m_Environment; }
		}

		public TextWriter LogInf
		{
		  	get { return logInf; }
		    set { logInf = value; }
		}

		public TextWriter LogX
		{
		    get { return _logX; }
		    set { _logX = value; }
		}


        public string MC3DPath
        {
            get
            {
                return m_C3DPath;
            }
            set
            {
                m_C3DPath = value;
            }
        }




        protected void LogError(string str)
        {
            // A null writer is skipped, and the default Null writer swallows the line.
            if (_logX != null)
            {
                _logX.WriteLine(str);
            }
        }

        protected void LogInfo(string str)
        {
            if (logInf != null)
            {
                logInf.WriteLine(str);
            }
        }

        public virtual bool IsMediaReady()
        {
            return true;
        }

        public virtual void CheckMediaState() {}

        public virtual bool IsMediaRemovable()
        {
            return false;
        }



        public virtual bool IsMediaPresent() { return true; }

        

        /// <summary>
        /// An empty argument falls back to the scan path; only the root is returned, e.g.
        /// "C:\Scan\a" gives "C:\".
        /// </summary>
        public virtual string GetScanDrive(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = m_C3DPath;
            }
            System.IO.DriveInfo di = new DriveInfo(System.IO.Path.GetPathRoot(path));
           string drive = di.Name;
            return drive;
        }
        public virtual string GetRemovableDrive()
        {
            Console.WriteLine("Fixedmedia GetRemovablerive called {0}", new StackTrace());
            throw new Exception("Removable media not supported");
        }


        public string GetWorkFolder()
        {
            // If SetApplicationFolder fails to create the folder, m_workFolder stays empty, so
            // this returns "" and tries again on the next call.
            if (string.IsNullOrEmpty(m_workFolder))
            {
                SetApplicationFolder("");
            }
            return m_workFolder;
        }

        /// <summary>
        /// gets the log folder on the media
        /// </summary>
        /// <returns></returns>

        public virtual string GetLogFolder()
        {
            string logFolder = Path.Combine(m_Environment.ApplicationDirectory, "Log");
            // The path is returned even when creating it failed, so callers may get a folder that
            // does not exist.
            if (!Directory.Exists(logFolder))
            {
                try
                {
                    Directory.CreateDirectory(logFolder);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed to create log directory {0} Error: {1}", logFolder, e.Message);
                }
            }
            return logFolder;
        }

        public virtual string GetLogFolderX(string _drive)
        {
            // The drive argument is ignored; fixed media has one log folder.
            return GetLogFolder();
        }

        public virtual string GetConnectionInfoString()
        {
            return "";
        }

        [NotNull]
        public virtual string SetC3DPath(string _path)
        {
            // The path is stored before the folder is created, so it is kept even if creation
            // fails below.
            if (!string.IsNullOrEmpty(_path))
            {
                MC3DPath = _path;
            }
            else
            {
                MC3DPath = Path.Combine(m_Environment.ApplicationDirectory, "Scan");
            }
            try
            {
                if (!Directory.Exists(MC3DPath))
                {
                    // This progress message goes to the error writer.
                    LogError(String.Format("Creating Scan Folder {0}", MC3DPath));
                    Directory.CreateDirectory(MC3DPath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create C3DFolder: {0}", e);
            }
            return MC3DPath;
        }

        [NotNull]
        public virtual string GetC3DPath()
        {
            // The scan path is set and created lazily on first request.
            if (string.IsNullOrEmpty(MC3DPath))
            {
                MC3DPath = SetC3DPath("");
            }
            return MC3DPath;
        }

        protected virtual string GetC3DDrive()
        {
            // A relative scan path is first resolved against the current directory, so its root is
            // that directory's drive.
            string root = Path.GetPathRoot(Path.GetFullPath(GetC3DPath()));
            DriveInfo di = new DriveInfo(Path.GetPathRoot(root));
            return di.Name;
        }

        /// <summary>
        /// Returns 0 when the drive is not ready or when any error occurs.
        /// </summary>
        public virtual long GetTotalSize()
        {
            try
            {
                saveDI = new DriveInfo(GetC3DDrive());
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

        public virtual long GetFreeSpace()
        {
            // Reads MC3DPath directly instead of calling GetC3DPath, so it reports 0 until the
            // path has been set.
            if (string.IsNullOrEmpty(MC3DPath))
            {
                LogError("Error - no path for C3D files specified");
                return 0;
            }
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(MC3DPath));
                DriveInfo di = new DriveInfo(Path.GetPathRoot(root));
                return di.AvailableFreeSpace;
            }
            catch (Exception e)
            {
                LogError("Error:" + e.Message);
            }
            return 0;
        }

        public virtual DriveFormat GetDriveFormat()
        {
            if (string.IsNullOrEmpty(MC3DPath))
            {
                LogError("Error - no path for C3D files specified");
                return DriveFormat.FAT32;
            }
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(MC3DPath));
                DriveInfo di = new DriveInfo(Path.GetPathRoot(root));
                // The name is parsed ignoring case; a name with no matching enum member throws,
                // and the catch below turns that into FAT32.
                return (DriveFormat)Enum.Parse(typeof(DriveFormat), di.DriveFormat, true);
            }
            catch (Exception e)
            {
                LogError("Error:" + e.Message);
            }
            return DriveFormat.FAT32;
        }

        /// <summary>
        /// Moves a path onto the root of its own full path: a path already starting with that root
        /// is kept; a path without "X:" is prefixed, e.g. "data\x" with root "C:\" gives
        /// "C:\data\x"; "D:\data\x" drops its first three characters before the prefix; a bare "D:"
        /// gives the root alone.
        /// </summary>
        protected virtual string updatePath(string path)
        {
            string drive = Path.GetPathRoot(Path.GetFullPath(path));
            if (path == null)
            {
                return (drive);
            }
            if (path.StartsWith(drive))
            {
                return path;
            }
            if (path.Length < 2 || path[1] != ':')
            {
                return drive + path;
            }
            if (path.Length > 2)
            {
                return drive + path.Substring(3);
            }
            return drive;
        }


        protected string appendSlash(string str)
        {
            // A null argument passes through unchanged; "a" becomes "a" plus one separator.
            if (str != null && (!str.EndsWith("" + Path.DirectorySeparatorChar)))
            {
                return str + Path.DirectorySeparatorChar;
            }
            return str;
        }

        public byte[] GetContentBytes(string path)
        {
            try
            {
                byte[] result = File.ReadAllBytes(updatePath(path));
                return result;
            }
            catch (Exception e)
            {
                LogError("Error:" + e.Message);
            }
            // A failed read and an empty file both return an empty array.
            return new byte[0];
        }

        
        public string GetContentString(string path)
        {
            try
            {
                string res = File.ReadAllText(updatePath(path));
                return res;
            }
            catch (Exception e)
            {
                LogError("Error:" + e.Message);
            }
            return string.Empty;
        }

        public bool DeleteFile(string path)
        {
            try
            {
                string upath = updatePath(path);
                File.Delete(upath);
            }
            catch (Exception e)
            {
                LogError("Error:" + e.Message);
                return false;
            }
            // False only when Delete threw an exception.
            return true;
        }

        public virtual string[] GetFilesList(string path, string mask)
        {
            try
            {
                string upath = appendSlash(updatePath(path));
                // A missing folder is created, so listing a new path returns an empty array and
                // leaves the folder behind.
                if (!Directory.Exists(upath))
                {
                    Directory.CreateDirectory(upath);
                }
                string[] result = Directory.GetFiles(upath, mask);
                return result;
            }
            catch (Exception e)
            {
                // IOExceptions are dropped without logging; all other errors are logged before the
                // empty result is returned.
                if (!(e is IOException))
                {
                    LogError("Error:" + e);
                }
            }
            return emptyStringArray;
        }

        public void SetApplicationFolder(string _path)
        {
            if (string.IsNullOrEmpty(_path))
            {
                _path = m_Environment.ApplicationDirectory;
            }
            try
            {
                LogError(string.Format("Setting Application directory {0}", _path));
                if (!Directory.Exists(_path))
                {
                    Directory.CreateDirectory(_path);
                }
                // Also overwrites the environment's ApplicationDirectory, so later default log and
                // scan folders follow this path; on failure neither value changes.
                m_workFolder = _path;
				m_Environment.ApplicationDirectory = _path;
            }
            catch (Exception e)
            {
                LogError(string.Format("Failed to create application folder: {0}", e));
            }
        }

        /// <summary>
        /// NOOP for Fixed media
        /// </summary>
        public virtual void CheckDisk() { }

        public virtual bool ForceCheckDisk
        {
            get { return m_ForceCheckDisk; }
            set { m_ForceCheckDisk = value; }
        }

        public virtual bool IsMediaWriteProtected()
        {
            return false;
        }

        public virtual void SetMediaConnectionState(bool _connected) { }
	    public virtual void FlushVolume() {}
        /// <summary>
        /// Works on the volume that holds the application directory: it flushes, then locks, then
        /// dismounts, one after another.
        /// </summary>
        public virtual void DismountAll()
        {
            DiskVolume volume = new DiskVolume();
            volume.OpenVolume(Path.GetPathRoot(Environment.ApplicationDirectory));
            volume.FlushCache();
            volume.Lock();
            volume.Dismount();
        }

        #endregion
    }

}
