/*
 * Shows a modal dialog with a prompt and a numeric spinner bounded by min and max. It returns the
 * chosen integer on Ok, or min-1 on cancel, a value outside the allowed range.
 */
using System.Windows.Forms;

namespace norlania.valsato.gui
{
	public static class IntegerDialog
	{
		public static int ShowDialog( string text, string caption, int min, int max, int initial )
		{
			Form form = new Form();
			form.Width = 500;
			form.Height = 150;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ControlBox = false;
			form.Text = caption;
			form.StartPosition = FormStartPosition.CenterParent;
			Label label = new Label() { Left = 50, Top=20, Width=350, Text=text };
			NumericUpDown nUpDown = new NumericUpDown() { Left = 50, Top=40, Width=400 };
			// Minimum and Maximum are set before Value because NumericUpDown rejects a Value
			// outside its current range. initial must lie within min..max or the assignment
			// throws.
			nUpDown.Minimum = min;
			nUpDown.Maximum = max;
			nUpDown.Value = initial;
        	Button confirmation = new Button(){ Text = "Ok", Left=50, Width=100, Top=70,
	    		DialogResult = DialogResult.OK};
        	Button cancel = new Button()
        	{ Text = "Cancel", Left=350, Width=100, Top=70, DialogResult = DialogResult.Cancel };
        	form.Controls.Add(nUpDown);
        	form.Controls.Add(confirmation);
        	form.Controls.Add(cancel);
        	form.Controls.Add(label);
        	form.AcceptButton = confirmation;
			form.CancelButton = cancel;
        	if ( form.ShowDialog() != DialogResult.OK )
        	{
				// min-1 is the cancel marker; for example, with min = 1 a cancel returns 0.
				return min-1;
        	}
        	return (int)nUpDown.Value;
	    	
	    }
	}
}
