/*
 * Resamples one stream of resolved points onto a regular grid of NY rows. Within each line,
 * consecutive points in the same row cell are averaged, and successive averages are linearly
 * interpolated onto every row crossed between them. Within each row, the values arriving over the
 * lines are likewise averaged per column cell and interpolated onto every column crossed, each
 * result going to Proc.PutADPoint. Per-line state resets on each Process call, while the per-row
 * arrays persist until DoClose flushes them and ends Proc.
 */
using System;
using melvania.processing.mflib.common;
using norlania.lib.math;
using melvania.lib.Gen;

namespace melvania.processing.mflib.work
{
    /// <summary>
    /// Interpolates PPD points and transmits points to MFCollectInterpolatedPoints object
    /// </summary>
    public class MFInterp2D : MFProcessResolvedPoints
    {

        private double DX, DY;
        private double X0, Y0;

        /// <summary>
        /// Number of points at hologram's row
        /// </summary>
        private int NY;

        /// <summary>
        /// Column shift of odd rows, half a cell when _qodd is set. It is subtracted before column
        /// binning and added back in the output coordinate.
        /// </summary>
        private double DOdd;

        /// <summary>
        /// When set, every point and every row value is flushed on its own instead of being
        /// averaged with neighbours in the same cell.
        /// </summary>
        private bool qSharp;

        private double xc, yc; // hardcode!

        private MFCollectInterpolatedPoints Proc;
        private MFGetPointFunc m_func;

        public MFInterp2D(double _x0, double _y0, 
            double _dx, double _dy,
            int _NX, int _NY,
            bool _qodd,
            double _qmaxhjmp, double _qmaxvjmp,
            bool _qSharp,
            MFCollectInterpolatedPoints _proc, MFGetPointFunc _func)
        {
            X0 = _x0;
            Y0 = _y0;
            DX = _dx;
            DY = _dy;
            NY = _NY;
            DOdd = _qodd ? 0.5 : 0;

            Proc = _proc;
            m_func = _func;
            // Largest gap, in cells, that is still interpolated: at least 8e6 coordinate units
            // plus two cells; e.g. DX 1e6 with a smaller limit gives 10.
            double mhj = (Math.Max(_qmaxhjmp, 8e6)/DX);
            maxjx = (int)mhj + 2;

            double mvj = (Math.Max(_qmaxvjmp, 8e6) / DY);
            maxjy = (int)mvj + 2;

            qSharp = _qSharp;

            xc = X0 + DX * _NX / 2;
            yc = Y0 + DY * _NY / 2;

            ALast = new double[NY];
            DLast = new double[NY];
            XLast = new double[NY];
            ACur = new double[NY];
            DCur = new double[NY];
            XCur = new double[NY];
            NLast = new int[NY];
            FLast = new int[NY];
            IXLast = new int[NY];
            NCur = new int[NY];
            FCur = new int[NY];
            IXCur = new int[NY];

            for(int i = 0; i < NY; i++)
            {
                NLast[i] = NCur[i] = 0;
            }
            nlast =  ncur = 0;
        }

        /// <summary>
        /// Per-row state for column interpolation: the previous averaged cell (Last) and the one
        /// being accumulated (Cur), each with amplitude, distance, column coordinate, flags, count
        /// and integer column.
        /// </summary>
        private double[] ALast;
        private double[] DLast;
        private double[] XLast;
        private int[] FLast;
        private int[] NLast;
        private int[] IXLast;

        private double[] ACur;
        private double[] DCur;
        private double[] XCur;
        private int[] FCur;
        private int[] NCur;
        private int[] IXCur;

        /// <summary>
        /// transfers point from last MFResolvePoit array to Hologram2D's array
        /// and calculates interpolation for points, which should be interpolated
        /// </summary>
        /// <param name="pts">Next array of points</param>
        public override void Process(MFResolvedPtsLine pts)
        {
            if(IsComplete)
                return;
            MFResolvedPoint[] par = pts.Points;
            int lpar = pts.LPts;
            // Row interpolation never links across lines, while the per-row column state carries
            // over from line to line.
            nlast = ncur = 0;
            for(int i = 0; i < lpar; i++)
            {
                int fl = par[i].Flag;
                // Points without flag bit 2 are dropped and break the chain, so no row is
                // interpolated across them.
                if((fl & 2) == 0)
                {
                    FlushLast();
                    continue;
                }
                // The axes are swapped: the point's AX becomes the row coordinate and its AY the
                // column coordinate.
                int ax = par[i].AY;
                int ay = par[i].AX;
                int d = par[i].Dist;
                if(m_func != null)                
                {
                    // ql is true only when flag bits 4 and 32 are both clear.
                    bool ql = (fl & 36) == 0;
                    if(m_func != null)
                        d = m_func((int)ay, ax, d, ql);
                }

                // Row coordinate in cells: AX is passed through MyMath.RFraction with yc and 1 <<
                // 28, then offset by Y0 and scaled by DY; the local xc shadows the field.
                double cx = MyMath.RFraction((double)ay, yc, 1 << 28);
                cx = (cx - Y0)/DY;
                double xc = (ax - X0)/DX;

                int iy = (int)Math.Floor(cx);

                if(ncur != 0)
                {
                    // A new row cell, or sharp mode, closes the current group before this point
                    // starts a new one.
                    if(qSharp || iy != iycur)
                        FlushLast();
                }
                if(ncur == 0)
                {
                    acur = par[i].Amp;
                    dcur = d;
                    xcur = xc;
                    ycur = cx;
                    iycur = iy;
                    fcur = fl;
                    ncur = 1;
                }
                else
                {
                    acur += par[i].Amp;
                    dcur += d;
                    xcur += xc;
                    ycur += cx;
                    fcur |= fl;
                    ncur++;
                }
            }
            FlushLast();

            if(Proc.IsComplete)
                EndProcess();
        }
        
        private double alast, dlast, xlast, ylast;
        private int flast = 0, nlast = 0, iylast;

        private double acur, dcur, xcur, ycur;
        private int fcur = 0, ncur = 0, iycur;

        /// <summary>
        /// Gap limits in cells; njmpx and njmpy only count gaps of two or more cells.
        /// </summary>
        private int maxjx, maxjy;

        private int njmpx = 0;
        private int njmpy = 0;

        private void FlushLast()
        {
            if(ncur == 0)
            {
                nlast = 0;
                return;
            }

            if(ncur != 1)
            {
                xcur /= ncur;
                ycur /= ncur;
                acur /= ncur;
                dcur /= ncur;
            }

            //-------- Calculate Y-interpolation ---------
            if(nlast != 0 && iycur != iylast)
            {
                // Rows above the lower cell, up to and including the higher one, get values
                // interpolated by the fractional row position; e.g. ylast 2.3 and ycur 4.6 fill
                // rows 3 and 4, with row 3 at rel 0.7/2.3, about 0.30.
                int ylo = Math.Max(iylast, iycur);
                int ylf = Math.Min(iylast, iycur);
                int nunf = flast | fcur;

                if(ylo - ylf >= 2)
                    njmpy++;
                if(ylo - ylf < maxjy)
                    for(int ii = ylf + 1; ii <= ylo; ii++)
                    {
                        // Rows outside the grid are skipped but still count toward the gap.
                        if(ii < 0 || ii >= NY)
                            continue;
                        double rel = (ii - ylast)/(ycur - ylast);
                        double xc = xlast + rel * (xcur - xlast);
                        double ac = alast + rel * (acur - alast);
                        double zz = dlast + rel * (dcur - dlast);
                        if((ii & 1) != 0) // offset of odd rows
                            xc -= DOdd;


                        int xin = (int)Math.Floor(xc);

                        if(NCur[ii] != 0)
                        {
                            if(qSharp || xin != IXCur[ii])
                                XFlush(ii);
                        }
                        if(NCur[ii] == 0)
                        {
                            IXCur[ii] = xin;
                            XCur[ii] = xc;
                            ACur[ii] = ac;
                            DCur[ii] = zz;
                            FCur[ii] = nunf;
                            NCur[ii] = 1;
                        }
                        else
                        {
                            XCur[ii] += xc;
                            ACur[ii] += ac;
                            DCur[ii] += zz;
                            FCur[ii] |= nunf;
                            NCur[ii] ++;
                        }
                    }
            }
            // The flushed group becomes the reference for the next one, even when no row was
            // crossed.
            nlast = 1;
            xlast = xcur;
            ylast = ycur;
            alast = acur;
            dlast = dcur;
            flast = fcur;
            iylast = iycur;
            ncur = 0;
        }

        private void XFlush(int n)
        {
            if(NCur[n] == 0)
            {
                NLast[n] = 0;
                return;
            }

            double xcur = XCur[n];
            double acur = ACur[n];
            double dcur = DCur[n];
            int CNcur;
            if(NCur[n] != 1)
            {
                CNcur = NCur[n];
                xcur /= CNcur;
                acur /= CNcur;
                dcur /= CNcur;
            }

            int xlast = IXLast[n];
            int xcur2 = IXCur[n];

            // Same scheme along the row: columns above the lower cell, up to the higher one, are
            // interpolated between the two averaged values. Each is emitted with its rounded grid
            // coordinates, its indices and the union of both flag sets.
            if(NLast[n] != 0 && xlast != xcur2)
            {
                int xlo = Math.Max(xlast, xcur2);
                int xlf = Math.Min(xlast, xcur2);
                int funi = FLast[n] | FCur[n];
                if(xlo - xlf >= 2)
                    njmpx++;

                if(xlo - xlf < maxjx)
                    for(int i = xlf + 1; i <= xlo; i++)
                    {
                        // rel is 0 at the current value and 1 at the previous one.
                        double rel = (i - xcur)/(XLast[n] - xcur);
                        double ac = acur + rel * (ALast[n] - acur);
                        double zz = dcur + rel * (DLast[n] - dcur);
                        Proc.PutADPoint(MyMath.IRound(Y0 + DY * n), MyMath.IRound(X0 + DX * (i + DOdd * (n & 1))), i, n, funi, ac, zz);
                    }
            }

            NLast[n] = 1;
            XLast[n] = xcur;
            ALast[n] = acur;
            DLast[n] = dcur;
            FLast[n] = FCur[n];
            IXLast[n] = IXCur[n];
            NCur[n] = 0;
        }

        public override void DoClose()
        {
            LogWin.Default.Log.WriteLine("MFInterp2D - closing");
            // Pending column groups are flushed for every row before Proc is ended.
            for(int i = 0; i < NY; i++)
            {
                XFlush(i);
            }
            Proc.EndProcess();
        }

        public override void Abort()
        {
            if(Proc != null)
            {
                Proc.Abort();
                // Cleared so a later abort does not reach Proc again.
                Proc = null;
            }
        }


    }

}
