/*
 * Laser_0 builds the simplest laser module: one "S3DQ" station with an FBLaser_1 block and
 * converted DAC parameters on channels 0 and 1. It has no thermo sensors, ADCs or second CPU.
 * Laser_1 adds nothing, so both build identical models.
 */
using melvania.lib;
using Microsoft.Win32.SafeHandles;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.InitModules
{
    public class Laser_0 : CBUSModuleBuilder
    {
        public Laser_0(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            IStationDescription LaserDescr = ProcessorDescr.GetStation("S3DQ");
            CBUSStation Laser = AddCBUS_Station(LaserDescr);
            CBUSFunctionalBlock lfb = new FBLaser_1(Laser);
            manager.Fblocks.AddFunctionalBlock(FBRole.Laser, lfb);
            AddCBUSHParameter(new CbusPrmDAC(CBUSParams.Q_P, lfb, 0));
            AddCBUSHParameter(new CbusPrmDAC(CBUSParams.LaserPhotodiode_I, lfb, 1));
        }
    }
    public class Laser_1 : Laser_0
    {
        public Laser_1(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
        {
        }
    }
}
