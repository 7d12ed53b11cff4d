/*
 * Declares the source file path of a root tree and the section and history line of its last
 * update.
 */
namespace melvania.lib.RSParm
{
	public interface IRootVParams
	{
		string FilePath {get;}
		IVParams LastUpdateSection { get; }
		HistoryLine LastUpdateLine { get; }
	}
}
