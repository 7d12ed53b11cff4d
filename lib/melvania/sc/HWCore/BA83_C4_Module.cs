/*
 * Module variant whose public constructor supplies a fixed name and whose GetMicrocode loads one
 * fixed code resource into XilConv, whatever the board version.
 */
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	public class BA83_C4_Module : BA83_CX_Module
	{
		public BA83_C4_Module(IMCBspModule m, BAVersion _ver) : this(m, _ver, "Module_BA83_C4") { }

		protected BA83_C4_Module(IMCBspModule m, BAVersion _ver, string _name) : base(m, _ver, _name) { }
	
        protected override void GetMicrocode()
        {
			XilConv = CommunicationModuleHelper.ReadCodeResource("BA83_C4B_v035_009.xil");
        }

	}

}
