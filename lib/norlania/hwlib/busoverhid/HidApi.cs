using System;
using HidSharp;
using norlania.lib.system;

namespace norlania.hwlib.busoverhid
{
	/// <summary>
	/// The USB-HID link to one board (UBusOverHid on Unix), through the HidSharp library
	/// (hidraw on Linux). A report goes out as written; the board's answer is the first byte after
	/// the report id of the next input report.
	/// </summary>
	public class HidApi : IHID
	{
		private HidStream m_stream;

		public bool FindTheHid(short VID, HID_PIDS PID)
		{
			Close();
			try
			{
				HidDevice dev = DeviceList.Local.GetHidDeviceOrNull(VID, (int)PID);
				HidStream stream;
				if (dev == null || !dev.TryOpen(out stream))
					return false;
				m_stream = stream;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool WriteOutputReport(byte[] outputReportBuffer)
		{
			if (m_stream == null)
				return false;
			try
			{
				byte[] report = new byte[Math.Max(m_stream.Device.GetMaxOutputReportLength(), outputReportBuffer.Length)];
				Array.Copy(outputReportBuffer, report, outputReportBuffer.Length);
				m_stream.Write(report);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool Report(ref byte vout)
		{
			if (m_stream == null)
				return false;
			try
			{
				byte[] report = m_stream.Read();
				if (report.Length < 2)
					return false;
				vout = report[1];
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool Ready()
		{
			return m_stream != null;
		}

		private void Close()
		{
			if (m_stream != null)
			{
				m_stream.Dispose();
				m_stream = null;
			}
		}
	}

	/// <summary>
	/// The USB-HID link on Windows: HidSharp serves Windows the same way.
	/// </summary>
	public class Hid : HidApi
	{
	}
}
