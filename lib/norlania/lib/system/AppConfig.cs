/*
 * Reads typed values from the application's appSettings, falling back to the caller's default when
 * a key is absent or its text cannot be parsed, and writes single settings back to the
 * executable's configuration file. Each getter follows the same path: look up the string, return
 * the default on null, otherwise convert it, with any exception from the lookup or the conversion
 * also yielding the default. Save writes to the configuration file on disk, while the getters read
 * through ConfigurationManager.AppSettings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.IO;

namespace norlania.lib.system
{
    public class AppConfig
    {

        /// <summary>
        /// Returns the setting text unchanged, so an empty value in the file comes back as an empty
        /// string; only a missing key gives defVal.
        /// </summary>
        public static String GetString(string key, string defVal)
        {
            try
            {
                String val = ConfigurationManager.AppSettings[key];
                if (val == null)
                {
                    return defVal;
                }
                return val;

            }
            catch (System.Exception)
            {
                return defVal;
            }
        }
        /// <summary>
        ///  If pathIn is null, then def will be used
        ///  Either way, the result will not be null, but it will end with a \
        /// </summary>
        /// <param name="pathIn"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static string CheckDirectoryPath(string pathIn, string def)
        {
            // An empty pathIn is kept rather than replaced by def, and it comes back as just the
            // separator.
            string path = pathIn ?? def;
            // Appends the platform separator only when it is missing, so "C:\data" becomes
            // "C:\data\" while "C:\data\" is returned unchanged.
            if (!path.EndsWith("" + Path.DirectorySeparatorChar))
            {
                path = path + Path.DirectorySeparatorChar;
            }
            return path;
        }
        public static bool GetBool(String key, bool defVal)
        {
            /*
             * If the key is not available or invalid, then return the default value.
             * 
             *  */
            try
            {
                string strval = ConfigurationManager.AppSettings[key];
                if (strval != null)
                {
                    // ToUpper makes the test case-insensitive, so "true" and "True" both give
                    // true, while any other present value such as "1" or "yes" gives false rather
                    // than defVal.
                    return strval.ToUpper() == "TRUE";
                }
            }
            catch
            {
            }
            return defVal;

        }

        public static int GetInt(String key, int defVal)
        {
            try
            {
                String val = ConfigurationManager.AppSettings[key];
                if (val == null)
                {
                    return defVal;
                }
                // Only a lowercase "0x" prefix selects hexadecimal, so "0x1F" gives 31, while
                // "0X1F" takes the decimal branch, fails to parse and returns defVal; with eight
                // digits the hex parse is two's complement, so "0xFFFFFFFF" gives -1.
                if (val.StartsWith("0x"))
                {
                    return Int32.Parse(val.Substring(2), System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    return Int32.Parse(val);
                }

            }
            catch (System.Exception)
            {
                return defVal;
            }
        }
        public static double GetDouble(String key, double defVal)
        {
            try
            {
                string sValue = ConfigurationManager.AppSettings[key];
                // An empty value also falls back to defVal here, and the invariant culture makes
                // the dot the decimal separator whatever the machine's culture.
                if (!string.IsNullOrEmpty(sValue))
                {
                    return Double.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
                }

            }
            catch (System.Exception)
            {
            }
            return defVal;
        }

        public static UInt64 GetUlong(String key, UInt64 defVal)
        {
            try
            {
                String val = ConfigurationManager.AppSettings[key];
                if (val == null)
                {
                    return defVal;
                }
                // Uses the same "0x" hex rule as GetInt but over the unsigned 64-bit range; a
                // leading minus sign fails to parse and returns defVal.
                if (val.StartsWith("0x"))
                {
                    return UInt64.Parse(val.Substring(2), System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    return UInt64.Parse(val);
                }

            }
            catch (System.Exception)
            {
                return defVal;
            }
        }
        public static void Save(string key, string value)
        {
            // Opens the configuration file of the running executable; removing the key before
            // adding it makes the new value replace any existing entry for that key.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            AppSettingsSection appSettings = config.AppSettings;

            appSettings.Settings.Remove(key);
            appSettings.Settings.Add(key, value);

            // ConfigurationManager.AppSettings is not refreshed by this save, so the getters in
            // the same process can keep returning the old value.
            config.Save(ConfigurationSaveMode.Modified);
        }
        public static System.Net.IPAddress GetIP(String key, System.Net.IPAddress defVal)
        {
            try
            {
                String val = ConfigurationManager.AppSettings[key];
                if (val == null)
                {
                    return defVal;
                }
                if (val.StartsWith("http://"))
                {
                    val = val.Substring(7);
                }
                return IPAddress.Parse(val);

            }
            catch (System.Exception)
            {
                return defVal;
            }

        }

    }
}
