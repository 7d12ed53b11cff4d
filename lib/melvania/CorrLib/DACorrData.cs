/*
 * Holds a gain value and a correction table in public fields and exposes both through read-only
 * IDACorrData properties.
 */
using melvania.lib.Interfaces;

namespace melvania.CorrLib {
    public class DACorrData : IDACorrData {
        public double m_Gain;
        public double [] m_DACorrTable;

        public double GainValue {
            get {
                return m_Gain;
            }
        }

        public double[] DACorrTable {
            get {
                return m_DACorrTable;
            }
        }
    }
}
