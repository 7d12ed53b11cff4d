/*
 * Formats battery readings as text and defines camera settings and USB vendor and product id
 * matchers. BatteryStatic builds one line per reading and joins the lines. CameraVidPid formats
 * and parses ids in the vid_xxxx&pid_xxxx form, and DMMCameraVidPid can adopt whichever entry of
 * its table matches a device string.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace melvania.lib.Interfaces
{
	public static class BatteryStatic
	{
		/// <summary>
		/// A disconnected battery yields a single line, and TimeToEmpty appears only while the
		/// battery is in use. Values are rescaled for their labels: TimeToEmpty/60 for minutes,
		/// Energy/3600 for watt hours, and both fractions times 100 truncated by the int cast, so
		/// 0.999 shows as 99%.
		/// </summary>
		public static List<string> BatteryInfoToList(BatteryInfo bi)
		{
			var res = new List<string>();
			if (!bi.Available)
				res.Add("BATTERY: * disconnected *");
			else
			{
				string s = "BATTERY: * connected *";
				if (bi.InUse)
					s += " In use: supplies power to the Scanner.";
				else s += " Not in use.";
				if (bi.Calibrated)
					s += " Calibrated.";
				else s += " Not calibrated.";
				res.Add(s);
				res.Add(string.Format("SerialNumber={0}", bi.SerialNumber));
				if (bi.InUse)
					res.Add(string.Format("TimeToEmpty={0:F1} minutes", bi.TimeToEmpty / 60));
				res.Add(string.Format("Battery charge level={0}%", (int)(bi.Gauge * 100)));
				res.Add(string.Format("Battery capacity={0}% of new battery", (int)(bi.WearOff * 100)));
				res.Add(string.Format("Energy={0:F1}Watt Hours", bi.Energy / 3600));
				res.Add(string.Format("Temperature={0:F1}C", bi.Temperature));
				res.Add(string.Format("Voltage={0:F3}V", bi.Voltage));
				res.Add(string.Format("Current={0:F3}A", bi.Current));
				res.Add(string.Format("CycleCount={0}", bi.CycleCount));
			}
			return res;
		}


		public static string ListInfoToString(List<string> _lstr)
		{
			var strbilder = new System.Text.StringBuilder();
			foreach (var str in _lstr)
			{
				// Every line, the last one included, is followed by Environment.NewLine.
				strbilder.Append(str + System.Environment.NewLine);
			}
			return strbilder.ToString();
		}

		public static string BatteryInfoToString(BatteryInfo bi)
		{
			return ListInfoToString(BatteryInfoToList(bi));
		}

	}
	/// <summary>
	/// Camera parameters in action.
	/// 
	/// Set the parameters of the camera, e.g. exposure, white balance, resolution
	/// </summary>
	[DataContract]
	public class CameraParams : ICameraParams
	{
		[DataMember]
		public bool MakeSeriesBeforeScan { get; set; }

		[DataMember]
		public int NFrame { get; set; }
		
		[DataMember]
		public Size Resolution { get; set; }

        [DataMember]
        public CameraMode ExposureMode { get; set; }

        [DataMember]
        public int Exposure { get; set; }

        [DataMember]
        public CameraModeWhiteBalance WhiteBalanceMode { get; set; }

        [DataMember]
        public int WhiteBalanceTemperature { get; set; }


		[DataMember]
		public bool ShowColor { get; set; }

		[DataMember]
		public int ShowMode { get; set; }

		[DataMember]
		public int TWait { get; set; }

		[DataMember]
		public int OptimalBrightness { get; set; }

		[DataMember]
		public int HorizontalStep { get; set; }

		[DataMember]
		public bool ForceHorizontalStep { get; set; }

		[DataMember]
		public bool ConnectEveryShot { get; set; }

		[DataMember]
		public bool AdjustEveryShot { get; set; }

		[DataMember]
		public System.Drawing.RotateFlipType RotateFlip { get; set; }

		/// <summary>
		/// MemberwiseClone makes a shallow copy.
		/// </summary>
		public CameraParams Clone() { return (CameraParams)this.MemberwiseClone(); } 

        /// <summary>
        /// DataContractSerializer does not run constructors when deserializing, so these Auto
        /// defaults apply only to objects created with new.
        /// </summary>
        public CameraParams() 
        { 
            this.ExposureMode = CameraMode.Auto;
            this.WhiteBalanceMode = CameraModeWhiteBalance.Auto;
        }
	}

	public class DMMNFrame : INFrame
	{
		/// <summary>
		/// The instance property reads and writes this static field, so setting NFrame on any
		/// instance changes it for all.
		/// </summary>
		public static int NFrameToCapture = 8;
		public int NFrame
		{
			get
			{
				return NFrameToCapture;
			}
			set
			{
				NFrameToCapture = value;
			}
		}

		public DMMNFrame()
		{
		}
	}

	public abstract class CameraVidPid : ICameraVidPid
	{
		protected int m_vid = 0;
		protected int m_pid = 0;

		public CameraVidPid()
		{
		}

		public int Vid
		{
			get
			{
				return m_vid;
			}
			set
			{
				m_vid = value;
			}
		}

		public int Pid
		{
			get
			{
				return m_pid;
			}
			set
			{
				m_pid = value;
			}
		}


		public string VidPid
		{
			get
			{
				// Each id becomes four lowercase hex digits, e.g. Vid 0x1409 and Pid 0x1585 give
				// vid_1409&pid_1585.
				return "vid_" + m_vid.ToString("X4").ToLower() + "&pid_" + m_pid.ToString("X4").ToLower();
			}
			set
			{
				// Expects exactly the vid_ and &pid_ prefixes: hex digits are read from index 4 up
				// to '&' and from five characters after it. A string with no '&' makes Substring
				// throw.
				int i = value.IndexOf("&");
				m_vid = int.Parse(value.Substring(4, i - 4), System.Globalization.NumberStyles.AllowHexSpecifier);
				m_pid = int.Parse(value.Substring(i + 5), System.Globalization.NumberStyles.AllowHexSpecifier);
			}
		}

		public bool Inited
		{
			get
			{
				return m_vid != 0 && m_pid != 0;
			}
		}

		public virtual bool Match(string _vidpid)
		{
			// Exact, case-sensitive comparison with the formatted string, so device strings must
			// use lowercase hex.
			return VidPid == _vidpid;
		}

	}
	public class IDSCameraVidPid : CameraVidPid
	{
		public IDSCameraVidPid()
		{
			m_vid = 0x1409;
			m_pid = 0x1585;
		}
	}

	public class DMMCameraVidPid : CameraVidPid
	{
		public DMMCameraVidPid()
		{
		}
		public DMMCameraVidPid(int N)
		{
			// Any N outside 0..2 falls back to entry 1.
			if (N < 0 || N > 2) N = 1;
			Vid = VidPids[N].Item1;
			Pid = VidPids[N].Item2;
		}
		public static List<System.Tuple<int, int>> VidPids = new List<System.Tuple<int, int>>
							{
					new System.Tuple<int, int> (0x4332, 0x1313),    //Cam - black wires
					new System.Tuple<int, int> (0x4332, 0x1213),    //Cam
					new System.Tuple<int, int> (0x58F, 0xd501),     //Cam - (Python1300)
							};

		/// <summary>
		/// Once ids are set, only they are compared. Otherwise each table entry is tried in turn,
		/// and a matching entry stays stored, so the object becomes Inited. With no match or an
		/// exception the ids return to 0.
		/// </summary>
		public override bool Match(string _vidpid)
		{
			if (Inited)
				return base.Match(_vidpid);
			try
			{
				foreach (var tvidpid in VidPids)
				{
					Vid = tvidpid.Item1;
					Pid = tvidpid.Item2;
					if (base.Match(_vidpid))
						return true;
				}
				Vid = Pid= 0;
			}
			catch (System.Exception)
			{
				Vid = Pid = 0;
			}
			return false;
		}
	}
}
