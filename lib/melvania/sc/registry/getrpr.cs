/*
 * Provides static entry points for scanner registration: reading a scanner id or unpacked
 * parameter XML from a file, finding a registered scanner's parameter file path, and registering
 * scanners from a configuration file. The lookup and registration each build a
 * DeviceRegistryManager with a local environment description. That manager loads or seeds the
 * registry and sets the shared EnvDescription, which the later folder paths come from.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Diagnostics;

using System.Xml.Serialization;
using melvania.lib.Gen;


using System.ServiceModel;

namespace melvania.sc.registry
{
	public class getrpr
	{
		public static string GetScannerIdFromFile (string sFileName)
		{
			melvania.lib.RelPRV.ZendenixFromC3dHelper rcsh = new melvania.lib.RelPRV.ZendenixFromC3dHelper();

			bool bRes = rcsh.Process(sFileName);

			if (bRes == false)
			{
				return null;
			}

			return rcsh.ScannerId;
		}


		public static string GetScannerZendenixFromFile (string sFileName)
		{
			melvania.lib.RelPRV.ZendenixFromC3dHelper rcsh = new melvania.lib.RelPRV.ZendenixFromC3dHelper();

			bool bRes = rcsh.Process(sFileName);

			if (bRes == false || rcsh.PrvFile == null)
			{
				return null;
			}

			string sPrv = melvania.lib.Gen.Crunch.ConditionallyUnpack(rcsh.PrvFile, "<?xml");

			return sPrv;
		}
		
		public static string GetScannerParamsFile(string strScannerId, TextWriter wr)
		{
			EnvironmentDescriptionLocal env = new EnvironmentDescriptionLocal() ;
			
			DeviceRegistryManager reg = new DeviceRegistryManager(wr, env);

			// An unknown id makes the indexer yield null, and null is returned; for a found entry,
			// its file name is joined to the registry folder.
			ScannerRegEntry scanner = reg.Scanners[ strScannerId ];

			if (scanner != null)
			{
				string strFolderPath = env.RegistryFolderPath;
				return Path.Combine(strFolderPath, scanner.ScannerBaseConfigFile);
			}

			return null;
		}

		public static string SetScannerParamsFiles(string strScanerConfigFile, TextWriter wr, bool bChkErr)
		{
			DeviceConfig cfg = new DeviceConfig();

			if (cfg.LoadRegistry(strScanerConfigFile, bChkErr, wr) == false)
			{
				throw new Exception("Failed to load registry file: " + strScanerConfigFile + ", " + cfg.ErrorMessage);
			}

			DeviceRegistryManager reg = new DeviceRegistryManager(wr, new EnvironmentDescriptionLocal());

			// The scanners are added before the emptiness check below, but they reach the registry
			// file only through Save at the end, so a throw in between keeps them off disk.
			reg.Add(cfg, DeviceRegistryManager.cbScanner, wr);

			//	are there any scanners??
			//
			if ( cfg.Devices.Scanners == null || cfg.Devices.Scanners.Length == 0 )
			{
				throw new Exception("No scanners in registry file: " + strScanerConfigFile);
			}

			//	grab all the scanner parameter files
			//
			if (cfg.MoveFiles(DeviceRegistryManager.EnvDescription.RegistryFolderPath, wr, false) == false)
			{
				throw new Exception(String.Format("Cannot get some registry file(s) for scanner: {0},\nRegistration failed", cfg.Devices.Scanners[0].id));
			}
			reg.Save();

			return DeviceRegistryManager.EnvDescription.RegistryFolderPath;
		}
	}


	internal class EnvironmentDescriptionLocal : melvania.lib.Gen.EnvironmentDescription
	{
		internal EnvironmentDescriptionLocal()
		{
			m_CompanyName = "Torsara";
			Embedded = false;
			Caption = "RalvivikExpress";
		}

		public override string AppName
		{
			get
			{
				// Names the app after the entry executable, so C:\bin\App.exe gives App.
				string sExecutingAssembly = System.Reflection.Assembly.GetEntryAssembly().Location;

				return Path.GetFileNameWithoutExtension(sExecutingAssembly);
			}
		}
	}
}
