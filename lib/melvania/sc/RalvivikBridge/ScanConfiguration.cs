/*
 * Holds one named scan configuration as two arrays indexed by pass number, frequency states and
 * operating mode settings, plus a settable custom flag. The arrays are kept and returned as the
 * same references.
 */
using System.Xml;

namespace melvania.sc.RalvivikBridge
{
	public class ScanConfiguration : IScanConfiguration, IToXml
	{
		private  melvania.sc.ScanLib.IFState[] m_IFSts;
		private  IOpModeSettings[] m_cs;
        private string m_name;
        private bool m_custom;

        public bool Custom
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

        public ScanConfiguration(melvania.sc.ScanLib.IFState[] _IFSts, IOpModeSettings[] _cs, string _name)
		{
			m_IFSts = _IFSts;
			m_cs = _cs;
            m_name = _name;
        }

        /// <summary>
        /// Writes only an empty Configuration element.
        /// </summary>
        public XmlElement ToXML(XmlDocument doc)
        {
            XmlElement xElt = doc.CreateElement("Configuration");

            return xElt;
        }

		/// <summary>
		/// ip must be a valid pass index, or the array access throws.
		/// </summary>
		public int	GainCode(int ip)
		{
			return m_cs[ip].GainCode;
		}
		public  melvania.sc.ScanLib.IFState[] GetPasses()
		{
			return m_IFSts;
		}
		public  IOpModeSettings[] OpModeSettings()
		{
			return m_cs;
		}
        public string GetName()
        {
            return m_name;
        }
    }
}
