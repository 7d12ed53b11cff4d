/*
 * Keeps a Wi-Fi link up on one of the machine's wireless interfaces through the NativeWifi
 * wrapper, using netsh for disconnects outside Unix. Init stores the SSID rules and starts a
 * background thread whose Loop runs CheckState every two seconds. CheckState first picks and
 * connects an interface through autoConnect, which can build a WPA2 profile from the GetPass
 * callback. After that it checks that the chosen interface stays on ConnectedSSID, reconnects
 * through the stored profile, and can ping Address before reporting CONNECTED. State is static and
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using NativeWifi;
using System.Threading;
using System.Net;
using System.Collections;
using System.Linq;
using System.Diagnostics;
using System.Net.Sockets;
using System.IO;
using System.Security;

namespace norlania.lib.wifi
{
	public class WiFiManager
	{
		/// <summary>
		/// Milliseconds given to ConnectSynchronously in autoConnect, and the default for the
		/// public Connect.
		/// </summary>
		public const int cConnectionTimeout = 20000;

		/// <summary>
		/// Serializes network listing, profile reads, scans and Stop.
		/// </summary>
		object m_lockFun = new object();
		object m_ConnectionPossible = new object();


#region Constructors
		/// <summary>
		/// Reads the interface list only once, so interfaces added later are not seen; two
		/// interfaces with the same name would make Dictionary.Add throw.
		/// </summary>
		public WiFiManager()
		{
			m_wifi_client = new WlanClient();
			m_wlanIfaces = new Dictionary<string, WlanClient.WlanInterface>();
			foreach( WlanClient.WlanInterface wlanIface in m_wifi_client.Interfaces )
			{
				m_wlanIfaces.Add( wlanIface.InterfaceName, wlanIface );
			}
		}

		public WiFiManager(TextWriter _log):this()
		{
			Log = _log;
		}

#endregion


#region methods

		/// <summary>
		/// Builds a WPA2PSK/AES profile whose profile name and SSID name are both the SSID, so
		/// later lookups by profile name find it by SSID; the SSID and passphrase are XML-escaped.
		/// </summary>
		static string CreateProfile( string ssid, string pass )
		{
			string _ssid = SecurityElement.Escape( ssid );
			string hex = "";
			foreach( char c in ssid )
				hex += String.Format( "{0,2:X}", (byte)c );

			string _password = SecurityElement.Escape( pass );
			string xml = String.Format( "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>{0}</name><SSIDConfig><SSID><hex>{1}</hex><name>{0}</name></SSID></SSIDConfig><connectionType>ESS</connectionType><MSM><security><authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>{2}</keyMaterial></sharedKey><keyIndex>0</keyIndex></security></MSM></WLANProfile>", _ssid, hex, _password );
			return xml;
		}


		WlanClient Client
		{
			get { return m_wifi_client; }
		}



		/// <summary>
		/// Static, so all instances read and write the same state; m_lockState guards it and
		/// Address.
		/// </summary>
		static WIFI_STATE m_state = WIFI_STATE.UNDEFINED;
		static object m_lockState = new object();

		public static WIFI_STATE State
        {
            get { lock( m_lockState ) { return m_state; } }
            set { lock( m_lockState ) { m_state = value; } }
        }

		string m_SelectedSSID = "";
		/// <summary>
		/// Null is stored as the empty string, so later comparisons with profile names never see
		/// null.
		/// </summary>
		public string ConnectedSSID
        {
            get { lock( m_SelectedSSID ) { return m_SelectedSSID; } }
            set
            {
				if( value == null )
					value = "";
				lock( m_SelectedSSID ) { m_SelectedSSID = value; }
            }
        }

		bool m_cont = true;
		System.Threading.Thread m_thread;

		/// <summary>
		/// Runs until Stop clears m_cont; while Disconnect has set m_sleep the check is skipped,
		/// but the two-second sleep still runs.
		/// </summary>
		void Loop()
        {
			while( m_cont )
			{
				try
				{
					if( !m_sleep )
						CheckState();
					System.Threading.Thread.Sleep( 2000 );
				}
				catch( System.Threading.ThreadAbortException )
				{
				}
			}
		}


		/// <summary>
		/// One pass of the connection state machine under lock(this). A successful autoConnect
		/// still leaves State UNDEFINED for this pass, because connected stays false; the next pass
		/// finds the interface on ConnectedSSID and sets CONNECTED.
		/// </summary>
		void CheckState()
		{
			WIFI_STATE w_state;

			try
			{
				lock( this )
				{
					w_state = State;
					bool connected = false;
					string ssid;

					if( m_Interface == null )
					{
						// autoConnect writes m_Interface directly; on failure it is null again, so
						// the next pass retries.
						bool bautoConnect = autoConnect( m_ssids, out m_Interface, out ssid );
						if( bautoConnect )
						{
							Log.WriteLine( "by autoConnect" );
							if( Writer != null )
								Writer( String.Format( "WiFi AutoConnected to {0}\r\n", ssid ) );
						}
						else
							Log.WriteLine( "autoConnect failed" );
						ConnectedSSID = ssid;
					}
					else if( isConnected( m_Interface, ConnectedSSID ) )
					{
						connected = true;
					}
					else if( isConnectionPossible( m_Interface, ConnectedSSID ) )
					{
						// Passing ConnectedSSID as the profile name makes Connect skip its own
						// profile search.
						string ssid_ = ConnectedSSID;
						if( Connect( m_Interface, ConnectedSSID, ref ssid_, 10000 ) )
						{
							Log.WriteLine( "by Connect" );
							if( Writer != null )
								Writer( String.Format( "WiFi Connected to {0}\r\n", ConnectedSSID ) );
							connected = true;
						}
						else
							Log.WriteLine( "Connect failed" );
					}
					// Example: connected with m_chkDhcp true and no ping reply gives VISIBLE; with
					// m_chkDhcp false no ping is sent.
					if( !connected )
						State = WIFI_STATE.UNDEFINED;
					else if( m_chkDhcp )
					{
						if( DhcpReady() )
							State = WIFI_STATE.CONNECTED;
						else
							State = WIFI_STATE.VISIBLE;
					}
					else
						State = WIFI_STATE.CONNECTED;

					// Compared with the state read at the start of the pass, so Writer hears only
					// real transitions.
					if( w_state != State )
						if( Writer != null )
							Writer( String.Format( @"WiFi state changed from {0} to {1} {2}", w_state, State, "\r\n" ) );
				}
			}
			catch( Exception ex )
			{
				// An error from the WLAN API ends the pass without changing State; the next tick
				// tries again.
				if( Writer != null )
					Writer( String.Format( @"CheckState error: {0}", ex.Message ) );
			}
		}

		/// <summary>
		/// Throws on a null or empty rule list before any state changes. The loop is stopped before
		/// m_Interface and ConnectedSSID are reset, so the next autoConnect starts fresh with the
		/// new rules.
		/// </summary>
		public void Init( SSID[] ssids, bool chk_dhcp, bool _disconnect )
		{
			lock( this )
			{
				if( ssids == null || ssids.Length == 0 )
					throw new Exception( "Empty ssid-s array" );
				m_disconnect = _disconnect;
				Stop();
				m_chkDhcp = chk_dhcp;

				m_Interface = null;
				ConnectedSSID = "";
                State = WIFI_STATE.UNDEFINED;
				if( Writer != null )
                    Writer( String.Format( "Init: WiFi state set to {0}\r\n", State ) );

				m_ssids = ssids;
				Start();
			}
		}

		/// <summary>
		/// Waits up to two seconds for Loop to finish; a thread still alive after that is aborted
		/// and dropped.
		/// </summary>
		public void Stop()
		{
			bool r;
			lock( m_lockFun )
			{
				try
				{
					m_cont = false;
					if( m_thread != null )
					{
						r = m_thread.Join( 2000 );
						if( !r && m_thread.IsAlive )
						{
							m_thread.Abort();
							m_thread = null;
						}
					}
				}
				catch( Exception )
				{
					return;
				}
			}
		}

		/// <summary>
		/// If the old thread is still alive, it keeps running with m_cont set back to true, and no
		/// new thread is started.
		/// </summary>
		void Start()
		{
			if( m_thread != null && m_thread.IsAlive )
				return;
			m_cont = true;
			m_thread = new System.Threading.Thread( Loop );
			m_thread.Priority = ThreadPriority.BelowNormal;
			m_thread.Start();
		}


		public int NInterfaces
		{
			get
			{
				int r;
				lock( this )
				{
					r= m_wlanIfaces.Keys.Count;
				}
				return r;
			}
		}

		public ICollection Interfaces
		{
			get
			{
				ICollection r;
				lock( this )
				{
					r = m_wlanIfaces.Keys;
				}
				return r;
			}
		}

		static public TextWriter Log = TextWriter.Null;

		WlanClient.WlanInterface getInterface( string iName )
		{
			return m_wlanIfaces[iName];
		}

		bool isConnected( string iName )
		{
			WlanClient.WlanInterface iface = m_wlanIfaces[iName];
			return iface.InterfaceState == Wlan.WlanInterfaceState.Connected;
		}

		public string getConnectedSSID( string iName )
		{
			WlanClient.WlanInterface iface = m_wlanIfaces[iName];
			if( iface.InterfaceState != Wlan.WlanInterfaceState.Connected )
				return String.Empty;

			return iface.CurrentConnection.profileName;
		}

		/// <summary>
		/// Reads the netsh block for interface i: a Name line starts the block, and a later line
		/// that splits into exactly "State" and one word gives the result. No match or any error
		/// yields "not found".
		/// </summary>
		string netshState( string i )
		{
			try
			{
				Process p = new Process()
				{
					StartInfo = 
					{
						FileName = "netsh.exe",
						Arguments = "wlan show interfaces",
						UseShellExecute = false,
						RedirectStandardOutput = true,
						CreateNoWindow = true
					}
				};
				p.Start();
				p.WaitForExit();
				string strDos = p.StandardOutput.ReadToEnd();
				string[] ss = strDos.Split( new string[]{ Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries );
				string n = null;
				string prefix = "    Name                   : ";
				int prefixLength = prefix.Length;
				foreach( string s in ss )
				{
					if( s.StartsWith( prefix ) )
						n = s.Substring( prefixLength );
					if( n != null && i == n )
					{
						string[] sss = s.Split( new char[]{ ':', ' ' }, StringSplitOptions.RemoveEmptyEntries );
						if( sss.Length == 2 && sss[0] == "State" )
						{
							string state = sss[1];
							return state;
						}
					}
				}
			}
			catch( Exception )
			{
			}
			return "not found";
		}

		public Dictionary<string, List<string>> getVisibleWifi()
		{
			return getVisibleWifiNative();
		}

		/// <summary>
		/// The SSID bytes are cast to chars and cut to SSIDLength, because the byte array can be
		/// longer than the name. An exception ends the listing and returns whatever was collected
		/// so far.
		/// </summary>
		Dictionary<string, List<string>> getVisibleWifiNative()
		{
			lock( m_lockFun )
			{
				Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();

				try
				{
					foreach( WlanClient.WlanInterface iface in m_wlanIfaces.Values )
					{
						string n = iface.InterfaceName;
						dic.Add( n, new List<string>() );
						foreach( Wlan.WlanAvailableNetwork item in iface.GetAvailableNetworkList( Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles | Wlan.WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles ) )
						{
							Wlan.WlanAvailableNetwork network = item;
							string ns = new string(
								network.dot11Ssid.SSID.Select( x => (char)x ).ToArray() );

							ns = ns.Substring( 0, (int)network.dot11Ssid.SSIDLength );
							if( !dic[n].Contains( ns ) )
								dic[n].Add( ns );
						}
					}
				}
				catch( Exception )
				{
				}
				return dic;

			}
		}

		/// <summary>
		/// Same listing for one interface, but errors reach the caller.
		/// </summary>
		List<string> getVisibleWifiNative( WlanClient.WlanInterface wlan )
		{
			lock( m_lockFun )
			{
				List<string> visible = new List<string>();
				foreach( Wlan.WlanAvailableNetwork item in wlan.GetAvailableNetworkList( Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles | Wlan.WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles ) )
				{
					Wlan.WlanAvailableNetwork network = item;
					string ns = new string(
						network.dot11Ssid.SSID.Select( x => (char)x ).ToArray() );

					ns = ns.Substring( 0, (int)network.dot11Ssid.SSIDLength );
					if( !visible.Contains( ns ) )
						visible.Add( ns );
				}
				return visible;
			}
		}



		/// <summary>
		/// Decides only by whether the interface holds a profile named ssID; a null profile array
		/// counts as no.
		/// </summary>
		bool isConnectionPossible( WlanClient.WlanInterface wlan, string ssID )
		{
			List<string> visible = getVisibleWifiNative( wlan );


			Wlan.WlanProfileInfo[] profiles = wlan.GetProfiles();
			if( profiles == null )
				return false;
			foreach( Wlan.WlanProfileInfo profileInfo in profiles )
			{
				if( profileInfo.profileName == ssID )
					return true;
			}

			return false;
		}

		public bool hasProfile( WlanClient.WlanInterface wlan, string ssid )
		{
			Wlan.WlanProfileInfo[] profiles = wlan.GetProfiles();
			foreach( Wlan.WlanProfileInfo profileInfo in profiles )
			{
				if( profileInfo.profileName == ssid )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Matches visible networks against the rules, with only Auto rules counting when auto is
		/// true. The break leaves only the inner loop, so the result is the last matching visible
		/// network. Without GetPass the network also needs a stored profile; with GetPass it is
		/// returned without one, since autoConnect can create the profile.
		/// </summary>
		public string isConnectionPossible( string iName, SSID[] ssIDs, bool auto = false )
		{
			lock(m_ConnectionPossible)
			{
				string sid = null;
				WlanClient.WlanInterface iface = m_wlanIfaces[iName];
				foreach( string v in getVisibleWifiNative( iface ) )
				{
					Log.WriteLine( "\t\tvi=" + v );
					foreach( SSID s in ssIDs )
						if( !auto || s.Auto )
							if( ( s.Exact && v == s.Name ) || ( !s.Exact && v.StartsWith( s.Name ) ) )
							{
								sid = v; // target ssID
								break;
							}
				}
				Log.WriteLine( sid == null ? "ssid == null" : sid );
				if( sid == null || CP )
					return sid;
				return hasProfile( iface, sid ) ? sid : null;
			}
		}



		public List<string> getProfiles( string iName )
		{
			lock( m_lockFun )
			{
				List<string> list = new List<string>();
				WlanClient.WlanInterface iface = m_wlanIfaces[iName];
				Wlan.WlanProfileInfo[] profiles = iface.GetProfiles();
				foreach( Wlan.WlanProfileInfo profileInfo in profiles )
				{
					list.Add( profileInfo.profileName );
				}
				return list;
			}
		}


		/// <summary>
		/// When _profName is null, looks for a stored profile named ssID. The connect call always
		/// uses ssID as the profile name, and _profName only decides whether to try.
		/// </summary>
		bool Connect( WlanClient.WlanInterface wlan, string ssID, ref string _profName, int timeout=10000 )
		{
			if( ssID == null )
			{
				_profName = null;
				return false;
			}
			// Try to find a profile name that correspond with an available WiFi network ssID.
			if( _profName == null )
			{
				Wlan.WlanProfileInfo[] profiles = wlan.GetProfiles();
				foreach( Wlan.WlanProfileInfo profileInfo in profiles )
				{
					if( profileInfo.profileName == ssID )
					{
						_profName = profileInfo.profileName;
						break;
					}
				}
			}

			if( string.IsNullOrEmpty( _profName ) )
				return false;

			return wlan.ConnectSynchronously( Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssID, timeout );
		}




		/// <summary>
		/// Picks the target the same way but ignores Auto, and connects only when a stored profile
		/// has exactly that name; it never creates a profile.
		/// </summary>
		public bool Connect( string iName, SSID[] ssIDs, int timeout= cConnectionTimeout )
		{
			WlanClient.WlanInterface iface = m_wlanIfaces[iName];

			string sid = null;
			WlanClient.WlanInterface wlan = m_wlanIfaces[iName];
			List<string> visible = getVisibleWifiNative( wlan );

			foreach( string v in visible )
				foreach( SSID s in ssIDs )
					if( ( s.Exact && v == s.Name ) || ( !s.Exact && v.StartsWith( s.Name ) ) )
					{
						sid = v; // target ssID
						break;
					}

			if( sid == null )
				return false;

			Wlan.WlanProfileInfo[] profiles = iface.GetProfiles();
			foreach( Wlan.WlanProfileInfo profileInfo in profiles )
				if( profileInfo.profileName == sid )
				{
					return iface.ConnectSynchronously(
						Wlan.WlanConnectionMode.Profile,
						Wlan.Dot11BssType.Any, sid, timeout );
				}
			return false;

		}

		/// <summary>
		/// Any exception while reading the interface counts as not connected.
		/// </summary>
		bool isConnected( WlanClient.WlanInterface i, string ssid )
		{
			try
			{
				return i != null && i.InterfaceState == Wlan.WlanInterfaceState.Connected && i.CurrentConnection.profileName == ssid;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// At most one candidate per interface, without duplicates, using the rules from the last
		/// Init.
		/// </summary>
		public List<string> AllFilteredWiFi()
		{
			List<string> wlans = new List<string>();

			foreach( WlanClient.WlanInterface j in m_wlanIfaces.Values )
			{
				string ssid = isConnectionPossible( j.InterfaceName, m_ssids );
				if( ssid != null && !wlans.Contains( ssid ) )
					wlans.Add( ssid );
			}
			return wlans;
		}


		/// <summary>
		/// Interfaces are joined with CRLF; the SSID part is left out if reading the connection
		/// throws.
		/// </summary>
		public string ConnectionInfo()
		{
			lock( this )
			{
				string s = "";
				foreach( WlanClient.WlanInterface i in m_wlanIfaces.Values )
				{
					if( s != "" )
						s += "\r\n";
					s += i.InterfaceName;
					Wlan.WlanInterfaceState ws = i.InterfaceState;
					s += ": Status= " + ws.ToString();
					if( ws == Wlan.WlanInterfaceState.Connected )
					{
						string ss = "?";
						try
						{
							ss = i.CurrentConnection.profileName;
							s += " SSID=" + ss;
						}
						catch( Exception )
						{
						}
					}
				}
				return s;
			}
		}

		WlanClient.WlanInterface m_Interface;
		/// <summary>
		/// Returns the first interface, in dictionary order, whose current profile matches an Init
		/// rule, together with that profile name.
		/// </summary>
		public string IsConnected( out WlanClient.WlanInterface _iFace )
		{
			lock( this )
				foreach( WlanClient.WlanInterface i in m_wlanIfaces.Values )
				{
					string s;
                    if( isConnectedTo( i, m_ssids, out s ) )
					{
						_iFace = i;
						return s;
					}
				}
			_iFace = null;
            return null;
		}

		/// <summary>
		/// An interface already on a matching profile wins at once. Otherwise interfaces whose
		/// visible networks match an Auto rule are collected; if there are none, a scan runs so the
		/// next pass sees fresh lists. The first unconnected candidate is taken, or the first
		/// candidate of all when m_disconnect allows dropping an existing link. Every failure
		/// leaves _iFace null.
		/// </summary>
		bool autoConnect( SSID[] ssIDs, out WlanClient.WlanInterface _iFace, out string _ssid)
		{
			_iFace = null;
			_ssid = null;
			try
			{
				Thread.Sleep( 1000 );

				List<WlanClient.WlanInterface> matched = new List<WlanClient.WlanInterface>();
				foreach( WlanClient.WlanInterface iface in m_wlanIfaces.Values )
				{
					if( isConnectedTo( iface, ssIDs, out _ssid ))
					{
						_iFace = iface;
						return true;
					}

					if( isConnectionPossible( iface.InterfaceName, ssIDs, true ) != null )
						matched.Add( iface );
				}
				if( matched.Count == 0 )
				{
					ScanSynchronously( 10000 );
					Log.WriteLine( "canConnect.Count == 0" );
					return false;
				}

				foreach( WlanClient.WlanInterface iface in matched )
					if( m_disconnect || ( iface.InterfaceState != Wlan.WlanInterfaceState.Connected ))
					{
						_iFace = iface;
						break;
					}
				if( _iFace == null )
					return false;



                string ssid_target;
				ssid_target = isConnectionPossible( _iFace.InterfaceName, ssIDs, true );
				if( ssid_target == null )
				{
					Log.WriteLine( "!isConnectionPossible" );
					_iFace = null;
					return false;
				}
				// A missing profile is created only when GetPass returns a passphrase; it is
				// written for all users and overwrites a profile with the same name.
				if( !hasProfile( _iFace, ssid_target ) && CP)
				{
                    string p = GetPass( ssid_target );

                    if( string.IsNullOrEmpty( p ))
					{
						_iFace = null;
						return false;
					}

					string createdProfile = CreateProfile( ssid_target, p );
					_iFace.SetProfile( Wlan.WlanProfileFlags.AllUser, createdProfile, true );
				}

				// Set before the attempt, so a failed connect still reports the target, and
				// CheckState stores it in ConnectedSSID.
				_ssid = ssid_target;
				if( _iFace.ConnectSynchronously( Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid_target, cConnectionTimeout ) )
					return true;
				_iFace = null;
				return false;
			}
			catch(Exception)
			{
				_iFace = null;
				return false;
			}
		}

		/// <summary>
		/// Rules are matched against the profile name of the current connection, which equals the
		/// SSID for profiles built by CreateProfile.
		/// </summary>
		bool isConnectedTo( WlanClient.WlanInterface iFace, SSID[] ssIDs)
		{
			if( iFace.InterfaceState != Wlan.WlanInterfaceState.Connected )
				return false;
			foreach( SSID s in ssIDs )
			{
				string v = iFace.CurrentConnection.profileName;
                if ( ( s.Exact && v == s.Name ) || ( !s.Exact && v.StartsWith( s.Name )) )
					return true;
			}
			return false;
		}


		public bool isConnectedTo()
		{
			if( m_Interface == null )
				return false;
			if( m_Interface.InterfaceState != Wlan.WlanInterfaceState.Connected )
				return false;
			return m_Interface.CurrentConnection.profileName == ConnectedSSID;
		}

		public string connectedTo()
		{
			lock( this )
			{
				if( m_Interface != null && m_Interface.InterfaceState == Wlan.WlanInterfaceState.Connected && m_Interface.CurrentConnection.profileName == ConnectedSSID )
					return ConnectedSSID;
				else
					return "";
			}
		}

		bool isConnectedTo( WlanClient.WlanInterface iFace, SSID[] ssIDs, out string _ssid )
		{
			_ssid = null;
			if( iFace == null )
				return false;
			if( iFace.InterfaceState != Wlan.WlanInterfaceState.Connected )
				return false;
			foreach( SSID s in ssIDs )
			{	
				string v = iFace.CurrentConnection.profileName;
				if( ( s.Exact && v == s.Name ) || ( !s.Exact && v.StartsWith( s.Name )) )
				{
					_ssid = v;
					return true;
				}
			}
            _ssid = null; 
			return false;
		}


		string ConnectedInterface( SSID[] ssIDs )
		{
			List<WlanClient.WlanInterface> l = new List<WlanClient.WlanInterface>();
			foreach( WlanClient.WlanInterface i in m_wlanIfaces.Values )
				if( isConnectedTo( i, ssIDs ))
				{
					return i.InterfaceName;
				}
			return null;
		}


		/// <summary>
		/// m_sleep pauses the loop's checks during the disconnect and the three-second wait.
		/// m_Interface stays set, so a later pass can reconnect through the stored profile.
		/// </summary>
		public bool Disconnect()
		{
			if( m_Interface == null )
				return false;

			m_sleep = true;
			try
			{
				if( Disconnect( m_Interface.InterfaceName ))
				{
					if( Writer != null )
						Writer(String.Format( @"Disconnect: WiFi state changed from {0} to {1}", State, WIFI_STATE.UNDEFINED));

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

		/// <summary>
		/// On Unix the library call is treated as success. Elsewhere quotes are stripped so the
		/// name stays one quoted netsh argument, and success means the output contains "success".
		/// </summary>
		bool Disconnect( string iName )
		{
			if( Environment.OSVersion.Platform == PlatformID.Unix )	// no netsh: the WLAN library drops the link
			{
				getInterface( iName ).Disconnect();
				return true;
			}
			string args = string.Format( "wlan disconnect interface=\"{0}\"", ( iName ?? "" ).Replace( "\"", "" ) );
			Process p = new Process()
			{
				StartInfo = 
				{
					FileName = "netsh.exe",
					Arguments = args,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				}
			};
			p.Start();
			p.WaitForExit();
			string strDos = p.StandardOutput.ReadToEnd();

			return strDos.IndexOf( "success" ) >= 0;
		}



		public System.Net.IPAddress Address
		{
		    get
		    {
			    lock( m_lockState )
				    return m_address;
		    }
		    set
		    {
			    lock( m_lockState )
				    m_address = value;
		    }
		}

		/// <summary>
		/// A null Address counts as ready. Otherwise a single ping decides, and a ping exception
		/// counts as not ready. Writer hears only changes in the result; because m_prev_sta starts
		/// true, the first success is not reported.
		/// </summary>
		public bool DhcpReady()
		{
			if( m_address == null )
				return true;

			try
			{
				Ping ping = new Ping();
				PingReply pr = ping.Send( m_address );
				bool result = pr.Status == IPStatus.Success;
				if( m_prev_sta != result )
				{
					if( Writer != null )
						Writer("Ping: " + result.ToString());
					m_prev_sta = result;
				}
				return result;
			}
			catch( Exception ex )
			{
				if( Writer != null )
					Writer( "Ping error: " + ex.Message.ToString() );
				return false;
			}
		}


		/// <summary>
		/// Supplies the passphrase when autoConnect must create a profile; null or empty stops that
		/// attempt.
		/// </summary>
		public Func<string, string> GetPass;

		/// <summary>
		/// When set, isConnectionPossible also returns networks that have no stored profile.
		/// </summary>
		bool CP
		{
			get { return GetPass != null; }
		}


		public LogWrite Writer;
        System.Net.IPAddress m_address = null;
		bool m_chkDhcp = true;
        bool m_prev_sta = true;

		public void ScanSynchronously( int connectTimeout )
		{
			lock( m_lockFun )
			foreach( WlanClient.WlanInterface iface in m_wlanIfaces.Values )
				iface.ScanSynchronously( connectTimeout );
		}

		#endregion

		#region variables

		WlanClient m_wifi_client;
		Dictionary<string, WlanClient.WlanInterface> m_wlanIfaces;

		SSID[] m_ssids;
        /// <summary>
        /// When true, autoConnect may take an interface that is already connected to another
        /// network.
        /// </summary>
        bool m_disconnect;
		bool m_sleep;
		#endregion

	}
}
