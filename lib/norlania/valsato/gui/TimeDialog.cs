/*
 * Shows a modal dialog with a prompt and a spin-button date/time picker. It returns the picked
 * value as formatted text on Ok, or an empty string on cancel.
 */
using System.Windows.Forms;

namespace norlania.valsato.gui
{
	public static class TimeDialog
	{
		public static string ShowDialog(string text, string caption)
		{
			Form form = new Form();
			form.Width = 500;
			form.Height = 150;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ControlBox = false;
			form.Text = caption;
			form.StartPosition = FormStartPosition.CenterParent;
			Label label = new Label() { Left = 50, Top=20, Width=350, Text=text };
		DateTimePicker	dtPick = new DateTimePicker() { Left = 50, Top=40, Width=400 };
		dtPick.ShowUpDown = true;
		dtPick.Format = DateTimePickerFormat.Custom;
		// The returned text is 15 characters: two-digit month, day, 24-hour hour and minute, then
		// the four-digit year, a dot, and two-digit seconds.
		dtPick.CustomFormat = "MMddHHmmyyyy.ss";
        Button confirmation = new Button(){ Text = "Ok", Left=50, Width=100, Top=70,
	    DialogResult = DialogResult.OK};
        Button cancel = new Button()
{ Text = "Cancel", Left=350, Width=100, Top=70, DialogResult = DialogResult.Cancel };
        form.Controls.Add(dtPick);
		form.Controls.Add(confirmation);
        form.Controls.Add(cancel);
        form.Controls.Add(label);
        form.AcceptButton = confirmation;
		form.CancelButton = cancel;
        if (form.ShowDialog() != DialogResult.OK)
			return "";
		return dtPick.Text;
	    }
	}
}
