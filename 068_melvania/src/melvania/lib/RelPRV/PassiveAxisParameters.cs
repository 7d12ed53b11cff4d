/*
 * Wraps a PassiveAxisParametersType so it can be used through IEncoderParameters, with each value
 * read straight from the wrapped object.
 */
namespace melvania.lib.RelPRV
{
    using melvania.lib;
    using melvania.lib.Interfaces;
    using melvania.lib.RelPRVClasses;

    internal class PassiveAxisParameters : IEncoderParameters
    {
        protected PassiveAxisParametersType m_pars;

        internal PassiveAxisParameters(PassiveAxisParametersType _ob)
        {
            this.m_pars = _ob;
        }

        public virtual int EncoderCount
        {
            get { return this.m_pars.EncoderCount; }
        }

        public virtual double EncoderDivider
        {
            // When EncoderDividerSpecified is false, the stored divider is ignored and 1.0 is
            // returned.
            get { return !this.m_pars.EncoderDividerSpecified ? 1.0 : (double) this.m_pars.EncoderDivider; }
        }

        /// <summary>
        /// Returns the wrapped object itself, so changes made through it show up in EncoderCount
        /// and EncoderDivider.
        /// </summary>
        internal PassiveAxisParametersType pars
        {
            get { return this.m_pars; }
        }
    }
}
