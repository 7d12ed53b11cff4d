#region Using Directives

using melvania.sc.HWCore;

#endregion Using Directives

namespace melvania.sc.HWCore
{
    public partial class XilTransport: IRegisterTransport
    {
        /// <summary>
        /// Registers are 16 bits wide. Every value read or written is clipped with MASK.
        /// </summary>
        private const uint    BITS = 16;
        private const uint    MASK = 0xFFFF;

        //---------------------------------------------------------
        // Variables:
        //
        //      USB         reference to USB object
        //      okLast      OK variable - not OK OS error occurred in last transaction/operation
        //
        IUSB0                USB;                   // reference to USB object
        /// <summary>
        /// Every RegRead, RegWrite and indexer access overwrites this flag, so ok and errorMessage
        /// describe only the most recent operation.
        /// </summary>
        private bool         okLast = false;        // OK variable - not OK if any error occurred in last transaction/operation
        #region ITransport Definitions

        bool traceStatus = false;

        #endregion ITransport Definitions
        
        //======================================================================
        // constructor
        //
        public   XilTransport(IUSB0 USB)
        {
            this.USB = USB;
        }

        // name of the transport
        public string       name
        {
            get
            {
                return "USB2XIL";
            }
        }

        //---------------------------------------------------------------
        // type of the transport
        //
        public TranasportType type
        {
            get
            {
                return TranasportType.REGISTER;
            }
        }

        //---------------------------------------------------------------
        // read regiter, 16 bits only
        //
        public bool RegRead(uint addr, ref uint data)
        {
            byte[] pkt = new byte[2];

            data = 0;
            // Vendor request 0x22 with wValue 0 and wIndex set to the register address. It
            // succeeds only if exactly 2 bytes come back.
            okLast = USB.ControlRead(0x22, 0, (int)addr, (uint)pkt.Length, pkt);
            // pkt is big end first
            for(int i = 1; i >= 0; i--)
            {
                uint d = pkt[i];
                d = d & 0xFF;
                data = (data<<8);
                data |= d;
            }
            data = data & MASK;

            return okLast;
        }

        public   bool         RegWrite(uint addr, uint data)
        {
            data &= MASK;
            byte[] pkt = new byte[2];

            // The value travels in wValue and the address in wIndex. The 2-byte payload is always
            // zero.
            okLast = USB.ControlWrite(0x22, (int)data, (int)addr, (uint)pkt.Length, pkt);

            return okLast;
        }

        //---------------------------------------------------------------
        // index operator. get/set values of the register
        // not OK - OS may return an error or other. Returns 0
        //
        public   uint         this[uint addr]
        {
            get
            {
                // A failed read leaves r at 0, because RegRead clears data first. Callers have to
                // check ok to tell a failure from a register that really holds 0.
                uint r = 0;

                okLast = RegRead(addr, ref r);

                return r;
            }
            set
            {
                okLast = RegWrite(addr, value);
            }
        }

        //---------------------------------------------------------------
        //
        public   bool           ok                 // OK variable - not OK OS error occurred in last transaction/operation
        {
            get { return okLast; }
        }
        public   string         errorMessage
        {
            get
            {
                if(!ok)
                {
                    return "ERROR" ;
                }
                return "OK";
            }
        }

        public   uint   registerSize
        {
            get
            {
                return BITS;
            }
        }

        public   uint   registerMask
        {
            get
            {
                return MASK;
            }
        }

        #region ITransport Members


        public bool traced
        {
            get
            {
                return traceStatus;
            }
            set
            {
                traceStatus = value;
            }
        }

        #endregion ITransport Members
    }
}
