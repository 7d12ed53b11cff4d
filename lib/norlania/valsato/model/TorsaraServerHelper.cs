/*
 * Static glue for the scanner server process. It reads settings from AppConfig once, builds the
 * three log writers, parses command-line arguments, creates the model, and publishes the model,
 * media, version and engineer objects as WCF services at base URL plus port BasePort+PortIndex.
 * The needed order is InitServerHelper first, which sets Media, the writers and zendenixProvider,
 * then CreateModel, which copies them into the model and starts hosting in the background, then
 * InitializeModel. The exception handlers send crash text to the console, the HWEnv error log and,
 * when media is ready, a file in the media log folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using norlania.lib.log;
using norlania.lib.math;
using norlania.lib.math.scan;
using norlania.lib.system;
using norlania.valsato.ispc;
using norlania.valsato.registry;
using norlania.valsato.media;
using ICaldeLio;
using norlania.valsato.hwpanel;
using melvania.sc.HWCore;
using JetBrains.Annotations;
using melvania.lib.HWEnv;
using CaldeLio;

namespace norlania.valsato.model
{
    static public class TorsaraServerHelper
    {

        #region TorsaraServerHelper public const properties
        /// <summary>
        /// Each setting is read once when the type is initialized, with the default shown used when
        /// AppConfig has no value.
        /// </summary>
        public static bool StartHost = AppConfig.GetBool("SPCServer.StartHost", true);
        public static bool TraceModel = AppConfig.GetBool("SPCServer.TraceModel", false);
        public static int AutoConnectID = AppConfig.GetInt("SPCServer.AutoConnectID", -1);
        public static bool CheckDisk = AppConfig.GetBool("SPCServer.CheckDisk", false);
        /// <summary>
        /// ParseArguments can override it; it shifts both the port and the service path suffix in
        /// GenerateUri.
        /// </summary>
        public static int PortIndex = AppConfig.GetInt("SPCServer.PortIndex", 0);
        public static int BasePort = 8092;
        public static bool AutoConnect = AppConfig.GetBool("SPCServer.AutoConnect", true);
        public static bool RegionSelectDrag = AppConfig.GetBool("SDK.RegionSelectDrag", true);
        public static bool ForceLogsToConsole = AppConfig.GetBool("SDK.ForceLogsToConsole", false);
        public static string URLs = AppConfig.GetString("SPCServer.URLs", "http://127.0.0.1:8092;http://0.0.0.0:8092");
        /// <summary>
        /// Returns a new single-entry array on each read, with no port; GenerateUri appends port
        /// and path.
        /// </summary>
        public static string[] URLsList { get { return new string[] { "http://127.0.0.1" }; } }
        public static bool ActivateEngineer = AppConfig.GetBool("SPCServer.ActivateEngineer", false);

        #endregion


        #region fields

        /// <summary>
        /// Holds the SPCModelSynchronized wrapper set in CreateModel, so hosted calls go through
        /// the wrapper.
        /// </summary>
        public static ISPCModel model;
        public static ISPCMedia Media;
        public static ISPCEngineer Engineer;
        /// <summary>
        /// These stay TextWriter.Null until InitServerHelper replaces them.
        /// </summary>
        public static TextWriter logX = TextWriter.Null;
        public static TextWriter logInf = TextWriter.Null;
        public static TextWriter logError = TextWriter.Null;
        static m_Log wrapperLogX;
        static m_Log wrapperLogError;
        public static m_Log wrapperLogInf;
        public static bool ExitFlag = false;

        private static Action LogMemStats;

        #endregion


        #region methods




        /// <summary>
        /// Argument names are matched to these members ignoring case; empty has no case in
        /// ParseArguments.
        /// </summary>
        [Flags]
        public enum TorsaraHostArgs { empty = 0, ScannerId = 1, PortIndex = 2}



        /// <summary>
        /// Built in InitServerHelper and handed to each model in CreateModel; it stays null if its
        /// construction threw.
        /// </summary>
        static SPCZendenixProviderRegistry zendenixProvider = null;

        /// <summary>
        /// PortIndex 0 gives no suffix, so the default instance keeps plain service paths.
        /// </summary>
        private static string strPortIndex { get { return (PortIndex == 0) ? "" : PortIndex.ToString(); } }

        #region ParseArguments

        /// <summary>
        /// Expects name=value items, with names matched to TorsaraHostArgs ignoring case. Bad
        /// items are logged and skipped, so parsing never throws on content. Later items override
        /// earlier ones.
        /// </summary>
        public static void ParseArguments([NotNull] string[] args)
        {
            TorsaraHostArgs _arg;
            foreach (string arg in args)
            {
                // "a=b=c" splits into three parts and is rejected as bad syntax.
                string[] _tmp = arg.Split('=');

                if (_tmp.Length == 1 && _tmp[0] == "redirect")
                {
                    continue; // leave this to surphografix
                }
                if (_tmp.Length != 2)
                {
                    logInf.WriteLine("Error parsing TorsaraHost parameter - Bad syntax {0}", arg);
                    continue;
                }
                // Enum.TryParse also takes numbers and comma lists: "1=5" is read as ScannerId,
                // and "ScannerId,PortIndex=5" gives the combined value 3, which falls to default.
                bool ok = Enum.TryParse(_tmp[0], true, out _arg);
                if (!ok)
                {
                    logInf.WriteLine("Error parsing TorsaraHost parameter - name not recognized {0}", _tmp[0]);
                    continue;
                }
                switch (_arg)
                {
                    case TorsaraHostArgs.ScannerId:
                        int id;
                        ok = int.TryParse(_tmp[1], out id);
                        if (!ok)
                        {
                            logInf.WriteLine("Error parsing TorsaraHost parameter{0} - Bad syntax {1}", _tmp[0], _tmp[1]);
                            continue;
                        }
                        // This overrides the configured value, and InitializeModel reads it
                        // afterwards to pick a specific scanner.
                        TorsaraServerHelper.AutoConnectID = id;
                        logInf.WriteLine("ScannerID specified in TorsaraHost Arguments {0}", id);
                        break;
                    case TorsaraHostArgs.PortIndex:
                        int index;
                        ok = int.TryParse(_tmp[1], out index);
                        if (!ok)
                        {
                            logInf.WriteLine("Error parsing TorsaraHost parameter{0} - Bad syntax {1}", _tmp[0], _tmp[1]);
                            continue;
                        }
                        // This must happen before createHosts, because GenerateUri reads PortIndex
                        // each time it builds a URI.
                        PortIndex = index;
                        break;
                    default:
                        logInf.WriteLine("Error parsing TorsaraHost parameter - unrecognized parameter {0}", _arg);
                        break;
                }

            }
        }

        #endregion



        /// <summary>
        /// Hooked by SetGlobalExceptions. The console line is always written; the log writers are
        /// used only when both are non-null.
        /// </summary>
        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Console.WriteLine("Unhandled exception caught : " + e);

            if (logInf == null || logX == null) return;

            logInf.WriteLine("Unhandled exception caught : " + e.Message);
            logX.WriteLine("Unhandled exception caught : " + e);
        }





        /// <summary>
        /// The URI's scheme picks the binding; a scheme other than http or net.tcp gets no endpoint
        /// from this method before Open. The ServiceHost(object, ...) constructor hosts the given
        /// instance as a singleton. Any exception during construction or Open is logged and gives
        /// false.
        /// </summary>
        public static bool createHost(string uri, string _serviceMod, Type serviceIntertface, object service, bool useMex, bool bigbuf = false)
        {
            uri = GenerateUri(uri, _serviceMod);
            try
            {
                ServiceHost serviceHost = new ServiceHost(service, new Uri(uri));
                if (uri.StartsWith("http"))
                {
                    var binding = new BasicHttpBinding();
                    if (bigbuf == true)
                    {
                        // 16777216 is 16 × 1024 × 1024 bytes, raising the buffer and message
                        // limits to 16 MiB.
                        binding.MaxBufferSize = 16777216;
                        binding.MaxBufferPoolSize = 16777216;
                        binding.MaxReceivedMessageSize = 16777216;
                    }
                    serviceHost.AddServiceEndpoint(serviceIntertface, binding, "");

                    if (useMex)
                    {
                        ServiceMetadataBehavior smb = new ServiceMetadataBehavior();
                        // The "mex" address is relative, so for ".../ScanMedia" the metadata
                        // endpoint is ".../ScanMedia/mex".
                        smb.HttpGetEnabled = true;
                        serviceHost.Description.Behaviors.Add(smb);
                        serviceHost.AddServiceEndpoint("IMetadataExchange", MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
                    }
                }
                else if (uri.StartsWith("net.tcp"))
                {
                    var binding = new NetTcpBinding();
                    if (bigbuf == true)
                    {
                        binding.MaxBufferSize = 16777216;
                        binding.MaxBufferPoolSize = 16777216;
                        binding.MaxReceivedMessageSize = 16777216;
                    }
                    serviceHost.AddServiceEndpoint(serviceIntertface, binding, "");
                    if (useMex)
                    {
                        ServiceMetadataBehavior smb = new ServiceMetadataBehavior();
                        serviceHost.Description.Behaviors.Add(smb);
                        serviceHost.AddServiceEndpoint("IMetadataExchange", MetadataExchangeBindings.CreateMexTcpBinding(), "mex");
                    }
                }
                serviceHost.Open();
            }
            catch (Exception e)
            {
                logInf.WriteLine("Cannot create host:" + uri);
                logX.WriteLine(e.ToString());
                return false;
            }
            logX.WriteLine("Host Created " + uri);
            return true;
        }

        /// <summary>
        /// Always uses CustomHttpBinding with a 16 MiB message limit; the scheme of the URI is not
        /// checked here.
        /// </summary>
        public static bool createBinaryHost(string uri, string _serviceMod, Type serviceIntertface, object service, bool useMex, bool bigbuf = false)
        {
            uri = GenerateUri(uri, _serviceMod);

            try
            {
                ServiceHost serviceHost = new ServiceHost(service, new Uri(uri));
                serviceHost.AddServiceEndpoint(serviceIntertface, new CustomHttpBinding() { MaxMessageSize = 16777216 }, "");
                serviceHost.Open();
            }
            catch (Exception e)
            {
                logInf.WriteLine("Cannot create host:" + uri);
                logX.WriteLine(e.ToString());
                return false;
            }
            logX.WriteLine("Host Created " + uri);

            return true;
        }

        #region CreateHost

        /// <summary>
        /// Hosts the version reporter, the model as binary, the media and, optionally, the engineer
        /// on each URL. Each host logs its own failure and does not stop the others, and the return
        /// values are not used. It reads model and Media, so CreateModel calls it only after model
        /// is assigned.
        /// </summary>
        public static void createHosts()
        {
            foreach (string url in URLsList)
            {
                createHost(url, "/TorsaraVersion", typeof(ITorsaraVersionReporter), model.VersionReporter, true);
                createBinaryHost(url, "/ScanService", typeof(ISPCModel), model, true, true);
                createHost(url, "/ScanMedia", typeof(ISPCMedia), Media, true);
                
                if (Engineer != null && ActivateEngineer)
                {
                    // When the engineer is an SPCEngineer, it gets the synchronized model before
                    // it is exposed.
                    var _SPCEngineer = Engineer as SPCEngineer;
                    if (_SPCEngineer != null)
                        _SPCEngineer.Model = model;
                    
                    createHost(url, "/ScanEngineer", typeof(ISPCEngineer), Engineer, true);
                }
            }
        }

        #endregion


        public static string GenerateUri(string uriBase, string _service)
        {
            return uriBase + ":" + (BasePort + PortIndex) + _service + strPortIndex;
        }


        #region Exceptions
        /// <summary>
        /// The thread-exception handlers differ only in source; all of them end in
        /// ProcessUnhandledException.
        /// </summary>
        public static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ProcessUnhandledException(e.Exception);
        }


        public static void UIThreadException(object sender, ThreadExceptionEventArgs t)
        {
            ProcessUnhandledException(t.Exception);
        }


        public static void AppDomainOnThreadException(object sender, UnhandledExceptionEventArgs e)
        {
            HWEnv.WriteLine("Unhandled exception1 {0}", e);
            ProcessUnhandledException((Exception)e.ExceptionObject);            
        }

        /// <summary>
        /// The text is taken before the try, so the fallback console write in catch still has it.
        /// </summary>
        private static void ProcessUnhandledException(Exception _e)
        {
            string e = _e.ToString();
            try
            {
                Console.WriteLine("Unhandled exception1 {0}", _e);
                HWEnv.WriteErrorLine("Unhandled exception1 {0}", _e);
                if (Media != null && Media.IsMediaReady())
                {
                    
                    // File names have minute resolution, and File.WriteAllText overwrites, so a
                    // second crash in the same minute replaces the earlier file.
                    string errorlogpath = Path.Combine(Media.GetLogFolder(), DateTime.Now.ToString("yyyy_MM_dd_HH_mm") + ".xelog");
                    File.WriteAllText(errorlogpath, e);
                }
            }
            catch
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Subscribed to ProcessExit in InitServerHelper.
        /// </summary>
        public static void OnExit(object sender, EventArgs eventArgs)
        {

            HWEnv.WriteLine("OnExit");
            // This runs inside ProcessExit; the exit code the process is ending with is kept.
            Environment.Exit(Environment.ExitCode);
        }
        #endregion


        /// <summary>
        /// wrapperLogX exists only after InitServerHelper; before that this throws
        /// NullReferenceException.
        /// </summary>
        public static string GetDiagnosticLogPath()
        {
            return wrapperLogX.GetLogName();
        }

        /// <summary>
        /// Must run before CreateModel and GetDiagnosticLogPath, since they use Media, the writers
        /// and the wrappers set here.
        /// </summary>
        public static void InitServerHelper(string[] args, [NotNull]ISPCMedia _media, bool _console = false)
        {
            Media = _media;

            // The diagnostic xlog is encrypted as EncryptLog.Encrypt decides, and copies to the
            // console only when _console is set.
            wrapperLogX = new m_Log
                              {
                                  LogName = ".xlog",
                                  DateTemplate = "yyyy_MM_dd_HH_mm",
                                  media = Media,
                                  CopyIntoConsole = _console,
                                  Encrypted = EncryptLog.Encrypt,
                              };
            // TextWriter.Synchronized lets the hosting, scanner and exception threads share one
            // writer.
            logX = TextWriter.Synchronized(new PrefixedWriter(new StreamWriter(wrapperLogX)));

            // The info log always copies to the console, and the other wrappers get the xlog
            // wrapper as ForwardStream.
            wrapperLogInf = new m_Log
                                {
                                    LogName = ".log",
                                    DateTemplate = "yyyy_MM_dd_HH_mm",
                                    media = Media,
                                    CopyIntoConsole = true,
                                    Encrypted = false,
                                    ForwardStream = wrapperLogX
                                };
            logInf = TextWriter.Synchronized(new PrefixedWriter(new StreamWriter(wrapperLogInf)));

            wrapperLogError = new m_Log
                                  {
                                      LogName = ".elog",
                                      DateTemplate = "yyyy_MM_dd_HH_mm",
                                      media = Media,
                                      CopyIntoConsole = _console,
                                      Encrypted = false,
                                      ForwardStream = wrapperLogX
                                  };
            logError = TextWriter.Synchronized(new PrefixedWriter(new StreamWriter(wrapperLogError)));

            // The media gets the writers before the readiness checks, so logging done inside those
            // calls has a target.
            Media.LogX = logX;
            Media.LogInf = logInf;
            // Nothing is changed when media is already ready. Otherwise absent media is only
            // logged, write-protected media is marked disconnected, and usable media gets an
            // optional CheckDisk and is marked connected.
            if (!Media.IsMediaReady())
            {
                if (!Media.IsMediaPresent())
                {
                    logInf.WriteLine("Media is not present");
                }
                else if (Media.IsMediaWriteProtected())
                {
                    logInf.WriteLine("Media is Write Protected");
                    Media.SetMediaConnectionState(false);
                }
                else
                {
                    if (CheckDisk) Media.CheckDisk();
                    Media.SetMediaConnectionState(true);
                }
            }

            AssemblyName name = Assembly.GetEntryAssembly().GetName();
            string welcomeinfo = name.Name + ", v" + name.Version;
            if (args.Length > 0)
            {
                string logargs = "Args: " + string.Join(" ", args);
                logInf.WriteLine(logargs);
            }

            ParamsHelper.Init();
            logInf.WriteLine(welcomeinfo);
            // Arguments are parsed after the writers exist, so parse errors reach the info log.
            ParseArguments(args);
            ScannerBase.SetLog(logX, logInf);
            HWEnv.ErrorLog = logError;
            HWEnv.ErrorLogForwarded = true;
            AppDomain.CurrentDomain.ProcessExit += OnExit;
            AppDomain.CurrentDomain.UnhandledException += AppDomainOnThreadException;

            // A failing provider constructor is logged through HWEnv and leaves zendenixProvider
            // null; the xlog path line is then skipped.
            try
            {
                zendenixProvider = new SPCZendenixProviderRegistry { logX = logX };
                logInf.WriteLine("XLog file: {0}", GetDiagnosticLogPath());
            }
            catch (Exception e)
            {

                HWEnv.WriteLine("Exception in InitServerHelper {0}", e);
                
            }
            
        }

        /// <summary>
        /// Returns the plain model, but publishes the synchronized wrapper as the static model that
        /// services use.
        /// </summary>
        public static SPCModel CreateModel(bool _embedded)
        {
            var model = new SPCModel
            {

                logX = logX,
                logInf = logInf,
                logError = logError,
                media = Media,
                zendenixProvider = zendenixProvider,
                logInfWrapper = wrapperLogInf,
                logXWrapper = wrapperLogX,
                logErrorWrapper = wrapperLogError,
                Embedded = _embedded
            };


            var synchronizedModel = new 
                SPCModelSynchronized(model)
            {
                logX = logX,
                logTrc = TraceModel ? logX : null,
                logInf = logInf
            };
           
            // The calculator channel uses the same base URLs as the other services.
            var calcHelper = new CalculatorChannelHelper(URLsList);
            
            TorsaraServerHelper.model = synchronizedModel;
            
            synchronizedModel.SetCalculatorHelper(calcHelper);
            
            if (StartHost)
            {
                // Hosting starts in the background, so CreateModel returns before the services
                // open, and failures there are only logged.
                new Action(() => { createHosts(); }).BeginInvoke(null, null);
            }

            return model;
        }

        public static void InitializeModel(SPCModel spcModel)
        {
            // An ID of 0 or less means a general connect that follows AutoConnect. A positive ID,
            // for example ScannerId=42 from the arguments, calls InitializeModelForID with 42.
            if (AutoConnectID <= 0) spcModel.InitializeModel(logX, logInf, AutoConnect);
            else spcModel.InitializeModelForID(logX, logInf, AutoConnectID);
        }

        public static void SetGlobalExceptions()
        {
            var currentDomain = AppDomain.CurrentDomain;
            // This adds a second UnhandledException handler next to the one InitServerHelper adds;
            // both run.
            currentDomain.UnhandledException += UnhandledExceptionHandler;
        }


        #endregion
    }

}
