/*
 * Specializes the carrier module for address BG, with port names resolved from PNM_BG. The power
 * switch always reads false and Beep sends nothing. The four-argument Cmd rejects other addresses
 * and any signal read or write outside ports 27 and 28, logging and returning 0. The
 * three-argument Cmd, used by the inherited methods and by button reading, sends straight to BG
 * without those checks.
 */
using System;
using norlania.hwlib.bus;
using norlania.hwlib.busoverhid;

namespace norlania.hwlib.modulebb
{
    public class BG10HID : EmbCarrierModule
    {
        public BG10HID()
            : base()
        {
            m_adr = UBUS_A.BG;
        }

        public override Type PortEmumType
        {
            get { return typeof(PNM_BG); }
        }

        [module.TestInvoke(Description = "Get power switch state")]
        public override bool GetPowerSwitchState()
        {
            return false;
        }

        [module.TestInvoke(Description = "Beep")]
        public override void Beep()
        {
        }

        [module.TestInvoke(Description = "Get buttons states")]
        public override void GetButtonsState(out bool bpower, out bool bscan, out bool babort, out bool bpark)
        {
            // bpower and bpark stay false; only scan and abort are read.
            bpower = bscan = babort = bpark = false;
            {
                // Signals 37 and 38 are read through the unchecked three-argument Cmd; any nonzero
                // answer counts as pressed.
                int ret = Cmd(ABUS_CMD.RSIGS, (byte)(37), (byte)0);
                bscan = ret != 0;
                ret = Cmd(ABUS_CMD.RSIGS, (byte)(38), (byte)0);
                babort = ret != 0;
            }
        }

        protected override byte Cmd(UBUS_A ADR, ABUS_CMD CMD, byte P0, byte P1)
        {
            if (this.Ready)
            {
                if (ADR != m_adr)
                {
                    Log.Error("BG invalid adr");
                    return 0;
                }
                if (CMD == ABUS_CMD.WSIGS || CMD == ABUS_CMD.RSIGS)
                {
                    if (P0 != 27 && P0 != 28)
                    {
                        Log.Error("BG invalid port: "+P0.ToString());
                        return 0;
                    }
                }

                return ABus.Cmd(ADR, CMD, P0, P1);
            }
            return 0;

        }
        protected override byte Cmd(ABUS_CMD CMD, byte P0, byte P1)
        {
            if (this.Ready)
            {
                return ABus.Cmd(m_adr, CMD, P0, P1);
            }
            // Not Ready prints a message and returns 0, which callers read as not pressed.
            Console.WriteLine("Not Ready");
            return 0;
        }

    }
}
