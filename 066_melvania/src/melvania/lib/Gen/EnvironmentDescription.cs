/*
 * Works out the folders an application keeps its data in: a company folder, an application folder,
 * a temporary folder, and a device-registry folder and file. It picks a Unix, embedded or desktop
 * layout; on Unix Embedded is always true. Derived classes supply AppName and set m_CompanyName in
 * their constructor before any path is read. Most getters create the folder they return. Version,
 * taken from this assembly, becomes part of the desktop application and registry folder names.
 * ToAbsolutePath and FromAbsolutePath turn paths into and out of paths relative to
 * RegistryFolderPath.
 */
using System;
using System.IO;
using System.Reflection;

namespace melvania.lib.Gen
{
    public abstract class EnvironmentDescription : norlania.lib.system.IEnvironmentDescription
    {
        public String CompanyName
        {
            get { return m_CompanyName; }
        }

        protected string m_CompanyName;  // must be set in the ctor of the derived class

        public abstract string AppName { get; }

        // must set true for embedded products that run and ignore system properties
        private bool m_Embedded;	

        /// <summary>
        /// Root folder for embedded layouts; the company or application name is combined under it.
        /// </summary>
        private static string EmbeddedSPCDrive = @"D:\";

        // set in derived class if location need be different than {special}/CompanyName
        protected static string m_CompanyDirectory = null;
        /// <summary>
        /// Cached application folder; while it is null, InitApplicationDirectory works it out, and
        /// once set it is kept.
        /// </summary>
        protected string appDirectory = null;

        /// <summary>
        /// Default registry file name; RegistryFilePath combines it with RegistryFolderPath, and
        /// RegistryFileName can replace it.
        /// </summary>
        public string m_cstrRegistryFileName = "ScannerDeviceRegistry.xml";
        private string m_Caption = "";

        protected EnvironmentDescription()
        {
        }

        protected string RegistryFolder
        {
            get
            {
                // For example, a company folder "C:\Data\Torsara" and Version "3.05" give
                // "C:\Data\Torsara\DeviceRegistry 3.05".
                string folder = Path.Combine(CompanyDirectory, "DeviceRegistry " + Version);

                // Errors while creating the folder are swallowed, so the path is returned even if
                // the folder does not exist.
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Path.GetPathRoot(folder);
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                    }
                }
                catch
                {
                }
                return folder;
            }
        }
        public string Version
        {
            get
            {
                Version version = Assembly.GetAssembly(typeof(EnvironmentDescription)).GetName().Version;

                string vstr=version.ToString();
                string [] vstrs = vstr.Split('.');
                // Major version plus the minor number as two digits: minor 5 gives 0.05, "0.05",
                // then "05", so 3.5 becomes "3.05"; minor 12 gives "3.12"; minor 123 gives "1.23",
                // then "23".
                vstr = vstrs[0] + "." + (int.Parse(vstrs[1]) / 100.0).ToString("f2").Substring(2);
                return vstr;
            }
        }
        public string FullVersion
        {
            get
            {
                Version version = Assembly.GetAssembly(typeof(EnvironmentDescription)).GetName().Version;

                return version.ToString();
            }
        }
        public virtual string CompanyDirectory
        {
            get
            {
                String str = m_CompanyDirectory;

                // A static override in m_CompanyDirectory wins; otherwise the platform and
                // Embedded choose the base folder.
                if (String.IsNullOrEmpty (str))
                {
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        str = "/home/melvania/TorsaraData"; // for Linux based products
                    }
                    else if (Embedded)
                    {
                        str = Path.Combine(EmbeddedSPCDrive, m_CompanyName);
                    }
                    else
                    {
                        str = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName);
                    }
                }
                // The folder is only created when its drive root exists, so a missing drive leaves
                // it uncreated; any other error is swallowed.
                try
                {
                    if (!Directory.Exists(str))
                    {
                        string drive = Path.GetPathRoot(str);
                        if (Directory.Exists(drive))
                        {
                            if (!Directory.Exists(str))
                            {
                                Directory.CreateDirectory(str);
                            }
                        }
                    }
                }
                catch
                {
                }
                return str;
            }
        }
        /// <summary>
        /// Works out appDirectory once and then creates it on every call; unlike CompanyDirectory,
        /// errors from creating it are not caught.
        /// </summary>
        public virtual void InitApplicationDirectory()
        {
            String str = appDirectory;
            if (str == null)
            {
                // On Unix the application folder is the same fixed folder as the company folder.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    appDirectory = "/home/melvania/TorsaraData"; // for Linux based  products
                }
                else if (Embedded)		// for embedded products
                {
                    appDirectory = Path.Combine(EmbeddedSPCDrive, AppName);
                }
                else
                {
                    // for Torsara based products
                    String cDir = CompanyDirectory;

                    // Desktop layout is {CompanyDirectory}/{AppName} {Version}, for example
                    // "...\Torsara\App 3.05".
                    String adr = Path.Combine(cDir, AppName);
                    adr += " " + Version;
                    appDirectory = adr;
                }
            }

            if (!Directory.Exists(appDirectory))
            {
                Directory.CreateDirectory(appDirectory);
            }

        }
        /// <summary>
        /// The getter runs InitApplicationDirectory each time, so a folder that was deleted is
        /// created again; the setter replaces the cached path and creates it.
        /// </summary>
        public string ApplicationDirectory
        {
            get
            {
                InitApplicationDirectory();
                return appDirectory;
            }
            set
            {
                appDirectory = value;
                if (!Directory.Exists(appDirectory))
                {
                    Directory.CreateDirectory(appDirectory);
                }
            }
        }
        /// <summary>
        /// For the desktop case RegistryFolder is normally already rooted under CompanyDirectory,
        /// so Path.Combine returns it unchanged; reading it also creates that folder.
        /// </summary>
        public string RegistryFolderPath
        {
            get
            {
                if (Embedded)
                {
                    return Path.Combine (ApplicationDirectory, "DeviceRegistry");
                }
                else
                {
                    return
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RegistryFolder);
                }
            }
        }
        public string TemporaryFolderPath
        {
            get
            {
                // Temporary files go in a "Tmp" folder under the application folder, created when
                // it is missing.
                string path = Path.Combine (ApplicationDirectory, "Tmp");
                if (!Directory.Exists (path))
                {
                    Directory.CreateDirectory (path);
                }
                return path;
            }
        }
        public string RegistryFilePath
        {
            get { return Path.Combine(RegistryFolderPath, RegistryFileName); }
        }
        /// <summary>
        /// On Unix the getter returns true whatever was set; the setter still stores the value for
        /// other platforms.
        /// </summary>
        public bool Embedded
        {
            get 
            {
                if(Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    return true;
                }
                return m_Embedded ;
            }


            set{m_Embedded=value;}
        }
        public string RegistryFileName
        {
            get { return m_cstrRegistryFileName; }
            set { m_cstrRegistryFileName = value; }
        }
        /// <summary>
        /// A rooted path is returned as it is; a relative path such as "a.xml" is placed under
        /// RegistryFolderPath.
        /// </summary>
        public String ToAbsolutePath(String strPath)
        {
            String strAbsolutePath = strPath;
            if (!Path.IsPathRooted(strPath))
            {
                strAbsolutePath = Path.Combine(RegistryFolderPath, strPath);
            }
            return strAbsolutePath;
        }

        /// <summary>
        /// Removes the RegistryFolderPath prefix only when the path starts with it, for example
        /// "C:\R\a.xml" with folder "C:\R" gives "\a.xml"; other paths come back unchanged.
        /// </summary>
        public String FromAbsolutePath(String strAbsolutePath)
        {
            String strPath = strAbsolutePath;
            if (Path.IsPathRooted(strAbsolutePath) && strAbsolutePath.StartsWith(RegistryFolderPath))
            {
                strPath = strAbsolutePath.Substring(RegistryFolderPath.Length);
            }
            return strPath;
        }

        public String Caption { get { return m_Caption; } set { m_Caption = value; } }

    }
}
