/*
 * Cached LED on and off times that let LedSet skip unchanged commands.
 */
namespace norlania.hwlib.modulebb
{
	public class LedState
	{
		public int TimeOn;
		public int TimeOff;
	}
}
