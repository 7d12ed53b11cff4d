/*
 * Laser aggregate variant that keeps the laser on and controls visibility with the laser shutter,
 * plus a receiver shutter that is waited open before scanning. Power-on closes the shutter, sets
 * up frequency and switches the laser on. A scan restores frequency, relights the laser and opens
 * both shutters, while calibrate and idle close shutters. Safety mismatches are logged, and the
 * transitions still return true.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.ScanLib;

namespace melvania.sc.RalvivikBridge
{
	public class FBLaserAggregateShutter : FBLaserAggregate
	{
        public FBLaserAggregateShutter(ILaser _il, IShutter _ish, IShutter _ircsh, FBLaserSafetyNoDeflection _lsf): base(_il, _ish, _ircsh, _lsf)
        {
            InitOrder = 25;
        }
        public override string name()
        {
            return "FBLaserAggregateShutter";
        }
        /// <summary>
        /// Returns false only when there is no laser; the shutter and safety block are used
        /// unchecked.
        /// </summary>
        public override bool LaserOnPowerOn()
        {
            if( m_Laser == null)
            {
                return false;
            }
            ReportLaserState("PowerOn start");
            

            m_LaserShutter.CloseWait();
            if (!m_LaserSafety.OnAppStart())
            {
                HWEnv.WriteErrorLine("BX62 Mismatch  before laser switched on, disabling laser in Idle mode");
            }

            InitFrequency();

            m_Laser.On();
            if (!m_LaserSafety.CheckAfterLaserOn())
            {
                HWEnv.Log.WriteLine("BX62 Mismatch after laser switched on, disabling laser in Idle mode");
                ReportLaserState("Mismatch during PowerOn");
            }
            if (m_Laser.IsOn)
            {
                HWEnv.Log.WriteLine("Laser is On");
            }
            else
            {
                LogWin.Default.Log.WriteLine("Laser is Off");
            }
            ReportLaserState("PowerOn start after init");

            return true;
        }
        
		public override bool LaserScan()
		{
			ReportLaserState("LaserScan preparation start");

			StartSound();
			m_LaserSafety.ResetLaserSafety();

            Env.WriteLine("Preparing Laser for the Scan");

            // Restores the stored frequency rather than running full hardware initialization as at
            // power-on.
            RestoreFrequency();

			m_Laser.On();
            if (m_Laser.IsOn)
            {
                HWEnv.Log.WriteLine("Laser is On");
            }
            else
            {
                LogWin.Default.Log.WriteLine("Laser is Off");
            }
			// The result is ignored; only the after-visible check is logged.
			m_LaserSafety.OnBeforeLaserVisible();
			m_LaserShutter.OpenWait();
			CheckReceiverShutter();

			if (!m_LaserSafety.OnAfterLaserVisible())
				Env.WriteLine("OnAfterShutterOpen returned false");
			
			ReportLaserState("LaserScan preparation done");
			return true;
		}

        /// <summary>
        /// Requires a signal synthesizer that is a CBUSFunctionalBlock and a frequency driver,
        /// since neither is null-checked here.
        /// </summary>
        protected void RestoreFrequency()
        {
            m_LaserSafety.SetPowerParamsCall = new SetPowerParams(OperationModeManager.Instance.SetCBUSConfiguration);
            CBUSFunctionalBlock fb = manager.GetSignalSynthesizer() as CBUSFunctionalBlock;
            fb.Station.Activate(0, 0);
            manager.GetFrequencyDriver().RestoreFrequency();
        }

        public override void LaserScanCheck( )
        {
            ReportLaserState("LaserScanCheck start");

            StartSound();
            // The laser is not switched on here; only a closed shutter is reopened.
            if (m_LaserShutter.IsClosed)
                m_LaserShutter.OpenWait();
            CheckReceiverShutter();
            if (!m_LaserSafety.OnAfterLaserVisible())
                Env.WriteLine("OnAfterShutterOpen returned false");

            ReportLaserState("LaserScanCheck end");

        }

        /// <summary>
        /// Blocks until the receiver shutter finishes opening, using the TimeStamp returned by
        /// tsOpen. Nothing happens when it is absent or already open.
        /// </summary>
        private void CheckReceiverShutter()
		{
			if(m_ReceiverShutter != null)
			{
				bool opened = m_ReceiverShutter.IsOpen;
				if(!opened)
				{
					TimeStamp ts = m_ReceiverShutter.tsOpen();
					ts.Wait();
				}
			}
		}
		public override bool LaserCalibrate( )
		{
			ReportLaserState("LaserCalibrate start");

			// Closes both shutters but leaves the laser state unchanged.
			if (m_LaserShutter != null)
                m_LaserShutter.CloseWait();
			if (m_ReceiverShutter != null)
				m_ReceiverShutter.CloseWait();
			if (!m_LaserSafety.OnBeforeLaserVisible())
			{
				Env.WriteLine("BX62 Mismatch, exit application");
				ReportLaserState("LaserCalibrate error");
			}
			ReportLaserState("LaserCalibrate end");
			return true;
		}
		/// <summary>
		/// Cycles the laser off, closes the shutter, and relights only if Close reports success.
		/// Exceptions are logged, and the sound stops in every case.
		/// </summary>
		public override bool LaserReset()
		{
			try
			{
				m_Laser.Off();
				bool iOk = m_LaserShutter.Close();
				if (iOk)
					m_Laser.On();
			}
			catch (Exception e)
			{
				LogWin.TraceError(e);
			}
			finally
			{
				StopSound();
			}
			return true;
		}

		public override bool LaserIdle()
		{
			// Only the laser shutter is closed; the receiver shutter and the laser stay as they
			// are.
			m_LaserShutter.CloseWait();
			if (!m_LaserSafety.OnBeforeLaserVisible())
			{
				Env.WriteLine("BX62 Mismatch, exit application");
				ReportLaserState("LaserIdle error");
			}
			StopSound();
			return true;
		}
		public override bool LaserCheckInvisible()
		{
			if (m_LaserSafety != null)
			{
				// The after-close check runs only for a present, enabled safety block.
				if (m_LaserSafety.FBHardwarePresent && m_LaserSafety.FBlockEnabled)
				{
					if (!m_LaserSafety.OnAfterShutterClose())
					{
						Env.WriteLine("BX62 Mismatch, exit application");
						ReportLaserState("LaserIdle error");
					}
				}
			}
			return true;
		}
		public override bool CheckLaserSafetyFlags()
		{
			return m_LaserSafety.OnAfterScan();
		}
	}//Eof FBLaserAggregateShutter
}
