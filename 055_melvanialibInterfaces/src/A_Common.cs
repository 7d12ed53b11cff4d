/*
 * Declares the read-only contracts that describe hardware modules, CBUS stations and their
 * function blocks, plus the setter contracts that load ray corrections and frequency-synthesizer
 * settings. The descriptions nest: a CBUS module description exposes a processor description, the
 * processor looks stations up by name, and each station looks up its function-block descriptions
 * by name and lists its temperature sensors. Several members return untyped Hashtable or object
 * values, so callers must cast what they read. The frequency-setter interfaces extend
 * IFreqStateSetter in separate H, HH, H_Ex, HH_Ex, LL and BR18 lines, and each adds its own
 * parameter-loading methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using norlania.lib.math.geom;

namespace melvania.lib.Interfaces
{

    #region camera
    /// <summary>
    /// Read-only description of a USB camera; no unit is fixed here for HAngle or DirAngle.
    /// </summary>
    public interface IUSBCameraData
    {
        String Type { get; }
        String Name { get; }
        String SelectKey { get; }
        Double HAngle { get; }
        Double DirAngle { get; }
    }

    #endregion
    #region BNO Control
    #endregion

    #region IModuleDescription
    /// <summary>
    /// Common identity shared by the BA83, BY73, CBUS and deflection module descriptions below,
    /// which all extend it.
    /// </summary>
    public interface IModuleDescription
    {
        string Name{ get; } 
        int SerialNumber { get; }
        string Id { get; }
        string Description { get; }
        int Version { get; }
    }
    #endregion

    #region IParamsDescription
    public interface IParamsDescription
    {
        /// <summary>
        /// Returns the operating modes of the named parameter as an untyped table, so the caller
        /// must know the key and value types and cast them.
        /// </summary>
        Hashtable OpModes(string param_name);
    }
    #endregion

    #region IProcessorDescr
    public interface IProcessorDescr
    {
        /// <summary>
        /// GetStation looks a station up by name and returns a typed IStationDescription, while
        /// StationsDescriptions exposes the whole set as an untyped table.
        /// </summary>
        Hashtable StationsDescriptions { get; }
        IStationDescription GetStation(string name);
    }
    #endregion

    #region IStationDescription
    /// <summary>
    /// Describes one station on the CBUS: its ID, its bus address, version, FIRMWARE_CSM, enabled
    /// flag and function blocks, which GetFBDescription reaches by name.
    /// </summary>
    public interface IStationDescription : IParamsDescription
    {
        int Diag { get; }
        string Name { get; }

        CBUS_ID ID { get; }
        /// <summary>
        /// ADDR is a CBUS_A value, which CbusTranslation converts to and from names and integers.
        /// </summary>
        CBUS_A ADDR { get; }

        int Version { get; }
        int FIRMWARE_CSM { get; }
        bool Enabled { get; }

        IFBDescription GetFBDescription(string name);

        /// <summary>
        /// Returns object, so the caller must know the concrete type of this station's optional
        /// parameters.
        /// </summary>
        object OptionalParameters();
        Hashtable ADC10Parameters();
        /// <summary>
        /// Unlike the Hashtable members, this returns a typed list of TSensorDescr.
        /// </summary>
        List<TSensorDescr> EnumerateTSensors();
    }
    #endregion

    #region IFBDescription
    /// <summary>
    /// Base of all function-block descriptions; ITSensorDescription and
    /// IFBCBUSDataStreamDescription extend it with their own fields.
    /// </summary>
    public interface IFBDescription
    {
        string Role { get; }
        bool Enabled { get; }
    }
    #endregion

    #region IFreqStateSetter
    #endregion

    #region IBA83ModuleDescription
    public interface IBA83ModuleDescription : IModuleDescription
    {
        string BoardVer { get; }
        string XilConv { get; }
        string XilDump { get; }
        double Fcrystal { get; }
        /// <summary>
        /// CONVMODE numbers A0 and C1 to C7 from 0 to 5, so the stored value is not the digit in
        /// the name; for example, C4 is 3.
        /// </summary>
        CONVMODE ConvMode { get; }
    }
    #endregion

    #region IBY73ModuleDescription
    public interface IBY73ModuleDescription : IModuleDescription
    {
        string BoardVer { get; }
        int MaintCode { get; }
    }
    #endregion

    #region ICBUSModuleDescription
    public interface ICBUSModuleDescription : IModuleDescription
    {
        /// <summary>
        /// Entry point from a module to its processor, and from there to its stations and function
        /// blocks.
        /// </summary>
        IProcessorDescr ProcessorDescr { get; }
    }
    #endregion

    #region IGenericParameters

    // unified structure for tml_ctrl setting 
    // while deflector station is used
    public interface IEncoderParameters
    {
        /// <summary>
        /// ISphericalParameters inherits this interface, so every spherical, TML and DSP deflection
        /// parameter set carries these encoder values.
        /// </summary>
        Int32 EncoderCount { get; }
        Double EncoderDivider { get; }
    }
    #endregion

    #region IDeflectionModuleDescription
    public interface IDeflectionModuleDescription : IModuleDescription
    {
        String Role { get; }
        Boolean Enabled { get; }
        /// <summary>
        /// The deflection and encoder parameters are exposed separately, although
        /// ISphericalParameters extends both interfaces, so one object can serve as both.
        /// </summary>
        IDeflectionParameters DeflectionParameters { get; }
        IEncoderParameters EncoderParameters { get; }
    }
    #endregion

    #region ISetterClasses

    /// <summary>
    /// Loads the corrections for one frequency of a ray; IRayInfoExSetter.MakeFreqSetter hands out
    /// instances, and like the other setters here it declares Close.
    /// </summary>
    public interface IRayCorrSetter
    {
        void SetFreqIdx(string idx);
        void SetFreq(double val);        // AmbigCorrFreq
        void SetZPhase(int val);

        void SetLTempLaser(double[] val);    // Correction
        void SetLTempReceiver(double[] val); // correction
        void SetLTempBoard(double[] val);    // correction
        void SetLTempRM(double[] val);      // correction

        void SetACorr(int step, int[] val);            // unit == virtual  // PeakCenterV
        void SetACorrVar(int[] atbl);            // unit == mV       //PeakCenter

        void SetOptXT(double x, double y, double bx, double by); //OptXTalk
        void SetDCorr(int start, int step, int[] val);       // unit == virtual // PhaseV
        void SetDACorr(double[] val);  //unit == phaces  // PhaseCenterV
        void SetMarkerData(double[] val);  // unit == virtual

        void SetRMCorrA(double[] val);

        void SetRMCorrTRC(double[] val);
        void SetRMCorrTL(double[] val);

        void SetMaxXTalk(double val);

        void Close();
    };
    #endregion

    #region IProjPoint
    public interface IProjPoint
    {
        /// <summary>
        /// ToProj and FromProj have mirrored signatures, taking the input by ref and giving the
        /// result by out, to convert a point into projection coordinates and back; GoodPoint tests
        /// a point without converting it.
        /// </summary>
        void ToProj(ref VD3 pt, out VD3 res);
        void FromProj(ref VD3 prj, out VD3 pt);
        Boolean GoodPoint(ref VD3 pt);
    };
    #endregion

    #region IRayDeflector
    /// <summary>
    /// Adds angle and distance calculations to IProjPoint; Primary returns another IRayDeflector,
    /// so one deflector can refer to a second one.
    /// </summary>
    public interface IRayDeflector : IProjPoint
    {
        void ToAngRI(int ax, int ay, out int aF, out int aS);
        /// <summary>
        /// Reports success through its return value and gives both angles and a distance through
        /// out parameters, so callers should check the result before they use those values.
        /// </summary>
        bool BackCalc(bool pass, double u, double v, double z, out double ap, out double am, out double _d);
        VD3 BackCalc1(VD3 _pt, int _medPan);
        VD3 GetPointByFS(int aF, int aS, double d);
        bool IsPanInverted();
        bool IsMirrorInverted();

        double VAspect();
        double HAspect();
        int[] GetMarkerAngles();
        double GetAX();
        IRayDeflector Primary();
    };
    #endregion

    #region IOscillator
    /// <summary>
    /// One output divider of an oscillator, with the frequency band it supports, bounded by
    /// LowFrequencyLimit and HighFrequencyLimit.
    /// </summary>
    public interface IOutputDivider
    {
        int DivK { get; }
        double HighFrequencyLimit { get; }
        double LowFrequencyLimit { get; }
    }

    /// <summary>
    /// Gives the allowed range of an oscillator, with a minimum and a maximum for the divider, the
    /// multiplier and the reference; Role marks it as a signal or heterodyne source.
    /// </summary>
    public interface IOscillator
    {
        OscID ID { get; }
        int DividerMax { get; }
        int DividerMin { get; }
        int MultiplierMax { get; }
        int MultiplierMin { get; }
        double ReferenceHigh { get; }
        double ReferenceLow { get; }
        Activity Activity { get; }
        OscRole Role { get; }
        IOutputDivider[] GetOutputDividers();
    }
    #endregion

    #region IStationDescriptionEx

    /// <summary>
    /// Extends the synthesizer station description with its oscillators and filter ranges;
    /// IStationDescription is reachable both directly and through IFSynthStationDescription.
    /// </summary>
    public interface IFSynthStationDescriptionEx : IFSynthStationDescription, IStationDescription
    {
        IOscillator[] GetOscillators();
        IFilterRange[] GetFilterRanges();
    }
    #endregion

    // reference this interface as "Setters" in new code
    #region IConverterSetter
    public interface IFreqStateSetterH : IFreqStateSetter
    {
        void SetSynthParams(int MS, int MH, int MR); // mult_counts (M-counter)
        void SetSynthDivider(int RDA);    // mult_counts (M-counter)
        void SetLowFreqParams(int RDB, bool active); // ref counts (R-counter), active flag
        void SetLFConvParams(int ID, int WindowLength, int NPeriods, int ADC);
        void SetHFConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
    }
            
    /// <summary>
    /// Adds overloads that take a leading frequency index (fn or nf), while the three-argument
    /// SetSynthParams and the five-argument SetHFConvParams inherited from IFreqStateSetterH stay
    /// callable.
    /// </summary>
    public interface IFreqStateSetterHH : IFreqStateSetterH
    {
        void SetSynthParams(int fn, int _MS, int _MH, int _MR, int _MK);
        void SetHFConvParams(int nf, int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
        void SetHF1ConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
    }

    /// <summary>
    /// Similar to IFreqStateSetterH but with a single SetConvParams in place of its separate low-
    /// and high-frequency conversion setters; it does not extend IFreqStateSetterH.
    /// </summary>
    public interface IFreqStateSetterH_Ex : IFreqStateSetter
    {
        void SetSynthParams(int MS, int MH, int MR); // mult_counts (M-counter)
        void SetSynthDivider(int RDA);    // mult_counts (M-counter)
        void SetLowFreqParams(int RDB, bool active); // ref counts (R-counter), active flag
        void SetConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
    }

    public interface IFreqStateSetterHH_Ex : IFreqStateSetterH_Ex
    {
        void SetSynthParams(int fn, int _MS, int _MH, int _MR, int _MK);
        void SetLowFreqBitSeq(int LSeq, int NFreq, string GenType,
                                int[] NPeriods, double[] Coeffs, string BitSeq);
    }

    /// <summary>
    /// Two low-frequency channels, A and B, each with its own divider, active flag and conversion
    /// parameters.
    /// </summary>
    public interface IFreqStateSetterLL : IFreqStateSetter
    {
        void SetLowFreqAParams(int RDA, bool active); // mult_counts (M-counter), active flag
        void SetLowFreqBParams(int RDB, bool active); // ref counts (R-counter), active flag
        void SetLFAConvParams(int ID, int WindowLength, int NPeriods, int ADC);
        void SetLFBConvParams(int ID, int WindowLength, int NPeriods, int ADC);
    }

    /// <summary>
    /// The BR18 variant keeps its shared values in SetCommonData apart from the per-ID conversion
    /// and heterodyne parameters and from the bit-sequence generator settings.
    /// </summary>
    public interface IFreqStateSetterBR18 : IFreqStateSetter
    {
        void SetCommonData(double MainFreq, int RDA, int WindowLength); // mult_counts (M-counter)
        void SetConvParams(int ID, int NPeriods);
        void SetHeterodyneParams(int ID, int M, int R, int K, int Osc);
        void SetBitGenParams(int RateCoeff, int LSeq, int NFreq, string GenType,
                                int[] NPeriods, double[] Coeffs, string BitSeq);
    }
    #endregion
}
