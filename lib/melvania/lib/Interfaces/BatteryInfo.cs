using System.Runtime.Serialization;

namespace melvania.lib.Interfaces
{
    /// <summary>
    /// Snapshot of the smart battery (SmartBattery.FillBatteryInfo), passed to the views and over
    /// the model service. Times are in seconds, energy in joules, Gauge and WearOff fractions of 1.
    /// </summary>
    [DataContract]
    public class BatteryInfo
    {
        [DataMember] public bool Available { get; set; }
        [DataMember] public bool BatteryStateChanged { get; set; }
        [DataMember] public bool InUse { get; set; }
        [DataMember] public bool Calibrated { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public double TimeToEmpty { get; set; }
        [DataMember] public double Gauge { get; set; }
        [DataMember] public double WearOff { get; set; }
        [DataMember] public double Energy { get; set; }
        [DataMember] public double Temperature { get; set; }
        [DataMember] public double Voltage { get; set; }
        [DataMember] public double Current { get; set; }
        [DataMember] public int CycleCount { get; set; }
    }
}
