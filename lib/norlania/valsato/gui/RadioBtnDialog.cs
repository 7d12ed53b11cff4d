/*
 * Shows a modal dialog that offers a choice between two labelled radio buttons, laid out at fixed
 * positions with font-based auto scaling. It returns 1 when the first button is chosen, 2 for the
 * second, and 0 when the dialog is cancelled. firstChecked decides which button starts selected.
 */
using System.Drawing;
using System.Windows.Forms;

namespace norlania.valsato.gui
{
    public static class RadioBtnDialog
	{

	public static int ShowDialog(string caption, string r1Txt, string r2Txt, bool firstChecked )
	{
	 	Form form = new Form();
		GroupBox	groupBox = new GroupBox();
		RadioButton rbBootSD = new RadioButton(); 
		RadioButton rbBootINT = new RadioButton(); 
		Button confirmation = new Button() ;
		Button cancel = new Button();

        form.SuspendLayout();
        // 
        // groupBox1
        // 
	groupBox.Controls.Add(rbBootINT);
	groupBox.Controls.Add(rbBootSD);
	groupBox.Location = new System.Drawing.Point(12, 12);
	groupBox.Name = "groupBox1";
	groupBox.Size = new System.Drawing.Size(190, 54);
	groupBox.TabIndex = 0;
	groupBox.TabStop = false;
        // 
        // rbBootSD
        // 
	rbBootSD.AutoSize = true;
	// The button starts unchecked; the real starting choice is applied from firstChecked just
	// before the form is shown.
	rbBootSD.Checked = false;
	rbBootSD.Location = new System.Drawing.Point(8, 19);
	rbBootSD.Name = "radioButton1";
	rbBootSD.Size = new System.Drawing.Size(31, 17);
	rbBootSD.TabIndex = 0;
	rbBootSD.TabStop = true;
	rbBootSD.Text = r1Txt;
	rbBootSD.UseVisualStyleBackColor = true;
        // 
        // rbBootINT
        // 
	rbBootINT.AutoSize = true;
	rbBootINT.Location = new System.Drawing.Point(99, 19);
	rbBootINT.Name = "radioButton2";
	rbBootINT.Size = new System.Drawing.Size(31, 17);
	rbBootINT.TabIndex = 1;
	rbBootINT.TabStop = true;
	rbBootINT.Text = r2Txt;
	rbBootINT.UseVisualStyleBackColor = true;
        // 
        // confirmation
        // 
	confirmation.DialogResult = System.Windows.Forms.DialogResult.OK;
	confirmation.Location = new System.Drawing.Point(22, 81);
	confirmation.Name = "buttonOK";
	confirmation.Size = new System.Drawing.Size(75, 23);
	confirmation.TabIndex = 1;
	confirmation.Text = "OK";
	confirmation.UseVisualStyleBackColor = true;
        // 
        // cancel
        // 
	cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	cancel.Location = new System.Drawing.Point(121, 81);
	cancel.Name = "buttonCancel";
	cancel.Size = new System.Drawing.Size(75, 23);
	cancel.TabIndex = 2;
	cancel.Text = "Cancel";
	cancel.UseVisualStyleBackColor = true;
        // 
        // form
        // 
	form.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	form.ClientSize = new System.Drawing.Size(214, 136);
	form.ControlBox = false;
	form.Controls.Add(cancel);
	form.Controls.Add(confirmation);
	form.Controls.Add(groupBox);
	form.Name = "RadioButtonDlg";
	form.Text = caption;
	    groupBox.ResumeLayout(false);
	    groupBox.PerformLayout();

	form.AcceptButton = confirmation;
	form.CancelButton = cancel;
	// Both buttons share the group box, so checking one unchecks the other, and exactly one is
	// selected when the form opens.
	if (firstChecked) rbBootSD.Checked = true;
	else rbBootINT.Checked = true;
	DialogResult rslt = form.ShowDialog();
	if (rslt != DialogResult.OK) {
		return 0;
	}
	// The first button checked gives 1; otherwise the group guarantees the second is checked,
	// which gives 2.
	if (rbBootSD.Checked) return 1;
	return (2);

	    }
	}
}
