/*
 * Drives two low-frequency generators, A and B, through the ADC's reference and low dividers from
 * a FreqStateLL, and returns the matching converter parameters. Init must run first to fetch the
 * ADC and register the block under the frequency role. Unlike the Si4133 block, it programs no
 * synthesizers, saves no state, and does not support FillFreqState or restoring.
 */
using System;

using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;

using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;


namespace melvania.sc.ScanLib
{
    public class FBFreqBT38 : FBFreqBase
    {
        /// <summary>
        /// Frequencies of generators A and B from the last SetFrequencies call, read by Freq,
        /// LFreq, DF and GetInfo.
        /// </summary>
        public double        lfreqA = 0.0;
        public double        lfreqB = 0.0;

        public override void Init()
        {
            MainFreq = manager.GetMainFrequency();
            manager.Fblocks.AddFunctionalBlock(FBRole.Freq, this);
            adc = manager.GetADC() as IADC_BRA;
            if (adc == null)
                ModuleManager.ErrHandler.NotifyError("Cannot Initialize Freq -- no ADC",
                                        ErrorLevel.Severe, ErrorLocation.ParameterFile);
        }
                

        
        //------------- abstract props

        public override double Freq { get { return lfreqA; } }
        public override double LFreq { get { return lfreqB; } }

        /// <summary>
        /// DF reports generator A's frequency, the same value as Freq.
        /// </summary>
        public override double DF { get { return lfreqA; } }

        //-------------
        public override IFStateLH FillFreqState(melvania.lib.RelPRV.IPrvConfiguration cfg, int ip)
        {
            // The configuration-driven fill used by the Si4133 block is refused for this driver.
            throw new ApplicationException("FillFreqState not supported for BT38");
        }

        public override FreqDriverType GetFreqDriverType()
        {
            return FreqDriverType.BT38;
        }

        public override IConvParameters[] SetFrequencies(IFState fs0, bool force = false)
        {
            if (!(fs0 is FreqStateLL))
            {
                throw (new System.ApplicationException("Wrong Frequency State object in FBFreqBT38"));
            }
            FreqStateLL fs = (FreqStateLL)fs0;

            // Each generator's divider is programmed only when that generator is active and its
            // divider is non-zero; otherwise its output is disabled.
            if (fs.GeneratorA_Active && fs.RefDividerA != 0)
                adc.SetRefDivider(fs.RefDividerA);
            else
                adc.DisableRefA();

            if (fs.GeneratorB_Active && fs.RefDividerB != 0)
                adc.SetLowDivider(fs.RefDividerB);
            else
                adc.DisableLowFreq(); 


            HWEnv.WriteLine(fs.ToString());

            // The frequencies are stored whether or not the generators were enabled above.
            lfreqA = fs.GetLA_Freq();
            lfreqB = fs.GetLB_Freq();
            IConvParameters[] cpa;

            // Converter order is A then B; when neither LFA_Active nor LFB_Active is set, the
            // final branch still returns B's converter alone.
            if( fs.LFA_Active && fs.LFB_Active)
            {
                cpa = new IConvParameters[2];
                cpa[0] = fs.LAConv; 
                cpa[1] = fs.LBConv; 
            }
            else
            {
                if(fs.LFA_Active)
                {
                    cpa = new IConvParameters[1];
                    cpa[0] = fs.LAConv;
                }
                else
                {
                    cpa = new IConvParameters[1];
                    cpa[0] = fs.LBConv;
                }
            }

                        
            return cpa;
        }

        public override string GetInfo()
        {
            return String.Format("LF0: {0:f3}, LF1: {1:f3}", lfreqA, lfreqB);
        }

        /// <summary>
        /// Only logs, because this driver keeps no state to replay.
        /// </summary>
        public override void RestoreFrequency()
        {
            Env.WriteLine("******** RestoreFrequency -- not available in BT36");
        }
    }
}
