/*
 * Gives the BB board's carrier module its bus address and port enum, and maps front-panel button
 * and park switch requests onto signal read and write commands.
 */
using norlania.hwlib.bus;
using norlania.hwlib.module;

namespace norlania.hwlib.modulebb
{
    public class BB23Module : EmbCarrierModule
    {
        public BB23Module()
        {
            m_adr = UBUS_A.BB;
        }

        public override System.Type PortEmumType
        {
            get { return typeof(PNM_BB); }
        }

        [TestInvoke(Description = "Get buttons states")]
        public override void GetButtonsState(out bool bpower, out bool bscan, out bool babort, out bool bpark)
        {
            // The reply is a bit mask: bit 0 power, bit 1 scan, bit 2 abort, bit 3 park. Example:
            // ret = 5 sets bpower and babort only.
            int ret = Cmd(ABUS_CMD.RSIGS, (byte)PNM_BB.BUTTONS, 0);
            bpower = ((ret & 1) != 0);
            bscan = ((ret & 2) != 0);
            babort = ((ret & 4) != 0);
            bpark = ((ret & 8) != 0);
            Log.Error("BB GetButtonsState " + bpower + " " + bscan + " " + babort + " " + bpark);
        }

        [TestInvoke(Description = "Get park switch state")]
        public override bool GetParkSwitchState()
        {
            // Any nonzero reply counts as on; SetParkSwitchState writes the same signal number
            // with 1 or 0.
            int ret = Cmd(ABUS_CMD.RSIGS, (byte)29, 0);
            return (ret != 0);
        }

        [TestInvoke(Description = "Set park switch state")]
        public override void SetParkSwitchState(bool state)
        {
            Cmd(ABUS_CMD.WSIGS, (byte)29, (byte)(state ? 1 : 0));
        }
    }
}
