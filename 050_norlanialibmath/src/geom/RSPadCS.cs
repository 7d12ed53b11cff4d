/*
 * Pairs an RSPadM with a ScanRect and an optional point callback. Grid indices are turned into
 * points through the ScanRect's UV mapping, and both parts are written after a tag in the same
 * order LoadIn reads them.
 */
using norlania.lib.math;
using norlania.lib.math.io;


namespace norlania.lib.math.geom {
	public class RSPadCS {
		const string IO_Tag = "RSCS";

		public RSPadM RSP;
		public ScanRect CS;
		private FGetPoint getPoint;

		public RSPadCS(RSPadM rsp,ScanRect cs,FGetPoint getPt) {
			RSP = rsp; CS = cs; getPoint = getPt;
		}

		public RSPadCS(RSPadM rsp,ScanRect cs) : this(rsp,cs,null) {
		}

		public RSPadCS() : this(null,null,null) {
		}

		public VD3 GetPoint(int x,int y,double dist) {
			// Without a callback or a ScanRect a default VD3 is returned; the callback receives
			// the mapped row index first.
			if (getPoint == null || CS == null) return new VD3();
			int x1, y1;
			ScanRect.GetUVUnit(CS.ScanRectData,x,y, out x1, out y1);
			return getPoint(y1,x1,dist);
		}

		public RSPadCS CloneHeader() {
			// The clone gets a new RSPadM built from the same grid but shares the ScanRect and the
			// callback.
			return new RSPadCS(new RSPadM(RSP.Grid),CS,getPoint);
		}

		public void Save(System.IO.BinaryWriter _bw) {
			_bw.Write(IO.IOTag(IO_Tag));
			CS.Save(_bw);
			RSP.Save(_bw);
		}

		public bool LoadIn(System.IO.BinaryReader _br) {
			int i = _br.ReadInt32();
			if (i != IO.IOTag(IO_Tag)) return false;
			CS = new ScanRect();
			if (!CS.LoadIn(_br)) return false;
			// The placeholder grid only makes RSP exist before its own LoadIn fills it.
			RSP = new RSPadM(new GridRect(0, 1, 1, 0, 1, 1));
			if (!RSP.LoadIn(_br)) return false;
			return true;
		}
	}
}
