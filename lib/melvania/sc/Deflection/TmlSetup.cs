/*
 * Pairs a Tml parameter with an integer value and resolves parameter names to TmlParam values.
 */
using System;

namespace melvania.sc.Deflection
{
	public class TmlSetup
	{

		public TmlParam par;

		public int val;

		public TmlSetup(TmlParam p, int v) {
			par = p;
			val = v;
		}
		
		static string[] names;
		static TmlSetup() {
			names = Enum.GetNames(typeof(TmlParam));
		}
		
		/// <summary>
		/// Matches names exactly, case included. An unknown name throws only when noerr is false
		/// and otherwise yields (TmlParam)0, which is what the one-argument overload always returns
		/// for an unknown name.
		/// </summary>
		public static TmlParam ParamByName(string nm, bool noerr) {
			foreach (string n in names) {
				if(nm == n) {
					return (TmlParam)Enum.Parse(typeof(TmlParam), nm);
				}
			}

			if(!noerr) {
				throw new ArgumentException("Invalid Tml parameter name: "+nm);
			}
			return (TmlParam)0;
		}
		public static TmlParam ParamByName(string nm) {
           return ParamByName(nm, true);
		}
	}
}
