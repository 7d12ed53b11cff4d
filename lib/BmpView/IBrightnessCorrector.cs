namespace BmpView
{
    /// <summary>
    /// Coverts image intensities to color. 
    /// Good for grayscale mode, but could be adopted for other modes.
    /// </summary>
    public interface IBrightnessCorrector
    {
        /// <summary>
        /// Applies brightness correction by modifying parameters of correction function
        /// </summary>
        /// <param name="pls">+ or -</param>
        bool BrighnessLevelAdjust(bool pls);

        /// <summary>
        /// Converts specified intensity level to RGB triplet according to brightness.
        /// Derived class can implement as much as wants possible corrections.
        /// </summary>
        BrightnessCorrector.RGB ConvertIntensityToPixel(short val);
    }
}
