/*
 * Single-bit read/write field. State reads the cached software value, and ForcedState syncs the
 * owning register first. SetOn and SetOff write 1 or 0 through the base SValue setter.
 */
namespace melvania.sc.HWCore
{
    public class CSRBit : CSRField
    {
        public CSRBit(CSRFieldSet _reg, string _name, int _offset)
            : base(_reg, _name, _offset, 1, AccessMode.RW)
        {
        }



        public bool State
        {
            get
            {
                return SValue == 1;
            }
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
