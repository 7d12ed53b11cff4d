/*
 * Common setup for motor axes driven through the DSP. InitModuleParameters checks that the
 * parameters are DSP parameters and fills the encoder settings. It then has the subclass create fb
 * and copies the motor limits, parking, acceleration and Hall data onto it. SetController links
 * the motor to the DSP controller block, which has to be registered before it is called.
 */
using System;


using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.Deflection;
using melvania.sc.ScanLib;

namespace melvania.sc.Deflection
{
   public abstract class DspBuilderBase : EncoderAxisBuilder
   {
      protected IDspParameters DspPar;

      protected DspBuilderBase(IModuleDescription moddescr) : base(moddescr) { }

      protected void FillMotorDspParameters(IMCBspModule mc)
      {
			// Casts fb, so CreateFunctionalBlock must have produced an FBDspMotor before this
			// runs.
			FBDspMotor dsp=(FBDspMotor) fb;
			dsp.MaxSpeed			= DspPar.MaxSpeed;
			dsp.MinSpeed			= DspPar.MinSpeed;
			dsp.ParkingPos			= DspPar.ParkingPosition;
			dsp.ParkingPosSpec   = DspPar.ParkingPositionSpecified;
			dsp.SetDefaultAcceleration(DspPar.Acceleration);
			dsp.UseMotionStatus	= DspPar.UseMotionStatus;
			dsp.PhaseOffset		= DspPar.PhaseOffset;
			dsp.HallSensorPresent = DspPar.HallSensorPresent;
			dsp.HallMap             = DspPar.HallMap ;
      }

      public override void InitModuleParameters (IDeflectionParameters prm)
      {
         // Any parameter object that is not IDspParameters is rejected here, before any state
         // changes.
         IDspParameters dspPrm = prm as IDspParameters;
         if (dspPrm == null)
            throw new ApplicationException ("Wrong parameters in DspBuilderbase");

         DspPar = dspPrm;
         IMCBspModule mc = manager.GetCommunicationModule().m_digital;

         // The steps run in this order because CreateFunctionalBlock reads EncPar and DspPar, and
         // FillMotorDspParameters needs the fb that it creates.
         ExtractEncoderParameters(mc, prm);
         CreateFunctionalBlock();
         FillMotorDspParameters(mc);

         FBDspMotor dsp = (FBDspMotor)fb;
         dsp.TargetingSpeed = dspPrm.TargetingSpeed;
         dsp.MotorSetup = dspPrm.MotorSetup;
      }

      protected void ExtractEncoderParameters(IMCBspModule mc, IDeflectionParameters _prm)
      {
         EncPar = new DspEncoderParametersSetter(_prm as IDspParameters);
         EncPar.CommunicationModule = mc;
      }

      protected abstract void CreateFunctionalBlock();

      protected void SetController()
      {

			// The as-cast gives null both when the role is missing and when it holds some other
			// block type, and either case throws.
			FBDspController controller = manager.Fblocks[FBRole.DspController] as FBDspController;
			if (controller == null)
				throw new ApplicationException("FBDspController missing, it is required to suppotr DSP-based motor axis");

			FBDspMotor dsp = (FBDspMotor)fb;
			dsp.Contr = controller;
      }

   }
}
