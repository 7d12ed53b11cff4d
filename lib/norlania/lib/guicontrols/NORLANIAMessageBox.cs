/*
 * Wraps MessageBox.Show with debug logging: each overload logs the message text and caption, shows
 * the standard box with the same arguments, logs the DialogResult, and returns it unchanged.
 */
using System.Reflection;
using norlania.lib.log;

namespace norlania.lib.guicontrols
{
    public class NORLANIAMessageBox
    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection at type
        /// initialisation.
        /// </summary>
        private static readonly IBSILog m_log = NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static System.Windows.Forms.DialogResult Show(string _str)
        {
            // The box itself gets no caption; the word MessageBox appears in the log line only.
            m_log.Debug("MessageBox [" + _str + "], Caption: MessageBox");
            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(_str);
            m_log.Debug("Responce: " + r);
            return r;
        }

        /// <summary>
        /// The control is passed as the owner window, and the call blocks until the user dismisses
        /// the box.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.Control _form, string _str, string _caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon _icon)
        {
            m_log.Debug("MessageBox [" + _str + "], Caption:" + _caption);
            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(_form, _str, _caption, buttons, _icon);
            m_log.Debug("Responce: " + r);
            return r;
        }

        public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.Control _form, string _str, string _caption, System.Windows.Forms.MessageBoxButtons buttons)
        {
            m_log.Debug("MessageBox [" + _str + "], Caption:" + _caption);
            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(_form, _str, _caption, buttons);
            m_log.Debug("Responce: " + r);
            return r;
        }

        public static System.Windows.Forms.DialogResult Show(string _str, string _caption, System.Windows.Forms.MessageBoxButtons buttons)
        {
            m_log.Debug("MessageBox [" + _str + "], Caption:" + _caption);
            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(_str, _caption, buttons);
            m_log.Debug("Responce: " + r);
            return r;
        }

        public static System.Windows.Forms.DialogResult Show(string _str, string _caption)
        {
            m_log.Debug("MessageBox [" + _str + "], Caption:" + _caption);
            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(_str, _caption);
            m_log.Debug("Responce: " + r);
            return r;
        }

        public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.Control _form, string _str, string _caption)
        {
            m_log.Debug("MessageBox [" + _str + "], Caption:" + _caption);
            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(_form, _str, _caption);
            m_log.Debug("Responce: " + r);
            return r;
        }

        public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.Control _form, string _str)
        {
            m_log.Debug("MessageBox [" + _str + "], Caption: MessageBox");
            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(_form, _str);
            m_log.Debug("Responce: " + r);
            return r;
        }
    }
}
