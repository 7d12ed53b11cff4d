/*
 * Holds a scanner's identity and wraps motor axis parameter objects so that callers read settings
 * through interfaces with fixed fallback values. ScannerIdentification is filled by one SetValue
 * call and judged complete by IsCorrect. DspParameters keeps the wrapped parameter object in
 * m_pars. For each optional setting it checks the paired Specified flag and returns a constant
 * default when that flag is false. DspMirrorParameters and DspPanParameters cast m_pars back to
 * their own parameter type to read axis-specific settings, and each supplies its own
 * TargetingSpeed default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;
using norlania.lib.math;

namespace melvania.lib.RelPRV
{
    /// <summary>
    /// All fields start null, UNDEF, false or zero and change only through SetValue, so a newly
    /// constructed instance fails IsCorrect until SetValue has supplied the id, label and class.
    /// </summary>
    public class ScannerIdentification
    {
        public DEFLECTIONSYSTEM DeflectionSystem { get { return m_DeflectionSystem; } }
        public string ProcessingClass { get { return m_ProcessingClass; } }
        public string ScannerLabel { get { return m_ScannerLabel; } }
        public int ZENDENIXVersion { get { return m_ZENDENIXVersion; } }
        public string ScannerId { get { return m_ScannerId; } }
        public int ScannerRepairSeq { get { return m_ScannerRepairSeq; } }
        public bool MaintMode { get { return m_MaintMode; } }

        private DEFLECTIONSYSTEM m_DeflectionSystem = DEFLECTIONSYSTEM.UNDEF;
        private string m_ProcessingClass;
        private string m_ScannerId;
        private string m_ScannerLabel;
        private bool m_MaintMode = false;
        private int m_ScannerRepairSeq;
        private int m_ZENDENIXVersion;

        public ScannerIdentification()
        {
        }

        /// <summary>
        /// Requires the id, label and processing class to be non-null, and allows the deflection
        /// system to stay UNDEF only in maintenance mode. With all strings set and UNDEF, _maint
        /// false gives false and _maint true gives true. Only null is checked, so empty strings
        /// pass.
        /// </summary>
        public bool IsCorrect()
        {
            return m_ScannerId != null && m_ScannerLabel != null && m_ProcessingClass != null &&
                (m_DeflectionSystem != DEFLECTIONSYSTEM.UNDEF || MaintMode == true);
        }

        /// <summary>
        /// Overwrites every field at once without validation, so callers check IsCorrect
        /// afterwards; _rs becomes ScannerRepairSeq and _ver becomes ZENDENIXVersion.
        /// </summary>
        public void SetValue(string _id, string _label, string _class, DEFLECTIONSYSTEM _defl,
            bool _maint, int _rs, int _ver)
        {
            m_DeflectionSystem = _defl;
            m_ProcessingClass = _class;
            m_ScannerId = _id;
            m_ScannerLabel = _label;
            m_ScannerRepairSeq = _rs;
            m_ZENDENIXVersion = _ver;
            m_MaintMode = _maint;
        }
    }

    /// <summary>
    /// When the wrapped type marks a value with a Specified flag, the getter returns a fixed
    /// default while the flag is false. Values without such a flag pass through unchanged. All
    /// readings are virtual so that subclasses can replace individual ones.
    /// </summary>
    internal abstract class DspParameters : IDspParameters
    {
        /// <summary>
        /// Shared with subclasses, which cast it to their own parameter type. Getters read it on
        /// every call, so they reflect the object's current contents.
        /// </summary>
        protected melvania.lib.RelPRVClasses.DspMotorAxisParametersType m_pars;

        internal DspParameters(DspMotorAxisParametersType _ob)
        {
            m_pars = _ob;
        }

        public virtual double MaxSpeed
        {
            get
            {
                // An unspecified MaxSpeed falls back to 0.01, ten times the MinSpeed fallback of
                // 0.001.
                if (m_pars.MaxSpeedSpecified == false)
                    return 0.01;
                return m_pars.MaxSpeed;
            }
        }

        public virtual bool HallSensorPresent
        {
            get
            {
                return m_pars.HallSensorPresent;
            }
        }

        public virtual int HallMap
        {
            get
            {
                return m_pars.HallMap;
            }
        }

        public virtual int HallEmulationOffset
        {
            get
            {
                return m_pars.HallEmulationOffset;
            }
        }

        public virtual int HallEmulationCode
        {
            get
            {
                return m_pars.HallEmulationCode;
            }
        }

        /// <summary>
        /// Reports only the Specified flag, because HallEmulationCode returns the raw field whether
        /// or not it was configured.
        /// </summary>
        public virtual bool HallEmulationCodePresent
        {
            get
            {
                return m_pars.HallEmulationCodeSpecified;
            }
        }

        public virtual double MinSpeed
        {
            get
            {
                if (m_pars.MinSpeedSpecified == false)
                    return 0.001;
                return m_pars.MinSpeed;
            }
        }

        public virtual int EncoderCount
        {
            get
            {
                return m_pars.EncoderCount;
            }
        }

        /// <summary>
        /// Fixed at false here, independent of m_pars, as DebugMode is fixed at 0; only an override
        /// changes either value.
        /// </summary>
        public virtual bool UseMotionStatus
        {
            get
            {
                return false;
            }
        }

        public virtual int DebugMode
        {
            get
            {
                return 0;
            }
        }

        public virtual double Acceleration
        {
            get
            {
                return m_pars.Acceleration;
            }
        }

        public virtual double EncoderDivider
        {
            get
            {
                // An unspecified divider reads as 1.
                if (m_pars.EncoderDividerSpecified == false)
                    return 1;
                return m_pars.EncoderDivider;
            }
        }

        public virtual bool SecondaryEncoderEnabled
        {
            get
            {
                return m_pars.SecondaryEncoderEnabled;
            }
        }

        public virtual int XilDivider
        {
            get
            {
                return m_pars.XilDivider;
            }
        }

        public virtual double ParkingPosition
        {
            get
            {
                // Returns 0 when unspecified, so callers that must tell a configured zero from a
                // missing value check ParkingPositionSpecified.
                if (m_pars.ParkingPositionSpecified == false)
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

        public virtual int PhaseOffset
        {
            get
            {
                return m_pars.PhaseOffset;
            }
        }

        /// <summary>
        /// Reads every public property of t into a name-to-value map, keeps each name ending in
        /// Specified whose value is true, strips that suffix, and maps the base name to that
        /// property's value. A null object yields null. A Specified property that is not bool, or
        /// that has no matching base property, makes the cast or the lookup throw.
        /// </summary>
        public Dictionary<string, object> SpecifiedProperties(object t)
        {
            if (t == null)
                return null;
            string spec = "Specified";
            int speclen = spec.Length;
            Dictionary<string, object> h = t.GetType().GetProperties().ToDictionary(fi => fi.Name, fi => fi.GetValue(t, null));
            // Example: Gain = 5 with GainSpecified = true, and Offset = 2 with OffsetSpecified =
            // false, yield the single entry Gain -> 5.
            return h.Keys.
                Where(x => x.EndsWith(spec) && (bool)h[x]).
                Select(x => x.Substring(0, x.Length - speclen)).
                ToDictionary(x => x, x => h[x]);
        }

        public Dictionary<string, object> MotorSetup
        {
            get
            {
                // Only the nested DspMotorSetup object is inspected, so a null DspMotorSetup gives
                // a null dictionary.
                return SpecifiedProperties(m_pars.DspMotorSetup);
            }
        }

        /// <summary>
        /// Abstract because each axis has its own fallback, 0.008 for the mirror and 0.01 for pan.
        /// </summary>
        public abstract double TargetingSpeed
        {
            get;
        }
    }

    internal class DspMirrorParameters : DspParameters, IDspMirrorParameters
    {
        /// <summary>
        /// Casts m_pars on each read; the constructor accepts only the mirror parameter type, so
        /// the cast holds unless m_pars is reassigned.
        /// </summary>
        internal melvania.lib.RelPRVClasses.DspMotorMirrorParametersType pars { get { return (melvania.lib.RelPRVClasses.DspMotorMirrorParametersType)m_pars; } }

        internal DspMirrorParameters(DspMotorMirrorParametersType _ob)
            : base(_ob)
        {
            m_pars = _ob;
        }

        public virtual bool UseIndexMarkCapture
        {
            get
            {
                // An unspecified flag disables index mark capture.
                if (pars.ChkMirrorZeroSpecified == false)
                    return false;
                return pars.ChkMirrorZero;
            }
        }

        public virtual bool bMirrorDown
        {
            get
            {
                // Unlike the other boolean fallbacks here, an unspecified MirrorDown reads as
                // true.
                if (pars.MirrorDownSpecified == false)
                    return true;
                return pars.MirrorDown;
            }
        }

        public override double TargetingSpeed
        {
            get
            {
                if (pars.TargetingSpeedSpecified == false)
                    return 0.008;
                return pars.TargetingSpeed;
            }
        }
    }

    internal class DspPanParameters : DspParameters, IDspPanParameters
    {

        internal DspPanParameters(DspMotorAzimuthParametersType _ob)
            : base(_ob)
        {
        }

        /// <summary>
        /// Same cast pattern as the mirror class, relying on the constructor accepting only the
        /// azimuth parameter type.
        /// </summary>
        internal melvania.lib.RelPRVClasses.DspMotorAzimuthParametersType pars { get { return (melvania.lib.RelPRVClasses.DspMotorAzimuthParametersType)m_pars; } }

        public int RotationAccuracy
        {
            get
            {
                // An unspecified accuracy reads as 10.
                if (pars.RotationAccuracySpecified == false)
                    return 10;
                return pars.RotationAccuracy;
            }
        }

        public double ReturnSpeed
        {
            get
            {
                // An unspecified return speed reads as 0.5.
                if (pars.ReturnSpeedSpecified == false)
                    return 0.5;
                return pars.ReturnSpeed;
            }
        }

        public double VelocityFactor
        {
            get
            {
                // No Specified check is made, so the raw field value is returned as stored.
                return pars.VelocityFactor;
            }
        }

        public override double TargetingSpeed
        {
            get
            {
                if (pars.TargetingSpeedSpecified == false)
                    return 0.01;
                return pars.TargetingSpeed;
            }
        }

        public int GearBox
        {
            get
            {
                // An unspecified gearbox reads as 1.
                if (pars.GearBoxSpecified == false)
                    return 1;
                return pars.GearBox;
            }
        }

        public int InputAxisEncoderCount
        {
            get
            {
                // No default is substituted; use InputAxisEncoderCountSpecified to learn whether
                // this value was configured.
                return pars.InputAxisEncoderCount;
            }
        }

        public bool InputAxisEncoderCountSpecified
        {
            get
            {
                return pars.InputAxisEncoderCountSpecified;
            }
        }

        public double TimeCorr
        {
            get
            {
                // An unspecified time correction reads as 0.6.
                if (pars.TimeCorrSpecified == false)
                    return 0.6;
                return pars.TimeCorr;
            }
        }

        public bool CompletePass
        {
            get
            {
                // An unspecified CompletePass reads as false.
                if (pars.CompletePassSpecified == false)
                    return false;
                return pars.CompletePass;
            }
        }
    }
}
