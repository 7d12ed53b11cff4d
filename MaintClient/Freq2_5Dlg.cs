/*
 * Dialog for choosing a WiFi band and one of its channels. The caller fills Band1 and Band2, calls
 * SetMode with the current mode, then sets Channel, and after OK reads AmodeP and Channel. Each
 * band change refills the channel list from the array of the checked band.
 */
using System;
using System.Windows.Forms;

namespace MaintClient {
  /// <summary>
  /// WiFi band (5 GHz, mode "a", or 2.4 GHz, mode "g") and channel of the internal PC's access point
  /// (Configure WiFi / Set Mode). Band1 holds the 2.4 GHz channels, Band2 the 5 GHz ones.
  /// </summary>
  public class Freq2_5Dlg: Form {
    RadioButton rbBand1;
    RadioButton rbBand2;
    ComboBox cbChannel;
    Button btOk;
    Button btCancel;

    /// <summary>
    /// Both arrays are read only when the list is refilled, so assign them before calling SetMode.
    /// </summary>
    public string[] Band1 = new string[0];
    public string[] Band2 = new string[0];

    public Freq2_5Dlg() {
      rbBand1 = new RadioButton() { Text = "2.4 GHz", Left = 20, Top = 15, Width = 100 };
      rbBand2 = new RadioButton() { Text = "5 GHz", Left = 130, Top = 15, Width = 100 };
      Label lb = new Label() { Text = "Channel", Left = 20, Top = 50, Width = 60 };
      cbChannel = new ComboBox() { Left = 90, Top = 47, Width = 140, DropDownStyle = ComboBoxStyle.DropDownList };
      btOk = new Button() { Text = "Ok", Left = 20, Top = 85, Width = 90, DialogResult = DialogResult.OK };
      btCancel = new Button() { Text = "Cancel", Left = 140, Top = 85, Width = 90, DialogResult = DialogResult.Cancel };
      rbBand1.CheckedChanged += new EventHandler( band_CheckedChanged );
      rbBand2.CheckedChanged += new EventHandler( band_CheckedChanged );
      Controls.AddRange( new Control[] { rbBand1, rbBand2, lb, cbChannel, btOk, btCancel } );
      AcceptButton = btOk;
      CancelButton = btCancel;
      ClientSize = new System.Drawing.Size( 250, 120 );
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "WiFi Mode";
    }

    /// <summary>
    /// "a" checks the 5 GHz button; any other mode, null included, checks the 2.4 GHz one. The
    /// explicit refill covers the case where neither Checked value changes and no event fires, as
    /// when the same mode is set twice.
    /// </summary>
    public void SetMode( string mode ) {
      rbBand2.Checked = mode == "a";
      rbBand1.Checked = !rbBand2.Checked;
      band_CheckedChanged( null, null );
    }

    public bool AmodeP() {
      return rbBand2.Checked;
    }

    /// <summary>
    /// Empty or non-numeric text gives 0, as happens when the band's list is empty. Set Channel
    /// after SetMode, because the refill selects the first channel.
    /// </summary>
    public int Channel {
      get {
        int ch;
        return int.TryParse( cbChannel.Text, out ch ) ? ch : 0;
      }
      set { cbChannel.SelectedItem = value.ToString(); }
    }

    void band_CheckedChanged( object sender, EventArgs e ) {
      cbChannel.Items.Clear();
      cbChannel.Items.AddRange( AmodeP() ? Band2 : Band1 );
      if ( cbChannel.Items.Count > 0 ) {
        cbChannel.SelectedIndex = 0;
      }
    }
  }
}
