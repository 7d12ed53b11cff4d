/*
 * Adapts one LED of a module to the blinking-LED interface: SetLedState forwards both timings for
 * its fixed index, and does nothing when built with no module.
 */
using System.IO.Ports;
using norlania.hwlib.bus;
namespace norlania.hwlib.modulebb
{
    public class BB23Led : norlania.hwlib.unit.IULedBlinking
    {
        private module.IModuleBB23 bb23;
        private byte ledId;
        public BB23Led(module.IModuleBB23 bb23, byte ledId)
        {
            this.bb23 = bb23;
            this.ledId = ledId;
        }

        public void SetLedState(int on, int off)
        {
            if (bb23 != null)
            {
                // The casts keep the low 8 bits; e.g. 300 becomes 44.
                bb23.LedSet(ledId, (byte)on, (byte)off);
            }            
        }        
    }
}
