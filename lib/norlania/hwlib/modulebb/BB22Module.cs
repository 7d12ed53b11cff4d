/*
 * Drives one BB-address board: it reads and writes the three buttons, sets seven LEDs, switches
 * WiFi and scanner power and reboots the board. Every request goes through the private Cmd, which
 * sends only while Ready and otherwise returns 0 without touching the bus. LED requests pass
 * through LedSet, which keeps the last on and off times per LED in m_led_state and skips a repeat.
 * ClearLedState and Reset empty that cache, so the next LedSet always reaches the board. Open only
 * reports Ready, and Close drops the bus reference.
 */
using System.Collections.Generic;
using norlania.hwlib.bus;
using norlania.hwlib.module;
using norlania.hwlib.unit;
using norlania.lib.log;
using norlania.lib.system;

namespace norlania.hwlib.modulebb
{
	//***************************************
	//***************************************
	//***************************************
	public class BB22Module : ModuleABUSOne, IModuleBB22
	{
		/// <summary>
		/// Cmd returns this when the bus is not ready, and it looks the same as a real zero reply.
		/// GetBtnState then reports all three buttons as not pressed.
		/// </summary>
		private const byte UBUS_CMD_ERROR = 0x00;

		//--------------------------------------
		//buttons
		//---------------------------------------
		[TestInvoke(Description = "Get buttons state")]
		public bool GetBtnState(ref bool B1, ref bool B2, ref bool B3)
		{
			int R;
			bool ret = false;

			// Signal 7 packs the three buttons as bits 0 to 2.
			R = Cmd(UBUS_A.BB, ABUS_CMD.RSIGS, 7, 0);
			// Bits above bit 2 are ignored. For example, a reply of 6 gives B1 false, B2 true and
			// B3 true.
			B1 = ((R & 1) != 0);
			B2 = ((R & 2) != 0);
			B3 = ((R & 4) != 0);

			Log.Debug("GetBtnState " + B1 + " " + B2 + " " + B3);
			// The result is true even when Cmd returned 0 because the bus was not ready.
			ret = true;
			return ret;
		}

		[TestInvoke(Description = "Set buttons state")]
		public bool SetBtnState(bool B1, bool B2, bool B3)
		{
			// Builds the same bit layout that GetBtnState reads. For example, B1 and B3 give 5.
			byte V = 0;

			V |= (byte)(B1 ? 1 : 0);
			V |= (byte)(B2 ? 2 : 0);
			V |= (byte)(B3 ? 4 : 0);

			// The reply is ignored, so a failed write cannot be told apart from a successful one.
			Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 7, V);
			Log.Debug("SetBtnState " + B1 + " " + B2 + " " + B3);
			return (true);
		}

		//+++++++++++++++++
		//leds

		//+++++++++++++++++++
		private bool SetLed(byte N, byte t_on, byte t_off)
		{
			// LED numbers 0 to 6 map to WPRM0 to WPRM6, with the on time as the first parameter
			// and the off time as the second. Any other number sends nothing and returns false,
			// and LedSet does not look at that result.
			switch (N)
			{
				case 0x00:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM0, t_on, t_off);
					break;
				case 0x01:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM1, t_on, t_off);
					break;
				case 0x02:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM2, t_on, t_off);
					break;
				case 0x03:
					Cmd(UBUS_A.BB, ABUS_CMD.WPRM3, t_on, t_off);
					break;
				case 0x04:
					Cmd(UBUS_A.BB, ABUS_CMD.WPRM4, t_on, t_off);
					break;
				case 0x05:
					 Cmd(UBUS_A.BB, ABUS_CMD.WPRM5, t_on, t_off);
					break;
				case 0x06:
					 Cmd(UBUS_A.BB, ABUS_CMD.WPRM6, t_on, t_off);
					break;
				default:
					return false;
			}
			return true;
		}

		//+++++++++++++++++++++++
		//led functions
		//+++++++++++++++++++++++

		private Dictionary<int, LedState> m_led_state = new Dictionary<int, LedState>();

		/// <summary>
		/// Removing a key that is not there does nothing. After removal, the next LedSet for this
		/// LED is sent even if its times repeat.
		/// </summary>
		public void ClearLedState(byte led)
		{
			if (m_led_state.ContainsKey(led))
				m_led_state.Remove(led);
		}

		//+++++++++++++++++++
		[TestInvoke(Description = "Set LED state")]
		public void LedSet(byte led, byte p1, byte p2)
		{
			Log.Debug("LedSet " + led + " " + p1 + " " + p2);
			if (m_led_state.ContainsKey(led))
			{
				LedState state = m_led_state[led];

				// A request whose on and off times match the cached ones sends nothing.
				if (state.TimeOn == p1 && state.TimeOff == p2)
					return;
			}

			SetLed(led, p1, p2);

			// The cache is written only while Ready. A request made while Cmd could send nothing
			// is therefore not remembered and is tried again next time. It is still cached for
			// numbers above 6 that SetLed rejected.
			if (Ready)
				m_led_state[led] = new LedState { TimeOn = p1, TimeOff = p2 };
		}

		//-------------------------------------
		[TestInvoke(Description = "Set LED SOFTWARE (0) to mean: software is started")]
		public void LedSoftIsOn(bool on)
		{
			// Steady on (1,0) means the software is started, and blinking (50,50) means it is not.
			if (on)
				LedSet((byte)0, (byte)1, (byte)0);
			else
				LedSet((byte)0, (byte)50, (byte)50);
		}

		[TestInvoke(Description = "Led SOFTWARE (0) off")]
		public void LedSoftOff()
		{
			// Times of 0 and 0 turn the LED off. The other helpers use the same values for off.
			LedSet((byte)0, (byte)0, (byte)0);
		}
		
		//------------------------------------
		[TestInvoke(Description = "Set LED SCANNER (3) to mean scanner connected")]
		public void LedConnectionOn(bool on)
		{
			// LED 3 is shared with LedScannerOn, so the last call wins.
			if (on)
				LedSet((byte)3, (byte)50, (byte)50);
			else
				LedSet((byte)3, (byte)0, (byte)0);
		}

		//------------------------------------
		[TestInvoke(Description = "Set LED SCANNER (3) to mean: scanner is ready")]
		public void LedScannerOn(bool on)
		{
			// LedScannerOn(false) sends the same 50,50 blink as LedConnectionOn(true), so LED 3
			// looks the same in both cases.
			if (on)
				LedSet((byte)3, (byte)1, (byte)0);
			else
				LedSet((byte)3, (byte)50, (byte)50);
		}

		//-------------------------------------
		[TestInvoke(Description = "Set LED SCANNING (5) to mean: scan is in progress")]
		public void LedScanning(bool on)
		{
			// LED 5 is shared by LedScanning, LedScanningEnabled and LedProcessing.
			if (on)
				LedSet((byte)5, (byte)50, (byte)50);
			else
				LedSet((byte)5, (byte)0, (byte)0);
		}

		//-------------------------------------
		[TestInvoke(Description = "Set LED SCANNING (5) to mean: scan is possible")]
		public void LedScanningEnabled(bool on)
		{
			// LedScanningEnabled(false) gives the same 50,50 blink as LedScanning(true) and
			// LedProcessing(true).
			if (on)
				LedSet((byte)5, (byte)1, (byte)0);
			else
				LedSet((byte)5, (byte)50, (byte)50);
		}

		//-------------------------------------
		[TestInvoke(Description = "Set LED PROCESSIING (5) to mean: process is in progress")]
		public void LedProcessing(bool on)
		{
			if (on)
				LedSet((byte)5, (byte)50, (byte)50);
			else
				LedSet((byte)5, (byte)0, (byte)0);
		}

		//-------------------------------------
		[TestInvoke(Description = "Led ERROR (4) is on")]
		public void LedErrorEnabled(bool on)
		{
			if (on)
				LedSet((byte)4, (byte)1, (byte)0);
			else
				LedSet((byte)4, (byte)0, (byte)0);
		}

		//-------------------------------------
		[TestInvoke(Description = "Led BUTTON SCAN(2) pressed is ON")]
		public void LedBtnScanning(bool on)
		{
			if (on)
				LedSet((byte)2, (byte)1, (byte)0);
			else
				LedSet((byte)2, (byte)0, (byte)0);
		}

		//-------------------------------------
		[TestInvoke(Description = "Led Button PARK is on")]
		public void LedBtnParking(bool on)
		{
			if (on)
				LedSet((byte)1, (byte)1, (byte)0);
			else
				LedSet((byte)1, (byte)0, (byte)0);
		}

		//***************************************
		//***************************************
		//***************************************
		//***************************************
		[TestInvoke(Description = "Power on WiFi")]
		public void WiFiPowerUp()
		{
			// Raw signal 4 switches WiFi power, with 1 for on and 0 for off.
			Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 4, 1);
		}

		[TestInvoke(Description = "Power down WiFi")]
		public void WiFiPowerDown()
		{
			Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 4, 0);
		}

		//++++++++++++++++++++++
		[TestInvoke(Description = "Power up scanner")]
		public void ScannerPowerUp()
		{
			// Scanner power is raw signal 3 on this board.
			Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 3, 1);
		}

		[TestInvoke(Description = "Power down scanner")]
		public void ScannerPowerDown()
		{
			Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 3, 0);
		}

		[TestInvoke(Description = "Reset (reboot) board")]
		public void Reset()
		{
			// Unlike EmbCarrierModule.Reset, this has no config switch and always sends the
			// command.
			Cmd(UBUS_A.BB, ABUS_CMD.RESTR, 0, 0);
			// Emptying the cache means every following LedSet is sent, not skipped as a repeat.
			m_led_state.Clear();
		}


		//+++++++++++++++++++
		private byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
		{
			// When not Ready, this returns 0 without touching ABus.
			if (Ready)
				return ABus.Cmd(ADR, CMD, P0, P1);
			return UBUS_CMD_ERROR;
		}
	
		//***************************************
		public override bool Open()
		{
			// Open sends nothing to the board. It only reports whether the bus is ready.
			return Ready;
		}

		public override void Close()
		{
			ABus = null;
		}
	}//class BB22Module;
}//namespace norlania.hwlib.modulebb
