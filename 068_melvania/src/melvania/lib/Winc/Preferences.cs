/*
 * Holds an application's preference tree. Default values are read from an XML resource embedded in
 * the caller's assembly, and a user copy saved under the roaming application-data folder is merged
 * on top of them. Storage paths are built from the company name, the application name and a
 * two-part version, and each path getter creates its directory if it is missing. Save writes the
 * merged tree back to the same per-version file, so each version keeps its own settings.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using melvania.lib.RSParm;
using melvania.lib.Gen;

namespace melvania.lib.Winc
{
    public class Preferences
    {
        private const string m_Files = "C3DFiles";

        protected RootVParams m_spars;
        private static RootVParams m_Spars;
        /// <summary>
        /// Taken from the process environment variable CompanyName when it is set and non-empty;
        /// otherwise the built-in default name is used.
        /// </summary>
        public static string CompanyName { get {
            string sty = Environment.GetEnvironmentVariable("CompanyName", EnvironmentVariableTarget.Process);
            if (sty!=null && sty!="") return sty;
           	return "Torsara";
        }
        }
        protected string m_PrefFilename = "ProcessingPrefs.xml";

        protected Preferences()
        {
        }


        /// <summary>
        /// Order matters: descriptors are registered before any XML is parsed, the defaults come
        /// from the embedded resource FixedName, and only then is the user file added over them. If
        /// the user file is broken, the error is logged and the defaults stay.
        /// </summary>
        public Preferences(Type AssType, string DescrName, string FixedName)
        {
            PDescr.RegisterFromResource(AssType.Assembly, DescrName);
            XmlDocument doc = new XmlDocument();

            Stream sin = GRes.Inst(AssType).ResourceStream(FixedName);
            doc.Load(sin);
            m_spars = new RootVParams();
            m_spars.FromXml(doc.DocumentElement);
            try
            {
                if (File.Exists(PreferencesFilePath))
                {
                    VParams spars = new RootVParams();
                    spars.Load(PreferencesFilePath);
                    m_spars.Add(spars);
                }
            }
            catch (Exception ex)
            {
                LogWin.Default.Log.WriteLine("Error :" + ex.Message);
            }

        }
        /// <summary>
        /// Registers the descriptors but starts with an empty tree and reads no file, so a derived
        /// class must fill m_spars itself.
        /// </summary>
        protected Preferences(Type AssType,  string DescrName)
        {
            PDescr.RegisterFromResource(AssType.Assembly, DescrName);
            m_spars = new RootVParams();
        }





        public void Save()
        {
            m_spars.Save(PreferencesFilePath);
        }



        public static string CompanyDirectory
        {
            get
            {
                string name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName);
                if (!Directory.Exists(name))
                    Directory.CreateDirectory(name);
                return name;
            }
        }

        public static string FilesDirectory
        {
            get
            {
                string name = Path.Combine(CompanyDirectory, m_Files);
                if (!Directory.Exists(name))
                    Directory.CreateDirectory(name);
                return name;
            }
        }


        public static string ApplicationDirectory{ get {
            string name = Path.Combine(CompanyDirectory, AppName);
            name = name + " " + Version;
            if (!Directory.Exists(name))
                Directory.CreateDirectory(name);
            return name;
        	} }

        public static string AppName
        {
            get { return Path.GetFileNameWithoutExtension(Application.ExecutablePath); }
        }


        public static string Version
        {
            get
            {
                string file = Application.ExecutablePath;
                FileVersionInfo fi = FileVersionInfo.GetVersionInfo(file);
                string fv = fi.FileVersion;
                string[] q= fv.Split('.');// remove build count
                fv = q[0] + "." + (Int32.Parse(q[1]) / 100d).ToString("f2").Substring(2);
                return fv;
            }
        }


        public virtual string PreferencesFilePath { get { return Path.Combine(ApplicationDirectory, m_PrefFilename); } }



        public IVParams Pre { get { return m_spars; } }


        /// <summary>
        /// A static slot shared by all instances, separate from the instance tree exposed by Pre.
        /// </summary>
        public static RootVParams Prefs { get { return m_Spars; } set { m_Spars = value; } }

      
    }
}
