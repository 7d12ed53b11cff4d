/*
 * Names three log kinds with values 1 to 3, so zero matches none of them.
 */
namespace norlania.valsato.ispc
{

	public enum LogType
	{
		UserLog = 0x01,
		XLog = 0x02,
		ELog = 0x03

	}
}
