/*
 * Shows a modal text-entry dialog with a prompt, an optional default value and an optional
 * validator. It returns the entered text on Ok, or an empty string on cancel. The form, the text
 * box and the validator live in static fields so the static click handlers can reach them; a
 * second call made while one dialog is open would replace them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace norlania.valsato.gui
{
    /// <summary>
    /// Inspects the text box and returns true when its content is acceptable.
    /// </summary>
    public delegate bool ValidateFun( TextBox t );

    public static class StringDialog
    {
        private static TextBox textBox;
        private static Form prompt;
        private static ValidateFun valf = null;

        public static string ShowDialog(string text, string caption,
					string def = "", ValidateFun valid = null )
        {
			Font font = new Font("Microsoft Sans Serif", 10F,  System.Drawing.FontStyle.Regular,
				System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        	// Cleared on every call so that a validator from an earlier call does not apply to
        	// this one.
        	valf = null;
            prompt = new Form()
            {
                Width = 500,
                Height = 150,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ControlBox = false,
                Text = caption,
                Font = font,
                StartPosition = FormStartPosition.CenterParent
            };
            Label textLabel = new Label() { Left = 50, Top=20, Width=350, Text=text, 
                                            Font = font};
            textBox = new TextBox() { Left = 50, Top=40, Width=400, Font = font };
            textBox.Text = def;
            // Neither button carries a DialogResult; the click handlers set it, which lets
            // ok_Click keep the form open on invalid input.
            Button cancel = new Button() { Text = "Cancel", Left=350, Width=100, Top=70 };
            Button confirmation = new Button() { Text = "Ok", Left=50, Width=100, Top=70 };
            confirmation.Click += new EventHandler(ok_Click);
            cancel.Click += new EventHandler(cancel_Click);
            prompt.Controls.Add(textBox);
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(cancel);
		    prompt.Controls.Add(textLabel);
            prompt.CancelButton = cancel;
            prompt.StartPosition = FormStartPosition.CenterParent;
	    	if ( valid != null )
	    	{
		   		valf = valid;
	    	}
	   		else
	   		{
            	// Enter acts as Ok only when no validator is given.
            	prompt.AcceptButton = confirmation;
	    	}
            return prompt.ShowDialog() == DialogResult.OK ? textBox.Text : "";
        }

        private static void cancel_Click(Object sender, EventArgs e)
        {
            textBox.Text = "";
            prompt.DialogResult = DialogResult.Cancel;
            prompt.Close();
        }

        private static void ok_Click( Object sender, EventArgs e )
        {
            bool result = false;
	    
	    	if ( valf == null )
	    	{
	        	prompt.DialogResult = DialogResult.OK;
	        	prompt.Close();
            	return;
	    	}

	    	result = valf(textBox);
	
	    	if ( result == true )
	    	{
	        	prompt.DialogResult = DialogResult.OK;
	        	prompt.Close();
            	return;
	    	}

			// Reached only when the validator returned false; the dialog stays open so the user
			// can correct the text.
			MessageBox.Show("Invalid data in textbox",
                      "Error",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Error);
        }
        
    }
}
