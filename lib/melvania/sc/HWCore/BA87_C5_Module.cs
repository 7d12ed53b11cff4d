/*
 * Picks the microcode image for a BA87 C5 board and names the dump-mode image. The constructor
 * passes the module and board version to the shared CX base under a fixed module name.
 */
#region using

using System.Timers;

using melvania.lib.HWEnv;
using melvania.lib;

#endregion // using
namespace melvania.sc.HWCore
{
    public class BA87_C5_Module : BA87_CX_Module
    {
        public BA87_C5_Module(IMCBspModule m, BAVersion _ver)
            : base(m, _ver, "Module_BA87_C5")
        {

        }


        protected override void GetMicrocode()
		{
			// The listed board versions and any other version read the same resource file into
			// XilConv.
			switch (m_BoardVer)
			{
				case BAVersion.BA87_T0:
				case BAVersion.BA87_T1:
				case BAVersion.BA87_T2:
				case BAVersion.BA87_P0:
				case BAVersion.BA87_P1:
				case BAVersion.BA87_P2:
				case BAVersion.BA87_R0:
				case BAVersion.BA87_R1:
				case BAVersion.BA87_R2:
					XilConv = CommunicationModuleHelper.ReadCodeResource(@"BA87_C5_v111_031.xil");
					break;
				default:
					XilConv = CommunicationModuleHelper.ReadCodeResource(@"BA87_C5_v111_031.xil");
					break;
			}
		}
		public override string GetDumpModeMicrocodeName()
		{
			return @"BA87_D_v100_030.xil";
		}


    }
}
