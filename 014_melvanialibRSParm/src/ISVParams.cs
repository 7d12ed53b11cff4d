/*
 * Extends IVParams with identity, history and description setters, merging another such tree with
 * a sign and comment, and extracting a section by path as its own tree.
 */
using System;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// File-based VParams object with last history output
	/// </summary>
	public interface ISVParams: IVParams
	{
		void SetIdentity(Guid guid, string hid, string comment);
		void SetIdentity(string hid, string comment);
		void AddHistory(string hid, string comment);
		HistoryLine[] History { get; }
		void SetDescription(string descr);
		void MergeParams(ISVParams prm, object sign, string comment);
		ISVParams ExtractSection(string path);
	}
}
