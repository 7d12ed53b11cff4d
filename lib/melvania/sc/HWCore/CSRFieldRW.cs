/*
 * Multi-bit read/write field; reads return the cached software value.
 */
namespace melvania.sc.HWCore
{
    public class CSRFieldRW : CSRField
    {
        public CSRFieldRW(CSRFieldSet _reg, string _name, int _offset, int _len)
            : base(_reg, _name, _offset, _len, AccessMode.RW)
        {
        }

    }
}
