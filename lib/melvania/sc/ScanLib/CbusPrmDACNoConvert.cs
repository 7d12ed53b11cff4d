/*
 * Defines a C-BUS parameter whose converted value is the stored raw value unchanged, and which
 * also carries two thermo register offsets and four coefficients for other code to read. The
 * constructors chain: the three-argument form sets only the parameter offset, the five-argument
 * form also replaces both thermo offsets, and the nine-argument form also replaces all four
 * coefficients.
 */
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// this type parameter assumes that laser is implemented as a separate device on C-BUS
    /// the FBparent is type of FBLaser
    /// Q_L parameter splits to Chamber / Power
    /// </summary>
    public class CbusPrmDACNoConvert : CBUSHParameter
    {
        /// <summary>
        /// Read-only views of the protected fields below, so subclasses can change the values while
        /// callers can only read them.
        /// </summary>
        public int ThermoBase { get { return ThermoBaseOffset; } }
        public int ThermoCSR { get { return ThermoCSROffset; } }
        public int CoT0 { get { return KT0; } }
        public int CoV0 { get { return KV0; } }
        public int CoA { get { return KA; } }
        public int CoB { get { return KB; } }

        protected int ThermoBaseOffset = 0x02;
        protected int ThermoCSROffset = 0x09;

        /// <summary>
        /// Defaults that stay in force unless the nine-argument constructor replaces them.
        /// </summary>
        protected int KT0 = 0x0080;
        protected int KV0 = 0x0001;
        protected int KA = 0x0010;
        protected int KB = 0x0100;

        public CbusPrmDACNoConvert(CBUSParams _id, CBUSFunctionalBlock _fb, int number)
            : base(_id, _fb)
        {
            ParameterOffset = number;
        }

        public CbusPrmDACNoConvert(CBUSParams _id, CBUSFunctionalBlock _fb, int number, int tbase, int tcsr)
            : base(_id, _fb)
        {
            ParameterOffset = number;
            ThermoBaseOffset = tbase;
            ThermoCSROffset = tcsr;
        }

        public CbusPrmDACNoConvert(CBUSParams _id, CBUSFunctionalBlock _fb, int number, int tbase, int tcsr, int _ct, int _cv, int _ca, int _cb)
            : this(_id, _fb, number, tbase, tcsr)
        {
            KA = _ca;
            KT0 = _ct;
            KV0 = _cv;
            KB = _cb;
        }

        /// <summary>
        /// No conversion happens: _SValue is returned as it is, with no mask or scaling.
        /// </summary>
        protected override int _ConvertValue()
        {
            return _SValue;
        }
    }
}
