/*
 * Formats battery readings as text, holds serializable camera settings and capabilities, and
 * identifies USB cameras by vendor and product id pairs. BatteryInfoToList builds the report
 * lines, and ListInfoToString joins them into one string. CameraVidPid keeps a vid/pid pair and
 * converts it to and from a lowercase "vid_xxxx&pid_xxxx" string. Each subclass supplies its own
 * static list of known pairs, which Match and All use. DMMNFrame reads and writes a static frame
 * count, so all its instances share one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using System.Runtime.Serialization;

namespace melvania.lib.Interfaces
{
    public static class BatteryStatic
    {
        public static List<string> BatteryInfoToList(BatteryInfo bi)
        {
            var lstr = new List<string>();
            // When Available is false, the result holds only the disconnected line and no
            // readings.
            if (!bi.Available)
            {
                lstr.Add("BATTERY: * disconnected *");
            }
            else
            {
                string sr = "BATTERY: * connected *";
                if (bi.InUse) sr += " In use: supplies power to the Scanner.";
                else sr += " Not in use.";
                if (bi.Calibrated) sr += " Calibrated.";
                else sr += " Not calibrated.";
                lstr.Add(sr);
                lstr.Add(string.Format("SerialNumber={0}", bi.SerialNumber));
                if (bi.InUse)
                    lstr.Add(string.Format("TimeToEmpty={0:F1} minutes", bi.TimeToEmpty / 60.0));
                // Gauge is scaled as a fraction and the cast truncates, so 0.857 becomes 85.7 and
                // prints as 85%.
                lstr.Add(string.Format("Battery charge level={0}%", (int)(bi.Gauge * 100)));
                lstr.Add(string.Format("Battery capacity={0}% of new battery", (int)(bi.WearOff * 100)));
                // Energy is divided by 3600 before it is printed as watt hours, so 36000 prints as
                // "10.0".
                lstr.Add(string.Format("Energy={0:F1}Watt Hours", bi.Energy / 3600.0));
                lstr.Add(string.Format("Temperature={0:F1}C", bi.Temperature));
                lstr.Add(string.Format("Voltage={0:F3}V", bi.Voltage));
                lstr.Add(string.Format("Current={0:F3}A", bi.Current));
                lstr.Add(string.Format("CycleCount={0}", bi.CycleCount));
            }
            return lstr;
        }

        public static string ListInfoToString(List<string> _lstr)
        {
            var sb = new StringBuilder();
            // Every entry, including the last, is followed by Environment.NewLine. An empty list
            // gives an empty string.
            foreach (var sr in _lstr)
                sb.Append(sr + Environment.NewLine);
            return sb.ToString();
        }

        public static string BatteryInfoToString(BatteryInfo bi)
        {
            return ListInfoToString(BatteryInfoToList(bi));
        }
    }

    [DataContract]
    public class CameraParams : ICameraParams
    {
        [DataMember]    public bool MakeSeriesBeforeScan { get; set; }
        [DataMember]    public int NFrame { get; set; }
        [DataMember]    public bool ShowColor { get; set; }
        [DataMember]    public int ShowMode { get; set; }
        [DataMember]    public int TWait { get; set; }
        [DataMember]    public int OptimalBrightness { get; set; }
        [DataMember]    public int HorizontalStep { get; set; }
        [DataMember]    public bool ForceHorizontalStep { get; set; }
        [DataMember]    public bool ConnectEveryShot { get; set; }
        [DataMember]    public bool AdjustEveryShot { get; set; }
        [DataMember]    public System.Drawing.RotateFlipType RotateFlip { get; set; }

        public CameraParams Clone()
        {
            // MemberwiseClone makes a shallow copy: fields are copied, but objects they refer to
            // are shared.
            return (CameraParams) MemberwiseClone();
        }

        public CameraParams()
        {
            // Only the two modes get explicit values here. Every other member keeps its default of
            // zero, false or null.
            ExposureMode = CameraMode.Auto;
            WhiteBalanceMode = CameraModeWhiteBalance.Auto;
        }

        #region ICameraParameters members

        /// <summary>
        /// desired resolution of image saved to disk; may be different from actual camera resolution
        /// </summary>
        [DataMember]
        public System.Drawing.Size Resolution { get; set; }

        [DataMember]
        public CameraMode ExposureMode { get; set; }

        [DataMember]
        public int Exposure { get; set; }

        [DataMember]
        public CameraModeWhiteBalance WhiteBalanceMode { get; set; }

        [DataMember]
        public int WhiteBalanceTemperature { get; set; }

        [DataMember]
        public bool CameraHDR { get; set; }

        [DataMember]
        public string CameraHDRExposures { get; set; }

        #endregion

        [DataMember]
        public bool IsLinux { get; set; }

    }

    [DataContract]
    public class CameraCapabilities : ICameraCapabilities
    {
        [DataMember]
        public List<System.Drawing.Size> Resolutions { get; set; }
        public CameraCapabilities()
        {
        }
    }

    /// <summary>
    /// Get and set number of frames to capture per camera shot
    /// </summary>
    public class DMMNFrame : INFrame
    {
        public int NFrame
        {
            // Both accessors use the static NFrameToCapture, so setting the value on one instance
            // changes it for every instance. It starts at 8.
            get { return NFrameToCapture; }
            set { NFrameToCapture = value; }
        }

        protected CameraParams m_params = new CameraParams();

        /// <summary> Number of frames to capture per shot </summary>
        public static int NFrameToCapture = 8;
    }


    /// <summary>
    /// Hardware specific task
    /// Implemented class for each different kind of camera
    /// </summary>
    public abstract class CameraVidPid : ICameraVidPid
    {
        protected int m_vid;
        protected int m_pid;

        /// <summary>
        /// Get set Vid
        /// </summary>
        public int Vid { get { return m_vid; } set { m_vid = value; } }
        /// <summary>
        /// Get set Pid
        /// </summary>
        public int Pid { get { return m_pid; } set { m_pid = value; } }
        /// <summary>
        /// Get set vid_VID&pid_PID string
        /// </summary>
        public string VidPid
        {
            // X4 pads to at least four hex digits and the result is lowercased. For example, Vid
            // 0x4332 and Pid 0x1313 give "vid_4332&pid_1313".
            get { return "vid_" + m_vid.ToString("X4").ToLower() + "&pid_" + m_pid.ToString("X4").ToLower(); }
            set
            {
                // The setter assumes a 4-character "vid_" prefix and a 5-character "&pid_"
                // separator. For example, "vid_058f&pid_d501" has k=8, so "058f" parses to 1423
                // and the text from index 13, "d501", parses to 54529. Without '&', k is -1 and
                // Substring throws.
                int k = value.IndexOf("&");
                m_vid = int.Parse(value.Substring(4, k - 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                m_pid = int.Parse(value.Substring(k + 5), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
        }

        /// <summary>
        /// return (vid!=0&&pid!=0)
        /// </summary>
        public bool Inited { get { return (m_vid != 0) && (m_pid != 0); } }
        /// <summary>
        /// list of all (vid,pid) pairs
        /// </summary>
        /// <returns>list of all (vid,pid) pairs</returns>
        public abstract List<Tuple<int, int>> VidPids();

        /// <summary>
        /// If _vidpid = VidPid then return true
        /// Else Inspects list of (vid,pid) derivatives
        /// If found some Vidpid in list with _vidpid return true
        /// Else return false.
        /// </summary>
        /// <param name="_vidpid">VidPid string</param>
        /// <returns>true if match</returns>
        public virtual bool Match(string _vidpid)
        {
            // Once both ids are nonzero, only this exact string comparison is made. It is
            // case-sensitive and the getter yields lowercase, so uppercase input does not match.
            if (Inited) return VidPid == _vidpid;
            try
            {
                // Each candidate pair is written into Vid and Pid before comparing. On the first
                // match the instance keeps that pair and becomes Inited.
                var lst = VidPids();
                foreach (var pair in lst)
                {
                    Vid = pair.Item1;
                    Pid = pair.Item2;
                    if (VidPid == _vidpid) return true;
                }
                // With no match, both ids are reset to zero so the next Match call searches the
                // list again.
                Vid = Pid = 0; // not found
                return false;
            }
            catch (Exception)
            {
                // Any exception, such as one from VidPids, also leaves the ids at zero and reports
                // no match.
                Vid = Pid = 0; // not found
                return false;
            }
        }

        /// <summary>
        /// return array of CameraVidPid derivatives with inited Vid,Pid with values returned by VidPids()
        /// </summary>
        /// <returns></returns>
        public abstract CameraVidPid[] All();
    }

    public class IDSCameraVidPid : CameraVidPid
    {
        public IDSCameraVidPid()
        {
            // Starting at zero keeps Inited false, so Match searches all of IDSVidPids.
            m_vid = 0;
            m_pid = 0;
        }

        /// <summary>
        /// The list is static and shared by all instances. All returns one instance per entry, in
        /// list order.
        /// </summary>
        public static List<Tuple<int, int>> IDSVidPids = new List<Tuple<int, int>>()
        {
            new Tuple<int,int>(5129,5269),
            new Tuple<int,int>(5129,5509), 
        };

        public override List<Tuple<int, int>> VidPids() { return IDSVidPids; }

        public override CameraVidPid[] All()
        {
            // Each array element is a new instance preset to the pair at the same index, so it is
            // already Inited.
            var res = new CameraVidPid[IDSVidPids.Count];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = new IDSCameraVidPid();
                res[i].Vid = IDSVidPids[i].Item1;
                res[i].Pid = IDSVidPids[i].Item2;
            }
            return res;
        }
    }

    public class DMMCameraVidPid : CameraVidPid
    {
        public static List<Tuple<int, int>> DMMVidPids = new List<Tuple<int, int>>()
        {
            new Tuple<int,int>(0x4332,0x1313),  // 17202,4883 =  original
            new Tuple<int,int>(0x4332,0x1213),  // 17202,4627 suspected
            new Tuple<int,int>(0x58F,0xD501),   // 1423,54529 = new cameras for 10MP
        };
        public override List<Tuple<int, int>> VidPids() { return DMMVidPids; }

        public override CameraVidPid[] All()
        {
            // Array length equals the list count, and element i carries pair i.
            var res = new CameraVidPid[DMMVidPids.Count];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = new DMMCameraVidPid();
                res[i].Vid = DMMVidPids[i].Item1;
                res[i].Pid = DMMVidPids[i].Item2;
            }
            return res;
        }

        public DMMCameraVidPid()
        {
            // The default constructor takes the first entry, so Inited is true and Match compares
            // only against that pair, never the rest of the list.
            Vid = DMMVidPids[0].Item1;
            Pid = DMMVidPids[0].Item2;
        }

        public DMMCameraVidPid(int N)
        {
            // N must be between 0 and Count-1. With three entries, N=3 or N=-1 throws.
            if (N < 0 || N > DMMVidPids.Count - 1) throw new Exception(string.Format("DMM VidPid search index out of range {0} Count {1}",N,DMMVidPids.Count));
            Vid = DMMVidPids[N].Item1;
            Pid = DMMVidPids[N].Item2;
        }
    }
}
