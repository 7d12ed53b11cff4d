/*
 * Declares the setters that load ray-deflector geometry and per-ray settings. IRayInfoExSetter
 * acts as the factory: it hands out a per-frequency IRayCorrSetter and spherical or fixed
 * deflector setters, and it also takes the settings that apply to the whole ray, such as delays,
 * tilt, cameras and distance limits.
 */
namespace melvania.lib.Interfaces
{
    /// <summary>
    /// Adds nothing to IRayDeflectorSetter and, unlike the fixed and prismatic setters, declares no
    /// Close.
    /// </summary>
    public interface ISphericalRayDeflectorSetter : IRayDeflectorSetter
    {
    }


    public interface IFixedRayDeflectorSetter : IRayDeflectorSetter
    {
        void Close();
    }

    public interface IPrismaticRayDeflectorSetter : IRayDeflectorSetter
    {
        /// <summary>
        /// Describes a mirror with nFaces faces, a radius and the ray and axis shifts and angles;
        /// SetFaceAngles and SetMarkerAngles then pass integer angle tables.
        /// </summary>
        void SetMirror(double ax, double ay,
                    int nFaces, double rad,
                    double rayshift, double rayvshift, double rayangle, double rayvangle, double axisshift, double axisangle);
        void SetMirrCorrTable(int lt, int[] arr);
        void SetPanCorrTable(int lt, int[] arr);
        void SetPanInverted(bool val);
        void SetFaceAngles(int[] ang);
        void SetMarkerAngles(int[] ang);

        void Close();
    }


    public interface IRayInfoExSetter
    {
        void SetOpModes(string[] oms);
        void SetFreqSet(string freqset);
        void SetNFreq(int npasses, int nfreqs);
        void SetAmbResolveMinFreq(double val);
        void SetAmbResolveWeight(int[] wght);
        IRayCorrSetter MakeFreqSetter(int nf, string passfreqname);
        ISphericalRayDeflectorSetter MakeSphericalDeflectorSetter();
        IFixedRayDeflectorSetter MakeFixedDeflectorSetter();
        void SetTiltData(double CfX, double CfY,
                            double AnX, double AnY,
                            double Delay, double[] TCorr);
        void SetDelays(double _abs, double _cf);
        void AddCamera(string id, double[] position, double[] parameters);
        void SetConvParams(int _ww, int _ww2, double _qfr);
        void SetCentralDistance(double val);
        void SetMaxDistance(double val);
        void Close();
        void SetNoiseCorrection(double[] coeffs);
    }
}
