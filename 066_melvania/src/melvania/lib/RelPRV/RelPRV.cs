/*
 * Builds lookup tables for one operation mode from a PARAMETERS configuration object, and writes
 * objects back to XML files. The constructor collects the frequency keys accepted by
 * ProcessKeys.CheckOpModeKey for the mode and, when a semicolon order list exists, sorts them by
 * it. It then fills the CBUS value, CBUS coefficient and HV correction tables. GetCbusValue,
 * GetCbusParams and CBUSPresent do not use those tables: on every call they rescan the raw CBUS
 * settings, adding a fixed prefix to the short name and comparing each key from RelPRV.Keys.Values
 * with the mode key. ZendenixSerializer writes any object as XML under two namespace prefixes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
	public class OperationMode: IOperationMode
	{
		PARAMETERS m_zendenix;
		OpModeType m_opm;
		string[] m_freqs;

		Hashtable m_ht_pars_vals;
		Hashtable m_ht_pars_params;

		Hashtable hv_corr_vals;

		public Hashtable CBUSVals { get { return m_ht_pars_vals; } set { m_ht_pars_vals = value; } }
		public Hashtable CBUSParams { get { return m_ht_pars_params; } set { m_ht_pars_params = value; } }
		public Hashtable HVcorr { get { return hv_corr_vals;} }

		public int NFreq { get { return m_freqs.Length;  } }
		public string[] Freqs { get { return m_freqs;  } }

		public OperationMode(PARAMETERS zendenix,OpModeType opm)
		{
			m_opm=opm;
			m_zendenix=zendenix;

			ProcessKeys ki = new ProcessKeys();
            ki.OpModeKey = m_opm.OpModeKey;

			string sfo = m_zendenix.OperationModes.FrequencyGroup.Order;
			string[] FOrder = null;
			// When no Order string is configured, FOrder stays null and the frequencies keep the
			// order in which they appear in the configuration.
			if (sfo != null) FOrder = sfo.Split(new char[] { ';' });

			List<string> l_freqs = new List<string>();
			foreach(FrequencyType ft in m_zendenix.OperationModes.FrequencyGroup.Frequency) {
				// Entries with a null key or the literal "None" are skipped, so NFreq counts only
				// real frequency keys.
				if (ki.CheckOpModeKey(ft.OpModeKey) && ft.FreqTypeKey!=null && ft.FreqTypeKey!="None") {
					l_freqs.Add(ft.FreqTypeKey);
				}
			}
			// Keys are ranked by their position in FOrder, and a key missing from the list gets
			// -1, so it sorts first. For example, Order "B;A" with keys A, C, B gives C, B, A.
			// List.Sort is not stable, so unlisted keys have no fixed order among themselves.
			if (FOrder != null) l_freqs.Sort(delegate(string a, string b)
			{
				return Array.IndexOf(FOrder, a).CompareTo(Array.IndexOf(FOrder, b));
			});
			m_freqs=l_freqs.ToArray();

			// CreateTable reads Key, which goes through m_opm, so it must run after m_opm and
			// m_zendenix are assigned.
			CreateTable();
		}

		/// <summary>
		/// Rebuilds all three tables from scratch. Hashtable.Add throws if two accepted CBUS
		/// entries share a name, or if more than one HV entry passes the mode check, because each
		/// HV entry adds the same four keys. int.Parse throws when a value is not an integer.
		/// </summary>
		void CreateTable() 
		{
			m_ht_pars_vals=new Hashtable();
			hv_corr_vals=new Hashtable();
			m_ht_pars_params=new Hashtable();

			ProcessKeys ki=new ProcessKeys();
			ki.OpModeKey=Key;

			foreach (CBUS_ParameterType cbp in m_zendenix.HardwareSettings.CBUS_Settings)
			{
				if(ki.CheckOpModeKey(cbp.OpModeKey))
				{
					m_ht_pars_vals.Add(cbp.Name, int.Parse(cbp.Value));
					Hashtable parh = CreateParsHT(cbp);
					// Only entries with TCorrEnabled specified get a coefficient table, so
					// CBUSParams can have fewer keys than CBUSVals.
					if(parh!=null) m_ht_pars_params.Add(cbp.Name, parh);
				}
			}

			// Without an HVCorrectionPC section the HV table stays empty rather than null.
			if (m_zendenix.FunctionalConfiguration.HVCorrectionPC != null)
			{
				foreach (HVParametersType hvp in m_zendenix.FunctionalConfiguration.HVCorrectionPC.Parameters)
				{
					if (ki.CheckOpModeKey(hvp.OpModeKey))
					{
						hv_corr_vals.Add("HV_A", hvp.HV_A);
						hv_corr_vals.Add("HV_B", hvp.HV_B);
						hv_corr_vals.Add("HV_T0", hvp.HV_T0);
						hv_corr_vals.Add("HV_V0", hvp.HV_V0);
					}
				}
			}

		}

		/// <summary>
		/// Takes the short name, so "X" is looked up as "CBUS_P_S3DX". The first entry with that
		/// name wins if it either has no mode key or lists the current mode. If nothing matches, an
		/// exception is thrown instead of a default being returned.
		/// </summary>
		public int GetCbusValue(string name)
    {
			name = "CBUS_P_S3D" + name;

      foreach (CBUS_ParameterType cbp in m_zendenix.HardwareSettings.CBUS_Settings)
      {
        if (cbp.Name != name) continue;

        if (cbp.OpModeKey == null)
        {
          return int.Parse(cbp.Value);
        }
        else
        {
          foreach (string opm in RelPRV.Keys.Values(cbp.OpModeKey))
          {
            if (opm == m_opm.OpModeKey) return int.Parse(cbp.Value);
          }
        }
      }
      throw new Exception("CBUS settings for "+name+" not specified");
    }
		
		/// <summary>
		/// Returns null unless TCorrEnabled was present in the XML. HasAutoMode is true when either
		/// HasAutoMode or Auto is set.
		/// </summary>
		Hashtable CreateParsHT(CBUS_ParameterType prm)
		{
			if (prm.TCorrEnabledSpecified)
			{
				Hashtable parh = new Hashtable();
				parh.Add("A", prm.A);
				parh.Add("B", prm.B);
				parh.Add("T0", prm.T0);
				parh.Add("V0", prm.V0);
				parh.Add("TCorrEnabled", prm.TCorrEnabled);
				parh.Add("Auto", prm.Auto);
				parh.Add("HasAutoMode", prm.HasAutoMode | prm.Auto);
				return parh;
			}
			else return null;
		}

		
		/// <summary>
		/// Runs the same search as GetCbusValue but returns null when nothing matches. It also
		/// returns null when the matching entry has no TCorrEnabled setting.
		/// </summary>
		public Hashtable GetCbusParams(string name)
		{
			name = "CBUS_P_S3D" + name;

      foreach (CBUS_ParameterType cbp in m_zendenix.HardwareSettings.CBUS_Settings)
			{
        if (cbp.Name != name) continue;

        if (cbp.OpModeKey == null)
				{
          return CreateParsHT(cbp);
				}
				else
				{
          foreach (string opm in RelPRV.Keys.Values(cbp.OpModeKey))
          {
            if (opm == m_opm.OpModeKey) return CreateParsHT(cbp);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Runs the same name and mode match as GetCbusValue, so a true result means GetCbusValue
		/// will not throw for this name, provided its Value parses.
		/// </summary>
		public bool CBUSPresent(string name)
		{
			name = "CBUS_P_S3D" + name;

      foreach (CBUS_ParameterType cbp in m_zendenix.HardwareSettings.CBUS_Settings)
			{
        if (cbp.Name != name) continue;

        if (cbp.OpModeKey == null)
				{
          return true;
				}
				else
				{
          foreach (string opm in RelPRV.Keys.Values(cbp.OpModeKey))
          {
            if (opm == m_opm.OpModeKey) return true;
					}
				}
			}
			return false;
		}

		public string Key { get { return m_opm.OpModeKey; } }



	}

	public class ZendenixSerializer
	{
		/// <summary>
		/// FileMode.Create overwrites an existing file. Any failure is rethrown as a plain
		/// Exception whose message is prefixed with the class name.
		/// </summary>
		public static void Serialize(string fn, object ob)
		{
			try
			{
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				ns.Add("corr", "corr");
				ns.Add("hwc", "hwc");
				XmlSerializer xs = new XmlSerializer(ob.GetType());
				Stream st = File.Open(fn, FileMode.Create);
				xs.Serialize(st, ob, ns);
				st.Close();
			}
			catch (Exception ex)
			{
				throw new Exception("ZendenixSerializer: " + ex.Message);
			}
		}
	}
}
