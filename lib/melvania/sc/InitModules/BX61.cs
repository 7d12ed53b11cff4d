/*
 * Builds the laser-safety station: it checks its CBUS_ID and registers a laser-safety block whose
 * enabled flag follows the station description. It then runs the fan, thermo and shutter hooks and
 * adds four ADC10 voltage channels. Cross_Module_2 reuses this sequence but accepts several IDs
 * and creates a shutter block.
 */
using System.Collections;

using melvania.sc.ScanLib;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;


namespace melvania.sc.InitModules
{
	public class BX61: CBUSModuleBuilder
	{
		public BX61(CBUSMapper _map, IModuleDescription moddescr)
			:base(_map, moddescr)
		{
		}
			
		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			IStationDescription descr = ProcessorDescr.GetStation("LSFTY");
			CBUSStation station = AddCBUS_Station(descr);
			VerifyCBUSID(station);
			FunctionalBlock fb = manager.CreateFBLaserSafety(station);
			fb.FBlockEnabled = descr.Enabled;
			manager.Fblocks.AddFunctionalBlock(FBRole.LaserSafety, fb);
			CreateFan(descr, station);
			CreateThermo(descr, station);
			CreateShutter(descr, station);
			Hashtable ht = descr.ADC10Parameters();
			AddCygnalChannels(station, ht);
		}

		protected virtual void VerifyCBUSID(CBUSStation qs)
		{
			// Reads the ID from the created station, not from the description; a mismatch is only
			// logged.
			CBUS_ID sid = (CBUS_ID)qs.CBUS_ID;
			if (sid != CBUS_ID.BX61)
				HWEnv.WriteErrorLine("CBUS_ID mismatch in BX61. Expected {0} observed {1}", CBUS_ID.BX61, sid);
		}
		
		protected virtual void CreateFan(IStationDescription isd, CBUSStation qs)
		{
			FBFan.Create(isd, qs);
		}

		/// <summary>
		/// Empty in BX61 and Cross_Module_2, so neither builds a thermo block.
		/// </summary>
		protected virtual void CreateThermo(IStationDescription isd, CBUSStation qs)
		{
		}

		protected virtual void CreateShutter(IStationDescription isd, CBUSStation qs)
		{
		}

		protected virtual void AddCygnalChannels(CBUSStation qs, Hashtable pars)
		{
			// Channels 8, 13, 17 and 18 are all registered as voltages under the name LSFTY.
			Cygnal.AddU((CygnalADC)new CygnalADC10("LSFTY", qs, pars, 8));
			Cygnal.AddU((CygnalADC)new CygnalADC10("LSFTY", qs, pars, 13));
			Cygnal.AddU((CygnalADC)new CygnalADC10("LSFTY", qs, pars, 17));
			Cygnal.AddU((CygnalADC)new CygnalADC10("LSFTY", qs, pars, 18));
		}
    }

	public class Cross_Module_2: BX61
	{
		public Cross_Module_2(CBUSMapper _map, IModuleDescription moddescr)
			:base(_map, moddescr)
		{
		}
			
		protected override void VerifyCBUSID(CBUSStation qs)
		{
		    CBUS_ID sid = (CBUS_ID)qs.CBUS_ID;
		    // Any of the seven listed IDs is accepted silently; anything else is logged and
		    // building continues.
		    switch (sid)
		    {
		    case CBUS_ID.BX55A:
		    case CBUS_ID.BX55B:
		    case CBUS_ID.BX55C:
		    case CBUS_ID.BX76:
		    case CBUS_ID.BX61B:
		    case CBUS_ID.BX61C:
		    case CBUS_ID.CrossModule2:
		        break;
		    default:
			    HWEnv.WriteErrorLine("CBUS_ID mismatch in Cross_Module_2. Observed: {0}. Expected one of: {1}, {2}, {3}, {4}, {5}, {6}, {7}", 
					sid, CBUS_ID.BX55A, CBUS_ID.BX55B, CBUS_ID.BX55C, CBUS_ID.BX76, CBUS_ID.BX61B, CBUS_ID.BX61C, CBUS_ID.CrossModule2);
			    break;
		    }
		}
		
		protected override void CreateShutter(IStationDescription isd, CBUSStation qs)
		{
			IFBDescription ifbd = isd.GetFBDescription("FBShutter");
			// Registered whenever an FBShutter description exists, even a disabled one, in which
			// case the block carries FBlockEnabled false.
			if (ifbd != null)
			{
				FunctionalBlock fb = new FB_LaserShutterSol(qs);
				fb.FBlockEnabled = ifbd.Enabled;
				manager.Fblocks.AddFunctionalBlock(FBRole.LaserShutter, fb);
			}
		}
	}
}
