/*
 * One matching rule for WiFiManager: Name must equal a network name when Exact is set (the
 * default), otherwise be its prefix; autoConnect only uses rules with Auto set.
 */
using System.ComponentModel;

namespace norlania.lib.wifi
{
    public class SSID
    {
        private string m_name;
        private bool m_auto;

        [Browsable(true)]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        
        [Browsable(true)]
        public bool Auto
        {
            get { return m_auto; }
            set { m_auto = value; }
        }

		private bool m_exact = true;
        [Browsable(true)]
		public bool Exact
		{
			get { return m_exact; }
			set { m_exact = value; }
		}
    
    }
}
