/*
 * Wraps another ISPCMedia so that no exception thrown by the wrapped object's methods or property
 * accessors reaches the caller. Every member forwards the call unchanged to the inner media object
 * inside a try block. On any Exception it writes one line to the FormLogs instance and then
 * returns a fixed fallback: false, 0, null, default, or a marker string. Void members and setters
 * just log and return. The two objects passed to the constructor are the only state, and each call
 * stands alone with no required order.
 */
using System;
using System.Linq;
using System.IO;
using norlania.valsato.ispc;
using System.Windows.Forms;
using norlania.lib.system;
using norlania.lib.log;

namespace SPCViews
{
    /// <summary>
    /// C3D not respond to the execute command from SPCPanel when the previous CMD is hold (For example during "Manual Focus" and "Check Drive Pre Scan") 
    /// but SPCPanel will continuesly send any command according to the time-flow of SPCPanel.
    /// So here let SPCPanel to call this wrapper, which will not throw ErrorException to let SPCPanel crash.
    /// </summary>
    public class ISPCMediaWrapper : ISPCMedia
    {
        /// <summary>
        /// Inner object that does the real work; every member calls into it exactly once.
        /// </summary>
        private ISPCMedia m_media;
        /// <summary>
        /// Log sink used only in the catch paths; a failure inside LogInfo itself is not caught and
        /// will escape to the caller.
        /// </summary>
        FormLogs m_logs;

        /// <summary>
        /// Stores both references as given, with no null checks, so the wrapper can only be as
        /// usable as the objects it receives.
        /// </summary>
        public ISPCMediaWrapper(ISPCMedia _media, FormLogs logs)
        {
            m_media = _media;
            m_logs = logs;
        }

        /// <summary>
        /// Shared by all catch blocks and applied twice, once inside the other. For example, an
        /// IsMediaReady failure with message "timeout" is logged as "Error inIsMediaReady :Error in
        /// :timeout".
        /// </summary>
        static string err_fmt = "Error in{0} :{1}";

        /// <summary>
        /// Returns the inner result when the call succeeds; a thrown exception is reported as "not
        /// ready" rather than propagated.
        /// </summary>
        public bool IsMediaReady()
        {
            try
            {
                return m_media.IsMediaReady();
            }
            catch (Exception e)
            { 
                // The inner Format passes an empty member name, so the message is prefixed by
                // "Error in :", and the outer Format adds the member name in front.
                m_logs.LogInfo(String.Format(err_fmt, "IsMediaReady", String.Format(err_fmt,"",e.Message)));
                // A caller cannot tell a failed call from a real "not ready" answer, because both
                // come back as false.
                return false;
            }
        }

        /// <summary>
        /// Void member: after a failure it only logs, so the caller gets no sign that the state
        /// check did not run.
        /// </summary>
        public void CheckMediaState()
        {
            try
            {
                m_media.CheckMediaState();
            }
            catch (Exception e)
            { m_logs.LogInfo(String.Format(err_fmt, "CheckMediaState", String.Format(err_fmt, "", e.Message)));
            }
        }
        /// <summary>
        /// Failure is reported as "not removable" (false).
        /// </summary>
        public bool IsMediaRemovable()
        {
            try
            {
                return m_media.IsMediaRemovable();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "IsMediaRemovable", String.Format(err_fmt, "", e.Message)));
                return false;
            }
        }


        /// <summary>
        /// Failure is reported as "not present" (false).
        /// </summary>
        public bool IsMediaPresent()
        {
            try
            {
                return m_media.IsMediaPresent();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "IsMediaPresent", String.Format(err_fmt, "", e.Message)));
                return false;
            }
        }
        /// <summary>
        /// On failure it returns default(DriveFormat), so callers see that default value rather
        /// than an error.
        /// </summary>
        public DriveFormat GetDriveFormat()
        {
            try
            {
                return m_media.GetDriveFormat();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "IsMediaPresent", String.Format(err_fmt, "", e.Message)));
                return default(DriveFormat);
            }
        }
        /// <summary>
        /// On failure it reports 0 free bytes, the same value a full medium would give.
        /// </summary>
        public long GetFreeSpace()
        {
            try
            {
                return m_media.GetFreeSpace();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetFreeSpace", String.Format(err_fmt, "", e.Message)));
                return 0;
            }
        }
        /// <summary>
        /// Returns null on failure, so callers must null-check before reading the bytes.
        /// </summary>
        public byte[] GetContentBytes(string path)
        {
            try
            {
                return m_media.GetContentBytes(path);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetContentBytes", String.Format(err_fmt, "", e.Message)));
                return null;
            }
        }
        /// <summary>
        /// Returns null on failure; an empty string can only come from the inner object.
        /// </summary>
        public string GetContentString(string path)
        {
            try
            {
                return m_media.GetContentString(path);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetContentString", String.Format(err_fmt, "", e.Message)));
                return null;
            }
        }
        /// <summary>
        /// Failure is reported as "not deleted" (false), the same value the inner object may return
        /// on its own.
        /// </summary>
        public bool DeleteFile(string path)
        {
            try
            {
                return m_media.DeleteFile(path);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "DeleteFile", String.Format(err_fmt, "", e.Message)));
                return false;
            }
        }
        /// <summary>
        /// Returns null on failure, not an empty array, so callers that enumerate the result need a
        /// null check.
        /// </summary>
        public string[] GetFilesList(string path, string mask)
        {
            try
            {
                return m_media.GetFilesList( path, mask);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetFilesList", String.Format(err_fmt, "", e.Message)));
                return null;
            }
        }
        /// <summary>
        /// Returns null when the inner lookup throws.
        /// </summary>
        public string GetRemovableDrive()
        {
            try
            {
                return m_media.GetRemovableDrive();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetRemovableDrive", String.Format(err_fmt, "", e.Message)));
                return null;
            }
        }
        /// <summary>
        /// Total size is reported as 0 on failure, like GetFreeSpace.
        /// </summary>
        public long GetTotalSize()
        {
            try
            {
                return m_media.GetTotalSize();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetTotalSize", String.Format(err_fmt, "", e.Message)));
                return 0;
            }
        }
        /// <summary>
        /// Returns null on failure; callers building paths from it must check first.
        /// </summary>
        public string GetWorkFolder()
        {
            try
            {
                return m_media.GetWorkFolder();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetWorkFolder", String.Format(err_fmt, "", e.Message)));
                return null;
            }
        }
        public string GetLogFolder()
        {
            try
            {
                return m_media.GetLogFolder();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetLogFolder", String.Format(err_fmt, "", e.Message)));
                return null;
            }
        }
        /// <summary>
        /// Passes _drive through unchanged and returns null if the inner call throws.
        /// </summary>
        public string GetLogFolderX(string _drive)
        {
            try
            {
                return m_media.GetLogFolderX(_drive);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetLogFolderX", String.Format(err_fmt, "", e.Message)));
                return null;
            }

        }

        /// <summary>
        /// Returns null when the inner call throws.
        /// </summary>
        public string GetConnectionInfoString()
        {
            try
            {
                return m_media.GetConnectionInfoString();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetConnectionInfoString", String.Format(err_fmt, "", e.Message)));
                return null;
            }
           
        }
        /// <summary>
        /// A failed set is logged and dropped, so later folder lookups reflect whatever the inner
        /// object still holds.
        /// </summary>
        public void SetApplicationFolder(string _path)
        {
            try
            {
                m_media.SetApplicationFolder(_path);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "SetApplicationFolder", String.Format(err_fmt, "", e.Message)));
            }
        }

        /// <summary>
        /// Any exception raised during the disk check is logged and swallowed, and the caller
        /// continues as if it had finished.
        /// </summary>
        public void CheckDisk()
        {
            try
            {
                m_media.CheckDisk();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "CheckDisk", String.Format(err_fmt, "", e.Message)));
            }
        }

        /// <summary>
        /// Both accessors are guarded separately; after a failed set, a later get returns whatever
        /// the inner object reports.
        /// </summary>
        public bool ForceCheckDisk
        {
            get
            {
                try
                {
                    return m_media.ForceCheckDisk;
                }
                catch (Exception e)
                {
                    // The " get" and " set" suffixes in the member name let the log show which
                    // accessor failed.
                    m_logs.LogInfo(String.Format(err_fmt, "ForceCheckDisk get", String.Format(err_fmt, "", e.Message)));
                    return false;
                }
            }
            set
            {
                try
                {
                    m_media.ForceCheckDisk = value;
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(String.Format(err_fmt, "ForceCheckDisk set", String.Format(err_fmt, "", e.Message)));
                }
            }
        }

        /// <summary>
        /// Returns the inner object's string result, or null if the call throws.
        /// </summary>
        public string SetC3DPath(string _path)
        {
            try
            {
                return m_media.SetC3DPath(_path);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "SetC3DPath", String.Format(err_fmt, "", e.Message)));
                return null;
            }
            
        }

        public string GetC3DPath()
        {
            try
            {
                return m_media.GetC3DPath();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetC3DPath", String.Format(err_fmt, "", e.Message)));
                return null;
            }
        }

        /// <summary>
        /// Failure is reported as "not write-protected" (false).
        /// </summary>
        public bool IsMediaWriteProtected()
        {
            try
            {
                return m_media.IsMediaWriteProtected();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "IsMediaWriteProtected", String.Format(err_fmt, "", e.Message)));
                return false;
            }
        }

        /// <summary>
        /// Forwards the flag as given; a failure leaves the caller unaware that the state change
        /// did not happen.
        /// </summary>
        public void SetMediaConnectionState(bool _connected)
        {
            try
            {
                m_media.SetMediaConnectionState(_connected);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "SetMediaConnectionState", String.Format(err_fmt, "", e.Message)));
            }
        }

        /// <summary>
        /// Read-only here; returns null if reading the inner property throws.
        /// </summary>
        public IEnvironmentDescription Environment
        {
            get
            {
                try
                {
                    return m_media.Environment;
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(String.Format(err_fmt, "Environment get", String.Format(err_fmt, "", e.Message)));
                    return null;
                }
            }
        }
        /// <summary>
        /// Passes the TextWriter through in both directions; a failed get yields null.
        /// </summary>
        public TextWriter LogInf
        {
            get
            {
                try
                {
                    return m_media.LogInf;
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(String.Format(err_fmt, "LogInf get", String.Format(err_fmt, "", e.Message)));
                    return null;
                }
            }
            set
            {
                try
                {
                    m_media.LogInf = value;
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(String.Format(err_fmt, "LogInf set", String.Format(err_fmt, "", e.Message)));
                }
            }
        }
        /// <summary>
        /// Same pass-through pattern as LogInf, with its own log labels.
        /// </summary>
        public TextWriter LogX
        {
            get
            {
                try
                {
                    return m_media.LogX;
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(String.Format(err_fmt, "LogX get", String.Format(err_fmt, "", e.Message)));
                    return null;
                }
            }
            set
            {
                try
                {
                    m_media.LogX = value;
                }
                catch (Exception e)
                {
                    m_logs.LogInfo(String.Format(err_fmt, "LogX set", String.Format(err_fmt, "", e.Message)));
                }
            }
        }

        /// <summary>
        /// If the inner flush throws, the failure is only logged, so the caller cannot tell whether
        /// the volume was flushed.
        /// </summary>
        public void FlushVolume()
        {
            try
            {
                m_media.FlushVolume();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "FlushVolume", String.Format(err_fmt, "", e.Message)));
            }
        
        }

        /// <summary>
        /// Failures are logged and swallowed like the other void members.
        /// </summary>
        public void DismountAll()
        {
            try
            {
                m_media.DismountAll();
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "DismountAll", String.Format(err_fmt, "", e.Message)));
            }
        }

        /// <summary>
        /// The only member whose fallback is a non-null marker string rather than null, false or 0.
        /// </summary>
        public string GetScanDrive(string path)
        {
            try
            {
                return m_media.GetScanDrive(path);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(String.Format(err_fmt, "GetScandrive", String.Format(err_fmt, "", e.Message)));
                // Callers can compare against this literal to spot a failed lookup without a null
                // check.
                return "NotAvailable";
            }
        }
    }
}
