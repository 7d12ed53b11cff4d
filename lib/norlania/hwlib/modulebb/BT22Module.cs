/*
 * Drives a BT board over HID and exposes it as a camera switch whose numbered ports are turned on
 * or off. Init creates a UBusOverHid, looks the device up by a fixed vendor id and the BT product
 * id, and installs it as ABus. Ready is true in emulation mode even without hardware, and false if
 * the check throws. Every command goes to the BT address and returns 0 without sending when not
 * ready. Close drops the bus, so Init must run again before further use.
 */
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using norlania.hwlib.bus;
using norlania.hwlib.busoverhid;
using norlania.hwlib.module;
using norlania.lib.system;

namespace norlania.hwlib.modulebb
{
	//***************************************
	//***************************************
	//***************************************
    public class BT22Module : ModuleABUSOne, ICameraSwitch
    {
        private const byte UBUS_CMD_ERROR = 0x00;

        public bool Init()
        {
            UBusOverHid h = new UBusOverHid();
            // The lookup result is ignored here; Init reports success through Ready instead.
            h.Init(0x22AD, HID_PIDS.PID_BT);
            ABus = h;
            return Ready;
        }

        public override bool Ready
        {
            get
            {
                try
                {
                    // The emulation flag is checked before the base readiness, and an exception
                    // from either makes the module report not ready.
                    bool emu = HWDebugging.EmulationMode;
                    return emu || base.Ready;
                }
                catch
                {
                    return false;
                }
            }
        }

        [TestInvoke(Description = "Set port state")]
        public void SetPortState(byte _port, byte _on)
        {
            Cmd(UBUS_A.BT, ABUS_CMD.WSIGS, _port, _on);
            Log.Debug("SetPortState " + _port + " " + (_on == 0x01));
        }

        //+++
        [TestInvoke(Description = "Get port state")]
        public bool GetPortState(byte _port)
        {
            // Only a reply of exactly 1 counts as on; 0, which is also the not-ready result, and
            // any other value read as off.
            bool b = Cmd(UBUS_A.BT, ABUS_CMD.RSIGS, _port, 0) == 0x01;
            Log.Debug("GetPortState " + _port + " " + b);
            return b;
        }

        //***************************************
        [TestInvoke(Description = "Reset (reboot) board")]
        public void Reset()
        {
            // Goes through the same ready check as other commands, so when not ready nothing is
            // sent.
            Cmd(UBUS_A.BT, ABUS_CMD.RESTR, 0, 0);
        }


        //+++++++++++++++++++
        private byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
        {
            if (Ready)
                return ABus.Cmd(ADR, CMD, P0, P1);
            return UBUS_CMD_ERROR;
        }

        //***************************************
        public override bool Open()
        {
            return Ready;
        }

        public override void Close()
        {
            ABus = null;
        }


        public bool CheckHardwarePresense()
        {
            return Ready;
        }

        public void InitializeHardware()
        {
            Init();
        }

        public void SetPortStateOff(byte _port)
        {
            SetPortState(_port, 0);
        }

        public void SetPortStateOn(byte _port)
        {
            SetPortState(_port, 1);
        }

    }//class BT22Module;
}//namespace norlania.hwlib.modulebb
