/*
 * Builds the azimuth (pan) DSP motor block. It uses the output encoder on channel 1 and, when an
 * input-axis encoder count is configured, a separate input encoder on channel 4.
 * CreateFunctionalBlock fills EncPar for each encoder and wraps them in XilBYEncoderAxis objects.
 * The resulting FBDspAzimuthFull becomes fb.
 */
using System;
using System.Windows.Forms ;

using melvania.lib.Interfaces;
using melvania.sc.HWCore ;
using melvania.sc.ScanLib;
using melvania.sc.Deflection;


namespace melvania.sc.Deflection
{
	public class DspMotorAzimuth : DspPan
	{
		const int PanInputAxisChannel = 4 ;
		const int PanOutputAxisChannel = 1 ;
		public DspMotorAzimuth(IModuleDescription moddescr) : base(moddescr) {}

      protected override string ParametersPath
      {
         get { return "DspMotorAzimuthParameters" ; }
      }

      protected override void CreateFunctionalBlock()
      {

         FBDspAzimuthBase dsp = null;
         IDspPanParameters par=(IDspPanParameters)DspPar;
			EncPar.Name = "AzimuthOutput";
			EncPar.Channel = PanOutputAxisChannel;
         IMCBspModule comm = EncPar.CommunicationModule ;
         
         // With no input encoder count the single encoder object serves as both the output and the
         // input axis of the block.
         if( par.InputAxisEncoderCountSpecified)
			{
				EncPar.EnableIndex= false ;
				EncPar.DataPacketsP= true ;
				XilBYEncoderAxis _inp=new XilBYEncoderAxis(EncPar);
            MakeInputEncPar (par, comm);
				IEncoder _outp=new XilBYEncoderAxis(EncPar);
				dsp=new FBDspAzimuthFull(HwModule, _outp, _inp);
			}
			else
			{
				EncPar.EnableIndex= false ;
				EncPar.DataPacketsP= true ;
				XilBYEncoderAxis _tmlbw=new XilBYEncoderAxis(EncPar);
				dsp=new FBDspAzimuthFull(HwModule, _tmlbw, _tmlbw) ;
			}
         fb = dsp;
      }


      protected void MakeInputEncPar(IDspPanParameters panPar, IMCBspModule mc)
      {
         // EncPar is replaced by a new object, not changed in place, so encoder objects created
         // earlier keep the settings they were given.
         EncPar = new CommonEncoderParameters ();
         // Throws only when the input count is missing and the gearbox ratio is not 1.
         if (!panPar.InputAxisEncoderCountSpecified && panPar.GearBox != 1)
            throw new ApplicationException("No InputAxisEncoderCount specified for Hall Emulation or DSP in PAN");

         EncPar.EncCircle = (uint)panPar.InputAxisEncoderCount;
         EncPar.Channel = PanInputAxisChannel;
			EncPar.Name = "AzimuthInput";
			EncPar.SecondaryEncoderEnabled=false;
			EncPar.DataPacketsP= true ;
			EncPar.EnableIndex= true ;
			EncPar.GearBox=(uint)panPar.GearBox;
			EncPar.XilDivider= 0 ;
			EncPar.EncoderDivider=1 ;
			// With EncoderDivider fixed at 1, TmlCircle is the gearbox ratio times the encoder
			// count; GearBox 3 and 4096 counts give 12288.
			EncPar.TmlCircle = EncPar.GearBox * EncPar.EncCircle / EncPar.EncoderDivider;
			EncPar.CommunicationModule = mc;
      }
   }   
}
