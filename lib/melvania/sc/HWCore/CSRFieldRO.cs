/*
 * Read-only multi-bit field; ForcedValue writes throw, and SValue writes only log a diagnostic.
 */
namespace melvania.sc.HWCore
{
    public class CSRFieldRO : CSRField
    {
        public CSRFieldRO(CSRFieldSet _reg, string _name, int _offset, int _len)
            : base(_reg, _name, _offset, _len, AccessMode.RO)
        {
        }
    }
}
