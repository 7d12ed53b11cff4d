namespace melvania.lib.HWEnv
{
	/// <summary>
	/// A window with a status line that progress reporters write to.
	/// </summary>
	public interface IStatusText
	{
		string StatusText { set; }
	}
}
