/*
 * Functional block that selects the low-frequency filter by writing the L0_R hardware parameter as
 * 0 or 1, according to its filter mode and, in auto mode, the given frequency.
 */
namespace melvania.sc.ScanLib
{
    using HWCore;


	public class FBModulation : CBUSFunctionalBlock
	{
		protected CBUSHParameter LFModulation;
		protected CBUSHParameter HFModulation;
		protected CBUSHParameter LFFilter;
		

		protected ModulationFilterMode m_FilterMode;

		public FBModulation(CBUSStation stn) : base( stn)
		{}

		public FBModulation(CBUSStation stn, ModulationFilterMode _m) : this( stn)
		{
			m_FilterMode = _m;
		}
		
		public override string name()
		{
			return "FBModulation";
		}
		public override string Id { get { return "Modulation"; } }

		public void SetFilter( double lf)
		{
			switch( m_FilterMode)
			{
				case ModulationFilterMode.FilterAuto:
				// In auto mode 3.0 to 7.5 gives 0 and 7.5 to 13.0 gives 1 (exactly 7.5 meets the
				// first test, so 0). Outside that range it logs and still picks 0 at or below 7.5
				// and 1 above, so 20.0 gives 1.
				if( lf <= 7.5 && lf >= 3.0)
				{
					SetHParameter( "L0_R", 0);
				}
				else if( lf <= 13.0  && lf >= 7.5)
				{
					SetHParameter( "L0_R", 1);
				}
				else
				{
					melvania.lib.HWEnv.HWEnv.Log.WriteLine( "FBFilter: unsupported low frequency {0}", lf);
					if( lf <= 7.5)
						SetHParameter( "L0_R", 0);
					else if( lf >= 7.5)
						SetHParameter( "L0_R", 1);

				}
				break;
				case ModulationFilterMode.FilterLow:
					SetHParameter( "L0_R", 0);
					break;
				case ModulationFilterMode.FilterHigh:
					SetHParameter( "L0_R", 1);
					break;
				// Fixed mode leaves L0_R unchanged.
				case ModulationFilterMode.FilterFixed:
					break;
			}
		}
	}
}
