/*
 * Declares the read-only views that a scanner configuration source offers: deflection, camera, HV
 * and functional-block data, per-pass frequency settings, and operation modes. IPrvContent is the
 * entry point and hands out IPrvConfiguration objects and deflection info by full configuration
 * name. IPrvConfiguration then answers queries by index and CBUS name, and fills setters that the
 * caller supplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using norlania.lib.math.scan;


using melvania.lib.Interfaces;


namespace melvania.lib.RelPRV {
    /// <summary>
    /// UNDEF is pinned to -1, so SPHERICAL is 0, OEMDeflectionA 1, None 2 and HiSpeed 3.
    /// DeflectionSystemIdentificationType orders None 0, Spherical 1 and OEMDeflectionA 2, so an
    /// integer cast between the two enums does not preserve meaning.
    /// </summary>
    public enum DEFLECTIONSYSTEM {UNDEF=-1,SPHERICAL,OEMDeflectionA,None,HiSpeed};

    public interface IDeflectionInfo {
        DEFLECTIONSYSTEM Type { get; }
        bool PanInverted { get; }
        double AX { get; }
        double AY { get; }
        int SupportEnd { get; }
        int SupportStart { get; }
        bool EncHaveSupport { get; }
        int[]  MarkerAngles { get; }
    }

    public interface IFBCameraData {
        double HAngle { get; }
    }

    public interface IFBCameraSetData : IFBCameraData {
        USBCameraData[] Cameras { get; }
    }

    public interface IFBlock {
        string Name { get; }
        bool Enabled { get; }
    }

    public interface IFBlockDsp : IModuleDescription {
        Dictionary<string, object> GlobalSetup { get; }
    }

    public interface IFSphericalBlock : IFBlock {
        double[] MirrorMarks { get; }
    }

    /// <summary>
    /// The new modifier hides IFBlock's getter-only Enabled so that this interface can add a
    /// setter. Code holding only an IFBlock reference sees just the getter.
    /// </summary>
    public interface IHVData : IFBlock {
        new bool Enabled { get; set; }
        double A { get; set; }
        double B { get; set; }
        double T0 { get; set; }
        int HV_V0 { get; set; }
        bool Auto { get; }
        bool HasAutoMode { get; }
    }

    /// <summary>
    /// The values sit in untyped Hashtables, so callers cast keys and values themselves.
    /// </summary>
    public interface IOperationMode {
        Hashtable HVcorr { get; }
        Hashtable CBUSVals { get; }
        Hashtable CBUSParams { get; }
        string Key { get; }
    }


    public interface IBitGen18Params {
        int     RateCoeff { get;} 
        int     NFreq { get;}
        int     LSeq { get;}
        string  GenType { get;}
        string  BitSeq { get;}
        int[]   NPeriods { get;}
        double[]  Coeffs { get;}
    }

    public interface IHFreqParams {
         string RoleS { get; }
         int    MultiplierS { get; }
         int    MultiplierH { get; }
         int DivK { get; }
    }

    public interface IConvParams {
        int ID { get; }
        int ADC0 { get; }
        int ADC1 { get; }
        int NPeriods { get; }
        bool Active { get; }
    }

    public interface IHeterodyne18Params {
        int Id { get; }
        int Multiplier { get; }
        int DivK { get; }
        string Osc { get; }
    }

    public interface ILFreqParams {
        int RefDividerB { get; }
    }
    /// <summary>
    /// Internal, so only this assembly sees these settings. Each frequency group is an array of its
    /// own parameter interface, next to a single IBitGen18Params.
    /// </summary>
    internal interface IPass {
        int FSyntDivider { get; }
        int WindowLength { get; }
        int RefDividerA { get; }

        IHFreqParams[] HFreqParams { get; }
        ILFreqParams[] LFreqParams { get; }
        IConvParams[]  ConvParams { get; }
        IHeterodyne18Params[] Heterodyne18Params { get; }
        IBitGen18Params BitGen18Params { get; }
    }

    /// <summary>
    /// Queries are keyed by an int index plus a CBUS name. FillFreqState and PushInformation write
    /// into setter objects that the caller supplies, rather than returning data.
    /// </summary>
    public interface IPrvConfiguration {
        IPrvContent ScannerInfo { get; }
        double[] Freqs();
        int    NPass();
        int    NFreq();
        IOperationMode[] OperationModes { get; }
      
        void FillFreqState(melvania.lib.Interfaces.IFreqStateSetter res, int ipass);
        int GetCbusValue(int nPath, string cbus_name);
        Hashtable GetCbusParams(int nPath, string cbus_name);
        IDeflectionInfo GetDeflectionInfo();
        void PushInformation(IRayInfoExSetter ri);
        string[] GetOpModeKeys();
    }

    
    public interface IPrvContent {
       string[]     Configs { get; }
       Hashtable ConfigsEx { get; }
       Hashtable    Groups { get; }
       
       string      DefaultConfigName { get; }
       ScannerIdentification ScannerIdentification();


       string       ScanParametersFile { get; }
       IHVData      HVCorrection { get; }
       IDeflectionInfo GetDeflectionInfo(string fullName);
       IPrvConfiguration GetConfiguration(string fullName);
       List<CameraData> ReadCameraData();

       bool         LaserSafety { get; }
        double      MaxCrosstalk { get; }

       Hashtable ModuleDescriptions();
       Hashtable CBUSModuleDescriptions();
       Hashtable DeflectionModuleDescriptions();
       Hashtable FunctionalConfigurations();
       bool SetZPZ(string mode, string ft, int val);
       bool SavePRV(string filename);
       string Content2XML();
        /// <summary>
        /// Reports its result as a bool and passes the date back through the out parameter.
        /// </summary>
        bool ExpirationDate(out DateTime _date);
    }

    /// <summary>
    /// This internal enum starts at RS232, so Emb is 1 and MCBsp is 2. The public TmlTransportType
    /// in RelPRVClasses has Emb 0 and MCBsp 1, so members with the same name differ by one.
    /// </summary>
    internal enum TmlTransportType {RS232,Emb, MCBsp};

    public interface IPrvContentS : IPrvContent {

        string Config { get; set; }
        bool   HasConfiguration { get;}
        bool CheckControlSum();
    }
}
