/*
 * Converts between text and numbers with the invariant culture, so results do not depend on the
 * machine's locale; the list helpers split a string and pass each nonempty piece through the same
 * parsing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace norlania.lib.math
{
	public class InvDouble
	{

		// statics

		public static double Parse(string _str)
		{
			// Only one trailing comma is dropped, and every remaining comma becomes a dot, so
			// "1,5," reads as 1.5; text that still fails to parse yields 0 rather than an
			// exception.
			if( _str.EndsWith(",") ) _str = _str.Substring(0, _str.Length-1); // single comma at the end is generally ok
			double ret;
			Double.TryParse(_str.Replace(",",".")
				, NumberStyles.Float
				, CultureInfo.InvariantCulture, out ret);
			return ret;
		}
		public static string toString(double _val, string _fmt = null)
		{
			if(_fmt == null) return _val.ToString(CultureInfo.InvariantCulture);
			return _val.ToString(_fmt, CultureInfo.InvariantCulture);
		}

		// convert a string to a list of elements split by selected characters
		public static List<string> SplitString(string str, params char[] sep)
		{
			List<string> li = new List<string>();
			if (str != null)
				foreach (string s in str.Split(sep))
					if (s != "" && s != null)
						li.Add(s);
			return li;
		}
		public static List<double> StringToDoubleList(string str, params char[] sep)
		{
			return StringToDoubleList(str, Int32.MaxValue, sep);
		}
		public static List<double> StringToDoubleList(string str, int maxnum, params char[] sep)
		{
			List<double> li = new List<double>();
			if (str != null)
				foreach (string s in str.Split(sep, StringSplitOptions.RemoveEmptyEntries))
					if (--maxnum < 0) break;
					else li.Add(Parse(s));
			return li;
		}
		public static List<int> StringToIntList(string str, params char[] sep)
		{
			return StringToIntList(str, Int32.MaxValue, sep);
		}
		public static List<int> StringToIntList(string str, int maxnum, params char[] sep)
		{
			List<int> li = new List<int>();
			// Unlike the double version, a piece that is not an integer makes Int32.Parse throw
			// instead of giving 0.
			if (str != null)
				foreach (string s in str.Split(sep, StringSplitOptions.RemoveEmptyEntries))
					if (--maxnum < 0) break;
					else li.Add(Int32.Parse(s));
			return li;
		}

		public static string ArrayToString(double[] arr, string fmt, string sep)
		{
			if(arr == null || arr.Length == 0) return "";
			return String.Join(sep,Array.ConvertAll(arr,x=>toString(x,fmt)));
		}
	}
}
