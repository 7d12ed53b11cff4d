using System.Collections;
using System.Windows.Forms;
using norlania.lib.math.geom;

namespace melvania.lib.MaskView
{
	/// <summary>
	/// Undo and redo of the edits of a view's mask: keeps the mask as it was at SetBmp and the edits
	/// made since; an undo puts that mask back and makes the remaining edits again. The view's
	/// tools hand their edits here (the view's CanUndo), and the undo and redo buttons are enabled
	/// while there is something to undo or redo.
	/// </summary>
	public class EdtCmdQ
	{
		private MaskView m_view;
		private ToolBarButton m_undoBtn, m_redoBtn;
		private BitMask m_base;
		private ArrayList m_cmds = new ArrayList();
		private ArrayList m_redo = new ArrayList();

		public EdtCmdQ(MaskView view, ToolBarButton undo, ToolBarButton redo)
		{
			m_view = view;
			m_undoBtn = undo;
			m_redoBtn = redo;
			view.CmdQ = this;
		}

		public void SetBmp()
		{
			m_base = m_view.Edt == null ? null : new BitMask(m_view.Edt);
			m_cmds.Clear();
			m_redo.Clear();
			UpdateButtons();
		}

		public void addCmd(XUndoI u)
		{
			if (u.Start)
			{
				SetBmp();
				return;
			}
			m_cmds.Add(u);
			m_redo.Clear();
			UpdateButtons();
		}

		public bool HasInfo()
		{
			return m_cmds.Count > 0;
		}

		public void doUndo()
		{
			if (m_cmds.Count == 0 || m_base == null || m_view.Edt == null)
				return;
			XUndoI u = (XUndoI)m_cmds[m_cmds.Count - 1];
			m_cmds.RemoveAt(m_cmds.Count - 1);
			m_redo.Add(u);
			m_view.Edt.AllSame(m_base);
			foreach (XUndoI c in m_cmds)
				c.Do(m_view.Edt);
			m_view.Invalidate();
			UpdateButtons();
		}

		public void doRedo()
		{
			if (m_redo.Count == 0 || m_view.Edt == null)
				return;
			XUndoI u = (XUndoI)m_redo[m_redo.Count - 1];
			m_redo.RemoveAt(m_redo.Count - 1);
			u.Do(m_view.Edt);
			u.Inv();
			m_cmds.Add(u);
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			m_undoBtn.Enabled = m_cmds.Count > 0;
			m_redoBtn.Enabled = m_redo.Count > 0;
		}
	}
}
