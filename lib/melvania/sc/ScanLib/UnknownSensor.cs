/*
 * Provides a placeholder ThermoSensor whose enable and measure steps do nothing, reporting the
 * inherited Value unchanged, a zero serial number and no delay.
 */
namespace melvania.sc.ScanLib
{
    public class UnknownSensor: ThermoSensor
     {
 		  public UnknownSensor(CBUSStation station,int n):base(station,n)
 		   {
          }

         public override void Enable()
           {
           }

         public override string Description()
         {
             return "Dummy " + Station.ToString() + " UNKNOWN" + NumberDesc();
         }
         
         public override double Result()
         {
             // Measure does nothing, so this returns the inherited Value as it stands.
             return Value;
         }

         public override void Measure()
         {
         }

         public override ulong SerialNumber()
         {
             return 0UL;
         }

         public override int Delay
         {
             get { return 0; }
             
         }
  

    }
}
