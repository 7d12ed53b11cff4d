using System;
using System.Collections.Generic;

namespace melvania.sc.HWCore
{
    // The rest of the XIL register transport: the register range, checked and packet writes,
    // and the names of the addresses.
    public partial class XilTransport
    {
        private const uint MINREG = 0;
        private const uint MAXREG = 31;     // XIL registers sit below the SPI space (0x20)

        private readonly Dictionary<uint, string> addressNames = new Dictionary<uint, string>();

        public uint minReg { get { return MINREG; } }
        public uint maxReg { get { return MAXREG; } }

        public bool IsAccessible(uint addr)
        {
            return (addr >= minReg) && (addr <= maxReg);
        }

        /// <summary>
        /// Writes, then reads the register back into data; true when both went through and the
        /// value read is the value written.
        /// </summary>
        public bool RegWriteWithCheck(uint addr, ref uint data)
        {
            uint written = data & MASK;
            if (!RegWrite(addr, written))
                return false;
            if (!RegRead(addr, ref data))
                return false;
            okLast = (data == written);
            return okLast;
        }

        /// <summary>
        /// Sends l bytes of p to the register as consecutive 16-bit words, low byte first.
        /// </summary>
        public bool RegWritePkt(uint addr, Byte[] p, uint l)
        {
            bool rv = true;
            for (uint i = 0; rv && i < l; i += 2)
                rv = RegWrite(addr, (uint)(p[i] | ((i + 1 < l) ? p[i + 1] << 8 : 0)));
            return rv;
        }

        /// <summary>
        /// As RegWritePkt, with the two bytes of each word exchanged (high byte first).
        /// </summary>
        public bool RegWritePktSwap(uint addr, Byte[] p, uint l)
        {
            bool rv = true;
            for (uint i = 0; rv && i < l; i += 2)
                rv = RegWrite(addr, (uint)((p[i] << 8) | ((i + 1 < l) ? p[i + 1] : 0)));
            return rv;
        }

        public string GetAddressName(uint addr)
        {
            string name;
            return addressNames.TryGetValue(addr, out name) ? name : string.Format("0x{0:X2}", addr);
        }

        public void SetAddressName(UInt32 addr, String name)
        {
            addressNames[addr] = name;
        }
    }
}
