/*
 * Pairs an RSPadM with a ScanRect and an optional point callback. GetPoint maps x, y through the
 * ScanRect to u, v and passes them, with a distance, to the callback. Save writes a tag, the
 * ScanRect, then the RSPadM, and LoadIn must read them in that order; the callback is never
 * written.
 */
using norlania.lib.math.io;
using System.IO;

namespace norlania.lib.math.geom
{
    /// <summary>
    /// RSP and CS
    /// </summary>
    public class RSPadCS
    {
        public RSPadM RSP;
        public ScanRect CS;
        FGetPoint getPoint;

        private const string IO_Tag = "RSCS";
        /// <summary>
        /// constructor
        /// </summary>
        public RSPadCS(RSPadM rsp, ScanRect cs, FGetPoint getPt)
        {
            this.RSP = rsp;
            this.CS = cs;
            this.getPoint = getPt;
        }

        public RSPadCS(RSPadM rsp, ScanRect cs)
            : this(rsp, cs, null)
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        public RSPadCS()
            : this(null, null)
        {
        }

        /// <summary>
        /// get point
        /// </summary>
        public VD3 GetPoint(int x, int y, double dist)
        {
            // Without a callback or ScanRect the result is the zero VD3, not an error.
            if (getPoint == null || CS == null) return default(VD3);
            int u, v;
            ScanRect.GetUVUnit(this.CS.ScanRectData, x, y, out u, out v);            
            // The callback takes v first, then u.
            return getPoint(v, u, dist);
        }

        /// <summary>
        /// clone without rspad data
        /// </summary>
        public RSPadCS CloneHeader()
        {
            // Only the grid is carried over; the ScanRect and callback objects are shared with the
            // source.
            RSPadM rsp = new RSPadM(this.RSP.Grid);
            return new RSPadCS(rsp, this.CS, this.getPoint);
        }

        /// <summary>
        /// save
        /// </summary>
        public void Save(BinaryWriter _bw)
        {
            _bw.Write(IO.IOTag(IO_Tag));
            CS.Save(_bw);
            RSP.Save(_bw);
        }

        /// <summary>
        /// load
        /// </summary>
        public bool LoadIn(BinaryReader _br)
        {
            // On a tag mismatch the four bytes stay consumed and nothing is replaced.
            int iRes = _br.ReadInt32(); if (iRes != IO.IOTag(IO_Tag)) return false;
            this.CS = new ScanRect();
            if (!this.CS.LoadIn(_br)) return false;
            this.RSP = new RSPadM(new GridRect(0, 1, 1, 0, 1, 1));
            if (!this.RSP.LoadIn(_br)) return false;
            return true;
        }
    }
}
