/*
 * Selects, for one operation mode key, the frequencies and CBUS settings that apply to it from the
 * loaded parameter set. The constructor filters and orders the frequency list. It then fills three
 * tables: CBUS values by name, CBUS correction settings by name, and HV correction values. The
 * lookup methods later rescan the CBUS settings with a name prefix and match keys by exact
 * comparison instead of through ProcessKeys.
 */
using System;
using System.Collections.Generic;
using melvania.lib.RelPRVClasses;
using System.Collections;

namespace melvania.lib.RelPRV
{
	public class OperationMode : IOperationMode
	{

		PARAMETERS m_zendenix=null;
		OpModeType m_opm=null;
		string[] m_freqs;

		Hashtable m_ht_pars_vals = null;
		Hashtable m_ht_pars_params = null;
		Hashtable hv_corr_vals = null;

		public Hashtable CBUSVals
		{ 
			get 
			{
				return m_ht_pars_vals;
			}
			set
			{
				m_ht_pars_vals = value;
			}
		}

		public Hashtable CBUSParams
		{
			get
			{
				return m_ht_pars_params;
			}
			set
			{
				m_ht_pars_params = value;
			}
		}

		public Hashtable HVcorr
		{
			get
			{
				return hv_corr_vals;
			}
		}

		public int NFreq
		{
			get
			{
				return m_freqs.Length;
			}
		}
		
		public string [] Freqs
		{
			get
			{
				return m_freqs;
			}
		}

		public OperationMode(PARAMETERS zendenix, OpModeType opm)
		{
			m_opm = opm;
			m_zendenix = zendenix;

			ProcessKeys pk = new ProcessKeys();
			pk.OpModeKey = m_opm.OpModeKey;

			string order = m_zendenix.OperationModes.FrequencyGroup.Order;
			// Order is a semicolon list such as "F2;F1"; when it is null, the filtered list keeps
			// its source order.
			string [] FOrder = order==null ? null : order.Split(';');

			List<string> frequencies = new List<string>();

			foreach(FrequencyType f in m_zendenix.OperationModes.FrequencyGroup.Frequency)
			{
				if(pk.CheckOpModeKey(f.OpModeKey))
				{
					// Null and "None" keys are left out, so a mode can have fewer frequencies than
					// matching entries.
					if(f.FreqTypeKey!=null && f.FreqTypeKey!="None")	
					{
						frequencies.Add(f.FreqTypeKey); 
					}
				}
			}

			if(FOrder!=null)
			{
				// Names missing from the order get index -1 and sort first. Example: order "F2;F1"
				// with F1, F3, F2 gives indices 1, -1, 0 and the result F3, F2, F1.
				frequencies.Sort((a, b) => (Array.IndexOf(FOrder, a)).CompareTo(Array.IndexOf(FOrder, b)));
			}

			m_freqs = frequencies.ToArray();

			CreateTable();
		}

		private void CreateTable()
		{
			m_ht_pars_vals = new Hashtable();	//new hash table for parameter values
			hv_corr_vals =  new Hashtable();
			m_ht_pars_params = new Hashtable();	//new hash table for parameter min, max and digits

			ProcessKeys pk = new ProcessKeys();
			pk.OpModeKey = Key;	//setting opmode's current key

			foreach(CBUS_ParameterType p in m_zendenix.HardwareSettings.CBUS_Settings)	//checking every parameter
			{
				if(pk.CheckOpModeKey(p.OpModeKey))	//in checking if the parameter belongs under current opmode
				{
					// The value must parse as an int, and Add throws if two matching settings
					// share a name.
					m_ht_pars_vals.Add(p.Name, int.Parse(p.Value));

					Hashtable params_ht = CreateParsHT(p);
					if(params_ht!=null)
					{
						m_ht_pars_params.Add(p.Name, params_ht);
					}
				}
			}

			if(m_zendenix.FunctionalConfiguration.HVCorrectionPC != null)
			{
				foreach(HVParametersType pars in m_zendenix .FunctionalConfiguration.HVCorrectionPC.Parameters)
				{
					if(pk.CheckOpModeKey(pars.OpModeKey))
					{
						// Only one HV parameter set may match the mode; a second match throws on
						// the duplicate keys.
						hv_corr_vals.Add("HV_A",pars.HV_A);
						hv_corr_vals.Add("HV_B",pars.HV_B);
						hv_corr_vals.Add("HV_T0",pars.HV_T0);
						hv_corr_vals.Add("HV_V0",pars.HV_V0);
					}
				}
				
			}

		}

		public int GetCbusValue(string name)
		{
			// Callers pass the name without the CBUS_P_S3D prefix. A setting with no OpModeKey
			// applies to every mode; otherwise one key from Keys.Values must equal this mode's
			// key, and if nothing matches the method throws.
			name = "CBUS_P_S3D" + name;
			foreach(CBUS_ParameterType p in m_zendenix.HardwareSettings.CBUS_Settings)
			{
				if(p.Name!=name) continue;
				if(p.OpModeKey==null) return int.Parse(p.Value);
				foreach(string k in Keys.Values(p.OpModeKey))
				{
					if(k==m_opm.OpModeKey) return int.Parse(p.Value);
				}
			}
			throw new Exception("CBUS settings for "+name+" not specified");
		}

		private Hashtable CreateParsHT(CBUS_ParameterType prm)
		{
			if(prm.TCorrEnabledSpecified)
			{
				// HasAutoMode is true when either flag is set, so a setting with Auto on always
				// reports an auto mode.
				return new Hashtable{
										{"A", prm.A}, {"B", prm.B}, {"T0", prm.T0}, {"V0", prm.V0}, 
										{"TCorrEnabled", prm.TCorrEnabled}, {"Auto", prm.Auto},
										{"HasAutoMode", prm.HasAutoMode | prm.Auto}
									};
			}
			return null;
		}

		public Hashtable GetCbusParams(string name)
		{
			name = "CBUS_P_S3D" + name;
			foreach(CBUS_ParameterType p in m_zendenix.HardwareSettings.CBUS_Settings)
			{
				if(p.Name!=name) continue;
				if(p.OpModeKey==null) return CreateParsHT(p);
				foreach(string k in Keys.Values(p.OpModeKey))
				{
					if(k==m_opm.OpModeKey) return CreateParsHT(p);
				}
			}
			return null;
		}

		public bool CBUSPresent(string name)
		{
			name = "CBUS_P_S3D" + name;
			foreach(CBUS_ParameterType p in m_zendenix.HardwareSettings.CBUS_Settings)
			{
				if(p.Name!=name) continue;
				if(p.OpModeKey==null) return true;
				foreach(string k in Keys.Values(p.OpModeKey))
				{
					if(k==m_opm.OpModeKey) return true;
				}
			}
			return false;
		}

		public string Key
		{
			get
			{
				return m_opm.OpModeKey;
			}
		}

	}
}
