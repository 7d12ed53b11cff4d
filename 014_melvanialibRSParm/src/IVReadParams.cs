namespace melvania.lib.RSParm
{
	/// <summary>
	/// Local section-level interface definition of VParams (w/ paths)
	/// </summary>
	public interface IVReadParams
	{
		/// <summary>
		/// Pulls values from a section-level parameter object into the implementer.
		/// </summary>
		void SyncUp(IVParams pars);
	}
	public interface IVSyncParams: IVReadParams
	{
		void SyncDown(IVParams pars);
	}
}
