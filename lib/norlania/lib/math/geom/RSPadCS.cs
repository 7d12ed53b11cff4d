/*
 * Pairs an RSPadM with a ScanRect descriptor and an optional point callback. GetPoint converts a
 * pixel to grid indices through the ScanRect and passes them to the callback. Save and LoadIn
 * write and read a tag, then CS, then RSP, in that fixed order.
 */
using System.IO;

namespace norlania.lib.math.geom
{
    /// <summary>
    /// RSPadM with common center descriptor
    /// </summary>
    public class RSPadCS
    {
        const string IO_Tag = "RSCS";
        public RSPadM RSP;
        public ScanRect CS;

        FGetPoint getPoint;
        public RSPadCS(RSPadM rsp, ScanRect cs, FGetPoint getPt)
        {
            RSP = rsp; CS = cs;
            getPoint = getPt;
        }
        public RSPadCS(RSPadM rsp, ScanRect cs) : this(rsp, cs, null) { }
        public RSPadCS() : this(null, null, null) { }
        /// <summary>
        /// Get point by pixel and distance
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="dist"></param>
        /// <returns></returns>
        public VD3 GetPoint(int x, int y, double dist)
        {
            // Without a callback or descriptor, a default VD3 is returned instead of throwing.
            if (getPoint == null || CS == null)
                return default(VD3);
            int I, J;
            ScanRect.GetUVUnit(CS.ScanRectData, x, y, out I, out J);
            // The indices are passed to the callback in swapped order: J first, then I.
            return getPoint(J, I, dist);
        }
        /// <summary>
        /// This the data buffer-independent clone 
        /// </summary>
        /// <returns></returns>
        public RSPadCS CloneHeader()
        {
            // Only the grid is copied into a new RSPadM. The ScanRect and the callback are shared
            // with the original.
            RSPadM cl = new RSPadM(RSP.Grid);
            return new RSPadCS(cl, CS, getPoint);
        }

        #region Save/Load procs

        public void Save(BinaryWriter _bw)
        {
            _bw.Write(norlania.lib.math.io.IO.IOTag(IO_Tag));
            CS.Save(_bw);
            RSP.Save(_bw);
        }

        public bool LoadIn(BinaryReader _br)
        {
            int x = _br.ReadInt32();
            if (x != norlania.lib.math.io.IO.IOTag(IO_Tag)) return false;
            CS = new ScanRect();
            if (!CS.LoadIn(_br)) return false;
            // A placeholder grid is created here. RSP.LoadIn then fills it from the stream. An
            // earlier false return leaves CS or RSP already replaced.
            RSP = new RSPadM(new GridRect(0, 1, 1, 0, 1, 1));
            if (!RSP.LoadIn(_br)) return false;
            return true;
        }
        #endregion
    }

}
