/*
 * Builds per-user folder paths under the roaming application data folder, with each level nested
 * in the one above. Each getter creates its folder when it is missing before returning it, so
 * reading ZENDENIXDirectory also makes sure both parent folders exist.
 */
using System;
using System.IO;

namespace melvania.ProcessC3DModel
{
    class AppDirs
    {
        private const string m_CompanyName = "Torsara";

        public static string CompanyDirectory
        {
            get
            {
                var app = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), m_CompanyName);
                if (!Directory.Exists(app))
                {
                    Directory.CreateDirectory(app);
                }
                return app;
            }
        }

        /// <summary>
        /// Calls CompanyDirectory first, so the parent folder exists before the subfolder is made
        /// under it.
        /// </summary>
        public static string ApplicationDirectory
        {
            get
            {
                var app = Path.Combine(CompanyDirectory, AppName);
                if (!Directory.Exists(app))
                {
                    Directory.CreateDirectory(app);
                }
                return app;
            }
        }

        public static string ZENDENIXDirectory
        {
            get
            {
                var app = Path.Combine(ApplicationDirectory, "RPRS");
                if (!Directory.Exists(app))
                {
                    Directory.CreateDirectory(app);
                }
                return app;
            }
        }

        /// <summary>
        /// The fixed folder name ApplicationDirectory puts under the company folder.
        /// </summary>
        private static string AppName
        {
            get
            {
                return "ProcessC3DShell";
            }
        }
    }
}
