/*
 * Laser_5 rewrites the station sequence rather than extending it. It keeps the Laser_2 order for
 * station, thermo, block, parameters and ADCs, but never creates a "CPU1" station, and it may
 * attach a data stream block. Its parameters come from Laser_2G. Laser_6 adds nothing to Laser_5.
 */
using System.Collections;
using melvania.lib;
using Microsoft.Win32.SafeHandles;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.InitModules
{
	public class Laser_5 : Laser_2G
	{
        public Laser_5(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }
        protected override CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_4X(qs);
        }
        protected override void CreateStations(IProcessorDescr ipd)
        {
            IStationDescription qsd = ipd.GetStation("CPU0");
            CBUSStation qs = AddCBUS_Station(qsd);
            CreateThermo(qs, qsd);
            CBUSFunctionalBlock lfb = CreateFBLaser(qs);
            manager.Fblocks.AddFunctionalBlock(FBRole.Laser, lfb);
            AddCBUSParameters(lfb);
            AddCygnalADCs(qs, qsd);
            // The as-cast yields null when the description is absent or is not a data stream
            // description. In that case the stream block built on the next line is never
            // registered.
            IFBCBUSDataStreamDescription sd = qsd.GetFBDescription("FBCBUSDataStream") as IFBCBUSDataStreamDescription;
            FBCBUSDataStream fbds = new FBCBUSDataStream(qs);
            if (sd != null)
            {
                // Enum.Parse is case-sensitive and throws if PacketId names no StreamPacketId
                // member; the exception leaves CreateStations before registration.
                fbds.PID = (StreamPacketId)System.Enum.Parse(typeof(StreamPacketId), sd.PacketId);
                fbds.FBlockEnabled = sd.Enabled;
                if (fbds.FBlockEnabled)
                {
                    manager.Fblocks.AddFunctionalBlock(FBRole.LaserData, fbds);
                }
            }
        }
        /// <summary>
        /// Left empty, so no "CPU1" station or shutter is created even if this hook is called.
        /// </summary>
        protected override void CreateCPU1(IProcessorDescr ipd)
        {
        }
        /// <summary>
        /// Registers twelve ADC10 channels, 1 through 12, all from one table; channel 3 is the only
        /// current.
        /// </summary>
        protected override void AddCygnalADCs(CBUSStation qs, IStationDescription isd)
        {
            CreateTSCyg(qs, isd);
            Hashtable tbl10 = isd.ADC10Parameters();
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 1, 0.000192));//voltage 2W
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 2, 0.000192));//charge voltage 1W
            Cygnal.AddI(new CygnalADC10("Laser", qs, tbl10, 3, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 4, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 5, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 6, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 7, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 8, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 9, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 10, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 11, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 12, 0.000192));
        }
    }
    public class Laser_6 : Laser_5
    {
        public Laser_6(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }
    }

}
