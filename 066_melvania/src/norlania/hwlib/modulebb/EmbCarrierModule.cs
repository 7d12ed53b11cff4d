/*
 * Base for carrier boards reached at one bus address. A subclass sets m_adr in its constructor and
 * names a port enum, and names like ESW1 or SCPWR are looked up in that enum before each signal
 * command. Create picks the subclass from an address and attaches the bus and writer. Commands go
 * through the virtual three-argument Cmd, which returns 0 without sending when not Ready, so
 * getters read false and the configuration string reads empty. LED timings are cached per index so
 * identical settings are not resent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.hwlib.bus;
using System.IO;

namespace norlania.hwlib.modulebb
{
    abstract public class EmbCarrierModule : module.ModuleABUSOne, module.IModuleBB23, module.IModule, IModuleBBLedsButtons, IModuleBBPower
    {
        /// <summary>
        /// The configuration string is read from 0x80 up to, not including, 0x100, so at most 128
        /// characters.
        /// </summary>
        const int CfgStringOffset = 0x80;
        const int CfgStringTop = 0x100;
        protected UBUS_A m_adr;
        protected TextWriter m_wr;
        abstract public Type PortEmumType
        {
            get;
        }
        /// <summary>
        /// BB gives BB23Module, BG gives BG10HID, BY gives BY76HIDModule. Any other address returns
        /// null and writes nothing. wr must not be null for the three known addresses.
        /// </summary>
        public static EmbCarrierModule Create(IABUS iab, UBUS_A addr, TextWriter wr)
        {
            EmbCarrierModule module = null;
            if (addr == UBUS_A.BB)
            {
                module = new BB23Module();
                wr.WriteLine("BB23Module created");
            }
            else
                if (addr == UBUS_A.BG)
                {
                    module = new BG10HID();
                    wr.WriteLine("BG10HID created");
                }
                else
                    if (addr == UBUS_A.BY)
                    {
                        module = new BY76HIDModule();
                        wr.WriteLine("BY76Module created");
                    }
            if (module != null)
            {
                module.ABus = iab;
                module.m_wr = wr;
            }
            return module;
        }

        public UBUS_A UbusAddr
        {
            get
            {
                return m_adr;
            }
        }

        /// <summary>
        /// Parses the name as a member of the subclass's port enum and converts its value to a
        /// byte. An unknown name, or a value above 255, is logged and rethrown, so the calling
        /// command is not sent.
        /// </summary>
        byte Port(string name)
        {
            try
            {
                Type PNM_TYPE = PortEmumType;

                object o = Enum.Parse(PNM_TYPE, name);
                return Convert.ToByte(o);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message + "in Port: " + name);
                throw ex;
            }
        }

        [module.TestInvoke(Description = "Get buttons states")]
        virtual public void GetButtonsState(out bool bpower, out bool bscan, out bool babort, out bool bpark)
        {
            // Subclasses must override this; the base throws on every call.
            throw new Exception("GetButtonsState musp be overrided");
        }

        [module.TestInvoke(Description = "Get power switch state")]
        virtual public bool GetPowerSwitchState()
        {
            // Any nonzero signal value means on.
            int ret = Cmd(ABUS_CMD.RSIGS, Port("ESW0"), (byte)0);
            return ret != 0;
        }

        [module.TestInvoke(Description = "Get scan switch state")]
        virtual public bool GetScanSwitchState()
        {
            int ret = Cmd(ABUS_CMD.RSIGS, Port("ESW1"), (byte)0);
            return ret != 0;
        }

        [module.TestInvoke(Description = "Set scan switch state")]
        virtual public void SetScanSwitchState(bool state)
        {
            // The switch is written as 1 or 0 on the ESW1 port.
            Cmd(ABUS_CMD.WSIGS, Port("ESW1"), (byte)(state ? 1 : 0));
        }
        [module.TestInvoke(Description = "Get abort switch state")]
        virtual public bool GetAbortSwitchState()
        {
            int ret = Cmd(ABUS_CMD.RSIGS, Port("ESW2"), (byte)0);
            return ret != 0;
        }
        [module.TestInvoke(Description = "Set abort switch state")]
        virtual public void SetAbortSwitchState(bool state)
        {
            Cmd(ABUS_CMD.WSIGS, Port("ESW2"), (byte)(state ? 1 : 0));
        }


        [module.TestInvoke(Description = "Get park switch state")]
        virtual public bool GetParkSwitchState()
        {
            return false;
        }
        [module.TestInvoke(Description = "Set park switch state")]
        virtual public void SetParkSwitchState(bool state)
        {
        }

        /// <summary>
        /// Index 0 to 6 maps to WPRM0 to WPRM6 at this module's address; any other index sends
        /// nothing and returns false.
        /// </summary>
        private bool SetLed(byte N, byte t_on, byte t_off)
        {
            switch (N)
            {
                case 0:
                    Cmd(ABUS_CMD.WPRM0, t_on, t_off);
                    break;
                case 1:
                    Cmd(ABUS_CMD.WPRM1, t_on, t_off);
                    break;
                case 2:
                    Cmd(ABUS_CMD.WPRM2, t_on, t_off);
                    break;
                case 3:
                    Cmd(ABUS_CMD.WPRM3, t_on, t_off);
                    break;
                case 4:
                    Cmd(ABUS_CMD.WPRM4, t_on, t_off);
                    break;
                case 5:
                    Cmd(ABUS_CMD.WPRM5, t_on, t_off);
                    break;
                case 6:
                    Cmd(ABUS_CMD.WPRM6, t_on, t_off);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Last pair sent per LED index; ClearLedState forces the next LedSet for that index to be
        /// resent.
        /// </summary>
        Dictionary<int, LedState> m_led_state = new Dictionary<int, LedState>();

        public void ClearLedState(byte led)
        {
            if (m_led_state.ContainsKey(led))
            {
                m_led_state.Remove(led);
            }
        }

        [module.TestInvoke(Description = "Set LED state")]
        public void LedSet(byte led, byte p1, byte p2)
        {
            Log.Debug("LedSet " + led + " " + p1 + " " + p2);
            // A repeated identical pair returns early. If SetLed throws, the cache line is skipped
            // and a retry resends.
            if (m_led_state.ContainsKey(led))
            {
                LedState ls = m_led_state[(int)led];
                if (ls.TimeOn == p1 && ls.TimeOff == p2)
                {
                    return;
                }
            }
            SetLed(led, p1, p2);
            m_led_state[(int)led] = new LedState() { TimeOn = p1, TimeOff = p2 };
        }

        [module.TestInvoke(Description = "Power on WiFi")]
        virtual public void WiFiPowerUp()
        {
            // WiFi uses the literal signal 4 on every board, while scanner, system power and beep
            // look up their port by name.
            Cmd(ABUS_CMD.WSIGS, 4, 1);
        }

        [module.TestInvoke(Description = "Power down WiFi")]
        virtual public void WiFiPowerDown()
        {
            Cmd(ABUS_CMD.WSIGS, 4, 0);
        }

        [module.TestInvoke(Description = "Power up scanner")]
        virtual public void ScannerPowerUp()
        {
            Cmd(ABUS_CMD.WSIGS, Port("SCPWR"), 1);
        }

        [module.TestInvoke(Description = "Power down scanner")]
        virtual public void ScannerPowerDown()
        {
            Cmd(ABUS_CMD.WSIGS, Port("SCPWR"), 0);
        }

        [module.TestInvoke(Description = "Power down system")]
        virtual public void SystemPowerDown()
        {
            Cmd(ABUS_CMD.WSIGS, Port("SYPWR"), 0);
        }

        [module.TestInvoke(Description = "Beep")]
        virtual public void Beep()
        {
            Cmd(ABUS_CMD.WSIGS, Port("BEEP"), 1);
        }

        [module.TestInvoke(Description = "Power up all (scanner, wifi, SD etc)")]
        public void PowerUp()
        {
            // WiFi is powered before the scanner; PowerDown keeps the same order.
            WiFiPowerUp();
            ScannerPowerUp();
        }

        [module.TestInvoke(Description = "Power down all (scanner, wifi, SD etc)")]
        public void PowerDown()
        {
            WiFiPowerDown();
            ScannerPowerDown();
        }

        /// <summary>
        /// Read once when the module is built, defaulting to true, so Reset sends nothing unless
        /// configuration sets this key to false.
        /// </summary>
        bool resetDisable = lib.system.AppConfig.GetBool("norlania.hwlib.modulebb.BB23Module.ResetDisable", true);
        [module.TestInvoke(Description = "Reset (reboot) board")]
        public void Reset()
        {
            if (!resetDisable)
            {
                Cmd(ABUS_CMD.RESTR, 0, 0);
            }
        }

        /// <summary>
        /// Get configuration text string stored inside microprocessor
        /// </summary>
        /// <returns>Configuration text string. Empty if string not found.</returns>
        [module.TestInvoke("Retrieve configuration text string from the microprocessor memory")]
        public string GetSPCconfigurationString()
        {
            // Reads one byte per REE command starting at 0x80 and appends each nonzero answer as a
            // character, stopping at the first 0 or at 0x100. E.g. answers 0x41, 0x42, 0 give "AB"
            // after three commands. Not Ready makes the first answer 0, so the result is empty.
            string CfgStr = "";
            Int32 ret = 0;
            int i = CfgStringOffset;
            do
            {
                ret = Cmd(ABUS_CMD.REE, (byte)i, 0);
                if (ret > 0)
                {
                    CfgStr = CfgStr + (char)ret;
                    i++;
                }
            } while (i < CfgStringTop && ret > 0);
            return CfgStr;
        }

        [module.TestInvoke(Description = "Start Kontron after power up")]
        public void SetAutoStart(bool autoStart)
        {
            // The two EEW writes to 50 and 51 sit between EEB and EEF; the same 1 or 0 is then
            // sent as both parameters of WPRM9.
            Cmd(norlania.hwlib.bus.ABUS_CMD.EEB, 0, 0);
            Cmd(norlania.hwlib.bus.ABUS_CMD.EEW, (byte)50, (byte)(autoStart ? (byte)1 : (byte)0));
            Cmd(norlania.hwlib.bus.ABUS_CMD.EEW, (byte)51, (byte)(autoStart ? (byte)1 : (byte)0));
            Cmd(norlania.hwlib.bus.ABUS_CMD.EEF, 0, 0);
            Cmd(norlania.hwlib.bus.ABUS_CMD.WPRM9, (byte)(autoStart ? (byte)1 : (byte)0), (byte)(autoStart ? (byte)1 : (byte)0));
            return;
        }

        [module.TestInvoke(Description = "Get Kontron startup option")]
        public bool GetAutoStart()
        {
            // 0x32 and 0x33 are 50 and 51, the numbers SetAutoStart passes to EEW. Only the first
            // answer decides the result, and nonzero means true.
            byte a0k = Cmd(norlania.hwlib.bus.ABUS_CMD.RPRM, 0x32, 0);
            byte a1k = Cmd(norlania.hwlib.bus.ABUS_CMD.RPRM, 0x33, 0);
            return !(a0k == 0);
        }

        [module.TestInvoke(Description = "set board voltage")]
        public void SetVoltage(byte volt)
        {
            // Only the low 6 bits are sent, so 0 to 63; e.g. 70 sends 6.
            Cmd(ABUS_CMD.WPRM16, (byte)((volt) & 63), 0);
        }

        [module.TestInvoke(Description = "Number of 0.011s periods in one cycle of watchdog")]
        public void ActivityWatchDogSetCycle(Int16 cycle)
        {
            // The 16-bit count is split into low and high bytes; e.g. 300 (0x012C) sends P0 0x2C
            // and P1 0x01, and -1 sends 0xFF and 0xFF.
            Cmd(ABUS_CMD.WPRM27, (byte)(0xFF & cycle), (byte)((0xFF & (cycle >> 8))));
        }

        [module.TestInvoke(Description = "Enable activity watchdog")]
        public void ActivityWatchDogEnable(bool en)
        {
            Cmd(ABUS_CMD.WPRM26, (byte)(en ? 1 : 0), 0);
        }

        [module.TestInvoke(Description = "Number of cycles of watchdog before reset")]
        public void ActivityWatchDogSetCounter(byte counter)
        {
            // The counter is written as the value of the CPUOK signal; ActivityWatchDogDisable
            // writes 0 to the same port.
            Cmd(ABUS_CMD.WSIGS, Port("CPUOK"), counter);
        }

        public void ActivityWatchDogDisable()
        {
            Cmd(ABUS_CMD.WSIGS, Port("CPUOK"), 0);
        }

        /// <summary>
        /// Sends to the given address and prints "Cmd base" on each call; the methods here use the
        /// three-argument form instead.
        /// </summary>
        virtual protected byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
        {
            if (this.Ready)
            {
                Console.WriteLine("Cmd base");
                return this.ABus.Cmd(ADR, CMD, P0, P1);
            }
            return 0;
        }
        /// <summary>
        /// Sends to this module's m_adr. Not Ready prints a message and returns 0.
        /// </summary>
        virtual protected byte Cmd(ABUS_CMD CMD, byte P0, byte P1)
        {
            if (this.Ready)
            {
                return this.ABus.Cmd(m_adr, CMD, P0, P1);
            }
            Console.WriteLine("Not Ready");
            return 0;
        }

        /// <summary>
        /// Opening only reports readiness; the bus is attached by Create.
        /// </summary>
        public override bool Open()
        {
            return this.Ready;
        }

        public override void Close()
        {
            ABus = null;
        }

        protected const byte UBUS_CMD_ERROR = 0;
    };
}
