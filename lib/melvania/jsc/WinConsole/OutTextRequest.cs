/*
 * Holds one piece of output text, its colour and its destination, queued until the form's thread
 * writes it.
 */
using System.Drawing;

namespace melvania.jsc.WinConsole {
  /// <summary>
  /// Enqueued output text request.
  /// </summary>
  public struct OutTextRequest {
    public string Text;
    public Color  ForeColor;
    /// <summary>
    /// False sends the text only to the log file.
    /// </summary>
    public bool   ToScreen;
    public OutTextRequest(string x , Color forecolor , bool bToScreen) {
      Text = x;
      ForeColor = forecolor;
      ToScreen = bToScreen;
      }
    }
}
