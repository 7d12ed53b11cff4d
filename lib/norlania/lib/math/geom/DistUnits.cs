/*
 * Maps distance unit names to their size in micrometres and maps sizes back to names, for reading
 * unit settings and labelling values.
 */
using System;
using System.Collections;

namespace norlania.lib.math.geom {
	public class DistUnits {
		public const int UM = 1;
		public const int MM = 1000;
		public const int CM = 10000;
		/// <summary>
		/// 1000000 / 39.37 truncates to 25400, so FT is 304800.
		/// </summary>
		public const int IN = (int)(1000 * MM / 39.37);
		public const int FT = 12 * IN;
		public const int M = 1000 * MM;
		/// <summary>
		/// Three spellings map to 1 micrometre, so a reverse lookup returns the first of them.
		/// </summary>
		public static int[] ShortUnitsValues = new int[] { 1, 1, 1, MM, CM, IN, FT, M };
		public static string[] ShortUnits = new string[] { "mcm", "µm", "um", "mm", "cm", "in", "ft", "m" };
		public static int[] LongUnitsValues = new int[] { UM, MM, CM, IN, FT, M };
		public static string[] LongUnits = new string[] { "micron", "millimeter", "centimeter", "inch", "foot", "meter" };
		/// <summary>
		/// Builds a new array on every call, with "auto" at index 0, so each index is one past the
		/// matching index in LongUnits.
		/// </summary>
		public static string[] LongUnitsWithAuto {
			get {
				var lst = new ArrayList(LongUnits);
				lst.Insert(0, "auto");
				return (string[])lst.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Names starting with a digit go to int.Parse, which throws on trailing text such as
		/// "12mm". Other names are matched case-insensitively: "auto" gives 0 and unknown names
		/// give _default.
		/// </summary>
		public static int GetUnit(string _name, int _default) {
			if (string.IsNullOrEmpty(_name)) {
				return _default;
			}
			if (_name[0] >= '0' && _name[0] <= '9') {
				return int.Parse(_name);
			}
			_name = _name.ToLower();
			if (_name == "auto") {
				return 0;
			}

			int k = Array.IndexOf(ShortUnits, _name);
			if (k >= 0) {
				return ShortUnitsValues[k];
			}
			k = Array.IndexOf(LongUnits, _name);
			if (k >= 0) {
				return LongUnitsValues[k];
			}
			return _default;
		}

		/// <summary>
		/// A value of 1 returns _UMname, so the caller chooses how micrometres are spelled.
		/// </summary>
		public static string GetShortName(int _val, string _default, string _UMname) {
			if (_val == 1) {
				return _UMname;
			}
			int k = Array.IndexOf(ShortUnitsValues, _val);
			if (k >= 0) {
				return ShortUnits[k];
			}
			return _default;
		}

		public static string GetLongName(int _val, string _default) {
			int k = Array.IndexOf(LongUnitsValues, _val);
			if (k >= 0) {
				return LongUnits[k];
			}
			return _default;
		}
	} // DistUnits
} // namespace norlania.lib.math.geom
