/*
 * Holds the settings for building a picture from points; EndProcess casts the finished object to
 * RSPadCS and keeps it in Result.
 */
using norlania.lib.math.geom;

namespace melvania.processing.mflib.common {
	public class MFBuildPicturePack : IMFParamsPack, IResultContainer {
		public double PPD=20;
		public bool SaveDistance=true;
		public bool SphericalCS;
		public MFGetPointFunc DFunc;
		public int MaxNPoints=50000000;

		public RSPadCS Result;
		
		public void EndProcess(object res)
		{
			Result=(RSPadCS) res;
		}
	}
}
