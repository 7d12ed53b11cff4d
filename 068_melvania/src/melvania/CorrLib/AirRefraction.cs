/*
 * Computes the refractive index of air from Celsius temperature, pressure and water-vapour
 * pressure. The other methods each derive one argument and pass it down the chain: vapour pressure
 * from humidity, and pressure from altitude.
 */
using System;

namespace melvania.CorrLib
{
	public class AirRefraction
	{
		public AirRefraction()
		{
		}

		/// <summary>
		/// Вычисление индекса преломления по абсолютной влажности.
		/// </summary>
		public static double GetRefractionIndexByAbsHumidity(double TCel, double P, double PWater)
		{
			double lambda = 0.645;
			double b =  0.0472326 / (173.3 - 1 / lambda / lambda);
			double v1 = b * P * (1 + P * (60.1 - 0.972 * TCel) * 1e-10) /
				96095.43 / (1 + 0.003661 * TCel);
			double v2 = PWater * (3.7345 - 0.0401 / lambda / lambda) * 1e-10;
			double v4 = v1 - v2;
			return 1 + v4;
		}

		public static double GetRefractionIndexByRelHumidity(double TCel, double P, double Hum)
		{
			// Pw rises exponentially with temperature, and Hum scales it, so Hum = 0.5 passes half
			// of Pw on as the water-vapour pressure.
			double Pw = 611.2 * Math.Exp(17.62 * TCel / (243.12 + TCel));
			return GetRefractionIndexByAbsHumidity(TCel, P, Pw * Hum);
		}

		public static double GetPressureByAltitude(double _AltitudeInMeters)
		{
			// Pressure falls by a factor of 0.877 per kilometre from 101325, so 0 m gives 101325
			// and 1000 m gives about 88862.
			double res = Math.Pow(0.877, _AltitudeInMeters / 1000) * 101325;
			return res;
		}
		public static double GetRefractionIndexByAltitude(double TCel, double AltInMeters, double RelHumidity)
		{
			return GetRefractionIndexByRelHumidity(TCel, GetPressureByAltitude(AltInMeters), RelHumidity);
		}
	}
}
