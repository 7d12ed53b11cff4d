using System.Collections;
using JetBrains.Annotations;
using melvania.lib.RelPRV;
using melvania.sc.ScanLib;

namespace melvania.sc.RalvivikBridge
{
    /// <summary>
    /// Container of the scanning configurations
    /// </summary>
	public class Configurations : IConfigurations
	{
        private Hashtable m_scs;			// Scan Configurations hashed by name
        private string m_def;			// name of default configuration

		public Configurations()
		{
			m_scs = new Hashtable();
		}
        /// <summary>
        /// Returns null when no signal synthesizer exists and throws for any synthesizer type other
        /// than LHH.
        /// </summary>
        private static IFState Create()
        {
            IFState alF = null;
            double lFreq = ModuleManager.Instance.GetMainFrequency();
            IFSynth ifc = (IFSynth)ModuleManager.Instance.Fblocks[FBRole.Signal];
            if (ifc != null)
            {
                FSynthType fsType = ifc.GetFSynthType();
                if (fsType == FSynthType.Si4133)		//  mf,rf, CM
                {
                    alF = new FreqStateLHH_Ex(lFreq);
                }
                else
                {
                    throw new System.ApplicationException("Unsupported Signal generator");
                }
            }
            return alF;
        }

        // Bridges the external interface of RepparsData with internal interfaces of Scan
		
        public static IConfigurations InitFromZendenix([NotNull] IPrvContent _prv)
		{
            //  Constructs the Scan configurations after the RepparsData have been already successfully parsed
            //  The default configuration is also constructed
            
            if (_prv.Configs == null)
            {
                // With no configuration list, no container is built and the caller gets null.
                return null;
            }
            Configurations sc = new Configurations();

            foreach (string cfg in _prv.Configs)
            {
                IPrvConfiguration prvCfg = _prv.GetConfiguration(cfg);
                if (prvCfg != null)
                {
                    IFState[] ifs = new IFState[prvCfg.NPass()];
                    IOpModeSettings[] iso = new IOpModeSettings[prvCfg.NPass()];
                    for (int iP = 0; iP < prvCfg.NPass(); iP++)	// For all passes within this configuration
                    {
                        // The constructor takes the gain code first, so L1_A becomes the gain code
                        // and L1_B the L1_B code.
                        int L1_B = prvCfg.GetCbusValue(iP, "L1_B");
                        int L1_A = prvCfg.GetCbusValue(iP, "L1_A");
                        OpModeSettings oms = new OpModeSettings(L1_A, L1_B);
                        iso[iP] = oms;
                        // A new frequency state is created per pass; when it is null the pass
                        // keeps a null entry in ifs.
                        IFState ifst = Create();
                        if (ifst != null)
                        {
                            prvCfg.FillFreqState(ifst, iP);
                            ifs[iP] = ifst;
                        }
                    }//Next Pass
                    IScanConfiguration isc = new ScanConfiguration(ifs, iso, cfg);
                    // A duplicate name is rejected by AddCfg and the later configuration is
                    // dropped silently.
                    sc.AddCfg(isc);
                }//Eof configuration creation & insertion
            }
            // default configuration setting
            sc.SetDefault(_prv.DefaultConfigName);
            return sc;
        }

        /// <summary>
        /// sets the default configuration name
        /// </summary>
        /// <param name="dcfg"></param>
        public void SetDefault(string dcfg)
        {
            m_def = dcfg;
        }

        /// <summary>
        /// Returns false and keeps the existing entry when the name is already stored.
        /// </summary>
        public bool AddCfg(IScanConfiguration isc)
        {
            string name = isc.GetName();
            if (m_scs.ContainsKey(name))
                return false;
            m_scs.Add(name, isc);
            return true;
        }

        /// <summary>
        /// returns the set of configuration names having no suffices
        /// </summary>
        /// <returns></returns>
        public string[] GetFreqConfigurationNames()
        {
            // Names are cut at the first '#', so "A#1" and "A#2" both yield "A", listed once.
            ArrayList al = new ArrayList();
            foreach (DictionaryEntry entry in m_scs)
            {
                string cfgName = entry.Key as string;
                int i = cfgName.IndexOf('#');
                if (i >= 0)
                    cfgName = cfgName.Substring(0, i);
                if(!al.Contains(cfgName))
                    al.Add(cfgName);
            }
            return (string[])al.ToArray(typeof(string));
        }

        /// <summary>
        /// returns all configuration names
        /// </summary>
        /// <returns></returns>
        public string[] GetAllConfigurationNames()
        {
            string[] names = new string[m_scs.Count];
            int idx = 0;
            foreach (string name in m_scs.Keys)
            {
                names[idx++] = name;
            }
            return names;
        }

        /// <summary>
        /// returns the names of configurations of the specified CFG
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string[] GetSubConfigurationNames(string name)
        {
            ArrayList al = new ArrayList();
            foreach (DictionaryEntry entry in m_scs)
            {
                string cfgName = entry.Key as string;
                int i = cfgName.IndexOf('#');
                // A name without '#' counts as its own base, so "A" is listed among the
                // sub-configurations of "A".
                string cfg = (i >= 0) ? cfgName.Substring(0, i) : cfgName;
                if (cfg == name)
                {
                    al.Add(cfgName);
                }
            }
            return (string[])al.ToArray(typeof(string));
        }

        /// <summary>
        /// Returns configuration
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
		public IScanConfiguration GetConfiguration(string name)
		{
			// Returns null for an unknown name, since Hashtable yields null for missing keys.
			return  m_scs[name] as IScanConfiguration;
		}

        /// <summary>
        /// Returns name of the default configuration
        /// </summary>
        /// <returns></returns>
		public string GetDefaultConfigurationName()
		{
			return m_def;
		}
	}//EOF ScanningConfigurations
}
