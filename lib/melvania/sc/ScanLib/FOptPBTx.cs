/*
 * Connects an OpticalAmplifier to a CBUS station. OptAmpTransportCBUS is the amplifier's
 * transport: it reads text registers and writes parameters over the station. FBoptAmpCBUS creates
 * the amplifier on that transport, forwards initialization and scan start and end to it, and
 * publishes the most recently built block in the static fb.
 */
using System;
using melvania.sc.HWCore;
using System.IO.Ports;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
	public class OptAmpTransportCBUS: OptAmpTransport {
		public CBUSStation m_st;

		public OptAmpTransportCBUS(CBUSStation _st) {
			m_st= _st;
		}

		/// <summary>
		/// Index 0 of CBUS_RD_TEXT returns the length, and indices 1 to len return one character
		/// each. Reading stops at the first negative reply, characters below 32 become spaces and
		/// the result is trimmed. A length of zero or less gives "".
		/// </summary>
		public string ReadReg(int n)
        {
            string retStr = "";
            int i = 0;
            int c = 0;
            int len = m_st.SendCmd("OptAmp",CBUS_CMD.CBUS_RD_TEXT, 0, n);
             if(len<=0) return "";
            for(i =0; (c>=0) && (i<len);i++)
            {
                c= m_st.SendCmd("OptAmp", CBUS_CMD.CBUS_RD_TEXT, i+1, n);
                if(c>=0)
                {
                    char ch = (char)c;
                    if(ch< 32) ch = ' ';
                    retStr=retStr + ch;
                }
            }
            retStr = retStr.Trim();
            return retStr;
        }
		/// <summary>
		/// Returns true whatever SetParam does.
		/// </summary>
		public bool WPRM(int n, int v) {
            bool r=true;
            m_st.SetParam("OptAmp", n, v);
			return r;
		}


		public bool Ok {
			get {
				return true;
			}
		}

	}
	public class FBoptAmpCBUS: CBUSFunctionalBlock {
		private OpticalAmplifier m_OptAmp;
		public OpticalAmplifier b {
			get {
                return m_OptAmp;
            }
        }
        /// <summary>
        /// Set by each constructor, so the last-built block wins; GetOptInp and SetOptOut use fb's
        /// amplifier, not this instance's.
        /// </summary>
        public static FBoptAmpCBUS fb;
        public double GetOptInp() {
            // -60 stands in when no amplifier exists.
            if (fb.b == null) return -60;
            return fb.b.GetOptInp();
        }

        public void SetOptOut(double p) {
            if (fb.b != null) fb.b.SetOptOut(p);
        }

        public static FBoptAmpCBUS GetThis() {
            return fb;
        }
        public static void LogInfo() {
            if (fb != null && fb.b != null) fb.b.LogInfo();
        }

        public FBoptAmpCBUS(CBUSStation st) : base(st) {
            // Marked uninitialized until InitializeHardware logs the amplifier's info.
            FBlockSInitialized=false;
			OptAmpTransportCBUS at= new OptAmpTransportCBUS(st);
			m_OptAmp=new OpticalAmplifier(at);
			HWEnv.WriteLine ("OpticalAmplifier software support enabled");
			fb = this;
		}

		public override void InitializeHardware()  {
			if(m_OptAmp!=null) m_OptAmp.LogInfo();
			FBlockSInitialized=true;
		}
		public override string name()  {
			return "FBoptAmp";
		}

        public override string Id
        {
            get { return "FBoptAmp"; }
        }
		public override void OnScanStart()  {
			if(m_OptAmp!=null) m_OptAmp.OnScanStart();
		}

		public override void OnScanEnd()  {
			if(m_OptAmp!=null) m_OptAmp.OnScanEnd();
		}

	} // End of FBoptAmpCBUS class

} // End of namespace
