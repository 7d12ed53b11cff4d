namespace melvania.CorrLib
{
  /// <summary>
  /// Interface to get access to ray's theoritical deflection for using it
  /// to correct real data returned by the ray
  /// </summary>
  public interface IDeflectionData
  {
    /// <summary>
    /// Theoretical deflection for the specified ray's direction
    /// </summary>
    int DAngErr{get;}

  }

}
