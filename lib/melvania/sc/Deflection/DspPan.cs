/*
 * Gives pan builders a shared parameter step. After the base step, the block in fb is treated as
 * an azimuth block and takes its speeds, gearbox, pass, timing and accuracy settings from the pan
 * parameters.
 */
using System;
using System.Windows.Forms ;

using melvania.lib.Interfaces;
using melvania.sc.ScanLib ;
using melvania.sc.HWCore ;
using melvania.sc.Deflection ;


namespace melvania.sc.Deflection
{
   public abstract class DspPan : DspBuilderBase
   {

      protected DspPan(IModuleDescription moddescr) : base(moddescr) {}

      protected override string ParametersPath
      {
         get { return "DspMotorAzimuthParameters" ; }
      }

      public override void InitModuleParameters(IDeflectionParameters prm)
		{
			base.InitModuleParameters(prm);
			FBDspAzimuthBase dsp=(FBDspAzimuthBase)fb;
         // A parameter object of another type yields null here and throws before any speed or
         // gearbox value is copied.
         IDspPanParameters descr = prm as IDspPanParameters;
         if (descr == null)
            throw new ApplicationException ("Wrong parameters in DspPan");

			dsp.ReturnSpeed	= descr.ReturnSpeed;
			dsp.GearBox			=	descr.GearBox;
			dsp.CompletePass	=	descr.CompletePass;
			dsp.TimeCorr		=	descr.TimeCorr;
			dsp.defSpeed		=	descr.TargetingSpeed;
			// ReturnSpeed is set twice from the same value; defSpeed takes the targeting speed.
			dsp.ReturnSpeed	=	descr.ReturnSpeed;

			dsp.RotationAccuracy = descr.RotationAccuracy;
		}
    } 
}
