/*
 * Programs two Si4133 frequency synthesizers, signal and heterodyne, plus the ADC reference
 * dividers from a frequency-state object, and returns the converter parameters for the active
 * frequencies. Init must run first: it finds both synths by role, registers this block under the
 * frequency role and fetches the ADC, and every set or restore call throws if either synth is
 * missing. SetFrequencies handles FreqStateLHH and sends FreqStateLHH_Ex to an extended path that
 * can skip a repeated set. A set that completes records the state and converter list, which
 * RestoreFrequency later replays, and each synth write is followed by a readback stored in
 * FrDiagStatus.
 */
using System;

using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.RelPRV;

using norlania.lib.system;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    public class FBFreqBASiLabs : FBFreqBase
    {
        /// <summary>
        /// Last state given to SetFrequencies or RestoreFrequencies; RestoreFrequency replays it,
        /// and SetFrequencies_Ex compares against it to skip repeat work.
        /// </summary>
        protected IFState       m_savedFreqState;
        /// <summary>
        /// Converter list that goes with m_savedFreqState; RestoreFrequencies clears it when the
        /// state changes, so SetFrequencies_Ex will not return converters built for another state.
        /// </summary>
        protected IConvParameters[] m_savedConvParams;

        /// <summary>
        /// Both synths are found by role in Init and are used through the FsSi4133 type; each set
        /// and restore path throws an ApplicationException if either is null.
        /// </summary>
        public IFSynth          Heterodyne;
        public IFSynth          Signal;


        /// <summary>
        /// These back Freq, LFreq, DF and the GetInfo text; they start at 0.0 and this class does
        /// not assign them itself.
        /// </summary>
        protected double        hfreq = 0.0;
        protected double        lfreq = 0.0;
        protected double        df = 0.0;

        /// <summary>
        /// Readback results, with index 0 for the signal synth and index 1 for the heterodyne, each
        /// written right after that synth is programmed.
        /// </summary>
        private int[]           m_frst = new int[2];

        public int[]            FrDiagStatus { get { return m_frst; } }

        public override double  Freq { get { return hfreq; } }
        public override double  LFreq { get { return lfreq; } }
        public override double  DF { get { return df; } }

        public override FreqDriverType GetFreqDriverType()
        {
            return FreqDriverType.BASi4133;
        }

        /// <summary>
        /// Replays the recorded state through RestoreFrequencies, which reprograms the synths and
        /// the modulation filter but not the ADC dividers or LVDS; with no recorded state it only
        /// logs.
        /// </summary>
        public override void RestoreFrequency()
        {
            if (m_savedFreqState != null)
            {
                HWEnv.WriteLine("Restoring Frequency State");
                this.RestoreFrequencies(m_savedFreqState);
            }
            else
            {
                HWEnv.WriteLine("******Can not Restore Frequency State -- no saved state");
            }
        }


        /// <summary>
        /// Extended states take their own path before the FreqStateLHH check, and any other state
        /// type throws.
        /// </summary>
        public override IConvParameters[] SetFrequencies(IFState fss, bool force = false)
        {
            // Same object as adc, used here through the IADC_BR interface for the low-frequency
            // calls.
            IADC_BR adc1 = adc;
            if (fss is FreqStateLHH_Ex)
            {
                return SetFrequencies_Ex(fss as FreqStateLHH_Ex, force);
            }

            if (!(fss is FreqStateLHH))
            { 
                throw (new System.ApplicationException("Wrong Frequency State object in FBFreqBASiLabs"));
            }

            FreqStateLHH fs = fss as FreqStateLHH;

            string sfs = fs.ToString();
            HWEnv.WriteLine("Setting Frequencies "  + sfs );


            // Reference divider A serves either high-frequency alternative; when neither is active
            // it is switched off.
            if (fs.HFActive || fs.HF1Active)
                adc.SetRefDivider(fs.RefDividerA);
            else
                adc.DisableRefA();

            // The low divider is programmed only when low frequency is active, its generation is
            // enabled and the divider is non-zero; otherwise low frequency is disabled.
            if (fs.LFActive && fs.RefDividerB != 0 && fs.LFGenerationEnabled)
                adc1.SetLowDivider(fs.RefDividerB);
            else
                adc1.DisableLowFreq(); // 0 - disable

            // The LVDS link is activated on each call, before any synth is programmed.
            IMCBspModule digital = manager.GetCommunicationModule().m_digital;
            LVDSModule lv = digital.LVDS;
            lv.Activate();

            melvania.lib.HWEnv.HWEnv.WriteLine(fs.ToString());

            IConvParameters conv0 = null;

            // These checks run after the ADC has been reconfigured, so a throw here leaves the ADC
            // changed, no synth programmed and the earlier saved state in place.
            if (fs.HFActive && fs.HF1Active)
                throw (new System.ApplicationException("Both High Frequencies are active -- not supported yet"));


            if (Signal == null)
                throw (new System.ApplicationException("Signal synth not found"));
            if (Heterodyne == null)
                throw (new System.ApplicationException("Heterodyne synth not found"));

            IConvParameters[] cpa;
            FsSi4133 sig  = Signal as FsSi4133;
            FsSi4133 htd = Heterodyne as FsSi4133;

            // Each synth has two oscillator slots: slot 0 serves HFActive with output divider K0,
            // and slot 1 serves HF1Active with output divider fixed at 1. Example: HFActive with
            // generation enabled gives slot 0 on with R, S and K0 and slot 1 off.
            if (fs.HFActive || fs.HF1Active)
            {
                //++ BA Signal setup
                FOscState equity = new FOscState();
                // The signal synth's slots also need HFGenerationEnabled, while the heterodyne
                // slots below follow the active flags alone.
                equity.m_Enabled = fs.HFActive && fs.HFGenerationEnabled; //on if HFActive
                if (equity.m_Enabled)
                {
                    equity.m_Divider = fs.FSyntR;
                    equity.m_Multiplier = fs.FSyntS;
                    equity.m_OutputDivider = fs.FSyntK0;
                }

                FOscState EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = fs.HF1Active && fs.HFGenerationEnabled;  //on in HF1Active alternative
                if (EmptyOsc.m_Enabled)
                {
                    EmptyOsc.m_Divider = fs.FSyntR;
                    EmptyOsc.m_Multiplier = fs.FSyntS;
                    EmptyOsc.m_OutputDivider = 1;
                }

                FSynthStateSi4133 sstate = new FSynthStateSi4133(equity, EmptyOsc);
                sig.SetFSynthState(sstate);
                // The readback index is the first enabled slot, or -1 when both are off, as
                // happens for the signal synth when generation is disabled.
                m_frst[0] = sig.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                //-- BA Signal setup

                //++ BA Heterodyne setup
                equity = new FOscState();
                equity.m_Enabled = fs.HFActive;  //on if HFActive
                if (equity.m_Enabled)
                {
                    equity.m_Divider = fs.FSyntR;
                    // Same slot layout as the signal synth but with multiplier H in place of S.
                    equity.m_Multiplier = fs.FSyntH;
                    equity.m_OutputDivider = fs.FSyntK0;
                }

                EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = fs.HF1Active; //on in HF1Active alternative
                if (EmptyOsc.m_Enabled)
                {
                    EmptyOsc.m_Divider = fs.FSyntR;
                    EmptyOsc.m_Multiplier = fs.FSyntH;
                    EmptyOsc.m_OutputDivider = 1;
                }

                sstate = new FSynthStateSi4133(equity, EmptyOsc);
                htd.SetFSynthState(sstate);
                m_frst[1] = htd.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));                
                //-- BA Heterodyne setup

                if (fs.HFActive)
                    conv0 = fs.HConv;
                else if (fs.HF1Active)
                    conv0 = fs.HConv1;
            }
            else
            {
                // With no high frequency active, both synths get the same state with both slots
                // disabled, and both readbacks use index -1.
                FOscState EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = false;  //not in use for matching calibration signal                
                FOscState EmptyOsc1 = new FOscState();
                EmptyOsc1.m_Enabled = false; //not in use for matching calibration signal

                FSynthStateSi4133 sstate = new FSynthStateSi4133(EmptyOsc, EmptyOsc1);
                sig.SetFSynthState(sstate);
                m_frst[0] = sig.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                htd.SetFSynthState(sstate);
                m_frst[1] = htd.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
            }
            
            // The low-frequency converter comes first, then the high one. Example: LFActive with
            // HF1Active gives [LConv, HConv1]; with nothing active the method throws before any
            // state is saved.
            if (fs.LFActive)
            {
                //2-nd BA setup
                if ( conv0 != null)
                {
                    //if both heterodyne and (fixed) low frequency
                    cpa = new IConvParameters[2];
                    cpa[0] = fs.LConv;
                    cpa[1] = conv0;
                }
                else
                {
                    //only low frequency
                    cpa = new IConvParameters[1];
                    cpa[0] = fs.LConv;
                }
            }
            else
            {
                if (conv0 != null)
                {
                    cpa = new IConvParameters[1];
                    cpa[0] = conv0;
                }
                else
                    throw (new ApplicationException(" No frequencies active in SetFrequencies"));
            }

            // The modulation filter is set to the low frequency only when low frequency is active;
            // otherwise it keeps its earlier setting.
            FBModulation mod = manager.GetModulation();
            if (mod != null && fs.LFActive)
                mod.SetFilter(fs.GetLFreq());

            // Reached only after every step above, so a throw anywhere earlier leaves the previous
            // saved state and converters in place.
            m_savedFreqState = fss;
            m_savedConvParams = cpa;

            return cpa;
        }

        /// <summary>
        /// Returns the stored converters without touching hardware when the same state, by its
        /// Equals, was set before and force is false; both saved fields must be non-null for this
        /// shortcut.
        /// </summary>
        IConvParameters[] SetFrequencies_Ex(FreqStateLHH_Ex fs, bool force = false)
        {
            string sfs = fs.ToString();
            if (m_savedFreqState != null && m_savedConvParams != null && m_savedFreqState.Equals(fs) && !force  )
            {
                HWEnv.WriteLine("Frequency is already set - no op" + sfs);
                return m_savedConvParams;
            }
            HWEnv.WriteLine("Setting Frequencies " + sfs);

            if (fs.HFActive || fs.HF1Active)
                adc.SetRefDivider(fs.RefDividerA);
            else
                adc.DisableRefA();

            // For the extended state the low divider is loaded together with the state's bit table
            // in place of a plain divider.
            if (fs.LFActive && fs.RefDividerB != 0 && fs.LFGenerationEnabled)
                adc.SetLowBitSeq(fs.RefDividerB, fs.BitTbl);
            else
                adc.DisableLowFreq(); // 0 - disable

            IMCBspModule digital = manager.GetCommunicationModule().m_digital;
            LVDSModule lv = digital.LVDS;
            lv.Activate();

            HWEnv.WriteLine(fs.ToString());

            if (fs.HFActive && fs.HF1Active)
                throw (new System.ApplicationException("Both High Frequencies are active -- not supported yet"));


            if (Signal == null)
                throw (new System.ApplicationException("Signal synth not found"));
            if (Heterodyne == null)
                throw (new System.ApplicationException("Heterodyne synth not found"));

            FsSi4133 sig = Signal as FsSi4133;
            FsSi4133 htd = Heterodyne as FsSi4133;

            if (fs.HFActive || fs.HF1Active)
            {
                //++ BA Signal setup
                FOscState equity = new FOscState();
                equity.m_Enabled = fs.HFActive && fs.HFGenerationEnabled; //on if HFActive
                if (equity.m_Enabled)
                {
                    equity.m_Divider = fs.FSyntR;
                    equity.m_Multiplier = fs.FSyntS;
                    equity.m_OutputDivider = fs.FSyntK0;
                }

                FOscState EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = fs.HF1Active && fs.HFGenerationEnabled;  //on in HF1Active alternative
                if (EmptyOsc.m_Enabled)
                {
                    EmptyOsc.m_Divider = fs.FSyntR;
                    EmptyOsc.m_Multiplier = fs.FSyntS;
                    EmptyOsc.m_OutputDivider = 1;
                }

                FSynthStateSi4133 sstate;
                sstate = new FSynthStateSi4133(equity, EmptyOsc);

                // An exception from programming the signal synth is passed on here, so the
                // heterodyne is not programmed and the state is not saved.
                sig.SetFSynthState(sstate); 

                //load + diagnostics for BA synthesizer
                if (fs.HFGenerationEnabled)
                {
                    // The signal readback runs only when generation is enabled; otherwise
                    // m_frst[0] keeps the value from an earlier call.
                    if (fs.HF1Active || fs.HFActive)
                    {
                        m_frst[0] = sig.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 : (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                    }
                }

                //-- BA Signal setup

                //++ BA Heterodyne setup
                equity = new FOscState();
                equity.m_Enabled = fs.HFActive;  //on if HFActive
                if (equity.m_Enabled)
                {
                    equity.m_Divider = fs.FSyntR;
                    equity.m_Multiplier = fs.FSyntH;
                    equity.m_OutputDivider = fs.FSyntK0;
                }

                EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = fs.HF1Active; //on in HF1Active alternative
                if (EmptyOsc.m_Enabled)
                {
                    EmptyOsc.m_Divider = fs.FSyntR;
                    EmptyOsc.m_Multiplier = fs.FSyntH;
                    EmptyOsc.m_OutputDivider = 1;
                }

                sstate = new FSynthStateSi4133(equity, EmptyOsc);
                htd.SetFSynthState(sstate);
                //load + diagnostics for BA synthesizer
                m_frst[1] = htd.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 : (sstate.m_Osc[1].m_Enabled ? 1 : -1));                
                //-- BA Heterodyne setup

            }
            else
            {
                FOscState EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = false;  //not in use for matching calibration signal                
                FOscState EmptyOsc1 = new FOscState();
                EmptyOsc1.m_Enabled = false; //not in use for matching calibration signal

                FSynthStateSi4133 sstate = new FSynthStateSi4133(EmptyOsc, EmptyOsc1);
                sig.SetFSynthState(sstate);
                m_frst[0] = sig.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                htd.SetFSynthState(sstate);
                m_frst[1] = htd.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
            }

            // Converters are collected by index 0 to 3 in order, skipping nulls, so the result can
            // be empty, whereas the non-extended path throws when no frequency is active.
            System.Collections.ArrayList  convs = new System.Collections.ArrayList();
            int ia;
            for (ia = 0; ia < 4; ia++)
            {
                if (fs.GetConv(ia) != null)
                {
                    convs.Add(fs.GetConv(ia));
                }
            }

            IConvParameters[] cpa = (IConvParameters[])convs.ToArray(typeof(IConvParameters));


            // Same filter rule as SetFrequencies.
            FBModulation mod = manager.GetModulation();
            if (mod != null && fs.LFActive)
                mod.SetFilter(fs.GetLFreq());

            // Saved only after all hardware steps, so an exception above leaves the previous state
            // for RestoreFrequency.
            m_savedFreqState = fs;
            m_savedConvParams = cpa;

            return cpa;
        }

        /// <summary>
        /// Reprograms the synths and the modulation filter from a state, without touching the ADC
        /// dividers or LVDS and without returning converters.
        /// </summary>
        public void RestoreFrequencies(IFState fss)
        {
            // The saved converters belong to the saved state; another state needs a full set.
            if (!Equals(fss, m_savedFreqState))
                m_savedConvParams = null;
            // The state is recorded before validation and programming, so a later RestoreFrequency
            // replays it even if this call throws.
            m_savedFreqState = fss;

            if (fss is FreqStateLHH_Ex)
            {
                RestoreFrequencies_Ex(fss as FreqStateLHH_Ex);
                return;
            }

            if (!(fss is FreqStateLHH))
            {
                throw (new System.ApplicationException("Wrong Frequency State object in FBFreqBASiLabs"));
            }

            FreqStateLHH fs = fss as FreqStateLHH;

            string sfs = fs.ToString();
            HWEnv.WriteLine("Setting Frequencies" + sfs);


            HWEnv.WriteLine( fs.ToString());

            // Both high-frequency alternatives at once are refused here as well.
            if (fs.HFActive && fs.HF1Active)
                throw (new System.ApplicationException("Both High Frequencies are active -- not supported yet"));


            if (Signal == null)
                throw (new System.ApplicationException("Signal synth not found"));
            if (Heterodyne == null)
                throw (new System.ApplicationException("Heterodyne synth not found"));

            FsSi4133 sig = Signal as FsSi4133;
            FsSi4133 htd = Heterodyne as FsSi4133;

            // Same slot rules as SetFrequencies: slot 0 for HFActive with K0, slot 1 for HF1Active
            // with divider 1, and signal slots also need generation enabled.
            if (fs.HFActive || fs.HF1Active)
            {
                //++ BA Signal setup
                FOscState equity = new FOscState();
                equity.m_Enabled = fs.HFActive && fs.HFGenerationEnabled; //on if HFActive
                if (equity.m_Enabled)
                {
                    equity.m_Divider = fs.FSyntR;
                    equity.m_Multiplier = fs.FSyntS;
                    equity.m_OutputDivider = fs.FSyntK0;
                }

                FOscState EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = fs.HF1Active && fs.HFGenerationEnabled;  //on in HF1Active alternative
                if (EmptyOsc.m_Enabled)
                {
                    EmptyOsc.m_Divider = fs.FSyntR;
                    EmptyOsc.m_Multiplier = fs.FSyntS;
                    EmptyOsc.m_OutputDivider = 1;
                }

                FSynthStateSi4133 sstate = new FSynthStateSi4133(equity, EmptyOsc);
                sig.SetFSynthState(sstate);
                m_frst[0] = sig.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                //-- BA Signal setup

                //++ BA Heterodyne setup
                equity = new FOscState();
                equity.m_Enabled = fs.HFActive;  //on if HFActive
                if (equity.m_Enabled)
                {
                    equity.m_Divider = fs.FSyntR;
                    equity.m_Multiplier = fs.FSyntH;
                    equity.m_OutputDivider = fs.FSyntK0;
                }

                EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = fs.HF1Active; //on in HF1Active alternative
                if (EmptyOsc.m_Enabled)
                {
                    EmptyOsc.m_Divider = fs.FSyntR;
                    EmptyOsc.m_Multiplier = fs.FSyntH;
                    EmptyOsc.m_OutputDivider = 1;
                }

                sstate = new FSynthStateSi4133(equity, EmptyOsc);
                htd.SetFSynthState(sstate);
                m_frst[1] = htd.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                //-- BA Heterodyne setup
            }
            else
            {
                FOscState EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = false;  //not in use for matching calibration signal                
                FOscState EmptyOsc1 = new FOscState();
                EmptyOsc1.m_Enabled = false; //not in use for matching calibration signal

                FSynthStateSi4133 sstate = new FSynthStateSi4133(EmptyOsc, EmptyOsc1);
                sig.SetFSynthState(sstate);
                m_frst[0] = sig.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                htd.SetFSynthState(sstate);
                m_frst[1] = htd.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
            }


            // Same filter rule as SetFrequencies.
            FBModulation mod = manager.GetModulation();
            if (mod != null && fs.LFActive)
                mod.SetFilter(fs.GetLFreq());

        }
        
        /// <summary>
        /// restore frequencies with bit table embedded into FreqState
        /// </summary>
        /// <param name="fs"></param>
        private void RestoreFrequencies_Ex(FreqStateLHH_Ex fs)
        {

            string sfs = fs.ToString();
            HWEnv.WriteLine("Setting Frequencies" + sfs);

            HWEnv.WriteLine(fs.ToString());

            if (fs.HFActive && fs.HF1Active)
                throw (new System.ApplicationException("Both High Frequencies are active -- not supported yet"));

            if (Signal == null)
                throw (new System.ApplicationException("Signal synth not found"));
            if (Heterodyne == null)
                throw (new System.ApplicationException("Heterodyne synth not found"));

            FsSi4133 sig = Signal as FsSi4133;
            FsSi4133 htd = Heterodyne as FsSi4133;

            if (fs.HFActive || fs.HF1Active)
            {
                //++ BA Signal setup
                FOscState equity = new FOscState();
                equity.m_Enabled = fs.HFActive && fs.HFGenerationEnabled; //on if HFActive
                if (equity.m_Enabled)
                {
                    equity.m_Divider = fs.FSyntR;
                    equity.m_Multiplier = fs.FSyntS;
                    equity.m_OutputDivider = fs.FSyntK0;
                }

                FOscState EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = fs.HF1Active && fs.HFGenerationEnabled;  //on in HF1Active alternative
                if (EmptyOsc.m_Enabled)
                {
                    EmptyOsc.m_Divider = fs.FSyntR;
                    EmptyOsc.m_Multiplier = fs.FSyntS;
                    EmptyOsc.m_OutputDivider = 1;
                }

                FSynthStateSi4133 sstate;
                sstate = new FSynthStateSi4133(equity, EmptyOsc);

                // Errors from programming the signal synth are swallowed here, so its readback and
                // the heterodyne setup still run.
                try 
                {
                    sig.SetFSynthState(sstate);
                }
                catch {}
                // Unlike SetFrequencies_Ex, this readback is not tied to HFGenerationEnabled, so
                // it runs with index -1 when both signal slots are off.
                m_frst[0] = sig.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 : (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                //-- BA Signal setup

                //++ BA Heterodyne setup
                equity = new FOscState();
                equity.m_Enabled = fs.HFActive;  //on if HFActive
                if (equity.m_Enabled)
                {
                    equity.m_Divider = fs.FSyntR;
                    equity.m_Multiplier = fs.FSyntH;
                    equity.m_OutputDivider = fs.FSyntK0;
                }

                EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = fs.HF1Active; //on in HF1Active alternative
                if (EmptyOsc.m_Enabled)
                {
                    EmptyOsc.m_Divider = fs.FSyntR;
                    EmptyOsc.m_Multiplier = fs.FSyntH;
                    EmptyOsc.m_OutputDivider = 1;
                }

                sstate = new FSynthStateSi4133(equity, EmptyOsc);
                htd.SetFSynthState(sstate);
                m_frst[1] = htd.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                //-- BA Heterodyne setup
            }
            else
            {
                FOscState EmptyOsc = new FOscState();
                EmptyOsc.m_Enabled = false;  //not in use for matching calibration signal                
                FOscState EmptyOsc1 = new FOscState();
                EmptyOsc1.m_Enabled = false; //not in use for matching calibration signal

                FSynthStateSi4133 sstate = new FSynthStateSi4133(EmptyOsc, EmptyOsc1);
                sig.SetFSynthState(sstate);
                m_frst[0] = sig.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
                htd.SetFSynthState(sstate);
                m_frst[1] = htd.DiagnosticReadBack(sstate.m_Osc[0].m_Enabled ? 0 :
                                      (sstate.m_Osc[1].m_Enabled ? 1 : -1));
            }
        }
        
        /// <summary>
        /// Each value is printed with three decimals, for example "HF: 0.000, LF: 0.000, DF: 0.000"
        /// while the fields are still at their starting values.
        /// </summary>
        public override string GetInfo()
        {
            return String.Format("HF: {0:f3}, LF: {1:f3}, DF: {2:f3}", hfreq, lfreq, df);
        }

        /// <summary>
        /// Must run before any set or restore call: it reads the main frequency, finds both synths
        /// by role, registers this block under the frequency role and, through InitBA, fetches the
        /// ADC.
        /// </summary>
        public override void Init()
        {
            MainFreq = manager.GetMainFrequency();
            Heterodyne = FSynthByRole(FBRole.Heterodyne);
            Signal = FSynthByRole(FBRole.Signal);
            manager.Fblocks.AddFunctionalBlock(FBRole.Freq, this);
            InitBA();
        }


        /// <summary>
        /// Builds a state seeded with the main frequency and lets the configuration fill in entry
        /// ip.
        /// </summary>
        public override IFStateLH FillFreqState(melvania.lib.RelPRV.IPrvConfiguration cfg, int ip)
        {
            FreqStateLH fs00 = new FreqStateLH( MainFrequency() );
            cfg.FillFreqState(fs00, ip);
            return fs00;
        }


        /// <summary>
        /// A missing ADC, or one that is not IADC_BRA, is reported as a severe error instead of
        /// thrown, and adc is left null.
        /// </summary>
        protected void InitBA()
        {
            adc = manager.GetADC() as IADC_BRA;
            if (adc == null )
                ModuleManager.ErrHandler.NotifyError("Cannot Initialize Freq -- no ADC", 
                                        ErrorLevel.Severe, ErrorLocation.ParameterFile);
        }


    }
}
