/*
 * Reports a scanner overheat: saves the temperatures, writes a three-line warning to the log, then
 * asks the user whether to continue.
 */
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.sc.ScanLib;
using melvania.SdkEx.Processing;

namespace RalvivikExpressLite
{
	public class SEOverheatInfo : OverheatInfo
	{
		protected ILogWinEx log;

		public SEOverheatInfo(ILogWinEx log)
		{
			this.log = log;
		}

		public override bool Notify(double[] trm)
		{
			SaveTemperature(trm);
			string head = string.Format("Overheat! Scanner temperature exceeds safety limit ({0} ", OverheatInfo.CriticalTemperature);
			string warn = "Operating at high temperature can result in serious scanner damage.";
			string details = string.Format("Details: {0}", TempString());
			// The log line closes the parenthesis opened in head with "C)!", while the dialog text
			// uses "°C)!".
			log.LogEx.WriteLine("***** " + head + "C)!");
			log.LogEx.WriteLine("***** " + warn);
			log.LogEx.WriteLine("***** " + details);
			string msg = string.Format("{0}°C)!\n{1}\n{2}\nContinue?", head, warn, details);
			// Answering Yes returns false; any other answer returns true.
			if (MsgErr.Err(57, Form.ActiveForm, msg, "ATTENTION!", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				return false;
			}
			return true;
		}
	}
}
