// File: melvania.lib.RSParm.cs
using norlania.lib;
using norlania.ndt.ralvivik.client;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// Pairs a string index with a value typed as object, so callers must cast Value themselves.
	/// </summary>
	public interface EnumByIndex
	{
		#region <required attr.>
		/// <remarks/>
		string PIndex { get; }

		/// <remarks/>
		object Value { get; }
		#endregion
	}
}
