/*
 * Turns XML-deserialized hardware parameter objects into description objects that the rest of the
 * program reads through interfaces. ProcessorDescr reflects over a ProcessorsType, wraps each
 * station-typed member in a StationDescription or one of its subclasses, and files it in a
 * hashtable. Each StationDescription then reflects over its own station object and sorts the
 * members into tables: functional block descriptions, temperature sensors, CBUS parameter
 * definitions with their values per operation mode, AD0GN and ADC10 coefficient pairs, and DECI.
 * The remaining classes mostly read straight through to the generated object they hold, and HVData
 * also writes changes back into it.
 */
using melvania.lib.RelPRVClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using melvania.lib.Interfaces;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;

namespace melvania.lib.RelPRV
{
    /// <summary>
    /// Description of one station, built once from its parameter object plus the flat list of CBUS
    /// parameter values. After construction, every getter reads from the tables or from m_pars.
    /// </summary>
    class StationDescription : IStationDescription, IParamsDescription
    {
        /// <summary>
        /// Generated station object; Enabled, Diag, ID, ADDR, Version and FIRMWARE_CSM read from it
        /// on every call.
        /// </summary>
        protected CBUSStationType m_pars;
        protected string m_name;
        /// <summary>
        /// Keyed by member name, or by "TSENSOR#" plus the sensor INDEX, to an FBDescription or a
        /// subclass of it.
        /// </summary>
        protected Hashtable m_ht;
        protected Hashtable m_htADC10;
        /// <summary>
        /// Parameter definition name mapped to its CBUSParameterDefinitionType.
        /// </summary>
        protected Hashtable m_cbs;
        /// <summary>
        /// Parameter name mapped to an inner Hashtable of operation-mode key to int value; OpModes
        /// returns the inner table.
        /// </summary>
        protected Hashtable m_cbs_vals;
        /// <summary>
        /// Mixed table: AD0GN entries keyed by their Value with a VD2(A, B), plus "DECI" with an
        /// int.
        /// </summary>
        protected Hashtable m_params;
        /// <summary>
        /// Leaves every field null, so the accessors that dereference m_pars or the tables fail on
        /// an instance built this way.
        /// </summary>
        internal StationDescription() { }
        internal StationDescription(String name, CBUSStationType pars, CBUS_ParameterType[] _cbps)
        {
            m_pars = pars;
            m_name = name;
            m_ht = new Hashtable();
            m_cbs = new Hashtable();
            m_cbs_vals = new Hashtable();
            m_params = new Hashtable();
            m_htADC10 = new Hashtable();
            // Collects public field names first and then property names, so members are classified
            // in that order.
            FieldInfo[] fis = m_pars.GetType().GetFields();
            PropertyInfo[] pis = m_pars.GetType().GetProperties();
            var a1 = new ArrayList();
            foreach (FieldInfo f in fis)
                a1.Add(f.Name);
            foreach (PropertyInfo p in pis)
                a1.Add(p.Name);
            foreach (string fieldOrPropertyName in a1)
            {
                // Members that resolve to null are skipped entirely.
                var obx = ModuleDescription.GetFieldOrProperty(m_pars, fieldOrPropertyName);
                FBDescription fbd = null;
                if (obx != null)
                {
                    // Single objects are tested by type first; arrays are then classified by the
                    // type of element 0. An empty array reaching these tests makes GetValue(0)
                    // throw IndexOutOfRangeException.
                    if (obx is FunctionalBlockType)
                    {
                        fbd = new FBDescription(obx as FunctionalBlockType);
                        m_ht.Add(fieldOrPropertyName, fbd);
                    }
                    else if (obx is FBFanType)
                    {
                        fbd = new FBDescription(obx as FBFanType);
                        m_ht.Add(fieldOrPropertyName, fbd);
                    }
                    else if (obx is Array && (obx as Array).GetValue(0) is TSENSORType)
                    {
                        foreach (TSENSORType t in (obx as Array))
                        {
                            fbd = new TSensorDescription(t);
                            // INDEX "2" gives key "TSENSOR#2"; Hashtable.Add throws
                            // ArgumentException on a repeated key, so two sensors with the same
                            // INDEX abort construction.
                            m_ht.Add("TSENSOR#" + t.INDEX, fbd);
                        }
                    }
                    else if (obx is Array && (obx as Array).GetValue(0) is CBUSParameterDefinitionType)
                    {
                        // Every definition in the array is registered.
                        foreach (CBUSParameterDefinitionType ps in (obx as Array))
                        {
                        var name = ps.Name;
                        // Definition names must be unique within the station, because Add throws
                        // on a duplicate.
                        m_cbs.Add(name, ps);
                        // Scans the whole value list for each definition and matches by Name. A
                        // definition with no matching value gets no entry in m_cbs_vals, so
                        // OpModes returns null for it.
                        foreach (CBUS_ParameterType cbp in _cbps)
                        {
                            if (name != cbp.Name)
                                continue;
                            if (!m_cbs_vals.ContainsKey(name))
                                m_cbs_vals.Add(name, new Hashtable());
                            var ht = (Hashtable)m_cbs_vals[name];
                            var modeKey = cbp.OpModeKey;
                            // A value with no mode key applies to every mode and is stored under
                            // the single key "ALL_MODES".
                            if (modeKey == "" || modeKey == null)
                            {
                                modeKey = "ALL_MODES";
                                // Int32.Parse throws FormatException when Value is not an integer,
                                // which fails the whole station.
                                ht.Add(modeKey, Int32.Parse(cbp.Value));
                            }
                            else
                            {
                                // Mode key "A;B" with Value "7" gives A→7 and B→7. A trailing ';'
                                // adds an empty key. The same mode appearing twice for one
                                // parameter throws on Add.
                                var q = modeKey.Split((";").ToCharArray());
                                foreach (var w in q)
                                    ht.Add(w, Int32.Parse(cbp.Value));
                            }
                        }
                        }
                    }
                    else if (obx is Array && (obx as Array).GetValue(0) is AD0GN_ParametersType)
                    {
                        // Keyed by the entry's Value; the A and B coefficients are packed into a
                        // VD2.
                        foreach (AD0GN_ParametersType ap in (obx as Array))
                            m_params.Add(ap.Value, new norlania.lib.math.geom.VD2(ap.A, ap.B));
                    }
                    else if (obx is Array && (obx as Array).GetValue(0) is ADC10_ParametersType)
                    {
                        // Keyed by Channel, so channels must be unique; the whole entry is kept as
                        // an ADC10_Parameter.
                        foreach (ADC10_ParametersType ap in (obx as Array))
                            m_htADC10.Add(ap.Channel, new ADC10_Parameter(ap.A, ap.B, ap.Channel, ap.Units, ap.Descr));
                    }
                    else if (obx is Array)
                        continue;
                    else if (fieldOrPropertyName == "FBAudioIndicator")
                    {
                        fbd = new FBDescription(obx as FBAudioIndicatorType);
                        m_ht.Add(fieldOrPropertyName, fbd);
                    }
                    else if (fieldOrPropertyName == "FBCBUSDataStream")
                    {
                        fbd = new FBCBUSDataStreamDescription(obx as FBCBUSDataStreamType);
                        m_ht.Add(fieldOrPropertyName, fbd);
                    }
                    else if (fieldOrPropertyName == "DECI")
                        m_params.Add(fieldOrPropertyName, (int)obx);
                    else if (fieldOrPropertyName == "FBBattery")
                    {
                        fbd = new FBDescription(obx as FBBatteryType);
                        m_ht.Add(fieldOrPropertyName, fbd);
                    }
                }
            } // foreach (fieldOrPropertyName)
        }

        /// <summary>
        /// Returns the live table rather than a copy; changes made by callers are visible to this
        /// station.
        /// </summary>
        public virtual Hashtable ADC10Parameters()
        {
            return m_htADC10;
        }
        public virtual Object OptionalParameters()
        {
            return m_params;
        }
        public virtual bool Enabled { get { return m_pars.Enabled; } }
        public virtual int Diag { get { return m_pars.DIAG; } }
        public virtual String Name { get { return m_name; } }
        public virtual Int32 SerialNumber { get { return 0; } }
        public virtual melvania.lib.Interfaces.CBUS_ID ID
        {
            get
            {
                // Converts between the generated enum and the interface enum by member name, so
                // both enums must spell their members the same way, or Enum.Parse throws
                // ArgumentException. An unspecified ID yields CLASS1.
                return m_pars.CBUS_IDSpecified ? (CBUS_ID)Enum.Parse(typeof(CBUS_ID), m_pars.CBUS_ID.ToString()) : CBUS_ID.CLASS1;
            }
        }
        public virtual melvania.lib.Interfaces.CBUS_A ADDR
        {
            get
            {
                // Same name-based conversion as ID; an unspecified address yields A0.
                return m_pars.MODULE_ADDRSpecified ? (CBUS_A)Enum.Parse(typeof(CBUS_A), m_pars.MODULE_ADDR.ToString()) : CBUS_A.A0;
            }
        }
        public virtual int Version
        {
            get
            {
                // The Specified flag from the XML model distinguishes an absent attribute, which
                // is reported as 0.
                if (!m_pars.FIRMWARE_VERSpecified) return 0;
                return m_pars.FIRMWARE_VER;
            }
        }
        public virtual int FIRMWARE_CSM
        {
            get
            {
                if (!m_pars.FIRMWARE_CSMSpecified) return 0;
                return m_pars.FIRMWARE_CSM;
            }
        }
        /// <summary>
        /// Returns null for an unknown name, because the Hashtable indexer returns null, and also
        /// when the stored object is not an IFBDescription.
        /// </summary>
        public virtual IFBDescription GetFBDescription(string name)
        {
            return m_ht[name] as IFBDescription;
        }
        /// <summary>
        /// Picks the TSensorDescription entries out of m_ht. The list order follows Hashtable
        /// enumeration, which is unspecified. Role is converted by enum name and Idx must parse as
        /// an int.
        /// </summary>
        public List<TSensorDescr> EnumerateTSensors()
        {
            var retval = new List<TSensorDescr>();
            foreach (var iFBDesc in m_ht.Values)
            {
                var tsMod = iFBDesc as TSensorDescription;
                if (tsMod != null)
                {
                    var tsDescrStruct = new TSensorDescr();
                    tsDescrStruct.Role = (melvania.sc.ScanLib.TSensor)Enum.Parse(typeof(melvania.sc.ScanLib.TSensor), tsMod.Role.ToString());
                    tsDescrStruct.Index = Int32.Parse(tsMod.Idx);
                    retval.Add(tsDescrStruct);
                }
            }
            return retval;
        }
        /// <summary>
        /// Returns null when the parameter has no recorded values.
        /// </summary>
        public Hashtable OpModes(string param_name)
        {
            return m_cbs_vals[param_name] as Hashtable;
        }
    }

    /// <summary>
    /// Adds only the IFSynthStationDescription interface; all data comes from the base constructor.
    /// </summary>
    class FSynthStationDescription : StationDescription, IFSynthStationDescription
    {
        internal FSynthStationDescription(string _name, CBUSStationType pars, CBUS_ParameterType[] _cbps)
            : base(_name, pars, _cbps)
        {
        }
    }
    /// <summary>
    /// Read-only view of one oscillator definition. Each enum-valued property converts by member
    /// name on every read.
    /// </summary>
    class Oscillator : IOscillator
    {
        private OscillatorType m_o;
        internal Oscillator(OscillatorType _o)
        {
            m_o = _o;
        }
        public OscID ID
        {
            get
            {
                var t = m_o.OscID;
                return (OscID)Enum.Parse(typeof(OscID), t.ToString());
            }
        }
        public int DividerMax
        {
            get { return m_o.DividerMax; }
        }
        public int DividerMin
        {
            get { return m_o.DividerMin; }
        }
        public int MultiplierMax
        {
            get { return m_o.MultiplierMax; }
        }
        public int MultiplierMin
        {
            get { return m_o.MultiplierMin; }
        }
        public double ReferenceHigh
        {
            get { return m_o.ReferenceHigh; }
        }
        public double ReferenceLow
        {
            get { return m_o.ReferenceLow; }
        }
        public Activity Activity
        {
            get
            {
                var t = m_o.OscActivity;
                return (Activity)Enum.Parse(typeof(Activity), t.ToString());
            }
        }
        public OscRole Role
        {
            get
            {
                var t = m_o.OscRole;
                return (OscRole)Enum.Parse(typeof(OscRole), t.ToString());
            }
        }
        /// <summary>
        /// Builds a new wrapper array on each call, so callers do not share the result.
        /// </summary>
        public IOutputDivider[] GetOutputDividers()
        {
            var a = m_o.OutputDivider;
            var res = new OutputDivider[a.Length];
            for (int i = 0; i < a.Length; i++)
                res[i] = new OutputDivider(a[i]);
            return res;
        }
    }
    class OutputDivider : IOutputDivider
    {
        private OutputDividerType m_o;
        internal OutputDivider(OutputDividerType _o)
        {
            m_o = _o;
        }
        public int DivK { get { return m_o.DivK; } }
        public double HighFrequencyLimit { get { return m_o.HighFrequencyLimit; } }
        public double LowFrequencyLimit { get { return m_o.LowFrequencyLimit; } }
    }
    /// <summary>
    /// Holds the filter range object without exposing any of its members.
    /// </summary>
    class FilterRange : IFilterRange
    {
        private FilterRangeType m_f;
        internal FilterRange(FilterRangeType _f)
        {
            m_f = _f;
        }
    }
    /// <summary>
    /// Synthesizer station that also exposes its oscillators and modulation filter ranges.
    /// </summary>
    class FSynthStationDescriptionEx : FSynthStationDescription, IFSynthStationDescriptionEx
    {
        private SYNTHESIZERType m_sy;
        internal FSynthStationDescriptionEx(string _name,
                                            CBUSStationType pars,
                                            CBUS_ParameterType[] _cbps)
            : base(_name, pars, _cbps)
        {
            // Throws InvalidCastException unless the station is a SYNTHESIZERType; ProcessorDescr
            // only takes this path for synthesizers.
            m_sy = (SYNTHESIZERType)pars;
        }
        /// <summary>
        /// Wraps each oscillator in a new array on every call.
        /// </summary>
        public IOscillator[] GetOscillators()
        {
            var o = m_sy.Oscillators;
            var res = new Oscillator[o.Length];
            for (int i = 0; i < o.Length; i++) res[i] = new Oscillator(o[i]);
            return res;
        }
        public IFilterRange[] GetFilterRanges()
        {
            var o = m_sy.ModulationFilter;
            var res = new FilterRange[o.Length];
            for (int i = 0; i < o.Length; i++) res[i] = new FilterRange(o[i]);
            return res;
        }
    }
    /// <summary>
    /// Collection of station descriptions for one processor, built by reflection over the processor
    /// object's public fields and properties.
    /// </summary>
    class ProcessorDescr : IProcessorDescr
    {
        private ProcessorsType m_pd;
        private Hashtable m_ht;
        internal ProcessorDescr(ProcessorsType _pd, CBUS_ParameterType[] _cbp)
        {
            m_pd = _pd;
            m_ht = new Hashtable();
            var fis = m_pd.GetType().GetFields();
            var pis = m_pd.GetType().GetProperties();
            var a1 = new ArrayList();
            foreach (var f in fis) a1.Add(f.Name);
            foreach (var p in pis) a1.Add(p.Name);
            foreach (string fieldOrPropertyName in a1)
            {
                // Members that are not CBUSStationType yield null here and are skipped.
                var station =
                    ModuleDescription.GetFieldOrProperty(m_pd, fieldOrPropertyName) as CBUSStationType;
                if (station != null)
                {
                    StationDescription sd;
                    // Only S3DLx stations get the synthesizer subclass; the other recognised types
                    // all get a plain StationDescription.
                    if (station is S3DLxType)
                    {
                        sd = new FSynthStationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is S3DOType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is S3DEType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is S3DFType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is CPU1Type)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is LSFTYType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is PWRType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is PWRBW64Type)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is ADCCBUSType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is TSTType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is SYNTHESIZERType)
                    {
                        // Synthesizers are keyed and named by their module address string instead
                        // of the member name. The continue skips the shared Add below, so two
                        // synthesizers with the same address throw on Add.
                        var st = (SYNTHESIZERType)station;
                        var key = st.MODULE_ADDR.ToString();
                        sd = new FSynthStationDescriptionEx(key, station, _cbp);
                        m_ht.Add(key, sd);
                        continue;
                    }

                    else if (station is ThermoType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else if (station is INCLINOMETERType)
                    {
                        sd = new StationDescription(fieldOrPropertyName, station, _cbp);
                    }

                    else throw new Exception("invalid station:" + fieldOrPropertyName);
                    // For non-synthesizer stations sd.Name equals the member name, so keys follow
                    // the member names.
                    m_ht.Add(sd.Name, sd);
                }
            }
        }

        /// <summary>
        /// Exposes the live table, which callers can modify.
        /// </summary>
        public virtual Hashtable StationsDescriptions
        {
            get { return m_ht; }
        }
        /// <summary>
        /// Null when the name is unknown or the stored object is not an IStationDescription.
        /// </summary>
        public virtual IStationDescription GetStation(string name)
        {
            var res = m_ht[name] as IStationDescription;
            return res;
        }
    }
    /// <summary>
    /// Base adapter for a functional block object. The Name and Enabled members read it by
    /// reflection, so they work for any generated block type.
    /// </summary>
    class FBlock : IFBlock
    {
        protected object m_ob;
        internal FBlock(object _ob)
        {
            m_ob = _ob;
        }
        public virtual string Name
        {
            get
            {
                // Relies on ToString returning the full type name: "x.y.FBFanType" gives j at the
                // last '.' and k at "Type", which yields "FBFan". A name without "Type" after the
                // last dot makes Substring throw.
                string s = m_ob.ToString();
                int j = s.LastIndexOf('.');
                int k = s.LastIndexOf("Type");
                var ss = s.Substring(j + 1, k - j - 1);
                return ss;
            }
        }
        public virtual bool Enabled
        {
            get
            {
                // Reports false unless EnabledSpecified is true; both members must exist and hold
                // bools for the casts to succeed.
                if (!(bool)ModuleDescription.GetFieldOrProperty(m_ob, "EnabledSpecified")) return false;
                return (bool)ModuleDescription.GetFieldOrProperty(m_ob, "Enabled");
            }
        }
    }
    /// <summary>
    /// Adapter for DSP global data that also poses as a module description with fixed identity
    /// values.
    /// </summary>
    class FBlockDsp : IFBlockDsp, melvania.lib.Interfaces.IModuleDescription
    {
        protected object m_ob;
        internal FBlockDsp(object _ob)
        {
            m_ob = _ob;
        }
        public virtual string Name
        {
            get
            {
                string s = m_ob.ToString();
                int j = s.LastIndexOf('.');
                int k = s.LastIndexOf("Type");
                var ss = s.Substring(j + 1, k - j - 1);
                return ss;
            }
        }
        public int SerialNumber
        {
            get
            {
                return 0;
            }
        }
        public string Id
        {
            get
            {
                return "";
            }
        }
        public string Description
        {
            get
            {
                return "DspGlobalData";
            }
        }
        public int Version
        {
            get
            {
                return 0;
            }
        }
        public virtual bool Enabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Computed on each read from the wrapped object's currently specified properties.
        /// </summary>
        public Dictionary<string, object> GlobalSetup
        {
            get
            {
                return SpecifiedProperties(m_ob);
            }
        }
        /// <summary>
        /// Builds a map of the properties whose "Specified" companion is true, keyed by the base
        /// name. Null input returns null.
        /// </summary>
        public Dictionary<string, object> SpecifiedProperties(object t)
        {
            if (t == null)
                return null;
            var spec = "Specified";
            var speclen = spec.Length;
            // Reads every public property. A property that needs index arguments makes GetValue
            // throw.
            var d = t.GetType().GetProperties().ToDictionary(fi => fi.Name, fi => fi.GetValue(t, null));
            // Every property whose name ends in "Specified" is cast to bool, so a non-bool one
            // throws InvalidCastException.
            var r = from x in d.Keys where x.EndsWith(spec) && (bool)d[x] select x;
            // "GainSpecified" = true produces key "Gain" with the value of property Gain. A
            // "Specified" property without a matching base property throws KeyNotFoundException.
            var d2 = r.Select(x => x.Substring(0, x.Length - speclen)).ToDictionary(x => x, x => d[x]);
            return d2;
        }
    }

    /// <summary>
    /// Camera block whose HAngle requires the wrapped object to be an FBOlympusCameraType; other
    /// types throw InvalidCastException on read.
    /// </summary>
    class FBCameraData : FBlock, IFBCameraData
    {

        internal FBCameraData(object _ob)
            : base(_ob)
        {
        }
        public virtual double HAngle
        {
            get
            {
                var fb = (FBOlympusCameraType)m_ob;
                return fb.HAngle;
            }
        }
    }
    /// <summary>
    /// Read-through wrapper over one BlueFox3 camera entry.
    /// </summary>
    public class FBBlueFox3CameraData : IUSBCameraData
    {
        FBBlueFox3CameraType m_descr;
        public FBBlueFox3CameraData(FBBlueFox3CameraType _descr)
        {
            m_descr = _descr;
        }
        public string Type { get { return m_descr.Type; } }
        public string Name { get { return m_descr.Name; } }
        public string SelectKey { get { return m_descr.SelectKey; } }
        public double HAngle { get { return m_descr.HAngle; } }
        public double DirAngle { get { return m_descr.DirAngle; } }
    }
    /// <summary>
    /// Read-through wrapper over one DMM camera entry.
    /// </summary>
    public class FBDMMCameraData : IUSBCameraData
    {
        FBDMMCameraType m_descr;
        public FBDMMCameraData(FBDMMCameraType _descr)
        {
            m_descr = _descr;
        }
        public string Type { get { return m_descr.Type; } }
        public string Name { get { return m_descr.Name; } }
        public string SelectKey { get { return m_descr.SelectKey; } }
        public double HAngle { get { return m_descr.HAngle; } }
        public double DirAngle { get { return m_descr.DirAngle; } }
    }
    /// <summary>
    /// Camera set that wraps each BlueFox3 camera and reports the smallest horizontal angle among
    /// them.
    /// </summary>
    class FBBlueFox3CameraSetData : FBlock, IFBCameraSetData, IFBCameraData
    {
        public USBCameraData[] m_cam;
        double minHangle;
        internal FBBlueFox3CameraSetData(object _ob)
            : base(_ob)
        {
            var fb = m_ob as FBBlueFox3CameraSetType;
            // A wrong object type or a missing Camera array leaves m_cam null and minHangle at 0.
            if (fb == null)
                return;
            if (fb.Camera != null)
            {
                var n = fb.Camera.Length;
                m_cam = new USBCameraData[n];
                for (int x = 0; x < n; x++)
                    m_cam[x] = new USBCameraData(new FBBlueFox3CameraData(fb.Camera[x]));
                if (n > 0)
                    minHangle = fb.Camera.Min(c => c.HAngle);
            }
        }
        public USBCameraData[] Cameras
        {
            get
            {
                return m_cam;
            }
        }
        public double HAngle
        {
            get
            {
                return minHangle;
            }
        }
    }
    /// <summary>
    /// Camera set that wraps each DMM camera. A wrong object type or a missing DMMCamera array
    /// leaves Cameras null.
    /// </summary>
    class FBDMMCameraSetData : FBlock, IFBCameraSetData, IFBCameraData
    {
        public USBCameraData[] m_cam;
        double minHangle;
        internal FBDMMCameraSetData(object _ob)
            : base(_ob)
        {
            var fb = m_ob as FBDMMCameraSetType;
            if (fb == null)
                return;
            if (fb.DMMCamera != null)
            {
                var n = fb.DMMCamera.Length;
                m_cam = new USBCameraData[n];
                for (int x = 0; x < n; x++)
                    m_cam[x] = new USBCameraData(new FBDMMCameraData(fb.DMMCamera[x]));
            }
        }

        public USBCameraData[] Cameras
        {
            get
            {
                return m_cam;
            }
        }
        public double HAngle
        {
            get
            {
                return minHangle;
            }
        }
    }
    /// <summary>
    /// HV correction settings, read from and written to the first entry of the wrapped object's
    /// Parameters array.
    /// </summary>
    class HVData : FBlock, IHVData, IFBlock
    {
        /// <summary>
        /// Fallback values returned when there is no parameter entry; T0 falls back to 24.
        /// </summary>
        double m_A, m_B, m_T0 = 24;
        int m_HV_V0;
        HVCorrectionPCType m_t;
        public bool HasAutoMode
        {
            get { return m_t.HasAutoMode; }
        }
        public bool Auto
        {
            get { return m_t.Auto; }
        }

        /// <summary>
        /// Hides FBlock.Enabled to add a setter. The setter marks EnabledSpecified first, so that
        /// the base getter then reports the stored value instead of false.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                ModuleDescription.SetFieldOrProperty(m_ob, "EnabledSpecified", true);
                ModuleDescription.SetFieldOrProperty(m_ob, "Enabled", value);
            }
        }

        internal HVData(HVCorrectionPCType _t)
            : base(_t)
        {
            m_t = _t;
        }
        public double A
        {
            get
            {
                // Only Parameters[0] is used. When that array is empty, setters are dropped and
                // getters return the fallback fields, which no setter ever writes.
                return m_t != null && m_t.Parameters.Length > 0 ? m_t.Parameters[0].HV_A : m_A;
            }
            set
            {
                if (m_t != null && m_t.Parameters.Length > 0) m_t.Parameters[0].HV_A = value;
            }
        }
        public double B
        {
            get
            {
                return m_t != null && m_t.Parameters.Length > 0 ? m_t.Parameters[0].HV_B : m_B;
            }
            set
            {
                if (m_t != null && m_t.Parameters.Length > 0) m_t.Parameters[0].HV_B = value;
            }
        }
        public double T0
        {
            get
            {
                return m_t != null && m_t.Parameters.Length > 0 ? m_t.Parameters[0].HV_T0 : m_T0;
            }
            set
            {
                if (m_t != null && m_t.Parameters.Length > 0) m_t.Parameters[0].HV_T0 = value;
            }
        }
        public int HV_V0
        {
            get
            {
                return m_t != null && m_t.Parameters.Length > 0 ? m_t.Parameters[0].HV_V0 : m_HV_V0;
            }
            set
            {
                if (m_t != null && m_t.Parameters.Length > 0) m_t.Parameters[0].HV_V0 = value;
            }
        }
    }
    /// <summary>
    /// Functional block exposing a mirror mark array held in its own field.
    /// </summary>
    class FMirrorBlock : FBlock
    {
        double[] m_MirrorMark;
        internal FMirrorBlock(object pars)
            : base(pars)
        {
        }
        public virtual double[] MirrorMarks
        {
            get
            {
                return m_MirrorMark;
            }
        }
    }
    /// <summary>
    /// Accepts either motor parameter type. The private T property casts to TmlMotorsType, so it is
    /// valid only for an instance built from the first constructor.
    /// </summary>
    class FSphericalBlock : FMirrorBlock, IFSphericalBlock, IFBlock
    {
        TmlMotorsType T
        {
            get { return (TmlMotorsType)m_ob; }
        }

        internal FSphericalBlock(TmlMotorsType pars)
            : base(pars)
        {
        }

        internal FSphericalBlock(DspMotorsType pars)
            : base(pars)
        {
        }

    }
    /// <summary>
    /// Spherical-block interface implemented over an OEM deflection parameter object.
    /// </summary>
    class FOEMBlock : FMirrorBlock, IFSphericalBlock, IFBlock
    {
        TmlMotorsType T
        {
            get { return (TmlMotorsType)m_ob; }
        }

        internal FOEMBlock(OEMDeflectionTypeA pars)
            : base(pars)
        {
        }
    }
}
