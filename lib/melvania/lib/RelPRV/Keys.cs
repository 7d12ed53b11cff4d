using System;

namespace melvania.lib.RelPRV
{
  /// <summary>   Utilities for implementation of items missing in ICS3014 interface  </summary>
  internal class Keys
  {
    /// <summary>
    /// Splits on ';' without trimming, and a null string throws.
    /// </summary>
    public static string[] Values(string _ks)
    {
      return _ks.Split(';');
    }
  }


}
