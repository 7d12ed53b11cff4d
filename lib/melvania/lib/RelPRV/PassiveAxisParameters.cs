/*
 * Wraps a PassiveAxisParametersType object and exposes its encoder settings through
 * IEncoderParameters, supplying a default where the divider is optional.
 */
namespace melvania.lib.RelPRV
{
    using melvania.lib.Interfaces;
    using melvania.lib.RelPRVClasses;

    internal class PassiveAxisParameters : IEncoderParameters
    {
        protected PassiveAxisParametersType m_pars;

        internal PassiveAxisParameters(PassiveAxisParametersType _ob)
        {
            this.m_pars = _ob;
        }

        internal PassiveAxisParametersType pars
        {
            get
            {
                return this.m_pars;
            }
        }

        public virtual int EncoderCount
        {
            get
            {
                return this.m_pars.EncoderCount;
            }
        }

        public virtual double EncoderDivider
        {
            get
            {
                // When the optional divider is marked as not specified, a neutral 1.0 is returned
                // instead of the unset field value.
                if (!this.m_pars.EncoderDividerSpecified)
                {
                    return 1.0;
                }
                return this.m_pars.EncoderDivider;
            }
        }
    }
}
