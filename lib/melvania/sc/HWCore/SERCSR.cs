/*
 * Serial control register for an ADC. The ADS62P4X variant lays out 16 bits as write data in bits
 * 0–7, register address in bits 8–14 and reset in bit 15, with received data in bits 0–7 and busy
 * in bit 15 on read.
 */
namespace melvania.sc.HWCore
{
	public abstract class SERCSR : ADCRegister
	{
		public CSRFieldWO XMT;
		public CSRFieldRO RCV;
		public CSRFieldWO REGADR;
		public CSRBitRO BSY;

		public SERCSR(ADCRegisters mm, string _name, int _offset) : 
			base(mm, _name, (uint)_offset)
		{
		}

	}

	public class SERCSR_ADS62P4X : SERCSR
	{
		public CSRBitWO RST;

		public SERCSR_ADS62P4X(ADCRegisters mm, string _name, int _offset) : 
			base(mm, _name, _offset)
		{
			XMT = new CSRFieldWO(this, "XMT", 0, 8);
			XMT.SValue = 0;

			RCV = new CSRFieldRO(this, "RCV", 0, 8);
		 
			REGADR = new CSRFieldWO(this, "REGADR", 8, 7);
			REGADR.SValue = 0;

			RST = new CSRBitWO(this, "RST", 15);
			RST.SValue = 0;

			BSY = new CSRBitRO(this, "BSY", 15);
		}
	}
}
