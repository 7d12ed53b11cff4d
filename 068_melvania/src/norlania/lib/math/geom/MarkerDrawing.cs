/*
 * Pairs an RSPadCS with a drawing table; NDrawSegs counts its rows, or 0 when the table is absent.
 */
namespace norlania.lib.math.geom {
	public class MarkerDrawing {
		public RSPadCS	RSP;
		public int[,]	Draw;
		public int		NDrawSegs {get {return Draw != null ? Draw.GetLength(0) : 0;}}
	}
}
