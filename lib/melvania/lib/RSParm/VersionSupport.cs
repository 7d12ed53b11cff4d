/*
 * Reads this assembly's file version and compares or validates dotted version strings such as
 * "1.2.3".
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Xml.Serialization;

namespace melvania.lib.RSParm
{
	public class VersionSupport
	{
		const string cstrVersionSeparator = ".";
		public VersionSupport()
		{
		}
		public static string Version 
		{
			get
			{
				// GetExecutingAssembly is the assembly containing this code, so this is the
				// library's own version, not the host program's.
				string sExecutable = System.Reflection.Assembly.GetExecutingAssembly().Location;
				FileVersionInfo fileVersion =  FileVersionInfo.GetVersionInfo( sExecutable );
				string sCheckedVersion =  fileVersion.FileVersion ;
				return sCheckedVersion;
			}
		}
		/// <summary>
		/// Compares major, minor and revision as integers. For example, "1.10.0" against "1.9.5"
		/// returns 1 because 10 &gt; 9, where plain string order would say the opposite. Parts
		/// after the third are ignored, and a missing part or a non-number throws from indexing or
		/// int.Parse.
		/// </summary>
		public static int Compare(string ver1, string ver2)
		{
			char[] vSep = cstrVersionSeparator.ToCharArray();
			string[] cNumbs1 = ver1.Split(vSep);
			string[] cNumbs2 = ver2.Split(vSep);
			
			int verMajor1 = int.Parse(cNumbs1[0]);
			int verMajor2 = int.Parse(cNumbs2[0]);
			if(verMajor1 < verMajor2) return -1;
			if(verMajor1 > verMajor2) return 1;
			
			int verMinor1 = int.Parse(cNumbs1[1]);
			int verMinor2 = int.Parse(cNumbs2[1]);
			if(verMinor1 < verMinor2) return -1;
			if(verMinor1 > verMinor2) return 1;
			
			int vRev1 = int.Parse(cNumbs1[2]);
			int vRev2 = int.Parse(cNumbs2[2]);
			if(vRev1 < vRev2) return -1;
			if(vRev1 > vRev2) return 1;
			return 0;
		}
		public static bool less_eq(string ver1, string ver2)
		{
			return Compare(ver1, ver2) <= 0;
		}
		/// <summary>
		/// Accepts two to four dot-separated parts and demands digits only in the first three; an
		/// empty part has no characters and passes.
		/// </summary>
		public static bool CheckVersion(string ver)
		{
			char[] vSep = cstrVersionSeparator.ToCharArray();
			string[] cNumbs = ver.Split(vSep);
			if(cNumbs.Length < 2 || cNumbs.Length > 4)
				return false;
			for(int i = 0; i < 3 && i < cNumbs.Length; i++)
				foreach(char ch in cNumbs[i].ToCharArray())
					if(false == Char.IsDigit(ch))
						return false;
			return true;
		}
	}
}
