/*
 * Builds TML-driven deflection axes: a mirror and a pan axis, each an encoder plus an FBTmlMotor
 * functional block. TmlBuilderBase fixes the order of steps. It stores the TML parameters, builds
 * encoder settings with TmlEncoderParametersSetter, lets the subclass create the block in fb and
 * set its TML port, then fills motor limits and a transport on that port. Mirror and pan
 * subclasses then copy their own parameters onto the block, and the pan builder turns TML_
 * hashtable keys into TmlSetup arrays.
 */
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;

namespace melvania.sc.Deflection
{

	public class TmlEncoderParametersSetter : EncoderParametersSetter
	{
		public TmlEncoderParametersSetter(ITmlParameters ipr)
			: base(ipr)
		{
	
			XilDivider=(ushort)ipr.XilDivider;
			// TML counts per turn are encoder counts over the divider, e.g. EncCircle 4000 with
			// EncoderDivider 4 gives 1000.
			TmlCircle=EncCircle/EncoderDivider;
			SecondaryEncoderEnabled=ipr.SecondaryEncoderEnabled;
		}
	}

	public abstract class TmlBuilderBase : EncoderAxisBuilder
	{
		protected ITmlParameters TmlPar;

		protected TmlBuilderBase(IModuleDescription moddescr)
			: base(moddescr)
		{
		}

		protected void FillMotorTmlParameters(IMCBspModule mc)
		{
			// fb must already hold an FBTmlMotor with its TML port set, which
			// CreateFunctionalBlock provides first.
			FBTmlMotor fbtml=(FBTmlMotor)fb;
			fbtml.MaxSpeed=TmlPar.MaxSpeed;
			fbtml.MinSpeed=TmlPar.MinSpeed;
			fbtml.ParkingPos=TmlPar.ParkingPosition;
			fbtml.ParkingPosSpec=TmlPar.ParkingPositionSpecified;
			fbtml.Tml.Ts=new MCBspTmlTransport(mc, fbtml.Tml.TmlPort);
			fbtml.Tml.Ts.DebugMode=TmlPar.DebugMode;

			fbtml.Tml.TmlAxis=TmlPar.TmlAxis;
			fbtml.SetDefaultAcceleration(TmlPar.Acceleration);
			fbtml.ResetTime=TmlPar.ResetTime;
			fbtml.UseMotionStatus=TmlPar.UseMotionStatus;
			// Only pan parameters carry a velocity factor; for other parameter sets it is not set
			// here.
			if (TmlPar is ITmlPanParameters)
			{
				fbtml.Tml.VelocityFactor=((ITmlPanParameters)TmlPar).VelocityFactor;
			}
		}

		public override void InitModuleParameters(IDeflectionParameters prm)
		{
			if (!(prm is ITmlParameters))
				throw new System.ApplicationException("Wrong parameters in TmlBuilderbase");
			TmlPar=prm as ITmlParameters;
			IMCBspModule mc=manager.GetCommunicationModule().m_digital;
			ExtractEncoderParameters(mc, prm);
			CreateFunctionalBlock();
			FillMotorTmlParameters(mc);
		}

		protected abstract void CreateFunctionalBlock();

		protected void ExtractEncoderParameters(IMCBspModule mc, IDeflectionParameters _prm)
		{
			EncPar=new TmlEncoderParametersSetter((ITmlParameters)_prm);
			EncPar.CommunicationModule=mc;
		}
	}

	public abstract class TmlMirror : TmlBuilderBase
	{
		protected const int MirrorAxisChannel=0;

		protected TmlMirror(IModuleDescription moddescr)
			: base(moddescr)
		{
		}

		protected override string ParametersPath
		{
			get { return "TmlMotor_0_Parameters"; }
		}

		protected override void CreateFunctionalBlock()
		{
			FBTmlMotor fbpar=null;

			EncPar.Name="Mirror";
			EncPar.Channel=MirrorAxisChannel;
			// With Hall emulation the encoder gets the magnetic offset and SSEL code, and a
			// missing code is rejected only after both are copied. Without emulation a plain
			// encoder feeds FBTmlMirrorSIGNUM.
			if (TmlPar.HallEmulationPresent)
			{
				XilBYEncoderAxisHE he=new XilBYEncoderAxisHE(EncPar);
				he.MagneticOffset=(ushort)TmlPar.HallEmulationOffset;
				he.SSEL_Code=(ushort)TmlPar.HallEmulationCode;
				if (!TmlPar.HallEmulationCodePresent)
					throw new System.ApplicationException("Hall Emulation Code not provided in zendenix for Mirror Encoder");
				fbpar=new FBTmlMirrorHE(HwModule, he);
			}
			else
			{
				IEncoder enc=new XilBYEncoderAxis(EncPar);
				fbpar=new FBTmlMirrorSIGNUM(HwModule, enc);
			}
			fb=fbpar;
			fbpar.Tml.TmlPort=TmlPar.TmlPort;
		}
	}

	public abstract class TmlPan : TmlBuilderBase
	{

		protected TmlPan(IModuleDescription moddescr)
			: base(moddescr)
		{
		}

		protected override string ParametersPath
		{
			get { return "TmlMotor_1_Parameters"; }
		}

		public override void InitModuleParameters(IDeflectionParameters prm)
		{
			// Runs the base first so fb exists before the pan settings are copied onto it.
			base.InitModuleParameters(prm);
			FBTmlPanBase fbparbase=(FBTmlPanBase)fb;
			ITmlPanParameters panprm=prm as ITmlPanParameters;
			if (panprm==null)
				throw new System.ApplicationException("Wrong parameters in TmlPan");
			fbparbase.TargetingSpeed=panprm.TargetingSpeed;
			fbparbase.ReturnSpeed=panprm.ReturnSpeed;
			fbparbase.GearBox=panprm.GearBox;
			fbparbase.CompletePass=panprm.CompletePass;
			fbparbase.TimeCorr=panprm.TimeCorr;
			// The default speed starts at the targeting speed.
			fbparbase.defSpeed=panprm.TargetingSpeed;
			fbparbase.ReturnSpeed=panprm.ReturnSpeed;
			fbparbase.RotationAccuracy=panprm.RotationAccuracy;

			fbparbase.setup=GetTmlSetup(panprm.TmlSetup);
			fbparbase.setuppos=GetTmlSetup(panprm.TmlSetupPos);
			fbparbase.setupwork=GetTmlSetup(panprm.TmlSetupWork);
		}


		/// <summary>
		/// Turns keys such as TML_KPP into TmlSetup entries: the prefix is cut, the rest is looked
		/// up with ParamByName, and names that give 0 are skipped. Each value must be a boxed int
		/// or the cast throws. Hashtable key order is not defined, so entry order can vary. Returns
		/// null for a null table or when no key matches.
		/// </summary>
		private TmlSetup[] GetTmlSetup(System.Collections.Hashtable ht) 
		{
			if (ht!=null)
			{
				System.Collections.ArrayList ar=new System.Collections.ArrayList();
				string pref="TML_";
				int len=pref.Length;
				TmlParam tp;
				foreach (string par in ht.Keys)
				{
					if (par.StartsWith(pref))
					{
						tp=TmlSetup.ParamByName(par.Substring(len));
						if (tp!=0)
						{
							ar.Add(new TmlSetup(tp, (int)ht[par]));
                        }
					}
				}
				if (ar.Count>0)
				{
					return (TmlSetup[])ar.ToArray(typeof(TmlSetup));
				}
			}
			return null;
		}
	}

	public class TmlMotor_0 : TmlMirror
	{
		public TmlMotor_0(IModuleDescription moddescr)
			: base(moddescr)
		{
		}

		public override void InitModuleParameters(IDeflectionParameters prm)
		{
			// Shares TmlMirror's setup, and bMirrorDown additionally requires mirror parameters.
			base.InitModuleParameters(prm);
			FBTmlMirrorBase fbparbase=(FBTmlMirrorBase)fb;
			ITmlMirrorParameters mirrorprm=prm as ITmlMirrorParameters;
			if (mirrorprm==null)
				throw new System.ApplicationException("Bad TmlMirrorParameters in TmlMotor_0");
			fbparbase.bMirrorDown=mirrorprm.bMirrorDown;
		}


		/// <summary>
		/// Same steps as TmlMirror.CreateFunctionalBlock, on channel 0.
		/// </summary>
		protected override void CreateFunctionalBlock()
		{
			FBTmlMotor fbpar=null;

			EncPar.Name="Mirror";
			EncPar.Channel=MirrorAxisChannel;
			if (TmlPar.HallEmulationPresent)
			{
				XilBYEncoderAxisHE he=new XilBYEncoderAxisHE(EncPar);
				he.MagneticOffset=(ushort)TmlPar.HallEmulationOffset;
				he.SSEL_Code=(ushort)TmlPar.HallEmulationCode;
				if (!TmlPar.HallEmulationCodePresent)
					throw new System.ApplicationException("Hall Emulation Code not provided in zendenix for Mirror Encoder");
				fbpar=new FBTmlMirrorHE(HwModule, he);
			}
			else
			{
				IEncoder enc=new XilBYEncoderAxis(EncPar);
				fbpar=new FBTmlMirrorSIGNUM(HwModule, enc);
			}
			fb=fbpar;
			fbpar.Tml.TmlPort=TmlPar.TmlPort;
		}
	}

	public class TmlMotor_1 : TmlPan
	{
		private const int PanInputAxisChannel=4;
		private const int PanOutputAxisChannel=1;

		public TmlMotor_1(IModuleDescription moddescr)
			: base(moddescr)
		{
		}

		protected override string ParametersPath
		{
			get { return "TmlMotor_1_Parameters"; }
		}

		protected override void CreateFunctionalBlock()
		{
			FBTmlPanBase fbparbase=null;
			ITmlPanParameters panprm=(ITmlPanParameters)TmlPar;
			// Without Hall emulation a single encoder on output channel 1, without index, drives
			// an FBTmlPanFull.
			if (!TmlPar.HallEmulationPresent)
			{
				EncPar.Name="Azimuth";
				EncPar.Channel=PanOutputAxisChannel;
				EncPar.EnableIndex=false;
				EncPar.DataPacketsP=true;
				XilBYEncoderAxis enc=new XilBYEncoderAxis(EncPar);
				fbparbase=new FBTmlPanFull(HwModule, enc);
			}
			else
			{
				EncPar.Name="AzimuthOutput";
				EncPar.Channel=PanOutputAxisChannel;
				// The module is saved here because EncPar is replaced below.
				IMCBspModule mc=EncPar.CommunicationModule;
				EncPar.EnableIndex=false;
				XilBYEncoderAxis enc=new XilBYEncoderAxis(EncPar);
				// Once the output encoder is built, EncPar becomes a fresh set for the input
				// encoder on channel 4 with the index enabled, and it keeps this value after the
				// method returns.
				EncPar=new CommonEncoderParameters();

                // the distorted encoder is handled as an input axis encoder
                if (!panprm.InputAxisEncoderCountSpecified)
                {
                    throw new System.ApplicationException("No InputAxisEncoderCount specified for Hall Emulation in PAN");
                }
				EncPar.EncCircle=(uint)panprm.InputAxisEncoderCount;
				EncPar.Channel=PanInputAxisChannel;
				EncPar.Name="AzimuthInput";
				EncPar.SecondaryEncoderEnabled=false;
				EncPar.DataPacketsP=true;
				EncPar.EnableIndex=true;
				EncPar.GearBox=(uint)panprm.GearBox;
				EncPar.XilDivider=0;
				EncPar.EncoderDivider=1;
				// TML counts per pan turn are the gear ratio times the input counts, e.g. GearBox
				// 50 and 1000 counts give 50000 with divider 1.
				EncPar.TmlCircle=EncPar.GearBox*EncPar.EncCircle/EncPar.EncoderDivider;

				EncPar.CommunicationModule=mc;
				XilBYEncoderAxisHE he=new XilBYEncoderAxisHE(EncPar);
				he.MagneticOffset=(ushort)TmlPar.HallEmulationOffset;
				he.SSEL_Code=(ushort)TmlPar.HallEmulationCode;

				// The HE block gets both encoders: the Hall-emulated input one and the plain
				// output one.
				fbparbase=new FBTmlPanHE(HwModule, he, enc);
			}
			fb=fbparbase;
			fbparbase.Tml.TmlPort=TmlPar.TmlPort;
		}
	}
}
