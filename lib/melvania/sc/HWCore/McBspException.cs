using System;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// A register write on the MCBSP/SPI link that the hardware did not take.
    /// </summary>
    public class McBspException : ApplicationException
    {
        public McBspException(string message) : base(message) { }
    }
}
