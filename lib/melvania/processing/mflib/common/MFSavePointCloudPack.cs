/*
 * Holds the options for saving a point cloud, with "ptb" as the default format; EndProcess ignores
 * its argument and only sets Ready to true.
 */
using norlania.lib.math.geom;

namespace melvania.processing.mflib.common {
	public class MFSavePointCloudPack : IMFParamsPack, IResultContainer {
		public string Name;
		public string Fmt="ptb";
		public bool VOnGrid;
		public double PTBPercent=1;
		public int PTBRes=32, PTBMaxNPoints=0x7fffffff;
		public double VerSparse=1.0;
		public int HorSparse=1;
		public double Brightness=-1;
		public bool Ready;
		
		public void EndProcess(object res)
		{
			Ready=true;
		}
	}
}
