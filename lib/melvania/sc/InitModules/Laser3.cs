/*
 * Defines three more laser variants. Laser_2D keeps Laser_2C's block and adds QHat3_U on DAC
 * channel 5. Laser_2F uses its own block, with Q_P on channel 7 plus QHat2_U. Laser_3 inherits
 * Laser_2G's three parameters but swaps the block and reads one more ADC10 channel. No override
 * calls its base, so each parameter list stands complete on its own.
 */
using System.Collections;
using melvania.lib;
using Microsoft.Win32.SafeHandles;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.InitModules
{
	public class Laser_2D : Laser_2C
	{
        public Laser_2D(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
        {
		}
        protected override void AddCBUSParameters(CBUSFunctionalBlock lfb)
		{
            // Q_P follows QPAdr, so with Laser_2B's default of 3 the four parameters occupy DAC
            // channels 3, 2, 4 and 5.
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_P, lfb, QPAdr(), 16, 20));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.LaserPhotodiode_I, lfb, 2));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.QHat2_U, lfb, 4, 21, 25));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.QHat3_U, lfb, 5, 26, 30));
        }
	}
    public class Laser_2F : Laser_2C
    {
        public Laser_2F(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }
        protected override CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_2F(qs);
        }
        protected override void AddCBUSParameters(CBUSFunctionalBlock lfb)
        {
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_P, lfb, 7, 16, 20));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.QHat2_U, lfb, 4, 21, 25));
        }
    }
    public class Laser_3 : Laser_2G
    {
        public Laser_3(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
        {
        }
        protected override CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_3(qs);
        }
        /// <summary>
        /// Channels 2 and 3 repeat Laser_2B's setup. Channel 10 is an extra voltage input read
        /// through the same table with the same 0.000192 argument.
        /// </summary>
        protected override void AddCygnalADCs(CBUSStation qs, IStationDescription isd)
        {
            CreateTSCyg(qs, isd);
            Hashtable tbl10 = isd.ADC10Parameters();
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 2, 0.000192));//lamp charge U
            Cygnal.AddI(new CygnalADC10("Laser", qs, tbl10, 3, 0.000192));
            Cygnal.AddU(new CygnalADC10("Laser", qs, tbl10, 10, 0.000192));
        }
    }
}
