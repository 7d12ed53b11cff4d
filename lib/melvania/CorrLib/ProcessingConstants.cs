/*
 * Shared physical constants: light speed in vacuum and a refraction index; not instantiable.
 */
namespace melvania.CorrLib
{
    public class ProcessingConstants
    {
        public const double LightSpeed = 299792458.0;
        public const double RefractionIndex = 1.000292;

        private ProcessingConstants()
        {
        }
    }
}
