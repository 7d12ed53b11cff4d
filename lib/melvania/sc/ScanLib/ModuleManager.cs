/*
 * Central registry of the scanner's hardware: it holds the CBUS stations by name, the module list,
 * the temperature sensors manager and a FunctionalBlocksManager that maps roles to functional
 * blocks. Each constructor stores the newest instance in the static Instance, which Destroy
 * clears. Most accessors look up a role and cast it; direct casts throw on a block of the wrong
 * type, while the as-casts return null. Hardware initialization, scan start, scan end and scan
 * preparation are forwarded to the functional blocks.
 */
using System;
using System.Collections;

namespace melvania.sc.ScanLib
{
	using melvania.lib.HWEnv;
	using melvania.lib.RelPRV;
	using System.ComponentModel.Design;
using norlania.lib.math.scan;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.sc.HWCore;

public class ModuleManager : IModuleManager
	{
		protected IOperationModeManager m_OperationModemanager;

		public IOperationModeManager OpModeManager
		{
			set { m_OperationModemanager = value; }
			get { return m_OperationModemanager; }
		}

		private static ModuleManager m_Instance = null;

		public FunctionalBlocksManager	Fblocks;
		public ArrayList modules;
		public Hashtable CBUS_Stations;
		public TemperatureSensorsManager m_TSManager;
        public ICommunicationModule m_digital;
		public bool IsHardwarePresent;

		public static IErrorHandlingInteface ErrHandler;
	
		public bool InitializationFailed;

        public static ModuleManager Instance
		{
			get {
				return m_Instance;
			}
		}

		/// <summary>
		/// Merges every station's parameter table into a new Hashtable; stations without parameters
		/// are skipped, and a name present on two stations makes Add throw ArgumentException.
		/// </summary>
		public Hashtable GetCBUSParameters()
		{
			Hashtable H = new Hashtable();
			foreach( CBUSStation qs in CBUS_Stations.Values)
			{
				if( qs.HParameters == null)
					continue;

				foreach( DictionaryEntry de in  qs.HParameters)
					H.Add( de.Key, de.Value);
			}
			return H;
		}

		/// <summary>
		/// An unrecognized role string is logged and mapped to FBRole.NullRole, so the lookup still
		/// runs instead of throwing.
		/// </summary>
		public FunctionalBlock Role( string ss)
		{
			FBRole r;
			try
			{
				r = FunctionalBlock.RoleFromString( ss);
			}
			catch( Exception ex)
			{
				LogWin.TraceError(ex);
				r = FBRole.NullRole;
			}

			return Fblocks[ r];
		}

		public HiVoltageBase GetHiVoltage()
		{
			return (HiVoltageBase)Fblocks[ FBRole.HV];
		}

		public HiVoltageCorrector GetHVCorrector()
		{
			object HVC = Fblocks[ FBRole.HV_Correction];
			// Returns null both when no corrector is registered and when the block has another
			// type.
			if( HVC != null && HVC is HiVoltageCorrector)
				return (HiVoltageCorrector)HVC ;
			
			return null;
		}

		public IShutter GetLaserShutter()
		{
			return (IShutter)Fblocks[ FBRole.LaserShutter];		}

		public ILaser GetLaser()
		{
			return (ILaser)Fblocks[ FBRole.Laser];
		}

		public IShutter GetReceiverShutter()
		{
			return (IShutter)Fblocks[ FBRole.ReceiverShutter];		}

		public IFSynth GetSignalSynthesizer()
		{
			return (IFSynth)Fblocks[ FBRole.Signal];
		}

		public IFSynth GetHeterodyneSynthesizer()
		{
			return (IFSynth)Fblocks[ FBRole.Heterodyne];
		}

		public IFFreq GetFrequencyDriver()
		{
			return (IFFreq)Fblocks[ FBRole.Freq];
		}

		public FBCBUSDataStream GetTilt()
		{
			return (FBCBUSDataStream)Fblocks[ FBRole.Inclinometer];
		}		

		public FBIFGain GetSignalIFGainControl()
		{
			return (FBIFGain)Fblocks[ FBRole.IFGainSignal];
		}

		public IADC GetADC()
		{
			return (IADC)Fblocks[ FBRole.ADC];
		}
		public FBCommunicationModule GetCommunicationModule()
		{
            FBCommunicationModule cm = (FBCommunicationModule)Fblocks[FBRole.Communication];
            // Reading m_digital dereferences cm, so a null lookup result throws
            // NullReferenceException here.
            ICommunicationModule tt = cm.m_digital;
			return cm;		}

		public double GetMainFrequency()
		{
			return  ((FBMainGenerator)Fblocks[ FBRole.MainGenerator]).MainFrequency; 
		}

		public ITemperature GetReceiverTemperatureSensor()
		{
			ITemperature tr =  (ITemperature)Fblocks[ FBRole.ReceiverTemperatureSensor]; 
			return tr;
		}

		public FBLaserSafetyNoDeflection GetLaserSafety()
		{
			return Fblocks[ FBRole.LaserSafety]  as FBLaserSafetyNoDeflection;
		}

		public FBPower GetPower()
		{
			return Fblocks[ FBRole.Power] as FBPower;
		}


		public FBAudioIndicator GetAudioIndicator()
		{
			return Fblocks[FBRole.AudioIndicator] as FBAudioIndicator;
		}

		public FBModulation GetModulation()
		{
			return Fblocks[ FBRole.ModulationControl] as FBModulation;
		}


		public IFan GetMotorFan()
		{			
			return Fblocks[ FBRole.MotorFan] as IFan;
		}

		public IFan GetOpticalFan()
		{
			return Fblocks[ FBRole.OpticalFan] as IFan;
		}

		public  ICameraHelper GetCameraHelper()
		{
			return Fblocks[FBRole.FBCameraHelper] as ICameraHelper;
		}

		/// <summary>
		/// Collects whichever of the motor and optical fans exist, in that order; with neither, an
		/// empty array is returned.
		/// </summary>
		public IFan[] GetFans()
		{
			ArrayList l = new ArrayList();
			IFan f0 = GetMotorFan();
			if( f0 != null)
				l.Add( f0);

			f0 = GetOpticalFan();
			if( f0 != null)
				l.Add( f0);

			IFan[] ff = new IFan[ l.Count];
			if( ff.Length > 0)
				l.CopyTo( ff);

			return ff;
		}


		/// <summary>
		/// Runs the parameterless constructor first, which already sets Instance and creates the
		/// collections, then stores the communication module.
		/// </summary>
		public ModuleManager( ICommunicationModule mm) : this()
		{
			m_Instance = this;
			m_digital = mm;
		}


		public ModuleManager ()
		{
			m_Instance = this;
			modules = new ArrayList();
			CBUS_Stations = new Hashtable();
			Fblocks = new FunctionalBlocksManager();
			m_TSManager = new TemperatureSensorsManager( );
		}
		
		public bool InitializeHardware()
		{
			// Registers the temperature sensors block wrapping m_TSManager just before
			// initializing the blocks, so it is included in that pass.
			Fblocks.AddFunctionalBlock( FBRole.FBTSensorsManager, new FBTSensorsManager( m_TSManager));
			bool b = Fblocks.InitializeHardware();
			return b;
		}

		public void OnScanStart()
		{
			Fblocks.OnScanStart();
		}
		
		public void OnScanEnd()
		{
			Fblocks.OnScanEnd();
		}

		public TimeStamp PrepareForScan()
		{
			return Fblocks.PrepareForScan();
		}

		public void Add( ModuleBase mm)
		{
			modules.Add( mm);
		}

		public bool CheckHardwarePresence()
		{
			bool b = true;
			// Every station is checked even after one fails; the result is true only if all report
			// presence, and true when there are no stations.
			foreach( CBUSStation qs in CBUS_Stations.Values)
			{
				bool b1 = qs.CheckHardwarePresence();
				b = b1 ? b : false;
			}
			return b;
		}

		public void AddCBUS_Station( CBUSStation cb)
		{
			// Stations are keyed by StationName, so adding the same name twice throws
			// ArgumentException.
			CBUS_Stations.Add( cb.StationName, cb);
		}

		public virtual FunctionalBlock CreateFBLaserSafety( CBUSStation qs)
		{
			FunctionalBlock lss = new FBLaserSafetyNoDeflection( qs);
			return lss;
		}

		public virtual ILaserAggregate GetlaserAggregate()
		{
			return null;
		}
        /// <summary>
        /// Copies the crystal frequency and scanner id from the RelPrv content into a new
        /// GlobalScannerData; SetScannerParams returns the same result unless overridden.
        /// </summary>
        public static GlobalScannerData GetGlobalScannerParameters(RelPrvContent _prv)
        {
            GlobalScannerData sp = new GlobalScannerData();
            sp.FCrystal = _prv.GetFCrystal();
            sp.ScannerId = _prv.ScannerIdentification().ScannerId;
            return sp;
        }

		public virtual GlobalScannerData SetScannerParams( RelPrvContent _prv)
		{
			return GetGlobalScannerParameters( _prv);
		}

		public void Destroy()
		{
			// Only the module list, Instance and the static error handler are cleared; stations
			// and functional blocks stay referenced.
			modules = null;
            m_Instance = null;
			ErrHandler = null;
		}
        /// <summary>
        /// Same lookup as DeflectionSystemEx, but null when the block is not an IDeflectionScan.
        /// </summary>
        public IDeflectionScan DeflectionSystem()
        {
            return Fblocks[FBRole.DeflectionSystem] as IDeflectionScan;
        }
		public FunctionalBlock DeflectionSystemEx()
		{
			return Fblocks[ FBRole.DeflectionSystem];
		}

		public IMirrorAxis GetMirrorAxis()
		{
			return (IMirrorAxis)Fblocks[ FBRole.MirrorAxis];
		}
		
		public IAzimuthAxis GetPanAxis()
		{
			IAzimuthAxis panAxis = Fblocks[ FBRole.PanAxis] as IAzimuthAxis;
			return panAxis;
		}
	}
}
