using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
    /// <summary>
    /// Receiver of the grid points an MFInterp2D interpolates: each point comes with its angles
    /// (ax, ay), its cell (ix, iy), the merged flags, the amplitude (16.16) and the distance.
    /// </summary>
    public abstract class MFCollectInterpolatedPoints : MFProcess
    {
        public abstract void PutADPoint(int ax, int ay, int ix, int iy, int flg, double am, double dis);
        public abstract void Abort();
    }
}
