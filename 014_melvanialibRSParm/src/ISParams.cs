/*
 * Declares a store of parameter sets grouped by section name, with typed lookups by section and
 * name, merging, updating from another store and saving to a file.
 */
namespace melvania.lib.RSParm
{
	public interface ISParams : System.Collections.IEnumerable
	{
		bool GetBoolParam(string sect, string name);
		int GetIntParam(string sect, string name);
		double GetDoubleParam(string sect, string name);
		string GetStringParam(string sect, string name);
		IParams this [string sect] { get;}
		string[] AllSections { get;}
		// Add parameters to the section sect
		void Add(ISParams spars);
		void Add(IParams pars);

		void Update(ISParams pParams, bool fAll);
		void Save(string fnm);
	}
}
