/*
 * Runs a long operation on a thread-pool thread while a form is locked. DoLong stores the
 * operation and its epilogue, saves the cursor, shows the wait cursor and disables the control
 * box, toolbar buttons, listed controls and menus, while the cancel items go the other way. After
 * the operation, the epilogue runs on the UI thread, then controls and cursor are restored. An
 * exception from the operation reaches Application.OnThreadException on the UI thread. The
 * operation, epilogue and error sit in single fields, so one run at a time is assumed.
 */
using System.Windows.Forms;
using melvania.lib.Gen;

namespace melvania.lib.Winc {
    public class UIStarter {

        // Fields
        private Form m_form;
        private ToolBar m_tb;
        private Control[] m_ctrls;
        private MenuItem[] m_menus;
        /// <summary>
        /// The caller sets these cancel members after construction; EnableControls always gives
        /// them the opposite of the other controls' state.
        /// </summary>
        public Button m_cancelButton;
        public ToolBarButton m_cancel;
        public MenuItem m_cancelItem;
        /// <summary>
        /// Holds the cursor saved by DisableControls, which EnableControls() restores.
        /// </summary>
        private Cursor m_cursv;
        private FVV m_operation;
        private FVV m_epilogue;
        /// <summary>
        /// Carries the exception from the pool thread to RaiseError on the UI thread.
        /// </summary>
        private System.Exception m_error;

        // Methods
        public UIStarter(Form frm, Control[] ctrls, MenuItem[] menus, ToolBar tb) {
            this.m_form = frm;
            this.m_ctrls = ctrls;
            this.m_menus = menus;
            this.m_tb = tb;
        }

        public void EnableControls(bool _enable) {
            this.m_form.ControlBox = _enable;
            if (this.m_tb != null) {
                for (int i = 0; i < this.m_tb.Buttons.Count; i++) {
                    ToolBarButton button = this.m_tb.Buttons[i];
                    button.Enabled = _enable;
                }
            }
            if (this.m_cancel != null) {
                this.m_cancel.Enabled = !_enable;
            }
            if (this.m_ctrls != null) {
                foreach (Control control in this.m_ctrls) {
                    control.Enabled = _enable;
                }
            }
            if (this.m_cancelButton != null) {
                this.m_cancelButton.Enabled = !_enable;
            }
            if (this.m_menus != null) {
                foreach (MenuItem item in this.m_menus) {
                    item.Enabled = _enable;
                }
            }
            if (this.m_cancelItem != null) {
                this.m_cancelItem.Enabled = !_enable;
            }
        }

        /// <summary>
        /// Restores the cursor only if DisableControls has saved one.
        /// </summary>
        public void EnableControls() {
            this.EnableControls(true);
            if (this.m_cursv != null) {
                this.m_form.Cursor = this.m_cursv;
            }
        }

        public void DisableControls() {
            this.m_cursv = this.m_form.Cursor;
            this.m_form.Cursor = Cursors.WaitCursor;
            this.EnableControls(false);
        }

        public void DoLong(FVV op, FVV epilogue) {
            this.m_operation = op;
            this.m_epilogue = epilogue;
            this.DisableControls();
            // Runs DoLong1 on a thread-pool thread, so op must not touch controls directly.
            // EndInvoke in the completion callback raises an exception of op on the UI thread.
            FVV d = new FVV(this.DoLong1);
            d.BeginInvoke(new System.AsyncCallback(this.DoLongDone), d);
        }

        /// <summary>
        /// Runs on a pool thread; EndInvoke rethrows the operation's exception, which is then
        /// marshalled to the form.
        /// </summary>
        private void DoLongDone(System.IAsyncResult ar) {
            try {
                ((FVV)ar.AsyncState).EndInvoke(ar);
            }
            catch (System.Exception ex) {
                this.m_error = ex;
                this.m_form.BeginInvoke(new FVV(this.RaiseError));
            }
        }

        private void RaiseError() {
            Application.OnThreadException(this.m_error);
        }

        /// <summary>
        /// Invoke blocks until the epilogue has run on the UI thread. The nested finally blocks
        /// queue EnableControls even if the operation or epilogue throws, and the exception still
        /// reaches EndInvoke.
        /// </summary>
        private void DoLong1() {
            try {
                this.m_operation();
            }
            finally {
                try {
                    if (this.m_epilogue != null) {
                        this.m_form.Invoke(this.m_epilogue);
                    }
                }
                finally {
                    this.m_form.BeginInvoke(new FVV(this.EnableControls));
                }
            }
        }
    }
}
