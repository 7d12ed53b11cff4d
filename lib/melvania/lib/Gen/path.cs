/*
 * Finds embedded resources by name suffix, with one cached lookup object per assembly, and derives
 * the application's data, registry and temporary folders from platform, embedded mode, company and
 * version. GRes instances register themselves in a static table when constructed, and Inst returns
 * the registered one or builds it. The environment classes compute paths lazily in properties,
 * creating directories as they go. The concrete desktop subclass supplies the company name, the
 * caption, and an application name taken from the entry assembly file.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Reflection;

namespace melvania.lib.Gen {
    public class GRes {
        protected readonly Assembly    m_a;
        protected readonly string[]        m_names;

        static protected readonly Assembly ms_a = typeof(GRes).Module.Assembly;
        /// <summary>
        /// Static initializers run in textual order, so this table exists before Default below is
        /// constructed and registers itself.
        /// </summary>
        static protected Hashtable         ms_ht = (Hashtable)(new Hashtable());
        protected GRes()
            : this(ms_a) {
        }
        protected GRes(Assembly a) {
            if (null == a) a = typeof(GRes).Module.Assembly;
            m_a = a;
            m_names = a.GetManifestResourceNames();
            registerQ();
        }

        private void registerQ() {
            // The first instance built for an assembly stays registered; later ones for the same
            // assembly are not stored.
            if (ms_ht.ContainsKey(Assembly)) return;
            ms_ht.Add(Assembly, this);
        }

        // return GRes of type, so that can get resource stream from assembly
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        static public GRes Inst(Type t) { if (null == t) return Default; return Inst(t.Assembly); }
        static public GRes Inst(Assembly a) {
            if (null == a) return Default;
            GRes ri = (GRes)ms_ht[a];
            // Construction registers the new object, so later calls return it from the table.
            if (null == ri)
                ri = new GRes(a);
            return ri;
        }
        public Assembly Assembly {
            [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
            get { return m_a; }
        }
        public string[] Names {
            [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
            get { return m_names; }
        }


        static public readonly GRes Default = new GRes(ms_a);

        public Stream ResourceStream(string resShortName) {
            if (resShortName == null) return null;
            int n = resShortName.Length;
            // Matches the end of each manifest name case-insensitively and takes the first match
            // in manifest order: "logo.png" finds "App.Images.logo.png", and so would any other
            // name ending the same way.
            foreach (string an in this.m_names)
                if (an.Length >= n && 0 == string.Compare(an, an.Length - n, resShortName, 0, n, true)) {
                    Stream _s = null;
                    try {
                        _s = this.m_a.GetManifestResourceStream(an);
                    } catch(Exception _ex) {
                        // A failure is traced and the loop exits, so the method returns null.
                        LogWin.TraceError(_ex);
                        break;
                    }
                    return _s;
                }
            return null;
        }

        static public Stream ResourceStream(Assembly ra,string resName) {
            GRes _res = GRes.Inst(ra);
            return _res.ResourceStream(resName);
        }
        static public Stream ResourceStream(Type ta, string resName) {
            GRes _res = GRes.Inst(ta);
            return _res.ResourceStream(resName);
        }
    }

    public abstract class EnvironmentDescription : norlania.lib.system.IEnvironmentDescription {

        static private string EmbeddedSPCDrive = @"D:\";

        protected   string           m_CompanyName;
        public abstract string              AppName {get;}
        public     string           CompanyName {get {return m_CompanyName;}}

        public string Caption {
            get { return m_Caption; }
            set { m_Caption = value; }
        }

        public string m_cstrRegistryFileName = "ScannerDeviceRegistry.xml";
        private string         m_Caption  = "";
        protected EnvironmentDescription() {
        }
        protected string 
        RegistryFolder {
            get {
                // For example, a company folder and version 3.05 give <company
                // folder>\DeviceRegistry 3.05; creation errors are swallowed and the path is
                // returned anyway.
                string x = System.IO.Path.Combine(CompanyDirectory, "DeviceRegistry " + Version);
                try {
                    if(!Directory.Exists(x)) {
                        string rt = Path.GetPathRoot(x);
                        if (!Directory.Exists(x)) Directory.CreateDirectory(x);
                    }
                } catch {;}
                return x;
            }
        }
        public string Version {
            get {
                string x = Assembly.GetAssembly(typeof(EnvironmentDescription)).GetName().Version.ToString();
                string[] s  = x.Split(new char[]{'.'});
                // The minor version is shown as two digits: 3.5 gives 5/100 = 0.05, formatted
                // "0.05" and cut to "05", so the result is "3.05"; 3.12 gives "3.12".
                x = s[0] + "." + (int.Parse(s[1])/100.0).ToString("f2").Substring(2);
                return x;
            }
        }
        public string FullVersion {
            get {
                return Assembly.GetAssembly(typeof(EnvironmentDescription)).GetName().Version.ToString();
            }
        }
        protected static string m_CompanyDirectory = null;
        public virtual string CompanyDirectory {
            get {
                string x = m_CompanyDirectory;
                // A non-empty static override wins; otherwise Unix uses a fixed home-directory
                // path, embedded mode uses a folder on the fixed drive, and desktop uses
                // ApplicationData plus the company name.
                if(string.IsNullOrEmpty(x)) {
                    if(Environment.OSVersion.Platform == PlatformID.Unix) x = @"/home/scanner/TorsaraData";
                    else if( Embedded ) x = System.IO.Path.Combine(EmbeddedSPCDrive, m_CompanyName);
                    else x = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), CompanyName);
                }
                try {
                    if(!Directory.Exists(x)) {
                        string rt = Path.GetPathRoot(x);
                        // The folder is created only when its drive root exists, and errors are
                        // ignored.
                        if (Directory.Exists(rt) && !Directory.Exists(x)) Directory.CreateDirectory(x);
                    }
                } catch {;}
                return x;
            }
        }
        protected string appDirectory;
        public virtual void InitApplicationDirectory() {
            string x = appDirectory;
            // The path is computed only while appDirectory is null, so a value set through
            // ApplicationDirectory or by an earlier call is kept.
            if(null == x) {
                if(Environment.OSVersion.Platform == PlatformID.Unix) appDirectory = @"/home/scanner/TorsaraData";
                else if( Embedded ) appDirectory = System.IO.Path.Combine(EmbeddedSPCDrive, AppName);
                else {
                    x = Path.Combine(CompanyDirectory,AppName);
                    // The desktop folder carries the version, for example <company folder>\MyApp
                    // 3.05, so each version gets its own data folder.
                    x = x + " " + Version;
                    appDirectory = x;
                }
            }
            // Unlike in CompanyDirectory, creation here is not inside a try block, so failures
            // propagate to the caller.
            if (!Directory.Exists(appDirectory)) Directory.CreateDirectory(appDirectory);
        }
        public string ApplicationDirectory {
            get {
                InitApplicationDirectory();
                return appDirectory;
            }
            set {
                appDirectory = value;
                if (!Directory.Exists(appDirectory)) Directory.CreateDirectory(appDirectory);
            }
        }
        
        public string RegistryFolderPath {
            get {
                if( Embedded )
                    return Path.Combine(ApplicationDirectory, "DeviceRegistry");
                // RegistryFolder is built from CompanyDirectory and is rooted whenever that is,
                // and Path.Combine returns its second argument unchanged when it is rooted.
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), RegistryFolder);
            }
        }

        public string TemporaryFolderPath {
            get {
                string path = Path.Combine(ApplicationDirectory, "Tmp");
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                return path;
            }
        }

        public string RegistryFilePath {
            get {
                return System.IO.Path.Combine(RegistryFolderPath, RegistryFileName);
            }
        }

        bool m_Embedded = false;
        public bool Embedded {
            get { 
                // Unix always reports embedded, whatever was set.
                if(Environment.OSVersion.Platform == PlatformID.Unix) return true;
                return m_Embedded; }
            set { m_Embedded = value; }
        }

        public string RegistryFileName {
            get { return m_cstrRegistryFileName; }
            set { m_cstrRegistryFileName = value; }
        }
        public string ToAbsolutePath(string strPath) {
            string absolutePath = strPath;
            // Relative paths are resolved against the registry folder.
            if (!Path.IsPathRooted(strPath)) absolutePath = Path.Combine(RegistryFolderPath, strPath);
            return absolutePath;
        }
        public string FromAbsolutePath(string strAbsolutePath) {
            string relativePath = strAbsolutePath;
            if (Path.IsPathRooted(strAbsolutePath) && strAbsolutePath.StartsWith(RegistryFolderPath)) relativePath = strAbsolutePath.Substring(RegistryFolderPath.Length);
            return relativePath;
        }
    }

    public abstract class EnvironmentDescriptionTorsaraBase : EnvironmentDescription {
        public EnvironmentDescriptionTorsaraBase() {
            // Sets the company name that CompanyDirectory and the embedded paths build on.
            m_CompanyName  = "Torsara";
        }
    }
    public class EnvironmentDescriptionTorsaraDesktop : EnvironmentDescriptionTorsaraBase {
        public EnvironmentDescriptionTorsaraDesktop() {
            Embedded = false;
            Caption  = "RalvivikExpress";
        }
        public override string AppName {
            // The entry assembly's file name without its extension, for example MyApp for
            // MyApp.exe.
            get { return Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location); }
        }
    }
}
