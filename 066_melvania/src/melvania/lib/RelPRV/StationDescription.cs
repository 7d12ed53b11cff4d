/*
 * Builds read-only description objects over deserialized configuration types and hands them out
 * through interfaces. ProcessorDescr uses reflection over a ProcessorsType to find each station
 * member, wraps it in a StationDescription or one of its synthesizer subclasses, and keys it by
 * name. Each StationDescription in turn reflects over its station's members and sorts functional
 * blocks, temperature sensors, parameter definitions with per-mode values, and ADC and AD0GN
 * entries into hashtables that its accessors return. The remaining classes wrap single
 * deserialized objects, such as oscillators, dividers, cameras and HV correction data, forward
 * their properties, and convert enum values between types by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;
using melvania.sc.ScanLib;
using norlania.lib.math.geom;
 
namespace melvania.lib.RelPRV
{
    /// <summary>
    /// Description of one station. The constructor fills every lookup table once, and the accessors
    /// only read those tables or the wrapped station object.
    /// </summary>
    class StationDescription : IStationDescription, IParamsDescription
    {
        /// <summary>
        /// Deserialized station object; the properties below read directly from it.
        /// </summary>
        protected CBUSStationType m_pars;
        protected string m_name;
        /// <summary>
        /// Maps a member name, or "TSENSOR#" plus a sensor index, to an FBDescription or a
        /// TSensorDescription.
        /// </summary>
        protected Hashtable m_ht;
        /// <summary>
        /// ADC10_Parameter entries keyed by their Channel value.
        /// </summary>
        protected Hashtable m_htADC10;
        /// <summary>
        /// Parameter definitions keyed by their Name.
        /// </summary>
        protected Hashtable m_cbs;
        /// <summary>
        /// Maps a parameter name to an inner Hashtable that maps an operation-mode key to an int
        /// value.
        /// </summary>
        protected Hashtable m_cbs_vals;
        /// <summary>
        /// Mixed-key table: AD0GN entries keyed by their Value and mapped to a VD2 of (A, B), plus
        /// the key "DECI" mapped to an int.
        /// </summary>
        protected Hashtable m_params;
 
        /// <summary>
        /// Leaves every field unset; none of the tables is created.
        /// </summary>
        internal StationDescription()
        {
        }
 
        /// <summary>
        /// Walks every public field and property of pars by name and files each non-null value into
        /// one of the tables according to its runtime type, or in some cases its member name.
        /// Hashtable.Add throws on a duplicate key, so two sensors with the same INDEX, or two
        /// definitions with the same Name, make construction fail.
        /// </summary>
        internal StationDescription(string name, CBUSStationType pars, CBUS_ParameterType[] _cbps)
        {
            m_pars = pars;
            m_name = name;
            m_ht = new Hashtable();
            m_cbs = new Hashtable();
            m_cbs_vals = new Hashtable();
            m_params = new Hashtable();
            m_htADC10 = new Hashtable();
 
            // Reflection runs over the runtime type of pars, so members added by a derived station
            // type are picked up as well.
            System.Reflection.FieldInfo[] fi = m_pars.GetType().GetFields();
            System.Reflection.PropertyInfo[] pi = m_pars.GetType().GetProperties();
            ArrayList al = new ArrayList();
            // Field names come first, then property names; the branch a value takes depends only
            // on its own type or name, not on this order.
            foreach (var i in fi) al.Add(i.Name);
            foreach (var i in pi) al.Add(i.Name);
 
            foreach(var o in al)
            {
                // Reads the current value of the member named o from the station object.
                object fldob = ModuleDescription.GetFieldOrProperty(m_pars, (string)o);
                FBDescription fbd = null;
                if(fldob != null)
                {
                    // Type tests come before the name tests, so a member whose value is a
                    // FunctionalBlockType, an FBFanType or an Array is handled here whatever its
                    // name.
                    if (fldob is FunctionalBlockType)
                    {
                        fbd = new FBDescription(fldob as FunctionalBlockType);
                        m_ht.Add((string)o, fbd);
                    }
                    else if (fldob is FBFanType)
                    {
                        fbd = new FBDescription(fldob as FBFanType);
                        m_ht.Add((string)o, fbd);
                    }
                    else if (fldob is Array)
                    {
                        Array arr = fldob as Array;
                        // The first element decides how the whole array is read, so the array must
                        // hold at least one element and the foreach casts below require every
                        // element to be of that same type.
                        object e = arr.GetValue(0);
                        if (e is TSENSORType)
                        {
                            foreach (TSENSORType ts in fldob as Array)
                            {
                                fbd = new TSensorDescription(ts);
                                // Sensors are keyed by index rather than by member name, so
                                // several sensors from one array stay distinct: an INDEX of 3
                                // gives the key "TSENSOR#3".
                                m_ht.Add("TSENSOR#" + ts.INDEX, fbd);
                            }
                        }
                        else if (e is CBUSParameterDefinitionType)
                        {
                            // Every CBUSParameterDefinitionType of the array is registered; the
                            // values of each are taken from every entry of _cbps whose Name
                            // matches, so _cbps must not be null when such an array is
                            // present.
                            foreach (CBUSParameterDefinitionType cbs in arr)
                            {
                            string n = cbs.Name;
                            // The definition is registered even when no entry of _cbps matches it;
                            // OpModes then returns null for that name.
                            m_cbs.Add(n, cbs);
                            foreach (CBUS_ParameterType cbp in _cbps)
                            {
                                if (n == cbp.Name)
                                {
                                    // The inner table is created on the first matching entry only,
                                    // so later entries with the same Name add their modes to it.
                                    if (!m_cbs_vals.ContainsKey(n)) m_cbs_vals.Add(n, new Hashtable());
                                    Hashtable htb = (Hashtable)m_cbs_vals[n];
                                    string modekeys = cbp.OpModeKey;
                                    // A null or empty OpModeKey files the value under the single
                                    // key "ALL_MODES".
                                    if (modekeys == "" || modekeys == null) // all operation modes
                                    {
                                        modekeys = "ALL_MODES";
                                        // int.Parse throws on a Value that is not an integer, and
                                        // Add throws if two entries for one name both apply to all
                                        // modes.
                                        htb.Add(modekeys, int.Parse(cbp.Value));
                                    }
                                    else
                                    {
                                        // Each semicolon-separated key gets the same value: an
                                        // OpModeKey of "M1;M2" with Value "5" yields {M1: 5, M2:
                                        // 5}.
                                        foreach (string ss in modekeys.Split(';'))
                                        {
                                            htb.Add(ss, int.Parse(cbp.Value));
                                        }
                                    }
                                }
                            }
                            }
                        }
                        else if (e is AD0GN_ParametersType)
                        {
                            foreach(AD0GN_ParametersType ad0 in fldob as Array)
                            {
                                // Keyed by the entry's Value, and stored alongside the "DECI"
                                // entry in the same table.
                                m_params.Add(ad0.Value, new VD2(ad0.A, ad0.B));
                            }
                        }
                        else if (e is ADC10_ParametersType)
                        {
                            foreach (ADC10_ParametersType ad in fldob as Array)
                            {
                                // The Channel becomes the key, and Add throws if two entries share
                                // a channel.
                                m_htADC10.Add(ad.Channel, new ADC10_Parameter(ad.A, ad.B, ad.Channel, ad.Units, ad.Descr));
                            }
                        }
                    }
                    else if (o as string == "FBAudioIndicator")
                    {
                        // This member and the ones below are recognized by name, because their
                        // values match none of the type tests above.
                        fbd = new FBDescription(fldob as FBAudioIndicatorType);
                        m_ht.Add(o, fbd);
                    }
                    else if (o as string == "FBCBUSDataStream")
                    {
                        fbd = new FBCBUSDataStreamDescription(fldob as FBCBUSDataStreamType);
                        m_ht.Add(o, fbd);
                    }
                    else if (o as string == "DECI")
                    {
                        // Unboxing with (int) requires that the stored value is exactly a boxed
                        // int.
                        m_params.Add(o, (int)fldob);
                    }
                    else if (o as string == "FBBattery")
                    {
                        fbd = new FBDescription(fldob as FBBatteryType);
                        m_ht.Add(o, fbd);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the table instance itself, so changes made by a caller are seen by this
        /// description too.
        /// </summary>
        public virtual Hashtable ADC10Parameters()
        {
            return m_htADC10;
        }
        /// <summary>
        /// Returns the m_params table typed as object; callers must cast it back to Hashtable.
        /// </summary>
        public virtual object OptionalParameters()
        {
            return m_params;
        }
        public virtual bool Enabled
        {
            get
            {
                return m_pars.Enabled;
            }
        }
        public virtual int Diag
        {
            get
            {
                // DIAG is cast to int, so its underlying numeric value is returned rather than its
                // name.
                return (int)m_pars.DIAG;
            }
        }
        public virtual string Name
        {
            get
            {
                return m_name;
            }
        }
 
        /// <summary>
        /// Always returns 0, whatever the station holds.
        /// </summary>
        public virtual int SerialNumber
        {
            get
            {
                return 0;
            }
        }
 
        public virtual CBUS_ID ID
        {
            get
            {
                // Converts between the two enum types by name: the member name of m_pars.CBUS_ID
                // is parsed into CBUS_ID, so both enums must declare that name or Enum.Parse
                // throws. When the value is not specified, the result is CBUS_ID.None.
                return m_pars.CBUS_IDSpecified ? (CBUS_ID)Enum.Parse(typeof(CBUS_ID), m_pars.CBUS_ID.ToString()) : CBUS_ID.None;
            }
        }
        public virtual CBUS_A ADDR
        {
            get
            {
                // Same name-based conversion as ID, falling back to CBUS_A.None.
                return m_pars.MODULE_ADDRSpecified ? (CBUS_A)Enum.Parse(typeof(CBUS_A), m_pars.MODULE_ADDR.ToString()) : CBUS_A.None;
            }
        }
        public virtual int Version
        {
            get
            {
                // An unspecified firmware version reads as 0.
                return  m_pars.FIRMWARE_VERSpecified ? (int)m_pars.FIRMWARE_VER : 0;
 
            }
        }
 
        public virtual int FIRMWARE_CSM
        {
            get
            {
                return m_pars.FIRMWARE_CSMSpecified ? m_pars.FIRMWARE_CSM : 0;
            }
        }
 
        /// <summary>
        /// Returns null for an unknown name, because the Hashtable indexer yields null for a
        /// missing key.
        /// </summary>
        public virtual IFBDescription GetFBDescription(string name)
        {
            return m_ht[name] as IFBDescription;
        }
 
        /// <summary>
        /// Builds a new list from the TSensorDescription entries of m_ht only; entries for
        /// functional blocks are skipped. The order follows Hashtable enumeration, not the sensor
        /// indices.
        /// </summary>
        public List<TSensorDescr> EnumerateTSensors()
        {
            List<TSensorDescr> lTsensorDescr = new List<TSensorDescr>();
            foreach (object o in m_ht.Values)
            {
                TSensorDescription d = o as TSensorDescription;
                if (d != null)
                {
                    TSensorDescr _tsd = new TSensorDescr();
                    // Role is converted by enum name, and Idx must parse as an int, or the call
                    // throws.
                    _tsd.Role = (TSensor)(Enum.Parse(typeof(TSensor), d.Role.ToString()));
                    _tsd.Index = int.Parse(d.Idx);
                    lTsensorDescr.Add(_tsd);
                }
            }
            return lTsensorDescr;
        }
 
        /// <summary>
        /// Returns the mode-key-to-value table for a parameter, or null when no _cbps entry named
        /// param_name was found.
        /// </summary>
        public Hashtable OpModes(string param_name)
        {
            return m_cbs_vals[param_name] as Hashtable;
        }
    }
 
    /// <summary>
    /// Adds no behavior to StationDescription; ProcessorDescr builds it for S3DLxType stations so
    /// that they also expose IFSynthStationDescription.
    /// </summary>
    class FSynthStationDescription : StationDescription, IFSynthStationDescription 
    {
        internal FSynthStationDescription(string _name, CBUSStationType pars, CBUS_ParameterType[] _cbps)
            : base(_name, pars, _cbps)
        {
        }
    }
 
    /// <summary>
    /// Read-only view over one OscillatorType, with the enum-typed properties converted by member
    /// name.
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
                OscIDType oi = m_o.OscID;
                // Enum.Parse throws if OscID has no member with the same name as the OscIDType
                // value.
                return (OscID)(Enum.Parse(typeof(OscID), oi.ToString()));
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
                OscActivityType at = m_o.OscActivity;
                return (Activity)Enum.Parse(typeof(Activity), at.ToString());
            }
        }
 
        public OscRole Role
        {
            get 
            {
                OscRoleType at = m_o.OscRole;
                return (OscRole)Enum.Parse(typeof(OscRole), at.ToString());
            }
        }
 
        /// <summary>
        /// Returns a new array of wrappers on each call; the wrappers refer to the
        /// OutputDividerType objects of m_o.
        /// </summary>
        public IOutputDivider[] GetOutputDividers()
        {
            OutputDividerType[] odividers = m_o.OutputDivider;
            OutputDivider[] r_odividers = new OutputDivider[odividers.Length];
            for (int i = 0; i < odividers.Length; i++)
            {
                r_odividers[i] = new OutputDivider(odividers[i]);
            }
            return r_odividers;
        }
    }
 
    class OutputDivider : IOutputDivider
    {
        private OutputDividerType m_o;
        internal OutputDivider(OutputDividerType _o)
        {
            m_o = _o;
        }
        public int DivK
        {
            get { return m_o.DivK; }
        }
 
        public double HighFrequencyLimit
        {
            get { return m_o.HighFrequencyLimit; }
        }
 
        public double LowFrequencyLimit
        {
            get { return m_o.LowFrequencyLimit; }
        }
    }
 
    /// <summary>
    /// Holds a FilterRangeType and exposes no members of its own.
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
        internal FSynthStationDescriptionEx(string _name, CBUSStationType pars, CBUS_ParameterType[] _cbps)
            : base(_name, pars, _cbps)
        {
            // The cast requires pars to be a SYNTHESIZERType; ProcessorDescr creates this class
            // only for such stations.
            m_sy = (SYNTHESIZERType)pars;
        }
 
        /// <summary>
        /// Each call wraps the current Oscillators array into new Oscillator objects, one per
        /// element and in the same order.
        /// </summary>
        public IOscillator[] GetOscillators()
        {
            OscillatorType[] oscl = m_sy.Oscillators;
            Oscillator[] posc = new Oscillator[oscl.Length];
            for (int i = 0; i < oscl.Length; i++)
            {
                posc[i] = new Oscillator(oscl[i]);
            }
            return posc;
        }
        public IFilterRange[] GetFilterRanges()
        {
            FilterRangeType[] filtr = m_sy.ModulationFilter;
            FilterRange[] pfltr = new FilterRange[filtr.Length];
            for (int i = 0; i < filtr.Length; i++) pfltr[i] = new FilterRange(filtr[i]);
            return pfltr;
        }
    }
 
    /// <summary>
    /// Indexes every station of a ProcessorsType by name.
    /// </summary>
    class ProcessorDescr : IProcessorDescr
    {
        private ProcessorsType m_pd;
        private Hashtable m_ht;
 
        /// <summary>
        /// Reflects over the processor object's members, turns each CBUSStationType-valued member
        /// into a station description, and throws on a station type it does not know.
        /// </summary>
        internal ProcessorDescr(ProcessorsType _pd, CBUS_ParameterType[] _cbp)
        {
            m_pd = _pd;
            m_ht = new Hashtable();
            System.Reflection.FieldInfo[] fi = m_pd.GetType().GetFields();
            System.Reflection.PropertyInfo[] pi = m_pd.GetType().GetProperties();
            ArrayList al = new ArrayList();
            foreach (var i in fi) al.Add(i.Name);
            foreach (var i in pi) al.Add(i.Name);
            foreach (string o in al)
            {
                // Members whose value is null or not a CBUSStationType are skipped.
                CBUSStationType cs = ModuleDescription.GetFieldOrProperty(m_pd, o) as CBUSStationType;
                if (cs != null)
                {
                    StationDescription sd;
                    // The type tests run in order, so a station that matches an earlier test takes
                    // that branch.
                    if (cs is S3DLxType)
                    {
 
                        sd = new FSynthStationDescription(o, cs,_cbp);
                    }
                    else if (cs is S3DOType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
		    else if (cs is S3DEType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
		    else if (cs is S3DFType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else if (cs is CPU1Type)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else if (cs is LSFTYType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else if (cs is PWRType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else if (cs is PWRBW64Type)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else if (cs is ADCCBUSType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else if (cs is TSTType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else if (cs is SYNTHESIZERType)
                    {
                        SYNTHESIZERType ss = (SYNTHESIZERType)cs;
                        // A synthesizer is keyed by its MODULE_ADDR text instead of its member
                        // name, and that text also becomes the description's Name.
                        string newStationName = ss.MODULE_ADDR.ToString();
                        sd = new FSynthStationDescriptionEx(newStationName, ss, _cbp);
                        m_ht.Add(newStationName, sd);
                        // The entry is already added under its address key, so continue skips the
                        // common Add below, which would otherwise add it a second time and throw.
                        continue;
                    }
                    else if (cs is ThermoType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else if(cs is INCLINOMETERType)
                    {
                        sd = new StationDescription(o, cs, _cbp);
                    }
                    else
                    {
                        // Any other CBUSStationType stops construction with an exception that
                        // names the member.
                        throw new Exception("invalid station:" + o);
                    }
                    // For every branch that reaches here, sd.Name equals the member name o.
                    m_ht.Add(sd.Name, sd);
                }
            }
        }
        public virtual Hashtable StationsDescriptions
        {
            get { return m_ht; }
        }
 
        public virtual IStationDescription GetStation(string name)
        {
            return m_ht[name] as IStationDescription;
        }
    }
 
    /// <summary>
    /// Base wrapper for a functional block object; Name and Enabled are found through reflection,
    /// so any type that has the expected members works.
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
                // Takes the text between the last '.' and the last "Type". When ToString is not
                // overridden it returns the full type name, so "a.b.FBFanType" gives "FBFan".
                string s = m_ob.ToString();
                int i = s.LastIndexOf('.');
                int j = s.LastIndexOf("Type");
                return s.Substring(i + 1, j - i - 1);
            }
        }
 
        public virtual bool Enabled
        {
            get
            {
                // Both members are read through reflection, and the casts require that they hold
                // bool values.
                bool specified = (bool)ModuleDescription.GetFieldOrProperty(m_ob, "EnabledSpecified");
                // An Enabled value that is not marked as specified is treated as false.
                if (!specified) return false;
                return (bool)ModuleDescription.GetFieldOrProperty(m_ob, "Enabled");
 
            }
        }
    }
 
    /// <summary>
    /// The HAngle getter casts the wrapped object to FBOlympusCameraType.
    /// </summary>
    class FBCameraData : FBlock, IFBCameraData
    {
        internal FBCameraData(object _ob)
            : base(_ob)
        {
        }
 
        public virtual double HAngle
        {
            get { return ((FBOlympusCameraType)m_ob).HAngle; }
        }
    }
    /// <summary>
    /// Forwards the fields of one FBBlueFox3CameraType through the IUSBCameraData interface.
    /// </summary>
    public class FBBlueFox3CameraData : IUSBCameraData
    {
        private FBBlueFox3CameraType m_descr;
        public FBBlueFox3CameraData(FBBlueFox3CameraType _descr)
        {
            m_descr = _descr;
        }
 
        public string Type
        {
            get { return m_descr.Type; }
        }
 
        public string Name
        {
            get { return m_descr.Name; }
        }
 
        public string SelectKey
        {
            get { return m_descr.SelectKey; }
        }
 
        public double HAngle
        {
            get { return m_descr.HAngle; }
        }
 
        public double DirAngle
        {
            get { return m_descr.DirAngle; }
        }
    }
 
    /// <summary>
    /// Same pass-through as FBBlueFox3CameraData, over an FBDMMCameraType.
    /// </summary>
    public class FBDMMCameraData : IUSBCameraData
    {
        private FBDMMCameraType m_descr;
        public FBDMMCameraData(FBDMMCameraType _descr)
        {
            m_descr = _descr;
        }
 
        public string Type
        {
            get { return m_descr.Type; }
        }
 
        public string Name
        {
            get { return m_descr.Name; }
        }
 
        public string SelectKey
        {
            get { return m_descr.SelectKey; }
        }
 
        public double HAngle
        {
            get { return m_descr.HAngle; }
        }
 
        public double DirAngle
        {
            get { return m_descr.DirAngle; }
        }
    }
 
    /// <summary>
    /// Camera set that wraps each camera of an FBBlueFox3CameraSetType.
    /// </summary>
    class FBBlueFox3CameraSetData : FBlock, IFBCameraSetData, IFBCameraData
    {
        public USBCameraData[] m_cam;
        private double minHangle;
        internal FBBlueFox3CameraSetData(object _ob)
            : base(_ob)
        {
            FBBlueFox3CameraSetType ob = m_ob as FBBlueFox3CameraSetType;
            // When the object is not an FBBlueFox3CameraSetType, or it has no Camera array, m_cam
            // stays null and Cameras returns null.
            if(ob == null) return;
            if (ob.Camera != null)
            {
                int N = ob.Camera.Length;
                m_cam = new USBCameraData[N];
                for (int i = 0; i < N; i++)
                {
                    // Each camera is wrapped twice: first as IUSBCameraData, then as
                    // USBCameraData, keeping the same index as in the source array.
                    m_cam[i] = new USBCameraData(new FBBlueFox3CameraData(ob.Camera[i]));
                }
            }
        }
 
        public USBCameraData[] Cameras
        {
            get { return m_cam; }
        }
 
        public double HAngle
        {
            get { return minHangle; }
        }
    }
 
    /// <summary>
    /// Same construction as FBBlueFox3CameraSetData, reading the DMMCamera array instead.
    /// </summary>
    class FBDMMCameraSetData : FBlock, IFBCameraSetData, IFBCameraData
    {
        public USBCameraData[] m_cam;
        private double minHangle;
        internal FBDMMCameraSetData(object _ob)
            : base(_ob)
        {
            FBDMMCameraSetType ob = m_ob as FBDMMCameraSetType;
            if (ob == null) return;
            if (ob.DMMCamera != null)
            {
                int N = ob.DMMCamera.Length;
                m_cam = new USBCameraData[N];
                for (int i = 0; i < N; i++)
                {
                    m_cam[i] = new USBCameraData(new FBDMMCameraData(ob.DMMCamera[i]));
                }
            }
        }
 
        public USBCameraData[] Cameras
        {
            get { return m_cam; }
        }
 
        public double HAngle
        {
            get { return minHangle; }
        }
    }
 
    /// <summary>
    /// HV correction values. The first Parameters entry of the correction object is read and
    /// written when one exists; otherwise the getters fall back to the fields below.
    /// </summary>
    class HVData:FBlock,IHVData 
    {
        private double m_A;
        private double m_B;
        /// <summary>
        /// Fallback temperature returned by T0 when there is no Parameters entry; the float literal
        /// converts exactly to 24.0.
        /// </summary>
        private double m_T0 = 24.0f;
        private int m_HV_V0;
        private HVCorrectionPCType m_t;
 
        internal HVData(HVCorrectionPCType _t)
            : base(_t)
        {
            m_t = _t;
        }
 
        /// <summary>
        /// Returns Parameters[0].HV_A when the correction object has at least one entry, and m_A
        /// otherwise.
        /// </summary>
        public double A
        {
            get
            {
                if (m_t != null && m_t.Parameters.Length > 0) return (double)m_t.Parameters[0].HV_A;
                return m_A;
            }
            set
            {
                // Only the first Parameters entry is changed. With no entry the set has no effect
                // and the getter keeps returning m_A.
                if (m_t != null && m_t.Parameters.Length > 0) m_t.Parameters[0].HV_A = value;
            }
        }
 
        public double B
        {
            get
            {
                if (m_t != null && m_t.Parameters.Length > 0) return (double)m_t.Parameters[0].HV_B;
                return m_B;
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
                if (m_t != null && m_t.Parameters.Length > 0) return (double)m_t.Parameters[0].HV_T0;
                return m_T0;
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
                if (m_t != null && m_t.Parameters.Length > 0) return m_t.Parameters[0].HV_V0;
                return m_HV_V0;
            }
            set
            {
                if (m_t != null && m_t.Parameters.Length > 0) m_t.Parameters[0].HV_V0 = value;
            }
        }
 
        public bool HasAutoMode
        {
            get { return m_t.HasAutoMode; }
        }
 
        public bool Auto
        {
            get { return m_t.Auto; }
        }
 
        public bool Enabled
        {
            get { return base.Enabled; }
            set 
            {
                // EnabledSpecified is set first, because FBlock.Enabled reports false whenever it
                // is unset; this keeps a later read of Enabled equal to value.
                ModuleDescription.SetFieldOrProperty(m_ob, "EnabledSpecified", true);
                ModuleDescription.SetFieldOrProperty(m_ob, "Enabled", value);
            }
        }
    }
 
    /// <summary>
    /// Base for the mirror and deflection blocks; MirrorMarks returns m_MirrorMark, which is never
    /// assigned in this class.
    /// </summary>
    class FMirrorBlock : FBlock
    {
        private double [] m_MirrorMark;
        internal FMirrorBlock(object pars):
            base(pars)
        {
        }
 
        public virtual double []MirrorMarks
        {
             get
             {
                 return m_MirrorMark;
             }
        }
    }
 
    /// <summary>
    /// Accepts either a TmlMotorsType or a DspMotorsType and stores it as the wrapped block object.
    /// </summary>
    class FSphericalBlock : FMirrorBlock, IFSphericalBlock
    {
        private TmlMotorsType T { get { return ((TmlMotorsType)m_ob); } }
        
        internal FSphericalBlock(TmlMotorsType pars):
            base(pars)
        {
        }
 
        internal FSphericalBlock(DspMotorsType pars) :
            base(pars)
        {
        }
    }
 
    /// <summary>
    /// Wraps an OEMDeflectionTypeA as a mirror block exposed through IFSphericalBlock.
    /// </summary>
    class FOEMBlock : FMirrorBlock, IFSphericalBlock
    {
        private TmlMotorsType T { get { return ((TmlMotorsType)m_ob); } }
 
        internal FOEMBlock(OEMDeflectionTypeA pars) :
            base(pars)
        {
        }
    }
}
