using System;
using HidSharp;
using norlania.lib.system;

namespace norlania.hwlib.busoverhid
{
	/// <summary>
	/// Tells whether a USB-HID board with the given vendor and product id is plugged in, without
	/// opening it (the maintenance client polls it before it talks to the board over UBusOverHid).
	/// </summary>
	public class HidChecker
	{
		public bool FindTheHid(int VID, HID_PIDS PID)
		{
			try
			{
				return DeviceList.Local.GetHidDeviceOrNull(VID, (int)PID) != null;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
