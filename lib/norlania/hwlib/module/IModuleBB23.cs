/*
 * Declares a control board interface on top of IModule. It covers button and switch states, LEDs,
 * WiFi, scanner and system power, a beep, a reboot, a stored configuration string, an autostart
 * flag and an activity watchdog. Most members carry a TestInvoke attribute, which gives either a
 * positional description or a Description property.
 */
namespace norlania.hwlib.module {
    public interface IModuleBB23 : IModule {

        #region Buttons

        /// <summary>
        /// Returns all four button states in one call through out parameters. The per-switch
        /// getters below read them one at a time, and only scan, abort and park have setters.
        /// </summary>
        [TestInvoke(Description = "Get buttons states")]
        void GetButtonsState(out bool bpower, out bool bscan, out bool babort, out bool bpark);
        
        [TestInvoke(Description = "Get power switch state")]
        bool GetPowerSwitchState();

        [TestInvoke(Description = "Get scan switch state")]
        bool GetScanSwitchState();
        [TestInvoke(Description = "Set scan switch state")]
        void SetScanSwitchState(bool state);

        [TestInvoke(Description = "Get abort switch state")]
        bool GetAbortSwitchState();
        [TestInvoke(Description = "Set abort switch state")]
        void SetAbortSwitchState(bool state);

        [TestInvoke(Description = "Get park switch state")]
        bool GetParkSwitchState();
        [TestInvoke(Description = "Set park switch state")]
        void SetParkSwitchState(bool state);
        #endregion

        #region Leds

        /// <summary>
        /// ClearLedState, SetAutoStart and GetAutoStart carry no TestInvoke attribute, unlike their
        /// neighbours.
        /// </summary>
        void ClearLedState(byte led);
        [TestInvoke("Set LED state")]
        void LedSet(byte led, byte p1, byte p2);

        #endregion

        [TestInvoke("Power on WiFi")]
        void WiFiPowerUp();

        [TestInvoke("Power down WiFi")]
        void WiFiPowerDown();

        [TestInvoke("Power up scanner")]
        void ScannerPowerUp();

        [TestInvoke("Power down scanner")]
        void ScannerPowerDown();

        [TestInvoke(Description = "Power down system")]
        void SystemPowerDown();

        [TestInvoke(Description = "Beep")]
        void Beep();

        /// <summary>
        /// This Reset is separate from IModule.RST, so an implementer supplies both.
        /// </summary>
        [TestInvoke("Reset (reboot) board")]
        void Reset();

        #region MP configuration storage

        [TestInvoke("Retrieve configuration text string from the microprocessor memory")]
        string GetSPCconfigurationString();

        #endregion MP configuration storage

        void SetAutoStart(bool autoStart);

        bool GetAutoStart();


        /// <summary>
        /// Per the attribute descriptions, one watchdog cycle lasts cycle times 0.011 s, and a
        /// reset follows after counter cycles. For example, cycle 100 gives 1.1 s, and counter 5
        /// then gives 5.5 s before reset.
        /// </summary>
        [TestInvoke(Description = "Number of 0.011s periods in one cycle of watchdog")]
        void ActivityWatchDogSetCycle(short cycle);

        [TestInvoke(Description = "Enable activity watchdog")]
        void ActivityWatchDogEnable(bool en);

        [TestInvoke(Description = "Number of cycles of watchdog before reset")]
        void ActivityWatchDogSetCounter(byte counter);

    }
}
