// Stand-in for the NativeWifi (Windows WLAN API wrapper) library used by 042 WiFiManager. Only the
// members the project calls. It stands for one wireless adapter, "wlan0". The networks in its
// range are named in the environment variable WLAN_STANDIN_NETWORKS (comma-separated, none when
// unset); a profile set for a network in range connects, and the adapter then reports it until it
// is disconnected.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace NativeWifi
{
    public static class Wlan
    {
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 0x1,
            IncludeAllManualHiddenProfiles = 0x2
        }

        [Flags]
        public enum WlanProfileFlags
        {
            AllUser = 0
        }

        public enum WlanConnectionMode
        {
            Profile = 0
        }

        public enum Dot11BssType
        {
            Any = 3
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
        }

        public struct WlanProfileInfo
        {
            public string profileName;
        }

        public struct WlanConnectionAttributes
        {
            public string profileName;
        }
    }

    public class WlanClient
    {
        readonly WlanInterface[] m_interfaces = { new WlanInterface("wlan0") };

        public WlanInterface[] Interfaces { get { return m_interfaces; } }

        public class WlanInterface
        {
            readonly Dictionary<string, string> m_profiles = new Dictionary<string, string>();
            string m_connected;

            internal WlanInterface(string name) { InterfaceName = name; }

            public string InterfaceName { get; private set; }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { return m_connected != null && InRange(m_connected) ? Wlan.WlanInterfaceState.Connected : Wlan.WlanInterfaceState.Disconnected; }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    if (InterfaceState != Wlan.WlanInterfaceState.Connected)
                        throw new InvalidOperationException("not connected");
                    return new Wlan.WlanConnectionAttributes { profileName = m_connected };
                }
            }

            /// <summary>
            /// The flags argument is ignored here; the real call passes it on to the Windows WLAN
            /// API.
            /// </summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                var list = new List<Wlan.WlanAvailableNetwork>();
                foreach (string ssid in NetworksInRange())
                {
                    byte[] b = Encoding.ASCII.GetBytes(ssid);
                    var buf = new byte[32];
                    Array.Copy(b, buf, Math.Min(b.Length, 32));
                    list.Add(new Wlan.WlanAvailableNetwork { dot11Ssid = new Wlan.Dot11Ssid { SSID = buf, SSIDLength = (uint)Math.Min(b.Length, 32) } });
                }
                return list.ToArray();
            }

            public Wlan.WlanProfileInfo[] GetProfiles()
            {
                lock (m_profiles)
                {
                    var list = new List<Wlan.WlanProfileInfo>();
                    foreach (string name in m_profiles.Keys)
                        list.Add(new Wlan.WlanProfileInfo { profileName = name });
                    return list.ToArray();
                }
            }

            /// <summary>
            /// The flags and overwrite arguments are ignored, so a profile of the same name is
            /// always replaced. Windows instead refuses to overwrite an existing profile when
            /// overwrite is false.
            /// </summary>
            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                int a = profileXml.IndexOf("<name>"), b = profileXml.IndexOf("</name>");
                string name = profileXml.Substring(a + 6, b - a - 6);
                lock (m_profiles)
                    m_profiles[name] = profileXml;
            }

            /// <summary>
            /// The connection mode, BSS type and timeout are ignored, and the answer comes at once.
            /// The real call waits for Windows to report the connection.
            /// </summary>
            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, int connectTimeout)
            {
                lock (m_profiles)
                    if (!m_profiles.ContainsKey(profile) || !InRange(profile))
                        return false;
                m_connected = profile;
                return true;
            }

            public void Disconnect() { m_connected = null; }

            public void ScanSynchronously(int scanTimeout) { }

            static bool InRange(string ssid)
            {
                return Array.IndexOf(NetworksInRange(), ssid) >= 0;
            }

            static string[] NetworksInRange()
            {
                string v = Environment.GetEnvironmentVariable("WLAN_STANDIN_NETWORKS");
                return string.IsNullOrEmpty(v) ? new string[0] : v.Split(',');
            }
        }
    }
}
