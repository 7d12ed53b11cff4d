/*
 * Counts amplitudes in a histogram, clamping values above AmpMax and skipping negative ones.
 */
using norlania.lib.math;

namespace melvania.processing.mflib.work
{
	public class AmpHist
	{
		private int AmpMax;
		private int[] hist;
		private int npts;

		public AmpHist(int _AmpMax)
		{
			AmpMax=_AmpMax;
			hist=new int[AmpMax+1];
		}

		public void AddPoint(int a)
		{
			if(a>AmpMax) a=AmpMax;
			if(a>=0){
				hist[a]++;
				npts++;
			}
		}

		/// <summary>
		/// The walk starts at AmpMax, so per 0 yields the largest amplitude present. An empty
		/// histogram yields AmpMax/2.
		/// </summary>
		public int GetQuantile(double per)
		{
			if(npts==0) return AmpMax/2;
			int k=MyMath.IRound(per*(npts-1));
			for(int i=AmpMax;i>=0;i--){
				k-=hist[i];
				if(k<0) return i;
			}
			return 0;
		}
	}
}
