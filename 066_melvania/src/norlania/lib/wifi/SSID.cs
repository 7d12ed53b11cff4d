/*
 * Holds one network-matching rule: a name, whether automatic connection may use it, and whether a
 * visible SSID must equal the name or only start with it.
 */
using System.ComponentModel;

namespace norlania.lib.wifi
{
    public class SSID
    {
        private bool m_exact = true;
        private string m_name;
        private bool m_auto;

        [Browsable(true)]
        public string Name { get => m_name; set => m_name = value; }

        [Browsable( true )]
        public bool Auto { get => m_auto; set => m_auto = value; }

        [Browsable( true )]
        public bool Exact { get => m_exact; set => m_exact = value; }
    }
}
