/*
 * Runs a scanner's hardware front panel: a background thread polls the model's state every three
 * seconds, turns switch changes into model commands and mirrors the state onto LEDs and switch
 * positions. SPCViewPanel holds the shared loop and LED policy with empty LED setters; the BB23,
 * BG10 and BB25Simple subclasses map those setters to LED numbers on their boards, and BG10 also
 * replaces the policy. StartView must come first to set the model and LED/button module and start
 * the thread. A power-off or SwithcAllLedsOff sets stopLoop to end it, and the same loop can
 * periodically log board temperatures and SD card messages.
 */
using System;
using System.IO;
using System.Threading;
using norlania.lib.system;
using norlania.hwlib.bus;
using norlania.hwlib.modulebb;
using norlania.hwlib.busoverhid;
using norlania.valsato.ispc;

namespace norlania.valsato.hwpanel
{
    public class SPCViewPanel
    {
        /// <summary>
        /// Counts loop passes between temperature checks; the cycle is traced in
        /// backgroundCommandLoop.
        /// </summary>
        private int freqCnt;
        public int TempFreq { get; set; }
        public bool LogTemp { get; set; }
        /// <summary>
        /// Created only by InitTempChecker; LogTemp must not be turned on before that, since the
        /// loop calls Check on it.
        /// </summary>
        private HidTemp hidTemp;

        public void InitTempChecker(TextWriter tw, int freq, bool log)
        {
            tw.WriteLine(String.Format("TempChecker: Freq={0} Log={1}", freq, log));
            // The one-argument HidTemp constructor probes and opens its own bus, separate from
            // LedsButtons.
            hidTemp = new HidTemp(tw);
            TempFreq = freq;
            LogTemp = log;
        }

        private int sdCnt;
        public bool LogSD { get; set; }
        public int SDFreq { get; set; }
        /// <summary>
        /// Both start as TextWriter.Null, so LogError and LogInfo write nowhere until StartView or
        /// a caller replaces them.
        /// </summary>
        public TextWriter logErr = TextWriter.Null;
        public TextWriter logInfo = TextWriter.Null;

        public SPCViewPanel()
        {
            TempFreq = 1;
            LogTemp = false;
            freqCnt = 0;

            SDFreq = 1;
            LogSD = false;
            sdCnt = 0;
        }

        public void InitErrorChecker(TextWriter tw, int freq, bool log)
        {
            tw.WriteLine(String.Format("ErrorChecker: Freq={0} Log={1}", freq, log));
            SDFreq = freq;
            LogSD = log;
        }


        /// <summary>
        /// Set by StartView; the subclass LED setters check it for null, but CheckButtons and
        /// SetBeep use it directly.
        /// </summary>
        public IModuleBBLedsButtons LedsButtons { get; set; }
        public ISPCModel Model { get; set; }
        public ISPCMaint Maint { get; set; }

        /// <summary>
        /// Last known switch positions. Scan, abort and park are rewritten from the model state by
        /// UpdateButtons, while power keeps the last physical reading, so a power-off is seen as
        /// its change from true to false.
        /// </summary>
        protected bool sPowerSaved;
        protected bool sScanSaved;
        protected bool sAbortSaved;
        protected bool sParkSaved;
        /// <summary>
        /// State last drawn on LEDs and switches; the loop redraws only when currentState differs
        /// from it.
        /// </summary>
        private SPCState saveState;
        private SPCState currentState;
        /// <summary>
        /// Tested at the top of every loop pass; once set, the loop ends after its current sleep.
        /// </summary>
        private bool stopLoop;

        #region Scanner State

        protected void LogError(string str) {
            if (logErr != null)
                logErr.WriteLine(str);
        }
        protected void LogInfo(string str)
        {
            if (logInfo != null)
                logInfo.WriteLine(str);
        }

        /// <summary>
        /// Without a model the panel shows NoScannerConnected.
        /// </summary>
        protected SPCState ScannerState
        {
            get
            {
                if (Model != null)
                {
                    return Model.GetState();
                }
                else
                    return SPCState.NoScannerConnected;
            }
        }

        #endregion Scanner State

        #region Leds Control
        protected virtual void SetBeep(byte on, byte off)
        {
            LedsButtons.Beep();
        }
        protected virtual void SetLedPower(byte on, byte off)
        {
        }

        protected virtual void SetLedScan(byte on, byte off)
        {
        }

        protected virtual void SetLedAbort(byte on, byte off)
        {
        }

        protected virtual void SetLedPark(byte on, byte off)
        {
        }

        protected virtual void SetLed2Blue(byte on, byte off)
        {
        }
        protected virtual void SetLed2Red(byte on, byte off)
        {
        }
        protected virtual void SetLed2Green(byte on, byte off)
        {
        }
        protected virtual void SetLedMedia(byte on, byte off)
        {
        }

        /// <summary>
        /// Chooses a pattern for each LED from flag tests and passes it to setters the subclass
        /// fills in. Scan blinks 100/100 while scanning, 40/40 while only processing, and is off
        /// otherwise. Green is steady with an active thread and 50/50 when that thread is aborting;
        /// without a thread it is 100/100 for scanning, parking or processing and off otherwise.
        /// </summary>
        public virtual void UpdateLeds(SPCState _state)
        {
            SetLedPower(1, 0);
            {
                if ((_state & SPCState.NoMediaError) != 0)
                    SetLedMedia(100, 100);
                else
                    SetLedMedia(1, 0);
            }

            if ((_state & SPCState.Connected) != 0)
            {
                if ((_state & SPCState.HardwareInitialized) != 0)
                    SetLed2Blue(1, 0);
                else
                    SetLed2Blue(100, 100);

            }

            if ((_state & SPCState.Scanning) != 0)
            {
                SetLedScan(100, 100);
            }
            else
                if ((_state & SPCState.Processing) != 0)
                {
                    SetLedScan(40, 40);
                }
                else
                {
                    SetLedScan(0, 0);
                }

            if ((_state & SPCState.Parking) != 0)  
            {
                SetLedPark(100, 100);
            }
            else
            {
                SetLedPark(0, 0);
            }

            if ((_state & SPCState.ThreadActive) != 0)
            {
                if ((_state & SPCState.Aborting) != 0)
                {
                    SetLed2Green(50, 50);
                }
                else
                {
                    SetLed2Green(1, 0);
                }
            }
            else
            {
                if ((_state & SPCState.Scanning) != 0 ||
                        (_state & SPCState.Parking) != 0 ||
                        (_state & SPCState.Processing) != 0
                    )
                {
                    SetLed2Green(100, 100);
                }
                else
                {
                    SetLed2Green(0, 0);
                }
            }

            // Red has priority fatal, then error, then missing ZENDENIX file.
            if ((_state & SPCState.HardwareFatal) != 0)
                SetLed2Red(1, 0);
            else
                if ((_state & SPCState.HardwareError) != 0)
                    SetLed2Red(50, 50);
                else
                    if ((_state & SPCState.NoZENDENIXFileError) != 0)
                        SetLed2Red(10, 10);
                    else
                        SetLed2Red(0, 0);

            // A state with no flags at all overrides the red pattern chosen above with 100/100.
            if (_state == 0)
            {
                SetLed2Red(100, 100);
            }
        }

        #endregion

        /// <summary>
        /// Blocks the caller for 100 ms with green lit, then turns green off; the next UpdateLeds
        /// restores green.
        /// </summary>
        protected void OneTimeBeep()
        {
            SetBeep(1, 0);
            SetLed2Green(1, 0);
            Thread.Sleep(100);
            SetLed2Green(0, 0);
        }

        #region Buttons Control

        /// <summary>
        /// Acts only when a switch reading differs from its saved value, so an unchanged panel
        /// costs four switch reads and one button read per pass. At most one of the park-and-abort,
        /// scan, abort and park branches runs, tested in that order; power is checked on its own
        /// afterwards and also sets stopLoop.
        /// </summary>
        protected virtual void CheckButtons(SPCState _state)
        {
            try
            {
                // When not Ready the whole check is skipped, but the loop still redraws LEDs on
                // state changes.
                if (!LedsButtons.Ready)
                {
                    Console.WriteLine("not ready");
                    return;
                }

                bool bPower = LedsButtons.GetPowerSwitchState();
                bool bScan = LedsButtons.GetScanSwitchState();
                bool bAbort = LedsButtons.GetAbortSwitchState();
                bool bPark = LedsButtons.GetParkSwitchState();

                bool btnPower, btnScan, btnAbort, btnPark;
                LedsButtons.GetButtonsState(out btnPower, out btnScan, out btnAbort, out btnPark);

                if (bPower != sPowerSaved ||
                    bScan != sScanSaved ||
                    bAbort != sAbortSaved ||
                    bPark != sParkSaved)
                {
                    OneTimeBeep();

                    Console.WriteLine("Switches state changed:  Power=" + bPower + ";" + sPowerSaved +
                        " Scan=" + bScan + ";" + sScanSaved +
                        " Abort=" + bAbort + ";" + sAbortSaved +
                        " Park=" + bPark + ";" + sParkSaved
                        );
                    LogError("Switches state changed:  Power=" + bPower + ";" + sPowerSaved +
                        " Scan=" + bScan + ";" + sScanSaved +
                        " Abort=" + bAbort + ";" + sAbortSaved +
                        " Park=" + bPark + ";" + sParkSaved
                        );

                    LogError("Buttons:  Power=" + btnPower + " Scan=" + btnScan + " Abort=" + btnAbort + " Park=" + btnPark);

                    // Park and abort buttons held together outside parking light red and suppress
                    // scan, stop and park for this pass.
                    if (btnPark && btnAbort != false && (_state & SPCState.Parking) == 0)
                    {
                        SetLed2Red(1, 0);
                        LogInfo("No update ready");
                    }
                    else
                        if (bScan && bScan != sScanSaved &&
                            (_state & SPCState.ThreadActive) == 0 &&
                            (_state & SPCState.Aborting) == 0
                            )
                        {
                            // Needs the scan switch to turn on and the model to be idle and not
                            // aborting; NewScan runs before ScanFromPreset.
                            Console.WriteLine("Scan button pressed");
                            LogInfo("Scan button pressed");
 
                            OneTimeBeep();
                            Model.NewScan();
                            Model.ScanFromPreset();
                            LogError("hwpanel: scan");
                        }
                        else
                            if (bAbort && bAbort != sAbortSaved &&
                                (_state & SPCState.Scanning) != 0
                                )
                            {
                                // Stop is sent only while the Scanning flag is set; an abort
                                // during processing alone does nothing here.
                                Console.WriteLine("Stop button pressed");
                                LogInfo("Stop button pressed");
                                OneTimeBeep();
                                Model.Stop();
                                LogError("hwpanel: abort");
                            }
                            else
                            if (bPark && bPark != sParkSaved &&
                                (_state & SPCState.ThreadActive) == 0
                                )
                            {
                                // Park needs the switch to turn on and no active thread.
                                Console.WriteLine("Park button pressed");
                                LogInfo("Park button pressed");
                                OneTimeBeep();
                                Model.Park();
                                LogError("hwpanel: park");
                            }

                    // Fires when the power switch goes from on to off, whichever branch ran above.
                    if (!bPower && sPowerSaved)
                    {
                        Console.WriteLine();

                        LogInfo("Power button pressed");

                        OneTimeBeep();
                        Model.PowerDown();
                        LogError("hwpanel: power");
                        stopLoop = true;
                    }

                    // Only power is saved from the reading; UpdateButtons below resets the other
                    // three from the state, so a switch the model did not follow reads as changed
                    // again on the next pass.
                    sPowerSaved = bPower;

                    // currentState is the state read before the command just sent, so the
                    // command's effect is drawn on a later pass once the state differs from
                    // saveState.
                    UpdateLeds(currentState);
                    UpdateButtons(currentState);
                    saveState = currentState;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("PanelClientAny error - {0}", ex.Message);
            }

        }

        /// <summary>
        /// Moves the scan, abort and park switches to match the state flags and records those
        /// positions as the saved values CheckButtons compares against. Example: a state with only
        /// Scanning set gives scan true and abort and park false.
        /// </summary>
        protected virtual void UpdateButtons(SPCState _state)
        {
            sScanSaved = ((_state & SPCState.Scanning) != 0);
            LedsButtons.SetScanSwitchState(sScanSaved);
            sAbortSaved = ((_state & SPCState.Aborting) != 0);
            LedsButtons.SetAbortSwitchState(sAbortSaved);
            sParkSaved = ((_state & SPCState.Parking) != 0);
            LedsButtons.SetParkSwitchState(sParkSaved);
        }

        #endregion Buttons Control

        private int error_counter;
        private Thread updateThread;
        /// <summary>
        /// Loops until stopLoop, sleeping three seconds per pass; an exception is logged and
        /// followed by the same sleep before the next try.
        /// </summary>
        private void backgroundCommandLoop()
        {
            LogError("PanelClientAny - backgroundCommandLoop");
            error_counter = 10;
            while (!stopLoop)
            {
                try
                {
                    SPCState _state = ScannerState;
                    // While CameraActive is set the panel is frozen: no state refresh, no button
                    // checks and no LED changes, though temperature and SD logging still run.
                    if (!_state.HasFlag(SPCState.CameraActive))
                    {
                        currentState = _state;
                        CheckButtons(currentState);
                        if (saveState != currentState)
                        {
                            UpdateLeds(currentState);
                            UpdateButtons(currentState);
                            saveState = currentState;
                        }
                    }

                    {

                        if (LogTemp)
                        {
                            // Fires on the first pass, since freqCnt starts at 0, and then every
                            // TempFreq passes. Example with TempFreq = 3: freqCnt reads 1, 2, then
                            // 3, which fires and resets it to 1. A TempFreq of 0 throws
                            // DivideByZeroException, which the catch logs on every pass.
                            if (freqCnt++ % TempFreq == 0)
                            {
                                hidTemp.Check();
                                freqCnt = 1;
                            }
                        }

                        if (LogSD)
                        {
                            // Same cycle as the temperature check, counted by sdCnt against
                            // SDFreq; only non-blank results are logged.
                            if (sdCnt++ % SDFreq == 0)
                            {
                                string err = DmesgParser.SDInfo();
                                if (!String.IsNullOrWhiteSpace(err))
                                    LogError(err);
                                sdCnt = 1;
                            }
                        }
                    }

                    Thread.Sleep(3 * 1000);
                    error_counter = 10; // restore
                }
                catch (Exception ex)
                {
                    error_counter--;
                    LogError("throwButtons/led control error: " + ex.Message);
                    Thread.Sleep(3 * 1000);
                }
            }
        }

        /// <summary>
        /// Replaces logErr with _log but leaves logInfo, so info lines go nowhere unless a caller
        /// set it. The current state is drawn once before the thread starts, so LEDs and switches
        /// match before the first poll; each call starts another loop thread.
        /// </summary>
        public void StartView(TextWriter _log, IModuleBBLedsButtons ledsButtons, ISPCModel _model)
        {
            try
            {
                logErr = _log;

                if (logInfo == null)
                    Console.WriteLine("PanelClientAny - logInfo not inited");

                LogInfo("Panel Client - Initialize Success");

                LedsButtons = ledsButtons;
                Model = _model;

                saveState = ScannerState;
                UpdateLeds(saveState);
                UpdateButtons(ScannerState);

                // A background thread does not keep the process alive at exit.
                updateThread = new Thread(new ThreadStart(backgroundCommandLoop));
                updateThread.Name = "SPCViewPanelBB23";
                updateThread.IsBackground = true;
                updateThread.Start();

                LogError("PanelClientAny - updateThread started");
            }
            catch (Exception ex)
            {
                Console.WriteLine("PanelClientAny - error: {0}", ex.Message);
            }

        }

        /// <summary>
        /// Sets stopLoop before turning the LEDs off, but a pass already running can redraw LEDs
        /// before the loop ends. Any exception is swallowed.
        /// </summary>
        public void SwithcAllLedsOff()
        {
            try
            {
                stopLoop = true;    // stop updatethread

                SetLed2Red(0, 0);
                SetLed2Green(0, 0);
                SetLed2Blue(0, 0);
                SetLedAbort(0, 0);
                SetLedPark(0, 0);
                SetLedScan(0, 0);
                SetLedMedia(0, 0);
            }
            catch
            {
            }
        }

    }

    /// <summary>
    /// Maps the BB23 panel's LEDs: each setter passes its on/off pair to LedsButtons.LedSet with a
    /// fixed LED number and does nothing while LedsButtons is null.
    /// </summary>
    public class SPCViewPanelBB23 : SPCViewPanel
    {
        #region Internal Constants
        /// <summary>
        /// SetLedPower sends nothing, so LED 0 is driven only through LEDSCAN.
        /// </summary>
        const byte LEDPOWER = 0;
        const byte LEDSCAN = 0;
        const byte LEDABORT = 1;
        const byte LEDPARK = 2;
        const byte LED2BLUE = 3;
        const byte LED2RED = 4;
        const byte LED2GREEN = 5;
        const byte LEDUSB = 6;
        #endregion

        protected override void SetBeep(byte on, byte off)
        {
            LedsButtons.Beep();
        }
        protected override void SetLedPower(byte on, byte off)
        {
        }

        protected override void SetLedScan(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDSCAN, on, off);
            }
        }

        protected override void SetLedAbort(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDABORT, on, off);
            }
        }

        protected override void SetLedPark(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDPARK, on, off);
            }
        }

        protected override void SetLed2Blue(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LED2BLUE, on, off);
            }
        }
        protected override void SetLed2Red(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LED2RED, on, off);
            }
        }
        protected override void SetLed2Green(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LED2GREEN, on, off);
            }
        }
        protected override void SetLedMedia(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDUSB, on, off);
            }
        }    
    }

    /// <summary>
    /// Maps the BG10 panel, where only scan, abort and red reach hardware and red and abort both
    /// write LED 2. UpdateLeds is replaced by a policy built around a one-time beep at first
    /// initialization and a no-media beep thread.
    /// </summary>
    public class SPCViewPanelBG10 : SPCViewPanel
    {
        const byte LEDSCAN = 1;
        const byte LEDABORT = 2;

        protected override void SetLedScan(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDSCAN, on, off);
            }
        }

        protected override void SetLedAbort(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDABORT, on, off);
            }
        }

        protected override void SetLed2Red(byte on, byte off)
        {
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDABORT, on, off);
            }
        }

        /// <summary>
        /// Cleared by the first state with HardwareInitialized; until then UpdateLeds never turns
        /// red off and leaves the scan LED to the init branch.
        /// </summary>
        private bool scanner_not_inited = true;

        /// <summary>
        /// Guards the media flag shared between UpdateLeds and the beep thread.
        /// </summary>
        private object sync = new object();

        private bool no_media_prev;
        private Thread m_beepTh;

        private bool m_noMedia;
        /// <summary>
        /// Backed by m_noMedia; BeepNoMedia keeps beeping while this reads false, and UpdateLeds
        /// sets it true to stop the thread.
        /// </summary>
        private bool hasMedia
        {
            get
            {
                lock (sync)
                {
                    return m_noMedia;
                }
            }
            set
            {
                lock (sync)
                {
                    m_noMedia = value;
                }
            }
        }

        /// <summary>
        /// Each cycle makes three BeepOnce(100) calls 500 ms apart and then sleeps 5 s; the flag is
        /// tested only between cycles, so stopping waits out the current cycle.
        /// </summary>
        private void BeepNoMedia()
        {
            while (!hasMedia)
            {
                Model.BeepOnce(100);
                Thread.Sleep(500);
                Model.BeepOnce(100);
                Thread.Sleep(500);
                Model.BeepOnce(100);
                Thread.Sleep(5000);
            }
            return;
        }

        public override void UpdateLeds(SPCState _state)
        {
            SetLedPower(1, 0);

            // The 1000 beep plays once, at the first initialized state; while initialization is
            // still in progress the scan LED blinks 10/10.
            if (scanner_not_inited && (_state & SPCState.HardwareInitialized) != 0)
            {
                Model.BeepOnce(1000);
                scanner_not_inited = false;
            }
            else
                if ((_state & SPCState.HardwareInitInProgress) != 0)
                {
                    SetLedScan(10, 10);
                }

            if ((_state & SPCState.HardwareFatal) != 0)
                SetLed2Red(1, 0);
            else if ((_state & SPCState.HardwareError) != 0)
                SetLed2Red(50, 50);
            else if ((_state & SPCState.NoZENDENIXFileError) != 0)
                SetLed2Red(10, 10);
            else if ((_state & SPCState.NoMediaError) != 0)
            {
                // Starts the beep thread only when none is running, so repeated passes in the same
                // error do not stack threads; hasMedia is set false before Start so the loop body
                // runs.
                if (m_beepTh == null || !m_beepTh.IsAlive)
                {
                    ThreadStart ts = new ThreadStart(BeepNoMedia);
                    hasMedia = false;
                    m_beepTh = new Thread(ts);
                    m_beepTh.IsBackground = true;
                    m_beepTh.Start();
                }
                SetLed2Red(1, 0);
                no_media_prev = true;
            }
            else if (!scanner_not_inited)
            {
                SetLed2Red(0, 0);
                // On the first clean pass after a no-media error the beep thread is told to stop
                // and joined; Join waits out its current cycle, which can hold the panel loop for
                // several seconds.
                if (no_media_prev)
                {
                    no_media_prev = false;
                    hasMedia = true;
                    if (m_beepTh != null && m_beepTh.IsAlive)
                    {
                        m_beepTh.Join();
                    }
                    m_beepTh = null;
                }
            }
            if (_state == 0)
            {
                SetLed2Red(100, 100);
            }

            // Before first initialization the scan LED keeps the pattern set above.
            if (scanner_not_inited)
                return;

            // Scan shows 33/33 while scanning, 40/40 while processing and steady 1/0 when idle,
            // where the base policy turns it off.
            if ((_state & SPCState.Scanning) != 0)
            {
                SetLedScan(33, 33);
            }
            else
                if ((_state & SPCState.Processing) != 0)
                {
                    SetLedScan(40, 40);
                }
                else
                {
                    SetLedScan(1, 0);
                }
        }
    }

    /// <summary>
    /// Drives only the scan light (LED 0) and the abort light (LED 1), logging each call to the
    /// console; every other LED keeps the base class's empty setter, and UpdateLeds is the base
    /// policy.
    /// </summary>
    public class SPCViewPanelBB25Simple : SPCViewPanel
    {
        const byte LEDSCAN = 0;
        const byte LEDABORT = 1;

        protected override void SetLedScan(byte on, byte off)
        {
            Console.WriteLine("SetLedScan: {0} {1}", on, off);
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDSCAN, on, off);
            }
        }

        protected override void SetLedAbort(byte on, byte off)
        {
            Console.WriteLine("SetLedAbort: {0} {1}", on, off);
            if (LedsButtons != null)
            {
                LedsButtons.LedSet(LEDABORT, on, off);
            }
        }
    }
}
