/*
 * Adds SyncDown to the SyncUp inherited from IReadParams, working on an IParams.
 */
namespace melvania.lib.RSParm
{
	public interface ISyncParams: IReadParams
	{
		void SyncDown(IParams pars);
	}
}
