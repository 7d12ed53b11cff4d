using System.Windows.Forms;
using Microsoft.Win32;

namespace melvania.lib.Winc
{
	/// <summary>
	/// This class provides the means to store the user settings in the Registry and subsequently read them from the Registry.
	/// </summary>
	public class RegistryAccess
	{
		// string constants for identifying the software trunk and company key to search for
		private const string SOFTWARE_KEY = "Software";
        private const string COMPANY_NAME = "Basis Software Inc.";

		/// <summary>
		/// Gets the string-typed registry entry corresponding the key value specified, nd default (optional values if no entry is found).
		/// Default values are provided in the interest of handling initial application setup scenarios.
		/// </summary>
		public static string GetStringRegistryValue(string key, string defaultValue, string APPLICATION_NAME)
		{
            // Values live under HKEY_CURRENT_USER\Software\COMPANY_NAME\application name, so each
            // Windows user keeps a separate launch time.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, false).OpenSubKey(COMPANY_NAME, false);
			if(regKey != null)
			{
				RegistryKey appKey = regKey.OpenSubKey(APPLICATION_NAME, true);
				if(appKey != null)
				{
					string[] keys = appKey.GetValueNames();
					// The value name must match exactly, case included, because plain string
					// equality is used.
					foreach(string s in keys)
						if(s == key)
							return ((string)(appKey.GetValue(s)));
				}
			}
			// Reached when the company key, the application key or the value name is absent.
			return defaultValue;
		}

		/// <summary>
		/// Sets a string-typed value corresponding the key specified.
		/// </summary>
		public static void SetStringRegistryValue(string key, string stringValue, string APPLICATION_NAME)
		{
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(SOFTWARE_KEY, true);
			// CreateSubKey opens the key if it exists and creates it otherwise, so the first
			// launch writes without prior setup.
			RegistryKey appKey = regKey.CreateSubKey(COMPANY_NAME);
			if(appKey != null)
			{
				RegistryKey appKeys = appKey.CreateSubKey(APPLICATION_NAME);
				if(appKeys != null)
					appKeys.SetValue(key, stringValue);
			}
		}
	}   
}
