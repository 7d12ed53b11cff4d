/*
 * A CBUS functional block that only supplies its name and the Id "Loopback". It takes hardware
 * presence from its station.
 */
using melvania.sc.HWCore;

using melvania.lib.HWEnv;
using melvania.lib.Gen;
namespace melvania.sc.ScanLib
{
	public class FBLoopback:CBUSFunctionalBlock
    {
        public FBLoopback(CBUSStation stn)
            : base(stn)
        {
        }

		public override string name()
		{
			return "FBLoopback";
		}

        public override string Id
        {
            get
            {
                return "Loopback";
            }
        }

	}
}
