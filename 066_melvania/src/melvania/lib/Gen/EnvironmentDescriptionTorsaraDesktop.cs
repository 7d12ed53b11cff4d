/*
 * Desktop description: not embedded, so folders sit under the user's application-data folder.
 */
using System.Reflection;
using System.IO;

namespace melvania.lib.Gen
{
    public class EnvironmentDescriptionTorsaraDesktop : EnvironmentDescriptionTorsaraBase
    {
        public EnvironmentDescriptionTorsaraDesktop()
        {
            Embedded = false;
            Caption = "RalvivikExpress";
        }

        public override string AppName
        {
            // The application name is the entry executable's file name without its extension.
            get { return Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location); }
        }
    }
}
