/*
 * Bus-layer exception whose message is the given error prefixed with "UBUS:".
 */
namespace norlania.hwlib.bus
{
	//*******************************************************
	public class ExceptionUBus : System.ApplicationException
	{
		public ExceptionUBus(string error)
			: base("UBUS:" + error)
		{
		} 
	}//ExceptionUBus
}//namespace norlania.hwlib.bus
