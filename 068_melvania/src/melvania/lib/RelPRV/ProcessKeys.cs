/*
 * Pairs an operation-mode key with a frequency key and tests each against semicolon-separated
 * keysets from content entries.
 */
namespace melvania.lib.RelPRV
{
	public class ProcessKeys
	{
		public string OpModeKey;
		public string FreqTypeKey;
		public ProcessKeys()
		{		}
		public ProcessKeys(ProcessKeys arg)
		{
			OpModeKey = arg.OpModeKey;
			FreqTypeKey = arg.FreqTypeKey;
		}
		// Return true if given key fits keyset
		public bool CheckOpModeKey(string ptrn)
		{
			return KeyFits(OpModeKey, ptrn);
		}
		public bool CheckFreqTypeKey(string ptrn)
		{
			return KeyFits(FreqTypeKey, ptrn);
		}
		/// <summary>
		/// A null keyset fits any key, even null; otherwise the key must equal one element exactly,
		/// e.g. "B" fits "A;B" but not "A; B".
		/// </summary>
		public static bool KeyFits(string key, string keyset)
		{
			if (keyset == null)
				return true;
			if (key == null)
				return false;
			string[] s = keyset.Split(';');
			foreach (string e in s) {
				if (e == key)
					return true;
			}
			return false;
		}
	}
}
