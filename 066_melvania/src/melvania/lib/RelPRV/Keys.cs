/*
 * Splits a semicolon list of keys and keeps empty entries, so "A;;B" gives three.
 */
using System;

namespace melvania.lib.RelPRV
{
	class Keys
	{
		public static string[] Values(string _ks) { return _ks.Split(';'); }
	}
}
