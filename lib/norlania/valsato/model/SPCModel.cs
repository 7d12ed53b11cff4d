using System;
using System.Linq;
using norlania.valsato.ispc;
using System.Threading;
using System.IO;
using melvania.sc.RalvivikBridge;
using melvania.sc.Deflection;
using norlania.lib.math.scan;
using norlania.valsato.hwpanel;
using melvania.lib.HWEnv;
using norlania.hwlib.modulebb;

namespace norlania.valsato.model
{
	/// <summary>
	/// Scanner host model that shuts the system down, locates the calibration (ZENDENIX) file on media
	/// and can hold the pan axis in place.
	/// </summary>
	public class SPCModel : SPCModelHost
	{
		/// <summary>
		/// Keep-time register value read on the first HoldPan call; -1 means not read yet. Static,
		/// so it is shared by all instances and never re-read.
		/// </summary>
		private static int saved_keeptime = -1;

		public IModuleBBPower spcPower;

		public override void PowerDown()
		{
			LogInfo("Power down");
			try
			{
				State = SPCState.PowerDownInProgress;

				// The shutdown runs on its own thread so the caller returns at once; State is
				// already SHUTDOWN before it starts.
				Thread thread = new Thread(_PowerDown) { Name = "ThreadPowerDown" };
				thread.Start();
			}
			catch
			{
			}
		}

		private void _PowerDown()
		{
			if (EmulationMode)
			{
				Thread.Sleep(1000);
				return;
			}

			// Media are flushed and given 200 ms before being dismounted and power is cut, so
			// pending writes can reach the media.
			FlushMedia();
			Thread.Sleep(200);
			DownSPC();
		}

		private void DownSPC()
		{
			media.DismountAll();
			if (spcPower != null) 
			{
				spcPower.PowerDown();
				spcPower.SystemPowerDown();
			}
		}

		/// <summary>
		/// Returns null when no ZENDENIX is registered for the id and none is found on the media.
		/// </summary>
		protected override string GetZendenixX(int id, out string _short)
		{
			// try to find ZENDENIX by id
			string fullPath = zendenixProvider.GetZENDENIX(id.ToString(), out _short);
			if (fullPath == null)
			{
				LogInfo("Trying to locate ZENDENIX for scanner ID: " + id);
				// try to search expected ZENDENIX on media
				if (media != null && media.IsMediaReady())
				{
					string localFolder = "";
					if (media.IsMediaRemovable())
					{
						localFolder = media.GetRemovableDrive();
					}
					else
					{
						localFolder = media.GetWorkFolder();
					}
					string[] files = media.GetFilesList(localFolder, "*.zendenix");
					// Falls back to the "Zendenix" subfolder only when the folder itself has no .zendenix
					// files.
					if (files.Length == 0)
					{
						localFolder = Path.Combine(localFolder, "Zendenix");
						files = media.GetFilesList(localFolder, "*.zendenix");
					}

					// After an ordinal sort the last name is taken as the latest, so file names
					// must sort by age for this choice to hold.
					Array.Sort(files);
					string latestZendenixFileName = files.LastOrDefault();
					if (latestZendenixFileName != null)						
					{
						latestZendenixFileName = Path.Combine(localFolder, latestZendenixFileName);
						LogInfo("Update ZENDENIX for scanner ID: " + id + ", " + latestZendenixFileName);
						zendenixProvider.SetZENDENIX(id.ToString(), latestZendenixFileName);
						fullPath = zendenixProvider.GetZENDENIX(id.ToString(), out _short);
					}
				}
			}
			return fullPath;
		}

		protected override void m_scan_OnHWInited(object ob, EventArgs _args)
		{
			try
			{
				logInf.WriteLine("OnHWInited");
				base.m_scan_OnHWInited(ob, _args);
				lock (this)
				{
				}
			}
			catch (Exception e)
			{
				logInf.WriteLine("OnHWInited error" + e.Message);
			}
		}

		/// <summary>
		/// Writes 0 to the pan keep-time register to hold, or 1 to release, then moves the pan by
		/// just over its positioning accuracy so the motor picks up the new value.
		/// </summary>
		public void HoldPan(bool on)
		{
			const int C_KEEP_TIME_OFS = 79;
			var pan = ((IDeflectionSpherical)melvania.sc.RalvivikBridge.Scan.Modules.DeflectionSystem()).PanAxis;
			FBDspMotor mot = (FBDspMotor)pan;
			DspAxis axis = mot.mot;
			FBDspController dsp = mot.Contr;
			int addr = axis.RegBase + C_KEEP_TIME_OFS;
			if (saved_keeptime == -1)
			{
				saved_keeptime = dsp.Rreg(addr);
			}

			if (on)
			{
				dsp.Wreg(addr, 0);
			}
			else
			{
				dsp.Wreg(addr, 1);
			}
			pan.MovePanTo(pan.GetPosition() + pan.AzimuthPositioningAccuracy + 0.001);
			// On release the first keep-time value read is written back.
			if (!on)
			{
				dsp.Wreg(addr, saved_keeptime);
			}
		}
	}

	public class SPCMaint : ISPCMaint
	{
		public ISPCMedia media;

		public norlania.hwlib.module.IModuleBB23 bb23 = null;

		public void WriteDiagnostics()
		{
		}

		public void SetAutoStart(bool autoStart)
		{
			if (bb23 != null)
				bb23.SetAutoStart(autoStart);
		}

		public bool GetAutoStart()
		{
			return bb23 != null && bb23.GetAutoStart();
		}
	}
}
