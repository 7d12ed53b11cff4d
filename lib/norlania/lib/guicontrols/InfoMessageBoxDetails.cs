using System;
using System.Text;
using System.Windows.Forms;

using norlania.lib.support;

namespace norlania.lib.guicontrols
{
    /// <summary>
    /// Shows the texts and files of an info message, opened from the "details" link of
    /// InfoMessageBox.
    /// </summary>
    public class InfoMessageBoxDetails : Form
    {
        private TextBox textBoxDetails;
        private Button buttonClose;
        private InfoMessage message;

        public InfoMessageBoxDetails()
        {
            textBoxDetails = new TextBox();
            buttonClose = new Button();
            SuspendLayout();
            textBoxDetails.Multiline = true;
            textBoxDetails.ReadOnly = true;
            textBoxDetails.ScrollBars = ScrollBars.Both;
            textBoxDetails.WordWrap = false;
            textBoxDetails.Dock = DockStyle.Fill;
            buttonClose.Text = "Close";
            buttonClose.DialogResult = DialogResult.OK;
            buttonClose.Dock = DockStyle.Bottom;
            // The Fill control must come before the Bottom one in Controls, so the button gets its
            // strip and the text fills the rest.
            Controls.Add(textBoxDetails);
            Controls.Add(buttonClose);
            // With DialogResult OK on the button, Enter closes the form.
            AcceptButton = buttonClose;
            ClientSize = new System.Drawing.Size(480, 360);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Details";
            ResumeLayout(false);
            NORLANIAForm.InitNORLANIAForm(this);
        }

        public InfoMessage Message
        {
            get { return message; }
            set
            {
                // Writes each text as "key = value" and each file as "key: value". A null message
                // clears the box.
                message = value;
                StringBuilder sb = new StringBuilder();
                if (message != null)
                {
                    foreach (var t in message.Texts)
                        sb.Append(t.Key).Append(" = ").Append(t.Value).Append(Environment.NewLine);
                    foreach (var f in message.Files)
                        sb.Append(f.Key).Append(": ").Append(f.Value).Append(Environment.NewLine);
                }
                textBoxDetails.Text = sb.ToString();
            }
        }
    }
}
