/*
 * Builds a scan configuration from PRV content for one configuration key. The constructor turns
 * the key's semicolon list of operation modes into ordered passes and flattens every pass's
 * frequencies into one indexed list of labels and values. GetIPath gathers one pass's parameters
 * into a ScanPass, FillFreqState picks a fill routine by the setter's interface, and
 * PushInformation writes the whole configuration pass by pass and frequency by frequency. All
 * reads go through the shared RelPrvContent, and ProcessKeys carries the keys that select entries.
 */
using System;
using System.Collections;
using CONV_METH = melvania.lib.RelPRV.PRV_Defs.CONV_METH;

namespace melvania.lib.RelPRV
{
	using Interfaces;

	public class MFConfig : IPrvConfiguration
	{

		private RelPrvContent m_prv;
		private RelPRVClasses.ConfigurationType m_cfg;
		/// <summary>
		/// Passes keep the order of their keys in the configuration's OpModeKey list; the array
		/// index is the pass number taken by every method with nPath or ipass.
		/// </summary>
		private OperationMode[] m_GivenPasses;
		/// <summary>
		/// Holds one label per flat frequency index, formed as "pass.freqKey", so pass 1 with key
		/// F2 gives "1.F2"; it uses the same index order as m_freqs.
		/// </summary>
		private string[] m_passes;
		private double[] m_freqs;
		/// <summary>
		/// Only ever set to 0, in the constructor, and passed on to SetCentralDistance.
		/// </summary>
		private int m_zdis;
		private int m_nfreq;
		private int m_npass;
		private string ConfKey;

		#region private reader procedures
		private ProcessKeys MakeKeys(OperationMode pass)
		{
			ProcessKeys res = new ProcessKeys();
			res.OpModeKey = pass.Key;
			return res;
		}
		/// <summary>
		/// Maps FreqTypeKey to Value for each frequency whose OpModeKey set includes this pass's
		/// key; a null set matches every pass, and a repeated FreqTypeKey makes Hashtable.Add
		/// throw.
		/// </summary>
		private Hashtable Freqs(ProcessKeys res)
		{
			Hashtable ht = new Hashtable();
			foreach (RelPRVClasses.FrequencyType freqtype in m_prv.Content.OperationModes.FrequencyGroup.Frequency)
			{
				if (res.CheckOpModeKey(freqtype.OpModeKey))
				{
					ht.Add(freqtype.FreqTypeKey, freqtype.Value);
				}
			}
			return ht;
		}
		/// <summary>
		/// np - (int) номер прохода, для которого нужны параметры
		/// </summary>
		/// <param name="np">(int) номер прохода, для которого нужны параметры</param>
		/// <returns> Набор данных прохода </returns>
		private IPass GetIPath(int np)
		{
			// Returns null for np outside 0..m_npass-1, so np 3 with three passes gives null.
			if (np < 0 || np >= m_npass) return null;
			OperationMode p = m_GivenPasses[np];
			ScanPass res = new ScanPass();
			ProcessKeys keys = MakeKeys(p);

			res.BitGen18Params = m_prv.ReadBitGen18Params(keys);
			res.LFreqParams = m_prv.ReadMultiFreqLParams(keys);

			res.Heterodyne18Params = m_prv.ReadMultiHeter18Params(keys);
			// The two layouts exclude each other: with no heterodyne-18 entries the pass gets
			// HFreqParams and ordinary converters; otherwise converters come from the 18 reader
			// and HFreqParams stays null.
			if (res.Heterodyne18Params == null || res.Heterodyne18Params.Length == 0)
			{
				res.HFreqParams = m_prv.ReadMultiFreqHParams(keys);
				res.ConvParams = m_prv.ReadMultiConvParams(keys);
			}
			else res.ConvParams = m_prv.ReadMultiConv18Params(keys);

			res.FSyntDivider = m_prv.FSyntDivider(keys);
			int Amp_Lenght2Exp;
			res.WindowLength = m_prv.WindowLength(keys, out Amp_Lenght2Exp);
			res.WindowLength2 = Amp_Lenght2Exp;
			res.RefDividerA = m_prv.RefDividerA(keys);
			return res;
		}
		#endregion
		#region constructors
		/// <summary>
		/// Конструктор. Заполняет данные по содержимому PRV
		/// </summary>
		/// <param name="cfgKey">Ключ конфигурации в PRV</param>
		/// <param name="prv">Указатель на PRV</param>
		public MFConfig(string cfgKey, RelPrvContent prv)
		{
			ConfKey = cfgKey;
			m_prv = prv;
			// The break below leaves only the current group, so a later group holding the same
			// ConfKey replaces this configuration.
			foreach (RelPRVClasses.ConfigurationGroupType gType in prv.Content.Configurations.ConfigurationGroup)
				foreach (RelPRVClasses.ConfigurationType cfgt in gType.Configuration)
					if (cfgt.ConfKey == cfgKey)
					{
						m_cfg = cfgt;
						// Each key becomes one pass and is matched to the first OpModeType with
						// the same key.
						string[] OpModes = Keys.Values(cfgt.OpModeKey);
						m_npass = OpModes.Length;
						m_GivenPasses = new OperationMode[m_npass];
						for (int i = 0; i < OpModes.Length; i++)
							foreach (RelPRVClasses.OpModeType opmt in prv.Content.OperationModes.OpModes)
								if (opmt.OpModeKey == OpModes[i])
								{
									m_GivenPasses[i] = new OperationMode(prv.Content, opmt);
									break;
								}
						break;
					}
			#region init scanner_info structure
			m_zdis = 0;
			m_nfreq = 0;
			// Counting NFreq here while iterating p.Freqs below relies on each pass listing
			// exactly NFreq frequency keys, because both share the index n.
			foreach (OperationMode m in m_GivenPasses)
				m_nfreq += m.NFreq;
			// An absent ForProcessingOnly counts as false; when it is true, frequency values are
			// not looked up and m_freqs stays all zeros.
			bool ForProcessingOnly = (m_cfg.ForProcessingOnlySpecified) ? m_cfg.ForProcessingOnly : false;

			m_passes = new string[m_nfreq];
			m_freqs = new double[m_nfreq];

			int nPass;
			int n = 0;
			for (nPass = 0; nPass < m_npass; nPass++)
			{
				OperationMode p = m_GivenPasses[nPass];
				ProcessKeys keys = MakeKeys(p);
				Hashtable fh = Freqs(keys);
				foreach (string s in p.Freqs)
				{
					m_passes[n] = nPass.ToString() + "." + s;
					if (!ForProcessingOnly) m_freqs[n] = (double)fh[s];
					n++;
				}
			}
			#endregion
		}
		#endregion
		#region IConfiguration Members
		public IOperationMode[] OperationModes
		{
			get { return m_GivenPasses; }
		}
		public IPrvContent ScannerInfo
		{
			get { return m_prv; }
		}
		public string[] GetOpModeKeys()
		{
			string[] res = new string[m_GivenPasses.Length];
			int i = 0;
			foreach (OperationMode p in m_GivenPasses) res[i++] = p.Key;
			return res;
		}
		public int NPass()
		{
			return m_npass;
		}
		/// <summary>
		/// Функция возвращает информацию о деффлекционной системе 
		/// </summary>
		public IDeflectionInfo GetDeflectionInfo()
		{
			return m_prv.GetDeflInfo();
		}
		/// <summary>
		/// Возвращает список зондирующих частот
		/// </summary>
		public double[] Freqs()
		{
			// Returns a copy, so callers cannot change m_freqs.
			double[] res = new double[m_nfreq];
			for (int i = 0; i < m_nfreq; i++) res[i] = m_freqs[i];
			return res;
		}

		public int GetCbusValue(int nPath, string cbus_name)
		{
			// nPath indexes the array directly, so a value outside the pass range throws
			// IndexOutOfRangeException instead of returning null as GetIPath does.
			OperationMode m = m_GivenPasses[nPath];
			return m.GetCbusValue(cbus_name);
		}

		public Hashtable GetCbusParams(int nPath, string cbus_name)
		{
			OperationMode m = m_GivenPasses[nPath];
			return m.GetCbusParams(cbus_name);
		}

		public int NFreq()
		{
			return m_nfreq;
		}
		/// <summary>
		/// Запись настроек съемки в информационный объект
		/// </summary>
		/// <param name="ri">объект для записи параметров съем.системы</param>
		public void PushInformation(IRayInfoExSetter ri)
		{
			// Call order is counts first, then amplitude calibration, per-frequency ray
			// correction, the deflection, tilt, delay and camera data, the converter and window
			// settings, and Close last.
			ri.SetNFreq(m_npass, m_nfreq);
			#region first - fill calib Amp
			m_prv.PushAmpResolveConf(this.ConfKey, ri);
			#endregion
			#region then - fill RayCorr
			int used_freqs = 0;
			ri.SetOpModes(Keys.Values(m_cfg.OpModeKey));
			for (int i = 0; i < m_npass; i++)
			{
				OperationMode m = m_GivenPasses[i];
				ProcessKeys keys = MakeKeys(m);
				
				// used_freqs follows the constructor's pass-then-frequency order, so
				// m_passes[used_freqs] labels this same pass and key; one keys object is reused,
				// with FreqTypeKey overwritten on each step.
				foreach (string freqKey in m.Freqs)
				{
					keys.FreqTypeKey = freqKey;
					IRayCorrSetter setter = ri.MakeFreqSetter(used_freqs, m_passes[used_freqs]);
					m_prv.PushSinglePassRayCorr(keys, setter);

					used_freqs++;
				}
			}
			#endregion
			#region then - fill other important part of RAY_INFO
			m_prv.PushDeflectionData(ri);
			m_prv.PushTiltSensorData(ri);
			m_prv.PushDelayData(ri);

			m_prv.PushCameraProcessingData(ri);
			#endregion
			#region WindowLength
			int W_L2;
			// The window length and its out value come from the first pass and apply to the whole
			// configuration.
			int W_L = m_prv.WindowLength(MakeKeys(m_GivenPasses[0]), out W_L2);
			double fcrystal = m_prv.GetFCrystal();
			ri.SetConvParams(W_L, W_L2, fcrystal);
			ri.SetFreqSet(m_cfg.AmbTypeKey);
			ri.SetCentralDistance(m_zdis);
			ri.Close();
			#endregion
		}
		/// <summary>
		/// записывает информацию об используемом проходе
		/// </summary>
		/// <param name="res">Для записи результата, должен приводиться к одному из IFreqStateSetter*</param>
		/// <param name="ipass">Номер прохода</param>

		public void FillFreqState(melvania.lib.Interfaces.IFreqStateSetter res, int ipass)
		{
			// Checks run HH, then HH_Ex, then H, so a setter implementing several of these gets
			// the first match; any other setter must implement IFreqStateSetterBR18, or the cast
			// throws InvalidCastException.
			if (res is melvania.lib.Interfaces.IFreqStateSetterHH) { FillFreqStateLHH((melvania.lib.Interfaces.IFreqStateSetterHH)res, ipass); return; }
			if (res is melvania.lib.Interfaces.IFreqStateSetterHH_Ex) { FillFreqStateLHH_Ex((melvania.lib.Interfaces.IFreqStateSetterHH_Ex)res, ipass); return; }
			if (res is melvania.lib.Interfaces.IFreqStateSetterH) { FillFreqStateLH((melvania.lib.Interfaces.IFreqStateSetterH)res, ipass); return; }
			FillFreqState18((melvania.lib.Interfaces.IFreqStateSetterBR18)res, ipass);
		}
		/// <summary>
		/// записывает информацию об используемом проходе
		/// </summary>
		/// <param name="res">Выходная информационная структура</param>
		/// <param name="ipass">Номер прохода</param>
		private void FillFreqState18(melvania.lib.Interfaces.IFreqStateSetterBR18 res, int ipass)
		{
			// Sends the bit-generator, converter and heterodyne data for one pass, with the pass's
			// FSyntDivider shared by every heterodyne entry.
			IPass m = GetIPath(ipass);
			res.SetCommonData(m_prv.GetFCrystal(), m.RefDividerA, m.WindowLength);
			#region set BitGen
			IBitGen18Params bg = m.BitGen18Params;
			res.SetBitGenParams(bg.RateCoeff, bg.LSeq, bg.NFreq, bg.GenType, bg.NPeriods, bg.Coeffs, bg.BitSeq);
			#endregion
			#region set Conv
			foreach (IConvParams conv in m.ConvParams)
				res.SetConvParams(conv.ID, conv.NPeriods);
			#endregion
			#region set Heterodyne
			foreach (IHeterodyne18Params hp in m.Heterodyne18Params)
			{
				int carg = 0;//Osc0 - to be default
				if (hp.Osc != null)
				{
					// Matching ignores case, so "OSC2" gives 2 and "osc5" falls back to 0.
					switch (hp.Osc.ToLower())
					{
						case "osc0": carg = 0; break;
						case "osc1": carg = 1; break;
						case "osc2": carg = 2; break;
						default: carg = 0; break;
					}
				}
				res.SetHeterodyneParams(hp.Id, hp.Multiplier, m.FSyntDivider, hp.DivK, carg);
			}
			#endregion
		}

		/// <summary>
		/// записывает информацию об используемом проходе
		/// </summary>
		/// <param name="res">Выходная информационная структура</param>
		/// <param name="ipass">Номер прохода</param>
		private void FillFreqStateLH(melvania.lib.Interfaces.IFreqStateSetterH res, int ipass)
		{
			// Only the first high- and low-frequency entries are used, and SetSynthDivider is
			// called only when high-frequency entries exist.
			IPass m = GetIPath(ipass);
			IHFreqParams[] hf = m.HFreqParams;
			if (hf != null && hf.Length > 0)
			{
				IHFreqParams h = hf[0];
				res.SetSynthParams(h.MultiplierS, h.MultiplierH, m.FSyntDivider);
				res.SetSynthDivider(m.RefDividerA);
			}
			if (m.LFreqParams != null && m.LFreqParams.Length > 0)
			{
				ILFreqParams l = m.LFreqParams[0];
				res.SetLowFreqParams(l.RefDividerB, true);
			}

			if (m.ConvParams != null)
				foreach (IConvParams conv in m.ConvParams)
				{ 
					// Converter ID 0 is the low-frequency one and passes only ADC1; every other ID
					// passes both ADC values.
					if(conv.ID==0)
						res.SetLFConvParams(conv.ID, m.WindowLength, conv.NPeriods, conv.ADC1);
					else
						res.SetHFConvParams(conv.ID, m.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1);
				}
		}

		private void FillFreqStateLHH(melvania.lib.Interfaces.IFreqStateSetterHH res, int ipass)
		{
			// Entries are sorted by RoleS: "Signal" (Osc not exactly "Osc1") goes to slot 0 and
			// any other role goes to slot 1, and a later entry with the same role replaces an
			// earlier one.
			IPass m = GetIPath(ipass);
			IHFreqParams s0 = null;
			IHFreqParams s1 = null;
			if (m.HFreqParams != null && m.HFreqParams.Length > 0)
			{
				foreach (IHFreqParams p in m.HFreqParams)
				{
					if (p != null)
					{
						if (p.RoleS == "Signal")
							s0 = p;
						else
							s1 = p;
					}
				}
			}
			if (s0 != null)
				res.SetSynthParams(0, s0.MultiplierS, s0.MultiplierH, m.FSyntDivider, s0.DivK);
			else
			{
				// A missing slot is still written, with all zeros, so the setter always receives
				// both slots.
				res.SetSynthParams(0, 0, 0, 0, 0);
			}
			if (s1 != null)
			{
				// Slot 1 always gets DivK 0, whereas slot 0 gets its entry's own DivK.
				res.SetSynthParams(1, s1.MultiplierS, s1.MultiplierH, m.FSyntDivider, 0);
			}
			else
			{
				res.SetSynthParams(1, 0, 0, 0, 0);
			}
			res.SetSynthDivider(m.RefDividerA);
			if (m.LFreqParams != null && m.LFreqParams.Length > 0)
			{
				ILFreqParams l = m.LFreqParams[0];
				res.SetLowFreqParams(l.RefDividerB, true);
			}
			if (m.ConvParams != null)
				foreach (IConvParams conv in m.ConvParams)
				{
					// ID 0 goes to the low-frequency setter and IDs 1 and 2 go to high-frequency
					// slots 0 and 1; any other ID is ignored.
					switch (conv.ID)
					{
						case 0:
							res.SetLFConvParams(conv.ID, m.WindowLength, conv.NPeriods, conv.ADC1);
							break;
						case 1:
							res.SetHFConvParams(0, conv.ID, m.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1);
							break;
						case 2:
							res.SetHFConvParams(1, conv.ID, m.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1);
							break;
					}
				}
		}

		private void FillFreqStateLHH_Ex(melvania.lib.Interfaces.IFreqStateSetterHH_Ex res, int ipass)
		{
			IPass m = GetIPath(ipass);
			IHFreqParams s0 = null;
			IHFreqParams s1 = null;
			if (m.HFreqParams != null && m.HFreqParams.Length > 0)
			{
				foreach (IHFreqParams p in m.HFreqParams)
				{
					if (p != null)
					{
						if (p.RoleS == "Signal")
							s0 = p;
						else
							s1 = p;
					}
				}
			}
			if (s0 != null)
				res.SetSynthParams(0, s0.MultiplierS, s0.MultiplierH, m.FSyntDivider, s0.DivK);
			else
				res.SetSynthParams(0, 0, 0, 0, 0);

			if (s1 != null)
				res.SetSynthParams(1, s1.MultiplierS, s1.MultiplierH, m.FSyntDivider, 0);
			else
				res.SetSynthParams(1, 0, 0, 0, 0);

			res.SetSynthDivider(m.RefDividerA);
			// Low-frequency dividers take precedence; the bit sequence is sent only when no
			// LFreqParams entry exists and BitGen18Params is set.
			if (m.LFreqParams != null && m.LFreqParams.Length > 0)
			{
				ILFreqParams l = m.LFreqParams[0];
				res.SetLowFreqParams(l.RefDividerB, true);
			}
			else if (m.BitGen18Params != null)
			{
				IBitGen18Params bg = m.BitGen18Params;
				res.SetLowFreqBitSeq(bg.LSeq, bg.NFreq, bg.GenType, bg.NPeriods, bg.Coeffs, bg.BitSeq);
			}

			if (m.ConvParams != null)
				foreach (IConvParams conv in m.ConvParams)
				{
					// Unlike FillFreqStateLHH, every converter is passed under its own ID with
					// both ADC values and no routing.
					res.SetConvParams(conv.ID, m.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1);
				}
		}

		#endregion
	}

}
