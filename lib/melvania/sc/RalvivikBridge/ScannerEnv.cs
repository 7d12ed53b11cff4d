/*
 * Keeps the scanner's process-wide state in static fields: module manager, operation modes, log,
 * CBUS map, device callback, and the parameter content with its default config name. Scan is a
 * facade whose properties read and write the same fields, so a value set through either class is
 * seen through the other. SetPrvContent installs parameter content only when its control sum and
 * repair sequence check out, and Config needs that content to be present. GetVersion caches the
 * assembly version on its first call.
 */
using System;
using System.IO;
using System.Reflection;

using melvania.sc.HWCore;
using melvania.sc.RalvivikBridge.SLSupport;
using melvania.sc.ScanLib;
using melvania.lib.HWEnv;
using norlania.lib.math.scan;
using norlania.lib.system;
using melvania.lib.RelPRV;
using melvania.lib.Gen;

namespace melvania.sc.RalvivikBridge
	{

	public static class Scan
		{
		public static ModuleManager Modules
		{
			get { return ScannerEnv.Modules; }
			set { ScannerEnv.Modules = value; }
		}

        public static OperationModeManager OpModes
        {
            get { return ScannerEnv.OpModes; }
            set { ScannerEnv.OpModes = value; }
        }

        public static TextWriter Log
        {
            get { return ScannerEnv.Log; }
            set { ScannerEnv.Log = value; }
        }

        public static CBUSMapper CBUSMap
        {
            get { return ScannerEnv.CBUSMap; }
            set { ScannerEnv.CBUSMap = value; }
        }
		}

	public static class ScannerEnv
		{
		private static ModuleManager _modules;
		private static CBUSMapper _cbusMap;
		private static OperationModeManager _opModes;
		private static TextWriter _log;
		private static DeviceStateChanged m_onDev;
        private static RelPrvContent _prvContent;
        private static GlobalScannerData _globalScannerData;

        public static ModuleManager Modules
        {
            get { return _modules; }
            set { _modules = value; }
        }

        public static OperationModeManager OpModes
        {
            get { return _opModes; }
            set { _opModes = value; }
        }

        public static GlobalScannerData ScannerPermanentData
        {
            get { return _globalScannerData; }
            set { _globalScannerData = value; }
        }

        public static TextWriter Log
		{
			get
			{
				return _log;
			}
			set
			{
				_log = value;
			}
		}



        public static string DefaultConfigName { get; set; }

        public static RelPrvContent PrvContent
        {
            get { return _prvContent; }
            set { _prvContent = value; }
        }

        /// <summary>
        /// True while parameter content is installed, from a successful SetPrvContent until
        /// ResetPrv clears it.
        /// </summary>
        public static bool ScannerParametersAvailable
        {
            get { return PrvContent != null; }
        }


        /// <summary>
        /// On a control-sum failure the earlier PrvContent stays as it was; on a sequence failure
        /// it is cleared to null. DefaultConfigName is updated only on success.
        /// </summary>
        public static bool SetPrvContent(byte[] bxml)
        {
            RelPrvContent prvContent = null;
            string ctx = RelPrvContent.ConditionallyUnpack(bxml);
            prvContent = new RelPrvContent(RelPrvContent.FromString(ctx).Content);
            if (!prvContent.CheckControlSum(ctx))
            {
                return false;
            }
            // Set before the check, because VerifyZendenixSequence reads PrvContent.
            PrvContent = prvContent;
            if (!VerifyZendenixSequence())
            {
                PrvContent = null;
                return false;
            }
            DefaultConfigName = PrvContent.DefaultConfigName;
            return true;
        }


        /// <summary>
        /// Without content the result is false, and in emulation mode it is true. Otherwise, with a
        /// hardware repair number of 3, content 3 passes, while content 2 logs an error and fails.
        /// A hardware number of 0 or below passes whatever the content says.
        /// </summary>
        public static bool VerifyZendenixSequence()
        {
            if (PrvContent != null)
            {
                if (HWDebugging.EmulationMode)
                {
                    return true;
                }
                int repairNumAD = BYUSB0.ScannerRepairNum;
                int repairNumP7 = PrvContent.ScannerIdentification().ScannerRepairSeq;
                if ((repairNumAD > 0) && (repairNumP7 != repairNumAD))
                {
                    string rep = String.Format("Zendenix ScannerRepairSeq {0} mismatch({1})", repairNumP7, repairNumAD);
                    HWEnv.WriteErrorLine(rep);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }



        public static void ResetPrv()
        {
            PrvContent = null;
        }

        public static CBUSMapper CBUSMap
        {
            get { return _cbusMap; }
            set { _cbusMap = value; }
        }


        public static DeviceStateChanged OnDev
        {
            get
            {
                return m_onDev;
            }
            set
            {
                m_onDev = value;
            }
        }

        /// <summary>
        /// Both accessors dereference PrvContent, so they throw a NullReferenceException before
        /// SetPrvContent succeeds or after ResetPrv; the setter also pushes the value to the
        /// OperationModeManager singleton.
        /// </summary>
        public static string Config
        {
            get
            {
                return PrvContent.Config;
            }

            set
            {
                PrvContent.Config = value;
                OperationModeManager.Instance.SetConfigurationX(value);
            }
        }


		private static string m_Version=null;
		/// <summary>
		/// Gets the version of the library that holds EnvironmentDescription.
		/// </summary>
		public static string GetVersion()
		{
			if( m_Version == null )
			{
				// Any failure in the lookup caches the fallback string, and later calls return it
				// without retrying.
				try{m_Version = Assembly.GetAssembly( typeof( melvania.lib.Gen.EnvironmentDescription ) ).GetName().Version.ToString();}
				catch{m_Version = "UnknownVersion";}
			}
			return m_Version;
		}

        public static bool FindIndexOnInit = false;


    }
}
