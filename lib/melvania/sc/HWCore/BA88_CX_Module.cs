/*
 * Builds the register set for the BA88 C7 board family and picks its FPGA microcode images.
 * BA88_CX_Module overrides CreateCommonRegisters to create BA88_CX_CommonRegisters with itself as
 * parent. BA88_C7_Module's GetMicrocode maps m_BoardVer to a conversion image (XilConv) and a dump
 * image (XilDump), both read from embedded code resources. Every branch loads the same dump image,
 * and GetDumpModeMicrocodeName returns that same file name whatever the version.
 */
namespace melvania.sc.HWCore
{
//************************************************************************************************
//  BA88C Module, including image dump microcode
//************************************************************************************************
using JetBrains.Annotations;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;


 // ==========================================================================
 // BA88_CX_MODULE = BA87AX or BA88_CX
 // ==========================================================================

 public abstract class BA88_CX_Module : BA_BBUS_Module
 // ==========================================================================
 {
  protected BA88_CX_Module(IMCBspModule m, BAVersion _ver, string _name)
   : base(m, _ver, _name)
  {
  }

  // --------------------------------------------------------------------------
  protected override void CreateCommonRegisters()
  // --------------------------------------------------------------------------
  {
   // The registers are created with this module as their parent.
   _RegistersCommon = new BA88_CX_CommonRegisters(this, "BA88_CX_CommonRegisters");
   _RegistersCommon.ListAll(0x20);
  }
 }

 // ==========================================================================
 // BA88_C7_Module
 // ==========================================================================

 public class BA88_C7_Module : BA88_CX_Module
 // ==========================================================================
 {
  public BA88_C7_Module(IMCBspModule m, BAVersion _ver)
   : base(m, _ver, "Module_BA88_C7")
  {
  }

  // --------------------------------------------------------------------------
  protected override void GetMicrocode()
  // --------------------------------------------------------------------------
  {
   // BA8X_P0 and BA8801 share v114_005, P1 takes v114_004 and P2 takes v114_006. Any other version
   // falls back to the BA87 C7 image v112_035.
   switch (m_BoardVer)
   {
    case BAVersion.BA8X_P0:
    case BAVersion.BA8801:
     XilConv = CommunicationModuleHelper.ReadCodeResource("BA88_C7_v114_005.xil");
     XilDump = CommunicationModuleHelper.ReadCodeResource("BA87_D_v100_030.xil");
     break;

    case BAVersion.BA8X_P1:
     XilConv = CommunicationModuleHelper.ReadCodeResource("BA88_C7_v114_004.xil");
     XilDump = CommunicationModuleHelper.ReadCodeResource("BA87_D_v100_030.xil");
     break;

    case BAVersion.BA8X_P2:
     XilConv = CommunicationModuleHelper.ReadCodeResource("BA88_C7_v114_006.xil");
     XilDump = CommunicationModuleHelper.ReadCodeResource("BA87_D_v100_030.xil");
     break;

    default:
     XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_035.xil");
     XilDump = CommunicationModuleHelper.ReadCodeResource("BA87_D_v100_030.xil");
     break;
   }
  }

  public override string GetDumpModeMicrocodeName()
  {
    // The BA87 labels fall through into default, so every version gets the same dump file name
    // that GetMicrocode loads into XilDump.
    switch (m_BoardVer)
    {
        case BAVersion.BA87_T0:
        case BAVersion.BA87_T1:
        case BAVersion.BA87_T2:
        default:
            return "BA87_D_v100_030.xil";
  }
 }
 }

}
