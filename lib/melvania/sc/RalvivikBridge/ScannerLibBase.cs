using System;
using System.Collections;
using System.IO;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.RelPRV;
using melvania.sc.HWCore;
using melvania.sc.InitModules;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using melvania.lib.Interfaces;
using melvania.lib.Streaming;

namespace melvania.sc.RalvivikBridge
{
	public class ScannerLibBase
	{
        /// <summary>
        /// Shared by all instances: the library is activated once per process until Reset or
        /// ScannerOff clears this flag.
        /// </summary>
        private static bool Inited = false;
        public static ErrorHandler	InitErrorHandler;

        public ScannerLibBase()
        {
            InitScannerLib();
        }

		public static void InitScannerLib()
		{
            // Initialize notifier

            ScannerNotifier.InitNotifier();

            // Reset runs whenever the library is not activated, tearing down any existing modules
            // first.
            if (!Inited)
            {
                Reset();
            }
            Env.ErrMessage = new ErrMessageCallBack(ErrMessage);
		}
		/// <summary>
		/// Destroys ScannerLib
		/// Destroys ScannerLib. Resets Scanner to intial state.
		/// </summary>
		public static void Reset( )
		{
			if(  ScannerEnv.Modules != null)  //  moved to scanner off
			{
				ScannerEnv.Modules.Destroy();
                ScannerNotifier.Dispose();
                ScannerEnv.Modules =  null;
                ScannerEnv.CBUSMap = null;
                // A manager without modules replaces the old one so ScannerEnv.OpModes is not left
                // null.
                ScannerEnv.OpModes = new OperationModeManager(); // this guy is useless here anyway until we attach to the scanner for real
            }
            Inited = false;
			Memory.Cleanup();
			GC.Collect();		// Try to make scanner null referenced
		}
		/// <summary>
		/// Destroys ScannerLib data
		/// </summary>
		/// <remarks>This call only destroys ScannerLib configuration data and ScannerLib object. It
		/// does not send any meaningful commands to the Scanner:It does not close Shutters. After it has
		/// been called, ScannLib destructor must be allowed to call DeviceClose().<para>This call should not
		/// be blamed for Reset() misuse because there is no simple way to destroy ScannerLib without calling
		/// Reset</para></remarks>
		public static void ScannerOff( )
		{
			Inited = false;
		}
		/// <summary>
		/// Activates ScannerLib
		/// </summary>
		/// <returns>True on success</returns>
		/// <remarks>Checks for presence of scanner if no connection has been previously established, assures
		/// that the scanner will accept commands and disables watchdog protection timer.The call has no effect
		/// if the scanner has been activated already.</remarks>
		public static bool Init( )
		{
			// In emulation mode initialization repeats on every call, even after success.
			if( Inited && (!HWDebugging.EmulationMode))
				return true;
			if(ScannerEnv.Modules == null)
				return false;
			if(!WakeUpModules())
				return false;
			Inited = true;
			Env.WriteLine("Scanner initialized");
            return Inited;
		}

		public static bool WakeUpModules()
		{
            string id = "No Scanner";
            if (ScannerEnv.Modules == null)
				return false;

			// Outside emulation, modules are woken only after the notifier reports the scanner
			// ready.
			if(!ScannerNotifier.ScannerReady &&  (!HWDebugging.EmulationMode))
				return false;

			if (HWDebugging.EmulationMode)
				id = HWDebugging.EmulationScannerID.ToString();
			else
				id = ScannerEnv.Modules.GetCommunicationModule().ScannerId;

            Env.WriteLine("Scanner {0} is on", id);
			bool iOk = ScannerEnv.Modules.InitializeHardware();
            // Tilt is switched on even when hardware initialization failed; the failure is
            // recorded on the modules instead.
            ScannerEnv.OpModes.TiltOn(true);
			if(!iOk)
			{
				ScannerEnv.Modules.InitializationFailed = true;
			}
			return iOk;
		}

		/// <summary>
		/// Notifies ScannerLib that a device arrived
		/// </summary>
		/// <returns>False if exception occur.</returns>	
		/// <remarks>
		/// Used with deferred attachment to the scanner. This notifies the library that the scanner has arrived, allowing library to activate access. The current version of the library sends this notification immediately after the middle-ware calls DeviceInit(). 
		/// </remarks>
		public static bool DeviceInit()
		{
            Env.WriteLine("ScannerLib.DeviceInit");
            if(ScannerEnv.Modules == null)
				return false;
			try
			{
				bool ok = ScannerNotifier.ScannerReady;
                // The device-change handler is invoked directly with the current ready state.
                ScannerEnv.OnDev.Invoke(null, ok);
                return ok;
			}
			catch(Exception e)
			{
				Env.WriteLine("Device init error: "+e.Message);
				Env.WriteLine(e.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Disables communication with the device and destroys scanner specific data structures.
		/// </summary>
		/// <remarks>
		/// Calls Reset(), which destroys all scanner specific objects, stops the device notifier
		/// and resets the environment output.
		///</remarks>
		public static void DeviceClose()
		{
			// Reset runs before the notifier is stopped, so module teardown happens while
			// notifications may still arrive.
			Reset();        

            if (ScannerNotifier.m_Notifier != null)
            {
                ScannerNotifier.m_Notifier.Stop();
                HWEnv.WriteLine("Removing notifier");
                ScannerNotifier.m_Notifier.OnDeviceChanged -= ScannerEnv.OnDev;
            }
            ScannerNotifier.m_Notifier = null;
            ResetEnv();
		}

		public static void ResetEnv()
		{
			Env.SetStream(TextWriter.Null);
			Env.ErrMessage = null;
		}

        /// <summary>
        /// Returns Scanner ID
        /// </summary>
		public static string ScannerId
		{
			get
			{
				if(ScannerEnv.Modules == null)
					return null;
                return ScannerEnv.Modules.GetCommunicationModule().ScannerId;
            }
		}

        public static void ErrMessage(string m)
		{
			Env.WriteLine(m);
			if(errList != null)
				errList.Add(m);
        }

		private static ArrayList errList = new ArrayList();

        public virtual bool InitParameters(ModuleManagerBuilder mb)
        {
            bool iOk = true;
            if (ScannerEnv.PrvContent != null)
            {
                // Modules are built only in emulation or with a connected USB device; otherwise
                // true is returned without any setup.
                if ( HWDebugging.EmulationMode || ( USBDevice.Instance.USB != null && USBDevice.Instance.USB.Connected ))
                {
                    try
                    {
                        ScannerEnv.CBUSMap = new CBUSMapper(mb.Manager);
                        // Emulation is switched off during instantiation and restored afterwards,
                        // so modules are created as for real hardware.
                        if (USBDevice.EmulationMode)
                        {
                            USBDevice.EmulationMode = false;
                            ScannerEnv.Modules = mb.InstantiateModules(ScannerEnv.CBUSMap);
                            USBDevice.EmulationMode = true;
                        }
                        else
                        {
                            ScannerEnv.Modules = mb.InstantiateModules(ScannerEnv.CBUSMap);
                        }


                        // Order matters: data streams and feedback power-down need the
                        // instantiated modules, and saved settings need the new operation mode
                        // manager before it is initialized.
                        InitCBUSDataStreams();

                        PowerDownOnStart();
                        ScannerEnv.OpModes = CreateOpModeManager(ScannerEnv.Modules);
                        RestoreHWSettings();
                        ScannerEnv.OpModes.Initialize();
                        Memory.Init();
                        iOk = true;
                    }
                    catch (Exception e)
                    {
                        Env.WriteLine("Module manager init failed:\n" + e.Message);
                        Env.WriteLine(e.StackTrace);
                        iOk = false;
                    }
                }
                return iOk;
            }


            return true;
        }
        public virtual OperationModeManager CreateOpModeManager(ModuleManager _mm)
        {
            return new OperationModeManager(_mm);
        }

        protected static void InitCBUSDataStreams()
        {
            // This is a hack until it is applied on the Scanner
            FBCommunicationModule cm = Scan.Modules.GetCommunicationModule();
            // Only a digital board of type BY7XModuleBase gets stream registration; otherwise
            // nothing is done.
            if ((cm == null) || (cm.m_digital as BY7XModuleBase == null))
                return;
            BY7XModuleBase digitalBoard = cm.m_digital as BY7XModuleBase;
            foreach (FunctionalBlock fb in Scan.Modules.Fblocks.AllBlocks)
            {
                FBCBUSDataStream cbusDS;
                if (fb is FBCBUSDataStream)
                {
                    cbusDS = fb as FBCBUSDataStream;
                    if (cbusDS.FBlockEnabled)
                        digitalBoard.DataStream_A.Add(cbusDS.Station.StationAddress);
                }
            }
        }

        public static void RestoreHWSettings()
        {
            System.Collections.Hashtable cbp = ModuleManager.Instance.GetCBUSParameters();
            IPrvConfiguration cfg = ScannerEnv.PrvContent.GetConfiguration(ScannerEnv.PrvContent.Config);
            if (cfg == null)
                return;
            foreach (CBUSHParameter par in cbp.Values)
            {
                CBUSParams prm = par.ID;
                // Q_M is skipped and only logged, never written.
                if (prm.ToString().Equals("Q_M"))
                {
                    HWEnv.WriteLine("*** Q_M referenced");
                    continue;
                }
                try
                {
                    // Values are taken from pass 0 of the current configuration; a failing
                    // parameter is logged and the rest continue.
                    int val = cfg.GetCbusValue(0, prm.ToString());
                    par.SoftSet(val);
                    cfg.GetCbusParams(0, prm.ToString());
                }
                catch (Exception e)
                {
                    Env.WriteLine("CbusValue Error" + e.Message);
                    continue;
                }				
            }
        }

        /// <summary>
        /// Put the feedback into Idle mode
        /// </summary>
        protected static void PowerDownOnStart()
        {
            try
            {
                IPowerActivator pw;
                pw = ScannerEnv.Modules.Fblocks[FBRole.FBTmlActivator] as IPowerActivator;
                if (pw == null)
                    return;
                pw.PowerDownOnStart();
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }
    }//EOF  ScanninerLibBase
}
