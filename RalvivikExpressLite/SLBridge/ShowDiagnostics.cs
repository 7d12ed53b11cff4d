/*
 * Runs the CBUS and thermo-sensor diagnostics against Scan.Modules, writes both results into a
 * timestamped HTML report through DiagWriter, and returns the report path.
 */
using System;
using System.Windows.Forms;
using System.IO;
using melvania.sc.RalvivikBridge;

namespace SLBridge
{
  public class ShowDiagnostics
  {
    static public String DiagFileDirectory;
    
    /// <summary>
    /// Any exception raised while diagnosing or writing is shown in a message box, and the method
    /// then returns null instead of a path.
    /// </summary>
    static public string Show(string dir, String scannerId)
    {
      CBUSDiagnostic d = new CBUSDiagnostic();
      d.manager = Scan.Modules;
      DiagWriter wr = new DiagWriter();
      wr.scID = scannerId;
      wr.dateTime = DateTime.Now;
      try
      {
        d.RunDiagnostic(Scan.Modules);
        TSensorDiagnostic ts = new TSensorDiagnostic();
        ts.RunDiagnostic(Scan.Modules.m_TSManager.m_FBSensors.Values);
        // The escaped underscores appear literally, so the name is "hw", then year_month_day
        // hour_minute, then ".htm".
        string fn = Path.Combine(dir, "hw" + DateTime.Now.ToString(@"yyyy\_MM\_dd HH\_mm") + ".htm");
        wr.Write(fn, d.GetResult(), ts.GetTSensors());
        return fn;
      }
      catch (Exception ex) { MessageBox.Show("Error: " + ex.Message); return null; }
    }

    /// <summary>
    /// Uses the static DiagFileDirectory as the output folder.
    /// </summary>
    static public string Show(String scannerId)
    {
      return Show(DiagFileDirectory,scannerId);
    }
  }
}
