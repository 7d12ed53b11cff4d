/*
 * Converts CBUS_A addresses to and from their enum names and integer values by a linear search of
 * the All table. Only values listed in All can be found, and unmatched input throws
 * ApplicationException.
 */
namespace melvania.lib.Interfaces
{
  //coder between names & ints for CBUS destinations
  public class CbusTranslation
  {
    /// <summary>
    /// Lookup table for NameToAdr and IntToAdr; an enum member left out here cannot be resolved
    /// from a name or number.
    /// </summary>
    static public CBUS_A[] All =
      {
        CBUS_A.ADC,
          CBUS_A.S3DB0,
          CBUS_A.S3DB1,
          CBUS_A.S3DE,
          CBUS_A.S3DP,
          CBUS_A.S3DI,
          CBUS_A.S3DN,
          CBUS_A.S3DL0,
          CBUS_A.S3DL1,
          CBUS_A.TST0,
          CBUS_A.TST1,
          CBUS_A.BV0,
          CBUS_A.BV1,
          CBUS_A.BV2,
          CBUS_A.BT2,
          CBUS_A.S3DC,
          CBUS_A.S3DO0,
          CBUS_A.S3DO1,
          CBUS_A.S3DC1,
          CBUS_A.S3DQ0,
          CBUS_A.S3DQ,
          CBUS_A.PWR,
          CBUS_A.LSFTY,
          CBUS_A.S3DW,
          CBUS_A.S3DL2,
          CBUS_A.S3DL3,
          CBUS_A.S3DC2,
          CBUS_A.TILT,
          CBUS_A.FAN0,
          CBUS_A.FAN1
      };

    static public string AdrToName(CBUS_A a)
    {
      return a.ToString();
    }

    static public CBUS_A NameToAdr(string nm)
    {
      // The comparison is exact and case-sensitive, so "adc" does not match ADC.
      foreach (CBUS_A t in All) if (nm == AdrToName(t)) return t;
      throw new System.ApplicationException(string.Format("Unknown CBUS name: {0}", nm));
    }

    static public CBUS_A IntToAdr(int nm)
    {
      // Matches on the enum's underlying integer, so only numbers of listed members succeed.
      foreach (CBUS_A t in All) if (nm == (int) t) return t;
      throw new System.ApplicationException(string.Format("Unknown CBUS name: {0}", nm));
    }
  }
}
