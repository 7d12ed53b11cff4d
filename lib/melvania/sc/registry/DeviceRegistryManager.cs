/*
 * Loads a scanner configuration registry from an XML file, or from an embedded resource when the
 * file is missing or unreadable, and keeps its scanners in a ScannerList that Add and AddScanner
 * extend and Save writes back. The constructor stores the environment in a static field before
 * anything else, since Init, ConfigFromResource and Save read paths from it, and every instance
 * shares that field. Static helpers turn a scanner parameter file into a one-scanner
 * ConfigRegistry: they load and verify the file, take its identification, build registry XML and
 * deserialize it. Verification messages go through static counter and log fields that
 * GetScannerIdentification resets on each call.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using melvania.lib.Gen;

namespace melvania.sc.registry
{
	public class DeviceRegistryManager
	{
        // Scanners registry manager currently only manages scanners
        // in this version.
        public const int cbScanner = 0x0001;
        
		/// <summary>
		/// Each constructor overwrites this, so every instance and outside readers such as getrpr
		/// see the environment of the last manager constructed.
		/// </summary>
		public static norlania.lib.system.IEnvironmentDescription EnvDescription = null;
		
		/// <summary>
		/// Stays null when no file could be read, which sends Init down the resource path.
		/// </summary>
		private ConfigRegistry	m_crConfiguration;
		/// <summary>
		/// Built from the registry's Scanners array by Initialize and copied back into it by
		/// SyncDownConfig before each save.
		/// </summary>
		private ScannerList		m_slScanners;
		
		private TextWriter			m_out = null;

        public DeviceRegistryManager(TextWriter _out, norlania.lib.system.IEnvironmentDescription env )
		{
			LogWin.Default.Log.WriteLine("Using Registry Manager at path {0}", env.RegistryFilePath);
			
			// Set before Init because Init reads the registry paths from it.
			EnvDescription = env;

			Init(_out);
		}

		private void Init(TextWriter _out)
		{
			m_out = _out;
			if( File.Exists( EnvDescription.RegistryFilePath ) )
			{
				// A read or parse failure is logged and swallowed, which leaves the configuration
				// null so the resource fallback below runs.
				try
				{		
					StreamReader sr = new StreamReader( EnvDescription.RegistryFilePath );
					m_crConfiguration = ReadConfigRegistry(sr);
				}
				catch (Exception ex)
				{
					LogWin.Default.LogEx.WriteLine("The DeviceRegistryManager configuration file cannot be found or is corrupted.");
					LogWin.TraceError(ex);
				}
				
			}
			if( m_crConfiguration == null )
			{
                ConfigFromResource();
			}
			else
			{
                Initialize();
			}
		}

		public void ConfigFromResource( )
        {
            LogWin.Default.LogEx.WriteLine("Creating DeviceRegistry from resource");
			// A configuration that is already loaded is kept; only a null one is read from the
			// embedded resource named by RegistryFileName, and a failure there ends construction
			// with an ApplicationException.
			if( m_crConfiguration == null )
			{
				try
				{
					m_out.WriteLine("Device registry not found at {0}; \n\t loading from resource...", EnvDescription.RegistryFilePath );

					StreamReader sr = new StreamReader( GRes.ResourceStream( typeof(DeviceRegistryManager), EnvDescription.RegistryFileName ) );
					m_crConfiguration = ReadConfigRegistry(sr);
				}
				catch( Exception ex )
				{
					throw new ApplicationException( "The configuration file cannot be found or is corrupted.", ex );
				}
			}
			Initialize();
			// The resource copy is written to disk only when the registry folder does not exist
			// yet; if the folder exists but the file does not, nothing is written until Save.
			if( !Directory.Exists( EnvDescription.RegistryFolderPath ) )
			{
				Directory.CreateDirectory( EnvDescription.RegistryFolderPath );
				XmlTextWriter xmlout = new XmlTextWriter( new StreamWriter( EnvDescription.RegistryFilePath ) );
				xmlout.IndentChar = ' ';
				xmlout.Indentation = 2;
				xmlout.Formatting = Formatting.Indented;
				XmlSerializer xs = new XmlSerializer( typeof( ConfigRegistry ) );
				xs.Serialize( xmlout, m_crConfiguration );
				xmlout.Close();
			}
		}

		public static ConfigRegistry ReadConfigRegistry( StreamReader sr )
		{
			XmlTextReader xmlin = new XmlTextReader( sr );
			// Closed also when the file does not read (one being written, say): the reader left
			// open would keep the registry file from being saved.
			try
			{
				XmlSerializer serializer = new XmlSerializer( typeof( ConfigRegistry ) );
				return (ConfigRegistry)serializer.Deserialize( xmlin );
			}
			finally
			{
				xmlin.Close();
			}
		}

		private static int ecnt = 0;
		private static System.IO.TextWriter log = null;
		/// <summary>
		/// Messages above level 1 count as errors and raise the shared counter; the rest are logged
		/// as warnings with the current count, so a warning after two errors reads "2. Warning:
		/// ...". Nothing is logged while log is null.
		/// </summary>
		private static void vfyhandler(object sender, zendenix.verify.VfyEventArgs fe)
		{
			// increment error counter if error, only
			//
			if (fe.level > 1)
			{
				++ecnt;
				if (log != null)
					log.WriteLine(ecnt.ToString() + ". Error: " + fe.message);
				return;
			}
			if (log != null)
				log.WriteLine(ecnt.ToString() + ". Warning: " + fe.message);
		}

		public static XmlTextReader CreateFromZendenix( string sPrv, bool bChkErr, TextWriter tw )
		{
			// Any exception from loading, parsing or verifying the parameter file passes to the
			// caller; verification errors only produce a warning on tw.
			melvania.lib.RelPRV.ScannerIdentification ent = GetScannerIdentification(sPrv, tw);

			string sScanPs   = ent.ProcessingClass;
			string sScanId   = ent.ScannerId;
			string sScanGuid = ent.ScannerLabel;
			// A label abc becomes {abc}.
			sScanGuid = "{" + sScanGuid + "}"; 

			string sScanType = "Torsara";
			if (ent.DeflectionSystem == melvania.lib.RelPRV.DEFLECTIONSYSTEM.HiSpeed)
			{
				sScanType = "TorsaraHS";
			}

			// Only the file name goes into the registry, so C:\data\s.prv becomes s.prv;
			// GetScannerParamsFile later joins this name to the registry folder.
			sPrv = Path.GetFileName(sPrv);

			string strContent = 
					"<ConfigRegistry xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns='urn:dorleno.com:ralvivikControl'>" +
					"<Scanners>" +
					"\t<Scanner guid='" + sScanGuid + "' name='NORLANIA-SC' type='" + sScanType + "' id='" + sScanId + "'>" +
					"<ScannerBaseConfig file='" + sPrv + "' ps='" + sScanPs + "'/>" +
					"</Scanner>" +

					"</Scanners>" +
					"</ConfigRegistry>";
			// Create other needed namespaces - NameTable gets a new XmlNamespaceManager.
			NameTable nt = new NameTable();
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);

			// Create the XmlParserContext.
			XmlParserContext context = new XmlParserContext(null, nsmgr, 
															null, XmlSpace.None);
			
			// Create the reader.
			XmlTextReader reader = 
				new XmlTextReader(
								strContent, 
								XmlNodeType.Element,
								context);
			return reader;
		}
		/// <summary>
		/// Builds the same one-scanner entry as CreateFromZendenix, but directly as objects instead
		/// of through XML.
		/// </summary>
		public static ScannerType CreateScannerEntry(string sZendenix, TextWriter tw)
		{
			melvania.lib.RelPRV.ScannerIdentification ent = GetScannerIdentification(sZendenix, tw);
			
			string sScanType = "Torsara";
			sZendenix = Path.GetFileName(sZendenix);
			
			RsFileType rsFile = new RsFileType();
			rsFile.file = sZendenix;
			rsFile.ps = ent.ProcessingClass;

			if (ent.DeflectionSystem == melvania.lib.RelPRV.DEFLECTIONSYSTEM.HiSpeed)
			{
				sScanType = "TorsaraHS";
			}

			ScannerType sc = new ScannerType();                             
			sc.guid = "{" + ent.ScannerLabel + "}"; 
			sc.id = ent.ScannerId;
			sc.name = "NORLANIA-SC";
			sc.type = sScanType;

			sc.ScannerBaseConfig = rsFile;
			
			return sc;
		}
		
		public static melvania.lib.RelPRV.ScannerIdentification GetScannerIdentification(string sZendenix, TextWriter tw)
		{
			// The loaded XML text is parsed twice: once into RelPrvContent for the identification
			// and once into an XmlDocument for verification.
			string sPRVFile = melvania.lib.Gen.Crunch.Load(sZendenix, "<?xml");
			melvania.lib.RelPRV.RelPrvContent prvContent = melvania.lib.RelPRV.RelPrvContent.FromString(sPRVFile);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sPRVFile);

			// Reset before verifying so the count covers this file only; because they are static,
			// the counter and the log are shared by all callers.
			ecnt = 0;										// verify error counter
			log = tw;										// verify error log file

			zendenix.verify.rprverify verify = new zendenix.verify.rprverify(doc, new zendenix.verify.vfyerror.VfyEventHandler(vfyhandler));
			verify.verify();

			// Errors do not stop registration; the identification is returned either way.
			if (ecnt != 0)
				tw.WriteLine("Error in Parameter file. Parameter file will be registered, but should be verified. Please send the log file from this session to your support contact");

			melvania.lib.RelPRV.ScannerIdentification ent = prvContent.ScannerIdentification();

			return ent;
		}

		/// <summary>
		/// Returns null for a missing file instead of throwing.
		/// </summary>
		public static ConfigRegistry ReadConfigRegistry( string sZendenix, bool bChkErr, TextWriter tw )
		{
			XmlTextReader xmlin = null;
			if (File.Exists(sZendenix))
				xmlin = CreateFromZendenix( sZendenix, bChkErr, tw );
			else
				return null;

			XmlSerializer serializer = new XmlSerializer( typeof( ConfigRegistry ) );
			ConfigRegistry cr = (ConfigRegistry)serializer.Deserialize( xmlin );
			xmlin.Close();
			return cr;
		}

		public void Save( TextWriter wr )
		{
			XmlTextWriter xmlout = new XmlTextWriter( wr );
			XmlSerializer xs = new XmlSerializer( typeof( ConfigRegistry ) );
			// Copies the current scanner list into the configuration first, so scanners added
			// since loading are written too.
			SyncDownConfig();
			xmlout.Formatting = Formatting.Indented;
			xmlout.Indentation = 2;
			xmlout.IndentChar = ' ';
			xs.Serialize( xmlout, m_crConfiguration );
			xmlout.Close();
		}

		public void Save()
		{
			// Overwrites the file at RegistryFilePath; closing the XmlTextWriter in Save(wr) also
			// closes this writer.
			StreamWriter sw = new StreamWriter( EnvDescription.RegistryFilePath );
			Save( sw );
		}

		private void SyncDownConfig()
		{
			NamedUniqueEntityType[] devs = m_slScanners.Devices;

			ScannerType[] temp = new ScannerType[ devs.Length ];
			for(int i=0; i<devs.Length; ++i )
			{
				// Each device must be a ScannerType, or the cast throws InvalidCastException.
				temp[i] = (ScannerType)devs[i];
			}
			m_crConfiguration.Scanners = temp;
		}

        public ScannerList Scanners
		{
			get
			{
				return m_slScanners;
			}
		}

		private void Initialize()
		{
			// The scanner list can only be built once a configuration has been loaded.
			if( m_crConfiguration == null )
				throw new InvalidOperationException();

			m_slScanners	    = new ScannerList(		m_crConfiguration.Scanners );

		}		

		public bool Add(DeviceConfig cfg, int mask, TextWriter wr )
		{
            bool bRes = true;
            // With a mask that lacks cbScanner, nothing is added and true is returned.
            if( 0 != (mask & cbScanner)) bRes &= m_slScanners.AddDevices(cfg.Devices.Scanners, true, wr);

            return bRes;
        }

		public bool AddScanner(ScannerType _sc, TextWriter wr )
		{
        return m_slScanners.Add( _sc, true, wr ) >= -1;
        }

        public TextWriter Out { get { return m_out; } }

	}
}
