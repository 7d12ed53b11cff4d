/*
 * Collects marker scan lines and calibrates tilt sensors. MFMarkers6 keeps a rolling window of the
 * last 50 resolved lines, reusing the row arrays, and counts checked stripes while lines stream in
 * and at close. MFCalibrTilt stores tilt readings together with each scan's transform, fits
 * per-sensor coefficients and angles by least squares, and reports the residuals in arc seconds.
 */
using System;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using melvania.CorrLib;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
    public class MFMarkers6 : MFProcessResolvedPoints
    {
        const int NLINES = 50;	// length of section in Y axe
        const int RHDIST = 7;	// maximum distance from start line to make it regular
        MFResolvedPoint[][] m_arr;
        int an0, npts;
        double dx;
        public MarkerAA[] Res;
        public MarkerDrawing MInfo;
        IRayDeflector corr;
        /// <summary>
        /// Horisontal resolution
        /// </summary>
        double m_hres;
        /// <summary>
        /// Vertical resolution
        /// </summary>
        double m_vres;

        int nline, nchline;
        int rvdist;
        /// <summary>
        /// rvdist rescales RHDIST by vres / hres. For example, hres 2 and vres 4 give 14.
        /// </summary>
        public MFMarkers6(RayInfoEx conf, SphericalResolution hres, SphericalResolution vres)
        {
            nline = nchline = 0;
            corr = conf.Deflector;
            m_hres = hres.UnitsPerPoint;
            m_vres = vres.UnitsPerPoint;
            rvdist = MyMath.IRound(RHDIST * m_vres / m_hres);
        }
        /// <summary>
        /// The first line sets start, step and width for the window. Each later line copies npts
        /// entries from pts.Points. When all 50 rows are full, stripes are checked until nchline
        /// reaches 3·RHDIST = 21. The oldest row array is then moved to the end and reused, so
        /// nline and nchline both drop by one.
        /// </summary>
        public override void Process(MFResolvedPtsLine pts)
        {
            if (nline == 0)
            {
                an0 = pts.X0;
                dx = pts.DX;
                npts = pts.LPts;
                m_arr = new MFResolvedPoint[NLINES][];
                for (int i = 0; i < NLINES; i++)
                    m_arr[i] = new MFResolvedPoint[npts];
            }
            if (nline == NLINES)
            {
                while (nchline < 3 * RHDIST)
                    CheckStripe();
                MFResolvedPoint[] arr = m_arr[0];
                for (int i = 1; i < NLINES; i++)
                    m_arr[i - 1] = m_arr[i];
                m_arr[NLINES - 1] = arr;
                nline--;
                nchline--;
            }
            for (int i = 0; i < npts; i++)
                m_arr[nline][i] = pts.Points[i];
            nline++;
        }

        public override void Abort()
        { }
        /// <summary>
        /// Advances the stripe count up to NLINES − RHDIST = 43.
        /// </summary>
        public override void DoClose()
        {
            while (nchline < NLINES - RHDIST)
                CheckStripe();
        }
        void CheckStripe()
        {
            nchline++;
        }
    }

    /// <summary>
    /// Trans and Tilt are parallel: entry i holds scan i's transform and its four tilt readings.
    /// Capacity starts at 10 and doubles when full.
    /// </summary>
    public class MFCalibrTilt
	{
		public int NTilt;
		Matr[] Trans;
		double [,] Tilt;
		bool HaveBase;
		Matr MBase = new Matr();

		public MFCalibrTilt()
		{
			NTilt = 0;
			Trans = new Matr[10];
			Tilt = new double[10, 4];
		}
		/// <summary>
		/// tlt needs at least six entries. Entries 1 and 2 form the first sensor's pair and entries
		/// 4 and 5 the second's. Example: the eleventh call grows capacity from 10 to 20.
		/// </summary>
		public void AddTilt(double [] tlt, Matr matr)
		{
			int qb = Trans.Length;
			if (qb == NTilt)
			{
				int qt = 2 * qb;
				Matr[] trans = new Matr[qt];
				double[,] tilt = new double[qt,4];

				for (int i = 0; i < qb; i++)
				{
					trans[i] = Trans[i];
					for( int k=0; k<4; k++ )
						tilt[i,k] = Tilt[i,k];
				}
				Trans = trans;
				Tilt = tilt;
			}
			Trans[NTilt] = new Matr( matr ); 
			Tilt[NTilt, 0] = tlt[1];
			Tilt[NTilt, 1] = tlt[2];
			Tilt[NTilt, 2] = tlt[4];
            Tilt[NTilt, 3] = tlt[5];
			NTilt++;
		}
		/// <summary>
		/// Only the first call takes effect; later calls are ignored.
		/// </summary>
		public void SetBase(Matr matr)
		{
			if (HaveBase)
				return;
			MBase = new Matr( matr );
			HaveBase = true;
		}

        /// <summary>
        /// Fits the tilt sensor coefficients and angles of td (as MFTiltStat reads them: the
        /// horizontal part of the vertical is (1/Coeff)·e^(i·Angle) times the reading Y - iX) to
        /// the vertical of the marker base seen in each scan. Without useBase the base vertical is
        /// fitted too, as a small rotation (VDirX, VDirY). Errors are in arc seconds; null when the
        /// scans do not determine the fit.
        /// </summary>
        public TiltCalibrationStatistics Calibrate(bool useBase, RaysTiltData td)
        {
            // The unknowns are p and q for each of the two sensors, plus the base rotation u and v
            // when the base is fitted. That case needs at least two scans.
            int nu = useBase ? 4 : 6;
            if (NTilt == 0 || (!useBase && NTilt < 2))
                return null;
            SQMatr sq = new SQMatr(nu);
            double[] line = new double[nu + 1];
            VD3 ez = new VD3(0, 0, 1);
            // w is the vertical, and e1 and e2 are the X and Y axes, expressed in the scan frame.
            // For each sensor, the real and imaginary parts of (p + i·q)(y − i·x) are matched to
            // w.Y and −w.X, after adding the first-order tilt u·e1 + v·e2 of the base vertical.
            for (int i = 0; i < NTilt; i++)
            {
                Matr mi = Trans[i].Inverse();
                VD3 w = mi.ApplyToVector1(ez), e1 = mi.ApplyToVector1(new VD3(1, 0, 0)), e2 = mi.ApplyToVector1(new VD3(0, 1, 0));
                for (int s = 0; s < 2; s++)
                {
                    double x = Tilt[i, 2 * s], y = Tilt[i, 2 * s + 1];
                    Array.Clear(line, 0, line.Length);
                    line[2 * s] = y; line[2 * s + 1] = x;
                    if (!useBase) { line[4] = -e1.Y; line[5] = -e2.Y; }
                    line[nu] = w.Y;
                    sq.AddLine(line, 1);
                    Array.Clear(line, 0, line.Length);
                    line[2 * s] = -x; line[2 * s + 1] = y;
                    if (!useBase) { line[4] = e1.X; line[5] = e2.X; }
                    line[nu] = -w.X;
                    sq.AddLine(line, 1);
                }
            }
            double[] res = new double[nu];
            if (!sq.GetBest(res))
                return null;
            // The coefficient is 1 / |p + i·q| and the angle is atan2(q, p).
            td.CoeffX = 1 / MyMath.pyth(res[0], res[1]);
            td.AngleX = Math.Atan2(res[1], res[0]);
            td.CoeffY = 1 / MyMath.pyth(res[2], res[3]);
            td.AngleY = Math.Atan2(res[3], res[2]);
            double u = useBase ? 0 : res[4], v = useBase ? 0 : res[5];
            // Arc seconds per radian (180·3600/π).
            const double k = 206264.80624709636;
            TiltCalibrationStatistics stat = new TiltCalibrationStatistics { VDirX = u * k, VDirY = v * k };
            Matr rot = MkRot(u, v);
            // Each scan's residual is the mean of the two sensors' predicted vertical minus the
            // vertical rotated by the fitted base. The average and maximum absolute residuals are
            // kept.
            for (int i = 0; i < NTilt; i++)
            {
                VD3 vt = Trans[i].Inverse().ApplyToVector1(rot.ApplyToVector1(ez));
                double ex = 0, ey = 0;
                for (int s = 0; s < 2; s++)
                {
                    double x = Tilt[i, 2 * s], y = Tilt[i, 2 * s + 1], p = res[2 * s], q = res[2 * s + 1];
                    ex += (-(q * y - p * x) - vt.X) / 2;
                    ey += (p * y + q * x - vt.Y) / 2;
                }
                stat.AvErrX += Math.Abs(ex) * k / NTilt;
                stat.AvErrY += Math.Abs(ey) * k / NTilt;
                stat.MaxErrX = Math.Max(stat.MaxErrX, Math.Abs(ex) * k);
                stat.MaxErrY = Math.Max(stat.MaxErrY, Math.Abs(ey) * k);
            }
            return stat;
        }

        /// <summary>
        /// Starts from the identity with small-angle terms u and v, then Gram–Schmidt
        /// orthonormalises the columns. A zero column is left undivided. The 3×3 result is placed
        /// in a 4×4 homogeneous matrix, and u = v = 0 gives the identity.
        /// </summary>
        Matr MkRot(double u, double v)
        {
            double[,] mu = new double[3, 3];
            mu[0, 0] = mu[1, 1] = mu[2, 2] = 1;
            mu[2, 0] = u;
            mu[0, 2] = -u;
            mu[2, 1] = v;
            mu[1, 2] = -v;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    double pr = mu[0, i] * mu[0, j] + mu[1, i] * mu[1, j] + mu[2, i] * mu[2, j];
                    mu[0, i] -= pr * mu[0, j];
                    mu[1, i] -= pr * mu[1, j];
                    mu[2, i] -= pr * mu[2, j];
                }
                double hyp = Math.Sqrt(mu[0, i] * mu[0, i] + mu[1, i] * mu[1, i] + mu[2, i] * mu[2, i]);
                if (hyp == 0)
                    hyp = 1;
                mu[0, i] /= hyp;
                mu[1, i] /= hyp;
                mu[2, i] /= hyp;
            }
            double[,] mat = new double[4, 4];
            mat[0, 0] = mu[0, 0];
            mat[0, 1] = mu[0, 1];
            mat[0, 2] = mu[0, 2];
            mat[1, 0] = mu[1, 0];
            mat[1, 1] = mu[1, 1];
            mat[1, 2] = mu[1, 2];
            mat[2, 0] = mu[2, 0];
            mat[2, 1] = mu[2, 1];
            mat[2, 2] = mu[2, 2];
            mat[3, 3] = 1;

            return new Matr(mat);
        
        }
    }

    /// <summary>
    /// All fields are in arc seconds.
    /// </summary>
    public class TiltCalibrationStatistics
    {
        public double AvErrX, AvErrY, MaxErrX, MaxErrY;
        public double VDirX, VDirY;
    }



}
