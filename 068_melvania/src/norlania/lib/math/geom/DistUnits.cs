/*
 * Maps length-unit names to sizes in micrometres and back, with "auto" as 0 and numeric strings
 * parsed as a raw size.
 */
using System;
using System.Collections.Generic;


namespace norlania.lib.math.geom {
	public class DistUnits {
		public const int UM = 1;
		public const int MM = 1000;
		public const int CM = 10000;
		public const int IN = 25400;
		public const int FT = 304800;
		public const int M = 1000000;
		public static int[] ShortUnitsValues = new int[] { UM, UM, UM, MM, CM, IN, FT, M };
		public static string[] ShortUnits = new string[] { "mcm", "µm", "um", "mm", "cm", "in", "ft", "m" };
		public static int[] LongUnitsValues = new int[] { UM, MM, CM, IN, FT, M };
		public static string[] LongUnits = new string[] { "micron", "millimeter", "centimeter", "inch", "foot", "meter" };

		/// <summary>
		/// Builds a new array on each call, so entry k+1 is LongUnits[k].
		/// </summary>
		public static string[] LongUnitsWithAuto {
			get {
				var un = new List<string>(LongUnits);
				un.Insert(0, "auto");
				return un.ToArray();
			}
		}

		public static int GetUnit(string _name, int _default) {
			if (_name == null) return _default;
			// A leading digit sends the whole string to int.Parse, which throws on text such as
			// "5mm".
			if (_name[0] >= '0' && _name[0] <= '9') return int.Parse(_name);
			_name = _name.ToLower();
			if (_name == "auto") return 0;
			// Short names are tried before long names, both after lowercasing.
			int n = Array.IndexOf(ShortUnits, _name);
			if (n >= 0) return ShortUnitsValues[n];
			n = Array.IndexOf(LongUnits, _name);
			if (n >= 0) return LongUnitsValues[n];
			return _default;
		}
		public static string GetShortName(int _val, string _default, string _UMname) {
			// Three short names share UM, so the caller picks which one to show.
			if (_val == UM) return _UMname;
			int n = Array.IndexOf(ShortUnitsValues, _val);
			if (n >= 0) return ShortUnits[n];
			return _default;
		}
		public static string GetLongName(int _val, string _default) {
			int n = Array.IndexOf(LongUnitsValues, _val);
			if (n >= 0) return LongUnits[n];
			return _default;
		}
	}
}
