/*
 * Builds a controller module from three station descriptions, S3DO0, S3DO1 and S3DC, adding a
 * receiver shutter, a laser shutter and two temperature sensors. Contr_0 and Contr_1 differ only
 * in the sensor kind.
 */
using melvania.sc.ScanLib;
using melvania.lib.Interfaces;


namespace melvania.sc.InitModules
{
	public abstract class Contr_x: CBUSModuleBuilder
	{				
		public Contr_x(CBUSMapper _map, IModuleDescription moddescr)
			:base(_map, moddescr)
		{					
		}				

		protected void CreateAPDShutter(IStationDescription sect)
		{
			CBUSStation station = AddCBUS_Station(sect);
			IFBDescription ifbd = sect.GetFBDescription("FBShutter");
			// Unlike the laser shutter, the receiver shutter is also added when its description is
			// missing, and is left out only when the description says disabled.
			if (ifbd == null || ifbd.Enabled)
			{
				FunctionalBlock fb = new FB_APD_Shutter(station);
				FBRole role = FBRole.ReceiverShutter;
				manager.Fblocks.AddFunctionalBlock(role, fb);
			}
		}

		protected void CreateLaserShutter(IStationDescription sect)
		{
			CBUSStation station = AddCBUS_Station(sect);
			IFBDescription ifbd = sect.GetFBDescription("FBShutter");
			// Needs a description; a disabled one still registers the block, with FBlockEnabled
			// false.
			if (ifbd != null)
			{
				FunctionalBlock fb = new FB_LaserShutter(station);
				fb.FBlockEnabled = ifbd.Enabled;
				FBRole role = FBRole.LaserShutter;
				manager.Fblocks.AddFunctionalBlock(role, fb);
			}
		}
    
		protected override void CreateStations(IProcessorDescr proc)
		{
			CreateAPDShutter(proc.GetStation("S3DO0"));			
			CreateLaserShutter(proc.GetStation("S3DO1"));
			CreateCxTempSensors(proc.GetStation("S3DC"));
		}

		protected abstract void CreateCxTempSensors(IStationDescription proc);
	}
	
	public class Contr_0 : Contr_x
	{
		public Contr_0(CBUSMapper _map, IModuleDescription moddescr)
			:base(_map, moddescr)
		{					
		}				

		protected override void CreateCxTempSensors(IStationDescription sect)
		{
			CBUSStation station = AddCBUS_Station(sect);
            // Sensor indices 0 and 1 on the same station; Contr_1 uses TSPtP instead of TSMtD.
            CreateTSMtD(station, sect, 0);
            CreateTSMtD(station, sect, 1);
		}

	}

	public class Contr_1 : Contr_x
	{
		public Contr_1(CBUSMapper _map, IModuleDescription moddescr)
			:base(_map, moddescr)
		{					
		}				

		protected override void CreateCxTempSensors(IStationDescription sect)
		{
			CBUSStation station = AddCBUS_Station(sect);
			CreateTSPtP(station, sect, 0);
			CreateTSPtP(station, sect, 1);
		}

	}
}
