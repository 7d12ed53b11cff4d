using System;
using System.IO;
using System.Windows;

using norlania.lib.system;
using norlania.lib.math.geom;
using melvania.sc.registry;
using melvania.processing.mflib.helper;
using melvania.lib.Gen;

namespace melvania.c3d2ptx
{
	/// <summary>
	/// Static helpers that read scanner ids and zendenix data from scan files and look up or register
	/// scanner parameter files in the device registry.
	/// </summary>
	public class getrpr
	{
		// Returns ScannerId from file and empty string if error occurs
		public static string GetScannerIdFromFile( string sFileName )
		{
			string strId = MFHelper.GetScannerIdFromFile(sFileName);
			return strId;
		}

		// returns zendenix bufer from file and null if error occurs
		public static string GetScannerZendenixFromFile( string sFileName )
		{
			try
			{
				string buf = MFHelper.GetZendenixFromFile(sFileName);
				return buf;
			}
			catch (Exception ex)
			{
				// Failure is reported on the console only, so callers must treat null as the error
				// signal.
				Console.WriteLine("Failed to get zendenix: {0}", ex.Message);
			}
			return null;
		}

		// Returns full name of scanner parameter file.
		public static string GetScannerParamsFile( string strScannerId, TextWriter wr )
		{
			DeviceRegistryManager scm = new DeviceRegistryManager(wr, ScannerHelper.SEnvironment);
			// An id that is not registered gives a null entry, and the method then returns null
			// instead of a path.
			ScannerRegEntry sre = scm.Scanners[strScannerId];
			if (sre != null)
			{
				string strScannerFolderPath = ScannerHelper.SEnvironment.RegistryFolderPath;
				return Path.Combine(strScannerFolderPath, sre.ScannerBaseConfigFile);
			}
			return null;
		}

		// Sets new indicated scanner parameter and passed scanner parameters files for indicated Scanner_id.
		// Returns folder path for scanner registration, 
		// throws Exception with error description if something wrong.
		public static string SetScannerParamsFiles( string strScanerConfigFile, TextWriter wr, bool bChkErr )
		{
			DeviceConfig dc = new DeviceConfig();
			if (!dc.LoadRegistry(strScanerConfigFile, bChkErr, wr))
			{
				throw new Exception("Failed to load registry file: " + strScanerConfigFile + ", " + dc.ErrorMessage);
			}
			DeviceRegistryManager scm = new DeviceRegistryManager(wr, ScannerHelper.SEnvironment);
			// The configuration is added to the registry manager before the scanner list is
			// checked, but nothing is written until Save below.
			scm.Add(dc, 1, wr);
			if (dc.Devices.Scanners == null || dc.Devices.Scanners.Length == 0)
			{
				throw new Exception("No scanners in registry file: " + strScanerConfigFile);
			}
			// Every exception thrown before this point leaves the registry unsaved, since Save
			// only runs after the files are moved.
			if (!dc.MoveFiles(DeviceRegistryManager.EnvDescription.RegistryFolderPath, wr, false))
			{
				// The message names only the first scanner, so an empty list has to be rejected
				// above before Scanners[0] is read.
				throw new Exception(string.Format("Cannot get some registry file(s) for scanner: {0},\nRegistration failed", dc.Devices.Scanners[0].id));
			}

			scm.Save();
			return DeviceRegistryManager.EnvDescription.RegistryFolderPath;
		} // End of void SetScannerParamsFiles(...)

	} // End of class getrpr
} // End of namespace bs.c3d2ptx
