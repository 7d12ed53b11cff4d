/*
 * Builds a passive azimuth axis. Encoder settings come from the module description and are bound
 * to the communication module's digital module. They are then fixed to output channel 1 with the
 * index enabled, and the resulting encoder is wrapped in an FBPassiveAzimuthAxis stored in fb.
 */
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.Deflection
{
	public class PassiveAxis_1 : EncoderAxisBuilder
	{
		private const int PanOutputAxisChannel=1;
		public PassiveAxis_1(IModuleDescription moddescr)
			: base(moddescr)
		{
		}

		public override void InitModuleParameters(IDeflectionParameters prm)
		{
			IEncoderParameters pr=((IDeflectionModuleDescription)ModuleDescription).EncoderParameters;
			// A description without encoder parameters is a configuration error.
			if (pr==null)
				throw new System.ApplicationException("Wrong parameters in EncoderAxis Builder");
			IMCBspModule mc=manager.GetCommunicationModule().m_digital;
			ExtractEncoderParameters(mc, pr);
			CreateFunctionalBlock();
		}


		protected void ExtractEncoderParameters(IMCBspModule mc, IEncoderParameters _prm)
		{
			EncPar=new EncoderParametersSetter(_prm);
			EncPar.CommunicationModule=mc;
		}


		protected override string ParametersPath
		{
			get { return "PassiveAxis_1_Parameters"; }
		}

		/// <summary>
		/// Needs EncPar from ExtractEncoderParameters, so it runs after that call.
		/// </summary>
		protected void CreateFunctionalBlock()
		{
			EncPar.Channel=PanOutputAxisChannel;
			EncPar.EnableIndex=true;
			EncPar.Name="AzimuthPassive";
			EncPar.XilDivider=0;
			EncPar.EncoderDivider=1;
			XilBYEncoderAxis enc=new XilBYEncoderAxis(EncPar);
			FBPassiveAzimuthAxis fbparbase=new FBPassiveAzimuthAxis(HwModule, enc);
			fb=fbparbase;
		}
	}
}
