/*
 * Registers a scanner from its configuration file, and later resolves the stored configuration
 * file path for a scanner ID. Both operations go through a DeviceRegistryManager over
 * ParamsHelper.SEnvironment. Progress and errors are written to logX, a public field that neither
 * method checks, so it must be assigned before either is called.
 */
using System;
using System.IO;
using melvania.sc.registry;
using norlania.valsato.ispc;
using JetBrains.Annotations;

namespace norlania.valsato.registry
{
	public class SPCZendenixProviderRegistry : ISPCZendenixProvider
	{
		public TextWriter logX;

		private void LogError(string err)
		{
			logX.WriteLine("SPCZendenixProviderRegistry error: " + err);
		}

		/// <summary>
		/// Runs in order: parse the file into an entry, add it to the registry, copy the file into
		/// the registry folder, and save only if the copy succeeded. An ID mismatch is logged but
		/// does not stop registration, and any exception yields false.
		/// </summary>
		public bool SetZENDENIX(string strScannerId, string strZendenixPath)
		{
			try
			{
				logX.WriteLine("Creating Scanner Entry with zendenix {0}", strZendenixPath);
				var se = DeviceRegistryManager.CreateScannerEntry(strZendenixPath, logX);
				if(se == null)
				{
					LogError(string.Format("Failed to load configuration file: {0}", strZendenixPath));
					return false;
				}

				if(!string.IsNullOrWhiteSpace(strScannerId) && !String.Equals(se.id, strScannerId))
					LogError( string.Format("ScannerID {0} mismatch ZENDENIX {1}", strScannerId, se.id));

				var reg = new DeviceRegistryManager(logX, ParamsHelper.SEnvironment);
				
				reg.AddScanner(se, logX);

				if(!DeviceConfig.CopyFile(ParamsHelper.SEnvironment.RegistryFolderPath, strZendenixPath, logX, false))
				{
					LogError(string.Format("Cannot get configuration file(s) for scanner: {0},\nRegistration failed", strScannerId));
					return false;
				}

				reg.Save();
			} 
			catch (Exception exception)
			{
			    LogError( "Registration failed: " + exception.Message);
				return false;
			}
			return true;
		}

		[CanBeNull]
		public string GetZENDENIX([NotNull] string strScannerId, out string _short)
		{
			// Assigned first so the out parameter is set on every return path, including the ones
			// that return null.
			_short = "";
			try
			{
				var reg = new DeviceRegistryManager(logX, ParamsHelper.SEnvironment);

				var se = reg.Scanners[strScannerId];

				if(se == null)
				{
					LogError("No scanner configuration for " + strScannerId);
					return null;
				}
				var prefpath = ParamsHelper.SEnvironment.RegistryFolderPath;
				// The method returns the full path inside the registry folder, while _short keeps
				// the file name exactly as stored on the entry.
				var fpath = Path.Combine(prefpath, se.ScannerBaseConfigFile);
				logX.WriteLine("DeviceRegistryManager zendenix file for scanner {0}: {1}", strScannerId, fpath);
				_short = se.ScannerBaseConfigFile;
				return fpath;
			} catch(Exception ex)
			{
				LogError("Search scanner configuration for "+strScannerId+" failed: " + ex.Message);
			}
			return null;
		}
	}
}
