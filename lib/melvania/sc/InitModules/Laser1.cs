/*
 * Builds the hardware model for a family of laser modules. Laser_2.CreateStations runs a fixed
 * sequence: it adds the "CPU0" station, its temperature sensors, the laser functional block, DAC
 * parameters and ADC channels, then an optional "CPU1" station. Each step is a virtual hook, so a
 * variant overrides only the step it changes. Laser_2B makes three changes: it uses the
 * four-argument thermo call, registers unconverted DAC parameters, and reads ADC10 channels
 * through the station's ADC10 parameter table.
 */
using System.Collections;
using melvania.lib;
using Microsoft.Win32.SafeHandles;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.InitModules
{
	public class Laser_2 : CBUSModuleBuilder
	{
        public Laser_2(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
        {
		}

        /// <summary>
        /// The laser block is created and registered under FBRole.Laser before AddCBUSParameters,
        /// because every parameter is bound to that block.
        /// </summary>
        protected override void CreateStations(IProcessorDescr ipd)
        {
            IStationDescription qsd = ipd.GetStation("CPU0");
            CBUSStation qs = AddCBUS_Station(qsd);
            CreateThermo(qs, qsd);
            CBUSFunctionalBlock lfb = CreateFBLaser(qs);
            manager.Fblocks.AddFunctionalBlock(FBRole.Laser, lfb);
            AddCBUSParameters(lfb);
            AddCygnalADCs(qs, qsd);
            CreateCPU1(ipd);
        }

        /// <summary>
        /// A missing "CPU1" description adds nothing. The shutter block is registered only when the
        /// station describes "FBShutter", and it is registered even when that description marks it
        /// disabled, since the flag is only copied.
        /// </summary>
        protected virtual void CreateCPU1(IProcessorDescr ipd)
        {
            IStationDescription qsd = ipd.GetStation("CPU1");
            if (qsd != null)
            { // data may be absent
                CBUSStation qs = AddCBUS_Station(qsd);
                IFBDescription sh = qsd.GetFBDescription("FBShutter");
                if (sh != null)
                {
                    FunctionalBlock fb = new FB_LaserShutter(qs);
                    fb.FBlockEnabled = sh.Enabled;
                    FBRole role = FBRole.LaserShutter;
                    manager.Fblocks.AddFunctionalBlock(role, fb);
                }
            }
        }
        protected virtual void CreateThermo(CBUSStation qs, IStationDescription isd)
        {
            CreateTSPtP(qs, isd, 0);
        }
        protected virtual CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_2(qs);
        }
        protected virtual void AddCBUSParameters(CBUSFunctionalBlock lfb)
        {
            // Converted DAC parameters on channels 0 and 1; later variants move Q_P to other
            // channels.
            AddCBUSHParameter(new CbusPrmDAC(CBUSParams.Q_P, lfb, 0));
            AddCBUSHParameter(new CbusPrmDAC(CBUSParams.LaserPhotodiode_I, lfb, 1));
        }
        protected virtual void AddCygnalADCs(CBUSStation qs, IStationDescription isd)
        {
            CreateTSCyg(qs, isd);
            Cygnal.AddU(new CygnalADC("Laser", qs, 15, 0.000192));//non specific
        }
	}
    public class Laser_2B : Laser_2
    {
        /// <summary>
        /// Only Laser_2B, Laser_2C and Laser_2D take the Q_P channel from here. Laser_2E, Laser_2F,
        /// Laser_2G and their subclasses pass 7 directly, so an override has no effect on them.
        /// </summary>
        public virtual int QPAdr() { return 3; }

        public Laser_2B(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
        {
        }
        protected override void CreateThermo(CBUSStation qs, IStationDescription isd)
        {
            CreateTSPtP(qs, isd, 0, 0);
        }
        protected override void AddCBUSParameters(CBUSFunctionalBlock lfb)
        {
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_P, lfb, QPAdr(), 16, 20));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.LaserPhotodiode_I, lfb, 2));
        }
        protected override void AddCygnalADCs(CBUSStation qs, IStationDescription isd)
        {
            CreateTSCyg(qs, isd);
            // Both channels read their settings from this one table: channel 2 is registered as a
            // voltage and channel 3 as a current.
            Hashtable tbl10 = isd.ADC10Parameters();
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 2, 0.000192));//lamp charge voltage
            Cygnal.AddI(new CygnalADC10("Laser", qs, tbl10, 3, 0.000192));
        }
    }
}
