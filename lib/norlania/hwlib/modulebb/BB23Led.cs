/*
 * Exposes one LED of an IModuleBB23 as a blinking LED, passing on and off times cut to bytes to
 * LedSet; a null module is ignored.
 */
using norlania.hwlib.module;
using norlania.hwlib.unit;

namespace norlania.hwlib.modulebb
{
	public class BB23Led : IULedBlinking
	{
		private IModuleBB23 bb23;
		private byte ledId;

		public BB23Led(IModuleBB23 bb23, byte ledId)
		{
			this.bb23 = bb23;
			this.ledId = ledId;
		}

		public void SetLedState(int on, int off)
		{
			if (bb23 != null)
				bb23.LedSet(ledId, (byte)on, (byte)off);
		}
	}
}
