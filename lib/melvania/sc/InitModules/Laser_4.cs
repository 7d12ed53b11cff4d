/*
 * Laser_4 inherits Laser_2G's station sequence, thermo setup and three unconverted DAC parameters.
 * It changes only the laser block, to FBLaser_4, and the set of ADC10 channels it registers.
 */
using System.Collections;
using melvania.lib;
using Microsoft.Win32.SafeHandles;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.InitModules
{
    public class Laser_4 : Laser_2G
    {
        public Laser_4(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }
        protected override CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_4(qs);
        }
        /// <summary>
        /// Reads channels 2, 3, 6, 7, 10 and 12 from one ADC10 table. Channel 3 is registered as a
        /// current and the other five as voltages, all with the same 0.000192 argument.
        /// </summary>
        protected override void AddCygnalADCs(CBUSStation qs, IStationDescription isd)
        {
            CreateTSCyg(qs, isd);
            Hashtable tbl10 = isd.ADC10Parameters();
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 2, 0.000192));//lamp charge U
            Cygnal.AddI(new CygnalADC10("Laser", qs, tbl10, 3, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 6, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 7, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 10, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 12, 0.000192));
        }
    }
}
