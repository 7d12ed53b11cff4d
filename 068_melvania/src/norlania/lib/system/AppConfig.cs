/*
 * Reads typed values from the appSettings section and writes single settings back to the
 * executable's configuration file. Each getter looks the key up through
 * ConfigurationManager.AppSettings and returns the caller's default when the key is missing or its
 * text cannot be converted. Save lets its errors propagate.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;

namespace norlania.lib.system
{
  public class AppConfig
  {
    public static string GetString(string key, string defVal)
    {
      try
      {
        string v = System.Configuration.ConfigurationManager.AppSettings[key];
        if (v == null) return defVal;
        return v;
      }
      catch (Exception)
      {
        return defVal;
      }
    }

    public static string CheckDirectoryPath(string pathIn, string def)
    {
      string path = pathIn;
      if (path == null)
        path = def;
      // A separator is added only when it is not already there: "data" becomes "data/" on Linux,
      // and "data/" is kept as it is.
      if (!path.EndsWith(Path.DirectorySeparatorChar + ""))
        path += Path.DirectorySeparatorChar;
      return path;
    }

    public static bool GetBool(string key, bool defVal)
    {
      try
      {
        string v = System.Configuration.ConfigurationManager.AppSettings[key];
        // The match on "true" ignores case. Any other value that is present, such as "yes" or "1",
        // returns false rather than the default.
        if (v != null) return v.ToUpper() == "TRUE";
      }
      catch { }
      return defVal;
    }

    public static int GetInt(string key, int defVal)
    {
      try
      {
        string v = System.Configuration.ConfigurationManager.AppSettings[key];
        if (v == null) return defVal;
        // Only a lowercase "0x" prefix selects hex, so "0x1F" gives 31. Malformed or overflowing
        // text throws and falls through to the default.
        if (v.StartsWith("0x"))
          return int.Parse(v.Substring(2), NumberStyles.HexNumber);
        return int.Parse(v);
      }
      catch (Exception)
      {
        return defVal;
      }
    }

    public static double GetDouble(string key, double defVal)
    {
      try
      {
        string v = System.Configuration.ConfigurationManager.AppSettings[key];
        // Empty text returns the default without parsing. double.Parse uses the current culture,
        // so which decimal separator is accepted depends on it.
        if (!string.IsNullOrEmpty(v))
          return double.Parse(v);
        return defVal;
      }
      catch (Exception)
      {
        return defVal;
      }
    }

    public static ulong GetUlong(string key, ulong defVal)
    {
      try
      {
        string v = System.Configuration.ConfigurationManager.AppSettings[key];
        if (v == null) return defVal;
        if (v.StartsWith("0x"))
          return ulong.Parse(v.Substring(2), NumberStyles.HexNumber);
        return ulong.Parse(v);
      }
      catch (Exception)
      {
        return defVal;
      }
    }

    // save settings
    public static void Save(string key, string value)
    {
      Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      var appSettings = configuration.AppSettings;
      // Removing the key first makes Add replace the value instead of appending it to an existing
      // entry. Remove does nothing when the key is missing.
      appSettings.Settings.Remove(key);
      appSettings.Settings.Add(key, value);

      configuration.Save(ConfigurationSaveMode.Modified);
    }

    // extract an IP and return it
    public static IPAddress GetIP(string key, IPAddress defVal)
    {
      try
      {
        string v = System.Configuration.ConfigurationManager.AppSettings[key];
        if (v == null) return defVal;
        if (v.StartsWith("http://"))
          v = v.Substring(7);
        return IPAddress.Parse(v);
      }
      catch (Exception)
      {
        return defVal;
      }
    }
  }
}
