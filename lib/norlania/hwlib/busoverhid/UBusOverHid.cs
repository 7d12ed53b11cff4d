/*
 * Sends one bus command as a six-byte HID output report and reads back a one-byte reply through an
 * IHID device. The constructor picks HidApi on Unix and Hid elsewhere. Init must run before Cmd,
 * because it stores the vendor and product ids that Reset reuses to find the device again. Cmd
 * tries the write, and then the read, up to 20 times each, calling Reset after every failed try,
 * and throws ExceptionUBus if all tries fail.
 */
using System;

using norlania.hwlib.bus;
using norlania.lib.system;

namespace norlania.hwlib.busoverhid
{
	public class UBusOverHid : IABUS
	{
		private const byte OUT_UBUS_CMDID = 0x01;

		private IHID MyHid;

	    private short m_vid;
        private HID_PIDS m_pid;

        //+++++++++++++++++
		public IHID HID
		{
			get { return MyHid; }
			set { MyHid = value; }
		}

		public bool Init(short VID, HID_PIDS PID)
		{
            m_vid = VID;
            m_pid = PID;
		    return MyHid.FindTheHid(VID, PID);
		}

		//+++++++++++++++++
		public byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
		{
			// With no HID set or a device that is not ready, this returns 0 without sending
			// anything.
			if (!Ready)
				return 0;

			byte bb = (byte)ADR;
			byte cmd = (byte)CMD;
			byte[] inp = null;
			// The checksum is the sum of address, command and both parameters, wrapped to one
			// byte; e.g. 0x10+0x02+0xF0+0x20 = 0x122 gives 0x22.
			byte ee = (byte)(bb + cmd + P0 + P1);
			bool ok = false;

			byte result = 0;

			inp = new byte[6];
			inp[0] = OUT_UBUS_CMDID;
			inp[1] = bb;
			inp[2] = cmd;
			inp[3] = P0;
			inp[4] = P1;
			inp[5] = ee;

			for (int attempt = 0; attempt < 20; attempt++)
			{
				ok = MyHid.WriteOutputReport(inp);
				if (ok)
					break;
				Reset();
			}

			if (!ok)
				throw new ExceptionUBus("Write failed");

			for (int attempt = 0; attempt < 20; attempt++)
			{
				ok = MyHid.Report(ref result);
				if (ok)
					break;
				Reset();
			}
			if (!ok)
			{
 				Console.WriteLine("UBUS Read failed ADR:{0} CMD:{1} P0:{2} P1:{3} ",ADR,CMD,P0,P1);
				throw new ExceptionUBus("Read failed");
			}
			
			return result;
		}//+++ Cmd

		//++++++++++++++
		public byte CmdSafe(UBUS_A ADR, ABUS_CMD CMD, HID_SIGNALS P0, byte P1)
		{
			try
			{
				// The signal enum is narrowed to a byte and sent as the first parameter.
				return Cmd(ADR, CMD, (byte)P0, P1);
			}
			catch
			{
				return (byte)1; //ERROR or reverted logic - what ever but NOT ZERO
			}
		}//+++ CmdSafe


		//+++++++++++++++++
		public bool Ready
		{
			get { return MyHid != null && MyHid.Ready(); }
		}

		public void Reset()
		{
			Init(m_vid, m_pid);
		}

		public UBusOverHid()
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{ MyHid = new HidApi(); }
			else
			{ MyHid = new Hid(); }
		}

	}//class UBusOverHid

}//namespace norlania.hwlib.busoverhid
