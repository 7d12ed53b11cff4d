/*
 * Per-point record of amplitude, phase and correction values held as public fields, three of which
 * are also exposed through properties, plus one wavelength shared across the process.
 */
namespace melvania.processing.mflib.work
{
	public class PtInfo
	{
		public double Amp;
		public double Ph;
		public double BxtCorr;
		public double AmpDCorr;
		public double RmAmp;
		public double RmPh;
		public double RmAmpDev;
		public double RmPhDev;
		public double RmCorr;
		public double _rmCorrA;
		public double _rmCorrTRC;
		public double _rmCorrTL;
		public double Temp;
		public double Beta;
		public int NBeta;

		// Operation wavelength - so that it could be calculated the correction to refractive index
		public static int WL;

		public PtInfo()
		{
		}
		//==========================
		public double RmCorrA
		{
			get {return _rmCorrA;}
			set {_rmCorrA = value;}
		}
		//----------------------------
		public double RmCorrTRC
		{
			get {return _rmCorrTRC;}
			set {_rmCorrTRC = value;}
		}
		//---------------------------
		public double RmCorrTL
		{
			get {return _rmCorrTL;}
			set {_rmCorrTL = value;}
		}
		//======================================
		public static void SetWaveLength(int wl)
		{
			// The first nonzero call fixes WL. Later calls must pass the same value or an
			// InvalidOperationException is thrown: 5 then 5 is accepted, 5 then 7 throws. Passing
			// 0 first leaves WL unset.
			if(WL == 0)
			{
				WL = wl;
				return;
			}
			if(WL != wl)
			{
				throw new System.InvalidOperationException(string.Format("PtInfo: wavelength mismatch: old = {0}, new = {1}", WL, wl));
			}
		}
	}
}
