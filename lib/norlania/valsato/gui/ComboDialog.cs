/*
 * Shows a modal fixed-size dialog with a prompt, a drop-down list of the given strings and
 * Ok/Cancel buttons. It returns the picked string, or an empty string on cancel.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace norlania.valsato.gui
{
	public static class ComboDialog
	{
		public static string ShowDialog(string text, string caption, List<string> vals)
		{
			Form form = new Form();
			form.Width = 500;
			form.Height = 150;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ControlBox = false;
			form.Text = caption;
			form.StartPosition = FormStartPosition.CenterParent;
			Label label = new Label() { Left = 50, Top=20, Width=350, Text=text };
		ComboBox	combo = new ComboBox() { Left = 50, Top=40, Width=400 };
		// DropDownList allows no typed text, so an Ok result is one of the entries in vals.
		combo.DropDownStyle = ComboBoxStyle.DropDownList;
		foreach ( string s in vals ) combo.Items.Add(s);
		// This preselects the first value. vals must be non-null and hold at least one item,
		// because vals[0] throws on an empty list.
		combo.Text = vals[0];
        	Button confirmation = new Button(){ Text = "Ok", Left=50, Width=100, Top=70,
	    	DialogResult = DialogResult.OK};
        	Button cancel = new Button()
        	{ Text = "Cancel", Left=350, Width=100, Top=70, DialogResult = DialogResult.Cancel };
        	form.Controls.Add(combo);
        	form.Controls.Add(confirmation);
        	form.Controls.Add(cancel);
        	form.Controls.Add(label);
        	form.AcceptButton = confirmation;
		form.CancelButton = cancel;
        	return (form.ShowDialog() == DialogResult.OK) ? combo.Text : "";
	    }
	}
}
