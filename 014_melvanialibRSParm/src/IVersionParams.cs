/*
 * Declares the identity and version data of a parameter set, with version checks.
 */
using System;

namespace melvania.lib.RSParm
{
	public interface IVersionParams
	{
		string		FormatID { get; }
		string ID {get;}
		Guid Guid { get;}
		bool CheckVersion();
		bool CheckRVersion();
		string Description {get;}
	}

}
