namespace melvania.lib.RSParm
{
  /// <summary>
  /// One history line (LI element) of a parameter file: the HID attribute and the text.
  /// </summary>
  public class HistoryLine
  {
    public string hid;
    public string comment;
  }
}
