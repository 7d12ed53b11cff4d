/*
 * Carries correction increments that SphericalRayDeflector.Correct adds to a copied deflector;
 * DPan holds cosine/sine pairs.
 */
namespace melvania.CorrLib
{
	public class SphericalRICorr
	{
		public double AX, R, MA, MAA, RDX, RDY, PanCorr, MirrorPos, MirrorPrec, RSX, RSY, MAS;
		public double[] Fourier;
		public double[] FourierPan;
		public DistDistCorrStruct DDCorr;
		public double[] DPan = new double[6];
		public SphericalRICorr()
		{ }
	}
}
