/*
 * Holds fixed constants, light speed and a refractive index; the private constructor blocks
 * instances.
 */
namespace melvania.CorrLib {
 public class ProcessingConstants {
    public const double LightSpeed = 2.99792458e8; // m/sec
    public const double RefractionIndex = 1.000292; // dimensionless
 private ProcessingConstants() { }
}
}
