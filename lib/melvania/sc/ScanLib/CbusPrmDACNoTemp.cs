using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// this type parameter assumes that laser is implemented as a separate device on C-BUS
    /// the FBparent is type of FBLaser
    /// LB parameter splits to On and Adj
    /// </summary>
    public class CbusPrmDACNoTemp : CBUSHParameter
    {
        /// <summary>
        /// The mask is fixed at construction, and every converted value is ANDed with it. For
        /// example, with mask 0x0FF, a value of 0x1234 becomes 0x034.
        /// </summary>
        readonly int m_Mask;
        public CbusPrmDACNoTemp(CBUSParams _id, CBUSFunctionalBlock _fb,  int _offset, int _mask)
            : base(_id, _fb)
        {
            ParameterOffset = _offset;
            m_Mask = _mask;
        }

        protected override int _ConvertValue()
        {
            return DACBits(_SValue);
        }

        public int DACBits(int v)
        {
            return v & m_Mask;
        }
    }
}
