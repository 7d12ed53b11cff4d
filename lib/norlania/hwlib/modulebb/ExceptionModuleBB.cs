/*
 * Board-level exception whose message is the given error prefixed with "BB:".
 */
namespace norlania.hwlib.modulebb
{
	//*******************************************************
	public class ExceptionModuleBB : System.ApplicationException
	{
		public ExceptionModuleBB(string error)
			: base("BB:" + error)
		{
		} 
	}//ExceptionModuleBB
}//namespace norlania.hwlib.modulebb
