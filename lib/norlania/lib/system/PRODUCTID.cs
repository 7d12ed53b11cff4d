/*
 * Holds the VID and PID_SCANNER constants and maps HID product IDs to bus addresses.
 */
using norlania.hwlib.bus;

namespace norlania.lib.system
{
    static public class PRODUCTID
    {
        public const short VID = 0x22BD;
        public const short PID_SCANNER = 0x1001;

        /// <summary>
        /// Sets hid_addr and returns true for PID_BE, PID_BC, PID_BY and PID_BB; any other PID,
        /// such as PID_BG, returns false and leaves hid_addr as the caller passed it.
        /// </summary>
        static public bool PidToAddress(HID_PIDS _pid, ref UBUS_A hid_addr)
        {
            switch (_pid)
            {
                case HID_PIDS.PID_BE:
                    hid_addr = UBUS_A.BE;
                    break;
                case HID_PIDS.PID_BC:
                    hid_addr = UBUS_A.BC;
                    break;
                case HID_PIDS.PID_BY:
                    hid_addr = UBUS_A.BY;
                    break;
                case HID_PIDS.PID_BB:
                    hid_addr = UBUS_A.BB;
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
