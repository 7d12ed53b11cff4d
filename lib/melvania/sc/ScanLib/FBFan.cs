/*
 * Fan functional block on a CBUS station, switched through motor-drive commands with index 1.
 * Create registers it only when the station describes an enabled FBFan whose role is the motor or
 * optical fan. State caches the last value, so in emulation mode it returns what was last set
 * without any hardware access.
 */
using System;
using melvania.lib.HWEnv;
namespace melvania.sc.ScanLib
{
    using HWCore;
	using melvania.lib.Interfaces;

	public class FBFan : CBUSFunctionalBlock, IFan
	{
		/// <summary>
		/// Starts true, so emulation mode reports the fan as on until State is set.
		/// </summary>
		protected bool st = true;

		public FBFan(CBUSStation st) : base( st )
	    {
			FBlockSInitialized = true;
    	}

		public override string name()
		{
			return "FBFan";
		}
		public override string Id { get { return Station.Name + "_Fan"; } }

		public static FBRole FanRoleFromString( string s)
		{
			FBRole r = FunctionalBlock.RoleFromString( s);
			if( r != FBRole.MotorFan && r != FBRole.OpticalFan)
			{
				throw new ApplicationException( "Unrecognized Fan Role: " + s);
			}
			return r;
		}

		public static void Create( IStationDescription isd, CBUSStation st)
		{
			IFBDescription ifbd = isd.GetFBDescription("FBFan");
			if( ifbd != null &&  ifbd.Enabled)
			{
				FBRole rl = FanRoleFromString( ifbd.Role);
				FunctionalBlock mc = new FBFan( st);
				mc.manager.Fblocks.AddFunctionalBlock( rl, mc);
			}
		}

		public void WriteFEnb( bool enb)
		{
			Station.SendCmd( Station.Name, CBUS_CMD._mtrdrv_, 1, enb? 1 : 0);
		}
    
		public bool ReadFEnb()
		{
			// The fan counts as enabled when bit 0 of the command's reply is set.
			return  (Station.SendCmd( Station.Name, CBUS_CMD.mtrdrv_, 1, 0) & 1) == 1;
		}


		public bool State 
		{
			get
			{
				if ( HWDebugging.EmulationMode == false)
				{
					st = ReadFEnb();
				}
				return st;
			}
			set
			{
				if ( HWDebugging.EmulationMode == false)
				{
					WriteFEnb( value);
				}
				st = value;
			}
		}

		public bool ReadState()
		{
			st =  ReadFEnb();
			return st;
		}
	}
}
