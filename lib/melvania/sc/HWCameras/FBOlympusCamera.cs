/*
 * Drives a camera that stores photos on its own USB storage, reached through a hardware switch
 * that mounts and unmounts it. PrepareCameraForScan snapshots the existing JPG files and starts a
 * list of shot records; each MakeScanShot triggers the shutter and appends a "seconds:angle"
 * record. FinishSeries then finds the files that are not in the snapshot, copies them into the
 * scan folder and pairs them in order with the records. The drive is located either by device id
 * or by comparing the drive list before and after the storage is switched on. Status is cached and
 * rechecked at most every five seconds under a lock shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.lib.HWEnv;
using norlania.lib.OlympusDrive;

namespace melvania.sc.HWCameras
{
    /// <summary>
    /// Olympus Camera object
    /// </summary>
    public class FBOlympusCamera : FBCameraBase
    {
        /// <summary>
        /// Minimum age of the last successful check before UpdateCameraStatus probes the hardware
        /// again.
        /// </summary>
        private readonly TimeSpan updateDelay = new TimeSpan(0, 0, 5);
        private const int TSleep = 120;

        /// <summary>
        /// Static, so status updates of all instances of this class are serialized together.
        /// </summary>
        private static readonly object _lock = new object();
        private DateTime _lastCameraUpdate = default(DateTime);

        /// <summary>
        /// Sorted photo paths on the camera taken when the series was prepared, used to tell new
        /// photos from old ones.
        /// </summary>
        private string[] Files;

        /// <summary>
        /// Wait after each shot, in seconds.
        /// </summary>
        private double m_tWait;
        private long m_LastShotTime;

        private List<string> m_shots;
        private string m_folder;
        private string m_name;

        /// <summary>
        /// Set by GetAllFileNames when the drive was found and read without error.
        /// </summary>
        private bool m_driveFound;

        /// <summary>
        /// low level switch
        /// </summary>
        private readonly FbOlympusHwSwitch m_FBSwitch;
        private CameraStatus m_cameraStatus;

        //============================================
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="_name"></param>
        public FBOlympusCamera(string _name)
        {
            // The switch is enabled at construction, so storage and shutter calls work without a
            // separate enable step.
            m_FBSwitch = new FbOlympusHwSwitch
                             {
                                 FBlockEnabled = true
                             };

            m_name = _name;
            HAngle = 0;
        }

        /// <summary>
        /// stop request (not used)
        /// </summary>
        public override void SetStopRequest()
        {
        }

        /// <summary>
        /// camera rotation angle
        /// </summary>
        public override double DirAngle
        {
            // This camera has no rotation: the angle always reads 0 and assignments are ignored.
            get { return 0; }
            set { }
        }

        /// <summary>
        /// set wait time after shot
        /// </summary>
        public void SetParams(double _twait)
        {
            m_tWait = _twait;
        }

        /// <summary>
        /// initialize series
        /// </summary>
        /// <param name="_folder"></param>
        public override void PrepareCameraForScan(string _folder)
        {
            m_folder = _folder;
            m_shots = new List<string>();
            // The storage is switched off afterwards and the call waits up to about 10 seconds for
            // a DCIM folder to appear.
            Files = GetAllFileNames(true, true);
        }

        /// <summary>
        /// check if camera is on
        /// </summary>
        /// <returns>true if on</returns>
        public override bool CheckCameraOn()
        {
            const int wait = 2000;
            bool available;
            
            // The device id path powers the storage, looks for the drive and always tries to power
            // it down again, even when the lookup throws.
            if (HWDebugging.UseOlympusDrive)
            {
                try
                {
                    m_FBSwitch.OlympusStorageOn(wait);
                    DriveInfo di = FindOlympusDriveByPID();
                    if (HWDebugging.EmulationMode) return true;
                    available = di != null;
                }
                finally 
                {
                    // A failure to power down is logged and swallowed, so it cannot hide the
                    // result or an exception from the lookup.
                    try
                    {
                      m_FBSwitch.OlympusStorageOff(0);
                    }  
                    catch (Exception e)
                    {
                        HWEnv.WriteErrorLine("Exception attempting to switch camera off {0}", e);
                    }
                }
            }
            else 
            {
                // GetAllFileNames returns an empty array rather than null when no drive is found,
                // so the drive found flag is checked as well as the DCIM folder.
                available = (GetAllFileNames(true, false) != null) && m_driveFound;
            }

            // Only reached when no early return was taken, so the cached status matches the value
            // returned.
            m_cameraStatus = available ? CameraStatus.OLYMPUS : CameraStatus.NOCAMERA;
            return available;
        }

        /// <summary>
        /// switch camera off
        /// </summary>
        public override void CameraOff()
        {
        }

        /// <summary>
        /// take photo
        /// </summary>
        /// <param name="_angle">angle</param>
        /// <returns>true if OK</returns>
        public override bool MakeScanShot(double _angle)
        {
            long tCurrentShot = DateTime.Now.Ticks;
            LogWin.Default.Log.WriteLine("Olympus camera: Take color image");
            // Triggers the shutter; the photo stays on the camera storage until FinishSeries
            // collects it.
            m_FBSwitch.CShot(false);

            // For example, a wait of 1.5 gives a 1500 ms sleep, so the next shot starts only after
            // the camera has had this time.
            Thread.Sleep((int) (m_tWait*1000.0));
            // Records whole seconds from the tick count plus the angle to three decimals;
            // 25,000,000 ticks at angle 90 give "2:90.000".
            m_shots.Add(string.Format("{0}:{1:F3}", tCurrentShot/10000000L, _angle));
            m_LastShotTime = tCurrentShot;
            return true;
        }

        /// <summary>
        /// complete series and upload photo files
        /// </summary>
        /// <returns>File info list</returns>
        public override List<string> FinishSeries(out List<string> _files)
        {
            // The records are handed to the caller and the list is reset, so a second call finds
            // no shots.
            List<string> rv = m_shots;
            m_shots = new List<string>();
            _files = null;

            // Keeps the storage switched on for the copying below and waits for the DCIM folder;
            // null here means the folder never appeared.
            string[] nf = GetAllFileNames(false, true);
            if (nf == null) return null;

            List<string> nf1 = new List<string>();
            int iF = 0;

            // Count of photos in the snapshot taken when the series was prepared; zero when there
            // is none.
            int iF0 = 0;    
            if (Files != null) iF0 = Files.Length;

            LogWin.Default.LogMaint.WriteLine("Found {0} old files", iF0);

            // get new files only
            foreach (string nFile0 in nf)
            {
                bool rep = false;
                string nFile1 = Path.GetFileName(nFile0);

                if (Files != null)
                {
                    // Both lists are sorted, so iF only moves forward: it skips snapshot names
                    // that sort before the current name, then the block checks for an exact match.
                    for (; (iF < iF0) && (string.Compare(nFile1, Path.GetFileName(Files[iF])) > 0); iF++);
                    {
                        // A matching name marks the file as old; with old names A, B, C and
                        // current names A to E, only D and E are kept.
                        if ((iF < iF0) && (string.Equals(nFile1, Path.GetFileName(Files[iF]))))
                        {
                            iF++;
                            rep = true;
                        }
                    }
                }

                // Without a snapshot every current file counts as new.
                if (!rep) nf1.Add(nFile0);
            }

            // copy to our folder
            int ri = 0;
            int agood = rv.Count;
            // Records and files are paired only when there are at least as many new files as shots
            // taken.
            bool bg = (nf1.Count >= agood);
            //----------------
            List<string> ret = rv;
            //----------------
            if (m_folder != null)
            {
                if (bg)
                {
                    _files = new List<string>();
                    ret = new List<string>();
                    // Keeps the newest files, one per shot; with 3 shots and 5 new files, the last
                    // 3 are used.
                    nf1 = nf1.GetRange(nf1.Count - agood, agood);
                }
                else
                {
                    // With too few files, all of them are still copied, but the records are
                    // returned unchanged and _files stays null.
                    LogWin.Default.LogMaint.WriteLine("Error: {0} new files for {1} photos", nf1.Count, agood);
                }


                foreach (string s in nf1)
                {
                    string nfile = Path.Combine(m_folder, Path.GetFileName(s));
                    // An existing target gets a numbered name: name_0.JPG, then name_1.JPG, up to
                    // the first name that is free.
                    if (File.Exists(nfile))
                    {
                        string name = norlania.lib.math.io.IO.GetFullNameWithoutExtension(nfile) + "_";
                        for (int ri0 = 0; ; ri0++)
                        {
                            string s0 = name + ri0 + Path.GetExtension(nfile);
                            if (!File.Exists(s0))
                            {
                                nfile = s0;
                                break;
                            }
                        }
                    }

                    // The source is deleted only after a successful copy; a failed file is logged
                    // and the loop goes on.
                    try
                    {
                        File.Copy(s, nfile);
                        File.Delete(s);
                        LogWin.Default.LogEx.WriteLine("Photo {0} copied", Path.GetFileName(s));
                    }
                    catch
                    {
                        LogWin.Default.LogEx.WriteLine("Can't Copy Photo {0}", Path.GetFileName(s));
                    }

                    if (bg)
                    {
                        // Appends the copied file name and the camera tag to the matching record
                        // in shot order, for example "2:90.000:P1.JPG:Olympus:".
                        ret.Add(rv[ri++] + string.Format(":{0}:Olympus:", Path.GetFileName(nfile)));
                        _files.Add(nfile);
                    }
                }
            }
            else
            {
                LogWin.Default.LogEx.WriteLine("Attempt to take image without regular scan");
            }

            // Powers the storage down once copying is over, because the listing above left it on.
            m_FBSwitch.OlympusStorageOff(0);

            return ret;
        }

        //-------------------------------------------------------------
        private DriveInfo FindOlympusDriveByPID()
        {
            HWEnv.WriteLine("Try to find OLYMPUS usb device");

            // Up to three lookups 400 ms apart, about 1.2 s in all when the drive never shows up.
            for (int i = 0; i < 3; i++)
            {
                DriveInfo d = UsbDrive.FindOlympusDriveByPID();
                if (d == null)
                {
                    if (i == 2) LogWin.Default.Log.WriteLine("Drive not found attempt #" + i);
                    Thread.Sleep(400);
                }
                else
                {
                    LogWin.Default.Log.WriteLine("Found Drive: {0}", d.Name);
                    return d;
                }
            }

            return null;
        }

        private DriveInfo FindNewOlympusDrive(DriveInfo[] di)
        {
            DriveInfo[] df = null;

            // On Unix the drive lists are logged before and during the search.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                foreach (DriveInfo ddd in di)
                {
                    LogWin.Default.Log.WriteLine("Drive found before activating camera {0} of Type {1}", ddd.Name, ddd.DriveType);
                }
            }

            // Polls up to 25 times at 400 ms, about 10 s, until the number of drives differs from
            // the list taken with the storage off.
            for (int i = 0; i < 25; i++)
            {
                df = DriveInfo.GetDrives();
                if (df.Length != di.Length)
                {
                    LogWin.Default.Log.WriteLine("{0} devices vs {1} found at attempt {2}", df.Length, di.Length, i + 1);

                    foreach (DriveInfo dd in df)
                    {
                        if (Environment.OSVersion.Platform == PlatformID.Unix)
                        {
                            LogWin.Default.Log.WriteLine("Drive found {0} of Type {1}", dd.Name, dd.DriveType);
                        }

                        // The first drive whose name was not in the earlier list is taken as the
                        // camera storage.
                        if (Array.Find(di, x => dd.Name == x.Name) == null)
                        {
                            LogWin.Default.Log.WriteLine("New Drive found {0} of Type {1}", dd.Name, dd.DriveType);
                            return dd;
                        }
                    }

                    // The count changed but no new name appeared, for example when a drive went
                    // away, so the search stops without a result.
                    LogWin.Default.Log.WriteLine("Sommething went wrong in Camera Search");
                    return null;
                }

                Thread.Sleep(400);
            }

            LogWin.Default.Log.WriteLine("No new devices found in Camera Search in {0} attempts", 25);
            return null;
        }

        private string[] GetAllFileNames(bool _turnoff, bool _waitfiles)
        {
            // An empty array, not null, is what callers get in emulation mode, when no drive is
            // found or when the lookup throws before any photos are read.
            string[] rv = new string[0];
            // Emulation counts as a found drive without touching any hardware.
            m_driveFound = HWDebugging.EmulationMode;

            if (!HWDebugging.EmulationMode)
            {
                try
                {
                    DriveInfo ext;
                    if (HWDebugging.UseOlympusDrive)
                    {
                        m_FBSwitch.OlympusStorageOn(2000);
                        ext = FindOlympusDriveByPID();
                    }
                    else
                    {
                        // get all devices
                        m_FBSwitch.OlympusStorageOff(1000);

                        // The drive list is taken while the storage is off, so FindNewOlympusDrive
                        // can spot the drive that the camera adds.
                        DriveInfo[] di = DriveInfo.GetDrives();
                        HWEnv.WriteLine("Camera off, {0} devices found", di.Length);

                        m_FBSwitch.OlympusStorageOn(2000);

                        ext = FindNewOlympusDrive(di);
                    }

                    if (ext != null)
                    {
                        rv = GetPhotos(ext);

                        if (rv == null) HWEnv.WriteLine("Start: No DCIM");
                        else HWEnv.WriteLine("Start: {0} files", rv.Length);

                        // When asked to wait, a missing DCIM folder is checked again once a
                        // second, up to 10 more times.
                        if (_waitfiles)
                        {
                            int iw = 0;
                            for (; (iw < 10) && (rv == null); iw++)
                            {
                                Thread.Sleep(1000);
                                rv = GetPhotos(ext);
                            }

                            if (rv == null) HWEnv.WriteLine("After {0} attempts: No DCIM", iw + 1);
                            else HWEnv.WriteLine("After {0} attempts: {1} files", iw + 1, rv.Length);
                        }

                        // Set only after the listing completed without an exception, so an empty
                        // result with this flag means a drive without photos.
                        m_driveFound = true;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and not rethrown; the caller gets whatever result was
                    // read before the failure.
                    HWEnv.WriteErrorLine("Exception in GetAllFileNames {0}", e);
                }
                finally
                {
                    // Runs on success and failure alike, so the caller chooses whether the storage
                    // stays mounted.
                    if (_turnoff) m_FBSwitch.OlympusStorageOff(0);
                }
            }

            return rv;
        }

        private string[] GetPhotos(DriveInfo ext)
        {
            // Returns null rather than an empty array when the drive has no DCIM folder, which
            // callers read as not ready.
            string s = Path.Combine(ext.Name, "DCIM");
            if (!Directory.Exists(s))
            {
                return null;
            }
            // Searches all subfolders and sorts the paths, which the old-file check in
            // FinishSeries relies on.
            string[] rv = Directory.GetFiles(s, "*.JPG", SearchOption.AllDirectories);

            Array.Sort(rv);
            return rv;
        }

        public override string name()
        {
            return m_name;
        }

        public override bool CheckHardwarePresence()
        {
            // The status check runs only when the switch hardware is present, and presence then
            // also requires a reachable camera.
            bool ret = m_FBSwitch.CheckHardwarePresence();
            if (ret)
            {
                UpdateCameraStatus();
                ret = CameraAvailable;
            }

            return ret;
        }

        public override void InitializeHardware()
        {
            UpdateCameraStatus();
        }

        public override string Id
        {
            get { return name(); }
        }

        public override CameraStatus UpdateCameraStatus()
        {
            // Serializes status checks across all instances, since each check switches the camera
            // storage on and off.
            lock (_lock)
            {
                //if in emulation mode then no need to check status
                if (HWDebugging.EmulationMode)
                {
                    m_cameraStatus = CameraStatus.OLYMPUS;
                    return m_cameraStatus;
                }

                DateTime t = DateTime.Now;
                TimeSpan dt = t.Subtract(_lastCameraUpdate);
                // Probes only when more than five seconds have passed since the last successful
                // check, otherwise returns the cached status.
                if (updateDelay.CompareTo(dt) < 0)
                {
                    if (CheckCameraOn())
                    {
                        // Only a successful check restarts the five second window, so a missing
                        // camera is probed again on every call.
                        _lastCameraUpdate = t;
                        return m_cameraStatus = CameraStatus.OLYMPUS;
                    }

                    return m_cameraStatus = CameraStatus.NOCAMERA;
                }
                return m_cameraStatus;
            }
        }

        public override CameraStatus GetCameraStatus()
        {
            return m_cameraStatus;
        }

        public bool CameraAvailable
        {
            // Based on the cached status, so it can be out of date until UpdateCameraStatus or
            // CheckCameraOn runs again.
            get { return m_cameraStatus != CameraStatus.NOCAMERA; }
        }

        public override void SetParameters(CameraParams _cPars)
        {
            SetParams(_cPars.TWait);
        }
    }
}
