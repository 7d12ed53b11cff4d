/*
 * Builds ray correctors from a configuration read through the injected content interface. A
 * configuration is looked up by name and wrapped in RayInfoEx. That wrapper is asked for the
 * correction data of one frequency index, and the data is wrapped in a CorrectorVD. The frequency
 * can be given directly as an index, or as a value matched against the configuration's frequency
 * passes. A lazily filled static table holds cosine and sine for a full turn split into 32768
 * steps.
 */
using System;

using melvania.lib.RelPRV;

using norlania.lib.math;

namespace melvania.CorrLib {
 public class CorrLibProvider : ICorrLibProvider {
 private const int ANGS_PER_TURN = 32768;
 public CorrectionOperation Enabled =
	CorrectionOperation.OptXTalk |
	CorrectionOperation.ZPhase |
	CorrectionOperation.LTemp |
	CorrectionOperation.CDistAmpl |
	CorrectionOperation.CDistDist |
	CorrectionOperation.LTempReceiver |
	CorrectionOperation.LTempBoard |
	CorrectionOperation.CAirRefraction;
 private IPrvContentS m_iprv;
 public CorrLibProvider(IPrvContentS iprv)
 { m_iprv = iprv; }
 public IRayCorr GetCorrector(int freqIdx) {
  string cfg = m_iprv.Config;
  return GetCorrector(cfg, freqIdx);
 }
 public IRayCorr GetCorrector(string xConfig, double freq) {
  IPrvConfiguration icfg = m_iprv.GetConfiguration(xConfig);
  if(icfg == null)
	return null;
  RayInfoEx rix = new RayInfoEx(icfg);
  int freqIdx = - 1;
  string[] fps = rix.FreqPasses();
  // When several passes lie within 0.1 of freq, the last match wins; if none match, freqIdx stays
  // -1 and is passed to Corrector as is.
  for (int i = 0; i < fps.Length; i ++) {
    	double f = rix.Freq(fps[i]);
	if (Math.Abs(f - freq) > 0.1) 
		continue;
	freqIdx = rix.GetFreqNumber(fps[i]);
  }

  IRayCorrData rd = rix.Corrector(freqIdx);
  return MakeCorr(rd);
 }
 public IRayCorr GetCorrector(string xConfig, int freqIdx) {
  IPrvConfiguration icfg = m_iprv.GetConfiguration(xConfig);
  if(icfg == null)
	return null;
  RayInfoEx inf = new RayInfoEx(icfg);
  IRayCorrData rd = inf.Corrector(freqIdx);
  return MakeCorr(rd);
 }
 private IRayCorr MakeCorr(IRayCorrData data) {
  return new CorrectorVD(data);
 }
 private string FreqIdx(string xConfig) {
  int idx = xConfig.LastIndexOf("#");
  string res = xConfig.Substring(idx+1);
  if(res.StartsWith("F"))
	return res.Substring(1);
  return res;
 }
 private string GainName(string xConfig) {
  int start = xConfig.IndexOf("#");
  int stop = xConfig.LastIndexOf("#");
  return xConfig.Substring(start+1, Math.Max(0, stop-start-1));
 }
 private string CfgName(string xConfig) {
  int idx = xConfig.IndexOf("#");
  return xConfig.Substring(0, idx);
 }
 private string CfgFullName(string xConfig) {
  int idx = xConfig.LastIndexOf("#");
  return xConfig.Substring(0, idx);
 }
 protected static float[,] CSv = null;
 private static float[,] CS {
  get { 
	if(CSv == null)
		MakeCS();
	return CSv;
  }
 }
 private static void MakeCS() {
  if(CSv == null) {
 	// Row i holds the cos and sin of i/32768 of a turn; for example, row 8192 is a quarter turn,
 	// giving (0, 1) up to float rounding.
 	CSv = new float[ANGS_PER_TURN, 2];
	for(int i = 0; i < ANGS_PER_TURN; i ++) {
	  double ang = i*2.0*Math.PI/(double)ANGS_PER_TURN;
	  double co = Math.Cos(ang);
	  double si = Math.Sin(ang);
	  CSv[i, 0] = (float)co;
	  CSv[i, 1] = (float)si;
	}
  }
 }
}
}
