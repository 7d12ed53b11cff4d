/*
 * Drives two boards over the inherited ABus. BB22Module reads three buttons as a bitmask, sets
 * blink timings for LEDs 0 to 6 and switches power signals at address BB. BT22Module builds its
 * own HID bus and switches numbered ports at address BT. In both classes every command passes
 * through a private Cmd that returns 0 without sending when the module is not Ready. Close drops
 * the bus, so later commands return 0.
 */
using System.IO.Ports;
using System.Collections.Generic;
using norlania.hwlib.bus;
using norlania.hwlib.busoverhid;

namespace norlania.hwlib.modulebb
{
    public class BB22Module : module.ModuleABUSOne, IModuleBB22, module.IModule
    {
        private const byte UBUS_CMD_ERROR = 0;

        [module.TestInvoke(Description = "Get buttons state")]
        public bool GetBtnState(ref bool B1, ref bool B2, ref bool B3)
        {
            // The answer's low three bits are the buttons; e.g. 0x05 gives B1 true, B2 false, B3
            // true. When not Ready, Cmd returns 0, so all read false while the method still
            // returns true.
            int ret = Cmd(UBUS_A.BB, ABUS_CMD.RSIGS, (byte)PNM_BB22.SW_BTNS, 0);
            B1 = ((ret & 0x01) != 0);
            B2 = ((ret & 0x02) != 0);
            B3 = ((ret & 0x04) != 0);

            Log.Debug("GetBtnState " + B1 + " " + B2 + " " + B3);
            return true;
        }
        [module.TestInvoke(Description = "Set buttons state")]
        public bool SetBtnState(bool B1, bool B2, bool B3)
        {
            // Packs the flags in the layout GetBtnState reads; e.g. B1 and B3 set gives 0x05,
            // written to signal 7.
            byte ret = 0;
            ret |= (byte)(B1 ? 0x01 : 0x00);
            ret |= (byte)(B2 ? 0x02 : 0x00);
            ret |= (byte)(B3 ? 0x04 : 0x00);
            Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 7, ret);
            Log.Debug("SetBtnState " + B1 + " " + B2 + " " + B3);
            return true;
        }

        /// <summary>
        /// LED index 0 to 6 selects command WPRM0 to WPRM6, with the on and off times as its two
        /// parameters; any other index sends nothing and returns false.
        /// </summary>
        private bool SetLed(byte N, byte t_on, byte t_off)
        {
            switch (N)
            {
                case 0:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM0, t_on, t_off);
                    break;
                case 1:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM1, t_on, t_off);
                    break;
                case 2:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM2, t_on, t_off);
                    break;
                case 3:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM3, t_on, t_off);
                    break;
                case 4:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM4, t_on, t_off);
                    break;
                case 5:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM5, t_on, t_off);
                    break;
                case 6:
                    Cmd(UBUS_A.BB, ABUS_CMD.WPRM6, t_on, t_off);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Last timing sent per LED index. LedSet consults it to skip repeats, and ClearLedState
        /// removes an entry so the next LedSet for that index is sent again.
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
            // A repeat of the cached pair returns without a bus command; e.g. LedSet(3, 50, 50)
            // twice sends once.
            if (m_led_state.ContainsKey(led))
            {
                LedState ls = m_led_state[led];
                if (ls.TimeOn == p1 && ls.TimeOff == p2)
                {
                    return;
                }                
            }
            // If Cmd throws here, the cache line below is skipped and keeps the old pair, so the
            // same call can be retried.
            SetLed(led, p1, p2);
            m_led_state[led] = new LedState() { TimeOn = p1, TimeOff = p2 };            
        }

        [module.TestInvoke(Description = "Set LED SOFTWARE (0) to mean: software is started")]
        public void LedSoftIsOn(bool on)
        {
            if (on)
            {
                // The LED helpers below choose between the pairs (1,0), (50,50) and (0,0). Several
                // share an index (3 and 5), so switching between them only sends when the pair for
                // that index actually changes.
                LedSet(0, 1, 0);
            }
            else
            {
                LedSet(0, 50, 50);
            }
        }

        [module.TestInvoke(Description = "Led SOFTWARE (0) off")]
        public void LedSoftOff()
        {
            LedSet(0, 0, 0);
        }

        [module.TestInvoke(Description = "Set LED SCANNER (3) to mean scanner connected")]
        public void LedConnectionOn(bool on)
        {
            if (on)
            {
                LedSet(3, 50, 50);
            }
            else
            {
                LedSet(3, 0, 0);
            }
        }

        [module.TestInvoke(Description = "Set LED SCANNER (3) to mean: scanner is ready")]
        public void LedScannerOn(bool on)
        {
            if (on)
            {
                LedSet(3, 1, 0);
            }
            else
            {
                LedSet(3, 50, 50);
            }
        }

        [module.TestInvoke(Description = "Set LED SCANNING (5) to mean: scan is in progress")]
        public void LedScanning(bool on)
        {
            if (on)
            {
                LedSet(5, 50, 50);
            }
            else
            {
                LedSet(5, 0, 0);
            }
        }

        [module.TestInvoke(Description = "Set LED SCANNING (5) to mean: scan is possible")]
        public void LedScanningEnabled(bool on)
        {
            if (on)
            {
                LedSet(5, 1, 0);
            }
            else
            {
                LedSet(5, 50, 50);
            }
        }        

        [module.TestInvoke(Description = "Set LED PROCESSIING (5) to mean: process is in progress")]
        public void LedProcessing(bool on)
        {
            if (on)
            {                
                LedSet(5, 50, 50);
            }
            else
            {
                LedSet(5, 0, 0);
            }
        }

        [module.TestInvoke(Description = "Led ERROR (4) is on")]
        public void LedErrorEnabled(bool on)
        {
            if (on)
            {                
                LedSet(4, 1, 0);
            }
            else
            {
                LedSet(4, 0, 0);
            }
        }

        [module.TestInvoke(Description = "Led BUTTON SCAN(2) pressed is ON")]
        public void LedBtnScanning(bool on)
        {
            if (on)
            {
                LedSet(2, 1, 0);
            }
            else
            {
                LedSet(2, 0, 0);
            }
        }

        [module.TestInvoke(Description = "Led Button PARK is on")]
        public void LedBtnParking(bool on)
        {
            if (on)
            {
                LedSet(1, 1, 0);
            }
            else
            {
                LedSet(1, 0, 0);
            }
        }        

        [module.TestInvoke(Description = "Power on WiFi")]
        public void WiFiPowerUp()
        {
            // WiFi power is signal 4 written with 1 or 0.
            Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 4, 1);
        }

        [module.TestInvoke(Description = "Power down WiFi")]
        public void WiFiPowerDown()
        {
            Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 4, 0);
        }

        [module.TestInvoke(Description = "Power up scanner")]
        public void ScannerPowerUp()
        {
            // Scanner power is signal 3 written with 1 or 0.
            Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 3, 1);
        }

        [module.TestInvoke(Description = "Power down scanner")]
        public void ScannerPowerDown()
        {
            Cmd(UBUS_A.BB, ABUS_CMD.WSIGS, 3, 0);
        }

        [module.TestInvoke(Description = "Reset (reboot) board")]
        public void Reset()
        {
            // RESTR is sent to address BB with both parameters zero.
            Cmd(UBUS_A.BB, ABUS_CMD.RESTR, 0, 0);
        }

 
        /// <summary>
        /// Returns 0 and sends nothing when not Ready, otherwise the bus answer.
        /// </summary>
        private byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
        {
            if (this.Ready)
            {
                return this.ABus.Cmd(ADR, CMD, P0, P1);
            }
            return 0;
        }

        /// <summary>
        /// Opening only reports readiness; the bus must already be attached.
        /// </summary>
        public override bool Open()
        {
            return this.Ready;
        }

        public override void Close()
        {
            ABus = null;
        }
    }

    public class BT22Module : module.ModuleABUSOne, melvania.lib.Interfaces.ICameraSwitch
    {
        private const byte UBUS_CMD_ERROR = 0;

        public bool Init()
        {
            // Each call builds a new bus for vendor id 8893 and PID_BT and replaces ABus. The
            // search result is not checked, and readiness decides the return value.
            UBusOverHid bbus = new UBusOverHid();
            bbus.Init(8893, lib.system.HID_PIDS.PID_BT);
            ABus = (bbus);
            return this.Ready;
        }

        /// <summary>
        /// In emulation mode this reports true, even with no bus. Any exception from the check
        /// yields false.
        /// </summary>
        public override bool Ready
        {
            get
            {
                try
                {                    
                    if (melvania.lib.HWEnv.HWDebugging.EmulationMode == true)
                    {
                        return true;
                    }
                    else
                    {
                        return base.Ready;
                    }
                    
                }
                catch
                {
                    return false;
                }
            }
        }

         [module.TestInvoke(Description = "Set port state")]
         public void SetPortState(byte _port, byte _on)
        {
            // Writes _on to the numbered port at address BT; the log treats only 0x01 as on.
            Cmd(UBUS_A.BT, ABUS_CMD.WSIGS, _port, _on);
            Log.Debug("SetPortState " + _port + " " + (_on == 0x01));
        }
                
         [module.TestInvoke(Description = "Get port state")]
        public bool GetPortState(byte _port)
        {
            // Only an answer of exactly 0x01 counts as on. Not Ready also reads as 0, so false.
            bool ret = (Cmd(UBUS_A.BT, ABUS_CMD.RSIGS, _port, 0) == 0x01);
            Log.Debug("GetPortState " + _port + " " + ret);
            return ret;
        }

        [module.TestInvoke(Description = "Reset (reboot) board")]
        public void Reset()
        {
            Cmd(UBUS_A.BT, ABUS_CMD.RESTR, 0, 0);
        }

        private byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
        {
            if (this.Ready)
            {
                return this.ABus.Cmd(ADR, CMD, P0, P1);
            }
            return 0;
        }

        public override bool Open()
        {
            return this.Ready;
        }

        public override void Close()
        {
            ABus = null;
        }

        /// <summary>
        /// Presence is the same test as Ready, including the emulation-mode true.
        /// </summary>
        public bool CheckHardwarePresense()
        {
            return this.Ready;
        }

        public void InitializeHardware()
        {
            this.Init();
        }

        /// <summary>
        /// Shorthands that write 0 or 1 to the port.
        /// </summary>
        public void SetPortStateOff(byte _port)
        {
            SetPortState(_port, 0);
        }
        
        public void SetPortStateOn(byte _port)
        {
            SetPortState(_port, 1);
        }
    }
}
