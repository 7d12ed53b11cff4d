/*
 * Loads preference bytes through an out parameter and saves them, each reporting success.
 */
namespace norlania.valsato.ispc
{

	public interface ISPCParamsProvider
	{
		bool Load( out byte[] _spref );
		bool Save();
	}
}
