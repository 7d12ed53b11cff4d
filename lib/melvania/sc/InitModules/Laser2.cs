/*
 * Extends Laser_2B with variants that differ only in the laser block they create and in which
 * unconverted DAC parameters they register. Station, thermo and ADC10 setup are inherited from
 * Laser_2B unchanged. Laser_2C adds QHat2_U on channel 4. Laser_2E swaps the block and keeps just
 * Q_P on a fixed channel. Laser_2G builds on Laser_2E and adds QHat2_U and QHat3_U.
 */
using melvania.lib;
using Microsoft.Win32.SafeHandles;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.InitModules
{
	public class Laser_2C : Laser_2B
	{
		public Laser_2C (CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
		{
		}
        protected override void AddCBUSParameters(CBUSFunctionalBlock lfb)
		{
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_P, lfb, QPAdr(), 16, 20));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.LaserPhotodiode_I, lfb, 2));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.QHat2_U, lfb, 4, 21, 25));
		}
	}
    public class Laser_2E : Laser_2C
    {
        public Laser_2E(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr)
        {
        }
        protected override CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_2E(qs);
        }
        /// <summary>
        /// This list replaces Laser_2C's rather than extending it, so no LaserPhotodiode_I or
        /// QHat2_U parameter exists, and Q_P sits on channel 7 whatever QPAdr returns.
        /// </summary>
        protected override void AddCBUSParameters(CBUSFunctionalBlock lfb)
        {
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_P, lfb, 7, 16, 20));
        }
    }
    public class Laser_2G : Laser_2E
    {
        public Laser_2G(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }
        protected override CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_2G(qs);
        }
        protected override void AddCBUSParameters(CBUSFunctionalBlock lfb)
        {
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_P, lfb, 7, 16, 20));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.QHat2_U, lfb, 4, 21, 25));
            AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.QHat3_U, lfb, 5, 26, 30));
        }
    }
}
