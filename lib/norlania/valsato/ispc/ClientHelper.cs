/*
 * Static helper that connects the client to the scan server and manages WiFi settings, with all
 * state held in static fields shared by every caller. InitializeClientHelper reads trailing slash
 * switches from the command line to get the port index, an explicit URL and a test flag.
 * ConnectModel then tries the command-line URL, or each space-separated address in ServerUrl in
 * turn. For each address it opens a version channel first and opens the scan-model channel only
 * when the server reports the expected interface version. The address that passed the version
 * check goes into Connected_Url, which CreateCalculatorHelper later builds on, so that call
 * belongs after a successful connect. The WiFi part copies the WiFiSettings preference section
 * into static fields and a shared WiFi manager: SyncUpWiFiSettings reads the section, and
 * SyncDownWiFiSettings writes and saves it.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using norlania.lib.math.scan;
using ICaldeLio;
using melvania.lib.Interfaces;
using norlania.lib.wifi;
using melvania.lib.Winc;
using System.Collections.Generic;
using melvania.lib.RSParm;
using System.IO;
using ThreadState = System.Threading.ThreadState;
using System.Reflection;

namespace norlania.valsato.ispc
{
    static public class ClientHelper
    {
        public static bool IsRemote = true;
        /// <summary>
        /// Each service endpoint listens on BasePort plus the port index; GenerateEP does the
        /// addition.
        /// </summary>
        public static int BasePort = 8092;          //base port for connection as a single non-zero cmd-line argument 
        /// <summary>
        /// May hold several addresses separated by single spaces; ConnectModel and IsLocalHost
        /// split on ' ' and try each entry in order.
        /// </summary>
        public static string ServerUrl =                   // URL of the server
            norlania.lib.system.AppConfig.GetString("TorsaraServer.URL", "http://192.168.123.1");

        /// <summary>
        /// Set from the /PortIndex switch; GenerateEP adds it to BasePort and appends it to the
        /// service name.
        /// </summary>
        private static int s_PortIndex = 0;         //index of the port
        /// <summary>
        /// Address currently being tried. ConnectModel overwrites it for each candidate, so after a
        /// failed loop it holds the last one tried. CreateMediaProxy builds its endpoint from it.
        /// </summary>
        public static string s_Url = "http://localhost";
        /// <summary>
        /// Null until a version check succeeds. It is set even if opening the scan-model channel
        /// fails afterwards.
        /// </summary>
        public static string Connected_Url = null;

        /// <summary>
        /// Writer behind Log. Each call of the three-argument ConnectModel replaces it with its own
        /// writer.
        /// </summary>
        static private System.IO.TextWriter s_Output = TextWriter.Null;

        /// <summary>
        /// Value of the /URL switch. When non-empty it replaces ServerUrl as the only address
        /// tried.
        /// </summary>
        private static string m_CMDUrls = "";
        /// <summary>
        /// Set by /test. Connection attempts then stop right after creating the channel factories,
        /// so no channel is opened.
        /// </summary>
        public static bool m_Test = false;

        /// <summary>
        /// Checks only the command-line URL when one was given. Otherwise returns true if any
        /// ServerUrl entry is a local address.
        /// </summary>
        public static bool IsLocalHost()
        {
            if (!String.IsNullOrEmpty(m_CMDUrls))
                return IsLocalHost(m_CMDUrls);


            string[] addrs = ServerUrl.Split(' ');
            foreach (string s in addrs)
                if (IsLocalHost(s))
                    return true;

            return false;
        }
        /// <summary>
        /// A connection is attempted only when WiFi is connected or the server is on this machine.
        /// </summary>
        public static bool IsConnectionPossible()
        {
            bool wifi = WiFiManager.State == WIFI_STATE.CONNECTED;
            if (wifi)
                return true;
            else
                return IsLocalHost();
        }

        /// <summary>
        /// Exact, case-sensitive comparison, so a trailing slash or a port number makes the address
        /// count as not local.
        /// </summary>
        static bool IsLocalHost(string _s)
        {
            return string.Equals(_s, "http://127.0.0.1") ||
                   string.Equals(_s, "http://localhost");
        }
        //use for the version check and the client initialization in the main apps 
        public static ISPCModel ConnectModel(TextWriter _output)
        {
            // WiFi state is sampled once, before any candidate is tried.
            bool wifi = WiFiManager.State == WIFI_STATE.CONNECTED;
            
            ISPCModel model = null;
            int errcode = 0;
            string emsg = "";
            string[] adresses ;

            try
            {
                // No /URL switch was given, so the configured address list is used.
                if (string.IsNullOrEmpty(m_CMDUrls))
                {
                    adresses = ServerUrl.Split(' ');
                    foreach (string adre in adresses)
                    {
                        // The inner ConnectModel reads s_Url, so it must be set before each
                        // attempt.
                        s_Url = adre;
                        if (wifi || IsLocalHost(adre))
                        {
                            model = ConnectModel(_output, out emsg, out errcode); // We try to connect when WiFi is on or When running with local host.
                        }
                        // The first address that yields a model wins; later addresses are not
                        // tried.
                        if (model != null)
                            break;
               
                    }//end-foreach
                    if (model == null && !m_Test)     //no more subnets
                        return null;

                }//end-if
                else
                {
                    // Only this address is tried; the configured list is ignored.
                    s_Url = m_CMDUrls;
                    if (wifi || IsLocalHost(s_Url))
                    {
                        model = ConnectModel(_output, out emsg, out errcode);
                    }
                    if (model == null && !m_Test)
                    {
                        _output.WriteLine("Failed connecting to model  at {0}", m_CMDUrls);
                        return null;
                    }
                }//end-else

            }
            catch (Exception e)
            {
                // Any exception from the attempts ends the whole call with null after logging its
                // message.
                _output.WriteLine("Exception during client initialization {0}", e.Message);
                return null;
            }

            return model;   

        }

        /// <summary>
        /// Resets the test flag, prints the entry assembly name and version, then applies the
        /// parsed switches. The caller's args array loses its trailing switches. Returns true only
        /// when ParseSwitches rejected a switch. Otherwise it returns false, also after an
        /// exception, which is only logged.
        /// </summary>
        public static bool InitializeClientHelper(ref string[] _args, TextWriter _output, out int portindex)
        {
            portindex = 0;
            m_Test = false;

            AssemblyName assemblyName;
            List<switchInstance> switchInstances;
            try
            {
                assemblyName = Assembly.GetEntryAssembly().GetName();
                _output.WriteLine(" " + assemblyName.Name + ", " + assemblyName.Version);
                // On a parse error no switch values are applied, so the port index and URL keep
                // their earlier values.
                if (!ParseSwitches(_output, ref _args, out switchInstances))
                    //WARNING if false the ParseSwitches already writes the errors 
                    return true;
                if (switchInstances.Count > 0)
                {
                    foreach (switchInstance sw in switchInstances)
                        switch (sw.switchName)
                        {
                            case CmdSwitches.PortIndex:
                                // Stored both in the out value for the caller and in s_PortIndex
                                // for building endpoints.
                                portindex = (int)sw.switchArg;
                                s_PortIndex = portindex;
                                break;
                            case CmdSwitches.URL:
                                m_CMDUrls = (string)sw.switchArg;
                                break;
                            case CmdSwitches.test:
                                m_Test = true;
                                break;
                        }
                }

            }
            catch (Exception e)
            {
                _output.WriteLine("Exception during Helper init {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Names are matched case-insensitively against the text between '/' and '='.
        /// </summary>
        public enum CmdSwitches
        {
            PortIndex,
            test,
            URL
        }
        /// <summary>
        /// switchArg holds a boxed int for PortIndex, a string for URL and null for test.
        /// </summary>
        public struct switchInstance
        {
            public CmdSwitches switchName;
            public object switchArg;
        }

        /// <summary>
        /// Switches are taken only from the end of the argument list; scanning from the back stops
        /// at the first entry that does not start with '/'. Example: {"a", "/PortIndex=2", "/test"}
        /// leaves {"a"} in _args and handles "/test" before "/PortIndex=2". On the first bad switch
        /// it writes a message and returns false. Otherwise it returns true, including when there
        /// are no switches.
        /// </summary>
        public static bool ParseSwitches(TextWriter _output, ref string[] _args, out List<switchInstance> switchInstances)
        {
            switchInstances = new List<switchInstance>();
            if (_args == null || _args.Length == 0)
                return true;
            List<string> _switches = new List<string>();
            string sw;

            while (true)
            {
                if (_args.Length == 0)
                    break;
                sw = _args.Last();
                if (string.IsNullOrEmpty(sw) || !sw.StartsWith("/"))
                    break;
                _switches.Add(sw);
                // Shrinking the caller's array by reference is how the switches are removed from
                // the arguments it sees.
                Array.Resize<string>(ref _args, _args.Length - 1);
            }

            if (_switches.Count() == 0)
                return true;

            foreach (string s in _switches)
            {
                //1-check syntax
                string[] swname = s.Substring(1).Split('=');
                // More than one '=' is rejected, so a switch value cannot itself contain '='.
                if (swname.Length > 2)
                {
                    _output.WriteLine("Wrong syntax {0}", s);
                    return false;
                }
                //2-check swithname
                CmdSwitches swnm;
                // ignoreCase is true, so /portindex=1 and /PORTINDEX=1 are both accepted.
                bool ok = Enum.TryParse(swname[0], true, out swnm);

                if (!ok)
                {
                    _output.WriteLine("Unrecognized switch"+s);
                    return false;
                }

                //3-Check syntax, parse for value type and check for errors , save value;
                switch (swnm)
                {

                    case CmdSwitches.PortIndex:
                        // PortIndex needs a value, and the text after '=' must parse as an int;
                        // negative values parse too.
                        if (swname.Length != 2)
                        {
                            _output.WriteLine("Wrong portindex syntax {0}", s);
                            return false;
                        }
                        int pi = 0;
                        if (!int.TryParse(swname[1], out pi))
                        {
                            _output.WriteLine("Wrong portindex syntax {0}", swname[1]);
                            return false;
                        }
                        object pn = pi;
                        switchInstances.Add(
                            new switchInstance
                            {
                                switchName = swnm,
                                switchArg = pn
                            });
                        break;
                    case CmdSwitches.URL:
                        // URL needs a value, which is stored as given without checking that it is
                        // a well-formed address.
                        if (swname.Length != 2)
                        {
                            _output.WriteLine("Wrong URL syntax {0}", s);
                            return false;
                        }
                        switchInstances.Add(
                            new switchInstance
                            {
                                switchName = swnm,
                                switchArg = swname[1]
                            });
                        break;
                    case CmdSwitches.test:
                        // test takes no value, so /test=1 is rejected.
                        if (swname.Length != 1)
                        {
                            _output.WriteLine("Wrong test syntax {0}", s);
                            return false;
                        }
                        switchInstances.Add(
                            new switchInstance
                            {
                                switchName = swnm
                            });
                        break;
                    default:
                        break;
                }//end-switch
            }//end-foreach
            return true;
        }

        /// <summary>
        /// Builds base:port/service followed by the index. Example with BasePort 8092 and service
        /// "/ScanService": base B with index 2 gives B:8094/ScanService2, and index 0 gives
        /// B:8092/ScanService with no suffix.
        /// </summary>
        private static EndpointAddress GenerateEP(string uriBase, string service, int portindex)
        {
            string index = ((portindex == 0) ? "" : portindex.ToString());
            string uri = uriBase + ":" + ((BasePort + portindex).ToString()) + service + index;
            return new EndpointAddress(uri);
        }

        /// <summary>
        /// Text SOAP binding used for the version, calculator and media services. Reader quotas are
        /// raised to the maximum, and received messages are capped at 16 MiB.
        /// </summary>
        private static BasicHttpBinding CreateBinding(bool bigbuf)
        {
            BasicHttpBinding b = new BasicHttpBinding();
            // Specify that we want to allow SOAP messages of maximal length
            // Otherwise we cannot get more than 512K.
            b.MaxReceivedMessageSize = 16777216L; //16 * 1024 * 1024
            // Override our quota limits to maximal length so we can send large total message size
            // otherwise we cannot get more than 64K.
            b.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            b.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            b.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            // Without bigbuf the binding keeps its default buffer sizes.
            if (bigbuf)
            {
                b.MaxBufferSize = 16777216; //16 * 1024 * 1024;
                b.MaxBufferPoolSize = 16777216L; // 16L * 1024 * 1024;
            }

            return b;
        }

        /// <summary>
        /// Binary-encoded binding for the scan-model channel. Its 16 MiB limit goes through
        /// CustomHttpBinding.MaxMessageSize, which sets both the received-message size and the
        /// buffer size.
        /// </summary>
        private static CustomHttpBinding CreateBinaryBinding()
        {
            // Specify that we want to allow SOAP messages of maximal length
            // Otherwise we cannot get more than 512K.
            CustomHttpBinding b = new CustomHttpBinding();
            // Override our quota limits to maximal length so we can send large total message size
            // otherwise we cannot get more than 64K.
            b.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            b.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            b.MaxMessageSize = 0x1000000; //16 * 1024 * 1024;
            return b;
        }

        /// <summary>
        /// ConnectModel overwrites this with its writer argument, so a value set here lasts only
        /// until the next connect attempt.
        /// </summary>
        public static TextWriter Log
        {
            set { s_Output = value; }
            get { return s_Output; }
        }

        public static TextWriter LogInf { get; set; }

        //errcode:  
        //0   no error 
        //1   Error creating channél1 factory
        //2   Error opening channel1
        //3   Channel was not opened
        //4   Versions Mismatch
        //5   Error in call to get interface version
        //6   Channel2 was not opened
        //7   Error opening channel2
        //8   Exception in call to get interface version
        public static ISPCModel ConnectModel(TextWriter _output, out string _emsg, out int errcode)
        {
            // Connects in a fixed order. It builds both channel factories and channels, opens the
            // version channel and asks for the interface version. Then it opens the scan-model
            // channel and makes a first call, GetState, on it. Each failing step returns null with
            // its own errcode and _emsg. Endpoint-not-found, server-busy and timeout errors from
            // the version call return null with errcode 0 and an empty message, so the outer loop
            // simply moves on to the next address.
            errcode = 0;
            _emsg = "";
            ISPCModel cl = null;
            ITorsaraVersionReporter versionClient;
            IClientChannel iChan = null;
            Uri uri = null;
            Uri Vuri = null;

            // Redirects Log for all later writes, including the one in the version-call handler
            // below.
            s_Output = _output;
            var vers = -1;

            //first channel to check for version mismatch 
            try
            {
                // Creating a channel does not contact the server; the first network traffic is the
                // Open call further down.
                EndpointAddress addr1 = GenerateEP(s_Url, "/TorsaraVersion", s_PortIndex);
                Vuri = addr1.Uri;
                BasicHttpBinding b = CreateBinding(false);
                var chan = new ChannelFactory<ITorsaraVersionReporter>(b, addr1);
                versionClient = chan.CreateChannel();

                EndpointAddress addr2 = GenerateEP(s_Url, "/ScanService", s_PortIndex);
                uri = addr2.Uri;
                CustomHttpBinding customBinding = CreateBinaryBinding();
                var chanf = new ChannelFactory<ISPCModel>(customBinding, addr2);
                cl = chanf.CreateChannel();
            }
            catch (Exception e)
            {
                _emsg = string.Format("Error creating channel factories: {0}", e.Message);
                errcode = 1;
                return null;
            }
            // Test mode stops here, before any channel is opened.
            if (m_Test) return null;
            CommunicationState iChanState;
            try
            {
                iChan = (IClientChannel)versionClient;
                iChan.Open(); //throws exception
                iChanState = iChan.State;
            }
            catch (Exception e)
            {
                _emsg = string.Format("Error Opening channel for Torsara Version Reporter: {0}", e.Message);
                errcode = 2;
                return null;
            }

            // A state other than Opened is reported as errcode 3, separately from the exception
            // case.
            if (iChanState != CommunicationState.Opened)
            {
                _emsg = string.Format("Error Opening channel for Torsara Version Reporter: {0}", iChanState);
                errcode = 3;
                return null;
            }

            try
            {
                try
                {
                    vers = versionClient.InterfaceVersion();
                }
                catch (Exception e)
                {
                    if (e is EndpointNotFoundException || e is ServerTooBusyException || e is TimeoutException) return null;
                    else
                    {
                        Log.WriteLine("Exception trying to connect to version server {0}", e.Message);
                        errcode = 8;
                        return null;
                    }
                }
                // The server's interface version must equal the one this client is built for, 17;
                // any other value refuses the connection with errcode 4.
                if (vers != 17)
                {
                    // The mismatch message is printed once per run of mismatches. A later
                    // successful check clears the flag, so a new mismatch is printed again.
                    if (!BadVersionPrinted) //print warning once 
                    {
                        string msg = string.Format("Interface versions Mismatch. Client version {0} Server Version {1}",
                                                        17, vers);
                        _output.WriteLine(msg);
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
            catch (Exception e)
            {
                _emsg = e.Message;
                errcode = 5;
                return null;
            }

            // Recorded before the scan-model channel is opened, so it stays set even if the steps
            // below fail.
            Connected_Url = s_Url;
            _output.WriteLine("Connected to Torsara Version server {0}", Vuri);
            try
            {
                iChan = (IClientChannel)cl;
                iChan.Open();
                iChanState = iChan.State;
                if (iChanState == CommunicationState.Opened)
                {
                    // A first real call on the model channel. If it throws, the connection is
                    // reported as errcode 7.
                    cl.GetState();
                }
                else
                {
                    _emsg = string.Format("Cannot open channel to Torsara Service server {0}:", uri);
                    errcode = 6;
                    return null;
                }
            }
            catch (Exception e)
            {
                _emsg = string.Format("Cannot connect Torsara Service server {0}: Error :{1}", uri, e.Message);
                errcode = 7;
                return null;
            }
            _emsg = "";
            errcode = 0;
            _output.WriteLine("Connected to Torsara Service server {0} Interface version {1}", uri, vers);
            return cl;
        }

        /// <summary>
        /// Uses Connected_Url, so it needs an earlier ConnectModel that passed the version check.
        /// Only the factory is created here; each CreateCalculator call on the result makes its own
        /// channel.
        /// </summary>
        public static CalculatorClientHelper CreateCalculatorHelper()
        {
            BasicHttpBinding b = CreateBinding(false);

            EndpointAddress addr = GenerateEP(Connected_Url, "/CalculatorService", s_PortIndex);
            var chanf = new ChannelFactory<IScannerCalculator>(b, addr);
            return new CalculatorClientHelper(chanf);
        }

        //Connect to media-related functions
        public static ISPCMedia CreateMediaProxy()
        {
            // Uses s_Url, the address last tried, not Connected_Url.
            BasicHttpBinding b = CreateBinding(false);

            EndpointAddress addr = GenerateEP(s_Url, "/ScanMedia", s_PortIndex);
            var chanf = new ChannelFactory<ISPCMedia>(b, addr);

            // Media services are optional
            ISPCMedia mr = null;
            // Failures are swallowed. The result is null if channel creation throws; otherwise the
            // channel is returned even when Open failed.
            try
            {
                mr = chanf.CreateChannel();
                IClientChannel channel = (IClientChannel)mr;
                channel.Open();
            }
            catch { }

            return mr;
        }

        /// <summary>
        /// Returns the name of the first stored SSID marked Auto. It returns an empty string when
        /// none is marked or no list is loaded.
        /// </summary>
        public static string AutoConnectSSID()
        {
            if (SSIDS == null) return "";
            foreach (var ssid in SSIDS)
            {
                if (ssid.Auto) return ssid.Name;
            }
            return "";
        }

        //read from settings
        private static SSID[] getUserSSDs()
        {
            // Each subsection of WiFiSettings is one SSID named by the subsection, with
            // AUTOCONNECT and EXACT stored as strings.
            IVParams section = ((VParams)Preferences.Prefs).GetSection("WiFiSettings");
            int aNumSections = section.SubSections.AllSections.Length;
            // No subsections gives null rather than an empty array; the readers of SSIDS check for
            // null.
            if (aNumSections == 0) return null;
            string[] aNames = new string[aNumSections];
            string[] aAuto = new string[aNumSections];
            string[] aExact = new string[aNumSections];
            int index = 0;
            foreach (var item in section.SubSections.AllSections)
            {
                aNames[index] = item;
                aAuto[index] = (string)(((IParams)section.GetSection(item))["AUTOCONNECT"]);
                aExact[index] = (string)(((IParams)section.GetSection(item))["EXACT"]);
                index++;
            }
            // bool.Parse throws on a missing or non-boolean value. SyncUpWiFiSettings catches that
            // and keeps the previous SSIDS.
            return aNames == null ? null :
                    Enumerable.Range(0, aNames.Length).Select(i => new SSID() { Name = aNames[i], Auto = bool.Parse(aAuto[i]), Exact = bool.Parse(aExact[i]) }).ToArray();
        }

        /// <summary>
        /// Routes the WiFi manager's log output to the given writer; MWifiManager must already be
        /// assigned.
        /// </summary>
        public static void SetWiFiLog(LogWrite wr)
        {
            MWifiManager.Writer = wr;

        }
        /// <summary>
        /// Loads the SSID list and the four flags from preferences into the static fields, then
        /// reinitializes the WiFi manager. Any exception is swallowed: fields read before the
        /// failure keep their new values, and Init is not called.
        /// </summary>
        public static void SyncUpWiFiSettings()
        {
            try
            {
                SSIDS = getUserSSDs();
                DisconnectCurrent = (bool)(((IParams)((VParams)Preferences.Prefs).GetSection("WiFiSettings"))["DisconnectCurrent"]);
                CheckPing = (bool)(((IParams)((VParams)Preferences.Prefs).GetSection("WiFiSettings"))["CheckPing"]);
                OAD = (bool)(((IParams)((VParams)Preferences.Prefs).GetSection("WiFiSettings"))["OAD"]);
                RECONNECT = (bool)(((IParams)((VParams)Preferences.Prefs).GetSection("WiFiSettings"))["RECONNECT"]);

                MWifiManager.Init(SSIDS, CheckPing, DisconnectCurrent);
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Does nothing when no manager has been assigned.
        /// </summary>
        public static void Stop()
        {
            if (MWifiManager != null)
                MWifiManager.Stop();
        }
        public static void Disconnect()
        {
            MWifiManager.Disconnect();
        }
        //write to settings 
        public static void SyncDownWiFiSettings(SSID[] _SSIDS, bool _OAD, bool _RECONNECT, bool _DisconnectCurrent, bool _CheckPing)
        {
            // Inverse of SyncUpWiFiSettings. It updates the static fields and rewrites the
            // WiFiSettings section, storing the flags as booleans and one subsection per SSID with
            // string AUTOCONNECT and EXACT. It then saves ProcessingPrefs.xml in the application
            // directory and reinitializes the manager. Exceptions are swallowed, so a failure
            // part-way leaves the section partly rewritten and unsaved.
            try
            {
                SSIDS = _SSIDS;
                DisconnectCurrent = _DisconnectCurrent;
                CheckPing = _CheckPing;
                OAD = _OAD;
                RECONNECT = _RECONNECT;
                var wifis = ((VParams)Preferences.Prefs).GetSection("WiFiSettings");
                wifis["OAD"] = OAD;
                wifis["RECONNECT"] = RECONNECT;
                wifis["DisconnectCurrent"] = DisconnectCurrent;
                wifis["CheckPing"] = CheckPing;
                // All existing SSID subsections are dropped first, so networks missing from the
                // new list do not remain.
                foreach (var item in wifis.SubSections.AllSections)
                {
                    wifis.SubSections.Remove(item);
                }

                for (int i = 0; i < SSIDS.Length; i++)
                {
                    var aName = SSIDS[i].Name;
                    var aAuto = SSIDS[i].Auto.ToString();
                    var aExact = SSIDS[i].Exact.ToString();
                    VParams aVParams = new VParams(aName, default(Guid), "");
                    aVParams["AUTOCONNECT"] = aAuto;
                    aVParams["EXACT"] = aExact;
                    wifis.SubSections.Add(aVParams);
                }
                ((Params)Preferences.Prefs).Save(System.IO.Path.Combine(Preferences.ApplicationDirectory, "ProcessingPrefs.xml"));
                MWifiManager.Init(SSIDS, CheckPing, DisconnectCurrent);

            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Returns visible network names that start with the name of a stored SSID whose Exact flag
        /// is off. Example: a stored "Lab" with Exact false and visible "Lab-2" and "Office" gives
        /// ["Lab-2"]. Exact entries never contribute, and a name matching two stored prefixes
        /// appears twice.
        /// </summary>
        public static List<string> WiFiFiltered()
        {
            var aWifis = MWifiManager.getVisibleWifi();
            var tmp = new List<string>();

            // Names are merged across all keys of the visible-WiFi map, without duplicates.
            foreach (var item in aWifis.Keys)
            {
                foreach (var ap in aWifis[item]) //in case exact flag is off, we need to collect similar ssids
                {
                    if (!tmp.Contains(ap)) tmp.Add(ap);
                }
            }
            var aZombiList = new List<string>();
            // With no stored SSIDs the result is an empty list.
            if (SSIDS == null) return aZombiList;
            foreach (var se in tmp) //in case exact flag is off, we need to collect similar ssids
            {
                foreach (var item in SSIDS)
                {
                    if (!item.Exact && se.StartsWith(item.Name))
                    {
                        aZombiList.Add(se);
                    }
                }
            }
            return aZombiList;
        }
        /// <summary>
        /// Reads the static WiFiManager state, not the instance held in MWifiManager.
        /// </summary>
        public static WIFI_STATE State { get { return WiFiManager.State; } }
        public static string ConnectedSSID { get { return MWifiManager.ConnectedSSID; } }

        /// <summary>
        /// Filled by SyncUpWiFiSettings or SyncDownWiFiSettings and passed to MWifiManager.Init.
        /// </summary>
        public static SSID[] SSIDS = null;
        public static bool DisconnectCurrent = true;
        public static bool CheckPing = false;
        public static bool OAD = true;
        public static bool RECONNECT = true;

        private static norlania.lib.wifi.WiFiManager m_wifi_manager = null;
        /// <summary>
        /// Must be set by the application before the WiFi calls; only Stop checks it for null.
        /// </summary>
        public static norlania.lib.wifi.WiFiManager MWifiManager
        {
            get { return ClientHelper.m_wifi_manager; }
            set { ClientHelper.m_wifi_manager = value; }
        }

        /// <summary>
        /// Installs the delegate the WiFi manager calls to get a password; MWifiManager must
        /// already be assigned.
        /// </summary>
        public static void SetPassDialog(Func<String, String> deleg)
        {
            MWifiManager.GetPass = deleg;
        }

        /// <summary>
        /// Set on a version mismatch and cleared when a later version check succeeds.
        /// </summary>
        public static bool VersionMismatch = false;
        static bool BadVersionPrinted = false;

    }

    /// <summary>
    /// Holds one channel factory and hands out a new channel on each CreateCalculator call;
    /// channels are neither opened nor closed here.
    /// </summary>
    public class CalculatorClientHelper : ICalculatorClientHelper
    {
        private readonly ChannelFactory<IScannerCalculator> m_calcFactory;
        public CalculatorClientHelper(ChannelFactory<IScannerCalculator> _factory)
        {
            m_calcFactory = _factory;
        }
        public IScannerCalculator CreateCalculator()
        {
            return m_calcFactory.CreateChannel();
        }
    }
    public interface ICalculatorClientHelper
    {
        IScannerCalculator CreateCalculator();
    }
}
