/*
 * Collects the configuration of a ray measured at several frequencies grouped into passes, and
 * builds phase resolvers and geometry from it. A configuration fills it through IRayInfoExSetter.
 * SetNFreq or AddPassNFreq sizes the per-frequency arrays, MakeFreqSetter registers a name and an
 * OParCorrData for each index, and the deflector setters create the deflector. Close must come
 * last, since it caches each corrector's frequency in m_freqs, which MinFreq and GetResolver read.
 * Frequency names carry their pass number before the first dot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using melvania.lib.Interfaces;
using norlania.lib.math;
using norlania.lib.math.scan;
using melvania.lib.RelPRV;
namespace melvania.CorrLib {
    public class RayInfoEx : IRayInfoExSetter {
        private string []   m_FreqPasses;
        private string      m_FreqSet;
        private string []   m_OpModes;
        private int         m_NPasses;
        private int         m_NFreqs;
        private double []   m_freqs;
        private IRayCorrData [] m_Correctors;
        private bool        m_delaySet;
        private double      m_delayAbs, m_delayCf;

        private IRayDeflector m_Defl;
        private int         m_WWidth, m_WWidth2;
        private double      m_QFreq;
        private double      m_GainValue;
        private double 		m_CentralDistance;
        private double      m_AmbResMinFreq;
        /// <summary>
        /// Default maximum resolve distance, returned by GetNoiseCorrecction until SetMaxDistance
        /// changes it.
        /// </summary>
        private double      m_MaxResolveDist = 2.0E9;
        private int []      m_AmbResWeights;
        private double[]    m_NoiseCorrection;
        private RaysTiltData  m_tilt = null;

        public List<CameraData> Cameras { get; private set; }
        public bool AbsDelaySet {
            set {
                m_delaySet = value;
            }
            get {
                return m_delaySet;
            }
        }

        public static double MaxFreqErr = 0.001;

        public RayInfoEx() {
        }

        public RayInfoEx(IPrvConfiguration conf) : this() {
            conf.PushInformation(this);
        }

        /// <summary>
        /// The copy shares the arrays, correctors, deflector and tilt data; only the ambiguity
        /// weights are cloned, so changing them on one object leaves the other alone.
        /// </summary>
        public RayInfoEx Copy() {
            RayInfoEx result = new RayInfoEx();

            result.m_FreqPasses = this.m_FreqPasses;
            result.m_FreqSet = this.m_FreqSet;
            result.m_OpModes = this.m_OpModes;
            result.m_NPasses = this.m_NPasses;
            result.m_NFreqs = this.m_NFreqs;
            result.m_freqs = this.m_freqs;
            result.m_Correctors = this.m_Correctors;
            result.m_Defl = this.Deflector;
            result.m_GainValue = this.m_GainValue;
            result.m_CentralDistance = this.m_CentralDistance;
            result.m_tilt = this.m_tilt;
            result.m_delayAbs = this.m_delayAbs;
            result.m_delayCf = this.m_delayCf;
            result.m_delaySet = this.m_delaySet;
            result.m_AmbResMinFreq = this.m_AmbResMinFreq;
            result.m_AmbResWeights = this.m_AmbResWeights == null ? null : (int[])this.m_AmbResWeights.Clone();

            result.m_WWidth = this.m_WWidth;
            result.m_WWidth2 = this.m_WWidth2;
            result.m_QFreq = this.m_QFreq;
            result.m_NoiseCorrection = this.m_NoiseCorrection;

            result.m_MaxResolveDist = this.m_MaxResolveDist;

            return result;
        }

        /// <summary>
        /// Exact name match, first index wins; -1 when the name is absent.
        /// </summary>
        public int GetFreqNumber (string path) {
            for (int i=0; i<m_NFreqs; i++ ) {
                if (m_FreqPasses[i] == path) return i;
            }
            return -1;
        }

        public double Freq (int nf) {
            return m_Correctors[nf].Freq;
        }

        /// <summary>
        /// Unknown names give 0 rather than an exception.
        /// </summary>
        public double Freq (string path) {
            int nf = GetFreqNumber (path);
            if (nf < 0) return 0;
            return m_Correctors[nf].Freq;
        }

        public string[] FreqPasses () {
            return m_FreqPasses;
        }

        public string[] OpModes () {
            return m_OpModes;
        }

        public string FreqSet () {
            return m_FreqSet;
        }

        public RaysTiltData TiltData {
            get {
                return m_tilt;
            }
        }

        public int NPasses() {
            return m_NPasses;
        }

        public int NFreqs () {
            return m_NFreqs;
        }

        /// <summary>
        /// A negative pass returns every index, and a pass at or beyond NPasses returns null.
        /// Otherwise it returns the indexes whose names start with the pass number and a dot, so
        /// pass 1 matches "1.0" but not "11.0".
        /// </summary>
        public int[] FreqsForPass(int np) {
            int[] result;
            int i;
            if (np < 0) {
                result = new int[m_NFreqs];
                for (i = 0; i < m_NFreqs; i++) {
                    result[i] = i;
                }
                return result;
            }
            if ((np < 0) || (np >= m_NPasses)) return null;
            ArrayList l = new ArrayList();
            string ps = np.ToString() + ".";
            for (i = 0; i < m_NFreqs; i++) {
                if (m_FreqPasses[i].StartsWith(ps)) l.Add(i);
            }
            return (int[])l.ToArray((typeof(Int32)));
        }

        public IRayCorrData Corrector(int nfr) {
            return m_Correctors[nfr];
        }

        public int GetWaveLength(int nfr) {
            return m_Correctors[nfr].WaveLength;
        }

        /// <summary>
        /// 1.49896229e+08 is half the speed of light in m/s, so this matches MFResolver.LAmb: about
        /// 29.98 m for a 5 MHz fundamental.
        /// </summary>
        public double GetAmbiguityLength()
        {
            return 1.49896229e+08 / MinFreq();
        }

        public double CentralDistance {
            get {
                return m_CentralDistance;
            }
        }

        public IRayDeflector Deflector {
            get {
                return m_Defl;
            }
            set {
                m_Defl = value;
            }
        }

        /// <summary>
        /// Built from the main frequency, which GetMainFreq fixes at index 0.
        /// </summary>
        public IAmpCorrector GetAmpCorrector()
        {
            return (new CorrectorVD(Corrector(GetMainFreq()))).GetAmpCorrector();
        }

        /// <summary>
        /// Until SetDelays runs, both outputs are 0 and the result is false.
        /// </summary>
        public bool GetDelayInfo(out double _abs, out double _cf) {
            _abs = _cf = 0;
            if (!m_delaySet) return false;
            _abs = m_delayAbs;
            _cf = m_delayCf;
            return true;
        }

        public int GetMainFreq()
        {
            return 0;
        }

        /// <summary>
        /// Index of the shortest wavelength; on ties the first such index is kept.
        /// </summary>
        private int GetHighFreq () {
            int i, result=0;
            double minwl = Double.MaxValue;
            for (i = 0; i < m_NFreqs; i++) {
                double wl = m_Correctors[i].WaveLength;
                if (wl < minwl) {
                    minwl = wl;
                    result = i;
                }
            }
            return result;
        }

        /// <summary>
        /// Needs Close to have filled m_freqs; rc and mc are scratch outputs that are discarded.
        /// </summary>
        public double MinFreq () {
            int[] rc=new int[m_NFreqs], mc = new int[m_NFreqs];
            return MFResolver.GetSyntFreq (m_freqs, m_AmbResMinFreq, rc, mc);
        }

        public MFResolver GetResolver() {
            return new MFResolver(m_freqs, m_AmbResMinFreq, m_AmbResWeights);
        }

        /// <summary>
        /// Builds a resolver from this pass's frequencies only, each with its weight or 1; a
        /// negative pass uses all frequencies.
        /// </summary>
        public MFResolver GetResolver(int pass) {
            if (pass < 0) return GetResolver();
            int[] nfreqs = FreqsForPass(pass);
            int n = nfreqs.Length;
            double[] freqs = new double[n];
            int[]    wghts = new int[n];
            for (int i = 0; i < n; i++) {
                freqs[i] = m_freqs[nfreqs[i]];
                wghts[i] = m_AmbResWeights == null ? 1 : m_AmbResWeights[nfreqs[i]];
            }
            // we do not sort!
            MFResolver result = new MFResolver(freqs, m_AmbResMinFreq, wghts);
            return result;
        }

        /// <summary>
        /// Position within idxs of the index whose name equals p, or -1.
        /// </summary>
        private int getidx (string p, int[] idxs) {
            for ( int i=0; i<idxs.Length; i++) {
                if (m_FreqPasses[idxs[i]] == p) return i;
            }
            return -1;
        }

        /// <summary>
        /// The pass number is parsed from the text before the first dot, so every name needs a dot
        /// and a numeric prefix. The position within the pass counts earlier indexes with the same
        /// prefix. With names {"0.a","1.a","0.b","1.b"}, index 3 gives pass 1, position 1.
        /// </summary>
        public void GetFreqAndPass (int nfreq, out int npass, out int freqinpass) {
            string p = m_FreqPasses[nfreq];
            int li = p.IndexOf('.');
            string np = p.Substring(0, li);
            npass = int.Parse(np);
            np = np + ".";
            freqinpass = 0;
            for (li=0; li<nfreq; li++) {
                if (m_FreqPasses[li].StartsWith (np)) freqinpass++;
            }
        }

        public void SetOpModes(string[] oms) {
            m_OpModes = oms;
        }

        /// <summary>
        /// Adds one pass of nfreqs frequencies, growing both arrays and keeping earlier entries;
        /// SetNFreq instead replaces them with empty arrays.
        /// </summary>
        public void AddPassNFreq(int nfreqs) {
            m_NFreqs += nfreqs;
            m_NPasses++;
            if (m_Correctors == null) m_Correctors = new IRayCorrData[m_NFreqs];
            else Array.Resize<IRayCorrData>(ref m_Correctors, m_Correctors.Length+nfreqs);
            if (m_FreqPasses == null) m_FreqPasses = new string[m_NFreqs];
            else Array.Resize<string>(ref m_FreqPasses, m_FreqPasses.Length + nfreqs);
        }

        public void SetNFreq(int npasses, int nfreqs) {
            m_NFreqs = nfreqs;
            m_NPasses = npasses;
            m_Correctors = new IRayCorrData[m_NFreqs];
            m_FreqPasses = new string [m_NFreqs];
        }

        public void SetAmbResolveMinFreq(double val) {
            m_AmbResMinFreq = val;
        }

        /// <summary>
        /// Stores a copy, so later changes to the caller's array don't reach the resolvers; a null
        /// array throws.
        /// </summary>
        public void SetAmbResolveWeight(int[] wght) {
            m_AmbResWeights = (int []) wght.Clone();
        }

        public void SetFreqSet(string freqset) {
            m_FreqSet = freqset;
        }

        public void SetCentralDistance(double val) {
			m_CentralDistance = val;
		}

        public void SetNoiseCorrection(double[] coeffs) {
            m_NoiseCorrection = coeffs;
        }

        public void SetGainValue(double val) {
            m_GainValue = val;
        }

        public void SetConvParams(int _ww, int _ww2, double _qfr) {
            this.m_WWidth = _ww;
            this.m_WWidth2 = _ww2;
            this.m_QFreq = _qfr;
        }

        public void GetConvParams(out int _ww, out int _ww2, out double _qfr) {
            _ww = m_WWidth;
            _ww2 = m_WWidth2;
            _qfr = m_QFreq;
        }

        public void SetMaxDistance(double val) {
            m_MaxResolveDist = val;
        }

        /// <summary>
        /// Every index below NFreqs must have a corrector from MakeFreqSetter, with its frequency
        /// set, before this runs.
        /// </summary>
        public void Close() {
            m_freqs = new double[m_NFreqs];
            for (int i=0; i<m_NFreqs; i++) {
                m_freqs[i] = m_Correctors[i].Freq;
            }
        }

        /// <summary>
        /// The returned setter is the stored corrector itself, so values written to it are what
        /// Corrector and Freq later read.
        /// </summary>
        public IRayCorrSetter MakeFreqSetter(int nf, string passfreqname) {
            m_FreqPasses[nf] = passfreqname;
            OParCorrData result = new OParCorrData();
            m_Correctors[nf] = result;
            return result;
        }

        /// <summary>
        /// Either deflector factory replaces any earlier deflector.
        /// </summary>
        public ISphericalRayDeflectorSetter MakeSphericalDeflectorSetter () {
            SphericalRayDeflector result = new SphericalRayDeflector();
            this.Deflector = result;
            return result;
        }

        public IFixedRayDeflectorSetter MakeFixedDeflectorSetter () {
            FixedRayDeflector result = new FixedRayDeflector();
            this.Deflector = result;
            return result;
        }

        /// <summary>
        /// FACTORB is the number of arcseconds in a radian (180·3600/π). Coefficients are
        /// multiplied by it and angles divided, so an angle of 206264.8 becomes 1.0.
        /// </summary>
        public void SetTiltData(double CfX, double CfY, double AnX, double AnY, double Delay, double[] tCorr) {
            double FACTORB = 206264.80624709636;
            this.m_tilt = new RaysTiltData {
                CoeffX = CfX * FACTORB,
                CoeffY = CfY * FACTORB,
                AngleX = AnX / FACTORB,
                AngleY = AnY / FACTORB,
                TDel = Delay,
                TCorr = tCorr
            };
        }

        /// <summary>
        /// Also marks the delays as set, which GetDelayInfo checks.
        /// </summary>
        public void SetDelays(double _abs, double _cf) {
            m_delayAbs = _abs ;
            m_delayCf = _cf;
            this.AbsDelaySet = true;
        }

        /// <summary>
        /// The camera list is created on first use, so Cameras is null until a camera is added.
        /// </summary>
        public void AddCamera(string id, double[] position, double[] parameters) {
            if (Cameras == null) {
                Cameras = new List<CameraData>();
            }
            Cameras.Add(new CameraData {
                Id = id,
                Position = position,
                Parameters = parameters
            });
        }

        /// <summary>
        /// The deflector must be the spherical one, since a fixed deflector makes the cast throw.
        /// The zero phase and marker position come from the shortest-wavelength channel.
        /// </summary>
        public GeomRepr GetGeomParameters() {
            GeomRepr result = ((SphericalRayDeflector)Deflector).GetGeomParameters();
            int index = GetHighFreq();      // look at the highest frequency
            IRayCorrData cd = m_Correctors[index];
            int w = cd.WaveLength;
            // C# % keeps the sign of the dividend, so a negative zero phase is shifted into
            // 0..w-1; -3 with w 100, for example, becomes 97.
            int z = cd.ZPhase % w;
            if (z < 0) z += w;
            result.AddZPh (z);
            double shift = 0;
            // Reads MarkerData[1], so at least two elements are needed; otherwise the shift
            // stays 0.
            if (cd.MarkerData != null && cd.MarkerData.Length > 1) {
                shift = MyMath.Fraction(cd.MarkerData[1], w);
            }
            result.SetMarkerPos (shift);
            return result;
        }

        public void GetNoiseCorrecction(out double _MaxResolveDist, out double[] _NoiseCorrection) {
            _MaxResolveDist = m_MaxResolveDist;
            _NoiseCorrection = m_NoiseCorrection;
        }

        /// <summary>
        /// Clears every corrector, so all slots must be filled.
        /// </summary>
        public void ClearCorrections() {
            foreach (IRayCorrData c in m_Correctors) c.ClearCorrections();
        }
    }
}
