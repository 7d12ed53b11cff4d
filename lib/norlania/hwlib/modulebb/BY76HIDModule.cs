/*
 * Carrier module for the BY bus address, with port names taken from PNM_BY. Power, scan and abort
 * buttons are read as separate signals, and any nonzero reply means pressed. Park is never
 * reported, and setting it does nothing. Every button read is logged at error level.
 */
using System;
using norlania.hwlib.bus;
using norlania.hwlib.module;
using norlania.hwlib.unit;
using norlania.lib.log;

namespace norlania.hwlib.modulebb
{
	public class BY76HIDModule : EmbCarrierModule
	{
		public BY76HIDModule()
		{
			m_adr = UBUS_A.BY;
		}

		public override Type PortEmumType
		{
			get { return typeof(PNM_BY); }
		}

		//buttons
		//---------------------------------------

		[TestInvoke(Description = "Get buttons states")]
		public override void GetButtonsState(
								out bool bpower, out bool bscan,
								out bool babort, out bool bpark)
		{
			// A module that is not ready replies 0, so every button reads as released.
			int btn = Cmd(ABUS_CMD.RSIGS, 
						 (byte)PNM_BY.BTN_POWER, 0);
			 bpower = (btn != 0);
			btn = Cmd(ABUS_CMD.RSIGS,
						 (byte)PNM_BY.BTN_SCAN, 0);
			 bscan = (btn != 0);
			btn = Cmd(ABUS_CMD.RSIGS,
						 (byte)PNM_BY.BTN_ABORT, 0);
			 babort = (btn != 0);
			bpark = false;
			Log.Error("BY GetButtonsState " + bpower+" "+ bscan + " " + babort + " " + bpark);
		}

		[TestInvoke(Description = "Get park switch state")]
		public override bool GetParkSwitchState()
		{
			return false;
		}

		[TestInvoke(Description = "Set park switch state")]
		public override void SetParkSwitchState(bool state)
		{
			;
		}

	}//class BY76HIDModule
}//namespace norlania.hwlib.modulebb
