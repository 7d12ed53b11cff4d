namespace melvania.dx.DxControl
{
  public class UNITSHelper
  {
    //! Returns the length value represented by the specified units enumeration value
    public static int GetUnitValue(UNITS _unit, int _default)
    {
      // Factors are micrometres per unit, so one inch gives 25400. AUTO and any unlisted value
      // return _default.
      switch (_unit)
      {
      case UNITS.AUTO:
        break;
      case UNITS.UM:
        return 1;
      case UNITS.MM:
        return 1000;
      case UNITS.M:
        return 1000*1000;
      case UNITS.IN:
        return  25400;
      case UNITS.FT:
        return 304800;
      }
      return _default;
    }
  }
}
