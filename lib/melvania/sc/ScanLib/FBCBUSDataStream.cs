/*
 * Functional block pairing a stream packet id with a CBUS station; its Id is the station name plus
 * a data-stream suffix, so each station gets its own.
 */
using melvania.lib.Gen;
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib
{
    using melvania.lib.HWEnv;
	using HWCore;
	using melvania.lib.Streaming;

	public class FBCBUSDataStream : CBUSFunctionalBlock
	{
		public StreamPacketId PID;

		public FBCBUSDataStream( CBUSStation st) : base( st)
	    {
			FBlockSInitialized = true;
		}

		public override string name()
		{
			return "FBCBUSDataStream";
		}
		public override string Id { get { return Station.Name + "_CBUSDataStream"; } }
	}
}
