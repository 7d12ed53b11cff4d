/*
 * Caches smart-battery registers read through a BatteryTransport. BatteryRegisters creates one
 * BatteryRegister per register number, and each register adds itself to m_regs. Reading v returns
 * the cached value while it is younger than the register's expiry; otherwise it reads the register
 * again through the transport.
 */
using System;
using System.Collections;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
    public class BatteryRegisters
    {
        /// <summary>
        /// Expiry times are in seconds: 5 s for most registers, and 1000 s for MaxError,
        /// DesignCapacity, FullCapacity and CycleCount.
        /// </summary>
        private const double Tshort = 5.0;
        private const double Tlong = 1000.0;
        public BatteryTransport m_transport;

        /// <summary>
        /// Holds 17 registers, numbered 0 to 16, in the order they are constructed.
        /// </summary>
        public ArrayList m_regs;


        public BatteryRegister OK;
        public BatteryRegister RemainingCapacity;
        public BatteryRegister Current;
        public BatteryRegister TimeToEmpty;
        public BatteryRegister TimeToEmptyX;
        public BatteryRegister Status;
        public BatteryRegister MFGdate; //not important - date of production of battery
        public BatteryRegister SN; //Serial Number
        public BatteryRegister MaxError;
        public BatteryRegister Temperature;
        public BatteryRegister Voltage;
        public BatteryRegister CurrentX;
        public BatteryRegister DesignCapacity; //capasity in new battery
        public BatteryRegister FullCapacity;//capasity fully charged battery
        public BatteryRegister CycleCount;
        public BatteryRegister Gauge;  // Fuel gauge
        public BatteryRegister BatteryMode;


        public BatteryRegisters(BatteryTransport _transport)
        {
            // The transport and the list must exist before any register is built, because each
            // register constructor copies the transport and appends itself to m_regs.
            m_transport = _transport;
            m_regs = new ArrayList();
            OK =
              new BatteryRegister(this, 0, Tshort, "OK", "Battery connected?");
            RemainingCapacity =
                new BatteryRegister(this, 1, Tshort, "RemainingCapacity", "Remaining energy in the battery (10mWh units)");
            Current =
                 new BatteryRegister(this, 2, Tshort, "Current", "non-averaged battery current (+/- mA)");
            TimeToEmpty = new BatteryRegister(this, 3, Tshort, "TimeToEmpty", "Estimated minutes of operation left (without averaging)");
            TimeToEmptyX = new BatteryRegister(this, 4, Tshort, "TimeToEmptyX", "Estimated minutes of operation left (based on average current)");
            Status =
                new BatteryRegister(this, 5, Tshort, "Status", "Battery status register");
            MFGdate =
                new BatteryRegister(this, 6, Tshort, "MFGdate", "The date when this battery was manufactured");
            SN =
                  new BatteryRegister(this, 7, Tshort, "SN", "Battery Serial Number");
            MaxError =
                new BatteryRegister(this, 8, Tlong, "MaxError", "expected margin of error (percent)");
            Temperature =
                  new BatteryRegister(this, 9, Tshort, "Temperature", "Kelvin temperature (0.1K)");
            Voltage =
                new BatteryRegister(this, 10, Tshort, "Voltage", "Battery voltage (mV)");
            CurrentX =
                  new BatteryRegister(this, 11, Tshort, "CurrentX", "Average battery current (+/- mA)");
            DesignCapacity =
                new BatteryRegister(this, 12, Tlong, "DesignCapacity", "capacity of a new  battery (10mWh units)");
            FullCapacity =
                new BatteryRegister(this, 13, Tlong, "FullCapacity", "Full charge capacity of the battery (10mWh units)");
            CycleCount =
                new BatteryRegister(this, 14, Tlong, "CycleCount", "The number of cycles the battery has experienced");
            Gauge =
                  new BatteryRegister(this, 15, Tshort, "Gauge", "Fuel gauge (percent)");
            BatteryMode =
                new BatteryRegister(this, 16, Tshort, "BatteryMode", "Battery Mode register");
        }
    }

    public class BatteryRegister
    {
        protected BatteryTransport m_transport;
        protected int m_regN;
        protected TimeSpan m_expirationTime; // if reading is older than expiration time, it is invalidated
        protected string m_name;
        protected string m_description;

        /// <summary>
        /// m_d is 0 whenever the last read failed. m_time changes only on a successful read, and
        /// m_valid starts false, so the first access to v always reads.
        /// </summary>
        protected int m_d;
        protected bool m_valid;
        protected DateTime m_time;
        public BatteryRegister(BatteryRegisters _parent
            , int _regN
            , double _expirationTime
             , string _name
            , string _description
            )
        {
            m_transport = _parent.m_transport;
            _parent.m_regs.Add(this);
            m_regN = _regN;
            m_expirationTime = TimeSpan.FromSeconds(_expirationTime);
            m_valid = false;
            m_time = DateTime.Now;

            m_name = _name;
            m_description = _description;
        }
        public int v
        {
            get
            {
                // Example: with a 5 s expiry, a value read at t=0 is returned from the cache at
                // t=3 s and read again at t=6 s. A failed read leaves the register invalid, so
                // every access retries and returns 0.
                if (!IsValid())
                    Refresh();
                return m_d;
            }
        }
        public int Num
        {
            get
            {
                return m_regN;
            }
          }
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string Description
        {
            get
            {
                return m_description;
            }
        }

        /// <summary>
        /// Forces the next access to v to read the register again.
        /// </summary>
        public void Invalidate()
        {
            m_valid = false;
        }

        public virtual void Refresh()
        {
            int v;
            // When the transport is not Ok, the register is treated as a failed read and no
            // command is sent.
            if (m_transport.Ok)
                v = m_transport.ReadReg(m_regN);
            else
                v = -1;
            if (v < 0)
            {
                m_d = 0;
                m_valid = false;
                return;
            }

            m_d = v;
            m_valid = true;
            m_time = DateTime.Now;
        }
        protected bool IsValid()
        {
            if (!m_valid)
                return false;
            // A reading exactly as old as the expiry counts as expired.
            TimeSpan t = DateTime.Now - m_time;
            if (t < m_expirationTime)
                return true;

            return false;
        }
    }
}
