/*
 * Chooses the FPGA microcode file for a BY73C board and creates its register set. The base
 * constructor calls CreateMCBspRegisters and may then load microcode, which calls
 * GetXilMicroCodeName. GetXilMicroCodeName maps MBoardVer to a file name and, when a FIFO counter
 * is present, marks it as supported. Unsupported versions throw.
 */
namespace melvania.sc.HWCore
{
//**********************************************************************************
// BY73C scanner module
//**********************************************************************************
using System;
using JetBrains.Annotations;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;


  public class BY73CModule : BY7YModuleBase
  {
   public override BY73Version MBoardVer{ get { return m_BoardVer; } }
   public BY73CModule(BY73Version _ver, int _MaintCode)
    : base(_ver,_MaintCode)
    {
     m_BoardVer = _ver;
    }

   protected override string GetXilMicroCodeName()
   {
    string microCodeName;
    // This method only ever sets bFIFOCTR_Supported to true. With no FIFO counter it leaves the
    // flag as it was.
    bool fifoFound = bFIFOCTR_Present;
    switch (MBoardVer)
    {
        case BY73Version.BY73_C:
            microCodeName = "BY73_D_v075_005.xil";
            if (fifoFound)
            {
                bFIFOCTR_Supported = true;
            }
            break;
        case BY73Version.BY73_T2:
            microCodeName = "BY73_D_v075_006.xil";
            if (fifoFound)
            {
                bFIFOCTR_Supported = true;
            }
            break;
        case BY73Version.BY7302_X:
            microCodeName = "BY73_D_v074_001.xil";
            if (fifoFound)
            {
                bFIFOCTR_Supported = true;
            }
            break;
        case BY73Version.BY7302:
        // The base ReloadMicrocode calls this outside its try block, so the exception reaches
        // RunReloadMicrocodeLoop. That loop retries eight times and then throws, unless emulation
        // mode is on.
        default:
            throw new ApplicationException("Incompatible BY73 Board version in BY73C");
   }

    return microCodeName;
   }

   protected override void CreateMCBspRegisters()
   {
    m_Registers = new MCBspRegistersBY(this, "MCBspRegisters", 4, false);
   }
  }
}
