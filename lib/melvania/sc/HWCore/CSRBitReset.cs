/*
 * One-bit field software can only clear: writing 1 throws, and any other value, such as 2, is
 * stored as 0.
 */
using System;

namespace melvania.sc.HWCore
{
    public class CSRBitReset : CSRField
    {
        public CSRBitReset(CSRFieldSet _reg, string _name, int _offset)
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
        public override uint SValue
        {
            set
            {
                if (value == 1) throw new ApplicationException(" Attempt to write to Reset/RO Bit");
                else base.SValue = 0;
            }
        }

        public void Reset()
        {
            // Reset skips the SValue setter, so no trace, mask check or SetFieldSValue call runs
            // before Sync.
            _SValue = 0;
            register.Sync();
        }

    }
}
