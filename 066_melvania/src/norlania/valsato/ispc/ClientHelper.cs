/*
 * Connects a client to a remote service through WCF over HTTP, and keeps the client's Wi-Fi
 * preferences in step with a Wi-Fi manager. Command-line switches are first stripped from the end
 * of the argument array and kept in static fields. ConnectModel then tries the candidate base URLs
 * in turn: it checks the server's interface version on one endpoint, opens the main service on
 * another and records the URL that worked. Later calls build more proxies from that recorded URL,
 * or from the last one tried, with the same port index. The Wi-Fi half copies settings between the
 * preference store, static fields and the manager instance, which must be assigned before most of
 * those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IO;
using static melvania.lib.Winc.Preferences;
using norlania.lib.wifi;

namespace norlania.valsato.ispc
{
    /// <summary>
    /// All state is static and shared by every caller: the switch results, the current and
    /// connected URLs, the version-mismatch flags and the Wi-Fi settings. The order of calls
    /// therefore decides what each method sees.
    /// </summary>
    public static class ClientHelper
    {
        public static bool IsRemote = true;
        /// <summary>
        /// Port offsets from the port index are added to this value; see GenerateEP.
        /// </summary>
        public static int BasePort = 8092;

        /// <summary>
        /// Switch names are matched to these members case-insensitively, so "/url=..." and
        /// "/URL=..." select the same member.
        /// </summary>
        public enum CmdSwitches { PortIndex, test, URL };
        public struct switchInstance
        {
            public CmdSwitches switchName;
            public object switchArg;
        }

        /// <summary>
        /// May hold several base URLs separated by single spaces; ConnectModel and IsLocalHost
        /// split on ' ' and go through them in order.
        /// </summary>
        public static string ServerUrl = norlania.lib.system.AppConfig.GetString("TorsaraServer.URL", "http://192.168.123.1");

        /// <summary>
        /// Set from the /PortIndex switch. It chooses both the port offset and the service-name
        /// suffix for every endpoint built here.
        /// </summary>
        static int s_PortIndex = 0;
        /// <summary>
        /// ConnectModel sets this to each candidate in turn before the inner overload reads it, so
        /// after a failed search it holds the last URL tried.
        /// </summary>
        public static string s_Url = "http://localhost";
        /// <summary>
        /// Assigned only after the version check passes; CreateCalculatorHelper builds its endpoint
        /// from it.
        /// </summary>
        public static string Connected_Url = null;

        static TextWriter s_Output = TextWriter.Null;
        /// <summary>
        /// Non-empty only when /URL was given; it then replaces the whole ServerUrl list.
        /// </summary>
        static string m_CMDUrls = "";
        public static bool m_Test = false;


        /// <summary>
        /// Stays true from the first mismatching server until a server with a matching version is
        /// reached.
        /// </summary>
        public static bool VersionMismatch = false;
        static bool BadVersionPrinted = false;
        public static SSID[] SSIDS = null;
        public static bool DisconnectCurrent = true;
        public static bool CheckPing = false;
        public static bool OAD = true;
        public static bool RECONNECT = true;


        public static bool IsLocalHost()
        {
            // A /URL value decides alone; ServerUrl is consulted only when no such switch was
            // given.
            if (!string.IsNullOrEmpty(m_CMDUrls))
            {
                return IsLocalHost(m_CMDUrls);
            }
            string[] urls = ServerUrl.Split(' ');
            foreach(string _u in urls)
            {
                if (IsLocalHost(_u))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsConnectionPossible()
        {
            // With Wi-Fi connected any URL may be reached; otherwise only a local URL counts.
            bool _wificonnected = WiFiManager.State == WIFI_STATE.CONNECTED;
            if (_wificonnected) return true;
            return IsLocalHost();
        }

        static bool IsLocalHost(string _s)
        {
            // Exact string comparison: a trailing slash, an explicit port or different letter case
            // makes the URL count as remote.
            return string.Equals(_s, "http://127.0.0.1") || string.Equals(_s, "http://localhost");
        }

        /// <summary>
        /// Returns the first model that connects, or null. In test mode the inner overload returns
        /// null after building its factories, so the result here is null as well.
        /// </summary>
        public static ISPCModel ConnectModel(TextWriter _output)
        {
            bool _wificonnected = WiFiManager.State == WIFI_STATE.CONNECTED;

            ISPCModel _model = null;
            int errcode = 0;
            string _emsg = "";
            try
            {
                // Without a /URL switch each ServerUrl entry is tried in order, and remote entries
                // are skipped unless Wi-Fi is connected.
                if (string.IsNullOrEmpty(m_CMDUrls))
                {
                    string[] urls = ServerUrl.Split(' ');
                    foreach (string _url in urls)
                    {
                        // Must be set before the call, because the inner overload builds its
                        // endpoints from s_Url rather than from a parameter.
                        s_Url = _url;
                        if (_wificonnected || IsLocalHost(_url))
                        {
                            _model = ConnectModel(_output, out _emsg, out errcode);
                        }
                        if (_model != null) break;
                    }
                    // The inner error message and code are dropped on this path; only the /URL
                    // path prints a failure line.
                    if (_model == null && !m_Test) return null;
                }
                else
                {
                    s_Url = m_CMDUrls;
                    if (_wificonnected || IsLocalHost(s_Url))
                    {
                        _model = ConnectModel(_output, out _emsg, out errcode);
                    }
                    if (_model == null && !m_Test)
                    {
                        _output.WriteLine("Failed connecting to model  at {0}", m_CMDUrls);
                        return null;
                    }
                }

            }
            catch (Exception exers)
            {
                _output.WriteLine("Exception during client initialization {0}", exers.Message);
                return null;
            }

            return _model;
        }


        /// <summary>
        /// Returns true only when ParseSwitches rejects a switch. Success, no switches and a caught
        /// exception all return false. The caller's _args loses its trailing switches through the
        /// ref parameter.
        /// </summary>
        public static bool InitializeClientHelper(ref string[] _args, TextWriter _output, out int portindex)
        {
            portindex = 0;
            // Reset on each call so that a missing /test clears test mode. m_CMDUrls and
            // s_PortIndex are not reset and keep values from an earlier call.
            m_Test = false;
            try
            {
                System.Reflection.AssemblyName assemblyName = System.Reflection.Assembly.GetEntryAssembly().GetName();
                _output.WriteLine(" " + assemblyName.Name + ", " + assemblyName.Version);


                List<switchInstance> switchInstances;
                if (!ParseSwitches(_output, ref _args, out switchInstances))
                {
                    return true;
                }
                if (switchInstances.Count > 0)
                {
                    foreach (switchInstance swi in switchInstances)
                    {
                        switch (swi.switchName)
                        {
                            // The (int) unboxing works because ParseSwitches stores a boxed int
                            // for this switch.
                            case CmdSwitches.PortIndex:
                                { portindex = (int)swi.switchArg; s_PortIndex = portindex; break; }
                            case CmdSwitches.URL:
                                {
                                    m_CMDUrls = (string)swi.switchArg;
                                    break;
                                }
                            case CmdSwitches.test:
                                {
                                    m_Test = true;
                                    break;
                                }
                        }
                    }

                }
            }
            catch (Exception errs)
            {
                _output.WriteLine("Exception during Helper init {0}", errs.Message);
            }

            return false;
        }
        /// <summary>
        /// Switches are read only from the end of the array: trailing items starting with "/" are
        /// removed one by one until an empty or non-switch item is met. For example, {"in.dat",
        /// "/URL=x", "/test"} leaves _args as {"in.dat"} and yields test, then URL, in reverse
        /// order. A switch placed before a plain argument stays in _args. Returns false at the
        /// first bad switch.
        /// </summary>
        public static bool ParseSwitches(TextWriter _output, ref string[] _args, out List<switchInstance> switchInstances)
        {
            switchInstances = new List<switchInstance>();
            // Null or empty input is accepted and yields no switches.
            if (_args == null || _args.Length == 0) return true;
            List<string> switches = new List<string>();
            string sat;
            while (true)
            {
                if (_args.Length == 0)
                {
                    break;
                }
                sat = _args.Last();
                if (string.IsNullOrEmpty(sat))
                {
                    break;
                }
                if (sat.StartsWith("/"))
                {
                    switches.Add(sat);
                    // Array.Resize replaces the caller's array through ref, which is how the
                    // switches disappear from it.
                    Array.Resize(ref _args, _args.Length - 1);
                }
                else
                {
                    break;
                }
            }
            if (switches.Count() == 0)
            {
                return true;
            }

            foreach (string _s in switches)
            {
                // Splitting on '=' means a value that itself contains '=' gives three or more
                // parts and is rejected.
                string[] swp = _s.Substring(1).Split('=');
                if (swp.Length > 2)
                {
                    _output.WriteLine("Wrong syntax {0}", _s);
                    return false;
                }
                CmdSwitches swe;
                if (!Enum.TryParse<CmdSwitches>(swp[0], true, out swe))
                {
                    _output.WriteLine("Unrecognized switch" + _s);
                    return false;
                }
                switch (swe)
                {
                    case CmdSwitches.PortIndex:
                        // "/PortIndex" without a value, or with a non-integer value, is rejected.
                        if (swp.Length != 2)
                        {
                            _output.WriteLine("Wrong portindex syntax {0}", _s);
                            return false;
                        }
                        int i = 0;
                        if (!int.TryParse(swp[1], out i))
                        {
                            _output.WriteLine("Wrong portindex syntax {0}", swp[1]);
                            return false;
                        }
                        object o = (object)i;
                        switchInstances.Add(new switchInstance() { switchName = swe, switchArg = o });
                        break;

                    case CmdSwitches.URL:
                        if (swp.Length != 2)
                        {
                            _output.WriteLine("Wrong URL syntax {0}", _s);
                            return false;
                        }
                        switchInstances.Add(new switchInstance() { switchName = swe, switchArg = swp[1] });
                        break;

                    // /test takes no value, so "/test=1" is rejected.
                    case CmdSwitches.test:
                        if (swp.Length != 1)
                        {
                            _output.WriteLine("Wrong test syntax {0}", _s);
                            return false;
                        }
                        switchInstances.Add(new switchInstance() { switchName = swe });
                        break;
                }

            }
            return true;
        }

        /// <summary>
        /// Points at the writer passed to the inner ConnectModel, which overwrites it on every
        /// attempt.
        /// </summary>
        public static TextWriter Log
        {
            get { return s_Output; }
            set { s_Output = value; }
        }
        public static TextWriter LogInf { get; set; }


        /// <summary>
        /// The port is BasePort plus the index, and a non-zero index is also appended to the
        /// service path. With base u, "/ScanService" and index 2 this gives u:8094/ScanService2;
        /// index 0 gives u:8092/ScanService.
        /// </summary>
        static EndpointAddress GenerateEP(string uriBase, string service, int portindex)
        {

            string index = portindex == 0 ? "" : portindex.ToString();
            string url = uriBase + ":" + (BasePort + portindex).ToString() + service + index;
            EndpointAddress ep = new EndpointAddress(url);
            return ep;
        }

        /// <summary>
        /// The receive limit is 16 MiB (1048576 × 16), and the reader quotas are raised to
        /// int.MaxValue. The buffer sizes are raised to match only when bigbuf is true, and every
        /// call here passes false.
        /// </summary>
        static BasicHttpBinding CreateBinding(bool bigbuf)
        {
            BasicHttpBinding wsBinding = new BasicHttpBinding();
            wsBinding.MaxReceivedMessageSize = 1048576 * 16;
            wsBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            wsBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            wsBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            if (bigbuf)
            {
                wsBinding.MaxBufferSize = 1048576 * 16;
                wsBinding.MaxBufferPoolSize = 1048576 * 16;
            }

            return wsBinding;
        }
        /// <summary>
        /// Binary-encoded binding for the main service. The reader quota set here on the base class
        /// is copied into the binary encoder by CreateBindingElements.
        /// </summary>
        static CustomHttpBinding CreateBinaryBinding()
        {
            var httpBinding = new CustomHttpBinding()
            {
                ReaderQuotas = { MaxArrayLength = int.MaxValue }
            };
            httpBinding.MaxMessageSize = 1048576 * 16;
            return httpBinding;
        }


        /// <summary>
        /// The steps run in a fixed order, and each failure returns null with a code: 1 for factory
        /// creation, 2 or 3 for opening the version channel, 8 for an unexpected version-call
        /// error, 4 for a version mismatch, 5 for other version-step errors, and 6 or 7 for opening
        /// or probing the main service. Success leaves code 0 and an empty message.
        /// </summary>
        public static ISPCModel ConnectModel(TextWriter _output, out string _emsg, out int errcode)
        {
            errcode = 0;
            _emsg = "";
            ISPCModel model = null;
            IClientChannel clientModel = null;

            Uri clientUri = null;
            Uri modelUri = null;
            // Makes Log point at this writer, which the code-8 path writes to.
            s_Output = _output;

            int intfversion = -1;
            EndpointAddress endPoint;
            BasicHttpBinding httpBind;
            ChannelFactory<norlania.valsato.ispc.ITorsaraVersionReporter> svrfactory;
            norlania.valsato.ispc.ITorsaraVersionReporter svrservice;
            CustomHttpBinding _binaryBind;
            ChannelFactory<ISPCModel> modelfactory;

            try
            {
                endPoint = GenerateEP(s_Url, "/TorsaraVersion", s_PortIndex);
                clientUri = endPoint.Uri;
                httpBind = CreateBinding(false);
                svrfactory = new ChannelFactory<ITorsaraVersionReporter>(httpBind, endPoint);
                svrservice = svrfactory.CreateChannel();

                endPoint = GenerateEP(s_Url, "/ScanService", s_PortIndex);
                modelUri = endPoint.Uri;
                _binaryBind = CreateBinaryBinding();
                modelfactory = new ChannelFactory<ISPCModel>(_binaryBind, endPoint);
                model = modelfactory.CreateChannel();

            }
            catch (Exception errs)
            {
                _emsg = string.Format("Error creating channel factories: {0}", errs.Message);
                errcode = 1;
                return null;
            }
            // Test mode stops once both factories are built, so endpoints and bindings are checked
            // without any network call.
            if (m_Test)
            {
                return null;
            }

            IClientChannel clnt;
            CommunicationState _state;
            try
            {
                // The generated channel also implements IClientChannel, which is how it is opened
                // and its state read.
                clnt = (IClientChannel)(svrservice);
                clnt.Open();
                _state = clnt.State;
            }
            catch (Exception errs)
            {
                _emsg = string.Format("Error Opening channel for Torsara Version Reporter: {0}", errs.Message);
                errcode = 2;
                return null;
            }
            if (_state != CommunicationState.Opened)
            {

                _emsg = string.Format("Error Opening channel for Torsara Version Reporter: {0}", _state);
                errcode = 3;
                return null;
            }
            try
            {
                try
                {
                    intfversion = svrservice.InterfaceVersion();
                }
                catch (Exception errs)
                {
                    // These three exceptions mean the server is unreachable or busy. Null is
                    // returned with code 0 and an empty message, so the caller moves on to the
                    // next URL without a report.
                    if (errs is EndpointNotFoundException || errs is ServerTooBusyException || errs is TimeoutException)
                    {
                        return null;
                    }
                    else
                    {
                        Log.WriteLine("Exception trying to connect to version server {0}", errs.Message);
                        errcode = 8;
                        return null;
                    }
                }
                // The server must report exactly 17. Any other value, including the -1 left when
                // no reply arrives, counts as a mismatch.
                int _clientversion = 17;
                if (intfversion != _clientversion)
                {
                    // Only the first mismatch in a row is printed; a later matching server clears
                    // both flags.
                    if (!BadVersionPrinted)
                    {
                        string _emsg1 = string.Format("Interface versions Mismatch. Client version {0} Server Version {1}", _clientversion, intfversion);
                        _output.WriteLine(_emsg1);
                        VersionMismatch = true;
                        BadVersionPrinted = true;
                    }
                    errcode = 4;
                    return null;
                }
                else
                {
                    VersionMismatch = false;
                    BadVersionPrinted = false;
                }

            }
            catch (Exception errs)
            {
                _emsg = errs.Message;
                errcode = 5;
                return null;
            }
            // Set before the main service is opened, so it can name a URL whose service then fails
            // with code 6 or 7.
            Connected_Url = s_Url;
            _output.WriteLine("Connected to Torsara Version server {0}", clientUri);

            try
            {
                clientModel = (IClientChannel)(model);
                clientModel.Open();
                _state = clientModel.State;
                if (_state == CommunicationState.Opened)
                {
                    // GetState acts as a probe; an exception from it is caught below and returns
                    // code 7.
                    model.GetState();
                }
                else
                {
                    _emsg = string.Format("Cannot open channel to Torsara Service server {0}:", modelUri);
                    errcode = 6;
                    return null;
                }
            }
            catch (Exception _ex)
            {
                _emsg = string.Format("Cannot connect Torsara Service server {0}: Error :{1}", modelUri, _ex.Message);
                errcode = 7;
                return null;
            }

            _emsg = "";
            errcode = 0;
            _output.WriteLine("Connected to Torsara Service server {0} Interface version {1}", modelUri, intfversion);
            return model;
        }
        /// <summary>
        /// Uses Connected_Url rather than s_Url, so a version check must have succeeded first. The
        /// factory is handed to the helper, which makes channels from it later without opening them
        /// here.
        /// </summary>
        public static CalculatorClientHelper CreateCalculatorHelper()
        {
            BasicHttpBinding httpBind = CreateBinding(false);
            EndpointAddress endPoint = GenerateEP(Connected_Url, "/CalculatorService", s_PortIndex);
            var factory = new ChannelFactory<ICaldeLio.IScannerCalculator>(httpBind, endPoint);
            var helper = new CalculatorClientHelper(factory);
            return helper;
        }
        /// <summary>
        /// Errors from creating or opening the channel are swallowed. The result is null if
        /// CreateChannel threw, or a channel that was never opened if Open threw.
        /// </summary>
        public static ISPCMedia CreateMediaProxy()
        {
            BasicHttpBinding httpBind = CreateBinding(false);
            // Built from s_Url, the last URL tried, which equals Connected_Url only after a
            // successful connect.
            EndpointAddress endPoint = GenerateEP(s_Url, "/ScanMedia", s_PortIndex);
            ChannelFactory<ISPCMedia> factory = new ChannelFactory<ISPCMedia>(httpBind, endPoint);
            ISPCMedia _proxyobj = null;
            try
            {
                _proxyobj = factory.CreateChannel();
                var clnt = (IClientChannel)(_proxyobj);
                clnt.Open();
            }
            catch
            {

            }

            return _proxyobj;
        }

        #region WiFi Manager

        public static string AutoConnectSSID()
        {
            // SSIDS is null when no Wi-Fi subsections are stored, or before any sync, and an empty
            // string is then returned. The first entry marked Auto wins, and an empty string means none.
            if (SSIDS == null) return "";
            foreach (var _entry in SSIDS)
            {
                if (_entry.Auto)
                {
                    return _entry.Name;
                }
            }
            return "";
        }
        /// <summary>
        /// Each subsection of WiFiSettings becomes one SSID named after that subsection, with
        /// AUTOCONNECT and EXACT read as strings. Returns null when there are no subsections.
        /// bool.Parse accepts the "True"/"False" text that SyncDownWiFiSettings writes; any other
        /// text throws, and SyncUpWiFiSettings catches that.
        /// </summary>
        static SSID[] getUserSSDs()
        {
            melvania.lib.RSParm.IVParams _params = Prefs.GetSection("WiFiSettings");
            int numsections = _params.SubSections.AllSections.Length;
            if (numsections == 0)
            {
                return null;
            }
            string[] ssids = new string[numsections];
            string[] Auto = new string[numsections];
            string[] Exact = new string[numsections];
            int j = 0;
            foreach (string section in _params.SubSections.AllSections)
            {
                ssids[j] = section;
                Auto[j] = (string)_params.GetSection(section)["AUTOCONNECT"];
                Exact[j] = (string)_params.GetSection(section)["EXACT"];
                j++;
            }

            if (ssids != null)
            {
                SSID[] _ssids = new SSID[ssids.Length];
                j = 0;
                while (j < ssids.Length)
                {
                    _ssids[j] = new SSID()
                    {
                        Name = ssids[j],
                        Auto = bool.Parse(Auto[j]),
                        Exact = bool.Parse(Exact[j])
                    };
                    j++;
                }
                return _ssids;
            }
            return null;
        }

        /// <summary>
        /// Hands the writer to the current manager instance.
        /// </summary>
        public static void SetWiFiLog(LogWrite wr)
        {

            MWifiManager.Writer = wr;
        }
        /// <summary>
        /// Loads settings from preferences into the static fields, then initializes the manager
        /// with them. Any failure is swallowed: fields read before the failure keep their new
        /// values, and Init is not called.
        /// </summary>
        public static void SyncUpWiFiSettings()
        {
            try
            {

                SSIDS = getUserSSDs();
                // SyncDownWiFiSettings stores these four entries as boolean values, so a direct
                // cast is used; a missing or non-bool entry throws into the catch.
                DisconnectCurrent = (bool)Prefs.GetSection("WiFiSettings")["DisconnectCurrent"];
                CheckPing = (bool)Prefs.GetSection("WiFiSettings")["CheckPing"];
                OAD = (bool)Prefs.GetSection("WiFiSettings")["OAD"];
                RECONNECT = (bool)Prefs.GetSection("WiFiSettings")["RECONNECT"];
                MWifiManager.Init(SSIDS, CheckPing, DisconnectCurrent);

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The one Wi-Fi call here that tolerates an unassigned manager.
        /// </summary>
        public static void Stop()
        {
            if (MWifiManager != null)
            {
                MWifiManager.Stop();
            }
        }
        public static void Disconnect()
        {
            MWifiManager.Disconnect();
        }

        /// <summary>
        /// The reverse of SyncUpWiFiSettings: stores the given values in the static fields and the
        /// preferences, saves the file, then re-initializes the manager.
        /// </summary>
        public static void SyncDownWiFiSettings(SSID[] _SSIDS, bool _OAD, bool _RECONNECT, bool _DisconnectCurrent, bool _CheckPing)
        {
            try
            {
                SSIDS = _SSIDS;
                DisconnectCurrent = _DisconnectCurrent;
                CheckPing = _CheckPing;
                OAD = _OAD;
                RECONNECT = _RECONNECT;

                melvania.lib.RSParm.IVParams wifiSection = Prefs.GetSection("WiFiSettings");
                wifiSection["OAD"] = OAD;
                wifiSection["RECONNECT"] = RECONNECT;
                wifiSection["DisconnectCurrent"] = DisconnectCurrent;
                wifiSection["CheckPing"] = CheckPing;
                // Every existing subsection is removed, so the stored list ends up matching _SSIDS
                // exactly.
                foreach (string section in wifiSection.SubSections.AllSections)
                {
                    wifiSection.SubSections.Remove(section);
                }
                // A null _SSIDS throws here, after the flags are set and the old subsections
                // removed. The catch swallows it, so nothing is saved and Init is not called.
                for (int i = 0; i < SSIDS.Length; i++)
                {
                    var SSID = SSIDS[i].Name;
                    var Auto = SSIDS[i].Auto;
                    // Stored as bool.ToString text ("True"/"False"), the form that getUserSSDs
                    // parses back.
                    string AutoStr = Auto.ToString();
                    var Exact = SSIDS[i].Exact;
                    string ExactStr = Exact.ToString();

                    melvania.lib.RSParm.VParams section = new melvania.lib.RSParm.VParams(SSID, default(Guid), "");
                    section["AUTOCONNECT"] = AutoStr;
                    section["EXACT"] = ExactStr;
                    wifiSection.SubSections.Add(section);
                }
                // Saves the whole preference set to ProcessingPrefs.xml in the application
                // directory.
                Prefs.Save(Path.Combine(melvania.lib.Winc.Preferences.ApplicationDirectory, "ProcessingPrefs.xml"));
                MWifiManager.Init(SSIDS, CheckPing, DisconnectCurrent);

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Merges the visible network names from every key of the manager's map into one list
        /// without duplicates. It then keeps the names that start with the Name of a non-Exact SSID
        /// entry. For example, with an entry {Name "Lab", Exact false}, both "Lab-2" and "Lab" are
        /// kept, while Exact entries never contribute. A name matching several entries is added
        /// once per match. SSIDS must not be null.
        /// </summary>
        public static List<string> WiFiFiltered()
        {
            Dictionary<string, List<string>> _vs = MWifiManager.getVisibleWifi();
            List<string> _ALLV = new List<string>();
            foreach (var list in _vs.Keys)
            {
                foreach (string _s in _vs[list])
                {
                    if (!_ALLV.Contains(_s))
                    {
                        _ALLV.Add(_s);
                    }
                }
            }
            {
                List<string> _ret = new List<string>();
                foreach (var w in _ALLV)
                {
                    foreach (var ssid in SSIDS)
                    {
                        {
                            if (!ssid.Exact && w.StartsWith(ssid.Name))
                            {
                                _ret.Add(w);
                            }
                        }
                    }
                }
                return _ret;
            }
        }

        /// <summary>
        /// Reads the static WiFiManager.State, so it needs no manager instance, unlike
        /// ConnectedSSID.
        /// </summary>
        public static WIFI_STATE State
        {
            get { return WiFiManager.State; }
        }
        public static string ConnectedSSID
        {
            get { return MWifiManager.ConnectedSSID; }
        }
        static WiFiManager m_wifi_manager = null;
        /// <summary>
        /// Stays null until assigned from outside. Every Wi-Fi member here except Stop and State
        /// dereferences it.
        /// </summary>
        public static WiFiManager MWifiManager { get => m_wifi_manager; set => m_wifi_manager = value; }

        #endregion

        public static void SetPassDialog(Func<string, string> deleg)
        {
            MWifiManager.GetPass = deleg;
        }
    }


    /// <summary>
    /// Each CreateCalculator call makes a new channel from the one shared factory; opening and
    /// closing that channel are left to the caller.
    /// </summary>
    public class CalculatorClientHelper : ICalculatorClientHelper
    {
        private ChannelFactory<ICaldeLio.IScannerCalculator> m_calcFactory;
        public CalculatorClientHelper(ChannelFactory<ICaldeLio.IScannerCalculator> _factory)
        {
            m_calcFactory = _factory;
        }

        public ICaldeLio.IScannerCalculator CreateCalculator()
        {
            var ch = m_calcFactory.CreateChannel();
            return ch;
        }

    }


    /// <summary>
    /// A BasicHttpBinding whose element stack is replaced by CreateBindingElements. The base
    /// class's own encoder and transport settings, such as its MaxReceivedMessageSize, therefore do
    /// not reach the channel; only ReaderQuotas is carried over.
    /// </summary>
    public class CustomHttpBinding : BasicHttpBinding
    {
        /// <summary>
        /// Created once per binding and placed in every stack it returns, so limits set through
        /// MaxMessageSize apply to all channels built from it.
        /// </summary>
        private readonly HttpTransportBindingElement transport;

        public CustomHttpBinding()
            : base()
        {
            transport = new HttpTransportBindingElement();
        }

        /// <summary>
        /// Write-only. It sets both limits on the shared transport to the same value; MaxBufferSize
        /// is an int, so the value is cast.
        /// </summary>
        public long MaxMessageSize
        {
            set
            {
                transport.MaxReceivedMessageSize = value;
                transport.MaxBufferSize = (int)value;
            }
        }

        /// <summary>
        /// The stack is binary encoding over the one shared transport element. The base class's
        /// encoder is left out of the stack; its reader quotas are copied to the binary encoder.
        /// </summary>
        public override BindingElementCollection CreateBindingElements()
        {
            // return message encoding plus http transport
            BinaryMessageEncodingBindingElement be1 = new BinaryMessageEncodingBindingElement();
            // Runs on each call, so quotas changed after construction still reach the encoder.
            ReaderQuotas.CopyTo(be1.ReaderQuotas);
            return new BindingElementCollection(new BindingElement[] { be1, transport });
        }
    }
}
