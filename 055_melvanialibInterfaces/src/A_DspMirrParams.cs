/*
 * Declares DSP parameter sets for the pan axis and the mirror axis, each adding its own axis
 * settings to what IDspParameters already carries.
 */
using System.Linq;
using System.Xml.Serialization;

namespace melvania.lib.Interfaces
{
    public interface IDspPanParameters : IDspParameters // contains all from IDspStylePan
    {
        double ReturnSpeed { get; }
        int InputAxisEncoderCount { get; }
        bool InputAxisEncoderCountSpecified { get; }
        double TimeCorr { get; }
        bool CompletePass { get; }
        int RotationAccuracy { get; }
        double VelocityFactor { get; }
        int GearBox { get; }
    }

    public interface IDspMirrorParameters : IDspParameters // contains all from IDspStyleMirror
    {
        bool UseIndexMarkCapture { get; }
        bool bMirrorDown { get; }
    }
}
