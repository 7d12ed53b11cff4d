/*
 * Keeps the scanner's operation modes, configurations and per-pass frequency data, and prepares
 * the hardware for each scan pass. The constructor fills the modes table and the configuration
 * summaries, registers the single instance that the static members use, and loads the
 * configuration set. Callers then pick a configuration and a pass index. PrepareForScanStart turns
 * that choice into a stream helper, CBUS values, HV correction and module preparation. The current
 * configuration name and pass index select the entry used by every per-pass property. SetFreqPass
 * caches its last result, so repeated calls for the same pass skip the costly rebuild.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.sc.HWCore;
using melvania.sc.InitModules;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using norlania.lib.math.scan;
using JetBrains.Annotations;
using HWEnv = melvania.lib.HWEnv;
#endregion

namespace melvania.sc.RalvivikBridge
{
	/// <summary>
	/// Class <c>OperationModeManager</c> handles the operation modes' management.
	/// The expensive operations are performed only when necessary and preserved
	/// to be used afterwards
	/// </summary>
	public class OperationModeManager : IOperationModeManager
	{

		/// <summary>
		/// Stays null when the parameterless constructor is used, so the static Modules property
		/// and everything that depends on it then return null or throw.
		/// </summary>
		protected ModuleManager m_Modules;
		protected IConfigurations m_icfgs;
		protected bool m_custom;
		/// <summary>
		/// Name of the current configuration; it is the key into m_Modes and into m_icfgs.
		/// </summary>
		protected string m_scfg;
		protected FBFreqBase FreqDriver;


		public string ScanParametersFile;
		/// <summary>
		/// Raw bytes of ScanParametersFile, read once in the constructor; it stays null if the file
		/// is absent or cannot be read.
		/// </summary>
		public byte[] ScanParametersContent;
		public double MaxXTalk;

		protected EncoderData m_EncoderData;

		#region switches
		public void SoundOn(bool _bOn)
		{
			FBAudioIndicator ffb = Modules.GetAudioIndicator();

			if (ffb == null)
				return;
			ffb.SoundEnabled = _bOn;
		}

		/// <summary>
		/// Adds the tilt station's address to, or removes it from, DataStream_A of the BY7X digital
		/// module, never leaving it there twice. It does nothing if the tilt block is missing or
		/// disabled, or if the communication module has no BY7X digital part.
		/// </summary>
		public void TiltOn(bool _bOn)
		{
			FBCBUSDataStream ffb = Modules.GetTilt() as FBCBUSDataStream;

			if (ffb == null)
				return;
			if (!ffb.FBlockEnabled) return;

			FBCommunicationModule fcc = Modules.GetCommunicationModule();
			if (fcc == null) return;

			if (fcc.m_digital as BY7XModuleBase == null)
				return;

			BY7XModuleBase minfo = fcc.m_digital as BY7XModuleBase;

			int addr = ffb.Station.StationAddress;
			if (_bOn)
			{

				if (minfo.DataStream_A.IndexOf(addr) < 0)
					minfo.DataStream_A.Add(addr);

			}
			else
			{

				if (minfo.DataStream_A.IndexOf(addr) >= 0)
					minfo.DataStream_A.Remove(addr);
			}

		}
		#endregion

		/// <summary>
		/// Maps each configuration name to its IOperationMode array, which is indexed by pass
		/// number.
		/// </summary>
		protected Hashtable m_Modes = new Hashtable();
		public Hashtable AllOpModes
		{
			get
			{
				return m_Modes;
			}
		}

		/// <summary>
		/// Sends a trigger command to the power and laser-safety stations when they exist. It
		/// returns early only when no ModuleManager instance exists.
		/// </summary>
		public static void CMEAS()
		{
			ModuleManager mm = ModuleManager.Instance;
			if (mm == null) return;
			FBPower fbp = Modules.GetPower();
			if (fbp != null)
				fbp.Station.SendCmd("", CBUS_CMD.CMD_TRIGGER, 0, 0);

			FBLaserSafetyNoDeflection fbl = Modules.GetLaserSafety();
			if (fbl != null)
				fbl.Station.SendCmd("", CBUS_CMD.CMD_TRIGGER, 0, 0);

		}

		public IOperationMode[] OpModes(string cfg)
		{
			return (IOperationMode[])m_Modes[cfg];
		}

		/// <summary>
		/// Indexes the current configuration's modes by pass, so it throws if m_scfg is null, is
		/// not in the table, or the pass is out of range.
		/// </summary>
		public Hashtable GetHVcorr(int pass)
		{
			return ((IOperationMode[])m_Modes[m_scfg])[pass].HVcorr;
		}

        public Hashtable HVcorr
        {
            get
            {
                return GetHVcorr(m_freqIDX);
            }
        }

		public Hashtable GetCBUSVals(int pass)
		{
			// Returns null instead of throwing when there is no current configuration or it has no
			// modes. A bad pass index still throws.
			if (m_scfg == null || m_Modes[m_scfg] == null) return null;
			return ((IOperationMode[])m_Modes[m_scfg])[pass].CBUSVals;
		}

		public Hashtable GetCBUSParams(int pass)
		{
			if (m_scfg == null || m_Modes[m_scfg] == null) return null;
			return ((IOperationMode[])m_Modes[m_scfg])[pass].CBUSParams;
		}

		public Hashtable CBUSVals
		{
			get
			{
				return GetCBUSVals(m_freqIDX);
			}
		}
		public Hashtable CBUSParams
		{
			get
			{
				return GetCBUSParams(m_freqIDX);
			}
		}
		public string OpModeKey
		{
			get
			{
				if (m_scfg == null || m_Modes[m_scfg] == null) return null;
				return ((IOperationMode[])m_Modes[m_scfg])[m_freqIDX].Key;
			}
		}
		public Hashtable Editparams
		{
			get
			{
				return m_Modes;
			}
		}
		public IEncoderData GetEncoderData()
		{
			IDeflectionScan ds = Scan.Modules.DeflectionSystem();
			return ds != null ? ds.MEncoderData : null;
		}

		protected static OperationModeManager m_Instance;
		public static OperationModeManager Instance
		{
			get
			{
				return m_Instance;
			}
		}

		/// <summary>
		/// Destroys the modules before clearing the instance. After this the static Modules
		/// property returns null.
		/// </summary>
		public static void Dispose()
		{
			Modules.Destroy();
			m_Instance = null;
		}

		public static ModuleManager Modules
		{
			get
			{
				if (Instance == null)
					return null;
				return Instance.m_Modules;
			}
		}

		public IConfigurations IConfigurations
		{
			get
			{
				return m_icfgs;
			}
			set
			{
				m_icfgs = value;

			}
		}
		public bool CustomCfg
		{
			get
			{
				return m_custom;
			}
			set
			{
				m_custom = value;

			}
		}

        [NotNull] public readonly Dictionary<string, ConfigModeParams> Configs = new Dictionary<string, ConfigModeParams>();

        public string DefaultConfiguration;

		/// <summary>
		/// An empty or unknown name falls back to DefaultConfiguration. It throws only when that
		/// default is itself empty or absent from Configs.
		/// </summary>
		public ConfigModeParams GetConfigParams(string cfg)
		{
			if (String.IsNullOrEmpty(cfg) || !Configs.ContainsKey(cfg))
				cfg = DefaultConfiguration;
            if (String.IsNullOrEmpty(cfg))
                throw new Exception("Can not set empty Configuration");
			if (!Configs.ContainsKey(cfg))
				throw new Exception(String.Format("Configuration not found {0}", cfg));
            ConfigModeParams p = Configs[cfg];
			return p;
		}

		public bool ConfigurationExists(string cfg)
		{
			if (String.IsNullOrEmpty(cfg))
				return false;
			if (!Configs.ContainsKey(cfg))
				return false;
			return true;
		}

		/// <summary>
		/// Builds m_Modes from every configuration the PRV content lists. A configuration with no
		/// data is logged and skipped. Hashtable.Add throws if a name is already present, so this
		/// must run only once per instance.
		/// </summary>
		private void BuildModesTable()
		{
			IPrvContentS prv = ScannerEnv.PrvContent;
			string[] cfgs = prv.Configs;
			if (cfgs == null)
				return;
			foreach (string config in cfgs)
			{
				IPrvConfiguration cf = prv.GetConfiguration(config);
				if (cf == null)
				{
					HWEnv.HWEnv.ErrorLog.WriteLine("No Opmodes for Configuration {0}", config);
					continue;
				}
				IOperationMode[] imodes = cf.OperationModes;
				m_Modes.Add(config, imodes);
			}
		}

		protected IFState[] m_FrequenciesData;

		/// <summary>
		/// Summarises every non-null PRV configuration into Configs. Dictionary.Add throws on a
		/// name already stored, so a second call fails on the first configuration.
		/// </summary>
		public void FillConfigs()
		{
			RelPrvContent prv = ScannerEnv.PrvContent;

			DefaultConfiguration = prv.DefaultConfigName;

			Dictionary<string, IPrvConfiguration> allconfigs = prv.ListConfigurations();
			if (allconfigs == null || allconfigs.Keys.Count == 0) return;
            
            foreach (string cfgn in allconfigs.Keys)
            {
                if (cfgn == null) continue;
                IPrvConfiguration currpr = allconfigs[cfgn];
                if (currpr == null) continue;
                ConfigModeParams par = FillScanModeParams(prv, currpr, cfgn);
                Configs.Add(cfgn, par);
            }
		}

        /// <summary>
        /// Derives throughput figures from the configuration's first operation-mode key only. For
        /// example, nnn = 1000 and fq = 1e6 give PointsRate = 1000 and pointAddOre = 24000 / 5e7 =
        /// 0.00048. In mode 5 that makes BytesPerPoint 16.00048 with CompressCF 0.6875.
        /// </summary>
        private ConfigModeParams FillScanModeParams(RelPrvContent _prv, [NotNull]IPrvConfiguration confg, string name)
		{
            string modekey = confg.GetOpModeKeys()[0];

			ProcessKeys ky = new ProcessKeys();
			ky.OpModeKey = modekey;
			int xl;
			int nnn = _prv.WindowLength(new ProcessKeys(ky), out xl);

			int md = ConvModeToXilMode(_prv.GetConvMode());
			double fq = _prv.GetFCrystal();
			double BytesPerPoint = 0;
			double PointsRate = fq / nnn;
			double CompressCF = 0.2631578947368421;
			double pointAddOre = (24.0 * nnn) / (50.0 * fq);
			// Mode 0 and any unlisted mode keep BytesPerPoint at 0 and the default CompressCF.
			switch (md)
			{
				case 2:
					BytesPerPoint = 32;
					break;
				case 4:
					BytesPerPoint = 40;
					break;
				case 5:
					BytesPerPoint = 16.0 + pointAddOre;
					CompressCF = 0.6875;
					break;
				case 7:
					BytesPerPoint = 21.0 + pointAddOre;
					CompressCF = 2.0 / 3.0;
					break;
			}

			ConfigModeParams mp1 = new ConfigModeParams()
				{
					NPass = confg.NPass(),
					configName = name,
					CompressCf = CompressCF,
					BytesPerPoint = BytesPerPoint,
					PointsRate = PointsRate
				};

			return mp1;
		}

		/// <summary>
		/// Any CONVMODE not listed maps to 0, the same as A0.
		/// </summary>
		private int ConvModeToXilMode(CONVMODE _cm)
		{
			int ret = 0;
			switch (_cm)
			{
				case CONVMODE.A0:
					ret = 0;
					break;
				case CONVMODE.C2:
					ret = 2;
					break;
				case CONVMODE.C4:
					ret = 4;
					break;
				case CONVMODE.C5:
					ret = 5;
					break;
				case CONVMODE.C7:
					ret = 7;
					break;
			}
			return ret;
		}

		public int MinBaseAmp = 7000;
		public int MinInputAmp = 300;


		/// <summary>
		/// Order matters here. The tables are filled and the instance is registered before
		/// m_Modules is set, and ScannerPermanentData is computed again at the end from
		/// mm.SetScannerParams. That value is then shared with SphericalScanData.
		/// </summary>
		public OperationModeManager(ModuleManager mm)
		{
			BuildModesTable();

			FillConfigs();
			ScannerEnv.ScannerPermanentData = ModuleManager.GetGlobalScannerParameters(ScannerEnv.PrvContent);


			m_Instance = this;
			ScanParametersFile = ScannerEnv.PrvContent.ScanParametersFile;

			// A failed read is only logged, so construction goes on with ScanParametersContent
			// left null.
			try
			{
				if (ScanParametersFile != null && File.Exists(ScanParametersFile))
				{
					FileStream fx = File.OpenRead(ScanParametersFile);
					ScanParametersContent = new byte[fx.Length];
					fx.Read(ScanParametersContent, 0, (int)fx.Length);
					fx.Close();

				}
			}
			catch (Exception e)
			{
				HWEnv.HWEnv.ErrorLog.WriteLine("Failed to read zendenix: {0}," + e.Message, ScanParametersFile);
			}

			mm.OpModeManager = this;


			m_Modules = mm;
			if (ScannerEnv.PrvContent.Content.OperationModes != null)
			{
				try
				{
					m_icfgs = Configurations.InitFromZendenix(ScannerEnv.PrvContent);

				}
				catch (Exception ex)
				{

					LogWin.TraceError(ex);
				}
			}
			if (m_icfgs != null)
			{
				m_scfg = m_icfgs.GetDefaultConfigurationName();

			}
			ScannerEnv.ScannerPermanentData = mm.SetScannerParams(ScannerEnv.PrvContent);
			norlania.lib.math.scan.SphericalScanData.ScannerData = ScannerEnv.ScannerPermanentData;
		}

		/// <summary>
		/// Builds only the tables, without modules or configurations. m_Instance is set first
		/// because InitOpModesForProcessing works through the static instance.
		/// </summary>
		public OperationModeManager()
		{
			m_Instance = this;

			InitOpModesForProcessing();
		}

		static void InitOpModesForProcessing()
		{
			m_Instance.BuildModesTable();
			m_Instance.FillConfigs();
			m_Instance.ScanParametersFile = ScannerEnv.PrvContent.ScanParametersFile;
		}

		/// <summary>
		/// Needs Modules and the configurations in place. It loads the current configuration's
		/// passes into m_FrequenciesData.
		/// </summary>
		public void Initialize()
		{


			FreqDriver = (FBFreqBase)Modules.GetFrequencyDriver();
			SetFreqConfiguration();
		}

		public IFState GetFrequencyData(int idx)
		{
			return m_FrequenciesData[idx];
		}

		public void SetFrequencyData(IFState[] ips)
		{
			m_FrequenciesData = new IFState[ips.Length];
			for (int i = 0; i < ips.Length; i++)
				m_FrequenciesData[i] = ips[i];
		}
		/// <summary>
		/// Installs a single ad hoc pass and sets m_custom. While m_custom is true, SetFreqPass
		/// never reuses its cached helper.
		/// </summary>
		public void SetFrequencyData(IFState _fd)
		{
			m_FrequenciesData = new IFState[1];
			m_FrequenciesData[0] = _fd;
			m_custom = true;
		}

		/// <summary>
		/// Forces the next SetFreqPass to rebuild, because -1 matches no valid pass index.
		/// </summary>
		public void ResetFreqIdx()
		{
			m_old_idx = -1;
		}
        
        
		/// <summary>
		/// Programs the frequency driver with the pass's IFState and returns its conversion
		/// parameters. It returns null when no driver was set by Initialize.
		/// </summary>
		public IConvParameters[] StartSignalGeneration(int _idx)
		{

			if (FreqDriver != null)
				return FreqDriver.SetFrequencies(GetFreqState(_idx), false);
			else
				return null;
		}
		private string m_old_cfg;
		public bool ForceReinit;

		/// <summary>
		/// Reuses the cached Helper only when the pass and configuration match the last build and
		/// neither m_custom nor ForceReinit is set. Otherwise it sets the current pass, starts
		/// signal generation and asks the ADC chain for a new stream helper. It records the pass
		/// and configuration only after a successful build, so an exception leaves the cache
		/// unchanged.
		/// </summary>
		public StreamScanHelper SetFreqPass(int idx)
		{

			if (idx == m_old_idx && m_old_cfg == m_scfg && !m_custom && !ForceReinit)
			{
				Env.WriteLine("SetFreqPass NULL SetFreqPass Operation");
				return Helper;
			}
			m_freqIDX = idx;


			StreamScanHelper helper = null;


			FBCommunicationModule fbcm = Modules.GetCommunicationModule();
			IMCBspModule adc = fbcm.m_digital;

			IConvParameters[] convp = StartSignalGeneration(idx);
			// An empty array stands in when no frequency driver exists, so the ADC chain always
			// receives an array.
			if (convp == null)
				convp = new IConvParameters[0];


			FBADCChainBuilder adcc = (FBADCChainBuilder)Modules.GetADC();
			if (adcc == null)
				throw new ApplicationException("No ADC Module Instantiated. Can not initialize stream in SetFreqPass");
			helper
			    = adcc.GetStreamScanHelper(convp, GetEncoderData());


			m_old_idx = m_freqIDX;
			m_old_cfg = m_scfg;

			m_Helper = helper;
			return helper;
		}

		/// <summary>
		/// Replaces the pass data with the current configuration's passes. It throws if m_scfg
		/// names a configuration that m_icfgs does not return.
		/// </summary>
		public void SetFreqConfiguration()
		{
			if (m_icfgs == null)
				return;
			IScanConfiguration cfg = m_icfgs.GetConfiguration(m_scfg);
			m_FrequenciesData = cfg.GetPasses();

		}
		/// <summary>
		/// Loads the passes of the named configuration without changing m_scfg. It leaves the pass
		/// data as it was when the name is unknown.
		/// </summary>
		public void SetFreqConfiguration(string _sub)
		{
			if (m_icfgs == null)
				return;
			IScanConfiguration cfg = m_icfgs.GetConfiguration(_sub);
			if (cfg == null)
				return;

			m_FrequenciesData = cfg.GetPasses();

		}
		public string[] GetAllConfigurationNames()
		{
			return m_icfgs.GetAllConfigurationNames();
		}
        
		public IFState GetFreqState(int idx)
		{
			return m_FrequenciesData[idx];
		}

		public IScanConfiguration GetCurrentCfg()
		{
			if (m_icfgs == null)
				return null;
			IScanConfiguration cfg = m_icfgs.GetConfiguration(m_scfg);
			return cfg;
		}

		public string GetCurrentCfgName()
		{
			return m_scfg;
		}

		public virtual string GetDefaultConfig()
		{
			if (m_icfgs == null)
				return null;
			return m_icfgs.GetDefaultConfigurationName();

		}

		public virtual bool HasConfiguration
		{
			get
			{
				return !(m_scfg == null);
			}
		}

		public virtual bool HasFreq
		{
			get
			{
				return !(m_FrequenciesData == null) && m_FrequenciesData.Length > 0;
			}
		}

		/// <summary>
		/// Stores the new name before checking it, so an empty, null or unknown name still becomes
		/// current and the method returns false. On success it copies the configuration's Custom
		/// flag and reloads its passes.
		/// </summary>
		public virtual bool SetConfigurationX(string xConfig)
		{
			if (m_scfg == xConfig)
				return true;
			m_scfg = xConfig;
			if (xConfig == "" || xConfig == null || m_icfgs == null)
				return false;
			IScanConfiguration cfg = m_icfgs.GetConfiguration(m_scfg);
			if (cfg == null)
				return false;
			m_custom = cfg.Custom;

			SetConfiguration();
			return true;


		}

		/// <summary>
		/// Evaluates a quadratic temperature correction, V0 + A·dT + B·dT², truncated to int. With
		/// V0 = 1000, A = 2, B = 0.5, T0 = 25 and T = 27, dT = 2 and the result is 1000 + 4 + 2 =
		/// 1006.
		/// </summary>
		int CBUSV(Hashtable _ht, double T)
		{
			double A = (double)_ht["A"];
			double B = (double)_ht["B"];
			double T0 = (double)_ht["T0"];
			double V0 = (double)_ht["V0"];

			double dT = T - T0;

			return (int)(V0 + A * dT + B * dT * dT);

		}

		/// <summary>
		/// Hands the temperature correction to the station hardware. It writes scaled T0, V0, A and
		/// B to four consecutive parameter indices from ThermoBase, then sets VCSR to 1. It skips
		/// the work if auto mode is already started and the operation-mode key has not changed
		/// since the last configuration. Unless this is the first set, it first disables auto mode.
		/// </summary>
		void SetAuto(Hashtable _ht, ICbusParameter iprm, bool _firstset)
		{


			string key = OpModeKey;
			if (_ht["_Started"] != null && (bool)_ht["_Started"] && key == m_autoKey)
				return;

			if (!_firstset)
				StopAuto(_ht, iprm);

			double A = (double)_ht["A"];
			double B = (double)_ht["B"];
			double T0 = (double)_ht["T0"];
			double V0 = (double)_ht["V0"];

			CBUSHParameter cbprm = iprm.GetHost();
			if (!(cbprm is CbusPrmDACNoConvert))
				throw new ApplicationException(String.Format("Bad CBUS parameter type, expected 'CbusPrmDACNoConvert' encountered {0}", cbprm.GetType()));
			CbusPrmDACNoConvert cpp = (CbusPrmDACNoConvert)cbprm;

			CBUSStation stat = cpp.Station;
			int baseindex = cpp.ThermoBase;

			// The CBUS trace flag is saved so that the finally block puts it back whether or not
			// the writes throw.
			bool memval = HWDebugging.Trace.CBUSTrace;
			try
			{
				HWEnv.HWEnv.WriteLine("==== Setting Auto Correction for {0}.{1}.{2} ====", ((ModuleBase)stat.parent).FullName, stat.Name, iprm.FullName);
				HWEnv.HWEnv.WriteLine("T0 = {0}, V0 = {1}, A = {2}, B = {3}; config = {4}",
								 (int)(cpp.CoT0 * T0),
								 (int)(V0 * cpp.CoV0),
								 (int)(cpp.CoA * A),
								 (int)(cpp.CoB * B),
								 m_scfg);
				stat.SetParam("T0", baseindex, (int)(cpp.CoT0 * T0));
				stat.SetParam("V0", baseindex + 1, (int)(V0 * cpp.CoV0));
				stat.SetParam("A", baseindex + 2, (int)(cpp.CoA * A));
				stat.SetParam("B", baseindex + 3, (int)(cpp.CoB * B));
				stat.SetParam("VCSR", cpp.ThermoCSR, 1);
			}
			catch (Exception ex)
			{
				LogWin.TraceError(ex);
			}
			finally
			{
				HWDebugging.Trace.CBUSTrace = memval;
			}

			// Set after the try block, so later calls with the same mode key skip this parameter.
			_ht["_Started"] = true;

		}



		/// <summary>
		/// Clears VCSR to turn off the station's own correction and marks the parameter table as
		/// not started.
		/// </summary>
		void StopAuto(Hashtable _ht, ICbusParameter iprm)
		{
			CBUSHParameter cbprm = iprm.GetHost();
			if (!(cbprm is CbusPrmDACNoConvert))
				throw new ApplicationException(String.Format("Bad CBUS parameter type, expected 'CbusPrmDACNoConvert' encountered {0}", cbprm.GetType()));
			CbusPrmDACNoConvert cpp = (CbusPrmDACNoConvert)cbprm;
			CBUSStation stat = cpp.Station;

			HWEnv.HWEnv.WriteLine("==== Disabling Auto Correction for {0}.{1}.{2} ====", ((ModuleBase)stat.parent).FullName, stat.Name, iprm.FullName);
			stat.SetParam("VCSR", cpp.ThermoCSR, 0);

			_ht["_Started"] = false;
		}

		/// <summary>
		/// Applies the current pass's CBUS values in two loops. Parameters without auto data are
		/// set first. Those with auto data are handled next, either with the raw value, with
		/// hardware auto correction, or with a value corrected in software from the first
		/// thermometer reading. It then records the mode key and clears m_first_set, which stops
		/// SetAuto from repeating work on the next call.
		/// </summary>
		public void SetCBUSConfiguration()
		{

			Hashtable cbusd = m_Modules.GetCBUSParameters();
			double[] tt = null;
			tt = Modules.m_TSManager.GetThermo();

			Hashtable vals = CBUSVals;
			Hashtable prms = CBUSParams;

			if (vals != null)
			{
				var cbusMap = Scan.CBUSMap;

				foreach (DictionaryEntry de in vals)
				{
					// The first 10 characters of each value key are dropped to get the parameter
					// name used in cbusd.
					string ky = ((string)de.Key).Substring(10);

					ICbusParameter cp = (ICbusParameter)cbusd[ky];
					if (cp == null)
						continue;
					Hashtable hp = prms[de.Key] as Hashtable;

					if (hp == null)
					{
						cp.SoftSet((int)de.Value);
						cp.Sync();

						HWEnv.HWEnv.WriteLine("SetCBUSConfiguration setting Param without Auto Data {0} to {1}", de.Key, de.Value);
					}

				}

	            HWEnv.HWEnv.WriteLine("SetCBUSConfiguration processing params with Auto Data,Prm_To_Skip_Termo:  {0}", Prm_To_Skip_Termo);
				foreach (DictionaryEntry de in vals)
				{
					string ky = ((string)de.Key).Substring(10);

					ICbusParameter cp = (ICbusParameter)cbusd[ky];
					if (cp == null)
						continue;
	                bool skip = ky==Prm_To_Skip_Termo;
					Hashtable hp = prms[de.Key] as Hashtable;

					if (hp != null)
					{
						bool cor = (bool)hp["TCorrEnabled"];
						bool autd = (bool)hp["Auto"];
						bool at = (bool)hp["HasAutoMode"];


						// On the very first configuration every auto-capable parameter is stopped,
						// whatever state the hardware was left in.
						if (m_first_set)
						{
							StopAuto(hp, cp);
							HWEnv.HWEnv.WriteLine("SetCBUSConfiguration first set stopping Auto for {0}", de.Key);
						}
						// Correction disabled, or the skipped parameter: the stored value is
						// written uncorrected.
						if (skip || cor == false)
						{

							if (at)
							{
								StopAuto(hp, cp);
								HWEnv.HWEnv.WriteLine("SetCBUSConfiguration stopping Auto for {0}", de.Key);
							}
	                        cp.SoftSet((int)de.Value);
							cp.Sync();

							HWEnv.HWEnv.WriteLine("SetCBUSConfiguration setting Param with Auto Data {0} to {1}", de.Key, de.Value);
						}
	                    else if (autd)
	                    {
	                        SetAuto(hp, cp, m_first_set);
							HWEnv.HWEnv.WriteLine("SetCBUSConfiguration starting Auto for {0}", de.Key);
	                    }
						else
						{
							if (at && hp["_Started"] != null && (bool)hp["_Started"] && !m_first_set)
							{
								StopAuto(hp, cp);
								HWEnv.HWEnv.WriteLine("SetCBUSConfiguration stopping Auto for {0}", de.Key);
							}
							int vv = CBUSV(hp, tt[0]);
							cp.SoftSet(vv);
							cp.Sync();

							HWEnv.HWEnv.WriteLine("SetCBUSConfiguration setting Param with Auto Data {0} to (corrected) {1}; uncorrected: {2}", de.Key, vv, de.Value);
						}
					}

				}
			}
			m_autoKey = OpModeKey;
			m_first_set = false;



		}

		/// <summary>
		/// Finds the CBUS value whose stripped key equals name and returns the parameter's value
		/// from before the change. It returns -1 if the name is not in CBUSVals or not in cbusd.
		/// With brestore and auto mode it only re-enables VCSR. Otherwise it disables VCSR for
		/// parameters with auto data before forcing v.
		/// </summary>
		public int ForceCBUSParameter(string name, int v, bool brestore)
		{
			Hashtable cbusd = m_Modules.GetCBUSParameters();


			if (CBUSVals != null)
			{
				var cbusMap = Scan.CBUSMap;

				DictionaryEntry de;
				for (IEnumerator iter = CBUSVals.GetEnumerator(); iter.MoveNext(); )
				{
					de = (DictionaryEntry)iter.Current;

					string ky = ((string)de.Key).Substring(10);
					if (ky != name)
						continue;
					ICbusParameter cp = (ICbusParameter)cbusd[ky];
					if (cp == null)
						return -1;
					int val = cp.GetValue();
                    
					Hashtable hp = CBUSParams[de.Key] as Hashtable;

					if (hp != null)
					{


						bool autd = (bool)hp["Auto"];

						if (brestore)
						{
							if (autd)
							{
								CBUSHParameter cbprm = cp.GetHost();
								if (!(cbprm is CbusPrmDACNoConvert))
									throw new ApplicationException(String.Format("Bad CBUS parameter type, expected 'CbusPrmDACNoConvert' encountered {0}", cbprm.GetType()));
								CbusPrmDACNoConvert cpp = (CbusPrmDACNoConvert)cbprm;
								CBUSStation stat = cpp.Station;
								stat.SetParam("VCSR", cpp.ThermoCSR, 1);
							}
							else
							{
								cp.ForcedSet(v);
							}
							return val;
						}

						CBUSHParameter cbprm2 = cp.GetHost();
						if (!(cbprm2 is CbusPrmDACNoConvert))
							throw new ApplicationException(String.Format("Bad CBUS parameter type, expected 'CbusPrmDACNoConvert' encountered {0}", cbprm2.GetType()));
						CbusPrmDACNoConvert cpp2 = (CbusPrmDACNoConvert)cbprm2;
						CBUSStation stat2 = cpp2.Station;
						stat2.SetParam("VCSR", cpp2.ThermoCSR, 0);
					}
					cp.ForcedSet(v);
                    
					return val;
				}
			}
			return -1;
		}

		public void SetConfiguration()
		{
			if (m_icfgs == null)
				return;
			SetFreqConfiguration();


		}

		public virtual string GetConfigurationX()
		{
			return m_scfg;
		}

		private int m_freqIDX;

		/// <summary>
		/// Only selects the pass; the stream is rebuilt by the next SetFreqPass or
		/// PrepareForScanStart.
		/// </summary>
		public virtual void SetFreq(int idx)
		{
			m_freqIDX = idx;
		}

        public virtual void SetFreqWait(int idx)
        {
            m_freqIDX = idx;
            SetFreqPass(m_freqIDX);
        }

		public virtual int GetFreq()
		{
			return m_freqIDX;
		}

		/// <summary>
		/// Throws if no pass data has been loaded.
		/// </summary>
		public virtual int NPasses
		{
			get
			{
				return m_FrequenciesData.Length;
			}
		}

		/// <summary>
		/// Builds the stream for idx, which also makes idx the current pass.
		/// </summary>
		public virtual void SetPass(int idx)
		{
			m_Helper = SetFreqPass(idx);
			m_freqIDX = idx;
		}

		public void SetPassIdx(int idx)
		{
			m_freqIDX = idx;
		}
		private StreamScanHelper m_Helper;
		public void PrepareForScan()
		{
			PrepareForScanStart().Wait();
		}

		public void PrepareForScan(out StreamScanHelper _hlp)
		{

		    TimeStamp sc1 = PrepareForScanStart();
            sc1.Wait();
			_hlp = m_Helper;
		}

	    public TimeStamp tsPrepareForScan()
	    {
            return PrepareForScanStart();
	    }

	    /// <summary>
	    /// Returns before the preparation finishes. _hlp is still the new helper, because
	    /// PrepareForScanStart assigns it before it returns.
	    /// </summary>
	    public TimeStamp tsPrepareForScan(out StreamScanHelper _hlp)
	    {
	        TimeStamp task =PrepareForScanStart();
	        _hlp = m_Helper;
            return task;
	    }

		public StreamScanHelper Helper
		{
			get
			{
				return m_Helper;
			}
		}

		public Hashtable HVCorr
		{
			get
			{
				return ((IOperationMode[])m_Modes[m_scfg])[m_freqIDX].HVcorr as Hashtable;
			}
		}

		/// <summary>
		/// In emulation it returns TimeStamp.Zero without touching hardware. A failed SetFreqPass
		/// is only logged, so the previous helper stays and CBUS and HV setup still run. The
		/// returned TimeStamp comes from module preparation, and callers wait on it.
		/// </summary>
		public TimeStamp PrepareForScanStart()
		{
			if (HWDebugging.EmulationMode)
				return TimeStamp.Zero;
			try
			{

				m_Helper = SetFreqPass(m_freqIDX);

			}
			catch (Exception ex)
			{
                HWEnv.HWEnv.WriteErrorLine("Exception during SetFreqPass {0}", ex);
			}
            
            SetCBUSConfiguration();

			HVCorrectionPC hpc = Scan.Modules.Fblocks[FBRole.HV_Correction] as HVCorrectionPC;
			if (hpc != null)
				hpc.SetHVcorrParams(HVCorr);
            
			return Modules.PrepareForScan();


		}

        /// <summary>
        /// Skips frequency, CBUS and HV setup and uses a helper built straight from the
        /// communication module's digital part, without the ADC chain.
        /// </summary>
        public TimeStamp PrepareForScanNoADCStart()
        {
            if (HWDebugging.EmulationMode)
                return TimeStamp.Zero;

            m_Helper = new ScanHelperNoADC(Modules.GetCommunicationModule().m_digital, GetEncoderData());


            return Modules.PrepareForScan();
        }

		public void PrepareForScanNoADC(out StreamScanHelper _hlp)
		{
            PrepareForScanNoADCStart().Wait();
            _hlp = m_Helper;
		}
		/// <summary>
		/// Last pass and configuration built by SetFreqPass; -1 means no stream has been built yet.
		/// </summary>
		private int m_old_idx = -1;
		private string m_autoKey = "";
		private bool m_first_set = true;
        /// <summary>
        /// Name of a parameter whose auto data SetCBUSConfiguration ignores, writing its raw value
        /// instead.
        /// </summary>
        public string Prm_To_Skip_Termo;

	}

	/// <summary>
	/// The base parameterless constructor runs implicitly first, registering the instance and
	/// filling the tables. This constructor then attaches the modules and configurations. Unlike
	/// the main constructor, it does not read the scan parameters file or update SphericalScanData.
	/// </summary>
	public class OperationModeManagerMaint : OperationModeManager
	{
		public OperationModeManagerMaint(ModuleManager mm)
		{
			mm.OpModeManager = this;


			m_Modules = mm;
			try
			{
				m_icfgs = Configurations.InitFromZendenix(ScannerEnv.PrvContent);

			}
			catch (Exception ex)
			{

				LogWin.TraceError(ex);
			}
			
			if (m_icfgs != null)
			{
				m_scfg = m_icfgs.GetDefaultConfigurationName();

			}
			ScannerEnv.ScannerPermanentData = mm.SetScannerParams(ScannerEnv.PrvContent);

		}


	}

}
