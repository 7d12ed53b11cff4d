// ReSharper disable InconsistentNaming
namespace melvania.sc.HWCore
{
//******************************************************************************
// Common Registers for BA87_BX and BA87AX Standard Embedded Scanner
//******************************************************************************
using JetBrains.Annotations;

public class SERCSR_ADS424X : SERCSR
{
 /// <summary>
 /// XMT (write-only) and RCV (read-only) both cover bits 0 to 7, REGADR covers bits 8 to 15, and
 /// BSY is bit 15, so it shares its bit with REGADR's top bit.
 /// </summary>
 public SERCSR_ADS424X(ADCRegisters mm, string _name, int _offset) : base(mm, _name, _offset)
 {
  XMT = new CSRFieldWO(this, "XMT", 0, 8) { SValue = 0};
  RCV = new CSRFieldRO(this, "RCV", 0, 8);
  REGADR = new CSRFieldWO(this, "REGADR", 8, 8) { SValue = 0};
  BSY = new CSRBitRO(this, "BSY", 15);
 }
}


public class ADCRESET : ADCRegister
{
 public CSRBit[] RST;
 public ADCRESET(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (uint)_offset)
 {
  // RST[0] (bit 0, RSTAB) and RST[1] (bit 1, RSTCD) line up with sercsr[0] and sercsr[1] below,
  // and the constructor pairs them by index.
  RST = new CSRBit[2];
  RST[0] = new CSRBit(this, "RSTAB", 0) { SValue = 0};
  RST[1] = new CSRBit(this, "RSTCD", 1) { SValue = 0};
 }
}


public class BA88_CX_CommonRegisters : BA8X_Base_CommonRegisters
{
 [NotNull]
 public ADCRESET adcreset;

 public BA88_CX_CommonRegisters(LVDSModule _parent, string _name)
  : base(_parent, _name)
 {
  // adcreset and both sercsr entries have to exist before the adc_chips lines, because each chip
  // is built from one serial register, one reset bit and its index.
  adcreset = new ADCRESET(this, "ADCRESET", 13);
   sercsr = new SERCSR_ADS424X[2];
  sercsr[0] = new SERCSR_ADS424X(this, "SERABCSR", 14);
  sercsr[1] = new SERCSR_ADS424X(this, "SERCDCSR", 15);

  adc_chips[0] = new ADS424X(sercsr[0], adcreset.RST[0], 0);
  adc_chips[1] = new ADS424X(sercsr[1], adcreset.RST[1], 1);
 }
}

} // namespace melvania.sc.HWCore
