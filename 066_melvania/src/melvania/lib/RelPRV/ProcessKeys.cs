/*
 * A key pair that selects PRV entries; KeyFits matches a key against a semicolon-separated set,
 * and a null set matches anything.
 */
using System;

#region namespace proc_keys
namespace melvania.lib.RelPRV
{
	public class ProcessKeys
	{
		public string OpModeKey = null;
		public string FreqTypeKey = null;
		public ProcessKeys() { }
		public ProcessKeys(ProcessKeys arg)
		{
			OpModeKey = arg.OpModeKey;
			FreqTypeKey = arg.FreqTypeKey;
		}

		public bool CheckOpModeKey(string ptrn) { return KeyFits(OpModeKey, ptrn); }
		public bool CheckFreqTypeKey(string ptrn) { return KeyFits(FreqTypeKey, ptrn); }

		/// <summary>
		/// Matching is exact and case-sensitive: KeyFits("B", "A;B") is true, KeyFits(null, "A") is
		/// false and KeyFits(null, null) is true.
		/// </summary>
		public static bool KeyFits(string key, string keyset)
		{
			if (keyset == null) return true;
			if (key == null) return false;
			string[] values = keyset.Split(';');
			foreach (string elem in values)
			{
				if (elem == key) return true;
			}
			return false;
		}

	}
}
#endregion // namespace proc_keys
