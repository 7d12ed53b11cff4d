/*
 * Drives the BG board over its own HID bus. Init opens a bus for PID_BG and stores it as ABus, and
 * every command then goes through the private Cmd, which sends nothing and returns 0 while the
 * module is not Ready. Port writes serve both the test surface and the camera switch interface,
 * and the two LEDs are set through parameter commands.
 */
using norlania.hwlib.module;
using norlania.hwlib.bus;
using melvania.lib.Interfaces;

namespace norlania.hwlib.modulebb
{
    public class BG10Module : ModuleABUSOne , ICameraSwitch
    {
        private const byte UBUS_CMD_ERROR = 0;

        public BG10Module()
        {
        }

        /// <summary>
        /// Each call builds a new bus object and replaces ABus, so CheckHardwarePresense and
        /// InitializeHardware reopen the device every time. The result of abus.Init is not checked;
        /// Ready on the new bus is returned instead.
        /// </summary>
        public bool Init()
        {
            busoverhid.UBusOverHid abus = new busoverhid.UBusOverHid();
            abus.Init(8893, lib.system.HID_PIDS.PID_BG);
            ABus = abus;
            return abus.Ready;
        }

        [TestInvoke(Description = "Set port state")]
        public void SetPortState(byte _port, byte _on)
        {
            Cmd(UBUS_A.BG, ABUS_CMD.WSIGS, _port, _on);
            Log.Debug("SetPortState " + _port + " " + (_on == 1));
        }

        [TestInvoke(Description = "Turn Camera On/Off")]
        public void CameraOn(byte n, bool on)
        {
            // Only cameras 0 and 1 are accepted; they map to ports 40 and 41.
            if (n < 0 || n > 1)
            {
                throw new ExceptionUBus("wrong port parameter");
            }
            SetPortState ((byte)(40 + n), (on) ? (byte)1 : (byte)0);
        }

        [TestInvoke(Description = "Get port state")]
        public bool GetPortState(byte _port)
        {
            // True only for a reply of exactly 1; the 0 returned while not Ready reads as off.
            bool ret = (Cmd(UBUS_A.BG, ABUS_CMD.RSIGS, _port, 0) == 1);
            Log.Debug("GetPortState " + _port + " " + ret);
            return ret;
        }

        [TestInvoke(Description = "Reset (reboot) board")]
        public void Reset()
        {
            Cmd(UBUS_A.BG, ABUS_CMD.RESTR, 0, 0);
        }

        /// <summary>
        /// 0 doubles as the error value, so a real reply of 0 cannot be told apart from a module
        /// that is not Ready.
        /// </summary>
        private byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
        {
            if (Ready)
            {
                return ABus.Cmd(ADR, CMD, P0, P1);
            }
            return UBUS_CMD_ERROR;
        }

        /// <summary>
        /// LEDs 1 and 2 use WPRM1 and WPRM2 with the on and off times as the two parameters; any
        /// other number returns false without sending a command.
        /// </summary>
        public bool SetLed(byte N, byte t_on, byte t_off)
        {
            switch (N)
            {
                case 1:
                    return Cmd(UBUS_A.BG, ABUS_CMD.WPRM1, t_on, t_off) != UBUS_CMD_ERROR;

                case 2:
                    return Cmd(UBUS_A.BG, ABUS_CMD.WPRM2, t_on, t_off) != UBUS_CMD_ERROR;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Opens nothing itself; Init must already have run for this to return true.
        /// </summary>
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
            Init();
            return Ready;
        }
        public void InitializeHardware()
        {
            Init();
        }

        #region ICameraSwitch members

        public void SetPortStateOff(byte _port)
        {
            SetPortState(_port, 0);
        }

        public void SetPortStateOn(byte _port)
        {
            SetPortState(_port, 1);
        }
        #endregion
    }
}
