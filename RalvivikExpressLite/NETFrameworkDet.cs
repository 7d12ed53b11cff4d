/*
 * Reads the .NET Framework versions listed under the NDP registry key and returns them as a list.
 * Read errors are written to the log rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace RalvivikExpressLite
{
	/// <summary>
	/// The .NET Framework versions the system registry lists as installed (NDP keys v1.x..v4).
	/// </summary>
	public static class NETFrameworkDet
	{
		const string NdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";

		public static IEnumerable<Version> InstalledVersionFromRegistry(TextWriter log)
		{
			List<Version> res = new List<Version>();
			try
			{
				using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(NdpKey))
				{
					if (ndp == null)
						return res;
					foreach (string name in ndp.GetSubKeyNames())
					{
						if (!name.StartsWith("v"))
							continue;
						using (RegistryKey k = ndp.OpenSubKey(name))
						{
							// The version comes from the subkey itself, or else from its "Full"
							// subkey, where v4 keeps it. Subkeys with neither are skipped.
							string v = (k.GetValue("Version") as string) ?? (k.OpenSubKey("Full") != null ? k.OpenSubKey("Full").GetValue("Version") as string : null);
							if (v != null)
								res.Add(new Version(v));
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure, including a version string that Version cannot parse, ends the
				// scan, but the versions found so far are still returned.
				log.WriteLine("Failed to read the installed frameworks: {0}", e.Message);
			}
			return res;
		}
	}
}
