/*
 * Runs a long operation on the thread pool while the form's controls are locked, then restores
 * them. DoLong stores the operation and epilogue in fields, saves the cursor, disables the
 * controls and starts DoLong1 asynchronously. DoLong1 runs the operation, then runs the epilogue
 * on the UI thread and queues the re-enabling. The delegates, cursor and error live in fields, so
 * only one operation at a time is tracked.
 */
using System.Windows.Forms;
using melvania.lib.Gen;


namespace melvania.lib.Winc {
	public class UIStarter {
		private Form m_form;
		private ToolBar m_tb;
		private Control[] m_ctrls;
		private MenuItem[] m_menus;

		/// <summary>
		/// The cancel controls are public so callers can attach them after construction.
		/// EnableControls sets each one opposite to the rest, so they are enabled only while an
		/// operation runs.
		/// </summary>
		public Button m_cancelButton;
		public ToolBarButton m_cancel;
		public MenuItem	m_cancelItem;


		private Cursor m_cursv;

		private FVV m_operation;
		private FVV m_epilogue;


		public UIStarter(Form frm, Control[] ctrls, MenuItem[] menus, ToolBar tb) {
			m_form = frm;
			m_ctrls = ctrls;
			m_menus = menus;
			m_tb = tb;
		}

		public void EnableControls(bool _enable) {
			m_form.ControlBox = _enable;
			if( m_tb != null ) {
				for( int i=0; i<m_tb.Buttons.Count; i++) {
					ToolBarButton tbb = m_tb.Buttons[i];
					tbb.Enabled = _enable;
				}
			}
			if( m_cancel != null ) m_cancel.Enabled = !_enable;

			if( m_ctrls != null ) {
				foreach(Control c in m_ctrls) c.Enabled = _enable;
			}

			if( m_cancelButton != null ) m_cancelButton.Enabled = !_enable;

			if( m_menus != null ) {
				foreach( MenuItem mi in m_menus ) mi.Enabled = _enable;
			}

			if( m_cancelItem != null ) m_cancelItem.Enabled = !_enable;

		}

		public void EnableControls() {
			EnableControls(true);
			if( m_cursv != null ) m_form.Cursor = m_cursv;

		}

		public void DisableControls() {
            // The cursor is saved before the wait cursor replaces it, and EnableControls()
            // restores it.
            m_cursv = m_form.Cursor;
            m_form.Cursor = Cursors.WaitCursor;
			EnableControls(false);
		}

		
		public void DoLong(FVV op, FVV epilogue) {
			m_operation = op;
			m_epilogue = epilogue;

			DisableControls();

       		// Asynchronous delegate invocation runs DoLong1 on the thread pool. EndInvoke is called
       		// in the completion callback, and an exception thrown by the operation is raised on the UI thread.
       		melvania.lib.Gen.FVV d = new melvania.lib.Gen.FVV(DoLong1);
       		d.BeginInvoke(new System.AsyncCallback(DoLongDone), d);
		}
		private System.Exception m_error;
		private void DoLongDone(System.IAsyncResult ar) {
			try {
				((melvania.lib.Gen.FVV)ar.AsyncState).EndInvoke(ar);
			} catch (System.Exception ex) {
				// Stored in a field for RaiseError, which reads it once BeginInvoke runs it on the
				// form's thread.
				m_error = ex;
				m_form.BeginInvoke(new melvania.lib.Gen.FVV(RaiseError));
			}
		}
		private void RaiseError() {
			Application.OnThreadException(m_error);
		}
		private void DoLong1() {
			try {
				m_operation();
			} finally {
				// Invoke blocks this pool thread until the epilogue finishes on the UI thread. The
				// finally block runs it even when the operation throws, and the controls are
				// re-enabled after it.
				if( m_epilogue != null ) m_form.Invoke(m_epilogue);

                m_form.BeginInvoke(new melvania.lib.Gen.FVV(this.EnableControls));
			}
		}

	}
}
