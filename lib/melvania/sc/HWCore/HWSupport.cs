/*
 * Holds one process-wide MCBSP helper and switches global hardware trace flags. Initialize must
 * run before EmbRead, which reads an EMB register through the helper unless emulation mode is on,
 * when it returns 0.
 */
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class HWSupport
    {
        public static IMCBSPHelper mcbsp;
        /// <summary>
        /// A null module leaves mcbsp unchanged.
        /// </summary>
        public static void Initialize(ICommunicationModule mm)
        {
            // Every communication module reaches the EMB registers through its Emb.
            if (mm != null)
            {
                mcbsp = new MCBspUSB(mm.Emb);
            }
        }
        public static void tracesOff()
        {
            melvania.lib.HWEnv.HWDebugging.Trace.CheckSPIOP = false;
            melvania.lib.HWEnv.HWDebugging.Trace.SPItrace = false;
            melvania.lib.HWEnv.HWDebugging.Trace.EMBtrace = false;
            melvania.lib.HWEnv.HWDebugging.Trace.CheckCBUSXMT = false;
        }

        public static void tracesOn()
        {
            melvania.lib.HWEnv.HWDebugging.Trace.CheckSPIOP = true;
            melvania.lib.HWEnv.HWDebugging.Trace.SPItrace = true;
            // EMB tracing stays off in both modes; CBUSTrace is turned on here, but tracesOff
            // leaves it as it is.
            melvania.lib.HWEnv.HWDebugging.Trace.EMBtrace = false;
            melvania.lib.HWEnv.HWDebugging.Trace.CheckCBUSXMT = true;
            melvania.lib.HWEnv.HWDebugging.Trace.CBUSTrace = true;
        }

        public static uint EmbRead(EMB adr)
        {
            if (!HWDebugging.EmulationMode)
            {
                return mcbsp.Emb[adr];
            }
            else
                return 0;
        }
    }
}
