/*
 * Dialog that shows the internal PC's time and zone and sends changes while it stays open. Setup
 * fills the fields from the server's strings. Each Set button stores its argument and operation in
 * the main form's m_arg and m_cmd and then calls work, so the command is carried out by the main
 * form.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using MaintLib;

namespace MaintClient {
  /// <summary>
  /// Time and time zone of the internal PC (Configure System / Time/Zone): shows what the server
  /// reports and sends a new time or zone through the client's service thread.
  /// </summary>
  public class TimeZoneDlg: Form {
    /// <summary>
    /// Used both to display the time and to format what Set Time sends, so the two always agree.
    /// </summary>
    const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
    MainForm m_main;
    DateTimePicker dtTime;
    TextBox tbZone;

    public TimeZoneDlg( MainForm main ) {
      m_main = main;
      Label lt = new Label() { Text = "Time", Left = 20, Top = 20, Width = 60 };
      dtTime = new DateTimePicker() { Left = 90, Top = 17, Width = 180, Format = DateTimePickerFormat.Custom, CustomFormat = TimeFormat };
      Button btTime = new Button() { Text = "Set Time", Left = 280, Top = 15, Width = 90 };
      Label lz = new Label() { Text = "Zone", Left = 20, Top = 55, Width = 60 };
      tbZone = new TextBox() { Left = 90, Top = 52, Width = 180 };
      Button btZone = new Button() { Text = "Set Zone", Left = 280, Top = 50, Width = 90 };
      Button btClose = new Button() { Text = "Close", Left = 280, Top = 90, Width = 90, DialogResult = DialogResult.Cancel };
      btTime.Click += new EventHandler( btTime_Click );
      btZone.Click += new EventHandler( btZone_Click );
      Controls.AddRange( new Control[] { lt, dtTime, btTime, lz, tbZone, btZone, btClose } );
      CancelButton = btClose;
      ClientSize = new System.Drawing.Size( 390, 125 );
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Time/Zone";
    }

    /// <summary>
    /// A time string that doesn't parse with the invariant culture leaves the picker at its current
    /// value; the zone text is taken as given.
    /// </summary>
    public void Setup( string dt, string zone ) {
      DateTime t;
      if ( DateTime.TryParse( dt, CultureInfo.InvariantCulture, DateTimeStyles.None, out t ) ) {
        dtTime.Value = t;
      }
      tbZone.Text = zone;
    }

    void btTime_Click( object sender, EventArgs e ) {
      // The invariant culture keeps the digits and separators of TimeFormat whatever the user's
      // locale is.
      m_main.m_arg = dtTime.Value.ToString( TimeFormat, CultureInfo.InvariantCulture );
      m_main.m_cmd = OPER.SetTime;
      m_main.work();
    }

    void btZone_Click( object sender, EventArgs e ) {
      // An empty zone sends nothing; a zone of only spaces is still sent.
      if ( string.IsNullOrEmpty( tbZone.Text ) ) {
        return;
      }
      m_main.m_arg = tbZone.Text;
      m_main.m_cmd = OPER.SetZone;
      m_main.work();
    }
  }
}
