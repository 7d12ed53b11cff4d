using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// uC for dual-mode version (with PCA range >190)
	/// </summary>
	/// THIS MUST BE A DUAL MODE MICROCODE
	public class BA87_C7_Module : BA87_CX_Module
	{
		public BA87_C7_Module(IMCBspModule m, BAVersion _ver) : base(m,_ver, "Module_BA87_C7") { }

        protected override void GetMicrocode()
        {
			 // The dump-mode microcode is the same for every board revision.
			 XilDump = CommunicationModuleHelper.ReadCodeResource("BA87_D_v100_030.xil");
			
			switch (m_BoardVer)
			{

				case BAVersion.BA87_T0:
				case BAVersion.BA87_T1:
				case BAVersion.BA87_T2:
					XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_035.xil");
					break;

				case BAVersion.BA87_P0: //                       12ffr Fluorescence optimized 79 range
					XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_040.xil");
					break;

				case BAVersion.BA87_P1: //                       12ffr This is the LVDS skew fix
					XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_041.xil");
					break;

				case BAVersion.BA87_P2: //                       12ffr Release 80 range               
					XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_042.xil");
					break;

				case BAVersion.BA87_R0: //                       12ffr This is 64k line version
					XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_064.xil");
					break;

				case BAVersion.BA87_R1: //                       12ffr This is 64k line with extra line end decode and pipe for better synmmetry
					XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_065.xil");
					break;

				case BAVersion.BA87_R2: //                       16-mar-09 64k line with extra line end decode and pipe for better synmmetry (with channel delay calibration)
					XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_066.xil");
					break;

				// Revisions not listed fall back to the same microcode as T0 to T2.
				default:
					XilConv = CommunicationModuleHelper.ReadCodeResource("BA87_C7_v112_035.xil");
					break;
			}
        }

		public override string GetDumpModeMicrocodeName()
		{
			return "BA87_D_v100_030.xil";
		}
	}
}
