/*
 * Declares a contract with one parameterless, void SyncDown operation for implementing types to
 * provide.
 */
namespace melvania.SdkEx.Processing
{
	public interface ISyncDown 
	{
		void SyncDown();	
	}
}
