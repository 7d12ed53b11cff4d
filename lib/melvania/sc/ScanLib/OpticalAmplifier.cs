/*
 * Wraps an optical amplifier reached through an OptAmpTransport. It logs all registers at scan
 * start and end, parses input power from a text register, and writes a clamped output-power
 * parameter.
 */
using System;

using melvania.sc.ScanLib;
using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
    public class OpticalAmplifier : IOpticalAmplifier
    {
        protected OptAmpTransport m_transport;
        private const System.Int32 OptAmpRegNum = 7;
		private const System.Int32 OptAmpRPMRegNum = 2;
        private const System.Int32 OPWR_prmNum = 20;

        private string NL = System.Environment.NewLine;

        public OpticalAmplifier(OptAmpTransport _transport)
         {
            m_transport=_transport;
        }
		public virtual void OnScanStart()
		{
			LogInfo();
		}
				
		public virtual void OnScanEnd()
		{
		    LogInfo();
		}

		public double GetOptInp()
		{
		    string sPD1 , sp0wr;
		    double p0wr = -60.0;
            sPD1 = m_transport.ReadReg(OptAmpRPMRegNum);
            // The number is the text between "PD1" and the character before "dBm". For "PD1 -12.5
            // dBm" this is " -12.5", which trims and converts to -12.5.
            int iofs1 = sPD1.IndexOf("PD1")+"PD1".Length;
            int iofs2 = sPD1.IndexOf("dBm", iofs1)-1;
            int iLen = iofs2 - iofs1;
            if (iofs1 >0 && iofs2 >0 && iLen>0)
            {
                sp0wr = sPD1.Substring(iofs1, iLen).Trim();
                try
                {
                    p0wr = Convert.ToDouble(sp0wr);
                }
                catch
                {
                    // -60.0 is returned whenever the text cannot be located or converted.
                    p0wr = -60.0;
                }
            }
		    return p0wr;
		}
		public void SetOptOut(double p)
		{
			// Output is written in hundredths and clamped to 0..2700. For example, 13.456 becomes
			// 1346, 30 becomes 2700, and negative values become 0.
			int iWOpt = (int) Math.Round(p* 100);
			if (iWOpt<0) iWOpt=0; else if (iWOpt>2700) iWOpt = 2700;
			 m_transport.WPRM(OPWR_prmNum,iWOpt);
		}

        public virtual void LogInfo()
        {
            Env.WriteLine("       OpticalAmplifier information");
            // In emulation only the heading is logged and the transport is never read.
            if (HWDebugging.EmulationMode) return;
            for (int i=0; i < OptAmpRegNum; i++)
            {
                Env.WriteLine("        "+m_transport.ReadReg(i));
            }
        }

    }
}
