/*
 * Splits a semicolon-separated key list and keeps empty entries between separators.
 */
namespace melvania.lib.RelPRV
{
	internal class Keys
	{
		public static string[] Values(string _ks)
		{
			return _ks.Split(';');
		}
	}
}
