using System;
using System.Xml.Serialization;
using norlania.lib.math.geom;
using melvania.sc.ScanLib;

namespace melvania.lib.Interfaces
{
    #region ITmlParameters
    /// summary overview of Pan and Mirror TML station descriptions and former DFBTmlPanDescriptiom and DFBTmlMirrorDescription
    public interface ITmlParameters : ISphericalParameters
    {
        /// <summary>
        /// Holds a TmlTransportType value stored as int.
        /// </summary>
        int TmlTransport { get; }
        int TmlPort { get; }

        int DebugMode { get; }
        int TmlAxis { get; }
        int XilDivider { get; }

        double Acceleration { get; }
        int ResetTime { get; }

        bool UseMotionStatus { get; }

        bool SecondaryEncoderEnabled { get; }

        // hall emulation params
        bool HallEmulationPresent { get; }
        int HallEmulationOffset { get; }
        int HallEmulationCode { get; }
        bool HallEmulationCodePresent { get; }

        // spiral mirror only
        double ParkingPosition { get; }
        /// <summary>
        /// ParkingPosition is meaningful only when this is true.
        /// </summary>
        bool ParkingPositionSpecified { get; }
    }
    #endregion

    #region IDeflectionParameters
    #endregion

    #region IFSynthStationDescription
    /// Base for 3 types of frequency synthesizer boards (fsyH, fsyLL, fsyHH)
    ///summary overview of Synth module descriptions and former DFBFSynthHDescription

    public interface IFSynthStationDescription : IStationDescription
    {
        /// <summary>
        /// Crystal and grid frequencies that bound the multiplier and divider limits below.
        /// </summary>
        Double Fcrystal { get; }
        Double Fgrd { get; }
        Double GetNoHet_LowerFrequencyLimit();
        Double GetUpperFrequencyLimit();
        Int32 GetMS_MAX();
        Int32 GetMC_MAX();
        Int32 GetMR_MAX();
        Int32 GetADC_MAX();
        IOscillator GetDefaultOscillator();
    }
    #endregion

    #region IRayDeflectorSetter
    #endregion
}
