/*
 * Wraps the generated Tml motor parameter types and turns optional XML values into plain values,
 * using a fixed default wherever the matching Specified flag is false. TmlParameters covers the
 * settings shared by every motor and implements several interfaces at once. TmlPanParameters and
 * TmlMirrorParameters cast the stored object to their own type and add axis-specific settings.
 * _TmlSetup flattens a setup object into a table of only the values actually present.
 */
using System;
using System.Collections;
using melvania.lib.RelPRV;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
	class TmlParameters : ITmlParameters, ISphericalParameters, IDeflectionParameters, IEncoderParameters
	{
		protected TmlMotorParametersType m_pars;

		internal TmlParameters(TmlMotorParametersType _ob)
		{
			m_pars = _ob;
		}

		/// <summary>
		/// Defaults: MaxSpeed 0.010 and MinSpeed 0.001 when not set.
		/// </summary>
		virtual public double MaxSpeed { get { return m_pars.MaxSpeedSpecified ? m_pars.MaxSpeed : 0.010; } }
		virtual public bool HallEmulationPresent { get { return m_pars.HallEmulationPresent; } }
		virtual public int HallEmulationOffset { get { return m_pars.HallEmulationOffset; } }
		virtual public int HallEmulationCode { get { return m_pars.HallEmulationCode; } }
		virtual public bool HallEmulationCodePresent { get { return m_pars.HallEmulationCodeSpecified; } }
		virtual public double MinSpeed { get { return m_pars.MinSpeedSpecified ? m_pars.MinSpeed : 0.001; } }
		virtual public int EncoderCount { get { return m_pars.EncoderCount; } }
		/// <summary>
		/// Converts by name: the configured enum's name is parsed as RelPRV.TmlTransportType and
		/// returned as its int. A name missing from that enum makes Enum.Parse throw.
		/// </summary>
		virtual public int TmlTransport { get { return (int)Enum.Parse(typeof(RelPRV.TmlTransportType), m_pars.TmlTransport.ToString()); } }
		virtual public int TmlPort { get { return m_pars.TmlPort; } }
		/// <summary>
		/// Both of these return constants whatever the configuration says.
		/// </summary>
		virtual public bool UseMotionStatus { get { return false; } }
		virtual public int DebugMode { get { return 0; } }
		virtual public int TmlAxis { get { return m_pars.TmlAxis; } }
		virtual public double Acceleration { get { return m_pars.Acceleration; } }
		/// <summary>
		/// Falls back to 4000 when ResetTime is not specified.
		/// </summary>
		virtual public int ResetTime { get { return m_pars.ResetTimeSpecified ? m_pars.ResetTime : 4000; } } // время ресета
		virtual public double EncoderDivider { get { return m_pars.EncoderDividerSpecified ? m_pars.EncoderDivider : 1; } }
		virtual public bool SecondaryEncoderEnabled { get { return m_pars.SecondaryEncoderEnabled; } }
		virtual public int XilDivider { get { return m_pars.XilDivider; } }
		/// <summary>
		/// Returns 0.0 when unset. ParkingPositionSpecified lets callers tell this apart from a
		/// configured zero.
		/// </summary>
		virtual public double ParkingPosition { get { if (m_pars.ParkingPositionSpecified == false) return 0.0; return m_pars.ParkingPosition; } }
		virtual public bool ParkingPositionSpecified { get { return m_pars.ParkingPositionSpecified; } }

	}

	class TmlPanParameters : TmlParameters, ITmlPanParameters
	{

		/// <summary>
		/// The constructor only accepts TmlMotor_1_ParametersType, so this downcast of m_pars
		/// matches what was stored.
		/// </summary>
		internal TmlMotor_1_ParametersType pars { get { return (TmlMotor_1_ParametersType)m_pars; } }

		internal TmlPanParameters(TmlMotor_1_ParametersType _ob) : base(_ob)
		{
		}

		/// <summary>
		/// Defaults when a value is unset: RotationAccuracy 10, ReturnSpeed 0.5, TargetingSpeed
		/// 0.01, GearBox 1.
		/// </summary>
		public	int		RotationAccuracy		{ get { return pars.RotationAccuracySpecified ? pars.RotationAccuracy : 10; } }
		public	double	ReturnSpeed				{ get { return pars.ReturnSpeedSpecified ? pars.ReturnSpeed : 0.5; } }
		public	double	VelocityFactor			{ get { return pars.VelocityFactor; } }
		public	double	TargetingSpeed			{ get { return pars.TargetingSpeedSpecified ? pars.TargetingSpeed : 0.01; } }
		public	int		GearBox					{ get { return pars.GearBoxSpecified ? pars.GearBox : 1; } }
		public	int		InputAxisEncoderCount	{ get { return pars.InputAxisEncoderCount; } }
		public	bool	InputAxisEncoderCountSpecified { get { return pars.InputAxisEncoderCountSpecified; } }

		/// <summary>
		/// Each read builds a new table, and the result is null when that setup element is absent.
		/// </summary>
		public Hashtable TmlSetup { get { return _TmlSetup(pars.TmlSetup); } }
		public Hashtable TmlSetupPos { get { return _TmlSetup(pars.TmlSetupPos); } }
		public Hashtable TmlSetupWork { get { return _TmlSetup(pars.TmlSetupWork); } }

		/// <summary>
		/// Only properties are read, not fields. A property named XSpecified is taken as the flag
		/// for X, every other property is stored by name, and entries whose flag is false are then
		/// removed. For example, Speed, SpeedSpecified=false and Mode give a table holding only
		/// Mode. Each "Specified" property must be a bool, or the cast below throws.
		/// </summary>
		public Hashtable _TmlSetup(TmlSetupType ts)
		{
			if (ts == null) return null;

			Hashtable h = new Hashtable();
			Hashtable hb = new Hashtable();

			string ss = "Specified";
			int ls = ss.Length;

			System.Reflection.PropertyInfo[] propertyInfo = ts.GetType().GetProperties();

			foreach (System.Reflection.PropertyInfo pi in propertyInfo)
			{
				string n = pi.Name;
				object o = pi.GetValue(ts, null);
				if (n.EndsWith(ss))
				{
					hb.Add(n.Substring(0, n.Length - ls), o);
				}
				else
				{
					h.Add(n, o);
				}
			}

			//проверяем Specified
			foreach (DictionaryEntry de in hb)
			{
				// Hashtable.Remove ignores a missing key, so a flag without a matching value
				// property causes no error.
				if (!(bool)de.Value) h.Remove(de.Key);
			}

			return h;

		}
		/// <summary>
		/// Defaults: TimeCorr 0.6 and CompletePass false when not set.
		/// </summary>
		public double TimeCorr { get { return pars.TimeCorrSpecified ? pars.TimeCorr : 0.6; } }
		public bool CompletePass { get { return pars.CompletePassSpecified ? pars.CompletePass : false; } }
	}

	class TmlMirrorParameters : TmlParameters, ITmlMirrorParameters
	{
		internal TmlMotor_ParametersType pars { get { return (TmlMotor_ParametersType)m_pars; } }

		internal TmlMirrorParameters(TmlMotor_ParametersType _ob) : base(_ob)
		{ }

		/// <summary>
		/// Index mark capture comes from ChkMirrorZero and defaults to false; bMirrorDown defaults
		/// to true.
		/// </summary>
		virtual public bool UseIndexMarkCapture { get { return (pars.ChkMirrorZeroSpecified?pars.ChkMirrorZero:false); } }
		virtual public bool bMirrorDown { get { return (pars.MirrorDownSpecified?pars.MirrorDown:true); } }
	}
}
