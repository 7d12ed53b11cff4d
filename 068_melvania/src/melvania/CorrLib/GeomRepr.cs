/*
 * Holds 22 calibration values in one array, filled from a model coefficient array (indices up to
 * 22 are read), a pan correction table and a mirror zero offset. It offers getters, in-place
 * increments, element-wise differences and separator-joined text. Names gives the column headers
 * that match GetText's value order.
 */
using System;

namespace melvania.CorrLib
{
	public class GeomRepr
	{
		public const int LArr = 22, NLinear = 6;
		public static string[] Names = {
										   "BeamOffsetN", "BeamOffsetZ", "TransitOffset",
										   "MirrorOffset", "BirdBath", "MarkerPos", "VerticalIndexOffset",
										   "BeamTiltN", "BeamTiltZ", "TransitTilt", "2*MirrorTilt",
										   "HEncX1", "HEncY1", "HEncX2", "HEncY2", "HEncX3", "HEncY3", "VEncX2", "VEncY2",
										   "dH(cos(2*V))", "dH(sin(2*V))", "BeamVsPanZ"
									   };
		/// <summary>
		/// Length LArr. Slot 21 has no getter and is reached only through Arr or GetText.
		/// </summary>
		public double[] Arr;
		public double
			BeamOffsetN { get { return Arr[0]; } }
		public double
			BeamOffsetZ { get { return Arr[1]; } }
		public double
			TransitOffset { get { return Arr[2]; } }
		public double
			MirrorOffset { get { return Arr[3]; } }
		public double
			BirdBath { get { return Arr[4]; } }
		public double
			MarkerPos { get { return Arr[5]; } }
		public double
			VerticalIndexOffset { get { return Arr[6]; } }
		public double
			BeamTiltN { get { return Arr[7]; } }
		public double
			BeamTiltZ { get { return Arr[8]; } }
		public double
			TransitTilt { get { return Arr[9]; } }
		public double
			MirrorTilt { get { return Arr[10]; } }
		public double
			HEncX1 { get { return Arr[11]; } }
		public double
			HEncY1 { get { return Arr[12]; } }
		public double
			HEncX2 { get { return Arr[13]; } }
		public double
			HEncY2 { get { return Arr[14]; } }
		public double
			HEncX3 { get { return Arr[15]; } }
		public double
			HEncY3 { get { return Arr[16]; } }
		public double
			VEncX2 { get { return Arr[17]; } }
		public double
			VEncY2 { get { return Arr[18]; } }
		public double
			Contr1 { get { return Arr[19]; } }
		public double
			Contr2 { get { return Arr[20]; } }

		public GeomRepr()
		{
			Arr = new double[LArr];
		}
		public GeomRepr(double[] _FP, int[] _PanCorr, int _lPanCorr, int _ax)
		{
			double SphericalAngle_UnitsToSec = 360.0 * 3600 / 0x10000000; //0.004827976226806641
			Arr = new double[LArr];
			if (_FP != null)
			{
				// Slots 11 to 16 are not set here: they stay zero unless the pan table loop below
				// fills them. Slot 5 stays zero until SetMarkerPos.
				Arr[0] = (_FP[16] - _FP[22]);
				Arr[1] = (-_FP[17]);
				Arr[2] = (-_FP[22]);
				Arr[3] = (-_FP[10]);
				Arr[4] = (_FP[20]);
				Arr[5] = (0);
				// _ax is in angle units, and the factor converts it to arcseconds before it is
				// added.
				Arr[6] = (_FP[5] + _ax * SphericalAngle_UnitsToSec);
				Arr[7] = (_FP[6]);
				Arr[8] = (-_FP[7]);
				Arr[9] = (_FP[7] + _FP[1]);
				Arr[10] = (_FP[0]);
				Arr[17] = (_FP[8]);
				Arr[18] = (_FP[9]);
				Arr[19] = (_FP[3]);
				Arr[20] = (_FP[4]);
				// Must come after slots 8 and 9 are written, since it reads them.
				Arr[21] = (Arr[8] - Arr[9]);
			}
			if (_PanCorr != null)
			{
				// Takes harmonics 1 to 3 of the first _lPanCorr table entries: harmonic k's cosine
				// sum goes to slot 9+2k and its sine sum to 10+2k (11/12, 13/14, 15/16). The 2/L
				// factor normalises the sums and the unit factor turns them into arcseconds, so
				// entries A*cos(2πj/L) give slot 11 equal to A units expressed in arcseconds.
				double tstep = 2 * Math.PI / _lPanCorr;
				double dtau = SphericalAngle_UnitsToSec * 2 / _lPanCorr;
				for (int j = 0; j < _lPanCorr; j++)
				{
					for (int k = 1; k <= 3; k++)
					{
						Arr[9 + 2 * k] += _PanCorr[j] * Math.Cos(j * k * tstep) * dtau;
						Arr[10 + 2 * k] += _PanCorr[j] * Math.Sin(j * k * tstep) * dtau;
					}
				}
			}
		}
		public void AddZPh(double _zph)
		{
			Arr[4] += _zph;
		}
		public void SetMarkerPos(double _mpos)
		{
			// Reads slot 4, so AddZPh must run first for its increment to be included.
			Arr[5] = Arr[4] + _mpos;
		}
		public GeomRepr Diff(GeomRepr _arg)
		{
			// Each slot of the result is this value minus _arg's value in the same slot.
			GeomRepr res = new GeomRepr();
			for (int i = 0; i < LArr; i++)
				res.Arr[i] = Arr[i] - _arg.Arr[i];
			return res;
		}
		public string GetText(string sep)
		{
			// Values are F2-formatted and joined with sep between them, with no leading or
			// trailing sep.
			string ret = "", sp = "";
			foreach (double ff in Arr)
			{
				double f = (double)ff;
				ret += sp + norlania.lib.math.InvDouble.toString(f, "F2");
				sp = sep;
			}
			return ret;
		}
		public static string GetNames(string sep)
		{
			string ret = "", sp = "";
			foreach (string sn in Names)
			{
				ret += sp + sn;
				sp = sep;
			}
			return ret;
		}
	}
}
