using melvania.sc.RalvivikBridge;
using melvania.sc.ScanLib;

namespace RalvivikExpressLite
{
	/// <summary>
	/// Whether the scanner's fans run (preference Hardware/HW_Fans): Init reads the fans'
	/// state, Write sets the fans to On.
	/// </summary>
	public class FansState
	{
		public bool On = true;

		public void Init()
		{
			IFan[] fans = Fans();
			if (fans.Length > 0)
				On = fans[0].State;
		}

		public void Write()
		{
			foreach (IFan f in Fans())
				f.State = On;
		}

		private static IFan[] Fans()
		{
			return OperationModeManager.Modules == null ? new IFan[0] : OperationModeManager.Modules.GetFans();
		}
	}
}
