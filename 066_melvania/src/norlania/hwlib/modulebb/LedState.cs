/*
 * Holds the last on and off timing sent for one LED index.
 */
namespace norlania.hwlib.modulebb
{
    public class LedState
    {
        public int TimeOn;
        public int TimeOff;
    }
}
