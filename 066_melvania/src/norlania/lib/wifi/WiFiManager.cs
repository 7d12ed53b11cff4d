/*
 * Drives Windows WLAN interfaces through WlanClient to keep one machine on a network that matches
 * a list of SSID rules. Init stores the rules, resets state and starts a below-normal-priority
 * thread. That thread's Loop runs CheckState about every two seconds, unless Disconnect has set
 * the sleep flag. The first pass calls autoConnect, which adopts an interface already on a
 * matching network or connects one that sees a matching Auto SSID; if GetPass is set and no
 * profile exists, it creates a WPA2 profile first. Later passes keep that chosen interface on
 * ConnectedSSID and reconnect it when needed. They map the result to State: CONNECTED, VISIBLE
 * when the ping to Address fails, or UNDEFINED. Three locks divide the work: this guards the
 * connection pass, m_lockFun guards scans and profile reads, and m_lockState guards State and
 * Address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace norlania.lib.wifi
{
    public class WiFiManager
    {
        /// <summary>
        /// Timeout in milliseconds, used as the default by the public Connect and by every
        /// ConnectSynchronously call in autoConnect.
        /// </summary>
        public const int cConnectionTimeout = 20000;

        private WlanClient m_wifi_client;

        /// <summary>
        /// Interfaces keyed by interface name; filled once in the constructor and not refreshed
        /// afterwards.
        /// </summary>
        private Dictionary<string, WlanClient.WlanInterface> m_wlanIfaces;

        /// <summary>
        /// Serializes Stop, scans and profile listing; Monitor is reentrant, so a thread that
        /// already holds it can call getVisibleWifiNative without blocking itself.
        /// </summary>
        private object m_lockFun = new object();
        /// <summary>
        /// Serializes the public isConnectionPossible, which autoConnect calls twice per attempt.
        /// </summary>
        private object m_ConnectionPossible = new object();

        /// <summary>
        /// Rules supplied by Init; read by CheckState, AllFilteredWiFi and IsConnected, so those
        /// need Init to have run first.
        /// </summary>
        private SSID[] m_ssids;

        /// <summary>
        /// Network name the loop keeps the chosen interface on; empty means none, and the current
        /// string object also serves as the lock for ConnectedSSID.
        /// </summary>
        private string m_SelectedSSID = "";

        /// <summary>
        /// Loop keeps running while this is true; Stop clears it and Start sets it.
        /// </summary>
        private bool m_cont = true;
        /// <summary>
        /// When true, autoConnect may pick an interface that is already connected elsewhere; when
        /// false, it picks only interfaces that are not connected.
        /// </summary>
        private bool m_disconnect;

        /// <summary>
        /// Static, so every WiFiManager instance reads and writes the same state.
        /// </summary>
        private static WIFI_STATE m_state = WIFI_STATE.UNDEFINED;
        private bool m_chkDhcp = true; // true -> connect & ping else connect
        /// <summary>
        /// Interface chosen by autoConnect; while it is null, each CheckState pass runs autoConnect
        /// again.
        /// </summary>
        private WlanClient.WlanInterface m_Interface;

        
        /// <summary>
        /// Set by Disconnect so Loop skips CheckState while the disconnect and its settle delay
        /// run.
        /// </summary>
        private bool m_sleep;
        private Thread m_thread;

        /// <summary>
        /// True when a password callback is attached. That lets isConnectionPossible accept SSIDs
        /// that have no stored profile and lets autoConnect create the missing profile.
        /// </summary>
        private bool CP => ( GetPass != null );

        /// <summary>
        /// Given an SSID, returns its passphrase; a null or empty result makes autoConnect give up
        /// on that attempt.
        /// </summary>
        public Func<string, string> GetPass;

        /// <summary>
        /// Optional callback that receives status text such as connection results, state changes
        /// and errors.
        /// </summary>
        public LogWrite Writer;

        /// <summary>
        /// Enumerates the adapters once; Dictionary.Add throws if two interfaces report the same
        /// name.
        /// </summary>
        public WiFiManager()
        {
            m_wifi_client = new WlanClient();
            m_wlanIfaces = new Dictionary<string, WlanClient.WlanInterface>();
            foreach (var i_f in m_wifi_client.Interfaces)
            {
                m_wlanIfaces.Add( i_f.InterfaceName, i_f );
            }
        }

        /// <summary>
        /// Assigns the static Log, so the writer is shared by all instances.
        /// </summary>
        public WiFiManager(TextWriter _log) : this()
        {
            Log = _log;
        }

        /// <summary>
        /// Builds WLAN profile XML for WPA2-PSK with AES and an unprotected passphrase. The SSID
        /// and passphrase are XML-escaped before they go into the text.
        /// </summary>
        private static string CreateProfile(string ssid, string pass)
        {
            var _ssid = System.Security.SecurityElement.Escape(ssid);

            // Each char is cast to byte, which keeps its low 8 bits, and written as uppercase hex
            // right-aligned in two columns; "Lab" becomes "4C6162".
            string _ssidHexUp = "";
            foreach (char c in ssid)
            {
                _ssidHexUp += String.Format("{0,2:X}", (byte)c);
            }

            var _keyMaterial = System.Security.SecurityElement.Escape(pass);

            // Placeholder {0} fills both the profile name and the SSID name, so the profile is
            // named after the SSID. Connect, hasProfile and autoConnect rely on that when they
            // match profileName against an SSID.
            var profileXml = string.Format("<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>{0}</name><SSIDConfig><SSID><hex>{1}</hex><name>{0}</name></SSID></SSIDConfig><connectionType>ESS</connectionType><MSM><security><authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>{2}</keyMaterial></sharedKey><keyIndex>0</keyIndex></security></MSM></WLANProfile>", _ssid, _ssidHexUp, _keyMaterial);
            return profileXml;
        }

        private WlanClient Client => m_wifi_client;

        /// <summary>
        /// Static and guarded by the static m_lockState, so readers on other threads see one
        /// consistent value.
        /// </summary>
        public static WIFI_STATE State
        {
            get 
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter( m_lockState, ref lockTaken);
                    return m_state;
                }
                finally
                {
                    if ( lockTaken ) 
                        Monitor.Exit( m_lockState );
                }
            }
            set
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter( m_lockState, ref lockTaken);
                    m_state = value;
                }
                finally
                {
                    if ( lockTaken ) 
                        Monitor.Exit( m_lockState );
                }
                
            }
        }
        /// <summary>
        /// Static lock that guards State and also the per-instance Address.
        /// </summary>
        private static object m_lockState = new object();

        /// <summary>
        /// The lock object is the current string value itself rather than a dedicated object.
        /// </summary>
        public string ConnectedSSID
        {
            get
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter( m_SelectedSSID, ref lockTaken);
                    return m_SelectedSSID;
                }
                finally
                {
                    if ( lockTaken ) 
                        Monitor.Exit( m_SelectedSSID );
                }
            }
            set
            {
                // Null becomes "", so the field never holds null and Monitor.Enter, which throws
                // on null, always gets an object.
                if ( value == null ) value = "";

                var lockTaken = false;
                // The old value is captured first, so Exit releases the same object Enter acquired
                // even though the field changes inside the lock.
                var lockedSSID = m_SelectedSSID;
                try
                {
                    Monitor.Enter( lockedSSID, ref lockTaken);
                    m_SelectedSSID = value;
                }
                finally
                {
                    if ( lockTaken ) 
                        Monitor.Exit( lockedSSID );
                }
            }
        }

        /// <summary>
        /// Static diagnostic sink; the default TextWriter.Null discards everything.
        /// </summary>
        public static TextWriter Log = TextWriter.Null;


        /// <summary>
        /// Body of m_thread. m_cont is rechecked after each pause of two seconds, so Stop takes
        /// effect within one cycle plus the time of a running CheckState. The runtime rethrows
        /// ThreadAbortException at the end of its catch block, so an Abort still ends the thread.
        /// </summary>
        private void Loop()
        {
            while ( m_cont )
            {
                try
                {
                    if ( !m_sleep )
                    {
                        CheckState();
                    }

                    Thread.Sleep( 2000 );
                }
                catch ( ThreadAbortException )
                {
                    // silent exit
                }
            }
        }

        /// <summary>
        /// One pass of the connection check, run under the this lock. It finds or keeps a
        /// connection, sets State from the outcome and reports any change through Writer.
        /// </summary>
        private void CheckState()
        {
            try
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter( this, ref lockTaken );
                    // Snapshot of the old state, compared at the end to decide whether to report a
                    // change.
                    WIFI_STATE state = State;
                    var b_stat = false;

                    if ( m_Interface == null )
                    {
                        string _ssid;
                        // autoConnect writes m_Interface directly through its out parameter; on
                        // failure it is cleared, so the next pass searches again.
                        var ok = autoConnect( m_ssids, out m_Interface, out _ssid );
                        if ( ok )
                        {
                            Log.WriteLine( "by autoConnect" );
                            if ( Writer != null ) Writer( string.Format( "WiFi AutoConnected to {0}\r\n", _ssid ) );
                        }
                        else
                        {
                            Log.WriteLine( "autoConnect failed" );
                            m_Interface = null;
                        }

                        // Stored even when the attempt fails; a null name is stored as "".
                        ConnectedSSID = _ssid;
                    }
                    else
                    {
                        // A known interface still on the same profile counts as up. Otherwise the
                        // code reconnects only when a stored profile with that name exists.
                        if ( isConnected( m_Interface, ConnectedSSID ) )
                        {
                            b_stat = true;
                        }
                        else if ( isConnectionPossible( m_Interface, ConnectedSSID ) )
                        {
                            // profileName is preset to the SSID, so Connect skips its own profile
                            // search; isConnectionPossible has just confirmed a profile with this
                            // name exists.
                            var profileName = ConnectedSSID;
                            if ( Connect( m_Interface, ConnectedSSID, ref profileName, timeout: 10000 ) )
                            {
                                Log.WriteLine( "by Connect" );
                                if ( Writer != null ) Writer( string.Format( "WiFi Connected to {0}\r\n", ConnectedSSID ) );
                                b_stat = (true);
                            }
                            else
                            {
                                Log.WriteLine( "Connect failed" );
                            }

                        }
                    }

                    // A failed check resets State to UNDEFINED, even when the adapter is still
                    // associated with some other network.
                    if ( !b_stat )
                    {
                        State = WIFI_STATE.UNDEFINED;
                    }
                    else
                    {
                        // With the ping check on, a ping failure leaves State at VISIBLE. When
                        // Address is null, DhcpReady returns true and State becomes CONNECTED.
                        if ( m_chkDhcp )
                        {
                            if ( DhcpReady() )
                            {
                                State = WIFI_STATE.CONNECTED;
                            }
                            else
                            {
                                State = WIFI_STATE.VISIBLE;
                            }
                        }
                        else
                        {
                            State = WIFI_STATE.CONNECTED;
                        }
                    }

                    if ( state != State && Writer != null )
                        Writer( string.Format( "WiFi state changed from {0} to {1} \r\n", state, State ) );
                }
                finally
                {
                    if ( lockTaken ) Monitor.Exit( this );
                }
            }
            catch ( Exception ex )
            {
                if ( Writer != null ) Writer( string.Format( "CheckState error: {0}", ex.Message ) );
            }
        }

        /// <summary>
        /// Rejects a null or empty rule list, stops the running loop, clears the chosen interface,
        /// ConnectedSSID and State, then starts a new loop. It holds the this lock, so it cannot
        /// interleave with a CheckState pass.
        /// </summary>
        public void Init(SSID[] ssids, bool chk_dhcp, bool _disconnect)
        {
            var lockTaken = false;
            try
            {

                Monitor.Enter( this, ref lockTaken );

                if (ssids == null || ssids.Length == 0)
                    throw new Exception("Empty ssid-s array");

                m_disconnect = _disconnect;

                Stop();

                m_chkDhcp = chk_dhcp;
                // Clearing the interface makes the first pass of the new loop run autoConnect with
                // the new rules.
                m_Interface = null;

                ConnectedSSID = "";
                State = WIFI_STATE.UNDEFINED;
                if ( Writer != null ) Writer( string.Format( "Init: WiFi state set to {0}\r\n", State ) );

                m_ssids = ssids;

                Start();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Clears m_cont and waits up to 2 s for the loop thread to end. After a clean join,
        /// m_thread stays set but dead, and Start checks IsAlive, so a restart still works.
        /// Exceptions end the method silently.
        /// </summary>
        public void Stop()
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(m_lockFun, ref lockTaken);
                try
                {
                    m_cont = false;

                    if ( m_thread != null )
                    {
                        var joinend = m_thread.Join( 2000 );
                        if ( !joinend ) // Сильный терроризм - скорее всего это лишне, т.к. поток заканчивает работу сам
                        {
                            if ( m_thread.IsAlive )
                            {
                                m_thread.Abort();
                                m_thread = null;
                            }
                        }
                    }
                }
                catch ( Exception )
                {
                    return;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_lockFun);
            }
        }

        /// <summary>
        /// Does nothing while a loop thread is alive, so repeated calls never start a second loop.
        /// </summary>
        private void Start()
        {
            if (m_thread != null && m_thread.IsAlive)
            {
                return;
            }

            m_cont = true;

            m_thread = new Thread( Loop );
            m_thread.Priority = ThreadPriority.BelowNormal;
            m_thread.Start();
        }

        /// <summary>
        /// Count is fixed at construction because the dictionary is never refilled.
        /// </summary>
        public int NInterfaces
        {
            get
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    return m_wlanIfaces.Keys.Count;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Returns the dictionary's live key collection; the lock covers only fetching it, not the
        /// caller's enumeration.
        /// </summary>
        public ICollection Interfaces
        {
            get
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    return m_wlanIfaces.Keys;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown interface name.
        /// </summary>
        private WlanClient.WlanInterface getInterface(string iName)
        {
            return m_wlanIfaces[iName];
        }

        private bool isConnected(string iName)
        {
            var wl_interf = m_wlanIfaces[iName];
            return wl_interf.InterfaceState == Wlan.WlanInterfaceState.Connected;
        }

        /// <summary>
        /// Returns the connection's profile name, which matches the SSID only when the profile is
        /// named after it, as CreateProfile does.
        /// </summary>
        public string getConnectedSSID(string iName)
        {
            var wl_interf = m_wlanIfaces[iName];

            if ( wl_interf.InterfaceState != Wlan.WlanInterfaceState.Connected )
                return string.Empty;
            
            return wl_interf.CurrentConnection.profileName;
        }

        /// <summary>
        /// Runs "netsh wlan show interfaces" and returns the State value from the block whose Name
        /// line equals i. It returns "not found" when no such value appears or anything throws.
        /// </summary>
        private string netshState(string i)
        {

            try
            {
                var p = new Process();
                p.StartInfo.FileName = "netsh.exe";
                p.StartInfo.Arguments = "wlan show interfaces";

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                //* Read the output (or the error)
                p.WaitForExit();
                var output = p.StandardOutput.ReadToEnd();

                var values = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                string proc_name = null;
                const string sSeek = "    Name                   : ";
                var sSeekN = sSeek.Length;

                foreach (var str in values)
                {
                    if (str.StartsWith(sSeek))
                    {
                        proc_name = str.Substring(sSeekN);
                    }
                    // After a Name line matches, the following lines are treated as that
                    // interface's fields until the next Name line replaces proc_name.
                    if (proc_name != null && i == proc_name)
                    {
                        var words = str.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // Splitting on colons and spaces must give exactly two tokens, so "
                        // State   : connected" yields "connected", while a multi-word value is
                        // skipped.
                        if (words.Length == 2 && words[0] == "State")
                        {
                            return words[1];
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return "not found";
        }

        /// <summary>
        /// Public entry point; returns one list of visible SSIDs for each interface.
        /// </summary>
        public Dictionary<string, List<string>> getVisibleWifi()
        {
            return getVisibleWifiNative();
        }

        /// <summary>
        /// Holds m_lockFun. On an exception it returns whatever it had gathered, so interfaces
        /// after the failing one may be missing.
        /// </summary>
        private Dictionary<string, List<string>> getVisibleWifiNative()
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(m_lockFun, ref lockTaken);

                System.Collections.Generic.Dictionary<string, List<string>> ret = new Dictionary<string, List<string>>();

                try
                {
                    foreach (var inter in m_wlanIfaces.Values)
                    {
                        var dev = inter.InterfaceName;
                        ret.Add(dev, new List<string>());
                        // The flags also include ad hoc and manually added hidden-network profiles
                        // in the list.
                        foreach (Wlan.WlanAvailableNetwork n in inter.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles | Wlan.WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles))
                        {
                            var foo = n.dot11Ssid.SSID;

                            // Each SSID byte becomes one char, then the string is cut to
                            // SSIDLength because the SSID buffer has a fixed size. A 4-byte "home"
                            // in a zero-padded buffer becomes "home".
                            var s = new String(foo.Select(x => (char)x).ToArray());
                            s = s.Substring(0, (int)(n.dot11Ssid.SSIDLength));

                            // Several entries can carry the same SSID, for example one per
                            // profile, so duplicates are dropped.
                            if (!ret[dev].Contains(s))
                                ret[dev].Add(s);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }

                return ret;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_lockFun);
            }
        }

        /// <summary>
        /// Same list for a single interface, but exceptions from the native call reach the caller.
        /// </summary>
        private List<string> getVisibleWifiNative(WlanClient.WlanInterface wlan)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(m_lockFun, ref lockTaken);

                var ret = new List<string>();

                foreach (Wlan.WlanAvailableNetwork n in wlan.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles | Wlan.WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles))
                {
                    var foo = n.dot11Ssid.SSID;
                    var s = new String(foo.Select(x => (char)x).ToArray());
                    s = s.Substring(0, (int)(n.dot11Ssid.SSIDLength));

                    if (!ret.Contains(s))
                        ret.Add(s);
                }

                return ret;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_lockFun);
            }
        }

        /// <summary>
        /// Returns true only when the interface holds a profile whose name equals ssID exactly; it
        /// returns false when there are no profiles.
        /// </summary>
        private bool isConnectionPossible(WlanClient.WlanInterface wlan, string ssID)
        {
            var networks = getVisibleWifiNative(wlan);

            var prs = wlan.GetProfiles();

            if (prs == null)
                return false;

            foreach (var s in prs)
            {
                if (s.profileName == ssID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of stored profile names against the SSID.
        /// </summary>
        public bool hasProfile( WlanClient.WlanInterface wlan, string ssid)
        {
            var prs = wlan.GetProfiles();
            foreach (var s in prs)
            {
                if (s.profileName == ssid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests every visible SSID against every rule and returns the last visible SSID that
        /// matched, because the break leaves only the inner loop. With visible "Lab1" and "Lab2"
        /// and a prefix rule "Lab", the result is "Lab2". With auto set, only rules marked Auto
        /// count.
        /// </summary>
        public string isConnectionPossible(string iName, SSID[] ssIDs, bool auto = false)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(m_ConnectionPossible, ref lockTaken);
                string ssid_found = null;

                var w_interf = m_wlanIfaces[iName];
                var vSSIDs = getVisibleWifiNative(w_interf);

                foreach (var s in vSSIDs)
                {
                    Log.WriteLine( "\t\tvi=" + s );

                    foreach ( var p in ssIDs )
                    {
                        if (auto && !p.Auto)
                            continue;

                        // Exact rules need equality; other rules use culture-sensitive StartsWith,
                        // so "Lab" matches "Lab-5G".
                        if ((p.Exact && s == p.Name) || // find full in WiFi SSID-s
                            ( !p.Exact && s.StartsWith(p.Name) ))
                        {
                            ssid_found = s;
                            break;
                        }
                    }
                }

                Log.WriteLine( ssid_found == null ? "ssid == null" : ssid_found );

                // With a password callback, the profile can be created later, so a match is
                // enough. Otherwise the SSID must already have a stored profile.
                if ( ssid_found == null || CP )
                    return ssid_found;

                return hasProfile( w_interf, ssid_found ) ? ssid_found : null;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_ConnectionPossible);
            }
        }

        /// <summary>
        /// Lists stored profile names under m_lockFun; throws on an unknown interface name.
        /// </summary>
        public List<String> getProfiles( string iName )
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(m_lockFun, ref lockTaken);
                var ret = new List<string>();

                var wl_interf = m_wlanIfaces[iName];

                var prs = wl_interf.GetProfiles();
                foreach (var p in prs)
                {
                    ret.Add(p.profileName);
                }
                return ret;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_lockFun);
            }
        }

        /// <summary>
        /// When _profName comes in null, it searches for a profile named ssID. The connect call
        /// always passes ssID as the profile name; _profName only decides whether the call is
        /// attempted.
        /// </summary>
        private bool Connect( WlanClient.WlanInterface wlan, string ssID, ref string _profName, int timeout = 10000 )
        {
            if ( ssID == null )
            {
                _profName = null;
                return false;
            }

            if (_profName == null)
            {
                var prs = wlan.GetProfiles();
                foreach (var p in prs)
                {
                    if (p.profileName == ssID)
                    {
                        _profName = p.profileName;
                        break;
                    }
                }
            }

            if ( string.IsNullOrEmpty( _profName ) )
                return false;

            var r = wlan.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssID, timeout);

            return r;
        }

        /// <summary>
        /// Matches visible SSIDs against all rules, ignoring Auto, and keeps the last match. It
        /// connects only when a profile with that name already exists; it never creates a profile.
        /// </summary>
        public bool Connect(string iName, SSID[] ssIDs, int timeout = cConnectionTimeout )
        {
            string tryes = null;

            var w_interf = m_wlanIfaces[iName];

            foreach (var n in getVisibleWifiNative(w_interf))
            {
                foreach ( var p in ssIDs )
                {
                    if ((p.Exact && n == p.Name) || // find full in WiFi SSID-s
                        ( !p.Exact && n.StartsWith(p.Name) ))
                    {
                        tryes = n;
                        break;
                    }
                }
            }

            if (tryes == null)
                return false;

            var prs = w_interf.GetProfiles();
            foreach (var p in prs)
            {
                if (p.profileName == tryes)
                {
                    return w_interf.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, tryes, timeout);
                }
            }
            return false;
        }

        /// <summary>
        /// Any exception while reading the interface or its current connection yields false instead
        /// of failing the pass.
        /// </summary>
        private bool isConnected(WlanClient.WlanInterface i, string ssid )
        {
            try
            {
                return i != null &&
                       i.InterfaceState == Wlan.WlanInterfaceState.Connected &&
                       i.CurrentConnection.profileName == ssid;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Collects at most one match per interface and drops names already collected. It needs
        /// Init to have set m_ssids.
        /// </summary>
        public List<string> AllFilteredWiFi()
        {
            var ret = new List<string>();
            foreach (var intrfc in m_wlanIfaces.Values)
            {
                var q = this.isConnectionPossible(intrfc.InterfaceName, m_ssids);
                if (q != null && !ret.Contains(q))
                    ret.Add(q);
            }

            return ret;
        }

        /// <summary>
        /// Builds one CRLF-separated line per interface, e.g. "Wi-Fi: Status= Connected SSID=Lab".
        /// The SSID is added only when reading the current connection succeeds.
        /// </summary>
        public string ConnectionInfo()
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                var ret = "";
                foreach (var i in m_wlanIfaces.Values)
                {
                    if (ret != "") ret += "\r\n";
                    ret += i.InterfaceName;
                    var st = i.InterfaceState;
                    ret += ": Status= " + st;
                    if (st == Wlan.WlanInterfaceState.Connected)
                    {
                        var s = "?";
                        try
                        {
                            s = i.CurrentConnection.profileName;
                            ret += " SSID=" + s;
                        }
                        catch (Exception) { }
                    }
                }

                return ret;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Returns the first interface, in dictionary order, that is connected to a profile
        /// matching any rule, with that profile name; otherwise null and a null interface.
        /// </summary>
        public string IsConnected(out WlanClient.WlanInterface _iFace)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                foreach (var i in m_wlanIfaces.Values)
                {
                    string _ssid;
                    if ( isConnectedTo( i, m_ssids, out _ssid ) )
                    {
                        _iFace = i;
                        return _ssid;
                    }
                }
                _iFace = null;
                return null;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Makes one auto-connect attempt. It adopts an interface already on a matching network, or
        /// else picks one that sees an Auto-rule SSID, creates its profile if needed and connects.
        /// It returns false on any failure or exception.
        /// </summary>
        private bool autoConnect( SSID[] ssIDs, out WlanClient.WlanInterface _iFace, out String _ssid )
        {
            _iFace = null;
            _ssid = null;

            try
            {
                // One-second pause before each attempt; it runs inside CheckState's lock, so the
                // lock is held for that second too.
                System.Threading.Thread.Sleep( 1000 );

                var canConnect = new System.Collections.Generic.List<WlanClient.WlanInterface>();

                foreach (var i in m_wlanIfaces.Values)
                {
                    // An interface already on a matching network is adopted without reconnecting.
                    if ( isConnectedTo( i, ssIDs, out _ssid ) )
                    {
                        _iFace = i;
                        return true;
                    }

                    // Candidates are interfaces that see an SSID matching an Auto rule.
                    if ( isConnectionPossible( i.InterfaceName, ssIDs, true ) != null )
                        canConnect.Add(i);
                }

                if ( canConnect.Count == 0 )
                {
                    // не нашли ни одного подходящего WiFi.
                    ScanSynchronously(10000);
                    Log.WriteLine("canConnect.Count == 0");
                    return false;
                }

                // cначала найдем dongle с не underr connect
                foreach ( var i in canConnect )
                    if ( m_disconnect || i.InterfaceState != Wlan.WlanInterfaceState.Connected )
                {
                    _iFace = i;
                    break;
                }

                // Reached when every candidate is busy on another network and m_disconnect is
                // false.
                if ( _iFace == null )
                    return false;

                // Reevaluated for the chosen interface, since it may match a different SSID than
                // the one that made it a candidate.
                var ssid_t = isConnectionPossible( _iFace.InterfaceName, ssIDs, true );

                if ( ssid_t == null )
                {
                    Log.WriteLine("!isConnectionPossible");
                    return false;
                }

                

                // A profile is created only when it is missing and a callback exists. SetProfile
                // for all users with overwrite on, named after the SSID so the connect call below
                // can find it.
                if (!hasProfile(_iFace, ssid_t) && CP)
                {
                    var _pass = GetPass(ssid_t);
                    if (string.IsNullOrEmpty(_pass))
                        return false;

                    var profileXml = CreateProfile(ssid_t, _pass);
                    _iFace.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true);
                }

                _ssid = ssid_t;

                // Connects by profile name, which equals the SSID, with the 20 s timeout.
                return _iFace.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid_t, cConnectionTimeout);
            }
            catch ( Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the current profile name, not the broadcast SSID, against each rule, using the
        /// same exact-or-prefix test.
        /// </summary>
        private bool isConnectedTo(WlanClient.WlanInterface iFace, SSID[] ssIDs)
        {
            if (iFace.InterfaceState != Wlan.WlanInterfaceState.Connected) return false;

            foreach ( var s in ssIDs )
            {
                var cur_ssid = iFace.CurrentConnection.profileName;
                if ( ( s.Exact && cur_ssid == s.Name ) ||
                     ( !s.Exact && cur_ssid.StartsWith( s.Name ) ) )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether the chosen interface is still on ConnectedSSID; unlike connectedTo, it
        /// takes no lock.
        /// </summary>
        public bool isConnectedTo()
        {
            if ( m_Interface == null ) return false;
            if (m_Interface.InterfaceState != Wlan.WlanInterfaceState.Connected) return false;
            var cur_ssid = m_Interface.CurrentConnection.profileName;
            return cur_ssid == ConnectedSSID;
        }

        /// <summary>
        /// Returns ConnectedSSID only when the chosen interface is connected under that profile
        /// name, else "".
        /// </summary>
        public string connectedTo()
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_Interface != null &&
                    m_Interface.InterfaceState == Wlan.WlanInterfaceState.Connected &&
                    m_Interface.CurrentConnection.profileName == ConnectedSSID)
                    return ConnectedSSID;
                return "";
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same exact-or-prefix test as the two-argument overload; on success it also returns the
        /// matching profile name.
        /// </summary>
        private bool isConnectedTo(WlanClient.WlanInterface iFace, SSID[] ssIDs, out string _ssid)
        {
            _ssid = null;
            if (iFace == null)
                return false;
            if (iFace.InterfaceState != Wlan.WlanInterfaceState.Connected)
                return false;
            foreach ( var s in ssIDs )
            {
                var cur_ssid = iFace.CurrentConnection.profileName;
                if ( ( s.Exact && cur_ssid == s.Name ) ||
                     ( !s.Exact && cur_ssid.StartsWith( s.Name ) ) )
                {
                    _ssid = cur_ssid;
                    return true;
                }
            }

            _ssid = null;
            return false;
        }

        /// <summary>
        /// Returns the name of the first interface connected to a matching profile, or null.
        /// </summary>
        private string ConnectedInterface(SSID[] ssIDs)
        {
            foreach (var i in m_wlanIfaces.Values)
            {
                if (isConnectedTo(i, ssIDs))
                {
                    return i.InterfaceName;
                }
            }

            return null;
        }

        /// <summary>
        /// Pauses new CheckState passes and disconnects the chosen interface. On success it sets
        /// UNDEFINED and waits 3 s before resuming. m_Interface is kept, so a later pass reconnects
        /// to ConnectedSSID if its profile still exists. Returns false when no interface has been
        /// chosen yet.
        /// </summary>
        public bool Disconnect()
        {
            if (m_Interface == null)
                return false;
            m_sleep = true;
            try
            {
                if ( Disconnect( m_Interface.InterfaceName ) )
                {
                    if ( Writer != null ) Writer( string.Format( "Disconnect: WiFi state changed from {0} to {1}", State, WIFI_STATE.UNDEFINED ) );
                    State = WIFI_STATE.UNDEFINED;
                    Thread.Sleep( 3000 );
                    return true;
                }
            }
            finally
            {
                m_sleep = false;
            }
            return false;
        }

        private bool Disconnect(string iName)
        {
            // Double quotes are removed from the interface name so it stays inside the quoted
            // netsh argument.
            var CmdStr = string.Format("wlan disconnect interface=\"{0}\"", ( iName ?? "" ).Replace( "\"", "" ));
            var p = new Process();
            p.StartInfo.FileName = "netsh.exe";
            p.StartInfo.Arguments = CmdStr;

            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            //* Read the output (or the error)
            p.WaitForExit();
            var output = p.StandardOutput.ReadToEnd();

            // Success means the netsh output contains the word "success".
            return output.IndexOf("success") >= 0;
        }

        /// <summary>
        /// Host pinged by DhcpReady; null turns the ping check off.
        /// </summary>
        public System.Net.IPAddress Address
        {
            get
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter( m_lockState, ref lockTaken );
                    return m_address;
                }
                finally
                {
                    if ( lockTaken ) Monitor.Exit( m_lockState );
                }
            }
            set
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter( m_lockState, ref lockTaken );
                    m_address = value;
                }
                finally
                {
                    if ( lockTaken ) Monitor.Exit( m_lockState );
                }
            }
        }

        private System.Net.IPAddress m_address;
        /// <summary>
        /// Last ping result, so Writer hears only about changes; it starts true, so the first
        /// failed ping is reported.
        /// </summary>
        private bool m_prev_sta = true;

        /// <summary>
        /// Pings Address with Ping's default timeout and returns whether it answered. It returns
        /// true when no address is set and false on an exception. The field is read without
        /// m_lockState.
        /// </summary>
        public bool DhcpReady()
        {
            if ( m_address == null )
                return true;

            try
            {
                var network = new Ping();
                var ReplyMessage = network.Send(m_address);

                var sta = (ReplyMessage.Status == IPStatus.Success);
                if ( m_prev_sta != sta )
                {
                    Writer( "Ping: " + sta.ToString() );
                    m_prev_sta = sta;
                }

                return sta;
            }
            catch ( Exception e )
            {
                if ( Writer != null ) Writer( "Ping error: " + e.Message );
                return false;
            }
        }

        /// <summary>
        /// Scans each interface in turn, each with its own timeout, so the total wait can be the
        /// timeout multiplied by the number of interfaces. Holding m_lockFun makes network-list
        /// queries on other threads wait until all scans finish.
        /// </summary>
        public void ScanSynchronously( int connectTimeout)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(m_lockFun, ref lockTaken);
                foreach (WlanClient.WlanInterface i in m_wlanIfaces.Values)
                {
                    i.ScanSynchronously( connectTimeout );
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_lockFun);
            }
        }
    }
}
