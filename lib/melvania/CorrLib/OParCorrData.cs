/*
 * Stores the correction data of one frequency channel and serves it both as a reader
 * (IRayCorrData) and as a writer (IRayCorrSetter). Most values live in the CorrData created by the
 * constructor. The amplitude and distance tables are kept in their own fields and stay null until
 * set. PushInformation copies the stored values into another setter and finishes with that
 * setter's Close, so one instance can fill another; this class's own Close does nothing.
 */
using melvania.lib.Interfaces;

namespace melvania.CorrLib {
    public class OParCorrData : IRayCorrData, IRayCorrSetter {
        public string       m_fidx;
        public ACorrStruct  m_acorr;
        public DistDistCorrStruct   m_ddcorr;
        public CorrData     m_CorrData;

        public OParCorrData () {
            m_CorrData = new CorrData();
        }

        public string FIdx => m_fidx;

        public virtual double[] LTempLaser => m_CorrData.LTempLaser;

        public virtual double[] LTempReceiver => m_CorrData.LTempReceiver;

        public virtual double[] LTempBoard => m_CorrData.LTempBoard;

        /// <summary>
        /// No LTempRM table is kept: this reader returns null and SetLTempRM discards its input.
        /// </summary>
        public virtual double[] LTempRM => null;

        public virtual ACorrStruct ACorr => m_acorr;

        public virtual DistDistCorrStruct DCorr => m_ddcorr;

        public virtual double Freq => m_CorrData.m_Freq;

        public virtual int WaveLength => m_CorrData.m_L0;

        public virtual int ZPhase => m_CorrData.m_Ph0;

        public virtual bool InvFreq => false;

        public double[] DACorr => m_CorrData.m_DACorr;

        public virtual double[] MarkerData => m_CorrData.m_MarkerData;

        public virtual double[] RMCorrA => m_CorrData.m_RMCorrA;

        public virtual double[] RMCorrTRC => m_CorrData.m_RMCorrTRC;

        public virtual double[] RMCorrTL => m_CorrData.m_RMCorrTL;

        public virtual double OptXTX => m_CorrData.OXTX;

        public virtual double OptXTY => m_CorrData.OXTY;

        public virtual double BackXTX => m_CorrData.BackXTX;

        public virtual double BackXTY => m_CorrData.BackXTY;

        public virtual double MaxXTalk => m_CorrData.MaxXTValue;

        /// <summary>
        /// Sends the frequency index, frequency, zero phase, temperature tables, crosstalk values,
        /// marker data and RM tables in that order. The distance table and the amplitude table
        /// (with step 1) follow only when set, and irs.Close() always comes last.
        /// </summary>
        public void PushInformation(IRayCorrSetter irs) {
            irs.SetFreqIdx(m_fidx);
            irs.SetFreq(m_CorrData.m_Freq);
            irs.SetZPhase(m_CorrData.m_Ph0);
            irs.SetLTempLaser(m_CorrData.LTempLaser);
            irs.SetLTempReceiver(m_CorrData.LTempReceiver);
            irs.SetLTempBoard(m_CorrData.LTempBoard);
            irs.SetOptXT(m_CorrData.OXTX, m_CorrData.OXTY, m_CorrData.BackXTX, m_CorrData.BackXTY);
            irs.SetMarkerData(m_CorrData.m_MarkerData);
            irs.SetRMCorrA(m_CorrData.m_RMCorrA);
            irs.SetRMCorrTRC(m_CorrData.m_RMCorrTRC);
            irs.SetRMCorrTL(m_CorrData.m_RMCorrTL);
            if (m_ddcorr != null) {
                irs.SetDCorr(m_ddcorr.CStart, m_ddcorr.CStep, m_ddcorr.Tbl);
            }
            if (m_acorr != null) {
                irs.SetACorr(1, m_acorr.ACorr);
            }
            irs.Close();
        }

        public void SetFreqIdx(string fidx) {
            this.m_fidx = fidx;
        }

        public void Close() {
        }

        public void SetACorr(int step, int[] val) {
            // Replaces any earlier table; SetACorrVar does the same through the single-argument
            // constructor.
            m_acorr = new ACorrStruct(step, val);
        }

        public void SetACorrVar(int[] val) {
            m_acorr = new ACorrStruct(val);
        }

        public void SetDCorr(int start, int step, int[] val) {
            m_ddcorr = new DistDistCorrStruct(start, step, val);
        }

        public void SetFreq(double val) {
            m_CorrData.SetFreqValue (val);
        }

        public void SetLTempBoard(double[] val) {
            m_CorrData.LTempBoard = val;
        }

        public void SetLTempLaser(double[] val) {
            m_CorrData.LTempLaser = val;
        }

        public void SetLTempRM(double[] val) {
        }

        public void SetLTempReceiver(double[] val) {
            m_CorrData.LTempReceiver = val;
        }

        public void SetMarkerData(double[] val) {
            m_CorrData.m_MarkerData = val;
        }

        public void SetRMCorrA(double[] val) {
            m_CorrData.m_RMCorrA = val;
        }

        public void SetRMCorrTRC(double[] val) {
            m_CorrData.m_RMCorrTRC = val;
        }

        public void SetRMCorrTL(double[] val) {
            m_CorrData.m_RMCorrTL = val;
        }

        public void SetOptXT(double x, double y, double bx, double by) {
            m_CorrData.OXTX = x;
            m_CorrData.OXTY = y;
            m_CorrData.BackXTX = bx;
            m_CorrData.BackXTY = by;
        }

        public void SetZPhase(int val) {
            m_CorrData.m_Ph0 = val;
        }

        /// <summary>
        /// A null input is stored as is. Otherwise the stored value is a copy in which entries 0
        /// and 1 stay unchanged and, from index 2, the second entry of each pair is divided by
        /// 16667, e.g. {a,b,c,d} becomes {a,b,c,d/16667}. The loop reads val[i+1], so from index 2
        /// on the entries come in complete pairs, and the caller's array is left unchanged.
        /// </summary>
        public void SetDACorr(double[] val) {
            m_CorrData.m_DACorr = val;
            if (val != null) {
                m_CorrData.m_DACorr = (double[])val.Clone();
                for (int i = 2; i < val.Length; i+=2) {
                    m_CorrData.m_DACorr[i+1] = val[i+1] / 16667.0;
                }
            }
        }

        public void SetMaxXTalk(double val) {
            m_CorrData.MaxXTValue = val;
        }

        /// <summary>
        /// Drops both tables, so PushInformation skips them afterwards, and clears the rest through
        /// CorrData.
        /// </summary>
        public void ClearCorrections() {
            m_acorr = null;
            m_ddcorr = null;
            m_CorrData.ClearCorrections();
        }
    }
}
