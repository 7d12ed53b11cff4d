/*
 * Dialog listing log files in two checked lists, one for the internal PC and one for its media.
 * The caller fills Internal and External before showing it and, after OK, reads the checked names
 * of both through AllSelectedItems.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MaintClient {
  /// <summary>
  /// Choice of the log files to fetch (Commands / Log File Transfer): those of the internal PC and
  /// those on its media.
  /// </summary>
  public class GetLogDlg: Form {
    /// <summary>
    /// Public so the caller can add the file names; CheckOnClick toggles an item with one click.
    /// </summary>
    public CheckedListBox Internal;
    public CheckedListBox External;

    public GetLogDlg() {
      Label li = new Label() { Text = "Internal PC", Left = 10, Top = 10, Width = 280 };
      Internal = new CheckedListBox() { Left = 10, Top = 30, Width = 280, Height = 250, CheckOnClick = true };
      Label le = new Label() { Text = "Media", Left = 300, Top = 10, Width = 280 };
      External = new CheckedListBox() { Left = 300, Top = 30, Width = 280, Height = 250, CheckOnClick = true };
      Button btOk = new Button() { Text = "Ok", Left = 10, Top = 290, Width = 90, DialogResult = DialogResult.OK };
      Button btCancel = new Button() { Text = "Cancel", Left = 490, Top = 290, Width = 90, DialogResult = DialogResult.Cancel };
      Controls.AddRange( new Control[] { li, Internal, le, External, btOk, btCancel } );
      AcceptButton = btOk;
      CancelButton = btCancel;
      ClientSize = new System.Drawing.Size( 590, 325 );
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Log File Transfer";
    }

    /// <summary>
    /// Returns the checked entries as strings, the internal PC's first and then the media's, each
    /// in list order. The list is empty when nothing is checked, and a name checked in both lists
    /// appears twice.
    /// </summary>
    public List<string> AllSelectedItems() {
      var res = new List<string>();
      foreach ( object o in Internal.CheckedItems ) {
        res.Add( o.ToString() );
      }
      foreach ( object o in External.CheckedItems ) {
        res.Add( o.ToString() );
      }
      return res;
    }
  }
}
