/*
 * Laser aggregate variant that switches the laser itself off for calibrate, idle and reset, and
 * back on for scans. Each safety check result is only written to the log, and every transition
 * that returns a value returns true regardless. Outside power-on, the laser, shutter and safety
 * block are used without null checks, so all three must be present.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.ScanLib;

namespace melvania.sc.RalvivikBridge
{
	public class FBLaserAggregateNoShutter : FBLaserAggregate
	{
        public FBLaserAggregateNoShutter(ILaser _il, IShutter _ish,IShutter _ircsh, FBLaserSafetyNoDeflection _lsf): base(_il, _ish, _ircsh, _lsf)
		{
            InitOrder = 25;
		}
		public override string name()
		{
			return "FBLaserAggregateNoShutter";
		}

        /// <summary>
        /// Order: laser off and shutter closed, safety start check, frequency setup, shutter open,
        /// then the after-on check. The laser is left off at the end.
        /// </summary>
        public override bool LaserOnPowerOn()
        {
            ReportLaserState("PowerOn start");

            if (m_Laser != null)
            {
                m_Laser.Off();
            }
            if (m_LaserShutter != null)
            {
                m_LaserShutter.CloseNoCheck();
            }
            if (m_LaserSafety != null)
            {
                m_LaserSafety.SetPowerParamsCall = new SetPowerParams(OperationModeManager.Instance.SetCBUSConfiguration);
                if (!m_LaserSafety.OnAppStart())
                {
                    LogWin.Default.LogEx.WriteLine("BX62 Mismatch  before laser switched on, exit application");
                }
            }
            InitFrequency();

            if (m_LaserShutter != null)
            {
                m_LaserShutter.Open();
            }
            if (m_LaserSafety != null)
            {
                if (!m_LaserSafety.CheckAfterLaserOn())
                {
                    HWEnv.WriteLine("BX62 Mismatch after laser switched on, exit application");
                }
            }
            ReportLaserState("PowerOn start - after initializing");

            return true;
        }

        /// <summary>
        /// Safety is checked before the laser is switched on, then reset; then the laser lights and
        /// the shutter opens, waiting for completion, before the visibility check.
        /// </summary>
        public override bool LaserScan()
        {
            StartSound();
            
            if (!m_LaserSafety.OnBeforeLaserVisible())
            {
                Env.WriteLine("BX62 Mismatch, exit application");
            }
            m_LaserSafety.ResetLaserSafety();
            m_Laser.On();
            m_LaserShutter.OpenWait();
            if (!m_LaserSafety.OnAfterLaserVisible())
                Env.WriteLine("OnAfterLaserVisible returned false");


            return true;
        }

        /// <summary>
        /// Same as LaserScan without the pre-visibility check.
        /// </summary>
        public override void LaserScanCheck( )
        {
            StartSound();
            m_LaserSafety.ResetLaserSafety();
            m_Laser.On();
            m_LaserShutter.OpenWait();
            if (!m_LaserSafety.OnAfterLaserVisible())
                Env.WriteLine("OnAfterLaserVisible returned false");
        }

        public override bool LaserCalibrate( )
        {
            StartSound();
            m_Laser.Off();
            if (!m_LaserSafety.OnBeforeLaserVisible())
            {
                Env.WriteLine("BX62 Mismatch, exit application");
            }
            return true;
        }
        /// <summary>
        /// Errors from switching the laser off are logged and swallowed, so the scan sound still
        /// stops.
        /// </summary>
        public override bool LaserReset()
        {
            try
            {
                m_Laser.Off();
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
            StopSound();
            return true;
        }
        public override bool LaserIdle()
        {
            m_Laser.Off();
            StopSound();
            if (!m_LaserSafety.OnBeforeLaserVisible())
            {
                Env.WriteLine("BX62 Mismatch, exit application");
            }
            return true;
        }
        /// <summary>
        /// Only consults the safety block; nothing is switched here.
        /// </summary>
        public override bool LaserCheckInvisible()
        {
            if (!m_LaserSafety.OnAfterShutterClose())
            {
                Env.WriteLine("BX62 Mismatch, exit application");
            }
            return true;
        }
        public override bool CheckLaserSafetyFlags()
        {
            return m_LaserSafety.OnAfterScan();
        }
    }//Eof FBLaserAggregateNoShutter
}
