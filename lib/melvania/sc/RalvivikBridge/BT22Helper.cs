/*
 * Drives a BT22 USB I/O module through timed port switching. The module is created and initialised
 * lazily, once, in a static field that all the public methods share. SwitchUSB sets channels 0 and
 * 1 from signed durations. CShot and CWakeUp pulse ports 4 and 5. OldShot plays the same pulse
 * pattern as CShot on the DBGT0 debug registers of the communication module's parent board.
 */
using System;
using norlania.hwlib;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;


namespace melvania.sc.RalvivikBridge
{
    public class BT22Helper
    {

        static private norlania.hwlib.modulebb.BT22Module hidBT22;

        /// <summary>
        /// Creates and initialises the shared module on first use only, so every public method that
        /// touches hidBT22 calls this first.
        /// </summary>
        private static void CheckBT22()
        {
            if (hidBT22 == null)
            {
                hidBT22 = new norlania.hwlib.modulebb.BT22Module();
                hidBT22.Init();
            }

        }

        /// <summary>
        /// Applies time1 to channel 0 and then time2 to channel 1, so the two sleeps add up; for
        /// example SwitchUSB(-300, 500) turns channel 0 off, waits 300 ms, turns channel 1 on, then
        /// waits 500 ms.
        /// </summary>
        public static void SwitchUSB(Int32 time1, Int32 time2)
        {
            CheckBT22();
            Switch(time1,0);
            Switch(time2,1);
        }

        /// <summary>
        /// The sign of time picks the state: positive switches the channel on and negative switches
        /// it off, with the magnitude used as the wait in milliseconds; zero leaves the channel
        /// untouched, and a magnitude of 1 switches without waiting.
        /// </summary>
        private static void Switch(Int32 time, Byte ch)
        {
            if (time != 0)
            {
                if (time > 0)
                {
                    hidBT22.SetPortState(ch, 1);
                }
                else
                {
                    hidBT22.SetPortState(ch, 0);
                    time = -time;
                }
                if (time > 1)
                {
                    System.Threading.Thread.Sleep(time);
                }
            }
        }
        /// <summary>
        /// Holds port 4 high throughout. With _wake set, it only holds port 4 for 1 s; otherwise it
        /// pulses port 5 for 500 ms inside that window before releasing port 4.
        /// </summary>
        public static void CShot(Boolean _wake)
        {
            CheckBT22();

            hidBT22.SetPortState(4, 1);
            if (_wake)
            {
                System.Threading.Thread.Sleep(1000);
            }
            else
            { 
                hidBT22.SetPortState(5,1);
                System.Threading.Thread.Sleep(500);
                hidBT22.SetPortState(5, 0);
            }
            hidBT22.SetPortState(4, 0);

        }

        public static void CWakeUp()
        {
            CheckBT22();
            hidBT22.SetPortState(4, 1);
            System.Threading.Thread.Sleep(2000);
            hidBT22.SetPortState(4, 0);
        }

        public static void OldShot(Boolean _wake)
        {
            // The cast chain expects the communication module to be an FBCommunicationModule whose
            // parent is an IMCBspModule.
            IMCBspModule module = (melvania.sc.ScanLib.ModuleManager.Instance.GetCommunicationModule() as FBCommunicationModule).parent as IMCBspModule;
            module.Registers.DBGT0.SW0.ForcedValue = 1;
            if (_wake)
            {
                System.Threading.Thread.Sleep(1000);
            }
            else
            { 
                module.Registers.DBGT0.SW1.ForcedValue = 1;
                System.Threading.Thread.Sleep(500);
                module.Registers.DBGT0.SW1.ForcedValue = 0;
            }
            module.Registers.DBGT0.SW0.ForcedValue = 0;

        }

    }
}
