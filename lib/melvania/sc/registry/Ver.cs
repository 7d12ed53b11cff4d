using System;
using System.Reflection;
using System.Diagnostics;

namespace melvania.sc.registry
{
	/// <summary>Version utility class</summary>
	public class Ver
	{
		/// <summary>Gets main version string x.yzz.n from the assembly file version 
		/// (removes the redistribution part of the version)</summary>
		/// <returns>Release version</returns>
		public static string Version()
		{
			string Location = System.Reflection.Assembly.GetEntryAssembly().Location;
			FileVersionInfo verinfo = FileVersionInfo.GetVersionInfo(Location);
			string ver = verinfo.FileVersion;
			string[] strs = ver.Split('.');
			ver = strs[0]+'.'+(((double)Int32.Parse(strs[1]))/100).ToString("f2").Substring(2)+'.'+strs[2];
			return ver;
		}

		/// <summary>Gets the full version string x.yzz.n.redistr 
		/// from the assembly file version
		/// </summary>
		/// <returns>Release version</returns>
		public static string VersionEx()
		{
			// Reads the entry program's file version, not this library's, so every library in the
			// same process reports the same value.
			string Location = System.Reflection.Assembly.GetEntryAssembly().Location;
			FileVersionInfo verinfo = FileVersionInfo.GetVersionInfo(Location);
			string ver = verinfo.FileVersion;
			return ver;
		}
	}
}
