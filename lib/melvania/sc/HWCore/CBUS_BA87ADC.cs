/*
 * Station for the BA87 ADC board, at address 2 and named "BA87ADC" by default; EnableBA87Download
 * sends ACT0 then ACT1 with zero arguments and logs both replies.
 */
using Microsoft.Win32.SafeHandles;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using HW = melvania.lib.HWEnv.HWEnv;

namespace melvania.sc.HWCore
{
	public class CBUS_BA87ADC : CBUSStationBase, IBA87Download
	{
		//---------------------------------------------------------------
		public CBUS_BA87ADC(ICommunicationModule mm, int _adr, string _name) : base(mm, _adr, _name)
		{}

		public CBUS_BA87ADC(ICommunicationModule mm) : this(mm, 2, "BA87ADC") {}


		public void EnableBA87Download()
		{
			int arg0 = Deactivate(0, 0);
			int arg1 = Activate(0, 0);
			HW.WriteLine("Enabling BA87 Download, Dea;{0}, Activate {1}", arg0, arg1);
		}


		//=========================================================
	}


}
