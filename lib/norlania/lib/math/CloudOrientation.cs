/*
 * Combines four orientation switches into one bit mask made of the YUp, AbsPan, UseTilt and
 * Alternative values.
 */
namespace norlania.lib.math {
	public sealed class CloudOrientation {
		public const int YUp = 1, AbsPan = 2, UseTilt = 4, Alternative = 8;

		public static int GetOrientation(bool _yup, bool _abspan, bool _usetilt, bool _alt)
		{
			int m = 0;
			if (_yup) m++;
			if (_abspan) m += AbsPan;
			if (_usetilt) m += UseTilt;
			if (_alt) m += Alternative;
			return m;
		}
	}
}
