/*
 * Exposes the mirror and azimuth (pan) motor parameter objects through the mirror and pan
 * parameter interfaces. Both constructors pass the object to DspParameters, which keeps it in
 * m_pars. Each class's pars property casts m_pars back to its own concrete type. Most getters
 * check the matching Specified flag and return a fixed fallback when it is false, so an unset
 * option gets a default instead of the type's zero value.
 */
using melvania.lib.LibWrapper;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;

namespace melvania.lib.RelPRV
{
    internal class DspMirrorParameters : DspParameters, IDspMirrorParameters
	{
        /// <summary>
        /// This cast works because the only constructor accepts a DspMotorMirrorParametersType and
        /// stores it in m_pars.
        /// </summary>
        internal DspMotorMirrorParametersType pars
		{
            get { return (DspMotorMirrorParametersType)m_pars; }
		}

        /// <summary>
        /// The base constructor has already stored _ob in m_pars, so the assignment in the body
        /// writes the same object again.
        /// </summary>
        internal DspMirrorParameters(DspMotorMirrorParametersType _ob)
			:
            base(_ob)
		{
			// La versione Base e' la stessa per tutti gli specchi
			m_pars = _ob;
		}
        #region IDspMirrorParameters Members

        public virtual bool UseIndexMarkCapture
        {
            get
            {
                // When the flag is unset, capture is off, so index mark capture only runs if it is
                // explicitly configured.
                if (pars.ChkMirrorZeroSpecified == false)
                    return false;
                return pars.ChkMirrorZero;
            }
        }

        public virtual bool bMirrorDown
        {
            get
            {
                // Unlike most flags, an unset MirrorDown defaults to true, so the mirror counts as
                // down unless configured otherwise.
                if (pars.MirrorDownSpecified == false)
                    return true;
                return pars.MirrorDown;
            }
        }

        #endregion

        #region ISphericalParameters Members


        public override double TargetingSpeed
        {
            get
            {
                // The mirror's fallback targeting speed is 0.008, lower than the pan's 0.01.
                if (pars.TargetingSpeedSpecified == false)
                    return 0.008;
                return pars.TargetingSpeed;
            }
        }

        #endregion
    }

	// Classe comune parametri tipo PAN
    internal class DspPanParameters : DspParameters, IDspPanParameters
	{
        internal DspPanParameters(DspMotorAzimuthParametersType _ob)
			:base(_ob)
		{
		}
        /// <summary>
        /// This cast works because the constructor only accepts a DspMotorAzimuthParametersType.
        /// </summary>
        internal DspMotorAzimuthParametersType pars
		{
			get	{
                return (DspMotorAzimuthParametersType)m_pars;
			}
		}

        #region IDspPanParameters Members

        public int RotationAccuracy
        {
            get
            {
                // An unset accuracy becomes 10.
                if (pars.RotationAccuracySpecified == false)
                    return 10;

                return pars.RotationAccuracy;
            }
        }

        public double ReturnSpeed
        {
            get {
                if (this.pars.ReturnSpeedSpecified == false)
                    return 0.5;
                return this.pars.ReturnSpeed;
            }
        }

        public double VelocityFactor
        {
            // There is no Specified check here, so an unset factor returns whatever the parameter
            // object holds.
            get { return this.pars.VelocityFactor; }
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
                // An unset gear box becomes a ratio of 1, which passes counts through unscaled.
                if (pars.GearBoxSpecified == false)
                    return 1;
                return pars.GearBox;
            }
        }

        public int InputAxisEncoderCount
        {
            get { return pars.InputAxisEncoderCount; }
        }

        /// <summary>
        /// This exposes the raw flag so callers can tell a configured encoder count from the unset
        /// value returned by InputAxisEncoderCount.
        /// </summary>
        public bool InputAxisEncoderCountSpecified
        {
            get { return pars.InputAxisEncoderCountSpecified; }
        }

        public double TimeCorr
        {
            get
            {
                // An unset time correction becomes 0.6.
                if (pars.TimeCorrSpecified == false)
                    return 0.6;
                return pars.TimeCorr;
            }
        }

        public bool CompletePass
        {
            get
            {
                // An unset CompletePass is false.
                if (pars.CompletePassSpecified == false)
                    return false;
                return pars.CompletePass;
            }
        }
        #endregion
    }

}
