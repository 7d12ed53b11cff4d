/*
 * Declares the contracts for a smart battery monitor: a two-flag state record, a register-read
 * transport with an Ok flag, and ISmartBattery. That interface bundles scan start and end hooks,
 * logging, change detection, filling a BatteryInfo snapshot and read-only readings such as energy,
 * voltage, current and cycle count.
 */
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    #region out of the block
    struct BatteryState
    {
        public bool Available, InUse;
    }

    public interface BatteryTransport
    {
        // I2C read with a default port and device address
        int ReadReg(int n);
        bool Ok { get; }
    }
    #endregion

    #region Public interface ISmartBattery
    public interface ISmartBattery
        {
        void OnScanStart();
        void OnScanEnd();
        void LogInfo();
        bool StateChanged();
        BatteryInfo FillBatteryInfo();
        bool Available { get; }
        bool InUse { get; }
        bool Calibrated { get; }
        double TimeToEmpty { get; }
        double Energy { get; }
        double Temperature { get; }
        double Voltage { get; }
        double Current { get; }
        double Gauge { get; }
        double WearOff { get; }
        string SerialNumber { get; }
        int CycleCount { get; }
    }
    #endregion
}
