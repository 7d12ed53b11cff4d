/*
 * Builds a named set of station descriptions from a generated processors object by reflection, and
 * wraps generated functional-block objects in thin interface adapters. ProcessorDescr visits every
 * public field and property, picks a description class from the runtime type of each station
 * value, and keys the result by member name, except synthesizers, which it keys by module address.
 * FBlock and FBlockDsp derive a block name from the wrapped object's ToString. They read optional
 * settings through the XmlSerializer "XSpecified" flag convention. The camera-set classes wrap
 * each camera at construction and cache the smallest HAngle. HVData reads and writes the first
 * correction parameter entry.
 */
using System;
using System.Collections;
using System.Linq;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
    internal class ProcessorDescr : IProcessorDescr
    {
        private ProcessorsType m_pd;
        /// <summary>
        /// Maps station key to its StationDescription; filled once in the constructor and served by
        /// StationsDescriptions and GetStation.
        /// </summary>
        private Hashtable m_ht;
        internal ProcessorDescr(ProcessorsType _pd, CBUS_ParameterType[] _cbp)
        {
            m_pd = _pd;
            m_ht = new Hashtable();
            StationDescription dt;
            // Names from fields and properties are scanned together; a name present in both would
            // be visited twice, and the second Hashtable.Add throws ArgumentException on the
            // duplicate key.
            System.Reflection.FieldInfo[] fields = m_pd.GetType().GetFields();
            System.Reflection.PropertyInfo[] properties = m_pd.GetType().GetProperties();
            ArrayList names = new ArrayList();
            foreach (System.Reflection.FieldInfo fi in fields) names.Add(fi.Name);
            foreach (System.Reflection.PropertyInfo pi in properties) names.Add(pi.Name);

            foreach (string pName in names)
            {
                // The as-cast yields null for null values and for members that are not stations,
                // so those members are skipped.
                CBUSStationType csc = ModuleDescription.GetFieldOrProperty(this.m_pd, pName) as CBUSStationType;
                if (csc != null)
                {
                    // S3DLxType gets FSynthStationDescription, and the other listed station types
                    // get a plain StationDescription. Any other CBUSStationType subtype throws, so
                    // a new station type in the schema needs its own branch here.
                    if (csc is S3DLxType) dt = new FSynthStationDescription(pName, csc, _cbp);
                    else if (csc is S3DOType) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is S3DEType) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is S3DFType) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is CPU1Type) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is LSFTYType) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is PWRType) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is PWRBW64Type) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is ADCCBUSType) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is TSTType) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is SYNTHESIZERType){
                      SYNTHESIZERType sc = (SYNTHESIZERType)csc;
                      // Synthesizers are keyed by the ToString of MODULE_ADDR rather than by the
                      // member name. The same string becomes dt.Name, so continue just avoids
                      // adding the entry a second time below. Two synthesizers with the same
                      // address make Add throw.
                      string name = sc.MODULE_ADDR.ToString();
                      dt = new FSynthStationDescriptionEx(name, sc, _cbp);
                      m_ht.Add(name, dt);
                      continue;
                    }
                    else if (csc is ThermoType) dt = new StationDescription(pName, csc, _cbp);
                    else if (csc is INCLINOMETERType) dt = new StationDescription(pName, csc, _cbp);
                    else throw new Exception("invalid station:" + pName);
                    // dt.Name returns the name passed to the constructor, so here the key equals
                    // the member name.
                    m_ht.Add(dt.Name, dt);
                }
            }
        }
        #region IProcessorDescr Members

        /// <summary>
        /// Returns the live table, not a copy; changes made by callers alter this descriptor.
        /// </summary>
        public virtual Hashtable StationsDescriptions
        {
            get
            {
                return m_ht;
            }
        }

        public virtual IStationDescription GetStation(string name)
        {
            // The Hashtable indexer returns null for an unknown key, so an unknown name yields
            // null; a null name throws ArgumentNullException.
            return m_ht[name] as IStationDescription;
        }

        #endregion
    }
    internal class FBlock : IFBlock
    {
        protected object m_ob;
        internal FBlock(object _ob)
        {
            m_ob = _ob;
        }
        
        #region IFUNBlock Members

        public virtual string Name
        {
            get {
                // The name is the text between the last '.' and the last "Type" of ToString. For
                // example, "ns.FBFooType" gives "FBFoo". If "Type" is absent, idxnn is -1, the
                // length goes negative and Substring throws ArgumentOutOfRangeException.
                string descr = m_ob.ToString();
                int idxn = descr.LastIndexOf('.');
                int idxnn = descr.LastIndexOf(("Type"));
                return descr.Substring(idxn+1, idxnn-idxn-1);
            }
        }

        public virtual bool Enabled
        {
            get {
                // Expects bool members named EnabledSpecified and Enabled on the wrapped object;
                // when the flag is false the block reads as disabled whatever Enabled holds.
                bool specok = (bool)ModuleDescription.GetFieldOrProperty(m_ob, "EnabledSpecified");
                if (!specok) return false;
                else return (bool)ModuleDescription.GetFieldOrProperty(m_ob, "Enabled");
            }
        }

        #endregion
    }

    /// <summary>
    /// Reports fixed module-description values (serial 0, empty Id, version 0, always enabled) and
    /// exposes the wrapped object's explicitly set properties as GlobalSetup.
    /// </summary>
    internal class FBlockDsp : IFBlockDsp, IModuleDescription
    {
        protected object m_ob;
        internal FBlockDsp(object _ob)
        {
            m_ob = _ob;
        }

        #region IFUNBlock Members

        public virtual string Name
        {
            get
            {
                string descr = m_ob.ToString();
                int idxn = descr.LastIndexOf('.');
                int idxnn = descr.LastIndexOf(("Type"));
                return descr.Substring(idxn + 1, idxnn - idxn - 1);
            }
        }
        #endregion


        #region IModuleDescription Members

        public int SerialNumber
        {
            get { return 0; }
        }

        public string Id
        {
            get { return ""; }
        }

        public string Description
        {
            get { return "DspGlobalData"; }
        }

        public int Version
        {
            get { return 0; }
        }

        public virtual bool Enabled
        {
            get { return true; }
        }

        #endregion

        #region IFBlockDsp Members

        public System.Collections.Generic.Dictionary<string, object> GlobalSetup {
            get {
                return this.SpecifiedProperties(m_ob);
            }
        }

        #endregion

        /// <summary>
        /// Collects every public property value, then keeps only those whose "XSpecified" companion
        /// is true, keyed by X. For example, GainSpecified=true, Gain=5, OffsetSpecified=false
        /// gives {"Gain": 5}. Null input returns null.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> SpecifiedProperties(object t) {
            if (t == null) return null;
            string spec = "Specified";
            int speclen = spec.Length;
            System.Collections.Generic.Dictionary<string, object> alllist = t.GetType()
                .GetProperties()
                .ToDictionary(fi => fi.Name, fi => fi.GetValue(t, null));
            // The (bool) cast throws InvalidCastException if a property ending in "Specified" is
            // not a bool. The lookup alllist[x] throws KeyNotFoundException when X itself is not a
            // property.
            return alllist.Keys.Where(x => x.EndsWith(spec) && (bool)alllist[x])
                .Select(x => x.Substring(0, x.Length - speclen))
                .ToDictionary(x => x, x => alllist[x]);
        }
    }
    internal class FBCameraData : FBlock, IFBCameraData
    {
        internal FBCameraData(object _ob)
            : base(_ob)
        {
            ;
        }

        #region IFBCameraData Members

        public virtual double HAngle
        {
            // Throws InvalidCastException unless the wrapped object is an FBOlympusCameraType.
            get { return ((FBOlympusCameraType)m_ob).HAngle; }
        }

        #endregion
    }
    /// <summary>
    /// Each property reads the generated descriptor at call time, so later changes to that
    /// descriptor show through.
    /// </summary>
    public class FBBlueFox3CameraData :  IUSBCameraData
    {
        private FBBlueFox3CameraType m_descr;
        public FBBlueFox3CameraData(FBBlueFox3CameraType _descr) {
            this.m_descr = _descr;
        }

        #region IUSBCameraData Members

        public string Type {
            get {
                return this.m_descr.Type;
            }
        }

        public string Name {
            get {
                return this.m_descr.Name;
            }
        }

        public string SelectKey {
            get {
                return this.m_descr.SelectKey;
            }
        }

        public double HAngle {
            get {
                return this.m_descr.HAngle;
            }
        }

        public double DirAngle {
            get {
                return this.m_descr.DirAngle;
            }
        }

        #endregion
    }
    public class FBDMMCameraData : IUSBCameraData
    {
        private FBDMMCameraType m_descr;
        public FBDMMCameraData(FBDMMCameraType _descr) {
            this.m_descr = _descr;
        }

        #region IUSBCameraData Members

        public string Type {
            get {
                return this.m_descr.Type;
            }
        }

        public string Name {
            get {
                return this.m_descr.Name;
            }
        }

        public string SelectKey {
            get {
                return this.m_descr.SelectKey;
            }
        }

        public double HAngle {
            get {
                return this.m_descr.HAngle;
            }
        }

        public double DirAngle {
            get {
                return this.m_descr.DirAngle;
            }
        }

        #endregion
    }
    internal class FBBlueFox3CameraSetData : FBlock, IFBCameraSetData
    {
        public USBCameraData[] m_cam;
        private double minHangle;
        internal FBBlueFox3CameraSetData(object _ob)
            : base(_ob)
        {
            // A null or wrongly typed object, or a null Camera array, leaves Cameras null and
            // HAngle 0. An empty array gives an empty Cameras array and HAngle 0. For HAngles 30
            // and 45, HAngle is 30.
            FBBlueFox3CameraSetType bfcs = m_ob as FBBlueFox3CameraSetType;
            if (bfcs == null) return;
            if (bfcs.Camera != null)
            {
                int cnt = bfcs.Camera.Length;
                m_cam = new USBCameraData[cnt];
                for (int i = 0; i < cnt; i++)
                    m_cam[i] = new USBCameraData(new FBBlueFox3CameraData(bfcs.Camera[i]));
                if (cnt > 0)
                    minHangle = bfcs.Camera.Min(c => c.HAngle);
            }
        }


        #region IFBCameraSetData Members

        public USBCameraData[] Cameras
        {
            get { return m_cam; }
        }

        /// <summary>
        /// The smallest HAngle of the cameras; 0 when the set has none.
        /// </summary>
        public double HAngle
        {
            get { return minHangle; }
        }

        #endregion
    }
    internal class FBDMMCameraSetData : FBlock, IFBCameraSetData
    {
        public USBCameraData[] m_cam;
        private double minHangle;
        internal FBDMMCameraSetData(object _ob)
            : base(_ob)
        {
            // Same construction as the BlueFox3 set, over DMMCamera: a null or wrongly typed
            // object or a null array leaves Cameras null, and an empty array leaves HAngle 0.
            FBDMMCameraSetType bfcs = m_ob as FBDMMCameraSetType;
            if (bfcs == null) return;
            if (bfcs.DMMCamera != null)
            {
                int cnt = bfcs.DMMCamera.Length;
                m_cam = new USBCameraData[cnt];
                for (int i = 0; i < cnt; i++)
                    m_cam[i] = new USBCameraData(new FBDMMCameraData(bfcs.DMMCamera[i]));
                if (cnt > 0)
                    minHangle = bfcs.DMMCamera.Min(c => c.HAngle);
            }
        }


        #region IFBCameraSetData Members

        public USBCameraData[] Cameras
        {
            get { return m_cam; }
        }

        /// <summary>
        /// The smallest HAngle of the cameras; 0 when the set has none.
        /// </summary>
        public double HAngle
        {
            get { return minHangle; }
        }

        #endregion
    }
    internal class HVData : FBlock, IHVData, IFBlock
    {
        private double m_A;
        private double m_B;
        /// <summary>
        /// The fallbacks are returned only when there is no correction parameter entry; T0 falls
        /// back to 24 and the others to 0, since nothing in this class assigns them.
        /// </summary>
        private double m_T0=24;
        private int m_HV_V0;
        private HVCorrectionPCType m_t;
        /// <summary>
        /// These dereference m_t without a null check, unlike the properties below.
        /// </summary>
        public Boolean HasAutoMode { get { return m_t.HasAutoMode; } }
        public Boolean Auto { get { return m_t.Auto; } }


        #region IHVData Members

        public double A
        {
            get { 
                // Only Parameters[0] is read or written; when the array is empty the getter falls
                // back to the field and the setter drops the value.
                if(m_t!=null && m_t.Parameters.Length>0)
                    return m_t.Parameters[0].HV_A;
                return m_A; 
                }
            set { 
                if(m_t!=null && m_t.Parameters.Length>0)
                    m_t.Parameters[0].HV_A=value;
                }
        }

        public double B
        {
            get { 
                if (m_t != null && m_t.Parameters.Length > 0)
                    return m_t.Parameters[0].HV_B;
                return m_B; }
            set { 
                if (m_t != null && m_t.Parameters.Length > 0)
                    m_t.Parameters[0].HV_B=value;
                }
        }

        public double T0
        {
            get {
                if (m_t != null && m_t.Parameters.Length > 0)
                    return m_t.Parameters[0].HV_T0;
                return m_T0; ; }
            set {
                if (m_t != null && m_t.Parameters.Length > 0)
                    m_t.Parameters[0].HV_T0=value;
            }
        }

        public int HV_V0
        {
            get {
                if (m_t != null && m_t.Parameters.Length > 0)
                    return m_t.Parameters[0].HV_V0;
                return m_HV_V0; ; }
            set {
                if (m_t != null && m_t.Parameters.Length > 0)
                    m_t.Parameters[0].HV_V0=value;
            }
        }

        #endregion

        #region IFBlock Members

        public Boolean Enabled
        {
            get
            {
                return base.Enabled;
            }

            set
            {
                // The flag is set first so that base.Enabled, which returns false while
                // EnabledSpecified is false, reads back the new value. XmlSerializer also writes
                // Enabled out only when the flag is true.
                ModuleDescription.SetFieldOrProperty(m_ob, "EnabledSpecified", true);
                ModuleDescription.SetFieldOrProperty(m_ob, "Enabled", value);
            }
        }

        #endregion

        internal HVData(HVCorrectionPCType _t)
            : base(_t)
        {
            // m_t and the base m_ob refer to the same object, so the Enabled and A/B/T0/HV_V0
            // setters all modify one correction object.
            m_t = _t;
        }
    }
    internal class FMirrorBlock : FBlock
    {
        private Double[] m_MirrorMark;
        internal FMirrorBlock(object pars):base(pars)
        {

        }
        #region IFMirrorBlock Members

        public virtual Double[] MirrorMarks
        {
            get { return m_MirrorMark; }
        }
        #endregion
    }
    /// <summary>
    /// Adds only constructors; Name, Enabled and MirrorMarks come from FBlock through FMirrorBlock.
    /// </summary>
    internal class FSphericalBlock : FMirrorBlock, IFSphericalBlock, IFBlock
    {
        private TmlMotorsType T { get { return (TmlMotorsType)m_ob; } }
        internal FSphericalBlock(TmlMotorsType pars):base(pars)
        {
            
        }
        internal FSphericalBlock(DspMotorsType pars)
            : base(pars)
        {

        }
    }
    /// <summary>
    /// Wraps OEM deflection parameters with the same inherited FBlock behaviour as FSphericalBlock.
    /// </summary>
    internal class FOEMBlock : FMirrorBlock, IFSphericalBlock, IFBlock
    {
        private TmlMotorsType T { get { return (TmlMotorsType)m_ob; } }
        internal FOEMBlock(OEMDeflectionTypeA pars)
            : base(pars)
        {

        }
    }
}
