/*
 * Wraps settings objects from the RelPRVClasses types behind the module, deflection, encoder and
 * function-block description interfaces. Most values are read by reflection through
 * GetFieldOrProperty, which looks up a public field first and then a property by exact name, so
 * renaming a member in the settings types changes what these getters see without any compile
 * error. For deflection hardware, DeflectionModuleDescription.CreateAll is the entry point: it
 * builds a table of descriptions keyed by motor member name. Each description then picks a Tml,
 * Dsp or passive-axis parameter wrapper from its motor's members by name prefix. Optional values
 * that are not specified fall back to constants in the getters.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using melvania.lib.Gen;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
    // class ModuleDescription
    //+IModuleDescription
    //string Name - specialised for deflection modules
    //int SerialNumber
    //string Id
    //string Description
    //int Version

    internal class ModuleDescription : melvania.lib.Interfaces.IModuleDescription
    {
        /// <summary>
        /// The wrapped settings object. Every reflective getter below reads from it, and derived
        /// classes either keep it as object or cast it back to their concrete type.
        /// </summary>
        protected object m_mod;
        /// <summary>
        /// Returns the public instance field named n, or else the public property with that name,
        /// or null when neither exists. Callers cannot tell a missing member from one that holds
        /// null. FBDescription also uses this helper.
        /// </summary>
        public static object GetFieldOrProperty(object x, string n)
        {
            FieldInfo fi = x.GetType().GetField(n);
            if (fi != null) return fi.GetValue(x);
            PropertyInfo pi = x.GetType().GetProperty(n);
            if (pi != null) return pi.GetValue(x, null);
            return null;
        }
        /// <summary>
        /// Counterpart of GetFieldOrProperty for writing. When neither a public field nor a
        /// property named n exists, the call does nothing; a value of the wrong type makes the
        /// reflection setter throw.
        /// </summary>
        public static void SetFieldOrProperty(object x, string n, object val)
        {
            FieldInfo fi = x.GetType().GetField(n);
            if (fi != null)
            {
                fi.SetValue(x, val);
                return;
            }
            PropertyInfo pi = x.GetType().GetProperty(n);
            if (pi != null) pi.SetValue(x, val, null);
        }
        internal ModuleDescription(object mod)
        {
            m_mod = mod;
        }
        /// <summary>
        /// Takes the text between the last dot and the last "Type" in m_mod.ToString(). For an
        /// object without a ToString override that text is the full type name, so
        /// "melvania.lib.RelPRVClasses.BA8XType" yields "BA8X". If "Type" is absent or lies before
        /// the last dot, the length is negative and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public virtual string Name
        {
            get
            {
                string s = m_mod.ToString();
                int p1 = s.LastIndexOf('.');
                int p2 = s.LastIndexOf("Type");
                return s.Substring(p1 + 1, p2 - p1 - 1);
            }
        }
        /// <summary>
        /// A missing or null MODULE_SN gives 0. Any other value must be a boxed int, or the
        /// unboxing cast throws InvalidCastException.
        /// </summary>
        public virtual int SerialNumber
        {
            get
            {
                object sn = GetFieldOrProperty(m_mod, "MODULE_SN");
                if (sn != null)
                    return (int)sn;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Any MODULE_ID value is converted with ToString, so non-string identifiers also work. A
        /// missing member gives the empty string.
        /// </summary>
        public string Id
        {
            get
            {
                object id = GetFieldOrProperty(m_mod, "MODULE_ID");
                if (id == null)
                    return "";
                else
                    return id.ToString();
            }
        }
        /// <summary>
        /// Reads the same MODULE_ID member as Id but casts it to string, so a non-string value
        /// throws InvalidCastException here while Id still succeeds.
        /// </summary>
        public virtual string Description
        {
            get
            {
                object id = GetFieldOrProperty(m_mod, "MODULE_ID");
                if (id == null)
                    return "";
                else
                    return (string)id;
            }
        }
        /// <summary>
        /// Reads the member "Version" and returns 0 when it is missing. Otherwise the member must
        /// hold an int.
        /// </summary>
        public virtual int Version
        {
            get
            {
                object ver = GetFieldOrProperty(m_mod, "Version");
                if (ver == null)
                    return 0;
                else
                    return (int)ver;
            }
        }
    }

    //class DeflectionModuleDescription
    //+IDeflectionModuleDescription is IModuleDescription
    //string Name - special, not from settingsfile
    //string Role
    //bool Enabled
    //IEncoderParameters EncoderParameters
    //IDeflectionParameters DeflectionParameters
    internal class DeflectionModuleDescription : ModuleDescription, melvania.lib.Interfaces.IDeflectionModuleDescription
    {
        /// <summary>
        /// Member name passed to the constructor. It replaces the type-derived Name of the base
        /// class and becomes the key in CreateAll's table.
        /// </summary>
        string m_name;
        /// <summary>
        /// Private helper with the same field-then-property lookup as the base. Unqualified calls
        /// inside this class bind to this one.
        /// </summary>
        private static object GetFieldOrProperty(object x, string n)
        {
            FieldInfo fi = x.GetType().GetField(n);
            if (fi != null) return fi.GetValue(x);
            PropertyInfo pi = x.GetType().GetProperty(n);
            if (pi != null) return pi.GetValue(x, null);
            return null;
        }

        /// <summary>
        /// Builds the table of deflection entries from the hardware configuration. Builder keys are
        /// added first, according to the motor container type. Tml motors add only the spherical
        /// builder, with a null value. Dsp motors add the Dsp controller builder wrapping an
        /// FBlockDsp when a controller is configured, plus the spherical builder. OEM type A adds
        /// its own builder. Next, each public field and property of the container becomes a
        /// DeflectionModuleDescription if its value is non-null and its name starts with TmlMotor,
        /// DspMotor or PassiveAxis. Values in the result therefore mix null, FBlockDsp and
        /// descriptions.
        /// </summary>
        public static Hashtable CreateAll(PARAMETERS prv)
        {
            Hashtable ht = new Hashtable();
            DeflectionSystemType dst = prv.HardwareConfiguration.DeflectionSystem;
            // An absent deflection section gives an empty table, not null.
            if (dst == null) // no defl.config
                return ht;
            // The container must be non-null from here on; if it is not one of the three known
            // types, no builder key is added but its motor members are still scanned.
            object mot = dst.Item;
            if (mot is TmlMotorsType)
                ht.Add("FBSphericalDeflection_Builder", null);
            else if (mot is DspMotorsType)
            {
                DspMotorsType dm = mot as DspMotorsType;
                if(dm.FBDspController != null)
                    ht.Add("FBDspController_Builder", new FBlockDsp(dm.FBDspController));
                ht.Add("FBSphericalDeflection_Builder", null);
            }
            else if (mot is OEMDeflectionTypeA)
                ht.Add("FBOEMDeflection_Builder", null);

            // Fields are listed before properties. Within each group the order is whatever
            // reflection returns, which .NET does not guarantee.
            FieldInfo[] fi = mot.GetType().GetFields();
            PropertyInfo[] pi = mot.GetType().GetProperties();
            ArrayList afp = new ArrayList();
            foreach (FieldInfo f in fi)
                afp.Add(f.Name);
            foreach (PropertyInfo p in pi)
                afp.Add(p.Name);

            foreach (String n in afp)
            {
                object o = GetFieldOrProperty(mot, n);
                if (o != null)
                    if (n.StartsWith("TmlMotor") || n.StartsWith("DspMotor") || n.StartsWith("PassiveAxis"))
                    {
                        // The key read back through Name is the member name n itself. For example,
                        // a member TmlMotor_1 is stored under "TmlMotor_1".
                        object dd = new DeflectionModuleDescription(o, n);
                        PropertyInfo pp = dd.GetType().GetProperty("Name");
                        string key = pp.GetValue(dd, null) as string;
                        ht.Add(key, dd);
                    }
            }
            return ht;
        }
        /// <summary>
        /// _motor is the motor's settings object and becomes m_mod; _name is the container member
        /// it came from.
        /// </summary>
        internal DeflectionModuleDescription(object _motor, string _name) : base(_motor)
        {
            m_name = _name;
        }

        public override string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// A missing Role member returns null from the lookup, so ToString throws
        /// NullReferenceException.
        /// </summary>
        public virtual string Role
        {
            get
            {
                return GetFieldOrProperty(m_mod, "Role").ToString();
            }
        }

        /// <summary>
        /// Unboxing requires the member to exist and hold a bool. Null throws
        /// NullReferenceException, and another type throws InvalidCastException.
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                return (bool)GetFieldOrProperty(m_mod, "Enabled");
            }
        }

        /// <summary>
        /// Scans every member name ending in Parameters and builds a wrapper by prefix. TmlMotor_1
        /// gives a Tml pan wrapper, other Tml names a Tml mirror wrapper, DspMotorAzimuth a Dsp pan
        /// wrapper, and other Dsp names a Dsp mirror wrapper. After a Tml or Dsp match the scan
        /// continues, so the last such member wins. Returns null when nothing matches, and each
        /// read creates new wrapper objects.
        /// </summary>
        public virtual IEncoderParameters EncoderParameters
        {
            get
            {
                if (m_mod == null) return null;
                melvania.lib.Interfaces.IEncoderParameters ii = null;
                FieldInfo[] fi = m_mod.GetType().GetFields();
                PropertyInfo[] pi = m_mod.GetType().GetProperties();
                ArrayList afp = new ArrayList();
                foreach (FieldInfo f in fi)
                    {
                    afp.Add(f.Name);
                    }
                foreach (PropertyInfo p in pi)
                    {
                    afp.Add(p.Name);
                    }
                foreach (String n in afp)
                    {
                    if (n.EndsWith("Parameters"))
                        {
                        object par = GetFieldOrProperty(m_mod, n);
                        if (n.StartsWith("Tml"))
                            if (n.StartsWith("TmlMotor_1"))
                                ii =   new TmlPanParameters((TmlMotor_1_ParametersType)par);
                            else
                                ii = new TmlMirrorParameters((TmlMotor_ParametersType)par);
                        else if (n.StartsWith("Dsp"))
                            if(n.StartsWith("DspMotorAzimuth"))
                                ii =   new DspPanParameters((melvania.lib.RelPRVClasses.DspMotorAzimuthParametersType)par);
                            else
                                ii =   new DspMirrorParameters((DspMotorMirrorParametersType)par);
                        // This check runs independently of the Tml/Dsp branch. Its break stops the
                        // scan, so no later member can replace a passive-axis result.
                        if ( n.StartsWith("PassiveAxis") ) {
                            ii = new PassiveAxisParameters( (PassiveAxisParametersType)par );
                            break;
                        }
                    }
                    }
                return ii;
            }
        }

        /// <summary>
        /// Only the first member whose name ends in Parameters is considered, because the
        /// unconditional break after the branch ends the loop whether or not it matched. That
        /// member gives a Tml pan or mirror wrapper, or a Dsp mirror or pan wrapper for
        /// DspMotorMirror or DspMotorAzimuth. Anything else, including PassiveAxis names, gives
        /// null. Since reflection order is unspecified, the runtime decides which member comes
        /// first.
        /// </summary>
        public virtual IDeflectionParameters DeflectionParameters
        {
            get
            {
                if (m_mod == null) return null;
                melvania.lib.Interfaces.IDeflectionParameters ii = null;
                FieldInfo[] fi = m_mod.GetType().GetFields();
                PropertyInfo[] pi = m_mod.GetType().GetProperties();
                ArrayList afp = new ArrayList();
                foreach (FieldInfo f in fi)
                    afp.Add(f.Name);
                foreach (PropertyInfo p in pi)
                    afp.Add(p.Name);
                foreach (String n in afp)
                {
                    if (n.EndsWith("Parameters"))
                    {
                        object par = GetFieldOrProperty(m_mod, n);
                        if (n.StartsWith ("Tml")) {
                            if(n.StartsWith("TmlMotor_1")) 
                                ii = new TmlPanParameters( (TmlMotor_1_ParametersType)par);
                            else
                                ii = new TmlMirrorParameters( (TmlMotor_ParametersType)par );
                            break;
                            }
                        else if(n.StartsWith("Dsp"))
                            if(n.StartsWith("DspMotorMirror")) {
                                ii =  new DspMirrorParameters( (DspMotorMirrorParametersType)par);
                                break;
                                }
                            else if(n.StartsWith("DspMotorAzimuth")){
                                ii =  new DspPanParameters( (DspMotorAzimuthParametersType)par);
                                break;
                                }
                        break;
                    }
                }
                return ii;
            }
        }
        /// <summary>
        /// Writes each entry's Name and Role to the default log window and reads its deflection
        /// parameters. Every value in _ht must be a non-null DeflectionModuleDescription, because
        /// each one is cast and dereferenced.
        /// </summary>
        public static void Test(Hashtable _ht)
        {
            foreach (Object o in _ht.Values)
            {
                DeflectionModuleDescription dd = (DeflectionModuleDescription)o;
                LogWin.Default.LogEx.WriteLine(dd.Name);
                LogWin.Default.LogEx.WriteLine(dd.Role);
                melvania.lib.Interfaces.IDeflectionParameters dp = dd.DeflectionParameters;
                if (dp is melvania.lib.Interfaces.ITmlPanParameters)
                {
                    Hashtable ht = ((melvania.lib.Interfaces.ITmlPanParameters)dp).TmlSetup;
                }
            }
        }

    }

    //Tml
    //+ITmlParameters is ISphericalParameters, IDeflectionParameters
    internal class TmlParameters : melvania.lib.Interfaces.ITmlParameters
    {
        /// <summary>
        /// Shared settings record. The pan and mirror subclasses cast it back to their concrete
        /// type, which cannot fail because their constructors accept only that type.
        /// </summary>
        protected TmlMotorParametersType m_pars;
        internal TmlParameters(TmlMotorParametersType _ob)
        {
            m_pars = _ob;
        }

        /// <summary>
        /// These getters follow the XmlSerializer convention in which a companion XxxSpecified flag
        /// records whether an optional value was present. When the flag is false, the getter
        /// returns a fixed default (0.01 here) and ignores the stored value.
        /// </summary>
        public virtual double MaxSpeed
        {
            get
            {
                if (!m_pars.MaxSpeedSpecified)
                    return 0.01;
                return m_pars.MaxSpeed;
            }
        }
        public virtual bool HallEmulationPresent
        {
            get
            {
                return m_pars.HallEmulationPresent;
            }
        }
        public virtual int HallEmulationOffset
        {
            get
            {
                return m_pars.HallEmulationOffset;
            }
        }

        public virtual int HallEmulationCode
        {
            get
            {
                return m_pars.HallEmulationCode;
            }
        }

        public virtual bool HallEmulationCodePresent
        {
            get
            {
                return m_pars.HallEmulationCodeSpecified;
            }
        }

        /// <summary>
        /// Defaults to 0.001 when MinSpeed was not specified.
        /// </summary>
        public virtual double MinSpeed
        {
            get
            {
                if (!m_pars.MinSpeedSpecified)
                    return 0.001;
                return m_pars.MinSpeed;
            }
        }
        public virtual int EncoderCount
        {
            get
            {
                return m_pars.EncoderCount;
            }
        }
        /// <summary>
        /// Converts between two enums by name: the setting's enum value is turned into its name and
        /// parsed as TmlTransportType. Both enums must therefore share member names, or Enum.Parse
        /// throws ArgumentException. The returned int is TmlTransportType's underlying value, not
        /// the setting's.
        /// </summary>
        public virtual int TmlTransport
        {
            get
            {
                return (int)Enum.Parse(typeof(TmlTransportType), m_pars.TmlTransport.ToString());
            }
        }
        public virtual int TmlPort
        {
            get
            {
                return m_pars.TmlPort;
            }
        }
        /// <summary>
        /// UseMotionStatus and DebugMode are fixed values and are not taken from the settings.
        /// </summary>
        public virtual bool UseMotionStatus
        {
            get
            {
                return false;
            }
        }
        public virtual int DebugMode
        {
            get
            {
                return 0;
            }
        }
        public virtual int TmlAxis
        {
            get
            {
                return m_pars.TmlAxis;
            }
        }

        public virtual double Acceleration
        {
            get
            {
                return m_pars.Acceleration;
            }
        }
        /// <summary>
        /// Defaults to 4000 when ResetTime was not specified.
        /// </summary>
        public virtual int ResetTime
        {
            get
            {
                if (!m_pars.ResetTimeSpecified)
                    return 4000;
                return m_pars.ResetTime;
            }
        }

        /// <summary>
        /// Defaults to 1 when EncoderDivider was not specified.
        /// </summary>
        public virtual double EncoderDivider
        {
            get
            {
                if (!m_pars.EncoderDividerSpecified)
                    return 1;
                return m_pars.EncoderDivider;
            }
        }
        public virtual bool SecondaryEncoderEnabled
        {
            get
            {
                return m_pars.SecondaryEncoderEnabled;
            }
        }

        public virtual int XilDivider
        {
            get
            {
                return m_pars.XilDivider;
            }
        }

        /// <summary>
        /// Returns 0 when no parking position was given. Callers that must tell a real 0 from a
        /// missing value use ParkingPositionSpecified.
        /// </summary>
        public virtual double ParkingPosition
        {
            get
            {
                if (!m_pars.ParkingPositionSpecified)
                    return 0;
                return m_pars.ParkingPosition;
            }
        }
        public virtual bool ParkingPositionSpecified
        {
            get
            {
                return m_pars.ParkingPositionSpecified;
            }
        }
    }

    //TmlPan: TmlParameters, is ITmlPanParameters
    internal class TmlPanParameters : TmlParameters, melvania.lib.Interfaces.ITmlPanParameters
    {
        internal TmlPanParameters(TmlMotor_1_ParametersType _ob)
            : base(_ob)
        {
        }
        /// <summary>
        /// Typed view of m_pars. The cast cannot fail because the only constructor takes
        /// TmlMotor_1_ParametersType.
        /// </summary>
        internal TmlMotor_1_ParametersType pars
        {
            get
            {
                return (TmlMotor_1_ParametersType)m_pars;
            }
        }
        /// <summary>
        /// When the Specified flag is false, these defaults apply: RotationAccuracy 10, ReturnSpeed
        /// 0.5, TargetingSpeed 0.01, GearBox 1, TimeCorr 0.6 and CompletePass false.
        /// </summary>
        public int RotationAccuracy
        {
            get
            {
                if (!pars.RotationAccuracySpecified)
                    return 10;
                return pars.RotationAccuracy;
            }
        }

        public double ReturnSpeed
        {
            get
            {
                if (!pars.ReturnSpeedSpecified)
                    return 0.5;
                return pars.ReturnSpeed;
            }
        }

        /// <summary>
        /// VelocityFactor and InputAxisEncoderCount have no default and return the stored value as
        /// it is.
        /// </summary>
        public double VelocityFactor
        {
            get
            {
                return pars.VelocityFactor;
            }
        }
        public double TargetingSpeed
        {
            get
            {
                if (!pars.TargetingSpeedSpecified)
                    return 0.01;
                return pars.TargetingSpeed;
            }
        }
        public int GearBox
        {
            get
            {
                if (!pars.GearBoxSpecified)
                    return 1;
                return pars.GearBox;
            }
        }
        public int InputAxisEncoderCount
        {
            get
            {
                return pars.InputAxisEncoderCount;
            }
        }
        public bool InputAxisEncoderCountSpecified
        {
            get
            {
                return pars.InputAxisEncoderCountSpecified;
            }
        }

        /// <summary>
        /// Each of the three setup getters builds a fresh table from its TmlSetupType section, or
        /// returns null when that section is absent.
        /// </summary>
        public Hashtable TmlSetup
        {
            get
            {
                return _TmlSetup( pars.TmlSetup);
            }
        }
        public Hashtable TmlSetupPos
        {
            get
            {
                return _TmlSetup(pars.TmlSetupPos);
            }
        }
        public Hashtable TmlSetupWork
        {
            get
            {
                return _TmlSetup(pars.TmlSetupWork);
            }
        }
        /// <summary>
        /// Flattens the public properties of a setup section into name/value pairs, then drops each
        /// property whose companion NameSpecified flag is false. The flags themselves never appear
        /// in the result. For example, Gain = 5, GainSpecified = false and Mode = 2 give {Mode: 2}.
        /// A property without a flag is always kept, a flag without a matching property removes
        /// nothing, and every property ending in Specified must be a bool or the cast throws.
        /// </summary>
        public Hashtable _TmlSetup(TmlSetupType ts)
        {
            if (ts == null) return null;

            Hashtable ht = new Hashtable();
            Hashtable htSF = new Hashtable();
            string flag = "Specified";
            int flaglen = flag.Length;
            PropertyInfo[] ap = ts.GetType().GetProperties();
            foreach (PropertyInfo p in ap)
            {
                string name = p.Name;
                object val = p.GetValue(ts, null);
                if (name.EndsWith(flag))
                    htSF.Add(name.Substring(0, name.Length - flaglen), val);
                else
                    ht.Add(name, val);
            }
            // Flags are collected in a separate table and applied only after all properties are
            // added, so the result does not depend on property order.
            IDictionaryEnumerator ie = htSF.GetEnumerator();
            while (ie.MoveNext())
                if (!(bool)ie.Value)
                    ht.Remove(ie.Key);

            return ht;
        }

        public double TimeCorr
        {
            get
            {
                if (!pars.TimeCorrSpecified)
                    return 0.6;
                return pars.TimeCorr;
            }
        }

        public bool CompletePass
        {
            get
            {
                if (!pars.CompletePassSpecified)
                    return false;
                return pars.CompletePass;
            }
        }
    }

    //TmlMirror : TmlParameters, is ITmlMirrorParameters
    internal class TmlMirrorParameters : TmlParameters, melvania.lib.Interfaces.ITmlMirrorParameters
    {
        /// <summary>
        /// Typed view of m_pars. Its type is guaranteed by the constructor below.
        /// </summary>
        internal TmlMotor_ParametersType pars
        {
            get
            {
                return (TmlMotor_ParametersType)m_pars;
            }
        }

        internal TmlMirrorParameters(TmlMotor_ParametersType _ob)
            : base(_ob)
        {
        }

        /// <summary>
        /// Taken from ChkMirrorZero, and false when that flag was not specified.
        /// </summary>
        public virtual bool UseIndexMarkCapture
        {
            get
            {
                if (!pars.ChkMirrorZeroSpecified)
                    return false;
                return pars.ChkMirrorZero;
            }
        }

        /// <summary>
        /// Defaults to true when MirrorDown was not specified, unlike the other optional flags
        /// here, which default to false.
        /// </summary>
        public virtual bool bMirrorDown
        {
            get
            {
                if (!pars.MirrorDownSpecified)
                    return true;
                return pars.MirrorDown;
            }
        }
    }

    //BYModuleDescription :ModuleDescription, is IBY73ModuleDescription
    internal class BYModuleDescription : ModuleDescription, melvania.lib.Interfaces.IBY73ModuleDescription
    {
        /// <summary>
        /// Each constructor accepts one board settings type and passes it unchanged to the base.
        /// All members are then read by reflection, so the board types only need matching member
        /// names.
        /// </summary>
        internal BYModuleDescription(BY73Type pars)
            : base(pars)
        {
        }
        internal BYModuleDescription(BY73BType pars)
            : base(pars)
        {
        }
        internal BYModuleDescription(BY73CType pars)
            : base(pars)
        {
        }
        internal BYModuleDescription(BY73HType pars)
            : base(pars)
        {
        }
        internal BYModuleDescription(BY74AType pars)
            : base(pars)
        {
        }
        internal BYModuleDescription(BY76Type pars)
            : base(pars)
        {
        }

        /// <summary>
        /// A missing or null BoardVer makes ToString throw NullReferenceException.
        /// </summary>
        public string BoardVer
        {
            get
            {
                object par = GetFieldOrProperty(m_mod, "BoardVer");
                return par.ToString();
            }
        }

        /// <summary>
        /// The member must exist and hold an int. Null throws NullReferenceException when unboxed.
        /// </summary>
        public int MaintCode
        {
            get
            {
                object par = GetFieldOrProperty(m_mod, "MaintCode");
                return (int)par;
            }
        }
    }

    //BA8XModuleDescription : ModuleDescription, is IBA83ModuleDescription  
    internal class BA8XModuleDescription : ModuleDescription, melvania.lib.Interfaces.IBA83ModuleDescription
    {
        /// <summary>
        /// The same object as m_mod, kept typed for direct member access.
        /// </summary>
        BA8XType m_pars;
        /// <summary>
        /// Copied once at construction, so later changes to the settings' Fcrystal are not seen by
        /// the Fcrystal getter.
        /// </summary>
        protected double m_Fcrystal;
        internal BA8XModuleDescription(BA8XType pars)
            : base(pars)
        {
            m_pars = pars;
            m_Fcrystal = m_pars.Fcrystal;
        }

        public string BoardVer
        {
            get
            {
                object par = GetFieldOrProperty(m_mod, "BoardVer");
                return par.ToString();
            }
        }

        public string XilConv
        {
            get
            {
                return m_pars.XilConv;
            }
        }
        public string XilDump
        {
            get
            {
                return m_pars.XilDump;
            }
        }
        public double Fcrystal
        {
            get
            {
                return m_Fcrystal;
            }
        }
        /// <summary>
        /// A missing or empty ConvolutionMode gives A0. Any other text must match a CONVMODE name
        /// exactly, since Enum.Parse here is case-sensitive and throws ArgumentException otherwise.
        /// </summary>
        public CONVMODE ConvMode
        {
            get
            {
                if (m_pars.ConvolutionMode == "" || m_pars.ConvolutionMode == null)
                    return CONVMODE.A0;
                else
                    return (CONVMODE)Enum.Parse(typeof(CONVMODE), m_pars.ConvolutionMode); 
            }
        }
    }

    //CBUSModuleDescription : ModuleDescription, is ICBUSModuleDescription : IModuleDescription
    //IProcessorDescr ProcessorDescr
    internal class CBUSModuleDescription : ModuleDescription, melvania.lib.Interfaces.ICBUSModuleDescription
    {
        ProcessorDescr m_pd;
        /// <summary>
        /// The processor description is built once from the module's processors and the CBUS
        /// parameter list, and the same instance is returned on every read.
        /// </summary>
        internal CBUSModuleDescription(CBUSModuleType _cb, CBUS_ParameterType[] _cbp)
            : base(_cb)
        {
            m_pd = new ProcessorDescr(_cb.Processors, _cbp);
        }

        public virtual IProcessorDescr ProcessorDescr
        {
            get
            {
                return m_pd;
            }
        }
    }

    //FBDescription : IFBDescription
    //string Role
    //bool Enabled
    internal class FBDescription : melvania.lib.Interfaces.IFBDescription
    {
        /// <summary>
        /// Function-block settings object. Role and Enabled read it through ModuleDescription's
        /// public reflection helper, so any type with members of those names works.
        /// </summary>
        protected object m_pars;
        internal FBDescription(Object pars)
        {
            m_pars = pars;
        }

        /// <summary>
        /// A missing Role member makes ToString throw NullReferenceException.
        /// </summary>
        public virtual string Role
        {
            get
            {
                object par = ModuleDescription.GetFieldOrProperty(m_pars, "Role");
                return par.ToString();
            }
        }

        /// <summary>
        /// The Enabled member must exist and hold a bool, or unboxing throws.
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                object par = ModuleDescription.GetFieldOrProperty(m_pars, "Enabled");
                return (bool)par;
            }
        }
    }

    //FBCBUSDataStreamDescription : FBDescription, is IFBCBUSDataStreamDescription
    //string PacketId - specific for DS
    internal class FBCBUSDataStreamDescription : FBDescription, melvania.lib.Interfaces.IFBCBUSDataStreamDescription
    {
        /// <summary>
        /// The cast runs on each access rather than at construction, so a wrong settings type only
        /// throws InvalidCastException when PacketId is read.
        /// </summary>
        melvania.lib.RelPRVClasses.FBCBUSDataStreamType DSD
        {
            get
            {
                return (melvania.lib.RelPRVClasses.FBCBUSDataStreamType)m_pars;
            }
        }
        internal FBCBUSDataStreamDescription(Object pars)
            : base(pars)
        {
        }

        public virtual string PacketId
        {
            get
            {
                return DSD.PacketId.ToString();
            }
        }
    }

    //+ITSensorDescription : IFBDescription
    //string DS_EEPROM, string Idx - specific for TS
    internal class TSensorDescription : FBDescription, melvania.lib.Interfaces.ITSensorDescription
    {
        /// <summary>
        /// Like DSD, this cast is deferred until DS_EEPROM or Idx is read.
        /// </summary>
        TSENSORType TS { get { return (TSENSORType)m_pars; } }
        internal TSensorDescription(Object pars)
            : base(pars)
        {
        }

        public virtual string DS_EEPROM
        {
            get
            {
                return TS.DS_EEPROM;
            }
        }

        public virtual string Idx
        {
            get
            {
                return TS.INDEX.ToString();
            }
        }
    }
}
