namespace melvania.sc.HWCore
{
	/// <summary>
	/// Base of the later digital boards (BY73C, BY74A and its BY76A): the BY7X board handling
	/// they share.
	/// </summary>
	public abstract class BY7YModuleBase : BY7XModuleBase
	{
		protected BY7YModuleBase(BY73Version _ver, int _MaintCode)
			: base(_ver, _MaintCode)
		{
		}
	}
}
