/*
 * Wraps objects from the loaded configuration behind description interfaces. Most values are read
 * by reflection through GetFieldOrProperty, so one wrapper can serve many generated types.
 * DeflectionModuleDescription.CreateAll scans the deflection system for motor members and builds a
 * table of builder keys and per-motor descriptions. Each of those descriptions picks its encoder
 * and deflection parameter wrapper from the member-name prefix. TmlParameters and its two
 * subclasses turn optional values into fixed defaults when their Specified flag is false. The
 * board, CBUS, functional block and sensor descriptions keep the object given to their constructor
 * and read from it when asked.
 */
using System;
using System.Collections;
using System.Reflection;

using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{
	internal class ModuleDescription : IModuleDescription
	{
		/// <summary>
		/// The wrapped configuration object that every reflective getter reads. It must not be null
		/// for Name, SerialNumber, Id, Description and Version, which call members on it without a
		/// check.
		/// </summary>
		protected object m_mod;
		/// <summary>
		/// Looks for a public field with exact name n first, then a public property, and returns
		/// the first value found. It returns null both when neither member exists and when the
		/// member holds null, so callers cannot tell those cases apart.
		/// </summary>
		public static object GetFieldOrProperty(object x, string n)
		{
			FieldInfo fi = x.GetType().GetField(n);
			if(fi!=null) return fi.GetValue(x);

			PropertyInfo pi = x.GetType().GetProperty(n);
			if(pi!=null) return pi.GetValue(x, null);
			return null;
		}

		/// <summary>
		/// Writes val to the first public field named n, else to the property of that name. If
		/// neither exists the call does nothing, and a val of the wrong type makes the reflection
		/// setter throw.
		/// </summary>
		public static void SetFieldOrProperty(object x, string n, object val)
		{
			FieldInfo fi = x.GetType().GetField(n);
			if(fi!=null) 
			{
				fi.SetValue(x, val);
				return;
			}

			PropertyInfo pi = x.GetType().GetProperty(n);
			if(pi!=null) pi.SetValue(x, val, null); 
		}


		internal ModuleDescription(object mod)
		{
			m_mod = mod;
		}

		public virtual string Name
		{
			get 
			{
				// Takes the text between the last dot and the last "Type" in the wrapped object's
				// ToString. For "a.b.BY73Type", lid is 3 and ltid is 8, giving Substring(4, 4) =
				// "BY73". The text must contain "Type" after its last dot, or Substring gets a
				// negative length and throws.
				string z = m_mod.ToString();
				int lid = z.LastIndexOf('.');
				int ltid = z.LastIndexOf("Type");
				return z.Substring(lid+1, ltid-lid-1);
			}
		}

		public virtual int SerialNumber
		{
			get 
			{
				object o = GetFieldOrProperty(m_mod, "MODULE_SN");
				// A present MODULE_SN must be a boxed int, because the unboxing cast fails for any
				// other type; a missing one yields 0.
				if(o!=null) return (int)o;
				return 0;
			}
		}

		public string Id
		{
			get
			{
				object o = GetFieldOrProperty(m_mod, "MODULE_ID");
				if(o==null)
					return "";
				return o.ToString();
			}
		}
	
		public virtual string Description
		{
			get 
			{
				// Reads the same MODULE_ID member as Id but casts it, so a non-string value throws
				// here while Id would convert it with ToString.
				object o = GetFieldOrProperty(m_mod, "MODULE_ID");
				if(o==null)
					return "";
				return (string)o;
			}
		}

		public virtual int Version
		{
			get 
			{
				// Version comes from a member named Version, unlike the MODULE_ prefixed members
				// above; a missing one gives 0.
				object o = GetFieldOrProperty(m_mod, "Version");
				if(o==null)
					return 0;
				return (int)o;
			}
		}

	}

	internal class DeflectionModuleDescription : ModuleDescription, IDeflectionModuleDescription
	{
		/// <summary>
		/// The member name under which CreateAll found the motor; it replaces the type-derived
		/// Name.
		/// </summary>
		string m_name;

		/// <summary>
		/// Same lookup as the base helper but hides it. Role and Enabled call this copy, while the
		/// scanning code names ModuleDescription.GetFieldOrProperty explicitly.
		/// </summary>
		static object GetFieldOrProperty(object x, string n)
		{
			FieldInfo fi = x.GetType().GetField(n);
			if(fi!=null) return fi.GetValue(x);

			PropertyInfo pi = x.GetType().GetProperty(n);
			if(pi!=null) return pi.GetValue(x, null);
			return null;
		}

		public static Hashtable CreateAll(melvania.lib.RelPRVClasses.PARAMETERS prv)
		{
			Hashtable ht = new Hashtable();
			// With no deflection system the result is an empty table, not null.
			if(prv.HardwareConfiguration.DeflectionSystem==null)
				return ht;

			// Item holds the chosen variant, and its runtime type decides which builder keys are
			// added. A type that matches none of the three adds no builder key but is still
			// scanned below.
			object dso = prv.HardwareConfiguration.DeflectionSystem.Item;
			if(dso is TmlMotorsType)
			{
				// Builder entries hold null, except the DSP controller, which holds its FBlockDsp
				// wrapper. Readers of the table must therefore allow null values and mixed value
				// types.
				ht.Add("FBSphericalDeflection_Builder", null);
			}
			else if(dso is DspMotorsType)
			{
				DspMotorsType depars = dso as DspMotorsType;
				if(depars.FBDspController!=null)
					ht.Add("FBDspController_Builder", new FBlockDsp(depars.FBDspController));
				ht.Add("FBSphericalDeflection_Builder", null);
			}
			else if(dso is OEMDeflectionTypeA)
			{
				ht.Add("FBOEMDeflection_Builder", null);
			}

			// Field names and property names go into one list, so both kinds of member are scanned
			// the same way.
			FieldInfo []fi = dso.GetType().GetFields();
			PropertyInfo []pi = dso.GetType().GetProperties();

			System.Collections.ArrayList names = new System.Collections.ArrayList();

			foreach(FieldInfo f in fi)
			{
				names.Add(f.Name);
			}
			foreach(PropertyInfo p in pi)
			{
				names.Add(p.Name);
			}

			foreach(string name in names)
			{
				object obAD = ModuleDescription.GetFieldOrProperty(dso, name);
				if(obAD!=null)
				{
					// Only non-null members whose names start with one of these three prefixes
					// become motor descriptions; others, such as the controller, are skipped.
					if(  
						name.StartsWith("TmlMotor")
						||
						name.StartsWith("DspMotor")
						||
						name.StartsWith("PassiveAxis")
						)
					{
						DeflectionModuleDescription md =
							new DeflectionModuleDescription(obAD, name);
						// Name is read by reflection, which dispatches to the override and so
						// yields m_name; a member TmlMotor_1 gets the key "TmlMotor_1".
						// Hashtable.Add throws if the key already exists, including a builder key.
						PropertyInfo ppName = md.GetType().GetProperty("Name");
						string nn = ppName.GetValue(md, null) as string;
						ht.Add(nn, md);
					}

				}
			}
			return ht;
		}
		
		internal DeflectionModuleDescription(object _motor, string _name) : base(_motor)
		{
			m_name = _name;
		}

		public override string Name
		{
			get { return m_name; }
		}

		public virtual string Role
		{
			get 
			{
				// Throws NullReferenceException when the motor has no Role member or its value is
				// null.
				return GetFieldOrProperty(m_mod, "Role").ToString();
			}
		}

		public virtual bool Enabled
		{
			get 
			{
				// Unboxing requires an Enabled member that holds a bool.
				return (bool)GetFieldOrProperty(m_mod, "Enabled");
			}
		}

		public virtual IEncoderParameters EncoderParameters
		{
			get 
			{
				// The result is null when no member name ends in Parameters, or when the matching
				// names have an unrecognised prefix.
				if(m_mod==null) return null;
				IEncoderParameters ver = null;

				System.Reflection.FieldInfo []fi = m_mod.GetType().GetFields();
				System.Reflection.PropertyInfo []pi = m_mod.GetType().GetProperties();

				System.Collections.ArrayList names = new System.Collections.ArrayList();

				foreach(FieldInfo f in fi)
				{
					names.Add(f.Name);
				}
				foreach(PropertyInfo p in pi)
				{
					names.Add(p.Name);
				}

				// Tml and Dsp matches do not stop the loop, so a later match replaces an earlier
				// one and the last in field-then-property order wins. A PassiveAxis match ends the
				// scan at once.
				foreach(string name in names)
				{
					if(name.EndsWith("Parameters"))
					{
						object obAD = ModuleDescription.GetFieldOrProperty(m_mod, name);

						// A name starting TmlMotor_1 gets the pan wrapper and any other Tml name
						// gets the mirror wrapper; the Dsp branch splits the same way on
						// DspMotorAzimuth. Each cast throws InvalidCastException if the member
						// holds a non-null value of another type.
						if(name.StartsWith("Tml"))
						{
							if(name.StartsWith("TmlMotor_1"))
								ver = new TmlPanParameters((TmlMotor_1_ParametersType)obAD);
							else
								ver = new TmlMirrorParameters((TmlMotor_ParametersType)obAD);
						}
						else if(name.StartsWith("Dsp"))
						{
							if(name.StartsWith("DspMotorAzimuth"))
								ver = new DspPanParameters((DspMotorAzimuthParametersType)obAD);
							else
								ver = new DspMirrorParameters((DspMotorMirrorParametersType)obAD);
						}
						if(name.StartsWith("PassiveAxis"))
						{
							ver = new PassiveAxisParameters((PassiveAxisParametersType)obAD);
							break;
						}
					}
				}
				return ver;
			}
		}
		
		public virtual IDeflectionParameters DeflectionParameters
		{
			get 
			{
				if(m_mod==null) return null;
				IDeflectionParameters ver = null;

				System.Reflection.FieldInfo []fi = m_mod.GetType().GetFields();
				System.Reflection.PropertyInfo []pi = m_mod.GetType().GetProperties();

				System.Collections.ArrayList names = new System.Collections.ArrayList();

				foreach(FieldInfo f in fi)
				{
					names.Add(f.Name);
				}
				foreach(PropertyInfo p in pi)
				{
					names.Add(p.Name);
				}

				// Unlike EncoderParameters, this scan stops at the first name ending in Parameters
				// whatever its prefix, so that one member alone decides the result. A PassiveAxis
				// or other prefix yields null, as does a Dsp name that is neither Mirror nor
				// Azimuth.
				foreach(string name in names)
				{
					if(name.EndsWith("Parameters"))
					{
						object obAD = ModuleDescription.GetFieldOrProperty(m_mod, name);

						if(name.StartsWith("Tml"))
						{
							if(name.StartsWith("TmlMotor_1"))
								ver = new TmlPanParameters((TmlMotor_1_ParametersType)obAD);
							else
								ver = new TmlMirrorParameters((TmlMotor_ParametersType)obAD);
							break;
						}
						else if(name.StartsWith("Dsp"))
						{
							// Mirror is checked before Azimuth here. The encoder getter does the
							// reverse and treats every non-azimuth Dsp name as a mirror.
							if(name.StartsWith("DspMotorMirror"))
							{
								ver = new DspMirrorParameters((DspMotorMirrorParametersType)obAD);
							}
							else if(name.StartsWith("DspMotorAzimuth"))
							{
								ver = new DspPanParameters((DspMotorAzimuthParametersType)obAD);
							}
							break;
						}
						break;
					}
				}
				return ver;
			}
		}

		/// <summary>
		/// Logs each description's Name and Role and reads the pan setup table. Every value in _ht
		/// must be a non-null DeflectionModuleDescription, or the cast or the Name read throws.
		/// </summary>
		public static void Test(Hashtable _ht)
		{
			foreach(object o in _ht.Values)
			{
				DeflectionModuleDescription ad = (DeflectionModuleDescription)o;
				melvania.lib.Gen.LogWin.Default.LogEx.WriteLine(ad.Name);
				melvania.lib.Gen.LogWin.Default.LogEx.WriteLine(ad.Role);
				
				IDeflectionParameters p1 = ad.DeflectionParameters;
				if(p1 is ITmlPanParameters)
				{
					Hashtable x1 = ((ITmlPanParameters)p1).TmlSetup;
				}
			}
		}

	}

	/// <summary>
	/// Wraps one motor's parameter object. Getters for optional values return a fixed default when
	/// the matching Specified flag is false; the other getters pass the stored value through.
	/// </summary>
	internal class TmlParameters : ITmlParameters
	{
		protected TmlMotorParametersType m_pars;
	
		internal TmlParameters(TmlMotorParametersType _ob)
		{
			m_pars = _ob;
		}

		public virtual double MaxSpeed
		{
			get
			{
				// Defaults used when a value is not specified: MaxSpeed 0.01, MinSpeed 0.001,
				// ResetTime 4000, EncoderDivider 1.0 and ParkingPosition 0.0.
				if(!m_pars.MaxSpeedSpecified) return 0.01;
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
				// Reports whether the code was specified, while HallEmulationCode returns the
				// stored value either way.
				return m_pars.HallEmulationCodeSpecified;
			}
		}

		public virtual double MinSpeed
		{
			get
			{
				if(!m_pars.MinSpeedSpecified) return 0.001;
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

		public virtual int TmlTransport
		{
			get
			{
				// Converts through the value's name: the text of m_pars.TmlTransport is parsed as
				// a TmlTransportType member and that member's number is returned. The name must
				// exist in TmlTransportType, or Enum.Parse throws.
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
		/// UseMotionStatus and DebugMode are fixed at false and 0 and are not read from the
		/// configuration.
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

		public virtual int ResetTime
		{
			get
			{
				if(!m_pars.ResetTimeSpecified) return 4000;
				return m_pars.ResetTime;
			}
		}

		public virtual double EncoderDivider
		{
			get 
			{
				if(!m_pars.EncoderDividerSpecified) return 1.0;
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

		public virtual double ParkingPosition
		{
			get 
			{ 
				if(!m_pars.ParkingPositionSpecified) return 0.0;
				return m_pars.ParkingPosition;
			}
		}

		/// <summary>
		/// Lets callers tell an explicit 0.0 parking position apart from the default.
		/// </summary>
		public virtual bool ParkingPositionSpecified
		{
			get 
			{ 
				return m_pars.ParkingPositionSpecified;
			}
		}

	}

	internal class TmlPanParameters : TmlParameters, ITmlPanParameters
	{
	
		internal TmlPanParameters(TmlMotor_1_ParametersType _ob) : base(_ob){}

		/// <summary>
		/// Downcast of the base field; it holds because the only constructor takes this type.
		/// </summary>
		internal TmlMotor_1_ParametersType pars
		{
			get {return (TmlMotor_1_ParametersType)m_pars;}
		}

		#region ITmlPanParameters Members

		/// <summary>
		/// Pan defaults when a value is not specified: RotationAccuracy 10, ReturnSpeed 0.5,
		/// TargetingSpeed 0.01, GearBox 1, TimeCorr 0.6 and CompletePass false.
		/// </summary>
		public int RotationAccuracy
		{
			get 
			{
				if(!pars.RotationAccuracySpecified) return 10;
				return pars.RotationAccuracy;
			}
		}

		public double ReturnSpeed
		{
			get 
			{
				if(!pars.ReturnSpeedSpecified) return 0.5;
				return pars.ReturnSpeed;
			}
		}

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
				if(!pars.TargetingSpeedSpecified) return 0.01;
				return pars.TargetingSpeed;
			}
		}

		public int GearBox
		{
			get
			{
				if(!pars.GearBoxSpecified) return 1;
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

		public System.Collections.Hashtable TmlSetup
		{
			get 
			{
				return _TmlSetup(pars.TmlSetup);
			}
		}

		public System.Collections.Hashtable TmlSetupPos
		{
			get
			{
				return _TmlSetup(pars.TmlSetupPos);
			}
		}

		public System.Collections.Hashtable TmlSetupWork
		{
			get
			{
				return _TmlSetup(pars.TmlSetupWork);
			}
		}

		/// <summary>
		/// Builds a name-to-value table from every public property of ts and drops each property X
		/// whose XSpecified partner is false. The Specified flags themselves are never included,
		/// and a null ts gives null. Example: Gain=5 with GainSpecified false plus Mode=2 with no
		/// partner gives only Mode=2.
		/// </summary>
		public Hashtable _TmlSetup(TmlSetupType ts)
		{
			if(ts==null) return null;

			Hashtable ht1 = new Hashtable();
			Hashtable ht2 = new Hashtable();

			string sp = "Specified";
			int len = sp.Length;

			PropertyInfo []fi = ts.GetType().GetProperties();

			foreach(PropertyInfo pi in fi)
			{
				string na = pi.Name;
				object val = pi.GetValue(ts, null);
				
				if(na.EndsWith(sp))
				{
					// Strips the suffix, so "GainSpecified" is stored under "Gain" to match the
					// value's key.
					ht2.Add(na.Substring(0, na.Length - len), val);
				}
				else
				{
					ht1.Add(na, val);
				}
			}

			foreach(DictionaryEntry de in ht2)
			{
				// Every property ending in Specified must be a bool, or this unboxing throws.
				// Removing a key that is absent does nothing.
				bool sp1 = (bool)de.Value;
				if(!sp1)
				{
					ht1.Remove(de.Key);
				}
			}

			return ht1; 
		}

		public double TimeCorr
		{
			get
			{
				if(!pars.TimeCorrSpecified) return 0.6;
				return pars.TimeCorr;
			}
		}

		public bool CompletePass
		{
			get
			{
				if(!pars.CompletePassSpecified) return false;
				return pars.CompletePass;
			}
		}
		#endregion
	}

	internal class TmlMirrorParameters : TmlParameters, ITmlMirrorParameters
	{
		internal TmlMotor_ParametersType pars
		{
			get {return (TmlMotor_ParametersType)m_pars;}
		}

		internal TmlMirrorParameters(TmlMotor_ParametersType _ob) : base(_ob){}

		#region ITmlMirrorParameters Members

		/// <summary>
		/// The index-mark capture flag is read from ChkMirrorZero and defaults to false.
		/// </summary>
		public virtual bool UseIndexMarkCapture
		{
			get
			{
				if(!pars.ChkMirrorZeroSpecified) return false;
				return pars.ChkMirrorZero;
			}
		}

		public virtual bool bMirrorDown
		{
			get
			{
				// Defaults to true, unlike the other optional flags in these wrappers.
				if(!pars.MirrorDownSpecified) return true;
				return pars.MirrorDown;
			}
		}

		#endregion
	}

	/// <summary>
	/// One constructor per board parameter type limits wrapping to these six types. All of them are
	/// stored untyped in m_mod and read by reflection.
	/// </summary>
	internal class BYModuleDescription : ModuleDescription, IBY73ModuleDescription
	{
		internal BYModuleDescription(BY73Type pars) : base(pars){}
		internal BYModuleDescription(BY73BType pars) : base(pars){}
		internal BYModuleDescription(BY73CType pars) : base(pars){}
		internal BYModuleDescription(BY73HType pars) : base(pars){}
		internal BYModuleDescription(BY74AType pars) : base(pars){}
		internal BYModuleDescription(BY76Type pars) : base(pars){}	

		public string BoardVer
		{
			get
			{
				object o = ModuleDescription.GetFieldOrProperty(m_mod, "BoardVer");
				// BoardVer must exist and be non-null, or ToString throws.
				return o.ToString();
			}
		}

		public int MaintCode
		{
			get 
			{
				object o = ModuleDescription.GetFieldOrProperty(m_mod, "MaintCode");
				// MaintCode must exist and hold a boxed int.
				return (int)o;
			}
		}

	}

	internal class BA8XModuleDescription : ModuleDescription, IBA83ModuleDescription
	{
		BA8XType m_pars;
		protected double m_Fcrystal;
		internal BA8XModuleDescription(BA8XType pars) : base(pars)
		{
			m_pars = pars;
			// Fcrystal is copied once here, so the Fcrystal property does not see later changes to
			// the parameter object. XilConv and XilDump read the object on each call.
			m_Fcrystal = m_pars.Fcrystal;
		}

		public string BoardVer
		{
			get
			{
				object o = ModuleDescription.GetFieldOrProperty(m_mod, "BoardVer");
				return o.ToString();
			}
		}

		public string XilConv{get{return m_pars.XilConv;}}

		public string XilDump{get{return m_pars.XilDump;}}


		public double Fcrystal
		{
			get
			{
				return m_Fcrystal;
			}
		}

		public CONVMODE ConvMode
		{
			get
			{
				// An empty or missing mode means A0; any other unknown text makes Enum.Parse
				// throw.
				if(m_pars.ConvolutionMode=="" || m_pars.ConvolutionMode==null)
					return CONVMODE.A0;

				return (CONVMODE) Enum.Parse(typeof(CONVMODE), m_pars.ConvolutionMode);
			}
		}

	}

	internal class CBUSModuleDescription : ModuleDescription, ICBUSModuleDescription
	{
		ProcessorDescr m_pd;

		internal CBUSModuleDescription(CBUSModuleType _cb, CBUS_ParameterType [] _cbp) : base(_cb)
		{
			// The processor description is built once, from the module's processors and the CBUS
			// parameter list, and every read of ProcessorDescr returns that same instance.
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

	internal class FBDescription : IFBDescription
	{
		/// <summary>
		/// The functional block's parameter object. Role and Enabled are read from it by name, so
		/// any type with those members fits, while subclasses cast it to their own type.
		/// </summary>
		protected object m_pars;
		internal FBDescription(object pars)
		{
			m_pars = pars;
		}

		public virtual string Role
		{
			get
			{
				object o = ModuleDescription.GetFieldOrProperty(m_pars, "Role");
				// Throws if Role is absent or null.
				return o.ToString();
			}
		}

		public virtual bool Enabled
		{
			get
			{
				object o = ModuleDescription.GetFieldOrProperty(m_pars, "Enabled");
				return (bool)o;
			}
		}
	}

	internal class FBCBUSDataStreamDescription : FBDescription, IFBCBUSDataStreamDescription
	{
		FBCBUSDataStreamType DSD
		{
			// The cast throws InvalidCastException if the constructor was given another type, but
			// only on first use, not at construction.
			get {return (FBCBUSDataStreamType)m_pars;}
		}

		internal FBCBUSDataStreamDescription(object pars) : base(pars){}
		public virtual string PacketId
		{
			get
			{
				return DSD.PacketId.ToString();
			}
		}


	}

	internal class TSensorDescription : FBDescription, ITSensorDescription
	{
		TSENSORType TS
		{
			// Same deferred cast as in the data stream description.
			get {return (TSENSORType)m_pars;}
		}

		internal TSensorDescription(object pars) : base(pars){}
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
