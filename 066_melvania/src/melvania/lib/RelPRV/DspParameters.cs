/*
 * Base class for the per-axis DSP parameter wrappers; it holds the shared motor axis object in
 * m_pars for subclasses to read. Some getters pass stored values straight through. Others fall
 * back when the Specified flag is false: MaxSpeed 0.01, MinSpeed 0.001, EncoderDivider 1,
 * ParkingPosition 0. TargetingSpeed is left to each subclass. MotorSetup uses reflection to return
 * only the motor setup values whose companion Specified flag is true.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Description;
using System.Xml.Serialization;
using System.Reflection;
using System.Linq;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
	internal abstract class DspParameters : IDspParameters, ISphericalParameters, IDeflectionParameters, IEncoderParameters
	{
		protected DspMotorAxisParametersType m_pars;

		internal DspParameters(DspMotorAxisParametersType _ob)
		{
			m_pars = _ob;
		}

		public virtual double MaxSpeed
		{
			get { return m_pars.MaxSpeedSpecified ? m_pars.MaxSpeed : 0.01; }
		}

		public virtual bool HallSensorPresent
		{
			get { return m_pars.HallSensorPresent; }
		}

		public virtual int HallMap
		{
			get { return m_pars.HallMap; }
		}

		public virtual int HallEmulationOffset
		{
			get { return m_pars.HallEmulationOffset; }
		}

		public virtual int HallEmulationCode
		{
			get { return m_pars.HallEmulationCode; }
		}

		public virtual bool HallEmulationCodePresent
		{
			get { return m_pars.HallEmulationCodeSpecified; }
		}

		public virtual double MinSpeed
		{
			get { return m_pars.MinSpeedSpecified ? m_pars.MinSpeed : 0.001; }
		}

		public virtual int EncoderCount
		{
			get { return m_pars.EncoderCount; }
		}

		/// <summary>
		/// This is a fixed value rather than one read from the parameters; subclasses can override
		/// it.
		/// </summary>
		public virtual bool UseMotionStatus
		{
			get { return false; }
		}

		/// <summary>
		/// DebugMode is fixed at 0 here and does not come from the parameter object.
		/// </summary>
		public virtual int DebugMode
		{
			get { return 0; }
		}

		public virtual double Acceleration
		{
			get { return m_pars.Acceleration; }
		}

		public virtual double EncoderDivider
		{
			get { return m_pars.EncoderDividerSpecified ? m_pars.EncoderDivider : 1; }
		}

		public virtual bool SecondaryEncoderEnabled
		{
			get { return m_pars.SecondaryEncoderEnabled; }
		}

		public virtual int XilDivider
		{
			get { return m_pars.XilDivider; }
		}

		public virtual double ParkingPosition
		{
			get { return m_pars.ParkingPositionSpecified ? m_pars.ParkingPosition : 0; }
		}

		public virtual bool ParkingPositionSpecified
		{
			get { return m_pars.ParkingPositionSpecified; }
		}

		public virtual int PhaseOffset
		{
			get { return m_pars.PhaseOffset; }
		}

		public abstract double TargetingSpeed
		{
			get;
		}

		public Dictionary<string, object> SpecifiedProperties(object t)
		{
			// A null object gives null, so MotorSetup is null when DspMotorSetup is absent.
			if (t == null)
				return null;
			string spec = "Specified";
			int speclen = spec.Length;
			// This reads every public property of the object into a name-to-value map.
			var h = t.GetType().GetProperties().ToDictionary(fi => fi.Name, fi => fi.GetValue(t, null));
			// This keeps names ending in "Specified" whose value is true and maps each one to its
			// trimmed base name. For example, GainSpecified=true with Gain=3 yields {"Gain": 3}.
			// Any property ending in Specified must be a bool, or the cast throws. A true flag
			// with no matching base property makes the lookup throw KeyNotFoundException.
			return h.Keys.Where(x => x.EndsWith(spec) && ((bool) h[x])).Select(x => x.Substring(0, x.Length - speclen)).ToDictionary(x => x, x => h[x]);
		}

		public Dictionary<string, object> MotorSetup
		{
			get { return SpecifiedProperties(m_pars.DspMotorSetup); }
		}
	}
}
