/*
 * Gives the program file and drive access for scan data. FixedMedia keeps scan, log and work
 * folders under the environment's application directory and reads drive size and format from
 * there. It reads, deletes and lists files through the virtual updatePath, and most failures are
 * logged and turned into empty, zero or UNKNOWN results. SPCMedia redirects nearly all of this to
 * a removable drive. GetRemovableDriveX chooses that drive and caches it in SPCMedia's own saveDI,
 * and the connection flag and diagnostics flags decide when it is re-scanned and reported. Paths
 * in SPCMedia pass through KeepUnderRoot, so file access stays on that drive.
 */
namespace norlania.valsato.media
{
    using System;
    using System.IO;
    using System.Management;
    using System.ServiceModel;
    using JetBrains.Annotations;
    using norlania.lib.system;
    using norlania.valsato.ispc;
    using System.Diagnostics;

    /// <summary>
    /// A single instance serves every service call, so the folders, cached drive and flags held by
    /// this object are shared by all callers.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.Single )]
    public class FixedMedia : ISPCMedia
    {
        #region -- Members --
        /// <summary>
        /// An std empty string array
        /// </summary>
        protected static string[] emptyStringArray = new string[0];

        /// <summary>
        /// Represents a log file that receives verbose output from the requested functions.
        /// </summary>
        private TextWriter logInf = TextWriter.Null;
        /// <summary>
        /// Backing field for LogX and LogError; it starts as TextWriter.Null, so error messages are
        /// discarded until a caller assigns a real writer.
        /// </summary>
        private TextWriter _logX = TextWriter.Null;

        /// <summary>
        /// Represents the associated properties that represents media drive information such as
        /// label, volume and space information.
        /// </summary>
        private DriveInfo saveDI;

        /// <summary>
        /// Empty until SetC3DPath or GetC3DPath fills it; GetFreeSpace and GetDriveFormat treat
        /// empty as "no path specified" and return 0 or UNKNOWN.
        /// </summary>
        protected string m_C3DPath = "";

        /// <summary>
        /// Empty means unset; GetWorkFolder then resolves it through SetApplicationFolder, which
        /// leaves it empty if the folder cannot be created.
        /// </summary>
        protected string m_workFolder = "";

        /// <summary>
        /// SPCMedia.CheckDisk reads this through ForceCheckDisk to decide whether a disk check runs
        /// at all.
        /// </summary>
        protected bool m_ForceCheckDisk = true;

        #endregion

        #region -- Constructor --

        /// <summary>
        /// The environment supplies the application directory from which the default Scan, Log and
        /// work folders are derived; SetApplicationFolder also writes back into it.
        /// </summary>
        public FixedMedia(IEnvironmentDescription _env)
        {
            m_Environment = _env;
        }

        /// <summary>
        /// Messages go to LogX only when LogX is set and LogInf has been replaced from
        /// TextWriter.Null; in every other case they are printed to the console.
        /// </summary>
        protected void WriteLog( string _str )
        {
            if( LogX != null && logInf != TextWriter.Null )
            {
                LogX.WriteLine( _str );
            }
            else
            {
                Console.WriteLine( _str );    
            }
        }

        [NotNull]
        private readonly IEnvironmentDescription m_Environment;

        public IEnvironmentDescription Environment
        {
            get { return m_Environment; }
        }

        public TextWriter LogInf
        {
            get { return logInf; }
            set { logInf = value; }
        }

        /// <summary>
        /// Logging text writer that may be null if no log shall be made
        /// </summary>
        public TextWriter LogX
        {
            get { return _logX; }
            set { _logX = value; }
        }

        public string MC3DPath { get { return m_C3DPath; } set { m_C3DPath = value; } }
        #endregion

        /// <summary>
        /// The null check covers a caller assigning null to LogX; with the default TextWriter.Null
        /// the write is silently dropped.
        /// </summary>
        protected void LogError(string str)
        {
            if( _logX != null )
            {
                _logX.WriteLine( str );
            }
        }

        /// <summary>
        /// Same null guard for the verbose writer; GetRemovableDriveX sends its "Found removable
        /// media" line here.
        /// </summary>
        protected void LogInfo(string str)
        {
            if( logInf != null )
            {
                logInf.WriteLine( str );
            }
        }
        /// <summary>
        /// A fixed disk counts as ready unconditionally; SPCMedia replaces this with checks on its
        /// cached drive, the connection flag and a pending disk check.
        /// </summary>
        public virtual bool IsMediaReady() 
        {
            return true;
        }


        /// <summary>
        /// Checks the state of the associated media.
        /// </summary>
        public virtual void CheckMediaState() { }

        /// <summary>
        /// Indicates whether the associated media is drive removable.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsMediaRemovable()
        {
            return false;
        }

        public virtual bool IsMediaPresent()
        {
            return true;
        }

        /// <summary>
        /// Returns the root drive of the given path, or of the scan folder if no path is given.
        /// </summary>
        /// <returns></returns><param name="path"></param>
        /// <exception cref="ArgumentException"></exception>
        public virtual string GetScanDrive(string path) 
        {
            // An empty or null argument falls back to the scan folder. Example: "D:\data\x.c3d"
            // gives root "D:\", and DriveInfo.Name returns "D:\".
            if (String.IsNullOrEmpty(path))
            {
                path = m_C3DPath;
            }

            DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(path));
            string root = driveInfo.Name;
            return root;
        }

        public virtual string GetRemovableDrive()
        {
            // The stack trace is printed before throwing, so the console shows which caller asked
            // a fixed medium for a removable drive.
            Console.WriteLine("Fixedmedia GetRemovablerive called {0}", new StackTrace());
            throw new Exception("Removable media not supported");
        }

        /// <summary>
        /// Lazy initialisation: when no work folder is set, SetApplicationFolder("") resolves it to
        /// the application directory.
        /// </summary>
        public string GetWorkFolder()
        {
            if (String.IsNullOrEmpty(m_workFolder))
            {
                SetApplicationFolder("");
            }
            return m_workFolder;
        }

        public virtual string GetLogFolder()
        {
            // The log folder is "Log" under the application directory. A creation failure is only
            // printed, and the path is returned whether or not it exists.
            string logDir = System.IO.Path.Combine(m_Environment.ApplicationDirectory, "Log");
            if(Directory.Exists( logDir ))
            {
                return logDir;
            }

            try
            {
                Directory.CreateDirectory( logDir );
            }
            catch(Exception x)
            {
                Console.WriteLine( "Failed to create log directory {0} Error: {1}", logDir, x.Message );
            }
            return logDir ;
        }

        /// <summary>
        /// The drive argument is ignored here; SPCMedia's override uses it to build the log path on
        /// the removable drive.
        /// </summary>
        public virtual string GetLogFolderX( string _drive )
        {
            return GetLogFolder();
        }

        public virtual string GetConnectionInfoString()
        {
            return "";
        }
        /// <summary>
        /// Sets the scan folder, by default the Scan folder in the application directory, and creates it
        /// </summary>
        /// <returns></returns>
        [NotNull]
        public virtual string SetC3DPath(string _path)
        {
            // A null or empty argument selects the default "Scan" folder under the application
            // directory, e.g. "C:\App" becomes "C:\App\Scan".
            if( !string.IsNullOrEmpty( _path ) )
            {
                MC3DPath = _path;
            }
            else
            {
                MC3DPath = System.IO.Path.Combine( m_Environment.ApplicationDirectory, "Scan" );
            }

            // A creation failure is only printed. The path stays stored and is returned, so
            // callers can receive a folder that does not exist.
            try
            {
                if( !Directory.Exists( MC3DPath ) )
                {
                    LogError( string.Format("Creating Scan Folder {0}", MC3DPath ) );
                    Directory.CreateDirectory( MC3DPath );
                }
            }
            catch( Exception x )
            {
                Console.WriteLine( "Failed to create C3DFolder: {0}", x );
            }

            return MC3DPath;
        }

        [NotNull]
        public virtual string GetC3DPath()
        {
            // The first call made with no path set creates and stores the default scan folder.
            if(string.IsNullOrEmpty( MC3DPath ))
            {
                MC3DPath = SetC3DPath( "" );
            }
            return MC3DPath;
        }

        protected virtual string GetC3DDrive()
        {
            // GetFullPath makes a relative scan path absolute against the current directory before
            // its root is taken; SPCMedia overrides this method to return the removable drive
            // instead.
            string root = Path.GetPathRoot(Path.GetFullPath(GetC3DPath()));
            DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(root));
            return driveInfo.Name;
        }

        public virtual long GetTotalSize()
        {
            try
            {
                string drive = GetC3DDrive();
                // The DriveInfo is kept in FixedMedia's private saveDI. SPCMedia declares its own
                // saveDI, so this assignment does not change the drive that SPCMedia has selected.
                saveDI = new DriveInfo( drive );
                // A drive that is not ready reports 0 instead of throwing. An exception, such as
                // one caused by an invalid drive name, is logged and also yields 0.
                if( saveDI != null && saveDI.IsReady )
                {
                    return saveDI.TotalSize;
                }
                else
                {
                    return 0;
                }
            }
            catch( Exception x )
            {
                LogError( "Error:" + x.Message );
            }
            return 0;
        }

        public virtual long GetFreeSpace()
        {
            // Unlike GetTotalSize, this does not create a default scan folder; with no path set it
            // logs and returns 0.
            if (string.IsNullOrEmpty(MC3DPath))
            {
                LogError("Error - no path for C3D files specified");
                return 0;
            }

            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(MC3DPath));
                DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(root));
                // AvailableFreeSpace accounts for per-user disk quotas, so it can be lower than
                // the drive's total free space.
                return driveInfo.AvailableFreeSpace;
            }
            catch(Exception x)
            {
                LogError( "Error:" + x.Message );
            }
            return 0;
        }

        public virtual DriveFormat GetDriveFormat()
        {
            if (string.IsNullOrEmpty(MC3DPath))
            {
                LogError("Error - no path for C3D files specified");
                return DriveFormat.UNKNOWN;
            }

            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(MC3DPath));
                DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(root));
                // Parsing ignores case, so the file system name only has to match the spelling of
                // a DriveFormat member. A name with no matching member makes Enum.Parse throw,
                // which is logged and yields UNKNOWN.
                return (DriveFormat)Enum.Parse( typeof(DriveFormat), driveInfo.DriveFormat, true );
            }
            catch( Exception x )
            {
                LogError( "Error:" + x.Message );
            }
            return DriveFormat.UNKNOWN;
        }

        /// <summary>
        /// Appends the root path if not existed and return it
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected virtual string updatePath(string path)
        {
            // The root comes from the path itself, after it is resolved against the current
            // directory. A path that already starts with that root is returned unchanged; other
            // paths get the root prepended.
            string root = Path.GetPathRoot(Path.GetFullPath(path));

            if (path == null)
            {
                return root;
            }
            
            if (path.StartsWith(root))
            {
                return path;
            }
            
            // A relative path is rooted at the drive root, not at the current directory. Example
            // on Unix: "Scan/a.c3d" resolves to root "/", does not start with "/", has no ':' as
            // its second character, and becomes "/Scan/a.c3d".
            if (path.Length > 0 && (path.Length < 2 || path[1] != ':'))
            {
                return root + path;
            }
            
            if (path.Length > 2)
            {
                return root + path.Substring(3);
            }
            
            return root;
        }

        /// <summary>
        /// Appends a backward slash to the end of the current string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected string appendSlash(string str)
        {
            // Adds a trailing separator so the result works as a directory prefix; null passes
            // through. Example: "/media/usb/Scan" becomes "/media/usb/Scan/".
            if( str != null && !str.EndsWith( "" + Path.DirectorySeparatorChar ))
            {
                return str + Path.DirectorySeparatorChar;
            }
            return str;
        }

        /// <summary>
        /// Gets byte content of the specified path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] GetContentBytes(string path)
        {
            try
            {
                // The path is resolved through the virtual updatePath, so in SPCMedia reads are
                // confined to the removable drive. Any failure, including that confinement
                // exception, is logged and returns an empty array, which looks the same as an
                // empty file.
                return File.ReadAllBytes(updatePath(path));
            }
            catch (Exception x)
            {
                LogError("Error:" + x.Message);
                return new byte[0];
            }
        }

        /// <summary>
        /// Gets file content string
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetContentString(string path)
        {
            try
            {
                // ReadAllText detects the encoding from a byte order mark and otherwise decodes as
                // UTF-8. Failures give string.Empty, just as an empty file does.
                return File.ReadAllText(updatePath(path));
            }
            catch (Exception x)
            {
                LogError("Error:" + x.Message);
                return string.Empty;
            }
        }

        public bool DeleteFile(string path)
        {
            try
            {
                string path2 = updatePath(path);
                // File.Delete does not throw for a missing file, so true means deleted or already
                // absent. False comes only from an exception, such as a bad path or denied access.
                File.Delete(path2);
            }
            catch (Exception x)
            {
                LogError("Error:" + x.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks media cache by querying data in the specified directory path and by mask
        /// </summary>
        /// <param name="path"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        public virtual string[] GetFilesList(string path, string mask)
        {
            try
            {
                // A missing directory is created, so listing a folder that does not exist yet
                // creates it and returns an empty list.
                string path2 = appendSlash(updatePath(path));
                if (!Directory.Exists(path2))
                {
                    Directory.CreateDirectory(path2);
                }

                string[] result = Directory.GetFiles(path2, mask);
                return result;
            }
            catch (Exception x)
            {
                // IOException failures, such as a device that is not ready, return the empty list
                // without logging; any other exception is logged with its full text.
                if (!(x is IOException))
                {
                    LogError("Error:" + x);
                }
                return emptyStringArray;
            }
        }

        /// <summary>
        /// An empty argument reuses the current application directory. On success the path becomes
        /// both the work folder and the environment's application directory, which also moves the
        /// default Scan and Log folders derived from it.
        /// </summary>
        public void SetApplicationFolder(string _path )
        {
            if(string.IsNullOrEmpty( _path ))
            {
                _path = m_Environment.ApplicationDirectory;
            }
            try
            {
                LogError( string.Format( "Setting Application directory {0}", _path ) );
                if(!Directory.Exists( _path ))
                {
                    Directory.CreateDirectory( _path );
                }

                m_workFolder = _path;
                m_Environment.ApplicationDirectory = _path;
            }
            catch(Exception x)
            {
                // When creation fails, the work folder and the environment keep their previous
                // values.
                LogError( string.Format( "Failed to create application folder: {0}", x ) );
            }
        }

        public virtual void CheckDisk()
        {
            // Do nothing
        }

        public virtual bool ForceCheckDisk 
        {
            get { return m_ForceCheckDisk; }
            set { m_ForceCheckDisk = value; }
        }

        public virtual bool IsMediaWriteProtected()
        {
            return false;
        }

        public virtual void SetMediaConnectionState( bool _connected ) { }
        public virtual void FlushVolume()
        {
            // Do nothing
        }

        /// <summary>
        /// Acts on the volume that holds the application directory, not the scan folder: it opens
        /// that volume, flushes its cache, locks it and dismounts it.
        /// </summary>
        public virtual void DismountAll() 
        {
            DiskVolume dv = new DiskVolume();
            dv.OpenVolume( Path.GetPathRoot( Environment.ApplicationDirectory) );
            dv.FlushCache();
            dv.Lock();
            dv.Dismount();
        }
    }

    /// <summary>
    /// Removable-drive variant. The cached drive, the connection flag and the pending-check flag
    /// are per instance. The two diagnostics flags are static, so all instances share them.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SPCMedia: FixedMedia
    {
        #region -- Constructor and members --

        /// <summary>
        /// Separate from FixedMedia's saveDI; holds the selected removable drive and is null when
        /// none is selected. GetRemovableDriveX sets it. SetMediaConnectionState(false),
        /// IsMediaReady on Unix and IsMediaPresent for a not-ready drive clear it.
        /// </summary>
        private DriveInfo saveDI;

        /// <summary>
        /// True only while CheckDisk is running, so IsMediaReady reports not ready during a disk
        /// check on non-Unix systems.
        /// </summary>
        private bool CheckPending = false;
        /// <summary>
        /// Set through SetMediaConnectionState; IsMediaReady requires it to be true on every
        /// platform.
        /// </summary>
        private bool MediaConnectionState = false;

        /// <summary>
        /// Last diagnostic line built by GetRemovableDriveX. On Unix it is reset to empty after
        /// each drive examined, so afterwards it is non-empty only if a "Found removable media"
        /// message was just built.
        /// </summary>
        private string _connectionInfoString = "";

        /// <summary>
        /// 2^30 = 1,073,741,824 bytes; on Unix this is also the smallest total size a drive may
        /// have to be chosen.
        /// </summary>
        private const int Gigabyte = 1024 * 1024 * 1024;
        /// <summary>
        /// Returned on non-Unix systems when no removable drive is found. It still combines like a
        /// root, e.g. GetC3DPath would build "?:\Scan".
        /// </summary>
        private const string NoRemovable = @"?:\";

        /// <summary>
        /// Static: suppresses repeated "found drive" messages across all instances until
        /// SetMediaConnectionState(false) clears it.
        /// </summary>
        static bool _diagnosticsPrinted = false;
        /// <summary>
        /// Static and set only to true in this class, so the per-drive listing on Unix is logged
        /// only during the first scan in the process.
        /// </summary>
        static bool _allDrivesDiagnosticsPrinted = false;

        public SPCMedia( IEnvironmentDescription _env )
            : base( _env )
        {
        }

        #endregion

        /// <summary>
        /// Indicates whether the media is ready for work, which means files can be written to it.
        /// </summary>
        /// <returns></returns>
        public override bool IsMediaReady()
        {
            // On Unix, readiness depends only on a cached drive and the connection flag, without
            // calling IsReady. A not-ready result also drops the cached drive, so the next lookup
            // re-scans.
            if (System.Environment.OSVersion.Platform == PlatformID.Unix)
            {
                if( saveDI != null && MediaConnectionState )
                {
                    return true;
                }
                else
                {
                    saveDI = null;
                    return false;
                }
            }

            // Non-Unix readiness needs a cached, ready drive, no disk check in progress, and the
            // connected flag. Nothing here refreshes saveDI; a lookup such as IsMediaPresent must
            // have run first.
            return ((saveDI != null) && saveDI.IsReady) && !CheckPending && MediaConnectionState;
        }

        /// <summary>
        /// Indicates whether the media is removable so that the DLL form solution wouldn't choose wrongfully.
        /// </summary>
        /// <returns></returns>
        public override bool IsMediaRemovable()
        {
            return true;
        }
        
        public override bool IsMediaPresent()
        {
            // On Unix this call re-scans every time; elsewhere it scans only when no drive is
            // cached. A drive that is cached but no longer ready is dropped below, so the next
            // call scans again.
            GetRemovableDrive();
            if( saveDI == null )
            {
                return false;
            }

            bool ready = saveDI.IsReady;
            if(!ready)
            {
                saveDI = null;
            }
            return ready;
        } 
        /// <summary>
        /// Returns the removable drive from base class
        /// </summary>
        /// <param name="_path">This parameter is of no use to the implementing base class but may be used by
        /// ancestors of this method</param>
        /// <returns></returns>
        public override string GetScanDrive(string _path)
        {
            // The argument is ignored; the scan drive is the removable drive.
            return GetRemovableDrive();
        }

        /// <summary>
        /// Returns the root of the removable drive.
        /// </summary>
        /// <returns></returns>
        public override string GetRemovableDrive()
        {
            // Unix re-scans on every call, so a swapped or removed drive is noticed. It returns
            // null when no drive qualifies.
            if( System.Environment.OSVersion.Platform == PlatformID.Unix )
            {
                GetRemovableDriveX(); 

                if( saveDI != null)
                {
                    return saveDI.Name;
                }

                return null;
            }

            // Elsewhere, a cached drive is reused without enumerating drives again. Only an empty
            // cache triggers a scan, and finding nothing returns NoRemovable instead of null.
            if( saveDI != null )
            {
                return saveDI.Name;     
            }

            GetRemovableDriveX();
            
            if( saveDI == null )
            {
                return NoRemovable;
            }

            return saveDI.Name;

        }
        #region Properties
        public override string GetConnectionInfoString()
        {
            return _connectionInfoString;
        }
        #endregion


        /// <summary>
        /// Runs blkid on the device through bash and runasroot.sh and returns the piece after the
        /// last '=' in the output. Example: output ending TYPE="vfat" yields "vfat" with its quotes
        /// and any trailing newline. Empty output gives zero pieces and therefore "unknown".
        /// </summary>
        private string GetFormat( string dev ) 
        {
            string output = string.Empty;
            RunApplication.StartCommand( "/bin/bash", "runasroot.sh blkid " + dev, ref output );

            string[] lines = output.Split( new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries );
            if( lines.Length > 0 )
            {
                return lines[lines.Length - 1];
            }

            return "unknown";
        }

        /// <summary>
        /// Stores the root removable drive in saveDI .
        /// </summary>
        /// <returns></returns>
        private bool GetRemovableDriveX()
        {
            // Serialises drive scans on this shared instance; the lock covers both platform
            // branches and every return.
            lock( this )
            {

                DriveInfo[] availDrives = DriveInfo.GetDrives();

            if( System.Environment.OSVersion.Platform == PlatformID.Unix )
            {
                
                // Keeps the previous drive name, with "?" meaning none, so a changed drive can be
                // detected. saveDI is then cleared, so a scan that finds nothing leaves no drive
                // selected.
                string oldDrive = "?";
                if( saveDI != null)
                {
                    oldDrive = saveDI.Name;
                }
                saveDI = null;

                DriveInfo ssd = null;

                // Find the largest drive mounted under /media or /run/media,
                //  excluding the emmc boot drive
                long maxDriveSize = Gigabyte;
                // Picks the largest drive mounted under /media/ or /run/media/, excluding
                // /media/emmcboot, whose TotalSize is at least 1 GiB; with >=, a later drive of
                // equal size replaces an earlier one. Example: drives of 0.5, 32 and 64 GiB select
                // the 64 GiB one, while a lone 0.5 GiB drive selects none.
                foreach( DriveInfo di in availDrives )
                {
                    if( !_allDrivesDiagnosticsPrinted )
                    {

                    double fsGig = ((double) di.TotalFreeSpace)/((double) Gigabyte);
                                _connectionInfoString = string.Format( "Found drive {0} format: {1} freeSpace {2:F1}GB Type {3} ready: {4}",
                                    di.Name, di.DriveFormat, fsGig, di.DriveType, di.IsReady );
                    WriteLog( _connectionInfoString );
                }
                    _connectionInfoString = "";
                    if( di.Name.StartsWith( @"/media/" ) || di.Name.StartsWith( @"/run/media/" ) )
                    {
                        if( !di.Name.StartsWith(@"/media/emmcboot") && di.TotalSize >= maxDriveSize)
                        {
                            maxDriveSize = di.TotalSize;
                            ssd = di;
                        }
                    }
                }
                
                _allDrivesDiagnosticsPrinted = true;
                if(ssd != null)
                {
                    // New media is reported once per connection: only when its name differs from
                    // the previous drive and the static flag is clear, which
                    // SetMediaConnectionState(false) resets.
                    if( !String.Equals( oldDrive, ssd.Name ) && !_diagnosticsPrinted )
                    {
                        string format = GetFormat("/dev/mmcblk1p1");
                                Console.WriteLine("Old drive {0}", oldDrive);
                        _connectionInfoString = string.Format( "Found removable media {0} format: {1} freeSpace {2:F1}GB ready: {3}",
                                        ssd.Name, format, ((double)ssd.TotalFreeSpace) / ((double)Gigabyte), ssd.IsReady );
                        Console.WriteLine( _connectionInfoString );
                                LogInfo(_connectionInfoString);
                                _diagnosticsPrinted = true;
                    }
                            // Setting the flag to true does not touch saveDI, so the drive stored
                            // on the next line survives. The false call below also clears saveDI
                            // and re-arms the diagnostics.
                            SetMediaConnectionState( true );
                            saveDI = ssd;
                    return true;
                }
                SetMediaConnectionState( false );
                return false;
            }
            
            // Removable drive are USB/SD Cards
            foreach (DriveInfo di in availDrives)
            {
                // Non-Unix: the first ready drive of type Removable in GetDrives order is chosen.
                // saveDI is not cleared beforehand, so a previously cached drive can remain when
                // no ready removable drive is found.
                if (di.DriveType == DriveType.Removable && di.IsReady)
                {
                    if( !_diagnosticsPrinted )
                    {
                        double fsGig = ((double) di.TotalFreeSpace)/((double) Gigabyte);
                        _connectionInfoString = string.Format( "Found drive {0} format: {1} freeSpace {2:F1}GB Type {3} ready: {4}",
                            di.Name, di.DriveFormat, fsGig, di.DriveType, di.IsReady );
                        WriteLog( _connectionInfoString );
                    }
                    saveDI = di;
                    _diagnosticsPrinted = true;
                    return true;
                }
            }

            // If no ready removable drive was found, the outcome depends on what was already
            // cached: with nothing cached the media is marked disconnected, otherwise the old
            // drive is kept and marked connected.
            if(saveDI == null)
            {
                SetMediaConnectionState(false);
                return false;
            }
            else
            {
                SetMediaConnectionState(true);
                _diagnosticsPrinted = true;
                return true;
            }
            }
        }

        /// <summary>
        /// Redirects the base drive lookup to the removable drive.
        /// </summary>
        protected override string GetC3DDrive()
        {
            return GetRemovableDrive();
        }

        /// <summary>
        /// The log folder is "Log" on the removable drive; it is not created here.
        /// </summary>
        public override string GetLogFolder()
        {
            string drive = GetRemovableDrive();
            return GetLogFolderX( drive );
        }

        public override string GetLogFolderX( string _drive )
        {
            // Media that is absent gives an empty string instead of a path, and IsMediaPresent
            // runs another lookup. Example: drive "/media/usb/" gives "/media/usb/Log".
            if(!IsMediaPresent())
            {
                return "";
            }
            string logDir = System.IO.Path.Combine( _drive, "Log" );
            return logDir;
        }


        public override long GetTotalSize()
        {
            try
            {
                // A fresh lookup runs first so the size reflects the current drive; no drive or a
                // drive that is not ready gives 0.
                GetRemovableDriveX();
                if( saveDI != null && saveDI.IsReady )
                {
                    return saveDI.TotalSize;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception x)
            {
                LogError("Error:" + x.Message);
            }
            return 0;
        }

        public override long GetFreeSpace()
        {
            try
            {
                // Same fresh lookup as GetTotalSize, returning the selected drive's
                // AvailableFreeSpace, or 0.
                GetRemovableDriveX();
                if( saveDI != null && saveDI.IsReady )
                {
                    return saveDI.AvailableFreeSpace;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception x)
            {
                LogError("Error:" + x.Message);
            }
            return 0;
        }

        public override DriveFormat GetDriveFormat()
        {
            try
            {
                GetRemovableDriveX();
                if( saveDI != null && saveDI.IsReady )
                {
                    // Case-insensitive parse as in the base class; a file system name with no
                    // matching member throws, is logged, and gives UNKNOWN.
                    return (DriveFormat)Enum.Parse( typeof(DriveFormat), saveDI.DriveFormat, true );
                }
                else
                {
                    return DriveFormat.UNKNOWN;
                }
            }
            catch (Exception x)
            {
                LogError("Error:" + x.Message);
            }
            return DriveFormat.UNKNOWN;
        }

        /// <summary>
        /// Appends the root path if not existed and return it
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected override string updatePath(string path)
        {
            // The root is the removable drive, not the path's own root, and every non-null path
            // goes through KeepUnderRoot. On Unix with no drive the root is null, so StartsWith
            // throws ArgumentNullException, which the file methods catch and log.
            string root = GetRemovableDrive();

            if (path == null)
            {
                return root;
            }
            
            if (path.StartsWith(root))
            {
                return KeepUnderRoot(root, path);
            }
            
            if (path.Length > 0 && (path.Length < 2 || path[1] != ':'))
            {
                // Example: root "/media/usb/" with path "../x" gives "/media/usb/../x". That
                // resolves to "/media/x/", which is outside the root, so KeepUnderRoot throws.
                // With "Scan/a.c3d" the result is "/media/usb/Scan/a.c3d".
                return KeepUnderRoot(root, root + path);
            }
            
            if (path.Length > 2)
            {
                return KeepUnderRoot(root, root + path.Substring(3));
            }
            
            return root;
        }

        /// <summary>
        /// Returns the given path if it resolves to a location on the removable drive
        /// </summary>
        private static string KeepUnderRoot(string root, string path)
        {
            // Both sides are normalised by GetFullPath and given a trailing separator, so the root
            // "/media/usb/" does not match "/media/usb2/x/", and the root itself passes. Case is
            // ignored only where the separator is '\'. The original, unnormalised path is returned
            // when it passes; otherwise UnauthorizedAccessException is thrown.
            string sep = Path.DirectorySeparatorChar.ToString();
            string fullRoot = Path.GetFullPath(root);
            if (!fullRoot.EndsWith(sep))
            {
                fullRoot += sep;
            }
            string fullPath = Path.GetFullPath(path);
            if (!fullPath.EndsWith(sep))
            {
                fullPath += sep;
            }
            StringComparison cmp = Path.DirectorySeparatorChar == '\\'
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            if (!fullPath.StartsWith(fullRoot, cmp))
            {
                throw new UnauthorizedAccessException("Path is outside the removable drive: " + path);
            }
            return path;
        }

        /// <summary>
        /// Unix reports false regardless of the stored value.
        /// </summary>
        public override bool ForceCheckDisk 
        {
            get
            {
                if( System.Environment.OSVersion.Platform == PlatformID.Unix )
                {
                    return false;
                }
                return m_ForceCheckDisk;
            }
            set { m_ForceCheckDisk = value; }
        }

        public override bool IsMediaWriteProtected()
        {
            // The Mono runtime is detected by looking up its type. Under it, or on Unix, the media
            // is reported writable without any query.
            Type t = Type.GetType("Mono.Runtime");
            bool mono = false;

            if(t!= null)
                mono = true;

            if( System.Environment.OSVersion.Platform == PlatformID.Unix || mono == true)
            {
                return false;
            }


            // Queries WMI Win32_LogicalDisk using the first two characters of the drive name, e.g.
            // "E:\" becomes "E:". An Access value of "1" counts as write-protected; any other
            // value, or a missing one, counts as writable. saveDI must already be set by a lookup.
            string resourcePath = string.Format( "win32_logicaldisk.deviceid='{0}'", saveDI.Name.Substring( 0, 2 ) );
            ManagementObject drive = new ManagementObject( resourcePath );
            drive.Get();
            bool writeProtected = ( DrivePropertyValue( drive, "Access" ) == "1" );

            return writeProtected;
        }

        /// <summary>
        /// Returns "" when the property is absent or its value is null.
        /// </summary>
        private string DrivePropertyValue( ManagementObject drive, string field )
        {
            foreach( PropertyData pd in drive.Properties )
            {
                if( pd.Name == field && pd.Value != null )
                {
                    return pd.Value.ToString();
                }
            }

            return "";

        }

        /// <summary>
        /// Checks media cache by querying data in the specified directory path and by mask
        /// </summary>
        /// <param name="path"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        public override string[] GetFilesList(string path, string mask)
        {
            // Same as the base listing, but paths go through SPCMedia.updatePath. A path outside
            // the removable drive throws UnauthorizedAccessException, which is not an IOException,
            // so it is logged and an empty list is returned.
            try
            {
                string path2 = appendSlash(updatePath(path));
                if (!Directory.Exists(path2))
                {
                    Directory.CreateDirectory(path2);
                }

                string[] result = Directory.GetFiles(path2, mask);
                return result;
            }
            catch (Exception x)
            {
                if (!(x is IOException))
                {
                    LogError("Error:" + x);
                }
                return emptyStringArray;
            }
        }

        public override void CheckDisk()
        {
            if( System.Environment.OSVersion.Platform == PlatformID.Unix )
            {
                return;
            }

            // CheckPending is raised before the drive is examined, so IsMediaReady reports not
            // ready while the check runs. The finally block lowers it on every exit, including
            // early returns and exceptions from ChkDsk, which still propagate. The drive name is
            // cut to its letter and colon, e.g. "E:\" becomes "E:".
            lock( this)
            {
                try
                {
                    if (!ForceCheckDisk)
                    {
                        return;
                    }

                    CheckPending = true;
                    string drive = null;
                    if (saveDI == null || !saveDI.IsReady)
                    {
                        return;
                    }

                    drive = saveDI.Name;

                    drive = drive.Substring(0, 2);
                    CheckDiskStatic.ChkDsk(drive);
                    return;
                }
                finally
                {
                    CheckPending = false;
                }
            }
        }

        /// <summary>
        /// The scan folder follows the removable drive. A stored path is reused as long as its
        /// directory exists, even one from an earlier drive; otherwise "Scan" is built under the
        /// drive root, e.g. "/media/usb/Scan". A null drive on Unix returns null.
        /// </summary>
        public override string GetC3DPath()
        {
            string driveName = GetRemovableDrive();
            if (string.IsNullOrEmpty(driveName))
            {
                return null;
            }

            if( !string.IsNullOrEmpty( MC3DPath ) && Directory.Exists( MC3DPath ) )
            {
                return MC3DPath;
            }
            driveName = Path.Combine( driveName, "Scan" );
            MC3DPath = driveName;
            try
            {
                if( !Directory.Exists( MC3DPath ) )
                {
                    Directory.CreateDirectory( MC3DPath );
                }
            }
            catch( Exception x )
            {
                Console.WriteLine( "Failed to create C3DFolder: {0}", x );
            }
            return MC3DPath ;
        }

        /// <summary>
        /// Disconnecting clears the cached drive and the static diagnostics flag, so the next drive
        /// detected is reported again; connecting only sets the flag.
        /// </summary>
        public override void SetMediaConnectionState( bool _connected )
        {
            if( _connected == false )
            {
                saveDI = null;
                _diagnosticsPrinted = false;
            }
            MediaConnectionState = _connected;
        }

        /// <summary>
        /// Runs on Windows only; the volume is opened by drive letter plus colon, e.g. "E:\"
        /// becomes "E:", then its cache is flushed and it is closed.
        /// </summary>
        public override void FlushVolume()
        {
            if( System.Environment.OSVersion.Platform == PlatformID.Unix )
            {
                return;
            }

            DiskVolume dv = new DiskVolume();
            string drive = GetRemovableDrive();

            Console.WriteLine( "Removable Drive Flush {0}", drive );
            dv.OpenVolume( drive[ 0 ] + @":" );
            dv.FlushCache();
            dv.CloseVolume();
        }

        /// <summary>
        /// Dismounts the application directory's volume first, then the removable drive if a fresh
        /// lookup finds one that is ready; Unix does nothing.
        /// </summary>
        public override void DismountAll()
        {
            if( System.Environment.OSVersion.Platform == PlatformID.Unix )
            {
                return;
            }

            
            DiskVolume dv = new DiskVolume();
            dv.OpenVolume( Path.GetPathRoot( Environment.ApplicationDirectory) );
            dv.FlushCache();
            dv.Lock();
            dv.Dismount();

            if (GetRemovableDriveX() && saveDI.IsReady)
            {
                DiskVolume dv2 = new DiskVolume();
                dv2.OpenVolume(GetRemovableDrive()[0] + @":");
                dv2.FlushCache();
                dv2.Lock();
                dv2.Dismount();
            }
        }
    }
}
