/*
 * Joins an 8-bit high register and a 16-bit low register into one 24-bit value. Value24 reads and
 * writes _Low16 and _High8, HValue24 combines the getter-only _Low16H and _High8H, and Sync pushes
 * the low part before the high part.
 */
using System;

namespace melvania.sc.HWCore
{
    /*
     * 24 bit register transport
     */
    public class Register24
    {
        protected IRegisterHigh m_high;
        protected IRegisterLow m_low;

        protected string m_name;
        public string Name { get { return m_name; } }

        public Register24(string _name,IRegisterHigh _h,IRegisterLow _l)
        {
            this.m_name=_name;
            this.m_high=_h;
            this.m_low=_l;
        }

        public UInt32 Value24
        {
            get { UInt32 l16=m_low._Low16, h8=m_high._High8;
                return (l16|(h8<<16));
            }
            // 0x123456 splits into 0x3456 low and 0x12 high; bits above 23 are dropped.
            set
            {
                m_low._Low16=(UInt16)(value&0xffff);
                m_high._High8=(Byte)((value&0xff0000)>>16);
            }
        }

        public UInt32 HValue24
        {
            get { UInt32 l16=m_low._Low16H,h8=m_high._High8H;
                return (l16|(h8<<16));
            }
        }

        public void Sync()
        {
            ((MCBspRegister)m_low).Sync();
            ((MCBspRegister)m_high).Sync();
        }
    }
}
