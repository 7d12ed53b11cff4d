/*
 * Asks a yes-or-no question in large type; the caller sets the title and message, and the result
 * comes from the OK or Cancel button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SPCViews
{
    /// <summary>
    /// A question in large type with OK and Cancel, for a touch screen.
    /// </summary>
    public class BigDialog : Form
    {
        Label m_message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public BigDialog()
        {
            Font = new Font("Arial", 20F);
            ClientSize = new Size(520, 240);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Size = new Size(160, 60) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Size = new Size(160, 60) };
            // The panel flows right to left, so Cancel, added first, sits at the right edge and OK
            // sits to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 72, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // The bottom panel, added last, is docked first; the message then fills the space left
            // above it.
            Controls.Add(m_message);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string DialogMessage
        {
            set { m_message.Text = value; }
        }

        public string DialogTitle
        {
            set { Text = value; }
        }
    }
}
