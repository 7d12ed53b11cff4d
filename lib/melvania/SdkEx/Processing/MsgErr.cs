/*
 * Reports numbered errors and warnings both to a text log and in a modal message box, and returns
 * the button the user pressed. The Err overloads fill in defaults (the active form as owner, the
 * default log writer, the caption "Error", OK, the error icon) and funnel into the seven-argument
 * Err, which decides whether the box must be shown through the owner control's UI thread. War
 * follows the same pattern for warnings, using the active form as owner. Every message carries
 * "Msg" and its number, so nM ties the log line to the box the user saw.
 */
using System.Windows.Forms;
using System.IO;
using melvania.lib.Gen;
using melvania.sc.registry;
using melvania.lib.RSParm;


namespace melvania.SdkEx.Processing
{
    public class MsgErr
    {
        public static DialogResult Err(int nM, string msg)
        {
            // Chains through the TextWriter overload, which takes Form.ActiveForm as owner;
            // ActiveForm is null when no form of the application is active, and the box is then
            // shown unowned.
            return Err(nM, LogWin.Default.Log, msg);
        }

        public static DialogResult Err(int nM, string msg, string cap)
        {
            return Err(nM, Form.ActiveForm, LogWin.Default.Log, msg, cap, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult Err(int nM, Control w, string msg)
        {
            return Err(nM, w, LogWin.Default.Log, msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult Err(int nM, Control w, string msg, string cap)
        {
            return Err(nM, w, LogWin.Default.Log, msg, cap, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult Err(int nM, TextWriter wr, string _msg)
        {
            return Err(nM, Form.ActiveForm, wr, _msg, MessageBoxButtons.OK);
        }

        public static DialogResult Err(int nM, Control w, TextWriter wr, string _msg, MessageBoxButtons btns)
        {
            return Err(nM, w, wr, _msg, "Error", btns, MessageBoxIcon.Error);
        }

        public static DialogResult Err(int nM, Control w, string _msg, MessageBoxButtons btns)
        {
            return Err(nM, Form.ActiveForm, LogWin.Default.Log, _msg, "Error", btns, MessageBoxIcon.Error);
        }

        public static DialogResult Err(int nM, Control w, string _msg, string _cap, MessageBoxButtons btns)
        {
            return Err(nM, Form.ActiveForm, LogWin.Default.Log, _msg, _cap, btns, MessageBoxIcon.Error);
        }

        public static DialogResult Err(int nM, Control w, string _msg, string _cap, MessageBoxButtons btns, MessageBoxIcon ic)
        {
            return Err(nM, Form.ActiveForm, LogWin.Default.Log, _msg, _cap, btns, ic);
        }

        #region threaded form error-message

        /// <summary>
        /// Signature matching TheCall, so Control.Invoke can marshal the call and its argument
        /// array onto the owner's thread.
        /// </summary>
        public delegate DialogResult ShowMessageBox(int nM, IWin32Window owner, TextWriter wr, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

        /// <summary>
        /// Runs on the UI thread after marshalling and writes and shows the same text, with the
        /// number on its own line ahead of the message: nM 3 and "Disk full" give "Msg 3:" followed
        /// by "Disk full" on the next line.
        /// </summary>
        private static DialogResult TheCall(int nM, IWin32Window owner, TextWriter wr, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            string _msg = string.Format("Msg {0}:\r\n{1}", nM, text);
            wr.WriteLine(_msg);
            return MessageBox.Show(owner, _msg, caption, buttons, icon);
        }

        // Because this method may be called from threads, we need to make 
        // sure the form action is performed on the form's UI thread.
        public static DialogResult Err(int nM, Control w, TextWriter wr, string _msg, string _cap, MessageBoxButtons btns, MessageBoxIcon ic)
        {
            DialogResult tmp;
            // InvokeRequired is true when the caller runs on a thread other than the one that
            // created w's handle; Invoke then blocks until the user closes the box and returns its
            // DialogResult boxed as object, hence the cast.
            if (w != null && w.InvokeRequired)
            {
                tmp = (DialogResult) w.Invoke(new ShowMessageBox(TheCall), nM, w, wr, _msg, _cap, btns, ic);
            }
            else
            {
                // Direct path for the UI thread or a null owner keeps the prefix on the same line,
                // so nM 4 and "No scanners" give "Msg 4: No scanners" in both the log and the box.
                string _pref = string.Format("Msg {0}: ", nM);
                wr.WriteLine(_pref + _msg);
                tmp = MessageBox.Show(w, _pref + _msg, _cap, btns, ic);
            }

            return tmp;
        }

        #endregion

        /// <summary>
        /// Warnings always go to the default log, with the active form as owner.
        /// </summary>
        public static DialogResult War(int nM, string msg)
        {
            return War(nM, LogWin.Default.Log, msg);
        }

        public static DialogResult War(int nM, TextWriter wr, string _msg)
        {
            DialogResult tmp;
            Form form = Form.ActiveForm;
            // With no active form the check fails and the box is shown unowned on the calling
            // thread.
            if (form != null && form.InvokeRequired)
            {
                tmp = (DialogResult) Form.ActiveForm.Invoke(new ShowMessageBox(TheCall), nM, Form.ActiveForm, wr, _msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                string _pref = string.Format("Msg {0}: ", nM);
                wr.WriteLine(_pref + _msg);
                // The direct path uses the "Warning" caption with the warning icon.
                tmp = MessageBox.Show(form, _pref + _msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return tmp;
        }
    }
}
