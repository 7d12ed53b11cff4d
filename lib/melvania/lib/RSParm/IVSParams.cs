namespace melvania.lib.RSParm
{
	/// <summary>
	/// Versioned sectioned parameters: one group of an IVGParams.
	/// </summary>
	public interface IVSParams: ISParams, IVersionParams
	{
	}
}
