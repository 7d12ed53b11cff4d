/*
 * Registers a scanner from a configuration file, and finds the stored configuration file path for
 * a registered scanner, writing progress and errors to the shared logX writer. Each method builds
 * its own DeviceRegistryManager over ParamsHelper.SEnvironment. Registration adds the entry,
 * copies the file into RegistryFolderPath and saves. Lookup joins the entry's base config file
 * name with that same folder. Failures are reported by the return value rather than by thrown
 * exceptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using melvania.lib.Gen;
using melvania.sc.registry;
using norlania.valsato.ispc;
using JetBrains.Annotations;

namespace norlania.valsato.registry
{
	public class SPCZendenixProviderRegistry : ISPCZendenixProvider
	{
		/// <summary>
		/// Both methods and LogError write to this writer, including inside their catch blocks.
		/// </summary>
		public TextWriter logX;

		private void LogError(string err)
		{
			logX.WriteLine("SPCZendenixProviderRegistry error: " + err);
		}

		/// <summary>
		/// Registers the scanner described by the configuration file at strZendenixPath and copies that
		/// file into the registry folder. Returns false on any failure, and every failure is logged
		/// to logX, which must be set before the call.
		/// </summary>
		public bool SetZENDENIX(string strScannerId, string strZendenixPath)
		{
			try
			{
				logX.WriteLine("Creating Scanner Entry with zendenix {0}", strZendenixPath);
				ScannerType se = DeviceRegistryManager.CreateScannerEntry(strZendenixPath, logX);
				if(se == null)
				{
					LogError(string.Format("Failed to load configuration file: {0}", strZendenixPath));
					return false;
				}
				// A mismatch is only logged, and registration goes on with the entry built from
				// the file; a blank strScannerId skips the check.
				if(!string.IsNullOrWhiteSpace(strScannerId) && !string.Equals(se.id, strScannerId))
				{
					LogError(string.Format("ScannerID {0} mismatch ZENDENIX {1}" ,strScannerId, se.id));
				}
				DeviceRegistryManager dev = new DeviceRegistryManager(logX, ParamsHelper.SEnvironment);
				dev.AddScanner(se, logX);
				if(!DeviceConfig.CopyFile(ParamsHelper.SEnvironment.RegistryFolderPath, strZendenixPath, logX, false))
				{
					LogError(
							 string.Format("Cannot get configuration file(s) for scanner: {0},"
										 + "\nRegistration failed", strScannerId));
					return false;
				}
				// Save runs only after the copy succeeds, so a failed copy leaves the added
				// scanner unsaved.
				dev.Save();
			}
			catch(Exception e)
			{
				LogError("Registration failed: " + e.Message);
				return false;
			}
			return true;
		}

		[CanBeNull]
		public string GetZENDENIX([NotNull] string strScannerId, out string _short)
		{
			// Set before the try so that every null return leaves _short as an empty string.
			_short = "";
			try
			{
				DeviceRegistryManager dev = new DeviceRegistryManager(logX, ParamsHelper.SEnvironment);
				ScannerRegEntry se = dev.Scanners[strScannerId];
				if(se == null)
				{
					LogError("No scanner configuration for " + strScannerId);
					return null;
				}
				string rprloc = ParamsHelper.SEnvironment.RegistryFolderPath;
				// For example, folder "reg" and base file "a.cfg" give "reg/a.cfg", with the
				// platform's path separator.
				string rprpath = Path.Combine(rprloc, se.ScannerBaseConfigFile);
				logX.WriteLine(string.Format(
											 "DeviceRegistryManager zendenix file for scanner {0}: {1}",
											 strScannerId, rprpath));
				_short = se.ScannerBaseConfigFile;
				return rprpath;
			}
			catch(Exception e)
			{
				LogError("Search scanner configuration for " + strScannerId + " failed: "
					   + e.Message);
				return null;
			}
		}
	}
}
