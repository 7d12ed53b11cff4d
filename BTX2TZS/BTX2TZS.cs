/*
 * Converts a scan read through IReadBTX into a point file that BWPointFile writes column by
 * column. Main passes both paths to SaveTZS.FillFromBTX. FillFromBTX reads the header, sizes the
 * output with SetSize, then sends each section row to AddCoil as one output column, with eight
 * empty columns between sections. Close ends the scene and must follow the last AddCoil.
 */
using System;
using System.IO;

using Brimeto.BWPointFile;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace BTX2TZS
{
class Program
{
    static void Main(string[] args)
    {
        // args.Length 2 is required (i/o fnames)
        var fni  = args[0];
        // args[0] is the input path and args[1] the output path.
        var fno  = args[1];
        var palt = new SaveTZS(fno);
        palt.FillFromBTX(fni);
        palt.Close();
    }
}
public class SaveTZS
{
    string              m_fn;
    BWPointFile             m_sw;
    int                  m_ncoil;
    int                    m_npt;
    ushort                  m_nc;
    IntensityPoint[]      aPoint;
    public SaveTZS(string fn)
    {
        m_fn = fn;
    }
    public void SetSize(int ncoil, int npt, double[,] M)
    {
        m_ncoil = ncoil;
        m_npt   = npt;
        aPoint  = new IntensityPoint[m_npt];
        m_sw    = new BWPointFile();
        // Reads m_meters, so FillFromBTX sets it before calling SetSize; the final true selects
        // column order to match PutColumn.
        m_sw.CreateScene(m_fn, m_ncoil, m_npt, m_meters, true);
        m_nc    = 0;
    }
    bool m_meters;
    public void AddCoil(BTXPoint[] pts, int _before, int _len)
    {
        double cf = m_meters ? 1e-6 : 3.28083989501312335958e-6;
        for( ushort i=0; i < m_npt; i++ )
        {
            // Slots fill in reverse: with m_npt 10 and _before 2, input point 0 lands in slot 7.
            int J = m_npt-1 - i;
            int I = i-_before;
            // Slots outside the section window become zero points; with _len 0 none are in range,
            // so pts may be null for padding columns.
            if( I < 0 || I >= _len )
            {
                aPoint[J].x = 0.0;
                aPoint[J].y = 0.0;
                aPoint[J].z = 0.0;
                aPoint[J].intensity = 0;
            }
            else
            {
                double x = pts[I].X * cf;
                double y = pts[I].Y * cf;
                double z = pts[I].Z * cf;
                aPoint[J].x = x;
                aPoint[J].y = y;
                aPoint[J].z = z;
                int intns = pts[I].Intensity;
                // For example, intensity 50000 gives 2, and results are capped at 0xFFFF.
                aPoint[J].intensity = (ushort)Math.Min(0xFFFF, intns/20000);
                if( 0 != intns )
                {
                    // Points with nonzero intensity at the exact origin count as fillers, and
                    // points with zero intensity count as neither.
                    if(0.0 == x && 0.0 == y && 0.0 == z)
                        m_OutFillers++;
                    else
                        m_OutPts ++;
                }
            }
        }
        m_sw.PutColumn(m_nc, aPoint);
        m_nc++;
    }
    public void Close()
    {
        // Clearing the field first makes a second Close, or a later Abort, do nothing.
        BWPointFile sw = m_sw;
        m_sw = null;
        if( null != sw ) sw.CloseScene();
    }
    public void Abort()
    {
        if( null != m_sw )
        {
            m_sw.CloseScene();
            m_sw = null;
            File.Delete(m_fn);
        }
    }
    public void FillFromBTX(string fn)
    {
        IReadBTX pi = ReadBTXHelper.OpenFile(fn);
        pi.ApplyMatrix = true;
        pi.ApplyUnits  = false;
        pi.UseSections = true;
        pi.GapWidth    = 8;
        pi.ReadMode    = ReadBTXHelper.READBTX_AMP;
        m_meters       = pi.Units >= DistUnits.M;
        int ncoil = pi.NColumns;
        int npt   = pi.MaxHSect;
        int ibmin = pi.YMin;
        int ibmax = pi.YMax;
        SetSize(ncoil, npt, pi.Matr);
        bool bFirst = false;
        while(pi.StartNewSection(out int irows, out int ibstart, out int nrows, out int nlen))
        {
            // bFirst is set after the first section, so padding goes only between sections and
            // never before the first.
            if( bFirst ) // extra padding lines at section break
            {
                for(var K = 0; K < 8; K ++)
                    AddCoil(null, 0, 0);
            }
            bFirst = true;
            int  bval = 0; // now expanding section before and after
            if(nlen < npt) // compute before from specific data
            {
                // With npt 100, nlen 60, ibmin 0, ibmax 200 and ibstart 70, cf is 40/140 and bval
                // is 20, clamped to 0..40.
                double cf = (double)(npt-nlen) / (double)(ibmax-ibmin-nlen);
                bval = (int)((ibstart-ibmin) * cf);
                bval = Math.Max(0, Math.Min(npt-nlen, bval));
            }
            for(var irow=0; irow < nrows; irow ++)
            {
                BTXPoint[] pts;
                pi.ReadNextSegmentFloat(out pts);
                AddCoil(pts, bval, nlen);
            }
        }
        pi.Close();
        Close();
        Console.WriteLine("Output: {0} Points, {1} Fillers", m_OutPts, m_OutFillers);
    }
    int m_OutPts, m_OutFillers;
}
}
