/*
 * Declares the motion settings shared by the DSP pan and mirror parameter sets. It builds on
 * ISphericalParameters, so the speed bounds and encoder values come with it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace melvania.lib.Interfaces
{
    #region IDspParameters
    public interface IDspParameters : ISphericalParameters
    {
        int DebugMode { get; }
        int XilDivider { get; }
        double Acceleration { get; }
        double TargetingSpeed { get; }

        bool UseMotionStatus { get; }
        bool SecondaryEncoderEnabled { get; }
        // hall emulation params
        int HallEmulationOffset { get; }
        int HallEmulationCode { get; }
        bool HallEmulationCodePresent { get; }
        // spiral mirror only
        double ParkingPosition { get; }
        /// <summary>
        /// Tells whether ParkingPosition holds a value.
        /// </summary>
        bool ParkingPositionSpecified { get; }

        int PhaseOffset { get; }
        bool HallSensorPresent { get; }

        int HallMap { get; }

        // local BV40 motor settings to replace the ones in ... .llm
        Dictionary<string, object> MotorSetup { get; }
    }
    #endregion 
}
