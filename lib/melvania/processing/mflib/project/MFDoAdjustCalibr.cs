/*
 * Builds calibration-check pictures for a spherical scanner by projecting two or four angular
 * areas of a scan onto a shared pan/tilt grid, then merges them into one difference picture. The
 * constructor picks grid steps, the areas and the grid origin. ComputePictures runs one capture
 * per area and records in m_roles which area fills each comparison slot. GetDiffRSP calls
 * ComputePictures, places paired pictures side by side with their log-amplitude and D-bed
 * differences, smooths DD, and wraps the result with integer scan parameters.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.scan;
using System.Collections;
using melvania.CorrLib;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.lib.Gen;
using melvania.processing.mflib.work;

namespace melvania.processing.mflib.project
{
    using melvania.processing.mflib.common;



    /// <summary>
    /// Выполняет подготовку к коррекции калибровки сканера
    /// Создает набор диапазонов для записи с сканера
    /// Создает двухканальную картинку для анализа расхождений
    /// </summary>
    public class MFDoAdjustCalibr
    {
        readonly MFScene InitScene;
        readonly MFScan  Scan;
        readonly MFScene MyScn;

        /// <summary>
        /// Angular step per grid point in radians, half the head resolution but never below the
        /// constant floor; doubled in q357 mode and possibly coarsened further to cap the point
        /// count.
        /// </summary>
        private double vres;
        private double hres;
        double X0;
        double Y0;
		/// <summary>
		/// Grid start in pan after applying the deflector's pan inversion; ComputePictures uses it,
		/// while GetDiffRSP uses X0.
		/// </summary>
		double XLeft;
        int NX;
        private int NY;





        /// <summary>
        /// создает набор диапазонов
        /// </summary>
        public MFDoAdjustCalibr(MFScene _proj)
            : this(_proj, false, false)
        {
        }


        /// <summary>
        /// Throws unless the scanner's deflector is a SphericalRayDeflector. qtop sets aa to 1
        /// instead of 30, widening the tilt span; q357 selects the two-area layout.
        /// </summary>
        public MFDoAdjustCalibr(MFScene _proj, bool qtop, bool q357)
        {
            InitScene = _proj;
            Scan = _proj.Scan;
            if (!(Scan.Conf.Deflector is SphericalRayDeflector))
                throw new Exception("Can't adjust calibration for non Spherical scanners");

            vres = Math.Max(Scan.Head.GetVRes().RadiansPerPoint / 2, 0.0004363323129985824);
            hres = Math.Max(Scan.Head.GetHRes().RadiansPerPoint / 2, 0.0004363323129985824);
            m_q357 = q357;
            if (q357)
            {
                vres *= 2;
                hres *= 2;
            }

            double aa = qtop ? 1 : 30;
            double[] test = null;

            SphericalAngle Start = Scan.Head.GetAStart();
            double Left = Start.Deg;
            double Right = Scan.Head.GetAEnd().Deg;
            int d = 7;

            if (q357)
            {
                // Eight degree values, read by ComputePictures as two areas; entries 0, 1, 4 and 5
                // are replaced by the head's pan start and end.
                test = new double[] { 0, 0, 45, 179, 0, 0, 181, 315 };
                test[0] = Left;
                test[1] = Right;
                test[4] = Left;
                test[5] = Right;
            }
            else
            {
                // Sixteen degree values, read by ComputePictures as four areas; the overwritten
                // entries depend on d and aa, so changing either shifts both pan and tilt bounds.
                test = new double[] { 0, 0, 60, 0, 0, 0, 0, 300, 0, 185, 60, 0, 0, 185, 0, 300 };
                test[1] = d;
                test[3] = 180 - aa;
                test[5] = d;
                test[6] = 180 + aa;
                test[8] = 185 - d;
                test[11] = 180 - aa;
                test[12] = 185 - d;
                test[14] = 180 + aa;
            }

            SphericalArea[] whole = SphericalArea.FromDegArray(test);

            MyScn = Scan.MakeScene(InitScene.Parm, whole);

            SphericalRayDeflector sd = (SphericalRayDeflector)Scan.Conf.Deflector;
			if (q357)
			{
				// The q357 grid spans the full pan range from Left and 105 degrees of tilt from 45
				// degrees.
				X0 = SphericalAngle.DegToRadians(Left);
				Y0 = SphericalAngle.DegToRadians(45);
				NX = (int)(SphericalAngle.DegToRadians(Right - Left) / hres);
				NY = (int)(SphericalAngle.DegToRadians(105) / vres);

				// Caps NX*NY at MAXP. The finer axis is coarsened first, by at most the ratio of
				// the steps, and any remaining factor is split equally through a square root.
				// Example: hres = 2*vres and NX*NY = 4*MAXP gives num 4; vres doubles, num becomes
				// 2, then both steps grow by 1.414, so the count falls by about four.
				const int MAXP = 33554432;
				if ((NX * NY) > MAXP)
				{
					double num = (double)(NX * NY) / MAXP;
					if (hres > vres)
					{
						double d1 = Math.Min(hres / vres, num);
						vres *= d1;
						num /= d1;
					}
					else
					{
						double d1 = Math.Min(vres / hres, num);
						hres *= d1;
						num /= d1;
					}
					num = Math.Sqrt(num);
					hres *= num;	
					vres *= num;
					NX = (int)(SphericalAngle.DegToRadians(Right - Left) / hres);
					NY = (int)(SphericalAngle.DegToRadians(105) / vres);
				}
			}
			else
			{
				// The four-area grid spans d+2 degrees of pan starting at -2 degrees and 120-aa
				// degrees of tilt starting at 60 degrees.
				X0 = SphericalAngle.DegToRadians(-2);
				Y0 = SphericalAngle.DegToRadians(60);
				NX = (int)(SphericalAngle.DegToRadians(d + 2) / hres);
				NY = (int)(SphericalAngle.DegToRadians(120 - aa) / vres);
            }
			// When pan is inverted, the grid is mirrored so that it covers -X0-(NX-1)*hres through
			// -X0.
			XLeft = sd.PanInverted ? -X0 - hres*(NX - 1) : X0;



        }



        /// <summary>
        /// Returns one picture per area, indexed like MyScn.Angles, and fills m_roles. It must run
        /// before m_roles is read.
        /// </summary>
        public RSPadM[] ComputePictures()
        {
            Scan.ClearChain();
            MyScn.ClearChain();

            int  wholeNum = m_q357 ? 2 : 4;
        	MFCatchSphPic[] panes = new MFCatchSphPic[wholeNum];
            ArrayList panescenes = new ArrayList();

            m_roles = new int[4];
        	RSPadM[] rsp = new RSPadM[wholeNum];


            for (int i = 0; i < wholeNum; i++)
            {
                SphericalArea area = MyScn.Angles[i];

                // amp is the absolute centre pan wrapped by RFraction; role is 2 when the wrapped
                // centre tilt is negative.
                double cp  = area.Left.Deg + area.Right.Deg;
                double amp = Math.Abs( MyMath.RFraction(cp/2, 360) ) ;

                double ca  = area.Bottom.Deg + area.Top.Deg;
                double am = MyMath.RFraction(ca / 2, 360);
                int role = am < 0 ? 2 : 1;

                bool qLeftToRight;
                if (m_q357)
                {
                    qLeftToRight = false;
                    m_roles[role-1] = i;
                }
                else
                {
                    // The XOR with the role spreads the four areas over distinct slots: role 1
                    // with qLeftToRight false goes to slot 0, role 1 with true to 2, role 2 with
                    // false to 3, role 2 with true to 1.
                    qLeftToRight = (role == 2) ^ amp > 90;
                    int index = role ^ (qLeftToRight ? 3 : 1);
                    m_roles[index] = i;
                }
                // Every area is drawn onto an identical grid, so pixel (ix, iy) means the same
                // direction in each picture and the pictures can be compared cell by cell.
                rsp[i] = new RSPadM(new GridRect(XLeft, hres, NX, Y0, vres, NY));
                panes[i] = new MFCatchSphPic(rsp[i], role, qLeftToRight, (SphericalRayDeflector)Scan.Conf.Deflector, null, true);
                MyScn.AddChain(i, panes[i], panescenes);
            }

            // Runs all the chained captures; the scan chain is then cleared again so later work
            // does not rerun these captures.
            MFProcess.ComputeChain(panescenes, "Collect Pictures");


            Scan.ClearChain();

            return rsp;


        }






        public RSPadCS GetDiffRSP()
        {

            RSPadM[] Rsp = ComputePictures();

            // With four areas the output holds two NX-wide halves separated by GAP columns: slot 0
            // against slot 3 on the left and slot 2 against slot 1 on the right. With q357 it
            // holds only slot 0 against slot 1.
            int GAP = 16;
            int nWhole = 2 * NX + GAP;
            if (m_q357)
            	nWhole = NX;

            GridRect gr = new GridRect(X0, hres, nWhole, Y0, vres, NY);
            RSPadM rsp = new RSPadM(gr);
            rsp.AddBedS("A0");
            rsp.AddBedS("A1");
            rsp.AddBedF("DA");

            MemS A0 = (MemS)rsp.GetBedArray("A0");
            MemS A1 = (MemS)rsp.GetBedArray("A1");
            MemF DA = (MemF)rsp.GetBedArray("DA");

            rsp.AddBedI("D0");
            rsp.AddBedI("D1");
            rsp.AddBedI("DD");

            MemI D0 = (MemI)rsp.GetBedArray("D0");
            MemI D1 = (MemI)rsp.GetBedArray("D1");
            MemI DD = (MemI)rsp.GetBedArray("DD");

            rsp.AddBedB("bContr");

            MemS A;
            MemS B;
            MemS C = null;
            MemS D = null;

            MemI p;
            MemI i;

            MemI r = null;
            MemI s = null;

            int id00 = m_roles[0];
            int id30 = m_roles[1];
            int id60 = m_roles[2];
            int id90 = m_roles[3];
            if (m_q357)
			{
				A = (MemS) Rsp[id00].GetBedArray("A");
				B = (MemS) Rsp[id30].GetBedArray("A");

				p = (MemI) Rsp[id00].GetBedArray("D");
				i = (MemI) Rsp[id30].GetBedArray("D");
			}
			else
			{
				A = (MemS) Rsp[id00].GetBedArray("A");
				B = (MemS) Rsp[id90].GetBedArray("A");
				C = (MemS) Rsp[id60].GetBedArray("A");
				D = (MemS) Rsp[id30].GetBedArray("A");

				p = (MemI) Rsp[id00].GetBedArray("D");
				i = (MemI) Rsp[id90].GetBedArray("D");
				r = (MemI) Rsp[id60].GetBedArray("D");
				s = (MemI) Rsp[id30].GetBedArray("D");
			}
            for (int ix = 0; ix < NX; ix++)
            {
                for (int iy = 0; iy < NY; iy++)
                {
                    short a = A[ix,iy];
                    short b = B[ix,iy];
                    A0[ix, iy] = a;
                    A1[ix,iy] = b;
                    D0[ix, iy] = p[ix, iy];
                    D1[ix, iy] = i[ix, iy];

                    // DA and DD are written only where both amplitudes are nonzero. DA is
                    // 10000*ln(b/a); for a=100 and b=110 it is about 953.
                    if (a != 0 && b != 0)
                    {
                        DA[ix,iy] = (float) (Math.Log((double) b/a) * 10000);
                        int pp = i[ix, iy] - p[ix, iy];
                        DD[ix,iy] = pp;
                    }

					if (! m_q357)
					{

	                    a = C[ix,iy];
    	                b = D[ix,iy];
        	            A0[ix+NX+GAP, iy] = a;
            	        A1[ix+NX+GAP, iy] = b;
                	    D0[ix+NX+GAP, iy] = r[ix, iy];
                    	D1[ix+NX+GAP, iy] = s[ix, iy];

	                    if (a != 0 && b != 0)
    	                {
        	                DA[ix+NX+GAP, iy] = (float) (Math.Log((double) b/a) * 10000);
                            DD[ix+NX+GAP, iy] = s[ix,iy] -  r[ix,iy];
                        }
                    }
                }
            }

            // Neighbours that differ by 100000 or more from a cell are excluded from its average.
            Smooth(DD, 100000);

            SphericalRayDeflector sd = (SphericalRayDeflector)Scan.Conf.Deflector;

            // Scales radians so that one full turn is 2^28 units; did and vid are the numbers of
            // grid points per full turn.
            const double miscf = (1 << 28) / (2 * Math.PI);
            RSPadM rsp1 = rsp.Scale(miscf);
            int did = MyMath.IRound(2*Math.PI/hres);
            int vid = MyMath.IRound(2*Math.PI/vres);

            ScanRect sr = new ScanRect();
            int xmin = 0;
            int xmax = 0;
			// For four areas, xmin and xmax mark the gap columns NX to NX+GAP passed to ScanRect.
			if (!m_q357)
			{
				xmin = NX;
				xmax = NX +GAP;
			}
            ScanRect.SetIntParams(sr.ScanRectData, nWhole, NY, NX, xmin, xmax, did, vid,
                                  MyMath.IRound(X0*miscf), MyMath.IRound(X0*miscf), MyMath.IRound(Y0*miscf),
                                  sd.PanInverted ? -1 : 1);
            return new RSPadCS(rsp1, sr, sd.GetPointByFS);
        }




        /// <summary>
        /// Weighted 5x5 average with weight 8-(kx²+ky²): 8 at the centre, 7 and 6 next to it, 4 and
        /// 3 further out, and the corners dropped. Zero cells are skipped, but zero neighbours
        /// still count when they lie within plim.
        /// </summary>
        void Smooth(MemI DD, int plim)
        {
            LogWin.Default.LogMaint.WriteLine("Smoothing on");

            int nx = DD.NX;
            int ny = DD.NY;

            MemI tmp = new MemI(nx, ny);
            for (int i = 0; i < nx; i++)
            {
                for (int j = 0; j < ny; j++)
                {
                    int val = DD[i, j];
                    if (val == 0)
                        continue;
                    int ntot = 0;

                    double v = 0;
                    for (int kx = -2; kx <= 2; kx++)
                    {
                        int ki = i + kx;
                        if (ki < 0 || ki >= nx)
                            continue;

                        for (int ky = -2; ky <= 2; ky++)
                        {
                            int kj = j + ky;
                            if (kj < 0 || kj >= ny)
                                continue;
                            int ww = 8 - (kx * kx + ky * ky);
                            if (ww <= 0)
                                continue;
                            int val1 = DD[ki, kj];
                            if (Math.Abs(val1 - val) >= plim)
                                continue;
                            ntot += ww;
                            v += (double) val1*ww;
                        }
                    }
                    // ntot is at least 8 whenever plim is positive, because the centre cell always
                    // passes the plim test.
                    tmp[i, j] = MyMath.IRound(v/ntot);
                }
            }
            // Results go through tmp so every average uses unsmoothed neighbours.
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                    DD[i, j] = tmp[i, j];
        }


        private bool m_q357;
        /// <summary>
        /// Maps comparison slot to area index: 0 to 3 for four areas, 0 and 1 in q357 mode.
        /// </summary>
        private int[] m_roles;




    }
}
