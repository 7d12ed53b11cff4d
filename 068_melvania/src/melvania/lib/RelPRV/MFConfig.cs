/*
 * Resolves one configuration key in parsed content into its ordered operation-mode passes and
 * flattens every pass's frequencies into parallel label and value arrays. PushInformation streams
 * that layout, per-frequency ray corrections and shared scanner data into a ray-info setter and
 * closes it last. FillFreqState rebuilds one pass's hardware parameters through GetIPath on each
 * call and picks a fill routine by the setter's interface type. Fields are set only in the
 * constructor.
 */
namespace melvania.lib.RelPRV
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using melvania.lib.RelPRVClasses;
	using melvania.lib.Interfaces;
	/// <summary>
	/// Configuration which supports multiple frequencies
	/// </summary>
	public class MFConfig : IPrvConfiguration
	{
		RelPrvContent m_prv;
		ConfigurationType m_cfg;
		/// <summary>
		/// Holds one entry per element of the OpModeKey list, in order; an entry stays null when no
		/// mode has that key.
		/// </summary>
		OperationMode[] m_GivenPasses;
		/// <summary>
		/// Labels take the form "passIndex.freqKey", e.g. "1.F2" for key F2 of the second pass;
		/// they are index-aligned with m_freqs.
		/// </summary>
		string[] m_passes;
		double[] m_freqs;
		int m_zdis;
		int m_nfreq;
		int m_npass;

		private string ConfKey = null;

		/// <summary>
		/// Make process keys for given op mode
		/// </summary>

		ProcessKeys MakeKeys(OperationMode pass)
		{
			ProcessKeys _res = new ProcessKeys();
			_res.OpModeKey = pass.Key;
			return _res;
		}

		/// <summary>
		/// Returns hash table of freqs for given op mode
		/// </summary>

		Hashtable Freqs(ProcessKeys res)
		{
			// Matches entries whose OpModeKey keyset lists this pass's key, and a null keyset
			// matches every pass; Hashtable.Add throws on a repeated FreqTypeKey.
			Hashtable _res = new Hashtable();
			foreach (FrequencyType t in m_prv.Content.OperationModes.FrequencyGroup.Frequency) {
				if (res.CheckOpModeKey(t.OpModeKey)) {
					_res.Add(t.FreqTypeKey, t.Value);
				}
			}
			return _res;
		}

		public MFConfig(string cfgKey, RelPrvContent prv)
		{
			ConfKey = cfgKey;
			m_prv = prv;
			// The break leaves only the current group; later groups are still searched, and a
			// later match replaces m_cfg and m_GivenPasses.
			foreach (ConfigurationGroupType d in prv.Content.Configurations.ConfigurationGroup) {
				foreach (ConfigurationType t in d.Configuration) {
					if (t.ConfKey == cfgKey) {
						m_cfg = t;
						string[] k = Keys.Values(t.OpModeKey);
						m_npass = k.Length;
						m_GivenPasses = new OperationMode[m_npass];
						for (int l = 0; l < k.Length; l++) {
							foreach (OpModeType s in prv.Content.OperationModes.OpModes) {
								if (s.OpModeKey == k[l]) {
									m_GivenPasses[l] = new OperationMode(prv.Content, s);
									break;
								}
							}
						}
						break;
					}
				}
			}
			m_zdis = 0;
			m_nfreq = 0;
			// Needs a matched configuration and a resolved mode for each key; otherwise a null
			// here throws NullReferenceException.
			foreach (OperationMode p in m_GivenPasses) {
				m_nfreq += p.NFreq;
			}
			// Honoured only when its Specified flag is set; when true, values are not looked up
			// and m_freqs stays 0.0.
			bool _fpr = (m_cfg.ForProcessingOnlySpecified) ? m_cfg.ForProcessingOnly : false;
			// all passes
			m_passes = new string[m_nfreq];
			m_freqs = new double[m_nfreq];
			int pos = 0;
			ProcessKeys pk;
			// pos runs across passes, so passes with 2 and 3 frequencies fill slots 0–1 and 2–4.
			for (int i = 0; i < m_npass; i++) {
				OperationMode q = m_GivenPasses[i];
				pk = MakeKeys(q);
				Hashtable _htab = Freqs(pk);
				foreach (string j in q.Freqs) {
					m_passes[pos] = i.ToString() + "." + j;
					// The unboxing cast throws when no matching entry has key j, because the
					// indexer then returns null.
					if (!_fpr)
						m_freqs[pos] = (double)(_htab[j]);
					pos++;
				}
			}
		}
		public IOperationMode[] OperationModes {
			get { return m_GivenPasses; }
		}
		public IPrvContent ScannerInfo {
			get { return m_prv; }
		}
		public string[] GetOpModeKeys()
		{
			string[] _res = new string[m_GivenPasses.Length];
			int pos = 0;
			foreach (OperationMode k in m_GivenPasses)
				_res[pos++] = k.Key;
			return _res;
		}
		public int NPass()
		{
			return m_npass;
		}
		public IDeflectionInfo GetDeflectionInfo()
		{
			return m_prv.GetDeflInfo();
		}
		/// <summary>
		/// Returns a copy, so callers cannot change m_freqs.
		/// </summary>
		public double[] Freqs()
		{
			double[] _res = new double[m_nfreq];
			for (int i = 0; i < m_nfreq; i++)
				_res[i] = m_freqs[i];
			return _res;
		}
		/// <summary>
		/// Both GetCbus methods index directly, so an out-of-range nPath throws instead of
		/// returning null the way GetIPath does.
		/// </summary>
		public int GetCbusValue(int nPath, string cbus_name)
		{
			OperationMode _pass = m_GivenPasses[nPath];
			return _pass.GetCbusValue(cbus_name);
		}
		public Hashtable GetCbusParams(int nPath, string cbus_name)
		{
			OperationMode _pass = m_GivenPasses[nPath];
			return _pass.GetCbusParams(cbus_name);
		}
		public int NFreq()
		{
			return m_nfreq;
		}
		/// <summary>
		/// Sends data in a fixed sequence: counts, amplitude-resolve config, op-mode keys, one
		/// setter per flattened frequency, shared data, converter settings, then Close.
		/// </summary>
		public void PushInformation(IRayInfoExSetter ri)
		{
			ri.SetNFreq(m_npass, m_nfreq);
			m_prv.PushAmpResolveConf(ConfKey, ri);
			int pos = 0;
			ri.SetOpModes(Keys.Values(m_cfg.OpModeKey));
			int i;
			OperationMode q;
			ProcessKeys pk;
			IRayCorrSetter s;
			for (i = 0; i < m_npass; i++) {
				q = m_GivenPasses[i];
				pk = MakeKeys(q);
				foreach (string j in q.Freqs) {
					// pk is reused for every frequency of the pass; only FreqTypeKey changes
					// before each ray-correction push.
					pk.FreqTypeKey = j;
					s = ri.MakeFreqSetter(pos, m_passes[pos]);
					m_prv.PushSinglePassRayCorr(pk, s);
					pos++;
				}
			}
			m_prv.PushDeflectionData(ri);
			m_prv.PushTiltSensorData(ri);
			m_prv.PushDelayData(ri);
			m_prv.PushCameraProcessingData(ri);
			int Nperiods;
			// Converter window length and period count come from the first pass only.
			int Len = m_prv.WindowLength(MakeKeys(m_GivenPasses[0]), out Nperiods);
			double _fCr = m_prv.GetFCrystal();
			ri.SetConvParams(Len, Nperiods, _fCr);
			ri.SetFreqSet(m_cfg.AmbTypeKey);
			ri.SetCentralDistance(m_zdis);
			ri.Close();
		}
		/// <summary>
		/// Type tests run in the order HH, HH_Ex, H, so a setter that implements several gets the
		/// first match; any other setter is cast to IFreqStateSetterBR18, which throws
		/// InvalidCastException if it does not implement it.
		/// </summary>
		public void FillFreqState(IFreqStateSetter res, int ipass)
		{
			if (res is melvania.lib.Interfaces.IFreqStateSetterHH) {
				FillFreqStateLHH((IFreqStateSetterHH)res, ipass);
			} else if (res is melvania.lib.Interfaces.IFreqStateSetterHH_Ex) {
				FillFreqStateLHH_Ex((IFreqStateSetterHH_Ex)res, ipass);
			} else if (res is melvania.lib.Interfaces.IFreqStateSetterH) {
				FillFreqStateLH((IFreqStateSetterH)res, ipass);
			} else {
				FillFreqState18((IFreqStateSetterBR18)res, ipass);
			}
		}

		/// <summary>
		/// Reads BitGen18Params, ConvParams and Heterodyne18Params with no null tests, so all three
		/// must exist for this pass.
		/// </summary>
		void FillFreqState18(IFreqStateSetterBR18 res, int ipass)
		{
			IPass p = GetIPath(ipass);
			res.SetCommonData(m_prv.GetFCrystal(), p.RefDividerA, p.WindowLength);
			IBitGen18Params bg = p.BitGen18Params;
			res.SetBitGenParams(bg.RateCoeff, bg.LSeq, bg.NFreq,
				bg.GenType, bg.NPeriods, bg.Coeffs, bg.BitSeq);
			foreach (IConvParams cp in p.ConvParams) {
				res.SetConvParams(cp.ID, cp.NPeriods);
			}
			foreach (IHeterodyne18Params h in p.Heterodyne18Params) {
				// Osc maps case-insensitively to a divider index, e.g. "OSC2" gives 2; null or any
				// unlisted name keeps 0.
				int Div2 = 0;
				if (h.Osc != null) {
					switch (h.Osc.ToLower()) {
					case "osc0":
						Div2 = 0;
						break;
					case "osc1":
						Div2 = 1;
						break;
					case "osc2":
						Div2 = 2;
						break;
					}
				}
				res.SetHeterodyneParams(h.Id, h.Multiplier, p.FSyntDivider,
					h.DivK, Div2);
			}
		}
		void FillFreqStateLH(IFreqStateSetterH res, int ipass)
		{
			// Uses only the first HFreqParams and LFreqParams entries and skips each when its list
			// is null or empty.
			IPass p = GetIPath(ipass);
			// h-path
			IHFreqParams[] hp = p.HFreqParams;
			if (hp != null && hp.Length > 0) {
				IHFreqParams h = hp[0];
				res.SetSynthParams(h.MultiplierS, h.MultiplierH, p.FSyntDivider);
				res.SetSynthDivider(p.RefDividerA);
			}
			if (p.LFreqParams != null && p.LFreqParams.Length > 0) {
				ILFreqParams l = p.LFreqParams[0];
				res.SetLowFreqParams(l.RefDividerB, true);
			}
			if (p.ConvParams != null) {
				foreach (IConvParams c in p.ConvParams) {
					// ID 0 is the low-frequency converter and sends ADC1 only; every other ID goes
					// to the high-frequency setter with both ADC values.
					if (c.ID == 0)
						res.SetLFConvParams(c.ID, p.WindowLength, c.NPeriods, c.ADC1);
					else
						res.SetHFConvParams(c.ID, p.WindowLength, c.NPeriods, c.ADC0, c.ADC1);
				}
			}
		}
		void FillFreqStateLHH(IFreqStateSetterHH res, int ipass)
		{
			IPass p = GetIPath(ipass);
			IHFreqParams h1p = null;
			IHFreqParams h2p = null;
			// Sorts entries by RoleS: "Signal" (Osc not "Osc1") fills slot 0 and the rest fill
			// slot 1; if several share a role, the last one wins.
			if (p.HFreqParams != null && p.HFreqParams.Length > 0) {
				foreach (IHFreqParams h in p.HFreqParams) {
					if (h != null) {
						if (h.RoleS == "Signal")
							h1p = h;
						else
							h2p = h;
					}
				}
			}
			// A missing slot is still sent, as all zeros; slot 1 always gets DivK 0.
			if (h1p != null)
				res.SetSynthParams(0, h1p.MultiplierS, h1p.MultiplierH, p.FSyntDivider, h1p.DivK);
			else
				res.SetSynthParams(0, 0, 0, 0, 0);
			if (h2p != null)
				res.SetSynthParams(1, h2p.MultiplierS, h2p.MultiplierH, p.FSyntDivider, 0);
			else
				res.SetSynthParams(1, 0, 0, 0, 0);
			res.SetSynthDivider(p.RefDividerA);
			if (p.LFreqParams != null && p.LFreqParams.Length > 0) {
				ILFreqParams l = p.LFreqParams[0];
				res.SetLowFreqParams(l.RefDividerB, true);
			}
			if (p.ConvParams != null) {
				foreach (IConvParams c in p.ConvParams) {
					// IDs 1 and 2 fill high-frequency slots 0 and 1; other IDs are dropped.
					switch (c.ID) {
					case 0:
						res.SetLFConvParams(c.ID, p.WindowLength, c.NPeriods, c.ADC1);
						break;
					case 1:
						res.SetHFConvParams(0, c.ID, p.WindowLength, c.NPeriods, c.ADC0, c.ADC1);
						break;
					case 2:
						res.SetHFConvParams(1, c.ID, p.WindowLength, c.NPeriods, c.ADC0, c.ADC1);
						break;
					}
				}
			}
		}
		void FillFreqStateLHH_Ex(IFreqStateSetterHH_Ex res, int ipass)
		{
			IPass p = GetIPath(ipass);
			IHFreqParams h1p = null;
			IHFreqParams h2p = null;
			if (p.HFreqParams != null && p.HFreqParams.Length > 0) {
				foreach (IHFreqParams h in p.HFreqParams) {
					if (h != null) {
						if (h.RoleS == "Signal")
							h1p = h;
						else
							h2p = h;
					}
				}
			}
			if (h1p != null)
				res.SetSynthParams(0, h1p.MultiplierS, h1p.MultiplierH, p.FSyntDivider, h1p.DivK);
			else
				res.SetSynthParams(0, 0, 0, 0, 0);
			if (h2p != null)
				res.SetSynthParams(1, h2p.MultiplierS, h2p.MultiplierH, p.FSyntDivider, 0);
			else
				res.SetSynthParams(1, 0, 0, 0, 0);
			res.SetSynthDivider(p.RefDividerA);
			// The bit-sequence source is used only when no LFreqParams entry exists.
			if (p.LFreqParams != null && p.LFreqParams.Length > 0) {
				ILFreqParams l = p.LFreqParams[0];
				res.SetLowFreqParams(l.RefDividerB, true);
			} else if (p.BitGen18Params != null) {
				IBitGen18Params bg = p.BitGen18Params;
				res.SetLowFreqBitSeq(bg.LSeq, bg.NFreq,
					bg.GenType, bg.NPeriods, bg.Coeffs, bg.BitSeq);
			}
			if (p.ConvParams != null) {
				foreach (IConvParams c in p.ConvParams) {
					// Every converter goes through one call, whatever its ID.
					res.SetConvParams(c.ID, p.WindowLength,	c.NPeriods, c.ADC0, c.ADC1);
				}
			}
		}
		IPass GetIPath(int np)
		{
			// Builds a fresh ScanPass from content on every call, with nothing cached; an np
			// outside 0..NPass()-1 returns null.
			if (np < 0 || np >= m_npass)
				return null;
			OperationMode q = m_GivenPasses[np];
			ScanPass _pr = new ScanPass();
			ProcessKeys pk = MakeKeys(q);
			_pr.BitGen18Params = m_prv.ReadBitGen18Params(pk);
			_pr.LFreqParams = m_prv.ReadMultiFreqLParams(pk);
			_pr.Heterodyne18Params = m_prv.ReadMultiHeter18Params(pk);
			// Heterodyne entries pick the layout: without them the pass gets high-frequency and
			// plain converter params; with them it gets 18-style converter params and no
			// HFreqParams.
			if (_pr.Heterodyne18Params == null ||
				_pr.Heterodyne18Params.Length == 0) {
				_pr.HFreqParams = m_prv.ReadMultiFreqHParams(pk);
				_pr.ConvParams = m_prv.ReadMultiConvParams(pk);
			} else {
				_pr.ConvParams = m_prv.ReadMultiConv18Params(pk);
			}
			_pr.FSyntDivider = m_prv.FSyntDivider(pk);
			int _l;
			// The out value becomes WindowLength2; PushInformation passes the same out value to
			// SetConvParams as the period count.
			_pr.WindowLength = m_prv.WindowLength(pk, out _l);
			_pr.WindowLength2 = _l;
			_pr.RefDividerA = m_prv.RefDividerA(pk);
			return _pr;
		}
	}
}
