/*
 * Bins 3D points into an equirectangular grid of averaged 16-bit amplitudes, then fills short
 * horizontal gaps and writes the grid as a grayscale JPEG. Each point is converted by
 * MyMath.ToSphere, and its second and third outputs pick the column and row. AddPoint keeps a
 * running mean per cell along with a sample count. Close interpolates across empty cells in each
 * row, renders and saves the image, and drops both arrays, so it must be the last call.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.nio;
using norlania.lib.math.io;


namespace pts2pld
{
    public class AmpPicture
    {
        private int NX, NY;
        double dx, x0, y0;

        private ushort[,] m_Amp;
        private ushort[,] m_Cnt;
        
        public AmpPicture(double _dx)
        {
            // The column count is rounded down to a multiple of four, which keeps NY = NX/2 even;
            // e.g. _dx=0.01 gives 628 columns and 314 rows, and dx is then recomputed as π/314 so
            // the columns span exactly 2π.
            NX = ((int)((2 * Math.PI) / _dx)) & ~3;
            NY = NX / 2;
            
            dx = Math.PI / NY;
            x0 = -Math.PI;
            y0 = x0 / 2;

            m_Amp = new ushort[NX, NY];
            m_Cnt = new ushort[NX, NY];
        }
        
        public void AddPoint(double x, double y, double z, int am)
        {
            double x1, y1, z1;
            
            MyMath.ToSphere(x, y, z, out x1, out y1, out z1);

            // Indices round to the nearest cell; an angle of +π lands on index NX and wraps to
            // column 0, while the upper row edge is clamped to NY-1.
            int i = MyMath.Round((y1 - x0) / dx);
            int j = MyMath.Round((z1 - y0) / dx);
            if (i == NX) i = 0;
            if (j == NY) j--;

            if (i < 0 || j < 0 || i >= NX || j >= NY)
                Console.WriteLine("x={0},y={1},z={2},u={3},v={4},dx={5},NX={6},iu={7},iv={8}",
                                  x, y, z, y1, z1, dx, NX, i, j);

            // Counts saturate at 65535, after which new points for that cell are ignored; the
            // running mean uses integer division, e.g. a mean of 100 over one sample plus a new
            // value of 300 gives 100+200/2=200.
            int n0 = m_Cnt[i, j];
            if (n0 == 65535) return;
            if (n0 != 0)
            {
                int d = m_Amp[i, j];
                am = d + (am - d) / (n0 + 1);
            }
            m_Cnt[i, j] = (ushort)(n0 + 1);
            m_Amp[i, j] = (ushort)am;
        }
        
        public void Close(double maxgap, string fn)
        {
            // Gap limit in columns, widened by 1/cos(latitude) because cells narrow toward the
            // poles; e.g. l0=5 at 60° gives lMax=round(10)+1=11.
            double l0 = maxgap / dx;
            int beg0 = -1;
            
            for (int j = 0; j < NY; j++)
            {
                double coef = Math.Max(.0001, Math.Cos(y0 + j * dx));
                int lMax = MyMath.Round(l0 / coef) + 1;
                
                int left = -1, beg = -1;
                
                for (int i = 0; i < NX; i++)
                {
                    // Empty cells between two filled cells at most lMax apart get linearly
                    // interpolated values; their counts stay zero, so only cells with real samples
                    // act as endpoints.
                    if (m_Cnt[i, j] != 0)
                    {
                        if (beg < 0) beg = i;
                        if (left >= 0 && left != i - 1 && i - left <= lMax)
                        {
                            double am1 = m_Amp[left, j];
                            double ad = (m_Amp[i, j] - am1) / (i - left);
                            while ((++left) < i)
                            {
                                am1 += ad;
                                m_Amp[left, j] = (ushort)am1;
                            }
                        }
                        left = i;
                    }
                }
                if (left >= 0 && beg0 < 0) beg0 = j;

                // Wrap-around fill from the last filled column past NX back to the first one;
                // beg>0 means column 0 is empty. The distance is measured across the wrap edge.
                if (left >= 0 && beg > 0 && beg + NX - left <= lMax)
                {
                    double am1 = m_Amp[left, j];
                    double ad = (m_Amp[beg, j] - am1) / (beg + NX - left);
                    while (true)
                    {
                        if ((++left) == NX) left = 0;
                        if (left == beg) break;
                        am1 += ad;
                        m_Amp[left, j] = (ushort) am1;
                    }
                }
            }
            
            m_Cnt = null;
            // Only rows from beg0 upward are written, and j=0 in the image is the top row NY-1. If
            // no row had samples, beg0 stays -1 and all NY rows are written.
            int ny = NY - Math.Max(beg0, 0);
            using (System.Drawing.Bitmap bm = new System.Drawing.Bitmap(NX, ny,
                                                        System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                for (int j = 0; j < ny; j++)
                {
                    int jj = NY - 1 - j;
                    for (int i = 0; i < NX; i++)
                    {
                        // Amplitudes are scaled so that 20000 maps to 255, with anything higher
                        // clipped; e.g. 10000 gives 127.
                        int val = m_Amp[i, jj]*255/20000;
                        val = Math.Min(val, 255);
                        bm.SetPixel(i, j, System.Drawing.Color.FromArgb(val, val, val));
                    }
                }
                bm.Save(fn, System.Drawing.Imaging.ImageFormat.Jpeg);
                m_Amp = null;
            }
        }
    }
}
