/*
 * Groups the scan, secondary option and camera parameters plus the battery warning time;
 * TorsaraParams implements it as a serialized data contract.
 */
using System.Runtime.Serialization;
using norlania.lib.math.scan;
using melvania.lib.Interfaces;

namespace norlania.valsato.ispc
{
    public interface IParamsScan
    {
        ScanModeParams ScanParams { get; set; }
        ScanOptions SecondaryOptions { get; set; }
        CameraParams CameraOptions { get; set; }
        [DataMember]
        double BatteryWarningTime { get; set; }
    }
}
