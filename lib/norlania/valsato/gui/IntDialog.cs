/*
 * Shows a modal dialog asking where to boot from, using two radio buttons in a group box and
 * Ok/Cancel buttons. It encodes the answer as a string: "1" for SD, "0" for the internal drive, or
 * "" when cancelled.
 */
using System.Linq;
using System.Windows.Forms;

namespace norlania.valsato.gui
{
	public static class IntDialog
	{
		public static string ShowDialog(string text, string caption)
		{
			Form form = new Form();
			form.Width = 360;
			form.Height = 150;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ControlBox = false;
			form.Text = caption;
			form.StartPosition = FormStartPosition.CenterParent;

			GroupBox	groupBox = new GroupBox();
			groupBox.Left = 30;
			groupBox.Top = 20;
			groupBox.Width = 250;
			groupBox.Height = 40;
			groupBox.Text = "boot from:";

			RadioButton rbBootSD = new RadioButton(); 
			rbBootSD.Left = 5; 
			rbBootSD.Top = 12; 
			rbBootSD.Width = 50;
			rbBootSD.Text = "SD";
			// SD starts selected, so pressing Ok without a change returns "1".
			rbBootSD.Checked = true;

			RadioButton rbBootINT = new RadioButton();
			rbBootINT.Left = 100; 
			rbBootINT.Top = 12; 
			rbBootINT.Width = 120;
			rbBootINT.Text = "Internal drive";
	
        	Button confirmation = new Button(){ Text = "Ok", Left=50, Width=100, Top=70,
	    		DialogResult = DialogResult.OK};
        	Button cancel = new Button()
        	{ Text = "Cancel", Left=160, Width=100, Top=70, DialogResult = DialogResult.Cancel };
        	// Both radio buttons share one group box, which makes them mutually exclusive, so
        	// exactly one is checked when Ok is pressed.
        	groupBox.Controls.Add( rbBootSD );
        	groupBox.Controls.Add( rbBootINT );
	
        	form.Controls.Add( groupBox );
			form.Controls.Add(confirmation);
        	form.Controls.Add(cancel);
        	form.AcceptButton = confirmation;
			form.CancelButton = cancel;
        	// Both the Cancel button and Escape (through CancelButton) end here with an empty
        	// string.
        	if ( form.ShowDialog() != DialogResult.OK ) return "";

			return ( rbBootSD.Checked == false ) ? "0" : "1";
	    }
	 }
}
