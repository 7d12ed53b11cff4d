/*
 * Specializes the carrier module for address BY, with ports from PNM_BY. Power, scan and abort
 * buttons come from signals ESW0, ESW1 and ESW2. Park always reads false, and setting it does
 * nothing.
 */
using System;
using norlania.hwlib.bus;
using norlania.hwlib.busoverhid;

namespace norlania.hwlib.modulebb
{
    public class BY76HIDModule : EmbCarrierModule
    {
        public BY76HIDModule() : base()
        {
            m_adr = UBUS_A.BY;
        }

        public override Type PortEmumType
        {
            get { return typeof(PNM_BY); }
        }
        [module.TestInvoke(Description = "Get buttons states")]
        public override void GetButtonsState(out bool bpower, out bool bscan, out bool babort, out bool bpark)
        {
            // Three separate reads, each nonzero meaning pressed. When not Ready all read 0. The
            // result is logged at error level on every call.
            int ret = Cmd(ABUS_CMD.RSIGS, (byte)(PNM_BY.ESW0), (byte)0);
            bpower = ret != 0;
            ret = Cmd(ABUS_CMD.RSIGS, (byte)(PNM_BY.ESW1), (byte)0);
            bscan = ret != 0;
            ret = Cmd(ABUS_CMD.RSIGS, (byte)(PNM_BY.ESW2), (byte)0);
            babort = ret != 0;
            bpark = false;           

            Log.Error("BY GetButtonsState " + bpower + " " + bscan + " " + babort + " " + bpark);
        }

        [module.TestInvoke(Description = "Get park switch state")]
        public override bool GetParkSwitchState()
        {
            return false;
        }
        [module.TestInvoke(Description = "Set park switch state")]
        public override void SetParkSwitchState(bool state)
        {
        }
    }
}
