/*
 * Declares TML parameter sets for the pan and mirror axes. The pan set adds three untyped setup
 * tables, whose entries callers must cast, plus speed, encoder, timing and gear settings.
 */
using System.Linq;
using System.Xml.Serialization;
using System.Collections;

namespace melvania.lib.Interfaces
{
    public interface ITmlPanParameters : ITmlParameters // contains all from ITmlParameters
    {
        Hashtable TmlSetup { get; }
        Hashtable TmlSetupPos { get; }
        Hashtable TmlSetupWork { get; }

        double ReturnSpeed { get; }

        int InputAxisEncoderCount { get; }
        /// <summary>
        /// Tells whether InputAxisEncoderCount holds a value.
        /// </summary>
        bool InputAxisEncoderCountSpecified { get; }
        double TimeCorr { get; }
        bool CompletePass { get; }
        int RotationAccuracy { get; }
        double VelocityFactor { get; }
        int GearBox { get; }
        double TargetingSpeed { get; }
    }

    public interface ITmlMirrorParameters : ITmlParameters // contains all from ITmlParameters
    {
        bool UseIndexMarkCapture { get; }
        bool bMirrorDown { get; }
    }
}
