/*
 * Parses a generated station parameter object by reflection into lookup tables that describe one
 * CBUS station. The constructor visits each public field and property and sorts the non-null
 * values by runtime type or member name. Functional blocks go to m_ht, CBUS parameter definitions
 * to m_cbs and their values per operating mode to m_cbs_vals. ADC10 channel parameters go to
 * m_htADC10 and the other optional values to m_params. The getters serve these tables, or read
 * identity fields from the station object, returning 0 when the matching "Specified" flag is
 * false.
 */
using System;
using System.Collections;
using System.Reflection;

namespace melvania.lib.RelPRV
{
    using melvania.lib.Interfaces;
    using melvania.lib.RelPRVClasses;
    using norlania.lib.math.geom;

    internal class StationDescription : IStationDescription, IParamsDescription
	{
        protected CBUSStationType m_pars;
        protected string m_name;
        /// <summary>
        /// Block name to description; temperature sensors are stored under "TSENSOR#" plus their
        /// INDEX.
        /// </summary>
        protected Hashtable m_ht;
        protected Hashtable m_htADC10;
        protected Hashtable m_cbs;
        /// <summary>
        /// Parameter name to a Hashtable of operating-mode key to int value, filled from the
        /// supplied CBUS_ParameterType list.
        /// </summary>
        protected Hashtable m_cbs_vals;
        protected Hashtable m_params;
       
        /// <summary>
        /// Leaves every table null, so GetFBDescription, OpModes and EnumerateTSensors throw
        /// NullReferenceException unless a subclass fills the tables.
        /// </summary>
        internal StationDescription()
        {
        }
        internal StationDescription(string name, CBUSStationType pars, CBUS_ParameterType[] _cbps)
        {
            this.m_pars = pars;
            this.m_name = name;
            this.m_ht = new Hashtable();
            this.m_cbs = new Hashtable();
            this.m_cbs_vals = new Hashtable();
            this.m_params = new Hashtable();
            this.m_htADC10 = new Hashtable();
            FieldInfo[] fields = m_pars.GetType().GetFields();
            PropertyInfo[] properties = m_pars.GetType().GetProperties();
            ArrayList names = new ArrayList();
            foreach (FieldInfo fi in fields) names.Add(fi.Name);
            foreach (PropertyInfo pi in properties) names.Add(pi.Name);

            foreach (string pName in names)
            {
                object ob = ModuleDescription.GetFieldOrProperty(m_pars, pName);
                FBDescription fbd = null;
                if (ob != null)
                {
                    if (ob is FunctionalBlockType)
                    {
                        fbd = new FBDescription(ob as FunctionalBlockType);
                        m_ht.Add(pName, fbd);
                    }
                    else if (ob is FBFanType)
                    {
                        fbd = new FBDescription(ob as FBFanType);
                        m_ht.Add(pName, fbd);
                    }
                    else if (ob is Array)
                    {  // sequence of objects
                        Array ar = ob as Array;
                        // The first element decides how the whole array is treated, and the
                        // foreach loops cast every element to that type. An empty array throws
                        // IndexOutOfRangeException here.
                        object first = ar.GetValue(0);

                        if (first is TSENSORType)
                        {  // sequence of tsensors
                            foreach (TSENSORType t in (ob as Array))
                            {
                                fbd = new TSensorDescription(t);
                                // Two sensors with the same INDEX make Add throw
                                // ArgumentException.
                                m_ht.Add("TSENSOR#"+t.INDEX, fbd);
                            }
                        }
                        else if (first is CBUSParameterDefinitionType)
                        {  // sequence of cbus parameters
                            // Every definition of the array is registered, under its Name.
                            foreach (CBUSParameterDefinitionType par in ar)
                            {
                            string parName = par.Name;
                            m_cbs.Add(parName, par);
                            // Every supplied value whose Name matches is imported. _cbps is
                            // dereferenced only here, so a null list fails only for stations that
                            // define CBUS parameters.
                            foreach (CBUS_ParameterType cbp in _cbps)
                                if (parName == cbp.Name) /* import values  */
                                {
                                    if (!m_cbs_vals.ContainsKey(parName))
                                        m_cbs_vals.Add(parName, new Hashtable());
                                    Hashtable hh = (Hashtable)m_cbs_vals[parName];
                                    string keys = cbp.OpModeKey;
                                    // An empty or null OpModeKey stores the value under
                                    // "ALL_MODES". Otherwise the key is split on ';', so "M1;M2"
                                    // with Value "7" adds M1→7 and M2→7. A non-integer Value
                                    // throws FormatException, and a repeated mode for one
                                    // parameter throws ArgumentException.
                                    if (keys == "" || keys == null)
                                    {
                                        keys = "ALL_MODES";
                                        hh.Add(keys, int.Parse(cbp.Value));
                                    }
                                    else
                                        foreach (string key in keys.Split(';'))
                                            hh.Add(key, int.Parse(cbp.Value));
                                }
                            }
                               
                        }
                        else if (first is AD0GN_ParametersType)
                        {
                            foreach (AD0GN_ParametersType p in (ob as Array))
                                m_params.Add(p.Value, new VD2(p.A, p.B));
                        }
                        else if (first is ADC10_ParametersType)
                        {
                            foreach (ADC10_ParametersType p in (ob as Array))
                                m_htADC10.Add(p.Channel, new ADC10_Parameter(p.A, p.B, p.Channel, p.Units, p.Descr));
                        }
                    }
                    else if (pName == "FBAudioIndicator")
                    {
                        fbd = new FBDescription(ob as FBAudioIndicatorType);
                        m_ht.Add(pName, fbd);
                    }
                    else if (pName == "FBCBUSDataStream")
                    {
                        fbd = new FBCBUSDataStreamDescription(ob as FBCBUSDataStreamType);
                        m_ht.Add(pName, fbd);

                    }
                    else if (pName == "DECI")
                    {
                        // The unboxing cast throws InvalidCastException unless DECI holds a boxed
                        // int.
                        m_params.Add(pName, (int)ob);
                    }
                    else if (pName == "FBBattery")
                    {
                        fbd = new FBDescription(ob as FBBatteryType);
                        m_ht.Add(pName, fbd);
                    }
                    
                }
            }
        }
        #region IStationDescription Members

        public virtual Hashtable ADC10Parameters()
        {
            return m_htADC10;
        }
        public virtual object OptionalParameters()
        {
            return m_params;
        }

        #endregion

        #region IModuleDescription Members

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
                return m_pars.DIAG;
            }
        }

        public virtual string Name
        {
            get
            {
                return m_name;
            }
        }

        public virtual int SerialNumber {get{return 0;}}


        public virtual CBUS_ID ID
        {
            get
            {
                // Converts by member name into CBUS_ID; when the ID is not specified, 0 is
                // returned as the enum value.
                return m_pars.CBUS_IDSpecified ? (CBUS_ID)Enum.Parse(typeof(CBUS_ID), m_pars.CBUS_ID.ToString()) : 0;

            }

        }

      
        public virtual CBUS_A ADDR
        {
            get
            {
                return m_pars.MODULE_ADDRSpecified ? (CBUS_A)Enum.Parse(typeof(CBUS_A), m_pars.MODULE_ADDR.ToString()) : 0;
            }

        }

        public virtual int Version
        {
            get
            {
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

        #endregion

        #region ICBUSStationDescription Members

        /// <summary>
        /// Returns null for an unknown name or a stored value that is not an IFBDescription.
        /// </summary>
        public virtual IFBDescription GetFBDescription(string name)
        {
            return m_ht[name] as IFBDescription;
        }

        #endregion

        #region ICBUSStationDescription Members

        public System.Collections.Generic.List<TSensorDescr> EnumerateTSensors()
        {
            System.Collections.Generic.List<TSensorDescr> list = new System.Collections.Generic.List<TSensorDescr>();
            // Only temperature-sensor entries are listed, in Hashtable enumeration order, which is
            // unspecified. Role converts by member name into the ScanLib enum, and a non-numeric
            // Idx throws FormatException.
            foreach (object o in m_ht.Values)
            {
                TSensorDescription d = o as TSensorDescription;
                if (d != null)
                {
                    TSensorDescr k = new TSensorDescr();
                    k.Role = (melvania.sc.ScanLib.TSensor)Enum.Parse(typeof(melvania.sc.ScanLib.TSensor), d.Role.ToString());
                    k.Index = int.Parse(d.Idx);
                    list.Add(k);
                }
            }
            return list;
        }

        #endregion

        #region ICBUSStationDescription Members

        public Hashtable OpModes(string param_name)
        {
            // Returns null for a parameter with no imported values, even when m_cbs holds its
            // definition.
            return m_cbs_vals[param_name] as Hashtable;
        }
        #endregion
    }
}
