using System;
using System.Collections.Generic;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Register transport over a module's MCBSP helper: 16-bit registers 0x00..0xFF (XIL below
    /// 0x20, SPI above), packets as group writes.
    /// </summary>
    public class MCBSPTransport : IRegisterTransport
    {
        private const uint MASK = 0xFFFF;
        private readonly IMCBSPHelper m_MCBsp;
        private readonly Dictionary<uint, string> addressNames = new Dictionary<uint, string>();
        private bool okLast = true;

        public MCBSPTransport(IMCBSPHelper mcbsp)
        {
            m_MCBsp = mcbsp;
        }

        public string name { get { return "MCBSP"; } }
        public TranasportType type { get { return TranasportType.REGISTER; } }
        public uint registerSize { get { return 16; } }
        public uint registerMask { get { return MASK; } }
        public uint minReg { get { return 0; } }
        public uint maxReg { get { return 0xFF; } }
        public bool ok { get { return okLast; } }
        public string errorMessage { get { return ok ? "OK" : "ERROR"; } }
        public bool traced { get; set; }

        public bool RegRead(uint addr, ref uint data)
        {
            data = m_MCBsp.SpiRead(addr);
            return okLast = true;
        }

        public bool RegWrite(uint addr, uint data)
        {
            return okLast = m_MCBsp.SpiWrite(addr, (ushort)(data & MASK));
        }

        public uint this[uint addr]
        {
            get { uint d = 0; RegRead(addr, ref d); return d; }
            set { RegWrite(addr, value); }
        }

        public bool RegWriteWithCheck(uint addr, ref uint data)
        {
            ushort rb = 0;
            ushort d = (ushort)(data & MASK);
            okLast = m_MCBsp.SpiWriteReadBack(addr, d, ref rb);
            data = rb;
            return okLast && rb == d;
        }

        public bool RegWritePkt(uint addr, Byte[] p, uint l)
        {
            return okLast = m_MCBsp.SpiGroupWrite(addr, p, l);
        }

        public bool RegWritePktSwap(uint addr, Byte[] p, uint l)
        {
            return okLast = m_MCBsp.SpiGroupWriteSwap(addr, p, l);
        }

        public bool IsAccessible(uint addr)
        {
            return addr >= minReg && addr <= maxReg;
        }

        public string GetAddressName(uint addr)
        {
            string s;
            return addressNames.TryGetValue(addr, out s) ? s : string.Format("0x{0:X2}", addr);
        }

        public void SetAddressName(UInt32 addr, String name)
        {
            addressNames[addr] = name;
        }
    }
}
