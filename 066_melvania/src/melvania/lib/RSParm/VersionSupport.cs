/*
 * Version-string helpers that read the running assembly's file version and compare or check dotted
 * version strings as numbers.
 */
using System;

using System.Reflection;
using System.Diagnostics;

namespace melvania.lib.RSParm
{
	public class VersionSupport
	{
		private const string cstrVersionSeparator = ".";
		public VersionSupport() { }
		public static string Version
		{
			get
			{
				string version, path;
				path = Assembly.GetExecutingAssembly().Location;
				FileVersionInfo fv =
					FileVersionInfo.GetVersionInfo(path);
				version = fv.FileVersion;
				return version;
			}
		}
		public static int Compare(string ver1, string ver2)
		{
			char[] separator = cstrVersionSeparator.ToCharArray();
			string[] w1 = ver1.Split(separator);
			string[] w2 = ver2.Split(separator);
			int w1maj = Int32.Parse(w1[0]),
				w2maj = Int32.Parse(w2[0]);
			if (w1maj < w2maj) return -1;
			if (w1maj > w2maj) return 1;
			int w1min = Int32.Parse(w1[1]),
				w2min = Int32.Parse(w2[1]);
			if (w1min < w2min) return -1;
			if (w1min > w2min) return 1;
			w1min = Int32.Parse(w1[2]);
			w2min = Int32.Parse(w2[2]);
			if (w1min < w2min) return -1;
			if (w1min > w2min) return 1;
			return 0;
		}
		public static bool less_eq(string ver1, string ver2)
		{
			return Compare(ver1, ver2) <= 0;
		}
		/// <summary>
		/// Check if string is correct version string 
		/// </summary>
		/// <param name="ver">string</param>
		/// <returns>true on success</returns>
		public static bool CheckVersion(string ver)
		{
			char[] separator = cstrVersionSeparator.ToCharArray();
			string[] w1 = ver.Split(separator);
			// Accepts two to four parts and requires only the first three to be digits; the fourth
			// part is not inspected.
			if (w1.Length < 2 || w1.Length > 4) return false;
			for (int i = 0; i < 3 && i < w1.Length; i++)
				foreach (char c in w1[i].ToCharArray())
					if (!char.IsDigit(c))
						return false;
			return true;
		}
	}
}
