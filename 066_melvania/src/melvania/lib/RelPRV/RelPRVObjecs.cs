/*
 * Wraps configuration objects behind the module description interfaces and reads their members by
 * name through reflection, so one class can serve several generated types. ModuleDescription
 * supplies the reflection helpers and the shared identity properties.
 * DeflectionModuleDescription.CreateAll turns a deflection system into a table of builder markers
 * plus one description per motor or passive axis member. Its parameter properties choose a wrapper
 * class by the prefix of a member name ending in "Parameters". The board, CBUS, functional block,
 * data stream and temperature sensor classes expose their own typed or reflected values.
 */
using System;
using System.Collections;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
	class ModuleDescription:IModuleDescription
	{
		protected object m_mod;

		/// <summary>
		/// Looks for a public field first and then a public property with that name. A null result
		/// means either that neither exists or that the member holds null; callers cannot tell
		/// these apart.
		/// </summary>
		public static object GetFieldOrProperty(object x, string n)
		{
			// Try to get a FieldInfo object representing a field with the specified name
			System.Reflection.FieldInfo fi = x.GetType().GetField(n);

			if (fi != null)
			{
				return (fi.GetValue(x));
			}

			// Try to get a PropertyInfo object representing a property with the specified name
			System.Reflection.PropertyInfo pi = x.GetType().GetProperty(n);

			if (pi != null)
			{
				return (pi.GetValue(x, null));
			}

			return (null);
		}

		/// <summary>
		/// Writes the field if one exists, otherwise the property. If neither exists, the call
		/// silently does nothing.
		/// </summary>
		public static void SetFieldOrProperty(object x,string n, object val)
		{

			// Try to get a FieldInfo object representing a field with the specified name
			System.Reflection.FieldInfo fi = x.GetType().GetField(n);

			if (fi != null)
			{
				fi.SetValue(x,val);
				return;
			}

			// Try to get a PropertyInfo object representing a property with the specified name
			System.Reflection.PropertyInfo pi = x.GetType().GetProperty(n);

			if (pi != null)
			{
				pi.SetValue(x,val,null);
				return;
			}
		}


		
		internal ModuleDescription(object mod)
		{
			m_mod=mod;
		}
		
		/// <summary>
		/// Derived from ToString, so for a type name "A.B.FooType" it takes the text after the last
		/// dot and before the last "Type", giving "Foo". A string without "Type" makes the length
		/// negative, and Substring throws.
		/// </summary>
		public virtual string Name
		{
			get
			{
				string ss=m_mod.ToString();
				int ri=ss.LastIndexOf('.');
				int ei=ss.LastIndexOf("Type");
				return ss.Substring(ri+1,ei-ri-1);
			}
		}

		/// <summary>
		/// The unboxing cast needs MODULE_SN to be exactly an int; a missing member gives 0.
		/// </summary>
		public virtual int SerialNumber
		{
			get
			{
				object ob=GetFieldOrProperty(m_mod,"MODULE_SN");
				if(ob!=null) return (int)ob; else return 0;
			}
		}

		/// <summary>
		/// Id uses ToString, so it works for any MODULE_ID type, while Description below casts
		/// MODULE_ID to string and throws if it is not one.
		/// </summary>
		public string Id
		{
			get
			{
				object ob=GetFieldOrProperty(m_mod,"MODULE_ID");
				if(ob==null) return ""; else return ob.ToString();
			}
		}

		public virtual string Description
		{
			get
			{
				object ob=GetFieldOrProperty(m_mod,"MODULE_ID");
				if(ob==null) return ""; else return (string)ob;
			}
		}

		/// <summary>
		/// Returns 0 when there is no Version member; otherwise the value must be a boxed int.
		/// </summary>
		public virtual int Version
		{
			get
			{
				object ob=GetFieldOrProperty(m_mod,"Version");
				if(ob==null) return 0; else return (int)ob;
			}
		}
	}

	/// <summary>
	/// Describes one motor or axis member of a deflection system. The member name is kept
	/// separately because Name is overridden to return it.
	/// </summary>
	class DeflectionModuleDescription:ModuleDescription,IDeflectionModuleDescription
	{
		string m_name;

		/// <summary>
		/// This private copy hides the base helper inside this class and behaves the same way.
		/// </summary>
		static object GetFieldOrProperty(object x, string n)
		{
			// Try to get a FieldInfo object representing a field with the specified name
			System.Reflection.FieldInfo fi = x.GetType().GetField(n);

			if (fi != null)
			{
				return (fi.GetValue(x));
			}

			// Try to get a PropertyInfo object representing a property with the specified name
			System.Reflection.PropertyInfo pi = x.GetType().GetProperty(n);

			if (pi != null)
			{
				return (pi.GetValue(x, null));
			}

			return (null);
		}


		/// <summary>
		/// Returns an empty table when no DeflectionSystem is configured. Builder keys map to null,
		/// except the DSP controller key, which maps to an FBlockDsp. Every other entry maps a
		/// member name to its DeflectionModuleDescription.
		/// </summary>
		public static Hashtable CreateAll(PARAMETERS prv)
		{
			Hashtable ht_mods=new Hashtable();
			var ds=prv.HardwareConfiguration.DeflectionSystem;
			if(ds==null) return ht_mods;
			object dm=ds.Item;
			if(dm is TmlMotorsType)
			{
				ht_mods.Add("FBSphericalDeflection_Builder", null);
			}
			else
				if(dm is DspMotorsType)
			{
					DspMotorsType dtp=dm as DspMotorsType;
					if(dtp.FBDspController!=null) ht_mods.Add("FBDspController_Builder",new FBlockDsp(dtp.FBDspController));
					ht_mods.Add("FBSphericalDeflection_Builder", null);
			}
			else
				if (dm is OEMDeflectionTypeA)
			{
				ht_mods.Add("FBOEMDeflection_Builder", null);
			}

			// Fields and properties are pooled by name so that either kind of generated member is
			// found.
			System.Reflection.FieldInfo[] fiArr = dm.GetType().GetFields();
			System.Reflection.PropertyInfo[] piArr = dm.GetType().GetProperties();
			ArrayList aiArr=new ArrayList();
			
			foreach (System.Reflection.FieldInfo fii in fiArr)
				aiArr.Add(fii.Name);
			foreach (System.Reflection.PropertyInfo prp in piArr)
				aiArr.Add(prp.Name);

			foreach(string n in aiArr)
			{
				object mob=GetFieldOrProperty(dm,n);
				if(mob!=null)
				{
					// Only non-null members whose names start with these prefixes become
					// descriptions, and the member name becomes the table key.
					if(n.StartsWith("TmlMotor") || n.StartsWith("DspMotor") || n.StartsWith("PassiveAxis"))
					{
						object nw=new DeflectionModuleDescription(mob,n);
						// Reading Name through reflection returns the overridden value, which is
						// the member name n.
						System.Reflection.PropertyInfo thepi = nw.GetType().GetProperty("Name");
						string thestr=thepi.GetValue(nw, null) as string;
						ht_mods.Add(thestr, nw);
					}
				}
			}
			return ht_mods;
		}
		
		internal DeflectionModuleDescription(object _motor,string _name):base(_motor)
		{
			m_name=_name;
		}
		
		public override string Name
		{
			get { return m_name; }
		}
		
		/// <summary>
		/// Throws NullReferenceException when the wrapped object has no Role member or its Role is
		/// null.
		/// </summary>
		public virtual string Role
		{
			get
			{
				return GetFieldOrProperty(m_mod,"Role").ToString();
			}
		}

		/// <summary>
		/// The cast needs a boolean Enabled member and throws when it is missing.
		/// </summary>
		public virtual bool Enabled
		{
			get
			{
				return (bool)GetFieldOrProperty(m_mod,"Enabled");
			}
		}

		/// <summary>
		/// Scans every member name ending in "Parameters". For Tml and Dsp names, each later match
		/// replaces the earlier one, so the last one wins; a PassiveAxis match stops the scan at
		/// once. "TmlMotor_1" and "DspMotorAzimuth" give pan wrappers, and other Tml or Dsp names
		/// give mirror wrappers. The result is null when nothing matches.
		/// </summary>
		public virtual IEncoderParameters EncoderParameters
		{
			get
			{
				if(m_mod==null) return null;
				IEncoderParameters ep=null;
				
				System.Reflection.FieldInfo[] fiArr = m_mod.GetType().GetFields();
				System.Reflection.PropertyInfo[] piArr = m_mod.GetType().GetProperties();
				ArrayList aiArr=new ArrayList();
				
				foreach (System.Reflection.FieldInfo fii in fiArr)
					aiArr.Add(fii.Name);
				
				foreach (System.Reflection.PropertyInfo prp in piArr)
					aiArr.Add(prp.Name);

				foreach(string s in aiArr)
				{
					if(s.EndsWith("Parameters"))
					{
						object mpar=GetFieldOrProperty(m_mod,s);
						if(s.StartsWith("Tml"))
						{
							if(s.StartsWith("TmlMotor_1")) ep=new TmlPanParameters((TmlMotor_1_ParametersType)mpar);
							else ep=new TmlMirrorParameters((TmlMotor_ParametersType)mpar);
						}
						else
							if(s.StartsWith("Dsp"))
						{
							if(s.StartsWith("DspMotorAzimuth")) ep=new DspPanParameters((DspMotorAzimuthParametersType)mpar);
							else ep=new DspMirrorParameters((DspMotorMirrorParametersType)mpar);
						}
						if(s.StartsWith("PassiveAxis"))
						{
							ep=new PassiveAxisParameters((PassiveAxisParametersType)mpar);
							break;
						}
					}
				}
				return ep;
		
			}
		}
		
		/// <summary>
		/// Unlike EncoderParameters, this stops at the first member ending in "Parameters",
		/// whatever its prefix. If that member is a Dsp one that is neither Mirror nor Azimuth, or
		/// has any other prefix, the result is null.
		/// </summary>
		public virtual IDeflectionParameters DeflectionParameters
		{
			get
			{
				if(m_mod==null) return null;
				IDeflectionParameters ep=null;
				System.Reflection.FieldInfo[] fiArr = m_mod.GetType().GetFields();
				System.Reflection.PropertyInfo[] piArr = m_mod.GetType().GetProperties();
				ArrayList aiArr=new ArrayList();
				
				foreach (System.Reflection.FieldInfo fii in fiArr)
					aiArr.Add(fii.Name);
				
				foreach (System.Reflection.PropertyInfo prp in piArr)
					aiArr.Add(prp.Name);

				foreach(string s in aiArr)
				{
					if(s.EndsWith("Parameters"))
					{
						object mpar=GetFieldOrProperty(m_mod,s);
						if(s.StartsWith("Tml"))
						{
							if(s.StartsWith("TmlMotor_1")) ep=new TmlPanParameters((TmlMotor_1_ParametersType)mpar);
							else ep=new TmlMirrorParameters((TmlMotor_ParametersType)mpar);
							break;
						}
						else
							if(s.StartsWith("Dsp"))
						{
							if(s.StartsWith("DspMotorMirror")) ep=new DspMirrorParameters((DspMotorMirrorParametersType)mpar);
							else
								if(s.StartsWith("DspMotorAzimuth")) ep=new DspPanParameters((DspMotorAzimuthParametersType)mpar);
							break;
						}
						break;
					}
				}
				return ep;
			}
		}

		/// <summary>
		/// Logs the name and role of each entry. Every value in the table must be a non-null
		/// DeflectionModuleDescription, otherwise the cast or a property read throws.
		/// </summary>
		public static void Test(Hashtable _ht)
		{
			foreach(object o in _ht.Values)
			{
				DeflectionModuleDescription m=(DeflectionModuleDescription)o;
					melvania.lib.Gen.LogWin.Default.LogEx.WriteLine(m.Name);
				melvania.lib.Gen.LogWin.Default.LogEx.WriteLine(m.Role);
				IDeflectionParameters ps=m.DeflectionParameters;
				if(ps as ITmlPanParameters!=null)
				{
					Hashtable ht=((ITmlPanParameters)ps).TmlSetup;
				}
			}
		}
	}

	/// <summary>
	/// One wrapper for several board types; each constructor only passes the object to the base
	/// class.
	/// </summary>
	class BYModuleDescription:ModuleDescription, IBY73ModuleDescription
	{
		internal BYModuleDescription(melvania.lib.RelPRVClasses.BY73Type    pars):base(pars) {}
		internal BYModuleDescription(melvania.lib.RelPRVClasses.BY73BType   pars):base(pars) {}
		internal BYModuleDescription(melvania.lib.RelPRVClasses.BY73CType   pars):base(pars) {}
		internal BYModuleDescription(melvania.lib.RelPRVClasses.BY73HType   pars):base(pars) {}
		internal BYModuleDescription(melvania.lib.RelPRVClasses.BY74AType   pars):base(pars) {}
		internal BYModuleDescription(melvania.lib.RelPRVClasses.BY76Type    pars):base(pars) {}
		/// <summary>
		/// BoardVer and MaintCode throw when the member is missing; MaintCode also needs a boxed
		/// int.
		/// </summary>
		public string  BoardVer { get { object ob=GetFieldOrProperty(m_mod,"BoardVer"); return ob.ToString(); } } 
		public int MaintCode { get { object ob=GetFieldOrProperty(m_mod,"MaintCode"); return (int)ob; } } 
	}

	class BA8XModuleDescription:ModuleDescription, IBA83ModuleDescription
	{
		melvania.lib.RelPRVClasses.BA8XType m_pars;
		protected double m_Fcrystal;
		internal BA8XModuleDescription(melvania.lib.RelPRVClasses.BA8XType pars):base(pars)
		{ 
			m_pars=pars;
			// Fcrystal is copied once here, so later changes to pars.Fcrystal are not seen through
			// the property.
			m_Fcrystal=m_pars.Fcrystal;
		}
		public string  BoardVer { get { object ob=GetFieldOrProperty(m_mod,"BoardVer"); return ob.ToString(); } }
		public string XilConv { get { return m_pars.XilConv; } }
		public string XilDump { get { return m_pars.XilDump; } }
		public double Fcrystal { get { return m_Fcrystal; } }
		public CONVMODE ConvMode 
		{ 
			get 
			{ 
				// A null or empty mode falls back to CONVMODE.A0. Any other text must exactly
				// match an enum member name, or Enum.Parse throws.
				if (m_pars.ConvolutionMode == ""||m_pars.ConvolutionMode==null)
				{ 
					return CONVMODE.A0; 
				}
				else
					return (CONVMODE)Enum.Parse(typeof(CONVMODE), m_pars.ConvolutionMode); 
			} 
		}

	}

	class CBUSModuleDescription: ModuleDescription, ICBUSModuleDescription
	{
		ProcessorDescr m_pd;

		internal CBUSModuleDescription(melvania.lib.RelPRVClasses.CBUSModuleType _cb, melvania.lib.RelPRVClasses.CBUS_ParameterType[] _cbp) : base(_cb)
		{
			// The processor description is built once from the module's processors and the given
			// CBUS parameter array.
			m_pd=new ProcessorDescr(_cb.Processors, _cbp);
		}

		public virtual IProcessorDescr ProcessorDescr
		{
			get
			{
				return m_pd;
			}
		}
	}

	/// <summary>
	/// Base class for functional block descriptions; it reads Role and Enabled through the shared
	/// reflection helper.
	/// </summary>
	class FBDescription:IFBDescription
	{
		protected object m_pars;
		
		internal FBDescription(object pars)
		{
			m_pars=pars;
		}

		public virtual string Role
		{
			get
			{
				object ob=ModuleDescription.GetFieldOrProperty(m_pars,"Role");
				return ob.ToString();
			}
		}

		public virtual bool Enabled
		{
			get
			{
				object ob=ModuleDescription.GetFieldOrProperty(m_pars,"Enabled");
				return (bool)ob;
			}
		}
	}

	class FBCBUSDataStreamDescription:FBDescription, IFBCBUSDataStreamDescription
	{
		internal FBCBUSDataStreamDescription(object pars):base(pars)
		{
		}

		/// <summary>
		/// Assumes the stored object is an FBCBUSDataStreamType; any other type makes the cast
		/// throw.
		/// </summary>
		FBCBUSDataStreamType DSD { get { return (FBCBUSDataStreamType)m_pars; } }
		public virtual string PacketId { get { return DSD.PacketId.ToString(); } }
	}

	class TSensorDescription: FBDescription, ITSensorDescription
	{
		internal TSensorDescription(object pars) : base(pars)
		{
		}

		/// <summary>
		/// Assumes the stored object is a TSENSORType; any other type makes the cast throw.
		/// </summary>
		TSENSORType TS { get { return (TSENSORType)m_pars; } }

    public virtual string DS_EEPROM { get { return TS.DS_EEPROM; } }
		public virtual string Idx { get { return TS.INDEX.ToString(); } }
  }
}
