using System.Collections;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// Interface common for NVGParams and FVGParams - local parameter interface
	/// </summary>
	public interface IVGParams: IVersionParams, IEnumerable
	{
		/// <summary>
		/// Section group looked up by group name.
		/// </summary>
		IVSParams this [string grp] { get;}
		void Add(IVSParams spars);
		void Add(IVGParams gpars);
		void Update(IVGParams gpars, bool fAll);
		string[] AllNames { get;}
		void Save(string fnm);
	}
}
