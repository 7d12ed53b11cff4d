/*
 * Holds one ADC10 channel's coefficients A and B, its channel number, units and description, all
 * set by the constructor and publicly writable.
 */
namespace melvania.lib.Interfaces
{
  //ADC10 parameters
  public class ADC10_Parameter
  {
    public ADC10_Parameter(double _A, double _B, int _Channel, string _Units, string _Descr)
    {
      A = _A;
      B = _B;
      Channel = _Channel;
      Units = _Units;
      Descr = _Descr;
    }

    public double A;
    public double B;
    public int Channel;
    public string Units;
    public string Descr;
  }
}
