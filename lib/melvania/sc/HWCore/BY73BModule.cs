/*
 * Builds the BY73B variant of the BY7X module, choosing its XIL microcode file by board version,
 * accepting only T2 and T3, and creating its MCBSP register set.
 */
namespace melvania.sc.HWCore
{
    public class BY73BModule: BY7XModuleBase
    {
        public BY73BModule(BY73Version _ver, int _MaintCode): base (_ver, _MaintCode)
        {
        }

        /// <summary>
        /// Returns BY73 XIL microcode name.
        /// </summary>
        /// <returns></returns>
        protected override string GetXilMicroCodeName()
        {
            string ucode;
            bool FIFOCTR_Enabled = bFIFOCTR_Present; //read original flag, because it may be changed below.
            switch (MBoardVer)
            {

                // T2 and T3 share one microcode file; FIFOCTR support is set true only if the flag
                // read above was true, and otherwise left unchanged.
                case BY73Version.BY73_T2:
                case BY73Version.BY73_T3:
                 ucode = "BY73_D_v068_022.xil";
                    if (FIFOCTR_Enabled)
                        bFIFOCTR_Supported = true;
                    break;

                case BY73Version.BY7302:
                case BY73Version.BY73_T1:
                case BY73Version.BY73_TS:
                // Any other version, listed or not, throws, so no name is returned.
                default:
                    throw new System.ApplicationException("Incompatible BY73 Board version in BY73B");
            }
            return ucode;
        }
        /// <summary>
        /// Allocates BY73 MCBSP Registers. 
        /// </summary>
        protected override void CreateMCBspRegisters()
        {
            m_Registers = new MCBspRegistersBY(this, "MCBspRegisters", 4, false);
        }
    }
}
