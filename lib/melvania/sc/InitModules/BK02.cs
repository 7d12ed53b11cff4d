/*
 * Registers the inclinometer station with a panel temperature sensor at index 0. It also adds a
 * data-stream block whose packet id and enabled flag come from the station's FBCBUSDataStream
 * description.
 */
using System;

using melvania.sc.ScanLib;
using melvania.lib.Interfaces;

namespace melvania.sc.InitModules
{	
	public class BK02: CBUSModuleBuilder
	{
	
		public BK02(CBUSMapper _map, IModuleDescription moddescr)
			:base(_map, moddescr)
		{					
		}				
	
		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			IStationDescription descr = ProcessorDescr.GetStation("INCLINOMETER");
			CBUSStation station = AddCBUS_Station(descr);
			IFBCBUSDataStreamDescription FBDataStreamDescr = descr.GetFBDescription("FBCBUSDataStream") as IFBCBUSDataStreamDescription;
			
		    CreateTsensor(station, TSensor.panelT, 0);
			
			FBCBUSDataStream cbusDS = new FBCBUSDataStream(station);
			if (FBDataStreamDescr != null)
			{
				// Enum.Parse throws if PacketId names no StreamPacketId member.
				cbusDS.PID = (melvania.sc.ScanLib.StreamPacketId)Enum.Parse(typeof(melvania.sc.ScanLib.StreamPacketId), FBDataStreamDescr.PacketId);
				cbusDS.FBlockEnabled = FBDataStreamDescr.Enabled;			
				// The stream block is registered under Inclinometer only when enabled, and never
				// when the description is missing.
				if (cbusDS.FBlockEnabled)
				{
					FBRole role = FBRole.Inclinometer;
					manager.Fblocks.AddFunctionalBlock(role, cbusDS);					
				}	
			}
  		    			
		}		
	}
}
