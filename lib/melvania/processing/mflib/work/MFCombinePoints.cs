/*
 * Forwards each resolved point line to a shared MFCollectResolvedPoints, registering itself as one
 * of its creators, and ends its own processing once the collector reports complete; Abort passes
 * on and drops the collector.
 */
using melvania.lib.Gen;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
	public class MFCombinePoints : MFProcessResolvedPoints
	{
		private MFCollectResolvedPoints Pic;

		public MFCombinePoints( MFCollectResolvedPoints arg )
		{
			Pic = arg;
			Pic.AddCreator();
		}

		public override void Process( MFResolvedPtsLine pts )
		{
			if( IsComplete )
				return;
			Pic.Process( pts );
			if( Pic.IsComplete )
				this.EndProcess();
		}

		public override void DoClose()
		{
			LogWin.Default.Log.WriteLine( "MFCombinePoints - closing" );
			Pic.Close();
		}

		/// <summary>
		/// The collector is cleared after aborting, so repeated Abort calls reach it only once.
		/// </summary>
		public override void Abort()
		{
			if( Pic != null )
			{
				Pic.Abort();
				Pic = null;
			}
		}
	}
}
