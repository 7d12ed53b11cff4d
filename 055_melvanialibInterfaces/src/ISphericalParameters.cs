/*
 * Adds speed bounds to the deflection and encoder parameters it inherits.
 */
using System.Xml.Serialization;

namespace melvania.lib.Interfaces
{
    public interface ISphericalParameters : IDeflectionParameters, IEncoderParameters
    {
        double MinSpeed { get; }
        double MaxSpeed { get; }
    }
}
