/*
 * Gives typed access to the deflection module's embedded memory. Each EMBDeflection member's
 * numeric value is passed as the address to the inherited ReadEmb and WriteEmb calls.
 */
using melvania.sc.HWCore;
using melvania.lib;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.ScanStreaming;

namespace melvania.sc.Deflection
{
    public class EmbDeflection: EmbWrapper
    {
		public EmbDeflection(ICommunicationModule mm): base(mm) {}

        /// <summary>Accesses memory in proper format</summary>
        /// <param name="n">Variable</param>
        /// <returns>Linear memory value</returns>
        public uint this[EMBDeflection n]
        {
            get
            {
                return ReadEmb((uint)n);
            }
            set
            {
                WriteEmb((uint)n, value);
            }
        }
    }
}
