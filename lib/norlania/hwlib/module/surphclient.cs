namespace norlania.hwlib.module {
    /// <summary>
    /// Open, Ping and RST report their outcome only as a bool, so a caller sees failure or success
    /// but no reason.
    /// </summary>
    public interface IStation {
        bool Open();
        bool Ping();
        bool RST();
        int FSID { get; }
        int FirmwareVersion { get; }
        int SN { get; }
        int CPU { get; }
    }

    public interface IStationMaint {
        /// <summary>
        /// The firmware image arrives as one byte array with no offset or length, so an implementer
        /// receives the whole image in a single call.
        /// </summary>
        bool WriteFirmware(byte[] f);
    }
}

namespace norlania.hwlib.modulebb {

    using norlania.hwlib.module;

    /// <summary>
    /// Inherits IModule, so any implementer must also supply every member of that interface besides
    /// the ones listed here.
    /// </summary>
    public interface IModuleBB22: norlania.hwlib.module.IModule {
        /// <summary>
        /// The ref parameters require the caller to pass initialised variables; the three button
        /// values come back through them, while the return value reports the call's own result.
        /// </summary>
        bool GetBtnState(ref bool B1, ref bool B2, ref bool B3);
        bool SetBtnState(bool B1, bool B2, bool B3);

        void ClearLedState(byte led);
        void LedSet(byte led, byte p1, byte p2);

        void LedSoftIsOn(bool on);
        void LedSoftOff();
        void LedConnectionOn(bool on);
        void LedScannerOn(bool on);
        void LedScanning(bool on);
        void LedScanningEnabled(bool on);
        void LedProcessing(bool on);
        void LedErrorEnabled(bool on);
        void LedBtnScanning(bool on);
        void LedBtnParking(bool on);

        void WiFiPowerUp();
        void WiFiPowerDown();

        void ScannerPowerUp();
        void ScannerPowerDown();

        void Reset();
    }

    /// <summary>
    /// The TestInvoke attribute marks the members that can be called from a test harness.
    /// ClearLedState and Ready do not carry it.
    /// </summary>
    public interface IModuleBBLedsButtons {

        /// <summary>
        /// Reads all four buttons in one call through out parameters, alongside the separate
        /// per-switch getters below.
        /// </summary>
        [TestInvoke(Description="Get buttons states")]
        void GetButtonsState(out bool bpower, out bool bscan, out bool babort, out bool bpark);

        /// <summary>
        /// Unlike the scan, abort and park switches, the power switch has a getter but no matching
        /// setter here.
        /// </summary>
        [TestInvoke(Description="Get power switch state")]
        bool GetPowerSwitchState();
    
        [TestInvoke(Description="Get scan switch state")]
        bool GetScanSwitchState();
        [TestInvoke(Description="Set scan switch state")]
        void SetScanSwitchState(bool state);
    
        [TestInvoke(Description="Get abort switch state")]
        bool GetAbortSwitchState();
        [TestInvoke(Description="Set abort switch state")]
        void SetAbortSwitchState(bool state);
    
        [TestInvoke(Description="Get park switch state")]
        bool GetParkSwitchState();
        [TestInvoke(Description="Set park switch state")]
        void SetParkSwitchState(bool state);

        void ClearLedState(byte led);

        [TestInvoke(Description="Set LED state")]
        void LedSet(byte led, byte p1, byte p2);

        [TestInvoke(Description="Beep")]
        void Beep();

        /// <summary>
        /// IModuleBBPower declares a Ready property with the same signature, so a class
        /// implementing both interfaces satisfies them with one public property unless it
        /// implements them explicitly.
        /// </summary>
        bool Ready { get; }
    }

    public interface IModuleBBPower {
        bool Ready { get; }

        void PowerUp();
        void PowerDown();
        void Reset();
        void SystemPowerDown();
    }

    /// <summary>
    /// The values go up in steps of 2 within each run. PRM12 to PRM15 jump to 64 to 70, and PRM16
    /// to PRM31 start again at 0. Because the numbers are not in declaration order, casting between
    /// an index and a member needs a lookup, not arithmetic.
    /// </summary>
    public enum UBUSEE {
        /// <summary>
        /// All values are even; SN takes 56, the slot after PRM11, and 58 to 62 stay unused.
        /// </summary>
        PRM0  = 32,
        PRM1  = 34,
        PRM2  = 36,
        PRM3  = 38,
        PRM4  = 40,
        PRM5  = 42,
        PRM6  = 44,
        PRM7  = 46,
        PRM8  = 48,
        PRM9  = 50,
        PRM10 = 52,
        PRM11 = 54,
        PRM12 = 64,
        PRM13 = 66,
        PRM14 = 68,
        PRM15 = 70,
        /// <summary>
        /// Because PRM16 has the value 0, default(UBUSEE) and an uninitialised field of this type
        /// equal PRM16, not PRM0.
        /// </summary>
        PRM16 =  0,
        PRM17 =  2,	
        PRM18 =  4,
        PRM19 =  6,
        PRM20 =  8,
        PRM21 = 10,
        PRM22 = 12,
        PRM23 = 14,
        PRM24 = 16,
        PRM25 = 18,
        PRM26 = 20,
        PRM27 = 22,
        PRM28 = 24,
        PRM29 = 26,
        PRM30 = 28,
        PRM31 = 30,
        SN    = 56,
    }

}

namespace norlania.hwlib.modulebc {

    using norlania.hwlib.module;

    public interface IModuleBC10 {
        [TestInvoke(Description="Set USB port connection")]
        void SetScannerUSBPortConnection(bool connection);
    }
}


namespace norlania.hwlib.unit {

    public interface IUBeep {
        void Beep();
    }

    public interface IUButton {
        bool GetPressed();
        void SetPressed(bool state);
        /// <summary>
        /// The Pressed property is a separate member from GetPressed and SetPressed; the interface
        /// itself does not tie them together.
        /// </summary>
        bool Pressed { get; set; }
    }

    public interface IULedBlinking {
        void SetLedState(int on, int off);
    }

    public interface IUSwitch {
        void On();
        void Off();
    }
}

namespace norlania.valsato.ispc {

    using System;
    using System.Collections.Generic;
    using melvania.lib.Interfaces;
    using norlania.lib.math.scan;
    using norlania.lib.system;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.IO;
    using JetBrains.Annotations;

    public interface IGetLogData {
        /// <summary>
        /// The implementer must assign newPos before returning, and the caller can pass it back as
        /// pos on the next call.
        /// </summary>
        string GetLogData(long pos, out long newPos);
        string GetLogName();
        void CloseLogFile();
        /// <summary>
        /// Returns the concrete FileStream type, so an implementation cannot hand back any other
        /// kind of Stream.
        /// </summary>
        System.IO.FileStream GetLogReader();
        bool TimeToClose(int _time);
        bool IsLogOpen();
    }
}
