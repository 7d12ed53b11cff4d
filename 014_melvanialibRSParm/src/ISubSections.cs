/*
 * Declares a collection of child sections addressed by name or by name plus index, with add,
 * remove, update, and listing or counting the indexes under one name.
 */
using System.Collections;

namespace melvania.lib.RSParm
{
	public interface ISubSections: System.Collections.ICollection
	{
		string [] AllSections { get; }
		IVParams this[string name]  { get; }
		IVParams this[string name, string index]  { get; }
		void Add(IParams prm);
		void NAdd (IVParams prm);
		void NAdd (string name, string index);
		void Remove(string sectName);
		void Update(ISubSections sect, bool fAll);
		EnumByIndex[] GetAllIndexes(string name);
		int CountIndexes(string name);
	}
}
