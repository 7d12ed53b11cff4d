/*
 * Builds the DSP controller functional block and registers it with the manager under the
 * DspController role, passing on the description's global setup when there is one.
 */
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.sc.ScanLib;

namespace melvania.sc.Deflection
{
	/// <summary>
	/// Begin of PAN2+ support code: controller for DSP motor config.
	/// </summary>
	///
	public class FBDspController_Builder : DeflectionModuleBuilder
	{
		private readonly IFBlockDsp Descr;

		public FBDspController_Builder(IModuleDescription descr)
			: base(null)
		{
			Descr = descr as IFBlockDsp;
		}

		/// <summary>
		/// Creates the controller at most once, and only when the power block exists and supports
		/// the DSP and the communication module supports a DSP motor; each failed check logs an
		/// error and returns without creating anything.
		/// </summary>
		public override void InitModule()
		{
			if (manager.Fblocks[FBRole.DspController]!=null)
			{
				HWEnv.WriteErrorLine("DspController already created");
				return;
			}

            FBPower fbPower = manager.Fblocks[FBRole.Power] as FBPower;
            if (fbPower == null)
            {
                HWEnv.WriteErrorLine("FBPower is not available during Dsp controller creation");
                return;
            }
            if (!fbPower.IsDspSupported())
            {
                HWEnv.WriteErrorLine("Dsp is not supported by FBPower during Dsp controller creation");
                return;
            }

            FBCommunicationModule fbc=manager.GetCommunicationModule();
			if (!fbc.SupportsDspMotor)
			{
				HWEnv.WriteErrorLine("Dsp is not supported by BY during Dsp controller creation");
				return;
			}

			HWEnv.WriteLine("Creating DSP Controller");

			FBDspController ctrl=new FBDspController();
			// Descr is null when the description is not an IFBlockDsp, and GlobalSetup then keeps
			// its default.
			if (Descr!=null)
			{
				ctrl.GlobalSetup=Descr.GlobalSetup;
			}
			manager.Fblocks.AddFunctionalBlock(FBRole.DspController, ctrl);
			ctrl.FBlockEnabled=true;
		}

		/// <summary>
		/// This builder reads no parameter set, and both parameter members throw
		/// NotSupportedException.
		/// </summary>
		protected override string ParametersPath
		{
			get { throw new System.NotSupportedException(); }
		}

		public override void InitModuleParameters(IDeflectionParameters prm)
		{
			throw new System.NotSupportedException();
		}
	}
}
