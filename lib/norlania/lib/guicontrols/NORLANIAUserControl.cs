using System.Reflection;
using System.Windows.Forms;
using norlania.lib.log;

namespace norlania.lib.guicontrols
{
    public class NORLANIAUserControl : UserControl
    {
        /// <summary>
        /// This resolves to this class, so subclasses share one logger named after
        /// NORLANIAUserControl.
        /// </summary>
        protected static readonly IBSILog m_log = NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);    // Default class logger

        public void InitNORLANIAUserControl()
        {

        }
    }
}
