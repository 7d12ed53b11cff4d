namespace melvania.CorrLib
{
  /// <summary>
  /// A method to adjust phase according to phase taken as result for neibhour rays
  /// </summary>
  public interface IMFResolver
  {
    /// <summary>
    /// resolves phase via yure maging
    /// </summary>
    /// <param name="phase">phase to resolve</param>
    /// <param name="ctr">the central phase</param>
    /// <returns>resolved phase</returns>
    double GetSyntPhase(int[] phase, double ctr);

    /// <summary>
    /// calculates error dispersion
    /// </summary>
    /// <param name="dphase">phases corrected with yure magic</param>
    /// <returns>error</returns>
    /// <seealso cref="GetSyntPhase(int[], double)"/>
    double GetDPhase(int[] dphase);

    /// <summary>
    /// calculates error
    /// </summary>
    /// <param name="phase">raw phases</param>
    /// <param name="sph">synctesis phase</param>
    /// <returns></returns>
    double GetErr(int[] phase, double sph);
    /// <summary>
    /// Smallest error reachable by the resolver.
    /// </summary>
    double GetMinErr();
    /// <summary>
    /// Fills disp with per-phase disparities against the synthetic phase; disp is supplied by the
    /// caller.
    /// </summary>
    void Disparity(int[] phase, double sph, double[] disp);

    /// <summary>
    /// Number of frequencies the resolver combines.
    /// </summary>
    int NF { get; }
    /// <summary>
    /// Length of the ambiguity interval of the combined phase.
    /// </summary>
    double LAmb { get;}
  }

}
