/*
 * One-bit read-only field whose State is true when the bit read from hardware through HValue is 1.
 */
namespace melvania.sc.HWCore
{
    public class CSRBitRO : CSRField
    {
        public CSRBitRO(CSRFieldSet _reg, string _name, int _offset)
            : base(_reg, _name, _offset, 1, AccessMode.RO)
        {
        }
        public bool State
        {
            get
            {
                return HValue == 1;
            }
        }

    }
}
