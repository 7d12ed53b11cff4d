/*
 * Write-only multi-bit field; reading it through HValue throws.
 */
namespace melvania.sc.HWCore
{
    public class CSRFieldWO : CSRField
    {
        public CSRFieldWO(CSRFieldSet _reg, string _name, int _offset, int _len)
            : base(_reg, _name, _offset, _len, AccessMode.WO)
        {
        }
    }
}
