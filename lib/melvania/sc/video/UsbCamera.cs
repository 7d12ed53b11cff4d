/*
 * Powers two USB cameras on and off through switch ports 40 and 41 and finds the video devices
 * that appear as a result, on Linux or Windows. InitSwitch must run first, because every power
 * call goes through the shared static m_FBSwitch. Device discovery either lists sysfs video4linux
 * entries (Linux) or scans capture device paths (Windows), then keeps the ones whose vid/pid match
 * a CameraVidPid. DmmCamerasMonikers powers the ports one at a time and compares device lists to
 * tell which device belongs to which port. FillList or GetUnfilteredCameras then turn those names
 * into initialized IDMMCamera objects.
 */
using norlania.hwlib.modulebb;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCameras;
using linux;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using HWEnv = melvania.lib.HWEnv.HWEnv;

namespace melvania.sc.video
{
	public static class UsbCamera
	{
		/// <summary>
		/// When true, messages go to LogWin's LogEx writer; otherwise they go to the normal Log
		/// writer or to HWEnv.
		/// </summary>
		static public bool Verbose = false;

		static public ICameraSwitch m_FBSwitch = null;

		static public void ConnectCameras()
		{
			// Camera index 0 is on port 40 and index 1 is on port 41, here and in CameraOn,
			// CameraOff and the Force methods.
			m_FBSwitch.SetPortStateOn(40);
			m_FBSwitch.SetPortStateOn(41);

			if (Verbose)
				LogWin.Default.LogEx.WriteLine("Cameras USB ports ON");
			else
				HWEnv.WriteLine("Cameras USB ports ON");

			// The wait gives the powered cameras time to show up before anyone enumerates them.
			Thread.Sleep(HWDebugging.CameraDelay);
		}

		static public void DisconnectCameras()
		{
			ForceCameraOff();
		}

		static bool ForceCameraOff()
		{
			// Each port is switched only if it reads on, and its state is read again afterwards,
			// so the return value reflects the switch and not the request.
			bool on0 = m_FBSwitch.GetPortState(40);
			bool emu = false;
			if (on0)
			{
				m_FBSwitch.SetPortStateOff(40);
				on0 = m_FBSwitch.GetPortState(40);
				emu = true;
			}

			bool on1 = m_FBSwitch.GetPortState(41);
			if (on1)
			{
				m_FBSwitch.SetPortStateOff(41);
				on1 = m_FBSwitch.GetPortState(41);
				emu = true;
			}

			if (Verbose)
				LogWin.Default.LogEx.WriteLine("ForceCameraOff port 1 = {0} port 2 = {1}, Sleep = {2}", on0, on1, emu);
			else
				LogWin.Default.Log.WriteLine("ForceCameraOff port 1 = {0} port 2 = {1}, Sleep = {2}", on0, on1, emu);

			// emu is set only when a port was actually switched, so a call where both ports were
			// already off returns without waiting.
			if (emu)
				Thread.Sleep(HWDebugging.CameraDelay);

			return (!on0 && !on1);
		}

		static public void CameraOn(int ind)
		{
			switch (ind)
			{
				case 0: m_FBSwitch.SetPortStateOn(40); break;
				case 1: m_FBSwitch.SetPortStateOn(41); break;
				// Only indices 0 and 1 map to a port; any other value throws before any port is
				// switched.
				default: throw new NotImplementedException();
			}

			if (Verbose)
				LogWin.Default.LogEx.WriteLine("Camera USB port {0} ON", ind);
			else
				HWEnv.WriteLine("Camera USB port {0} ON", ind);
			Thread.Sleep(HWDebugging.CameraDelay);
		}

		static public bool ForceCameraOn()
		{
			bool on0 = m_FBSwitch.GetPortState(40);
			bool emu = false;
			if (!on0)
			{
				m_FBSwitch.SetPortStateOn(40);
				on0 = m_FBSwitch.GetPortState(40);
				emu = true;
			}

			bool on1 = m_FBSwitch.GetPortState(41);
			if (!on1)
			{
				m_FBSwitch.SetPortStateOn(41);
				on1 = m_FBSwitch.GetPortState(41);
				emu = true;
			}

			// In emulation mode both ports count as on whatever the switch reports, so the method
			// returns true.
			if (HWDebugging.EmulationMode)
				on0 = on1 = true;

			if (Verbose)
				LogWin.Default.LogEx.WriteLine("ForceCameraOn port 1 = {0} port 2 = {1}, Sleep = {2}", on0, on1, emu);
			else
				LogWin.Default.Log.WriteLine("ForceCameraOn port 1 = {0} port 2 = {1}, Sleep = {2}", on0, on1, emu);

			if (emu)
				Thread.Sleep(HWDebugging.CameraDelay);

			// Returns true only when both ports read on.
			return (on0) ? on1 : false;
		}

		static public void InitSwitch()
		{
			try
			{
				// Errors are only logged below. If the constructor throws, m_FBSwitch stays null.
				// If InitializeHardware throws, the new instance is kept anyway.
				m_FBSwitch = new BG10Module();
				m_FBSwitch.InitializeHardware();
			}
			catch (Exception e)
			{
				if (Verbose)
					LogWin.Default.LogEx.WriteLine("Intialize FB_Switch failed {0}", e);
				else
					HWEnv.WriteLine("Intialize FB_Switch failed {0}", e);
			}
		}

		static public List<string> LinuxPathes(CameraVidPid _vp)
		{
			var res = new List<string>();

			string cmd = "-Al /sys/class/video4linux";
			string outp = string.Empty;
			LinuxCmdHelper.StartCommand("ls", cmd, ref outp);
			// example:
			//total 0
			//lrwxrwxrwx 1 root root 0 May 19 14:57 video0 -> ../../devices/pci0000:00/0000:00:1d.7/usb3/3-4/3-4:1.0/video4linux/video0
			//lrwxrwxrwx 1 root root 0 May 19 14:57 video1 -> ../../devices/pci0000:00/0000:00:1d.7/usb3/3-5/3-5:1.0/video4linux/video1
			string[] prts = outp.Split(new string[] { Environment.NewLine },
				StringSplitOptions.RemoveEmptyEntries);
			// Starts at 1 to skip the "total" header line of ls -l.
			for (int i = 1; i < prts.Length; i++)
			{
				string ln = prts[i];
				// LastIndexOf finds the device name at the end of the link target, e.g. "video0"
				// in the sample, rather than the earlier "video4linux".
				int video_start = ln.LastIndexOf("video");
				string name4l = ln.Substring(video_start);
				string pid = LinuxVideoDevice.getPID(name4l);
				string vid = LinuxVideoDevice.getVID(name4l);
				string ln1 = "vid_" + vid + "&pid_" + pid;
				if (!_vp.Match(ln1))
					HWEnv.WriteLine("camera found {0}", ln1);
				else
				{
					HWEnv.WriteLine("camera found {0}", ln1);
					int start = ln.IndexOf("usb");
					// For the first sample line, start points at "usb3" and the length stops
					// before "/video0", so the stored path is "usb3/3-4/3-4:1.0/video4linux".
					ln = ln.Substring(start, video_start - start-1);
					res.Add(ln);
				}
			}
			return res;
		}

		static public List<string> Monikers(CameraVidPid _vp)
		{
			bool linux_os = Environment.OSVersion.Platform == PlatformID.Unix;
			// fill list of PNP devices ID's connected to video capture API
			if (linux_os)
				return LinuxPathes(_vp);

			var res = new List<string>();
			VideoDeviceInfo vdi = new VideoDeviceInfo();
			foreach (var mon in vdi.GetPaths())
			{
				var indx = mon.IndexOf("vid_");
				if (indx >= 0)
				{
					// 17 characters fit a "vid_XXXX&pid_YYYY" token with four-character ids. If
					// fewer characters follow "vid_", Substring throws.
					string name = mon.Substring(indx, 17);
					
					if (_vp.Match(name))
					{
						res.Add(mon);
						if (Verbose)
							LogWin.Default.LogEx.WriteLine("Found camera {0}", mon);
						else
							HWEnv.WriteLine("Found camera {0}", mon);
					}
					else
					{
						if (Verbose)
							LogWin.Default.LogEx.WriteLine("camera filtered out {0}", mon);
						else
							HWEnv.WriteLine("camera filtered out {0}", mon);
					}
				}
			}

			return res;
		}

		static public List<IDMMCamera> FillList(string _n0, string _n1)
		{
			if (Verbose)
				LogWin.Default.LogEx.WriteLine("Filling cameras list");

			return FindCameras(_n0, _n1);
		}

		static public object GetUnfilteredCameras(CameraVidPid _tp)
		{
			if (Verbose)
				LogWin.Default.LogEx.WriteLine("*** GetUnfilteredCameras for: {0}", _tp.VidPid);
			else
				LogWin.Default.Log.WriteLine("*** GetUnfilteredCameras for: {0}", _tp.VidPid);

			object res = new List<IDMMCamera>();
			bool linux_os = Environment.OSVersion.Platform == PlatformID.Unix;
			DisconnectCameras();

			CameraOn(0);
			CameraOn(1);

			if (!linux_os)
			{
				if (HWDebugging.CameraDoEvents)
					Application.DoEvents();
			}

			// DMM types are found by vid/pid through Monikers. Any other type takes the IDS device
			// id list for the current OS.
			var names = _tp is DMMCameraVidPid 
				? Monikers(_tp) 
				: (linux_os 
					? IDSLinuxVideoDevice.CameraDeviceIDList() 
					: IDSVideoDevice.CameraDeviceIDList());
			HWEnv.WriteErrorLine("Found {0} cameras of type {1}", names.Count, _tp);

			// ind counts every name, including ones whose Initialize fails, so each device keeps
			// its position in the names list.
			int ind = 0;
			foreach (var nm in names)
			{
				if (_tp is DMMCameraVidPid)
				{
					IDMMCamera ch = linux_os ? new LinuxVideoDevice() : new WindowsVideoDevice() as IDMMCamera;
					if (ch.Initialize(nm, ind))
						((List<IDMMCamera>)res).Add(ch);
					else
						HWEnv.WriteErrorLine("*** Videodevice Init Failed {0} {1}", nm, ind);
				}
				else if (_tp is IDSCameraVidPid)
				{
					IDMMCamera ch = linux_os ? new IDSLinuxVideoDevice() : new IDSVideoDevice() as IDMMCamera;
					if (ch.Initialize(nm, ind))
						((List<IDMMCamera>)res).Add(ch);
					else
						HWEnv.WriteErrorLine("*** Videodevice Init Failed {0} {1}", nm, ind);
				}
				// A type that is neither DMM nor IDS adds nothing, but still advances ind.
				ind++;
			}

			return res;
		}

		static List<IDMMCamera> FindCameras(string _n0, string _n1)
		{
			var res = new List<IDMMCamera>();
			// A camera whose Initialize fails is left out, so when camera 0 fails, camera 1 sits
			// at list position 0.
			var ch0 = CreateCamera(_n0, 0);
			if (ch0 != null)
				res.Add(ch0);

			var ch1 = CreateCamera(_n1, 1);
			if (ch1 != null)
				res.Add(ch1);

			return res;
		}

		static IDMMCamera CreateCamera(string _mon, int ind)
		{
			bool linux_os = Environment.OSVersion.Platform == PlatformID.Unix;
			IDMMCamera ch;
			if (linux_os)
				ch = new LinuxVideoDevice();
			else
				ch = new WindowsVideoDevice();

			if (ch.Initialize(_mon, ind))
				return ch;
			else
				HWEnv.WriteErrorLine("*** Videodevice Init Failed {0} {1}", _mon, ind);

			return null;
		}

		static public void OutMonikers(string tag, List<string> cams)
		{
			if (Verbose)
				LogWin.Default.LogEx.WriteLine("*** {0} DmmCamerasMonikers for tag:{1}", cams.Count, tag);
			else
				LogWin.Default.Log.WriteLine("*** {0} DmmCamerasMonikers for tag:{1}", cams.Count, tag);

			foreach (var ln in cams)
			{
				if (Verbose)
					LogWin.Default.LogEx.WriteLine(ln);
				else
					LogWin.Default.Log.WriteLine(ln);
			}
		}

		static public void DmmCamerasMonikers(CameraVidPid vid_pid, out string _name0, out string _name1)
		{
			bool linux_os = Environment.OSVersion.Platform == PlatformID.Unix;

			// Both ports go off first, so cams_none records only devices that are not powered
			// through the switch.
			DisconnectCameras();

			if (!linux_os)
			{
				if (HWDebugging.CameraDoEvents)
					Application.DoEvents();
			}

			var cams_none = Monikers(vid_pid);
			OutMonikers("Own", cams_none);

			CameraOn(0);
			if (!linux_os)
			{
				if (HWDebugging.CameraDoEvents)
					Application.DoEvents();
			}
			var cams_0 = Monikers(vid_pid);
			OutMonikers("0", cams_0);

			CameraOn(1);
			if (!linux_os)
			{
				if (HWDebugging.CameraDoEvents)
					Application.DoEvents();
			}

			var cams_1 = Monikers(vid_pid);
			OutMonikers("1", cams_1);

			// Devices seen before a port came on are subtracted from its list. For example,
			// baseline {A}, after port 0 {A,B}, after port 1 {A,B,C} gives name0 = B and name1 =
			// C.
			if (cams_0.Count != 0)
			{
				foreach (var cm in cams_none)
					cams_0.Remove(cm);
			}

			if (cams_1.Count != 0)
			{
				foreach (var cm in cams_none)
					cams_1.Remove(cm);

				// cams_1 is also cleared of camera 0's device, so it keeps only what port 1 added.
				foreach (var cm in cams_0)
					cams_1.Remove(cm);
			}

			_name0 = CheckCamerasNames(cams_0, 0);
			_name1 = CheckCamerasNames(cams_1, 1);
		}

		/// <summary>
		/// Returns the single remaining name. If the list is empty or holds more than one entry, it
		/// logs the problem and returns "".
		/// </summary>
		static string CheckCamerasNames(List<string> _names, int _ch)
		{
			if (_names.Count == 0)
			{
				if (Verbose)
					LogWin.Default.LogEx.WriteLine("***Camera{0} absent", _ch);
				else
					LogWin.Default.Log.WriteLine("***Camera{0} absent", _ch);
			}
			else if (_names.Count > 1)
			{
				if (Verbose)
					LogWin.Default.LogEx.WriteLine("*****Error: More than 1 Camera{0}", _ch);
				else
					LogWin.Default.Log.WriteLine("*****Error: More than 1 Camera{0}", _ch);
			}
			else
			{
				if (Verbose)
					LogWin.Default.LogEx.WriteLine("Camera{0} name {1}", _ch, _names[0]);
				else
					LogWin.Default.Log.WriteLine("Camera{0} name {1}", _ch, _names[0]);
				return _names[0];
			}
			return "";
		}

		static public void CameraOff(int ind)
		{
			switch (ind)
			{
				case 0: m_FBSwitch.SetPortStateOff(40); break;
				case 1: m_FBSwitch.SetPortStateOff(41); break;
				default: throw new NotImplementedException();
			}

			if (Verbose)
				LogWin.Default.LogEx.WriteLine("Camera USB port {0} OFF", ind);
			else
				HWEnv.WriteLine("Camera USB port {0} OFF", ind);
			// Uses a fixed one-second wait, unlike CameraOn, which waits HWDebugging.CameraDelay.
			Thread.Sleep(1000);
		}
	}
}
