/*
 * One-bit write-only field. SetOn and SetOff write 1 or 0 through SValue, and ForcedState syncs
 * the owning register before returning the cached value.
 */
namespace melvania.sc.HWCore
{
    public class CSRBitWO : CSRField
    {
        public CSRBitWO(CSRFieldSet _reg, string _name, int _offset)
            : base(_reg, _name, _offset, 1, AccessMode.WO)
        {
        }


        public bool ForcedState
        {
            get
            {
                register.Sync();
                return SValue == 1;
            }
        }

        public void SetOn()
        {
            SValue = 1;
        }
        public void SetOff()
        {
            SValue = 0;
        }


    }
}
