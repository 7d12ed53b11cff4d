using System;
using System.Linq;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Cbus command with retries
    /// </summary>
    public class CBUSCmd
    {
        /// <summary>
        /// Name of command for debugging
        /// </summary>
        public String name = "NONAME";
        /// <summary>
        /// control sections CBUS address alias for melvania.U05011  
        /// </summary>
        public ushort adr;
        /// <summary>
        /// control sections CBUS operation code
        /// </summary>
        public ushort op;
        /// <summary>
        /// control sections CBUS first operation argument
        /// </summary>
        public ushort arg0;
        /// <summary>
        /// control sections CBUS second operation argument
        /// </summary>
        public ushort arg1;
        /// <summary>
        /// Actual uint data to embedded controller
        /// </summary>
        public uint code;
        /// <summary>
        /// OUTPUT: Actual UInt back from CBUS command to embedded controller
        /// </summary>
        public uint ans;
        /// <summary>
        /// If the embedded controller returns busy, try maxretries times
        /// </summary>
         public int maxretries = 8;
        /// <summary>
        /// Status of last CBUS command
        /// </summary>
        public CBUSStatus status = CBUSStatus.Error;
         /// <summary>
        /// completion status of all CBUS commands
        /// </summary>

         public CBUSStatus resultstatus = CBUSStatus.Error;

        /// <summary>
        /// Number of retries required before a success
        /// </summary>
        public Int32 commandRetries;
        /// <summary>
        /// Number of waits on the status return
        /// </summary>
        public Int32 waitRetries;

        

            /// <summary>
        /// Constructor for CBUS command with retries
        /// </summary>
        /// <param name="_name">Name of command for debugging</param>
        /// <param name="_op">operation code</param>
        /// <param name="_arg0">operation first argument</param>
        /// <param name="_arg1">operation second argument</param>
        public CBUSCmd(String _name, UInt16 _op, Int32 _arg0, Int32 _arg1)
        {
            name = _name;
            adr = 0;
            op = _op;
            arg1 = (UInt16)_arg1;
            arg0 = (UInt16)_arg0;
            // arg0 and arg1 are cast to 16 bits here, but ComputeCode packs only their low 8 bits,
            // so 0x1234 is sent as 0x34.
            commandRetries = maxretries;
        }
        /// <summary>
        /// Force any Int32 to act as unsigned byte
        /// </summary>
        /// <param name="x">Any integer</param>
        /// <returns>The 8 LSB of the requested integer</returns>
        private static UInt32 b(int x) { return (uint)(x & 0xFF); }
        /// <summary>
        /// Compute uint to be sent over CBUS.
        /// Separated to method to allow for manipulating the code
        /// </summary>
        public void ComputeCode()
        {
            // An address of zero is only reported, not rejected. The code is still built and sent
            // with 0 in the low byte.
            if (adr == 0)
            {
                HWDebugging.DiagnosticMessage("Null CBUS Address in CBUScmd" + this.ToString());
            }
            // The word is laid out low to high as adr, op, arg0, arg1, one byte each. For example,
            // adr 0x12, op 0x34, arg0 0x56 and arg1 0x78 give 0x78563412.
            this.code = b(adr) | (b(op) << 8) | (b(arg0) << 16) | (b(arg1) << 24);
        }
        /// <summary>
        /// The combined argument shows arg0 as the low byte and arg1 as the high byte, which
        /// matches how CBUSop(adr, cmd, arg) splits a 16-bit argument.
        /// </summary>
        public override string ToString()
       { return string.Format
           ("Name ={0} CBUS[{1}={2},{3}={4}]({5},{6} = {7}) Status:{8} 0x{9:X8}=>0x{10:X4} retries(w/r) {11}:{12} ", 
            name, adr, (CBUS_A)adr, (CBUS_CMD)op, op,arg0,arg1, b(arg0) | b(arg1)<<8,
           resultstatus, code, 0xFFFF & ans,
            waitRetries, commandRetries);
       }
    }
}
