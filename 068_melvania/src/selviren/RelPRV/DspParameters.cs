/*
 * Wraps the XML-bound motor axis parameter objects behind the IDspParameters interfaces and
 * supplies fixed defaults wherever the matching Specified flag is false. The abstract base reads
 * the shared axis fields from m_pars, which its constructor stores. The mirror and pan subclasses
 * cast that same object to their own parameter type through pars, then add axis-specific values,
 * each with its own TargetingSpeed default. UseMotionStatus and DebugMode are constants and do not
 * read the parameters. SpecifiedProperties reduces an object to a map of only its flagged fields,
 * and MotorSetup applies it to the motor setup section.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using melvania.lib.Interfaces;


namespace melvania.lib.RelPRV
{
	internal abstract class DspParameters : IDspParameters
	{
		/// <summary>
		/// Falls back to 0.01 when MaxSpeed was left out of the XML; the later defaulted getters
		/// follow the same Specified-or-default pattern.
		/// </summary>
		public virtual double MaxSpeed
		{
			get
			{
				if (!m_pars.MaxSpeedSpecified)
					return 0.01;
				return m_pars.MaxSpeed;
			}
		}

		public virtual bool HallSensorPresent { get { return m_pars.HallSensorPresent; } }
		public virtual int HallMap { get { return m_pars.HallMap; } }
		public virtual int HallEmulationOffset { get { return m_pars.HallEmulationOffset; } }
		public virtual int HallEmulationCode { get { return m_pars.HallEmulationCode; } }
		public virtual bool HallEmulationCodePresent { get { return m_pars.HallEmulationCodeSpecified; } }

		public virtual double MinSpeed
		{
			get
			{
				if (!m_pars.MinSpeedSpecified)
					return 0.001;
				return m_pars.MinSpeed;
			}
		}

		public virtual int EncoderCount { get { return m_pars.EncoderCount; } }
		public virtual bool UseMotionStatus { get { return false; } }
		public virtual int DebugMode { get { return 0; } }
		public virtual double Acceleration { get { return m_pars.Acceleration; } }
		public virtual double EncoderDivider
		{
			get
			{
				if (!m_pars.EncoderDividerSpecified)
					return 1;
				return m_pars.EncoderDivider;
			}
		}

		public virtual bool SecondaryEncoderEnabled { get { return m_pars.SecondaryEncoderEnabled; } }
		public virtual int XilDivider { get { return m_pars.XilDivider; } }

		/// <summary>
		/// Returns 0 when the value is unspecified, so a caller that must tell a real zero from a
		/// missing value checks ParkingPositionSpecified.
		/// </summary>
		public virtual double ParkingPosition
		{
			get
			{
				if (!m_pars.ParkingPositionSpecified)
					return 0;
				return m_pars.ParkingPosition;
			}
		}

		public virtual bool ParkingPositionSpecified
		{
			get
			{
				return m_pars.ParkingPositionSpecified;
			}
		}

		public virtual int PhaseOffset { get { return m_pars.PhaseOffset; } }

		/// <summary>
		/// Reads every public property of t into a name-to-value map and keeps the names that end
		/// in Specified and whose flag is true. It then maps each name, with the suffix removed, to
		/// that property's value. For example, Gain=5, GainSpecified=true, Rate=2,
		/// RateSpecified=false gives {Gain: 5}. A null input yields null.
		/// </summary>
		public Dictionary<string, object> SpecifiedProperties(object t)
		{
			if (t == null)
				return null;
			
			var spec = "Specified";
			var speclen = spec.Length;
			var h = t.GetType().GetProperties().ToDictionary(fi => fi.Name, fi => fi.GetValue(t, null));
			return h.Keys.Where(x => x.EndsWith(spec) && (bool)h[x]).Select(x => x.Substring(0, x.Length - speclen)).ToDictionary(x => x, x => h[x]);
		}

		public Dictionary<string, object> MotorSetup { get { return SpecifiedProperties(m_pars.DspMotorSetup); } }
		public abstract double TargetingSpeed { get; }

		protected RelPRVClasses.DspMotorAxisParametersType m_pars;

		internal DspParameters(RelPRVClasses.DspMotorAxisParametersType _ob)
		{
			m_pars = _ob;
		}
	}

	internal class DspMirrorParameters : DspParameters, IDspMirrorParameters
	{
		/// <summary>
		/// Casts the base m_pars; this holds because the constructor accepts only a mirror
		/// parameter object.
		/// </summary>
		internal RelPRVClasses.DspMotorMirrorParametersType pars { get { return (RelPRVClasses.DspMotorMirrorParametersType)m_pars; } }
		public virtual bool UseIndexMarkCapture
		{
			get
			{
				if (!pars.ChkMirrorZeroSpecified)
					return false;
				return pars.ChkMirrorZero;
			}
		}

		public virtual bool bMirrorDown
		{
			get
			{
				if (!pars.MirrorDownSpecified)
					return true;
				return pars.MirrorDown;
			}
		}

		public override double TargetingSpeed
		{
			get
			{
				if (!pars.TargetingSpeedSpecified)
					return 0.008;
				return pars.TargetingSpeed;
			}
		}

		internal DspMirrorParameters(RelPRVClasses.DspMotorMirrorParametersType _ob) : base(_ob)
		{
			m_pars = _ob;
		}
	}

	internal class DspPanParameters : DspParameters, IDspPanParameters
	{
		/// <summary>
		/// Same cast as in the mirror class; it is valid because the constructor takes only azimuth
		/// parameters.
		/// </summary>
		internal RelPRVClasses.DspMotorAzimuthParametersType pars { get { return (RelPRVClasses.DspMotorAzimuthParametersType)m_pars; } }

		public int RotationAccuracy
		{
			get
			{
				if (!pars.RotationAccuracySpecified)
					return 10;
				return pars.RotationAccuracy;
			}
		}

		public double ReturnSpeed
		{
			get
			{
				if (!pars.ReturnSpeedSpecified)
					return 0.5;
				return pars.ReturnSpeed;
			}
		}

		/// <summary>
		/// Has no default fallback and returns the raw value.
		/// </summary>
		public double VelocityFactor
		{
			get { return pars.VelocityFactor; }
		}

		public override double TargetingSpeed
		{
			get
			{
				if (!pars.TargetingSpeedSpecified)
					return 0.01;
				return pars.TargetingSpeed;
			}
		}

		public int GearBox
		{
			get
			{
				if (!pars.GearBoxSpecified)
					return 1;
				return pars.GearBox;
			}
		}

		/// <summary>
		/// Also has no default; callers check InputAxisEncoderCountSpecified to learn whether the
		/// value was supplied.
		/// </summary>
		public int InputAxisEncoderCount
		{
			get
			{
				return pars.InputAxisEncoderCount;
			}
		}

		public bool InputAxisEncoderCountSpecified
		{
			get { return pars.InputAxisEncoderCountSpecified; }
		}

		public double TimeCorr
		{
			get
			{
				if (!pars.TimeCorrSpecified)
					return 0.6;
				return pars.TimeCorr;
			}
		}

		public bool CompletePass
		{
			get
			{
				if (!pars.CompletePassSpecified)
					return false;
				return pars.CompletePass;
			}
		}

		internal DspPanParameters(RelPRVClasses.DspMotorAzimuthParametersType _ob)
            : base(_ob)
		{
		}
	}
}
