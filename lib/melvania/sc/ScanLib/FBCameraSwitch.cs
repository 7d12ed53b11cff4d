/*
 * Drives a camera through a switch module by turning its numbered ports on and off. The shared
 * base creates the module, runs its Init at most once per instance, and reports presence from the
 * module's Ready flag; each subclass supplies an Id and a CShot. The Olympus variant fires a shot
 * by raising a pre-shutter port, then the shutter port, holding, and releasing both, and it
 * switches a storage port with an optional hold time. The MVision variant exposes public port
 * setters keyed by the CameraSetPorts enumeration.
 */
using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
    public abstract class FBCameraSwitchBase : FunctionalBlock
    {
        [JetBrains.Annotations.NotNull]
        protected melvania.lib.Interfaces.ICameraSwitch m_CameraSwitchModule;
        
        /// <summary>
        /// Set after the first InitializeHardware call whether Init succeeded or not, so a module
        /// that failed is not initialized again and later presence checks only read Ready.
        /// </summary>
        protected bool m_InitializeAttempted = false;

        protected FBCameraSwitchBase()
        {
            m_CameraSwitchModule = new norlania.hwlib.modulebb.BT22Module();
        }

		public override void InitializeHardware() {
			if (!m_InitializeAttempted)
				m_CameraSwitchModule.Init();

			m_InitializeAttempted = true;
		}

		public override string name() {
			return Id;
		}

		/**
         * Checks that hardware is present.
         * Check is performed only once
         * @return true if hardware is present and can be used
         */
        public override bool CheckHardwarePresence()
        {
            // Once initialization has been tried, presence is the module's current Ready flag;
            // otherwise initialization runs first and Ready is read after it.
            if (m_InitializeAttempted)
                return m_CameraSwitchModule.Ready;
            InitializeHardware();
            return m_CameraSwitchModule.Ready;
        }
        public abstract void CShot(bool _wake);
    }

    public class FbOlympusHwSwitch : FBCameraSwitchBase
    {
        /// <summary>
        /// Each value is cast to byte and passed to SetPortState as the port number.
        /// </summary>
        enum OlympusPorts : int
        {
            StoragePORT = 0,
            PreShutterPORT = 4,
            ShutterPORT = 5,
        };

		public override string Id {
            get {
                return "OlympusHWSwitchBT22";
            }
        }

		public override string name() {
			return Id;
		}

		private void SetPortStateOn(OlympusPorts _port) {
			m_CameraSwitchModule.SetPortState((byte) _port, 1);
		}

		private void SetPortStateOff(OlympusPorts _port) {
			m_CameraSwitchModule.SetPortState((byte) _port, 0);
		}


        /// <summary>
        /// time1 is the hold in milliseconds after switching on; SwitchOn skips the sleep for 1 or
        /// less. When the module is not Ready nothing happens, not even the log line.
        /// </summary>
        public void OlympusStorageOn(int time1) {
            if (!CheckConnection()) 
                return;
            
            SwitchOn(time1, OlympusPorts.StoragePORT);
			HWEnv.WriteLine("Switching Olympus Storage On");
        }

        /// <summary>
        /// The off path always sleeps for time1 milliseconds, unlike the on path, which skips
        /// sleeps of 1 or less.
        /// </summary>
        public void OlympusStorageOff(int time1) {
            if (!CheckConnection()) 
                return;
            
            SwitchOff(time1, OlympusPorts.StoragePORT);
			HWEnv.WriteLine("Switching Olympus Storage Off");
        }

		private bool CheckConnection() {
			if (!m_CameraSwitchModule.Ready) 
				return false;
			
			return true;
		}

		private void SwitchOn(int time, OlympusPorts ch) {
			SetPortStateOn(ch);
			if (time > 1) 
				System.Threading.Thread.Sleep(time);
		}

		private void SwitchOff(int time, OlympusPorts ch) {
			SetPortStateOff(ch);
			System.Threading.Thread.Sleep(time);
		}

        public override void CShot(bool _wake) {
            // When the module is not Ready the attempt is logged and no port is touched.
            if (!m_CameraSwitchModule.Ready) {
                LogWin.Default.LogEx
                    .WriteLine("Attempt to take a shot while Ccamera is not ready");
                return;
            }

			// Pre-shutter goes on, the shutter follows 150 ms later and is held 350 ms, then
			// pre-shutter and shutter are released in that order; the whole sequence blocks the
			// caller for about 500 ms.
			SetPortStateOn(OlympusPorts.PreShutterPORT);
			System.Threading.Thread.Sleep(150);
			SetPortStateOn(OlympusPorts.ShutterPORT);
			System.Threading.Thread.Sleep(350);
			SetPortStateOff(OlympusPorts.PreShutterPORT);
			SetPortStateOff(OlympusPorts.ShutterPORT);

			// With _wake set the caller is blocked one more second after the release.
			if (_wake)
				System.Threading.Thread.Sleep(1000);
           
        }

    }

    public class FbmVisionHwSwitch : FBCameraSwitchBase
    {
		public override string Id {
			get {
				return "MVisionHWSwitch";
			}
		}

		/// <summary>
		/// Port numbers come from the CameraSetPorts value cast to byte; 1 means on and 0 means
		/// off.
		/// </summary>
		public void SetPortStateOn(melvania.lib.Interfaces.CameraSetPorts _port) {
			m_CameraSwitchModule.SetPortState((byte) _port, 1);
		}

		public void SetPortStateOff(melvania.lib.Interfaces.CameraSetPorts _port) {
			m_CameraSwitchModule.SetPortState((byte) _port, 0);
		}

		private void SwitchOn(int time, melvania.lib.Interfaces.CameraSetPorts ch) {
			SetPortStateOn(ch);
			if (time > 1)
				System.Threading.Thread.Sleep(time);
		}

		private void SwitchOff(int time, melvania.lib.Interfaces.CameraSetPorts ch) {
			SetPortStateOff(ch);
			time = -time;
			if (time > 1)
				System.Threading.Thread.Sleep(time);
		}

		public override void CShot(bool _wake) {
			if (!m_CameraSwitchModule.Ready) {
				LogWin.Default.LogEx
					.WriteLine("Attempt to take a shot while Ccamera is not ready");
			}
		}
	}
}
