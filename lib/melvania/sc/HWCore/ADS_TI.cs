namespace melvania.sc.HWCore
{
    /// <summary>
    /// Serial-port access to a TI ADC chip. It tracks whether the chip is in write mode or readout
    /// mode, so the read/write mode register is written only when the mode has to change.
    /// </summary>
    public abstract class ADS_TI : I_ADS_TI
    {
        private const int maxWait = 1000; 

        protected SERCSR      sercsr;
        protected CSRField    rst;
        protected int         m_ChipN;
        protected bool        m_bInitialized;
        protected bool        m_bSerialReadout;

        public ADS_TI(SERCSR _sercsr, CSRField _rst, int _n)
        {
            sercsr    = _sercsr;
            rst       = _rst;
            m_bInitialized      = false;                    // not initialized yet
            m_bSerialReadout    = false;
            m_ChipN             = _n;
        }

        public virtual bool Init()                          // initialize including entering the serial default mode (write)
        {
            bool ret = true;
            // Pulses the reset line 1 then 0. After a reset the chip is in write mode, which is
            // why the tracked mode is set to write.
            rst.ForcedValue  = 1;                           // reset line is active
            m_bInitialized   = true;                        // now it's initialized
            m_bSerialReadout = false;                       // default mode-write mode
            rst.ForcedValue  = 0;                           // reset line is not active

            return ret;
        }

        public bool WriteReg(uint a, uint d)
        {
            SetWrite();
            return RegWrite(a, d);
        }

        public int ReadReg(uint a)
        {
            SetRead();

            return RegRead(a);
        }

        /// <summary>
        /// probably should be mode while working and without this
        /// </summary>
        /// <returns></returns>
        public abstract bool ADCphasePrep1();       // bp-BeginPhase routine for press=00

        public abstract bool ADCworkPrep1();        // bp-BeginPhase routine for press=11

        // cr-CheckReg (Passes Through 0xFF of Test pattern)
        public abstract bool ADCchkReg();

        #region Private/Protected
        /// <summary>
        /// reset the chip - normally needed only for the first time
        /// </summary>
        protected void Rst()
        {
            if(! m_bInitialized)
                Init();
        }

        protected void SetRead()                        // make sure the chip acts in readout mode
        {
            Rst();
            if(!m_bSerialReadout)
            {
                // This calls the raw RegWrite rather than WriteReg, so the mode switch does not
                // recurse back into SetWrite.
                RegWrite((uint)ADS424X.reg.RWM, 1);        // now it should turn into read mode
                m_bSerialReadout = true;
            }
        }

        protected void SetWrite()                       // make sure the chip acts in write mode
        {
            Rst();
            if(m_bSerialReadout)
            {
                RegWrite((uint)ADS424X.reg.RWM, 0);        // now it should turn into write mode
                m_bSerialReadout = false;
            }
        }

        protected bool RegWrite(uint a, uint d)
        {
            bool ok = true;

            // The serial port carries 8 bits of address and 8 bits of data. Anything above that is
            // dropped.
            sercsr.REGADR.SValue = a & 0xff;       // address
            sercsr.XMT.SValue    = d & 0xff;       // data
            sercsr.Sync();
            int c= maxWait;
            // Busy-polls up to 1000 times without any delay, so the real timeout depends on how
            // long each hardware read of BSY takes.
            for( ; (sercsr.BSY.HValue != 0) && (c > 0); c--)                   // 1-busy, 0-not busy
            {
            }
            if(c <= 0)
                ok = false;
            return ok;
        }

        protected int RegRead(uint a)
        {
            bool ok     = true;            // OK variable - not OK if any error occurred in last transaction/operation

            // -1 on timeout is kept apart from every valid register value, which is always in the
            // range 0..255.
            int  regval = -1;

            sercsr.REGADR.SValue = a & 0xff;                    // address
            sercsr.XMT.SValue = 0;                              // data
            sercsr.Sync();
            int c = maxWait;
            for( ; (sercsr.BSY.HValue != 0) && (c > 0); c--)    // 1-busy, 0-not busy
            {
            }
            if(c <= 0)
                ok = false;
 
            if(ok)
                regval = (int)sercsr.RCV.PValue & 0xff;         // last received data

            return regval;
        }
        #endregion Private/Protected
    }
}
