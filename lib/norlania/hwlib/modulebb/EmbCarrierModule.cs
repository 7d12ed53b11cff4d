/*
 * Base for carrier boards on the bus, along with the port-number enums for each board. Create
 * picks the subclass from the bus address, attaches the bus and the writer, and returns null for
 * any other address. Named signals go through Port, which parses the name against the subclass's
 * PortEmumType, so each such operation works only on boards whose enum defines that name. All
 * commands end in one of two Cmd overloads that return 0 without sending when the module is not
 * ready; subclasses override these to filter commands.
 */
using System;
using System.IO;
using System.Collections.Generic;
using norlania.hwlib.bus;
using norlania.hwlib.module;
using norlania.hwlib.unit;
using norlania.lib.log;
using norlania.lib.system;

namespace norlania.hwlib.modulebb
{
#region enums

	/// <summary>
	/// Several names share a value, e.g. LIGHT1 and SYPWR are both 17 and BTN_POWER and BT0 are
	/// both 36, so either name selects the same pin.
	/// </summary>
	enum PNM_BY
	{
		STATE0 = 13,
		STATE1 = 14,
		STATE2 = 15,

		LIGHT0 = 16,
		LIGHT1 = 17,

		MENU = 18,
		EXTRA = 19,

		AUX6 = 20,
		AUX7 = 21,
		AUX8 = 22,
		AUX9 = 23,

		BTN_POWER = 36,
		BTN_SCAN = 37,
		BTN_ABORT = 38,

		MP_STATE0 = 39,
		MP_STATE1 = 40,
		MP_STATE2 = 41,

		MP_LIGHT0 = 42,
		MP_LIGHT1 = 43,

		// power, switch and link pins (Port("SCPWR"), Port("ESW0"), ...)
		SYPWR = 17,
		SCPWR = 18,
		USBM = 19,
		OVER = 20,
		CPUGO = 21,
		ESW0 = 26,
		ESW1 = 27,
		ESW2 = 28,
		LinkBEOK = 31,
		BT0 = 36,
		BT1 = 37,
		BT2 = 38
	}

	/// <summary>
	/// Output numbers 0-6 and switch reads 0-8 overlap, and BUTTONS shares 7 with CPUOK; Port only
	/// needs the numeric value, so aliases send the same byte.
	/// </summary>
	enum PNM_BB
	{
		SOFTWARE = 0,
		BUTTON_STOP = 1,
		WIFI = 2,
		SCANNER = 3,
		ERROR = 4,
		SCANNING = 5,
		LAMP = 6,

		//SWITCH PINS READS:
		SW_ON = 0,
		BTN_SCAN = 1,
		BTN_ABORT = 2,
		BTN_PARK = 3,
		ESW1 = 4,
		ESW2 = 5,
		ESW3 = 6,
		CPUOK = 7,
		AC_OK = 8,

		// the packed button bits above (BB23Module), read as one signal like BB22Module's signal 7
		BUTTONS = 7,

		// power, switch and link pins (Port("SCPWR"), Port("BEEP"), ...)
		EVTN = 15,
		WiFi = 16,
		SYPWR = 17,
		SCPWR = 18,
		USBM = 19,
		OVER = 20,
		CPUGO = 21,
		BEEP = 22,
		SDCARD = 23,
		CPUON = 24,
		ESW0 = 26,
		IGNORE = 30,
		LinkOK = 31,
		SDINS = 32,
		BT = 33
	};

	/// <summary>
	/// ESW1 and ESW2 share 27 and 28 with the SC_DAT0 pins, and BT1 and BT2 share 37 and 38 with
	/// the buttons.
	/// </summary>
	enum PNM_BG
	{
		//SWITCH PINS READS:
		BTN_SCAN = 37,
		BTN_ABORT = 38,
		
		SC_DAT0_PU = 27,
		SC_DAT0_OPEN_DRAIN = 28,

		ESW1 = 27,
		ESW2 = 28,
		BT1 = 37,
		BT2 = 38
	};

#endregion


	//***************************************
	//***************************************
	//***************************************
	public abstract class EmbCarrierModule : ModuleABUSOne, IModuleBB23,
											 IModuleBBLedsButtons, IModuleBBPower
	{
		private const int CfgStringOffset = 128;
		private const int CfgStringTop = 256;
				
		//--------------------------------------
		protected const byte UBUS_CMD_ERROR = 0x00;

		//---------------------------------------
		protected UBUS_A m_adr;
		/// <summary>
		/// Set by Create and written to only there.
		/// </summary>
		protected TextWriter m_wr;

		//---------------------------------------
		private Dictionary<int, LedState> m_led_state = new Dictionary<int, LedState>();

		//---------------------------------------
		private bool resetDisable = AppConfig.GetBool("norlania.hwlib.modulebb.BB23Module.ResetDisable", true);


		//-----------------------------------------------------------
		//-----------------------------------------------------------
		//-----------------------------------------------------------
		public static EmbCarrierModule Create(IABUS iab, UBUS_A addr, TextWriter wr)
		{
			// Each known address gets its subclass and a line written to wr, so wr must not be
			// null for those addresses; any other address returns null without using iab or wr.
			EmbCarrierModule m = null;
			if (addr == UBUS_A.BB)
			{
				m = new BB23Module();
				wr.WriteLine("BB23Module created");
			}
			else if (addr == UBUS_A.BG)
			{
				m = new BG10HID();
                wr.WriteLine("BG10HID created");
			}
			else if (addr == UBUS_A.BY)
			{
				m = new BY76HIDModule();
				wr.WriteLine("BY76Module created");
			}

			if (m != null)
			{
				m.ABus = iab;
				m.m_wr = wr;
			}

			return m;

		}

		public UBUS_A UbusAddr
		{
			get { return m_adr; }
		}

		//+++++++++++++++++++++++++++
		public abstract Type PortEmumType { get;}

		//+++++++++++++++++++++++++++
		byte Port(string name)
		{

			// Enum.Parse is case-sensitive and also accepts numeric strings. An unknown name
			// throws, and the error is logged and rethrown, so e.g. Port("BEEP") on a BY board
			// fails before any command is sent.
			try
			{
				Type t = PortEmumType;

				object v = Enum.Parse(t, name);

				return Convert.ToByte(v);
			}
			catch (Exception e)
			{
                Log.Error(e.Message + "in Port: " + name);
                throw e;
			}
		}

		//++++++++++++++++
		//buttons
		//---------------------------------------
		[TestInvoke(Description = "Get buttons states")]
		public virtual void GetButtonsState(
			out bool bpower, out bool bscan,
			out bool babort, out bool bpark)
		{
			// Subclasses must override this; the base version always throws.
			throw new Exception("GetButtonsState musp be overrided");
		}

		[TestInvoke(Description = "Get power switch state")]
		public virtual bool GetPowerSwitchState()
		{
			// Any nonzero reply counts as on, so a module that is not ready reads as off.
			int btn = Cmd(ABUS_CMD.RSIGS,
						 Port("ESW0"), 0);
			return (btn != 0);
		}

		//---------------------------------------
		[TestInvoke(Description = "Get scan switch state")]
		public virtual bool GetScanSwitchState()
		{
			int btn = Cmd(ABUS_CMD.RSIGS,
						 Port("ESW1"), 0);
			return (btn != 0);
		}

		//---------------------------------------
		[TestInvoke(Description = "Set scan switch state")]
		public virtual void SetScanSwitchState(bool state)
		{
			Cmd(ABUS_CMD.WSIGS,
				Port("ESW1"), (byte)(state ? 1 : 0));
		}

		//---------------------------------------
		[TestInvoke(Description = "Get abort switch state")]
		public virtual bool GetAbortSwitchState()
		{
			int btn = Cmd(ABUS_CMD.RSIGS,
						 Port("ESW2"), 0);
			return (btn != 0);
		}

		//---------------------------------------
		[TestInvoke(Description = "Set abort switch state")]
		public virtual void SetAbortSwitchState(bool state)
		{
			Cmd(ABUS_CMD.WSIGS,
				Port("ESW2"), (byte)(state ? 1 : 0));
		}
		
		[TestInvoke(Description = "Get park switch state")]
		public virtual bool GetParkSwitchState()
		{
			return false;
		}

		[TestInvoke(Description = "Set park switch state")]
		public virtual void SetParkSwitchState(bool state)
		{
			;
		}

		//+++++++++++++++++
		//leds

		//+++++++++++++++++++
		private bool SetLed(byte N, byte t_on, byte t_off)
		{
            // LED numbers 0-6 map to WPRM0 through WPRM6, with the on and off times as the two
            // parameters; any other number sends nothing and returns false.
            switch (N)
			{
				case 0x00:
                    Cmd(ABUS_CMD.WPRM0, t_on, t_off);
					break;
				case 0x01:
                    Cmd(ABUS_CMD.WPRM1, t_on, t_off);
					break;
				case 0x02:
                    Cmd(ABUS_CMD.WPRM2, t_on, t_off);
					break;
				case 0x03:
					Cmd(ABUS_CMD.WPRM3, t_on, t_off);
					break;
				case 0x04:
					Cmd(ABUS_CMD.WPRM4, t_on, t_off);
					break;
				case 0x05:
					 Cmd(ABUS_CMD.WPRM5, t_on, t_off);
					break;
				case 0x06:
					 Cmd(ABUS_CMD.WPRM6, t_on, t_off);
					break;
				default:
					return false;
			}
			return true;
		}

		//+++++++++++++++++++++++
		//led functions
		//+++++++++++++++++++++++
		public void ClearLedState(byte led)
		{
			// Forgetting the cached times makes the next LedSet for this LED send even if the
			// times are unchanged.
			if (m_led_state.ContainsKey(led))
				m_led_state.Remove(led);
		}

		//+++++++++++++++++++
		[TestInvoke(Description = "Set LED state")]
		public void LedSet(byte led, byte p1, byte p2)
		{
			Log.Debug("LedSet " + led + " " + p1 + " " + p2);
			// Identical times for an LED already cached send nothing. The cache is updated even
			// when SetLed rejected the number or the module was not ready, so a later identical
			// call is also skipped until ClearLedState.
			if (m_led_state.ContainsKey(led))
			{
				LedState state = m_led_state[led];

				if (state.TimeOn == p1 && state.TimeOff == p2)
					return;
			}

			SetLed(led, p1, p2);

			m_led_state[led] = new LedState { TimeOn = p1, TimeOff = p2 };
		}

		//***************************************
		//***************************************
		//***************************************
		//***************************************
		[TestInvoke(Description = "Power on WiFi")]
		public virtual void WiFiPowerUp()
		{
			// Signal 4 is written directly rather than through Port, so the same number is sent on
			// every board type.
			Cmd(ABUS_CMD.WSIGS, 4, 1);
		}

		[TestInvoke(Description = "Power down WiFi")]
		public virtual void WiFiPowerDown()
		{
			Cmd(ABUS_CMD.WSIGS, 4, 0);
		}

		//++++++++++++++++++++++
		[TestInvoke(Description = "Power up scanner")]
		public virtual void ScannerPowerUp()
		{
			Cmd(ABUS_CMD.WSIGS,
				 Port("SCPWR"), 1);
		}

		[TestInvoke(Description = "Power down scanner")]
		public virtual void ScannerPowerDown()
		{
			Cmd(ABUS_CMD.WSIGS,
				Port("SCPWR"), 0);
		}

		[TestInvoke(Description = "Power down system")]
		public virtual void SystemPowerDown()
		{
			Cmd(ABUS_CMD.WSIGS,
				Port("SYPWR"), 0);
		}

		[TestInvoke(Description = "Beep")]
		public virtual void Beep()
		{
			Cmd(ABUS_CMD.WSIGS,
				Port("BEEP"), 1);
		}

		[TestInvoke(Description = "Power up all (scanner, wifi, SD etc)")]
		public void PowerUp()
		{
			// Only WiFi and the scanner are switched, WiFi first; on a board whose enum lacks
			// SCPWR, the scanner step throws after WiFi has already been switched.
			WiFiPowerUp();
			ScannerPowerUp();
		}

		[TestInvoke(Description = "Power down all (scanner, wifi, SD etc)")]
		public void PowerDown()
		{
			WiFiPowerDown();
			ScannerPowerDown();
		}

		[TestInvoke(Description = "Reset (reboot) board")]
		public void Reset()
		{
		    // Nothing is sent unless the configuration key sets ResetDisable to false, since the
		    // default is true.
		    if (resetDisable)
		        return;
			Cmd(ABUS_CMD.RESTR, 0, 0);
		}


        //CONFIGURATION STRING:
		//OFFSET 128 Length [128; 256)
		[TestInvoke("Retrieve configuration text string from the microprocessor memory")]
		public string GetSPCconfigurationString()
		{
			string ret = "";
			int c = 0;

			// One byte is read per command from successive addresses. Reading stops at the first 0
			// reply, which also gives an empty string when not ready, or at address 256; e.g.
			// replies 'A', 'B', 0 give "AB".
			int adr = CfgStringOffset;
			do
			{
				c = Cmd(ABUS_CMD.REE, (byte)adr, 0);
				if (c > 0)
				{
					ret += (char)c;
					adr++;
				}
			}
			while (adr < CfgStringTop && c > 0);

			return ret;
		}

		//restart start kontron option:
		[TestInvoke(Description = "Start Kontron after power up")]
		public void SetAutoStart(bool autoStart)
		{
			// The same flag is written to EEPROM addresses 50 and 51 between the EEB and EEF
			// commands, and then sent as both WPRM9 parameters.
			Cmd(ABUS_CMD.EEB, 0, 0);
			Cmd(ABUS_CMD.EEW, 50, (byte)(autoStart ? 1 : 0));
			Cmd(ABUS_CMD.EEW, 51, (byte)(autoStart ? 1 : 0));
			Cmd(ABUS_CMD.EEF, 0, 0);

			Cmd(ABUS_CMD.WPRM9, (byte)(autoStart ? 1 : 0), (byte)(autoStart ? 1 : 0));
		}

		[TestInvoke(Description = "Get Kontron startup option")]
		public bool GetAutoStart()
		{
			// Only address 50 decides the result; the RPRM reply for 51 is discarded.
			byte b = Cmd(ABUS_CMD.REE, 50, 0);
			Cmd(ABUS_CMD.RPRM, 51, 0);

			return b != 0;
		}

		//+++++++++++++++++
		[TestInvoke(Description = "set board voltage")]
		public void SetVoltage(byte volt)
		{
			// Only the low six bits are sent, so values wrap at 64; e.g. 70 sends 6.
			Cmd(ABUS_CMD.WPRM16, (byte)(volt & 0x3F), 0);
		}

		//+++++++++++++++++
		[TestInvoke(Description = "Number of 0.011s periods in one cycle of watchdog")]
		public void ActivityWatchDogSetCycle(Int16 cycle)
		{
			// The 16-bit count is sent low byte first, then high byte; e.g. 300 (0x012C) sends
			// 0x2C and 0x01.
			Cmd(ABUS_CMD.WPRM27, (byte)cycle, (byte)(cycle >> 8));
		}

		//+++++++++++++++++
		[TestInvoke(Description = "Enable activity watchdog")]
		public void ActivityWatchDogEnable(bool en)
		{
			Cmd(ABUS_CMD.WPRM26, (byte)(en ? 1 : 0), (byte)0);
		}

		//+++++++++++++++++
		[TestInvoke(Description = "Number of cycles of watchdog before reset")]
		public void ActivityWatchDogSetCounter(byte counter)
		{
			// CPUOK is defined only in PNM_BB, so on the other board types Port throws before
			// anything is sent.
			Cmd(ABUS_CMD.WSIGS,
				Port("CPUOK"), counter);
		}

		//+++++++++++++++++
		public void ActivityWatchDogDisable()
		{
			Cmd(ABUS_CMD.WSIGS,
				Port("CPUOK"), 0);
		}

		//+++++++++++++++++++
		protected virtual byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
		{
			// This overload sends to the address it is given, while the other always uses m_adr.
			if (Ready)
            {
                System.Console.WriteLine("Cmd base");
				return ABus.Cmd(ADR, CMD, P0, P1);
            }
            
			return UBUS_CMD_ERROR;
		}

		//+++++++++++++++++
		protected virtual byte Cmd(ABUS_CMD CMD, byte P0, byte P1)
		{
			if (Ready)
				return ABus.Cmd(m_adr, CMD, P0, P1);
			
			System.Console.WriteLine("Not Ready");
			return UBUS_CMD_ERROR;
		}

		//***************************************
		public override bool Open()
		{
			// Open only reports readiness and does not connect anything.
			return Ready;
		}

		public override void Close()
		{
			ABus = null;
		}
	}//class EmbCarrierModule
}//namespace norlania.hwlib.modulebb
