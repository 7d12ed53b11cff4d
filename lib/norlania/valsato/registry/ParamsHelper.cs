/*
 * Builds, merges and saves preference parameters held as XML. LoadPrefs reads a default set from
 * an embedded resource and adds the contents of a saved file to it when that file exists. It
 * returns the result inside a new root and also as UTF-8 bytes. The bytes can be written back with
 * SavePreferences or reloaded with LoadPrefsFromByteArray. SEnvironment must be assigned before
 * anything reads ScanPrefFilename.
 */
using System;

using melvania.lib.Gen;


using System.Linq;
using System.IO;
using System.Text;

using norlania.lib.system;
using melvania.lib.RSParm;
using norlania.valsato;

namespace norlania.valsato.registry
{
    public static class ParamsHelper
    {
        /// <summary>
        /// Set only after Register returns, so an Init that throws is tried again on the next call.
        /// </summary>
        static bool m_inited=false;
        public static norlania.lib.system.IEnvironmentDescription SEnvironment{ get; set;}

		public static void Init()
		{
			if (m_inited)
				return;
			Stream fs = GRes.Inst(typeof(ParamsHelper)).ResourceStream("Defaults.PDescr.xml");
			
			melvania.lib.RSParm.PDescr.Register (fs);
			
			m_inited=true;
		}

        static string fn_ScanPref = "Defaults.xml";

        public static string ScanPrefFilename
		{
			get
            {
				
				// SEnvironment is read on every access rather than cached, so changing it
				// redirects later loads and saves.
				return Path.Combine(SEnvironment.ApplicationDirectory,fn_ScanPref);
            }
        }

        public static VParams LoadPrefs(TextWriter xlog,out byte[] _spref)
        {
			return LoadPrefs(xlog, ScanPrefFilename, out _spref);
		}

		public static VParams LoadPrefs (TextWriter xlog, string fn,  out byte[] _bpref)
		{
		 // Parameter descriptions are registered lazily here, so callers need not call Init first.
		 if (!m_inited)
				Init();

			RootVParams gps = new RootVParams();
			Stream strm = GRes.Inst(typeof(ParamsHelper)).ResourceStream(fn_ScanPref);

			System.Xml.XmlDocument doc;
			StreamReader sr= new StreamReader(strm);	
			string sCont = sr.ReadToEnd();
			// ReadToEnd has consumed the stream, so it is rewound before XmlDocument reads it;
			// this needs a seekable resource stream.
			strm.Position =0;
			doc = new System.Xml.XmlDocument();
			doc.Load(strm);
			strm.Close();
			RootVParams defPars = new RootVParams();
			defPars.FromXml(doc.DocumentElement);
            if (File.Exists(fn)) {
				// A load or parse failure is logged, and the defaults alone are kept.
				try
				{
                    xlog.WriteLine("Loading preferences from {0}", fn);
                    RootVParams r = new RootVParams();
                    sCont = r.Load(fn);
					defPars.Add(r);
				}
				catch(Exception e)
				{
					LogWin.TraceError(e);
                    xlog.WriteLine("Failed to load preferences:\n\t{0}", e.Message);
                }
            }  
            else
            {
                xlog.WriteLine("No Saved pref file exist {0}, loading from resource",fn);
            }

            gps.Add(defPars);
			sCont= gps.ToXmlString();
			_bpref = System.Text.Encoding.UTF8.GetBytes(sCont);
		    // Only a missing file triggers a save, and at that point defPars holds just the
		    // resource defaults, so the next run finds a file.
		    if( !File.Exists(fn) )
                SavePreferences(defPars,fn);

			return gps;
		}


		public static VParams LoadPrefsFromByteArray(TextWriter xlog,byte[] _bpref)
		{
			RootVParams gps = new RootVParams();		
				
			try
			{
                RootVParams r = new RootVParams();
				// Malformed bytes are logged, and an empty root is returned instead of an
				// exception.
				r.LoadFromByteArray(_bpref,true);
				gps.Add(r);
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
                xlog.WriteLine("Failed to load preferences:\n\t{0}", e.Message);
            }
			
			return gps;
		}

		public static void SavePreferences(IVParams dPars,TextWriter xlog)
		{
            // Of the SavePreferences overloads, only this one checks for null input.
            if(dPars==null)
			{
               xlog.WriteLine("*** Attempt to save null preferences");
			   return;
			}
            
            SavePreferences(dPars, ScanPrefFilename);		    
		}

        public static void SavePreferences(TextWriter xlog, byte[] bytes)
        {
            try
            {
                // FileMode.Create truncates any existing file, and errors are logged rather than
                // thrown.
                FileStream fileStream = new FileStream(ScanPrefFilename, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Close();
            }
            catch (Exception e)
            {
                xlog.WriteLine(" *****Exception during saving PRM file " + ScanPrefFilename + " " + e);
            }
        }

        public static byte[] SavePreferencesToBytes(IVParams dPars)
        {
            // Wraps dPars in a new root the same way the file-writing overload does, so both
            // produce the same layout.
            VParams r = new RootVParams();
            r.Add(dPars);
            return r.SaveToBytes();
        }

        
        public static void SavePreferences(IVParams dPars,string fn)
		{
			VParams r = new RootVParams();
            r.Add(dPars);
            r.Save(fn);		    
		}


		public static void SavePreferences(TextWriter xlog, byte[] bytes, string fn)
		{			
			try
			{
				// A null or empty fn falls back to the default preferences path.
				FileStream fileStream = new FileStream( (string.IsNullOrEmpty(fn))? ScanPrefFilename: fn, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite);
				fileStream.Write(bytes, 0, bytes.Length);
				fileStream.Close();
			}
			catch (Exception e)
			{
				xlog.WriteLine(" *****Exception during saving PRM file "+((string.IsNullOrEmpty(fn))? ScanPrefFilename: fn)+" "+e);
			}
		}
	}

    public interface IScannerConfigName
    {

        int ScannerID
        {
            get;
        }
        string Configuration
        {
            get;
            set;
        }

    }
}
