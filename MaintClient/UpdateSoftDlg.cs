/*
 * Dialog for picking a software package file and whether the maintenance service is updated too.
 * The path can be typed or chosen with the browse button, and the caller reads FileName and
 * InstallMaint after OK.
 */
using System;
using System.Windows.Forms;

namespace MaintClient {
  /// <summary>
  /// Choice of the software package to send to the internal PC (Configure System / Update
  /// Software), and whether the maintenance service is updated with it.
  /// </summary>
  public class UpdateSoftDlg: Form {
    TextBox tbFile;
    CheckBox cbMaint;

    public UpdateSoftDlg() {
      Label lb = new Label() { Text = "Software package", Left = 20, Top = 20, Width = 120 };
      tbFile = new TextBox() { Left = 20, Top = 42, Width = 300 };
      Button btBrowse = new Button() { Text = "...", Left = 330, Top = 40, Width = 40 };
      cbMaint = new CheckBox() { Text = "Update the maintenance service too", Left = 20, Top = 75, Width = 300 };
      Button btOk = new Button() { Text = "Ok", Left = 20, Top = 110, Width = 90, DialogResult = DialogResult.OK };
      Button btCancel = new Button() { Text = "Cancel", Left = 280, Top = 110, Width = 90, DialogResult = DialogResult.Cancel };
      btBrowse.Click += new EventHandler( btBrowse_Click );
      Controls.AddRange( new Control[] { lb, tbFile, btBrowse, cbMaint, btOk, btCancel } );
      AcceptButton = btOk;
      CancelButton = btCancel;
      ClientSize = new System.Drawing.Size( 390, 145 );
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Update Software";
    }

    /// <summary>
    /// Returns the text box as it stands: a typed path is not checked and may be empty.
    /// </summary>
    public string FileName {
      get { return tbFile.Text; }
    }

    /// <summary>
    /// Returns the checkbox state, which is unchecked when the dialog opens.
    /// </summary>
    public bool InstallMaint {
      get { return cbMaint.Checked; }
    }

    /// <summary>
    /// CheckFileExists makes the file dialog accept only an existing file. Cancel leaves the typed
    /// path unchanged, and the using block disposes the dialog once it closes.
    /// </summary>
    void btBrowse_Click( object sender, EventArgs e ) {
      using ( var d = new OpenFileDialog() ) {
        d.Title = "Choose software package";
        d.CheckFileExists = true;
        if ( d.ShowDialog( this ) == DialogResult.OK ) {
          tbFile.Text = d.FileName;
        }
      }
    }
  }
}
