/*
 * Builds the mirror-axis functional block for the deflection system. CreateFunctionalBlock sets
 * the shared encoder parameters to channel 0, wraps an encoder axis in a SIGNUM mirror block and
 * stores it in fb. DspMotorMirror then copies the mirror-down flag from its parameters.
 */
using System;

using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.Deflection;
using melvania.sc.HWCore;

namespace melvania.sc.Deflection
{
	public abstract class DspMirror : DspBuilderBase
	{
		protected DspMirror(IModuleDescription moddescr) : base(moddescr) {}

		/// <summary>
		/// The mirror encoder uses MCBSP channel 0.
		/// </summary>
		protected const int MirrorAxisChannel=0;


      protected override string ParametersPath
      {
         get { return "DspMotorMirrorParameters" ; }
      }

      protected override void CreateFunctionalBlock()
      {
         FBDspMotor dsp = null;
			EncPar.Name="Mirror";
			EncPar.Channel=MirrorAxisChannel;
			// The encoder is made only after EncPar gets the mirror name and channel, so it is
			// built with those values.
			IEncoder _tmlI=new XilBYEncoderAxis(EncPar);
			dsp=new FBDspMirrorSIGNUM(HwModule, _tmlI);
         fb = dsp;
      }

	}




	public class DspMotorMirror : DspMirror
	{
		public DspMotorMirror(IModuleDescription moddescr) : base(moddescr) {}

		public override void InitModuleParameters(IDeflectionParameters prm)
		{
			base.InitModuleParameters(prm);
			// The cast runs before the parameter check, so a block of another type fails with a
			// cast error before the bad-parameters message can appear.
			FBDspMirrorBase dsp=(FBDspMirrorBase)fb;
         IDspMirrorParameters descr = prm as IDspMirrorParameters;
         if (descr == null)
            throw new ApplicationException ("Bad DspMirrorParameters in DspMotor_0");

			// Runs after the base setup, so fb already holds the mirror block built by
			// CreateFunctionalBlock.
			dsp.bMirrorDown = descr.bMirrorDown;
		}

      protected override void CreateFunctionalBlock()
      {
         FBDspMotor dsp = null;
			EncPar.Name="Mirror";
			EncPar.Channel = MirrorAxisChannel;
			IEncoder _tmlI = new XilBYEncoderAxis(EncPar);
			dsp=new FBDspMirrorSIGNUM(HwModule, _tmlI);
         fb = dsp;
      }
   }
}
