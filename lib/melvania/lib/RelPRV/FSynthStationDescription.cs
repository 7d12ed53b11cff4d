/*
 * Wraps generated synthesizer parameter objects in read-only interface views.
 * FSynthStationDescriptionEx casts the station parameters to SYNTHESIZERType. On each call it
 * builds new Oscillator and FilterRange wrappers over the Oscillators and ModulationFilter arrays,
 * and each Oscillator wraps its OutputDivider array in the same way when asked. The enum-typed
 * properties convert generated enum values to interface enums by member name, so each pair of
 * enums must share member names.
 */
using System;
using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{
    using melvania.lib.Interfaces;

    /// <summary>
    /// Adds no behaviour of its own; the base constructor does all the reflection-driven parsing of
    /// the station parameters.
    /// </summary>
    internal class FSynthStationDescription : StationDescription, IFSynthStationDescription 
    {
        internal FSynthStationDescription(string _name, CBUSStationType pars, CBUS_ParameterType[] _cbps)
            : base(_name, pars, _cbps)
        {
            
        }

    }
    internal class Oscillator: IOscillator
    {
        private OscillatorType m_o;
        internal Oscillator(OscillatorType _o)
        {
            m_o = _o;
        }


        #region IOscillator Members

        public OscID ID
        {
            get { 
                OscIDType oii = m_o.OscID;
                // Conversion goes through the member name: ToString gives the generated enum's
                // name and Enum.Parse looks it up in OscID. A name that OscID lacks throws
                // ArgumentException instead of mapping numerically.
                return (OscID)Enum.Parse(typeof(OscID), oii.ToString()); }
        }

        public int DividerMax
        {
            get { return m_o.DividerMax; }
        }

        public int DividerMin
        {
            get { return m_o.DividerMin; }
        }

        public int MultiplierMax
        {
            get { return m_o.MultiplierMax; }
        }

        public int MultiplierMin
        {
            get { return m_o.MultiplierMin; }
        }

        public double ReferenceHigh
        {
            get { return m_o.ReferenceHigh; }
        }

        public double ReferenceLow
        {
            get { return m_o.ReferenceLow; }
        }

        public Activity Activity
        {
            get { 
                OscActivityType oat = m_o.OscActivity;
                return (Activity)Enum.Parse(typeof(Activity), oat.ToString()); }
        }

        public OscRole Role
        {
            get {
                OscRoleType oat = m_o.OscRole;
                return (OscRole)Enum.Parse(typeof(OscRole), oat.ToString()); }
        }

        public IOutputDivider[] GetOutputDividers()
        {
            // A new array of new wrappers is built on every call, but the wrappers read the same
            // underlying OutputDividerType objects. A null OutputDivider array throws
            // NullReferenceException here.
            OutputDividerType[] odt = m_o.OutputDivider;
            OutputDivider[] outp = new OutputDivider[odt.Length];
            for (int i = 0; i < odt.Length; i++)
                outp[i] = new OutputDivider(odt[i]);
            return outp;
        }

        #endregion
    }
    internal class OutputDivider: IOutputDivider
    {
        private OutputDividerType m_o;
        internal OutputDivider(OutputDividerType _o)
        {
            m_o = _o;
        }

        #region IOutputDivider Members

        public int DivK
        {
            get { return m_o.DivK; }
        }

        public double HighFrequencyLimit
        {
            get { return m_o.HighFrequencyLimit; }
        }

        public double LowFrequencyLimit
        {
            get { return m_o.LowFrequencyLimit; }
        }

        #endregion
    }
    internal class FilterRange : IFilterRange
    {
        private FilterRangeType m_f;
        internal FilterRange(FilterRangeType _f)
        {
            m_f = _f;
        }

        #region IFilterRange Members

        /// <summary>
        /// FreqHigh and FreqLow map to HighFrequency and LowFrequency of the generated range.
        /// </summary>
        public double FreqHigh
        {
            get { return m_f.HighFrequency; }
        }

        public double FreqLow
        {
            get { return m_f.LowFrequency; }
        }

        #endregion
    }

    internal class FSynthStationDescriptionEx : FSynthStationDescription, IFSynthStationDescriptionEx
    {
        private SYNTHESIZERType m_sy;
        internal FSynthStationDescriptionEx(string _name, CBUSStationType pars, CBUS_ParameterType[] _cbps)
            : base(_name, pars, _cbps)
        {
            // Throws InvalidCastException unless pars is a SYNTHESIZERType; ProcessorDescr creates
            // this class from its SYNTHESIZERType branch.
            m_sy = (SYNTHESIZERType)pars;
        }
        #region IFSynthStationDescriptionEx Members

        public IOscillator[] GetOscillators()
        {
            // Same copy-on-call pattern as GetOutputDividers; a null Oscillators or
            // ModulationFilter array throws NullReferenceException.
            OscillatorType[] od = m_sy.Oscillators;
            Oscillator[] ores = new Oscillator[od.Length];
            for (int i = 0; i < od.Length; i++)
                ores[i] = new Oscillator(od[i]);
            return ores;
        }

        public IFilterRange[] GetFilterRanges()
        {
            FilterRangeType[] frt = m_sy.ModulationFilter;
            FilterRange[] frts = new FilterRange[frt.Length];
            for (int i = 0; i < frt.Length; i++)
                frts[i] = new FilterRange(frt[i]);
            return frts;
        }

        #endregion
    }
}
