/*
 * Adds shared logging of form lifecycle: InitNORLANIAForm hooks static handlers on any Form, not
 * only subclasses, so that loading and closing are logged with the form's title text.
 */
using System;
using System.Windows.Forms;
using norlania.lib.log;

namespace norlania.lib.guicontrols
{
    public class NORLANIAForm : Form
    {
        protected static readonly IBSILog m_log = NORLANIALog.GetLogger("NORLANIAForm");

        /// <summary>
        /// Handlers are added on each call, so calling this twice on one form logs each event
        /// twice.
        /// </summary>
        public static void InitNORLANIAForm(Form f)
        {
            f.Load += new EventHandler(NORLANIAForm_Load);
            f.FormClosed += new FormClosedEventHandler(NORLANIAForm_FormClosed);
        }
        public void InitNORLANIAForm()
        {
            NORLANIAForm.InitNORLANIAForm(this);
        }

        protected static void NORLANIAForm_Load(object sender, System.EventArgs e)
        {
            if (sender is Form)
            {
                m_log.Info("Form loaded: " + ((Form)sender).Text);
            }
        }
        protected static void NORLANIAForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (sender is Form)
            {
                m_log.Info("Form closed: " + ((Form)sender).Text);
            }
        }
    }
}
