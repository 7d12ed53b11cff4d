/*
 * Describes one bit field inside a CSRFieldSet register: offset and length give a mask, and the
 * field keeps its own copy of the last value software wrote. Writes go through SValue, which
 * checks access and range, stores _SValue and notifies the register via SetFieldSValue.
 * ForcedValue also resets and syncs the register right after storing. Reads depend on access mode:
 * RO fields extract their bits from the register's hardware values, while other readable modes
 * return the cached SValue, optionally compared with hardware in forced read mode. Most problems
 * are only logged as HWDebugging diagnostics. Reading a WO or NONE field through HValue throws,
 * and so does forcing a value into an RO or NONE field.
 */
using System;

using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class CSRField
    {
        /// <summary>
        /// Owning register; the constructor adds this field to it through AddToSet.
        /// </summary>
        internal CSRFieldSet register;

        /// <summary>
        /// Bit position of the field's lowest bit within the register.
        /// </summary>
        internal int offset;

        /// <summary>
        /// the length of its value range in bits
        /// </summary>
        protected int fieldlength;

        /// <summary>
        /// ValueMask has the low fieldlength bits set; _RegisterMask is the same mask shifted up by
        /// offset.
        /// </summary>
        protected uint ValueMask;

        protected uint _RegisterMask;
       
        
        public int Length
        {
            get
            {
                return fieldlength;
            }
        }

        public bool HasSValue
        {
            get
            {
                return _HasSValue;
            }
        }

        /// <summary>
        /// Last value software wrote; _HasSValue stays false until the first SValue write.
        /// </summary>
        internal uint _SValue;

        protected bool _HasSValue;

        public string Name;

        protected AccessMode m_access;

        public string FullName => this.register.FullName + "/" + this.Name;

        internal AccessMode Access
        {
            get
            {
                return this.m_access;
            }
        }

        internal uint RegisterMask
        {
            get
            {
                return this._RegisterMask;
            }
        }

        /// <summary>
        /// When true, each SValue write logs the old and new values.
        /// </summary>
        public bool m_TraceSet;


        /// <param name="_offset">offset in bit</param>
        /// <param name="_len">value bits</param>
        internal CSRField(CSRFieldSet _r, string _name, int _offset, int _len, AccessMode _mode)
        {
            offset = _offset;
            register = _r;
            fieldlength = _len;
            // Example: length 4 at offset 3 gives ValueMask 0xF and register mask 0x78. Both masks
            // are cut to 16 bits. A length of 0 makes a shift by 32, which C# reduces to a shift
            // of 0, so the mask becomes 0xFFFF.
            ValueMask = (ushort)(uint.MaxValue >> 32 - fieldlength);
            _RegisterMask = (ushort)(ValueMask << offset);
            Name = _name;
            m_access = _mode;
            // AddToSet is called last, after all fields are set. As a virtual call from a
            // constructor, an override runs before the subclass constructor body.
            AddToSet();
        }

        protected virtual void AddToSet()
        {
            register.Add(this);
        }

		/// <summary>
		/// Public form that defaults the access mode to RW.
		/// </summary>
		public CSRField(CSRFieldSet _r, string _name, int _offset, int _len):this(_r, _name, _offset, _len, AccessMode.RW)
		{            
        }


        /// <summary>
        /// Warns without rejecting when a value has bits outside ValueMask; for example, 0x1F on a
        /// 4-bit field logs a diagnostic, and SValue still stores it.
        /// </summary>
        protected virtual void VerifyValue(uint _val)
        {
            if (((int)_val & ~((int)ValueMask)) != 0)
                HWDebugging.DiagnosticMessage(string.Format("CSRField: Value does not match mask {1} - {0:X}\r", _val, FullName));
        }

        /// <summary>
        /// Both access checks only log a diagnostic; the access itself goes on.
        /// </summary>
        private void CheckWriteAccess(string from)
        {
            if (m_access != AccessMode.RW && m_access != AccessMode.WO)
                HWDebugging.DiagnosticMessage(string.Format("Write Access not Allowed in {0} for {1}", FullName, from));
        }
        private void CheckReadAccess(string from)
        {
            if (m_access != AccessMode.RW && m_access != AccessMode.RO)
                HWDebugging.DiagnosticMessage(string.Format("Read Access not Allowed in {0} for {1}", FullName, from));
        }
        /// <summary>
        /// RO fields report the hardware bits, RW and IGNORE report the cached software value, and
        /// any other mode gives "#NONE".
        /// </summary>
        public string StringValue
        {
            get
            {
                switch (m_access)
                {
                    case AccessMode.RO:
                        return _HValue.ToString();
                    case AccessMode.RW:
                    case AccessMode.IGNORE:
                        return _SValue.ToString();
                    default:
                        return "#NONE";
                }
            }
        }

        /// <summary>
        /// Extracts the field from the register's HValue; for example, register 0x58 with mask 0x78
        /// at offset 3 gives 0xB.
        /// </summary>
        protected uint _HValue
        {
            get
            {
                CheckReadAccess("HValue.get");
                return (register.HValue & _RegisterMask) >> offset;
            }
        }

        /// <summary>
        /// Same extraction from the register's PValue.
        /// </summary>
        protected uint _PValue
        {
            get
            {
                CheckReadAccess("PValue.get");
                return (register.PValue & _RegisterMask) >> offset;
            }
        }

        /// <summary>
        /// Same extraction from the register's HResult, kept to 16 bits.
        /// </summary>
        public ushort HResult
        {
            get
            {
                CheckReadAccess("HResult.get");
                return (ushort)(65535U & (register.HResult & _RegisterMask) >> offset);
            }
        }

        /// <summary>
        /// WO and NONE throw, and RO reads the register bits. Every other mode returns the cached
        /// SValue, after warning if the register is not synchronized or, in forced read mode,
        /// comparing the cache with hardware.
        /// </summary>
        public uint HValue
        {
            get
            {
                if (Access == AccessMode.WO || Access == AccessMode.NONE)
                    throw new ApplicationException(string.Format("Attempt to read from non Readable Field {0} AccessMode: {1}", FullName, Access));

                if (m_access == AccessMode.RO)
                    return _HValue;

                CheckReadAccess("HValue.get");

                if (!register.IsSynchronized)
                    HWDebugging.DiagnosticMessage(string.Format("HValue not synchronized in RW {0}", FullName));
                else if (HWDebugging.Trace.ForcedReadMode)
                    ForcedCheckSValue();
                // For non-RO fields this is the software copy, not a fresh hardware read.
                return SValue;
            }
        }

        /// <summary>
        /// The getter logs when nothing has been written yet but still returns _SValue, which is
        /// then 0 unless it was set directly.
        /// </summary>
        public virtual uint SValue
        {
            get
            {
                CheckWriteAccess("SValue.get");
                if (!_HasSValue)
                    HWDebugging.DiagnosticMessage(string.Format("No SValue in {0}", FullName));
                else if (HWDebugging.Trace.ForcedReadMode)
                    ForcedCheckSValue();
                return _SValue;
            }
            set
            {
                if (m_TraceSet)
                    HWEnv.WriteLine("TraceSet {0} in {1} Old {2} New {3}", Name, FullName, _SValue, value);
                CheckWriteAccess("SValue.set");
                VerifyValue(value);
                _SValue = value;
                // SetFieldSValue is called before _HasSValue is set, so on a first write the
                // register still sees HasSValue false.
                register.SetFieldSValue(this);
                _HasSValue = true;
            }
        }

        /// <summary>
        /// RO fields return bits of the register's PValue. RW fields warn when unsynchronized or
        /// compare in forced read mode. Every non-RO field returns the cached SValue.
        /// </summary>
        public uint PValue
        {
            get
            {
                if (m_access == AccessMode.RO)
                    return _PValue;


                CheckReadAccess("HValue.get");

                if (m_access == AccessMode.RW)
                {
                    if (!register.IsSynchronized)
                        HWDebugging.DiagnosticMessage(string.Format("HValue not synchronized in RW {0}", FullName));
                    else if (HWDebugging.Trace.ForcedReadMode)
                        ForcedCheckSValue();
                }
                return SValue;

			}
        }

        /// <summary>
        /// Reports only when the register is synchronized and the hardware bits differ from the
        /// cached value; it changes neither.
        /// </summary>
        private void ForcedCheckSValue()
        {
            uint hardwareValue = _HValue;
            if ((int)hardwareValue == (int)_SValue || !register.IsSynchronized)
                return;
            HWDebugging.DiagnosticMessage(string.Format("Synchronized SValue does not match in {0}; SValue = {1}, HValue = {2}", FullName, _SValue, hardwareValue));
        }

        /// <summary>
        /// The getter syncs the register before reading. RO fields then return fresh bits; RW
        /// fields still return the cached value.
        /// </summary>
        public ushort ForcedValue
        {
            get
            {
                register.Sync();
                return (ushort)HValue;
            }
            set
            {
                if (Access == AccessMode.RO || Access == AccessMode.NONE)
                    throw new ApplicationException(string.Format("Attempt to write to non Writable Field {0} AccessMode: {1}", FullName, Access));
                // The old value is captured only for the trace line.
                uint sValue = _SValue;
                if (HWDebugging.Trace.trace)
                    HWEnv.WriteLine(string.Format(" ForcedValue in {0}, old value {1} set={3}, new value {2}", FullName, sValue, value, _HasSValue));
                // Unlike a plain SValue write, a forced write is followed at once by Reset and
                // Sync of the owning register.
                SValue = (uint)value;
                register.Reset();
                register.Sync();
            }
        }
    }
}
