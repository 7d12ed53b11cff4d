using System.Drawing;
using System.Globalization;
using System.Resources;

namespace MaintClient.Properties {
  /// <summary>
  /// The program's images (Resources.resx).
  /// </summary>
  internal class Resources {
    static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager {
      get {
        if ( resourceMan == null ) {
          resourceMan = new ResourceManager( "MaintClient.Properties.Resources", typeof( Resources ).Assembly );
        }
        return resourceMan;
      }
    }

    internal static Bitmap user_online {
      get { return (Bitmap)ResourceManager.GetObject( "user_online", CultureInfo.CurrentUICulture ); }
    }
  }
}
