/*
 * Loads and stores a parameter set kept as XML. Defaults come from an embedded resource, and saved
 * values from a file (by default Defaults.xml in the application directory) are added to them.
 * Results are returned both as VParams objects and as UTF-8 bytes. Init registers the parameter
 * description resource once, and LoadPrefs calls it itself. SEnvironment must be set before any
 * member that uses ScanPrefFilename. The save overloads write either a parameter set wrapped in a
 * new root or raw bytes.
 */
namespace norlania.valsato.registry
{
    using System;
    using System.IO;
    using System.Text;
    using melvania.lib.Gen;
    using melvania.lib.RSParm;
    using norlania.lib.system;

    /// <summary>
    /// Loads and saves the parameters for ValsaToClient, adapting from the Scan3D only parameters
    /// to the RALVIVIK PC Client parameters
    /// </summary>
    public static class ParamsHelper
    {
        private const string fn_ScanPref = "Defaults.xml";

        private static bool m_inited;
        /// <summary>
        /// After the first successful registration, later calls return at once. If loading or
        /// registering throws, the flag stays false and a later call tries again.
        /// </summary>
        public static void Init()
        {
            if( m_inited )
            {
                return;
            }

            Stream s = GRes.Inst( typeof( ParamsHelper ) ).ResourceStream( "Defaults.PDescr.xml" );

            PDescr.Register( s );

            m_inited = true;
        }

        private static IEnvironmentDescription sEnvironment;
        public static IEnvironmentDescription SEnvironment
        {
            get { return sEnvironment; }
            set { sEnvironment = value; }
        }

        /// <summary>
        /// Built on every access, so it follows changes to the environment's ApplicationDirectory;
        /// it throws NullReferenceException while SEnvironment is unset.
        /// </summary>
        public static string ScanPrefFilename { get { return Path.Combine( SEnvironment.ApplicationDirectory, fn_ScanPref ); } }

        /// <summary>
        /// Loads the preferences from the scan preference file and preserving existing data
        /// </summary>
        /// <param name="xlog"></param>
        /// <returns></returns>
        public static VParams LoadPrefs( TextWriter xlog, out byte[] _spref )
        {
            return LoadPrefs( xlog, ScanPrefFilename, out _spref );
        }

        /// <summary>
        /// Loads the resource defaults, merges the preferences saved in the given file into them
        /// and creates that file if it does not exist
        /// </summary>
        /// <param name="xlog"></param>
        /// <param name="fn"></param>
        /// <param name="_bpref"></param>
        /// <returns></returns>
        public static VParams LoadPrefs(TextWriter xlog, string fn, out byte[] _bpref)
        {
            if(!m_inited)
            {
                Init();
            }

            RootVParams _bPars = new RootVParams();

            //Get from resources
            Stream strm = GRes.Inst( typeof(ParamsHelper) ).ResourceStream( fn_ScanPref );
            StreamReader strmReader = new StreamReader( strm );
            string pList = strmReader.ReadToEnd();
            // Rewinding is needed because ReadToEnd left the stream at its end and
            // XmlDocument.Load reads from the current position.
            strm.Position = 0;

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load( strm );
            strm.Close();

            RootVParams resDefs = new RootVParams();

            resDefs.FromXml( doc.DocumentElement );

            // The saved file's parameters are added to the resource defaults. A load failure is
            // logged and the defaults are used alone.
            if(File.Exists(fn))
            {
                try
                {
                    xlog.WriteLine( "Loading preferences from {0}", fn );
                    RootVParams dpars = new RootVParams();
                    pList = dpars.Load( fn );
                    resDefs.Add( dpars );
                }
                catch(Exception x)
                {
                    LogWin.TraceError( x );
                    xlog.WriteLine("Failed to load preferences:\n\t{0}", x.Message);
                }
            }
            else
            {
                xlog.WriteLine( "No Saved pref file exist {0}, loading from resource", fn );   
            }

            // The merged set is wrapped in a new root, and the bytes handed back are the UTF-8
            // encoding of that root's XML.
            _bPars.Add(resDefs);

            pList = _bPars.ToXmlString();

            _bpref = Encoding.UTF8.GetBytes( pList );

            // Only a missing file is written, with the defaults; a file that exists but failed to
            // load is left as it is.
            if(!File.Exists(fn))
            {
                SavePreferences( resDefs, fn );
            }

            return _bPars;
        }

        /// <summary>
        /// Bytes that cannot be parsed are logged, and an empty root is returned.
        /// </summary>
        public static VParams LoadPrefsFromByteArray( TextWriter xlog, byte[] _bpref )
        {
            RootVParams _bPars = new RootVParams();

            try
            {
                RootVParams dpars = new RootVParams();
                dpars.LoadFromByteArray( _bpref, true );
                _bPars.Add( dpars );
            }
            catch( Exception x )
            {
                LogWin.TraceError( x );
                xlog.WriteLine( "Failed to load preferences:\n\t{0}", x.Message );
            }
            return _bPars;
        }
        /// <summary>
        /// Saves the preferences to the scan preference file
        /// </summary>
        /// <param name="dPars"></param>
        /// <param name="xlog"></param>
        public static void SavePreferences( IVParams dPars, TextWriter xlog )
        {
            if(dPars == null)
            {
                xlog.WriteLine( "*** Attempt to save null preferences" );
                return;
            }


            SavePreferences(dPars, ScanPrefFilename);
        }

        public static void SavePreferences( TextWriter xlog, byte[] bytes )
        {
            try
            {
                // FileMode.Create truncates an existing file, and FileShare.ReadWrite lets other
                // readers and writers keep it open; failures are only logged.
                FileStream fileStream = new FileStream( ScanPrefFilename, FileMode.Create, FileAccess.Write,
                    FileShare.ReadWrite );
                fileStream.Write( bytes, 0, bytes.Length );
                fileStream.Close();
            }
            catch( Exception x )
            {               
                xlog.WriteLine(  " *****Exception during saving PRM file {0} {1}", ScanPrefFilename, x );
            }
        }

        public static byte[] SavePreferencesToBytes( IVParams dPars )
        {
            // The parameters are wrapped in a new root before serialising, matching the layout
            // written by the file-based save.
            VParams pars = new RootVParams();
            pars.Add( dPars );
            return pars.SaveToBytes();
        }

        public static void SavePreferences( IVParams dPars, string fn )
        {
            VParams pars = new RootVParams();
            pars.Add( dPars );
            pars.Save( fn );
        }

        public static void SavePreferences(TextWriter xlog, byte[] bytes, string fn)
        {
            try
            {
                // A null or empty file name falls back to the default preference file.
                FileStream fileStream = new FileStream(string.IsNullOrEmpty(fn) ? ScanPrefFilename : fn,FileMode.Create, FileAccess.Write,
                    FileShare.ReadWrite);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Close();
            }
            catch (Exception x)
            {
                xlog.WriteLine(" *****Exception during saving PRM file {0} {1}", ScanPrefFilename, x);
            }
        }
    }
}
