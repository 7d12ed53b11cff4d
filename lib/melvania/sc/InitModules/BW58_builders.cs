/*
 * Builders for a family of power-station modules: each reads the station description, adds a CBUS
 * station, a PtP temperature sensor, a fan, and ADC10 voltage and current channels. BW58B replaces
 * BW58's station setup entirely, adding an ID check, optional battery and audio-indicator blocks,
 * and a power block. BW61, BW62 and BW63 each specialise BW58B by overriding a hook or two: the
 * power block class, whether the audio indicator depends on the station ID, and an extra ADC
 * channel. Each class passes its cygnal name and expected CBUS_ID down through the protected
 * constructors.
 */
using System.Collections;

using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.InitModules
{
	public class BW58: CBUSModuleBuilder
	{
		
		public BW58(CBUSMapper _map, IModuleDescription moddescr)
			:base(_map, moddescr)
		{		
		}				
		
		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			IStationDescription descr = ProcessorDescr.GetStation("PWR");
			CBUSStation station = AddCBUS_Station(descr);
			CreateTSPtP(station, descr, 0, 0);

			CreateFan(descr, station);

			Hashtable ht = descr.ADC10Parameters();
			// Unlike AddBWCygnals, these channels pass extra numeric arguments to CygnalADC10;
			// channel 6 is registered as current, 12 and 13 as voltage.
			Cygnal.AddU((CygnalADC)new CygnalADC10("BW58", station, ht, 12, 0.000192, 0, 0));   // _VOLTAGE_BIAS_1
			Cygnal.AddU((CygnalADC)new CygnalADC10("BW58", station, ht, 13, 0.001192, 0, 0));   // _VOLTAGE_BIAS_2
			Cygnal.AddI((CygnalADC)new CygnalADC10("BW58", station, ht, 6, 0.000192, 0, 0));     // _CURRENT_BIAS_3
			return;
		}
		
		/// <summary>
		/// Virtual so derived builders can change fan creation; BW58B calls it after the power
		/// block is registered.
		/// </summary>
		protected virtual void CreateFan(IStationDescription isd, CBUSStation st)
		{
			FBFan.Create(isd, st);
		}
		
    }
    
    public class BW58B: BW58
    {
    	/// <summary>
    	/// Compared with the description's ID in CheckID; BW58B by default, replaced by BW61, BW62
    	/// or BW63 through the protected constructors.
    	/// </summary>
    	protected CBUS_ID RequiredStationId;  
    	protected string CygnalStationName;
    	
		public BW58B(CBUSMapper _map, IModuleDescription moddescr)
			:this(_map, moddescr, "BW58", CBUS_ID.BW58B)
		{		
		}
		
		/// <summary>
		/// Used by BW61 and its subclasses to pass their own cygnal name and required ID.
		/// </summary>
		protected BW58B(CBUSMapper _map, IModuleDescription moddescr, string cyName, CBUS_ID stId)
			:base(_map, moddescr)
		{		
		    RequiredStationId = stId;
		    CygnalStationName = cyName;
		}				
		
		/// <summary>
		/// Does not call BW58.CreateStations, so BW58's channel list is not used here. The order is
		/// ID check, station, temperature sensor, audio indicator, battery, power block, fan, ADC
		/// channels.
		/// </summary>
		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			IStationDescription descr = ProcessorDescr.GetStation(ProcessorStationName());
			CheckID(descr, RequiredStationId);
			CBUSStation station = AddCBUS_Station(descr);
			CreateTSPtP(station, descr, 0, 0);
			CreateAudioIndicator(descr, station);
			CreateFBBattery(descr, station);
			
			// add power FB
			FBRole role = FBRole.Power;
			FBPower fpwr = CreatePowerFB(station);
			manager.Fblocks.AddFunctionalBlock(role, fpwr);
			
			CreateFan(descr, station);

			AddBWCygnals(CygnalStationName, station, descr);
		}
		
		protected virtual string ProcessorStationName()
		{
			return "PWR";
		}
		
		protected virtual FBPower CreatePowerFB(CBUSStation st)
		{
			FBPower fpwr = new FBPower(st);
			return fpwr;
		}
		
		protected void CheckID(IStationDescription isd, CBUS_ID id)
		{
			// A mismatch is only logged; the caller goes on building the station with the
			// unexpected description.
			if (isd.ID != id)
				HWEnv.WriteErrorLine("Wrong CBUS_ID, expected {0}, received: {1}", id, isd.ID);
		}
    	
		/// <summary>
		/// Seven channels: 6, 19 and 20 as current, and 12, 13, 17 and 18 as voltage, all under the
		/// given name, for example "BW62" for a BW62 builder.
		/// </summary>
		protected virtual void AddBWCygnals(string name, CBUSStation st, IStationDescription isd)
		{
			Hashtable ht = isd.ADC10Parameters();
			Cygnal.AddI((CygnalADC)new CygnalADC10(name, st, ht, 6));	// _CURRENT_BIAS_3
			Cygnal.AddU((CygnalADC)new CygnalADC10(name, st, ht, 12));	// _VOLTAGE_BIAS_1
			Cygnal.AddU((CygnalADC)new CygnalADC10(name, st, ht, 13));	// _VOLTAGE_BIAS_2
            Cygnal.AddU((CygnalADC)new CygnalADC10(name, st, ht, 17));  // _VOLTAGE_BIAS_1_STBY
			Cygnal.AddU((CygnalADC)new CygnalADC10(name, st, ht, 18));	// _VOLTAGE_BIAS_2_STBY
			Cygnal.AddI((CygnalADC)new CygnalADC10(name, st, ht, 19));	// _CURRENT_BIAS_1_STBY
			Cygnal.AddI((CygnalADC)new CygnalADC10(name, st, ht, 20));	// _CURRENT_BIAS_2_STBY
		}		
		
		protected virtual void CreateAudioIndicator(IStationDescription isd, CBUSStation st)
		{
			// In BW58B the indicator depends on the description's ID; BW61 overrides this to skip
			// the check.
			if (isd.ID == CBUS_ID.BW61)
				_CreateAudioIndicator(st, isd);
		}		

		protected virtual void CreateFBBattery(IStationDescription isd, CBUSStation st)
		{
			IFBDescription ifbd = isd.GetFBDescription("FBBattery");
			// A missing or disabled FBBattery description means no battery block is registered.
			if (ifbd != null && ifbd.Enabled)
			{
				FBBatteryCBUS fbb = new FBBatteryCBUS(st);
				manager.Fblocks.AddFunctionalBlock(FBRole.FBBattery, fbb);
			}
		}		
		
		protected void _CreateAudioIndicator(CBUSStation st, IStationDescription isd)
		{
			IFBDescription ifbd = isd.GetFBDescription("FBAudioIndicator");
			// As with the battery, a missing or disabled description means no indicator block is
			// registered.
			if (ifbd != null && ifbd.Enabled)
			{
				FBAudioIndicator fai = new FBAudioIndicator(st);
				manager.Fblocks.AddFunctionalBlock(FBRole.AudioIndicator, fai);
			}
		}		
    }
    
    public class BW61: BW58B
    {
		public BW61(CBUSMapper _map, IModuleDescription moddescr) 
		: base(_map, moddescr, "BW61", CBUS_ID.BW61)
		{
		}
		
		protected BW61(CBUSMapper _map, IModuleDescription moddescr, string cyName, CBUS_ID stId)
		: base(_map, moddescr, cyName, stId)
		{		
		}
		
		/// <summary>
		/// BW61 and BW62 get FBPowerEx; BW63 overrides this again with FBPowerDsp.
		/// </summary>
		protected override FBPower CreatePowerFB(CBUSStation st)
		{
			FBPower fpwr = new FBPowerEx(st);
			return fpwr;
		}

		protected override void CreateAudioIndicator(IStationDescription isd, CBUSStation st)
		{
			_CreateAudioIndicator(st, isd);
		}				
    }
    
    public class BW62: BW61
    {
		public BW62(CBUSMapper _map, IModuleDescription moddescr) 
		: base(_map, moddescr, "BW62", CBUS_ID.BW62)
		{
		}
		
		protected BW62(CBUSMapper _map, IModuleDescription moddescr, string cyName, CBUS_ID stId)
		: base(_map, moddescr, cyName, stId)
		{		
		}

		/// <summary>
		/// Adds channel 1 as a voltage after the seven base channels; BW63 inherits this.
		/// </summary>
		protected override void AddBWCygnals(string name, CBUSStation st, IStationDescription isd)
		{
			base.AddBWCygnals(name, st, isd);
			Hashtable ht = isd.ADC10Parameters();
			Cygnal.AddU((CygnalADC)new CygnalADC10(name, st, ht, 1));	// _TEMPERATURE (unistat-case)
		}		
    }
    
    public class BW63: BW62
    {
		public BW63(CBUSMapper _map, IModuleDescription moddescr) 
		: base(_map, moddescr, "BW63", CBUS_ID.BW63)
		{
		}
		
		protected BW63(CBUSMapper _map, IModuleDescription moddescr, string cyName, CBUS_ID stId)
		: base(_map, moddescr, cyName, stId)
		{		
		}
		
		protected override FBPower CreatePowerFB(CBUSStation st)
		{
			FBPower fpwr = new FBPowerDsp(st);
			return fpwr;
		}
    }    
}
