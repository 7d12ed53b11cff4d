/*
 * Computes the refractive index of air from temperature in Celsius, pressure in Pa and
 * water-vapour pressure. The vapour input can be given directly, as relative humidity, or with the
 * pressure taken from altitude, and every entry point ends in GetRefractionIndexByAbsHumidity.
 */
using System;
namespace melvania.CorrLib
{
	public class AirRefraction
	{
		static public double GetRefractionIndexByAbsHumidity( double TCel, double P, double PWater )
		{
			double	lam		= 0.645;
			double	n10		= 0.0472326 / (173.3 - 1/lam/lam);
			double	n1		= n10*P*(1+P*(60.1-0.972*TCel)*1e-10)/96095.43/(1+0.003661*TCel);
			double	n		= n1 - PWater*(3.7345 - 0.0401/lam/lam) * 1e-10;
			return 1+n;
		}
			
		// P == 101325 (60%, 20C) -> refraction index = 1.00027139
		// P == 101325 (60%, 0C) -> refraction index = 1.00028984

		// TCel = Celcius Temperature
		// P = Air pressure in Pa
		// Hum = relative humidity 0..1

		static public double	GetRefractionIndexByRelHumidity( double TCel, double P, double Hum )
		{
			// PWater is the vapour pressure at full humidity, which Hum (0..1) then scales before
			// the call.
			double	PWater 	= 611.2*Math.Exp(17.62*TCel/(243.12+TCel));
			return GetRefractionIndexByAbsHumidity( TCel, P, PWater*Hum );
		}

		static public double	GetPressureByAltitude( double _AltitudeInMeters )
		{
			// Pressure starts at 101325 Pa at zero altitude and falls by a factor of 0.877 per
			// 1000 m, so 1000 m gives about 88862 Pa.
			return Math.Pow(0.877, _AltitudeInMeters/1000) * 101325;
		}

		static public double	GetRefractionIndexByAltitude( double TCel, double AltInMeters, double RelHumidity )
		{
			return GetRefractionIndexByRelHumidity( TCel, GetPressureByAltitude(AltInMeters), RelHumidity );
		}
	}
}
