/*
 * Carrier module for the BG bus address, with port names taken from PNM_BG. It reports no power
 * switch and its beep does nothing, and only the scan and abort buttons are read. Its Cmd overload
 * that takes an address refuses any other address and, for signal reads or writes, any port except
 * the two SC_DAT0 pins; it logs the refusal and returns the error byte 0 instead of sending.
 */
using System;
using norlania.hwlib.bus;
using norlania.hwlib.module;
using norlania.lib.log;

namespace norlania.hwlib.modulebb
{
	public class BG10HID : EmbCarrierModule
	{
		public BG10HID()
		{
			m_adr = UBUS_A.BG;
		}

		public override Type PortEmumType
		{
			get { return typeof(PNM_BG); }
		}

		//buttons
		//---------------------------------------

		[TestInvoke(Description = "Get power switch state")]
		public override bool GetPowerSwitchState()
		{
			return false;
		}

		//-----
		[TestInvoke(Description = "Beep")]
		public override void Beep()
		{
		}


		//buttons
		//---------------------------------------

		[TestInvoke(Description = "Get buttons states")]
		public override void GetButtonsState(
							out bool bpower, out bool bscan,
							out bool babort, out bool bpark)
		{
			// All four outputs start false, so power and park stay false; scan and abort are
			// overwritten below.
			bpower = bscan = babort = bpark = false;

			// These reads use the overload without an address, which skips the port check done by
			// the other overload.
			int btn = Cmd(ABUS_CMD.RSIGS,
						 (byte)PNM_BG.BTN_SCAN, 0);
			bscan = (btn != 0);
			btn = Cmd(ABUS_CMD.RSIGS,
						 (byte)PNM_BG.BTN_ABORT, 0);
			babort = (btn != 0);
		}

		//+++++++++++++++++
		protected override byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
		{
			if (Ready)
			{
				if (ADR != m_adr)
                {
					Log.Error("BG invalid adr");
                    return UBUS_CMD_ERROR;
                }

				if (CMD == ABUS_CMD.WSIGS || CMD == ABUS_CMD.RSIGS)
				{
					if (P0 != (byte)PNM_BG.SC_DAT0_PU && P0 != (byte)PNM_BG.SC_DAT0_OPEN_DRAIN)
	                {
						Log.Error("BG invalid port: "+P0);
	                    return UBUS_CMD_ERROR;
	                }
				}

				return ABus.Cmd(ADR, CMD, P0, P1);
			}

			return UBUS_CMD_ERROR;
		}

		//+++++++++++++++++
		protected override byte Cmd(ABUS_CMD CMD, byte P0, byte P1)
		{
			if (Ready)
				return ABus.Cmd(m_adr, CMD, P0, P1);
            
            Console.WriteLine("Not Ready");
			return UBUS_CMD_ERROR;
		}
	}
}
