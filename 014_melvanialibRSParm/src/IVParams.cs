using System;
using System.Collections;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// Main section-based VParams interface
	/// </summary>
	public interface IVParams: IParams, IVersionParams
	{
		int CheckSum();
		bool HasSubsections { get; }
		ISubSections SubSections { get; }
		int			 CheckRSum();
		/// <summary>
		/// The overload with noerr selects whether a missing path throws or returns null.
		/// </summary>
		IVParams GetSection(string path);
		IVParams GetSection(string path, bool noerr);
		IVParams GetOrAddSection(string path);
		string Index { get; set;}
		/// <summary>
		/// Lookup key combining name and index, in the form name#index.
		/// </summary>
		string Key { get; }
		string[] RefNames { get; }
		IRefSection[] RefSections { get; }
		IRefSection RefSection(string name);
		void AddReference(string name, string to);
		void DeleteReference(string name);

		// Returns an array of IVParams path defs of main params and all subsections
		// if rec is true; if rec is false, returns only own path inside array
		// used in history mechanisms
		string [] GetPathList( bool rec);

		IVParams Root {get;}

		bool MatchParams(IParams prm, ArrayList mismatch, string p1, string p2);
		bool MatchRParams(IVParams prm, ArrayList mismatch, string p1, string p2);

		void NAdd(IVParams prm);
		void NAdd(string path, IVParams prm);
	}
}
