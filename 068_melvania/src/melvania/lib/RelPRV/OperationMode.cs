/*
 * Resolves one operation mode out of the full parameter set: the frequencies that belong to it,
 * the CBUS values and temperature-correction settings that apply to it, and its HV correction
 * values. The constructor collects and orders the frequencies, then calls CreateTable, which fills
 * the three tables once. GetCbusValue, GetCbusParams and CBUSPresent instead search the CBUS
 * settings again on each call by prefixed name. Mode membership is decided by
 * ProcessKeys.CheckOpModeKey when building the tables. The lookup methods compare each of
 * Keys.Values with the mode key instead.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{
	public class OperationMode : melvania.lib.Interfaces.IOperationMode
	{
		private PARAMETERS m_zendenix;
		private OpModeType m_opm;
		private string[] m_freqs;
		private Hashtable m_ht_pars_vals;
        private Hashtable m_ht_pars_params;
        private Hashtable hv_corr_vals;
        /// <summary>
        /// The setters replace the tables built by CreateTable wholesale. The HV table has no
        /// setter.
        /// </summary>
        public Hashtable CBUSVals { get { return m_ht_pars_vals; } set { m_ht_pars_vals = value; } }
        public Hashtable CBUSParams { get { return m_ht_pars_params; } set { m_ht_pars_params = value; } }
        public Hashtable HVcorr { get { return hv_corr_vals; } }

		public int NFreq
		{
			get { return m_freqs.Length; }
		}
		public string[] Freqs
		{
			get { return m_freqs; }
		}
		public OperationMode(PARAMETERS zendenix, OpModeType opm)
		{
            m_opm = opm;
            m_zendenix = zendenix;
            ProcessKeys pk = new ProcessKeys();
            pk.OpModeKey = m_opm.OpModeKey;
            // Order is a semicolon-separated list. When it is absent, FOrder stays null and
            // frequencies keep their configuration order.
            string[] FOrder = m_zendenix.OperationModes.FrequencyGroup.Order?.Split(';');
            
            List<string> freqs_list = new List<string>();
            // Frequencies with no type key, or with the key "None", are skipped.
            foreach (FrequencyType frct in m_zendenix.OperationModes.FrequencyGroup.Frequency)
                if(pk.CheckOpModeKey(frct.OpModeKey) && frct.FreqTypeKey != null && frct.FreqTypeKey != "None")
                    freqs_list.Add(frct.FreqTypeKey);
            
            if (FOrder != null) {
                // Sorts by position in Order. Names not listed get index -1 and so come before
                // listed ones. For example, Order "F2;F1" with collected [F1, F3, F2] gives
                // indexes 1, -1 and 0, and the result [F3, F2, F1]. List.Sort is not stable, so
                // unlisted names have no fixed order among themselves.
                freqs_list.Sort((a, b) => Array.IndexOf(FOrder,a).CompareTo(Array.IndexOf(FOrder, b)));
            }
            m_freqs = freqs_list.ToArray();
            // CreateTable reads Key, which depends on m_opm having been assigned above.
            CreateTable();
		}
        private void CreateTable()
        {
            m_ht_pars_vals = new Hashtable();
            hv_corr_vals = new Hashtable();
            m_ht_pars_params = new Hashtable();
            ProcessKeys pk = new ProcessKeys();
            pk.OpModeKey = Key;

            foreach (CBUS_ParameterType cbp in m_zendenix.HardwareSettings.CBUS_Settings)
            {
                if (pk.CheckOpModeKey(cbp.OpModeKey))
                {
                    // Value must parse as an int, or Int32.Parse throws FormatException.
                    // Hashtable.Add throws ArgumentException when two matching entries share a
                    // name.
                    m_ht_pars_vals.Add(cbp.Name, Int32.Parse(cbp.Value));
                    Hashtable parshashtable = CreateParsHT(cbp);
                    if (parshashtable != null)
                        m_ht_pars_params.Add(cbp.Name, parshashtable);
                }
            }

            // Each matching HV entry adds the same four keys, so at most one entry may match this
            // mode; a second match makes Add throw.
            if (m_zendenix.FunctionalConfiguration.HVCorrectionPC != null)
                foreach (HVParametersType hvp in m_zendenix.FunctionalConfiguration.HVCorrectionPC.Parameters)
                    if (pk.CheckOpModeKey(hvp.OpModeKey))
                    {
                        hv_corr_vals.Add("HV_A", hvp.HV_A);
                        hv_corr_vals.Add("HV_B", hvp.HV_B);
                        hv_corr_vals.Add("HV_T0", hvp.HV_T0);
                        hv_corr_vals.Add("HV_V0", hvp.HV_V0);
                    }
        }

        /// <summary>
        /// For example, name "Gain" looks up "CBUS_P_S3DGain". An entry without an OpModeKey
        /// applies to every mode; otherwise one of its Keys.Values must equal this mode's key. The
        /// first matching entry in configuration order wins, and no match throws.
        /// </summary>
        public int GetCbusValue(string name)
        {
            name = "CBUS_P_S3D" + name;

            foreach (CBUS_ParameterType cbp in m_zendenix.HardwareSettings.CBUS_Settings)
            {
                if (cbp.Name == name)
                {
                    if (cbp.OpModeKey == null)
                        return Int32.Parse(cbp.Value);
                    foreach (string key in Keys.Values(cbp.OpModeKey))
                        if (key == m_opm.OpModeKey)
                            return Int32.Parse(cbp.Value);
                }
            }
            throw new Exception("CBUS settings for " + name + " not specified");
        }

        /// <summary>
        /// Returns null unless TCorrEnabled was present in the settings. HasAutoMode is forced true
        /// whenever Auto is true.
        /// </summary>
        private Hashtable CreateParsHT(CBUS_ParameterType prm)
        {
            if (prm.TCorrEnabledSpecified)
            {
                Hashtable ht = new Hashtable();
                ht.Add("A", prm.A);
                ht.Add("B", prm.B);
                ht.Add("T0", prm.T0);
                ht.Add("V0", prm.V0);
                ht.Add("TCorrEnabled", prm.TCorrEnabled);
                ht.Add("Auto", prm.Auto);
                ht.Add("HasAutoMode", prm.HasAutoMode || prm.Auto);
                return ht;
            }
            return null;
        }

        /// <summary>
        /// Null means either that no entry matched or that the matched entry had no TCorrEnabled.
        /// </summary>
        public Hashtable GetCbusParams(string name)
        {
            name = "CBUS_P_S3D" + name;
            foreach (CBUS_ParameterType cbp in m_zendenix.HardwareSettings.CBUS_Settings)
            {
                if (cbp.Name == name)
                {
                    if (cbp.OpModeKey == null)
                        return CreateParsHT(cbp);
                    foreach (string key in Keys.Values(cbp.OpModeKey))
                        if (key == m_opm.OpModeKey)
                            return CreateParsHT(cbp);
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same matching rules as GetCbusValue but only reports whether a match exists.
        /// </summary>
        public bool CBUSPresent(string name)
        {
            name = "CBUS_P_S3D" + name;

            foreach (CBUS_ParameterType cbp in m_zendenix.HardwareSettings.CBUS_Settings)
            {
                if (cbp.Name == name)
                {
                    if (cbp.OpModeKey == null)
                        return true;
                    foreach (string key in Keys.Values(cbp.OpModeKey))
                        if (key == m_opm.OpModeKey)
                            return true;
                }
            }
            return false;
        }

        public string Key
        {
            get { return m_opm.OpModeKey; }
        }

	}
}
