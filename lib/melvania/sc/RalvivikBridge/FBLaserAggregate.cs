/*
 * Base for laser control blocks that bundle a laser, its shutter, an optional receiver shutter and
 * the laser safety block into one functional block. Subclasses supply the state transitions (power
 * on, scan, calibrate, idle, reset), and this base provides hardware startup, scan sounds,
 * frequency setup and a diagnostic state dump. InitializeHardware sets the CBUS configuration,
 * then runs the subclass power-on sequence, and only afterwards fetches the audio indicator. Any
 * sound call made before that point does nothing.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;

namespace melvania.sc.RalvivikBridge
{
	public abstract class FBLaserAggregate : AggregateFunctionalBlock, ILaserAggregate
	{
        protected ILaser m_Laser;
        protected IShutter m_LaserShutter;
        protected FBLaserSafetyNoDeflection m_LaserSafety;
        protected IShutter m_ReceiverShutter;
		
		protected FBAudioIndicator m_Audio;

        public abstract bool LaserOnPowerOn();
        public abstract bool LaserScan();
        public abstract bool LaserCalibrate();
        public abstract void LaserScanCheck( );
        public abstract bool LaserReset();
        public abstract bool LaserIdle();
        public abstract bool LaserCheckInvisible();
        public abstract bool CheckLaserSafetyFlags();


        /// <summary>
        /// Stores the parts as given, without checks.
        /// </summary>
        protected FBLaserAggregate(ILaser _il, IShutter _ish, IShutter _ircsh, FBLaserSafetyNoDeflection _lsf)
        {
            m_Laser = _il;
            m_LaserShutter = _ish;
            m_LaserSafety = _lsf;
            m_ReceiverShutter = _ircsh;
        }

        public override string name()
        {
            return "FBLaserAggregate";
        }

        public override string Id
        {
            get { return name(); }
        }
        public override bool CheckHardwarePresence()
        {
            return true;
        }
        public override void InitializeHardware()
        {
            // The CBUS configuration is applied before the power-on sequence, so the laser starts
            // under it.
            Scan.OpModes.SetCBUSConfiguration();
            LaserOnPowerOn();

            m_Audio = ModuleManager.Instance.GetAudioIndicator();
        }

		public virtual void StartSound()
		{
			if(m_Audio != null)
			{
				m_Audio.OnScanStart();
			}
		}

		public virtual void StopSound()
		{
			if(m_Audio != null)
			{
				m_Audio.OnScanEnd();
			}
		}
		/// <summary>
		/// Points the safety block's power-parameter callback at the operation mode manager, then
		/// activates the signal synthesizer station and initializes the frequency driver. Each step
		/// is skipped when its block is absent.
		/// </summary>
		protected void InitFrequency()
        {
            if (m_LaserSafety != null)
            {
                m_LaserSafety.SetPowerParamsCall = new SetPowerParams(OperationModeManager.Instance.SetCBUSConfiguration);
            }
            CBUSFunctionalBlock fblock = manager.GetSignalSynthesizer() as CBUSFunctionalBlock;
            fblock?.Station.Activate(0, 0);
            IFFreq freq = manager.GetFrequencyDriver();
            freq?.InitializeHardware();
        }

        public void ReportLaserState(string _msg)
        {
            // Starts true, so with no laser the method reports an access failure and returns
            // before printing laser flags; a true result from GetFlags is handled the same way.
            bool iSts = true;

            HWEnv.WriteLine("Reporting Laser at : {0} ", _msg);

            int sFlags = 0;
            int speed = 0;
            LaserFlags laserFlags = 0;
            double lI = 0;
            double lsI = 0;
            if (m_LaserSafety != null)
            {
                sFlags = m_LaserSafety.GetFlags();
                string sFlagStr = melvania.sc.ScanLib.FBLaserSafetyNoDeflection.FormatSafetyFlags(sFlags);
                speed = m_LaserSafety.GetSpeed();
                HWEnv.WriteLine("      {0}, Speed: {1}", sFlagStr, speed);

                lsI = Cygnal.GetVal("LSFTY", 8);
                lI = Cygnal.GetVal("LSFTY", 6);

            }
            if (m_Laser != null)
            {
                laserFlags = m_Laser.GetFlags(out iSts);
            }
            if (iSts)
            {
                HWEnv.WriteLine("{0} - Failure to access laser module", _msg);
                return;
            }

            HWEnv.WriteLine("      Laser Flags: {0}",laserFlags);
            double calI = Cygnal.GetVal("CPU0",3);
            HWEnv.WriteLine("      LSFTY Optical Power: {0} Shutter Current: {1} Laser Current: {2}",
                lsI, lI, calI);
        }


    }
}
