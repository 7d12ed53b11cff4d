using melvania.lib.Interfaces;
using melvania.CorrLib;
namespace melvania.CorrLib
{
  /// <summary>
  /// An interface telling an object providing spherical caorrection data
  /// </summary>
  public interface ISphericalCorrData:IDeflectionData
  {
    /// <summary>
    /// Tilt parameters along X and Y.
    /// </summary>
    double	AX { get; }
    double	AY { get; }
    /// <summary>
    /// Orientation and offset of the mirror axis.
    /// </summary>
    double	MirrorAxisAngle { get; }
    double MirrorAxisShift { get; }
    /// <summary>
    /// Mirror angle and position used by the spherical correction.
    /// </summary>
    double	MirrorAngle { get; }
    double	MirrorPos { get; }
    #region ray parameters 
    /// <summary>
    /// X-component of the ray's direction
    /// </summary>
    double RayDirX { get; }
    /// <summary>
    /// Y-component of the ray's direction
    /// </summary>
    double RayDirY { get; }
    /// <summary>
    /// X-component of the ray's horizontall shift from the launch origin
    /// </summary>
    double RayShiftX { get; }
    /// <summary>
    /// Y-component of the ray's vertical shift from the launch origin
    /// </summary>
    double RayShiftY { get; }
    #endregion
    #region deflection member
    #region Scan control member
    /// <summary>
    /// Pan encoder step value - effect per encoder step
    /// </summary>
    double PanEncoderCoeff { get; }

    /// <summary>
    /// True, if panning encoder values are negative due to mounting method
    /// </summary>
    bool PanInverted { get;}
    #endregion
    #region Marker action member
    /// <summary>
    /// Angular coordinates of marker rays
    /// </summary>
    int[] MarkerAngles { get; }
    #endregion
    #endregion

    /// <summary>
    /// Copies correction data to correction context
    /// </summary>
    /// <param name="irs"></param>
    void PushInformation(ISphericalRayDeflectorSetter irs);
  }

}
