/*
 * A right-click menu for a RichTextBox with one Copy item, which is enabled on popup only when
 * text is selected and copies the selection when clicked.
 */
using System;
using System.Windows.Forms;

namespace QuabeVel
{
    public class RTextContextMenu : ContextMenu
    {
        private RichTextBox rtx;

        public RTextContextMenu(RichTextBox ctl)
        {
            rtx = ctl;
            MenuItems.Add("Cop&y", new EventHandler(CopyClick));
            Popup += new EventHandler(OnPopup);
        }

        private void OnPopup(object sender, EventArgs a)
        {
            if (rtx == null)
                return;
            bool copying = rtx.SelectionLength > 0;
            // Index 0 is the Copy item added in the constructor.
            MenuItems[0].Enabled = copying;
        }

        private void CopyClick(object sender, EventArgs a)
        {
            if (rtx == null)
                return;
            rtx.Copy();
        }

    }
}
