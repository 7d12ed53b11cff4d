/*
 * Programs a two-oscillator frequency synthesizer over CBUS. FOscState holds one oscillator's
 * divider, multiplier, output divider and enable flag, and FSynthStateSi4133 pairs two of them.
 * SetFSynthState copies these into an Si4133Calc, computes its code words m_C and downloads them.
 * When an oscillator is enabled, a diagnostic readback confirms the setting, with retries that
 * reset laser safety and a final exception. Generic FBFSynth members such as Data, CBUSconv,
 * SetMulti and Divider throw.
 */
using System;
using melvania.sc.HWCore;
using System.IO.Ports;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    public class FOscState
    {

        public int m_OutputDivider = 1;
        public int m_Divider;
        public int m_Multiplier;
        public bool m_Enabled;
        public FOscState()
        {
        }
        /// <summary>
        /// Two disabled oscillators compare equal whatever their numbers; otherwise all four fields
        /// must match.
        /// </summary>
        public bool Equals(FOscState _cmp)
        {
            bool eq = true;
            if ((!m_Enabled && !_cmp.m_Enabled)) eq = true;
            else
            {
                eq = (m_Enabled == _cmp.m_Enabled) && (m_Divider == _cmp.m_Divider) &&
                    (m_OutputDivider == _cmp.m_OutputDivider) && (m_Multiplier == _cmp.m_Multiplier);
            }
            return eq;
        }
    } // End of FOscState class

    public class FSynthStateSi4133
    {

        public FOscState[] m_Osc;
        public FSynthStateSi4133(FOscState _osc0, FOscState _osc1)
        {
            m_Osc = new FOscState[2];
            // Both states are required; a null one throws.
            if (_osc0 == null || _osc1 == null) throw new ApplicationException("Null FOscState object in FSynthStateSi4133 constructor");
            m_Osc[0] = _osc0;
            m_Osc[1] = _osc1;
        }
    } // End of FSynthStateSi4133 class

	public class FsSi4133: FBFSynth
	{
		Si4133Calc m_Calc;
        protected FOscState[] m_Osc;

        public FsSi4133(CBUSStation st, FSynthRole _rl, IOscillator[] _ios)
            : base(st, _rl)
        {
            m_Calc = new Si4133Calc();
            m_Osc = new FOscState[2];
            m_DOsc = _ios;
        }


		public override FSynthType GetFSynthType() {
			return FSynthType.Si4133;
		}

        public override string Id
        {
            get
            {
                return "FsSi4133" + Station.StationName;
            }
        }

		public override void SetFSynthState(Object _obj) {
			if (!(_obj is FSynthStateSi4133))
				throw new ApplicationException("Bad argument type in FsSi4133.SetFSynthState");
            FSynthStateSi4133 newState = _obj as FSynthStateSi4133;

            m_Calc.m_R0 = newState.m_Osc[0].m_Divider;
            // A disabled oscillator gets multiplier 0, while its divider is still copied.
            if (newState.m_Osc[0].m_Enabled) m_Calc.m_N0 = newState.m_Osc[0].m_Multiplier; 
            else m_Calc.m_N0 = 0;

            int od = newState.m_Osc[0].m_OutputDivider;
            // Turns the output divider into a power-of-two exponent: 1 gives 0 and 8 gives 3, and
            // a non-power such as 3 rounds log2 1.585 to 2. Oscillator 1's output divider is not
            // used.
            m_Calc.m_D0 = (int)System.Math.Round(System.Math.Log(od,2));

            m_Calc.m_R1 = newState.m_Osc[1].m_Divider;
            if (newState.m_Osc[1].m_Enabled) m_Calc.m_N1 = newState.m_Osc[1].m_Multiplier;
            else m_Calc.m_N1 = 0;

            m_Calc.Compute();

			// In emulation the codes are computed but nothing is sent.
			if (!HWDebugging.EmulationMode) {
                
                int enosc = -1;
                int res = 0;
                int status = 0;
                // Oscillator 0 is verified when both are enabled.
                if (newState.m_Osc[0].m_Enabled) { enosc = 0; }
                else if (newState.m_Osc[1].m_Enabled) { enosc = 1; }

                // With no oscillator enabled, the codes are sent once and not verified.
                if (enosc < 0)
                {
                    Station.Activate(StationRole.CBUS_MASTER);
                    SetFCbus(name(), m_Calc.m_C);
                    return;
                }
                else
                {
                    // At most three downloads, and success is a readback between 0x40 and 0x780. A
                    // clear status bit 0x40 stops retrying. Before the third try the laser is
                    // switched off, and before each retry the station leaves master mode and laser
                    // safety is reset if that block type is present.
                    for (int attempt = 0; attempt < 3; attempt++)
                    {
                        Station.Activate(StationRole.CBUS_MASTER);
                        SetFCbus(name(), m_Calc.m_C);
                        res = DiagnosticReadBack(enosc);
                        status = GetStatus();
                        if (res >= 0x40 && res <= 0x780) return;
                        if (((status & 0x40) == 0) || (attempt >= 2)) break;
                        if(attempt==1)
                        {
                            ILaser las = manager.GetLaser();
                            if(las!=null) las.Off();
                        }
                        Station.Deactivate(StationRole.CBUS_MASTER);
                        FBLaserSafetyNoDeflection laserSafety= manager.GetLaserSafety() as FBLaserSafetyNoDeflection;
                        if(laserSafety!=null) laserSafety.ResetLaserSafety();
                        
                    }
                }
                // The message gives the readback and status in hex, plus the oscillator index.
                string sts=string.Format("Error during Oscillator settings: Si4133 DiagnosticReadBack returned {0:X} for oscillator {1}; QSTAT = {2:X}", res, enosc,status);
                HWEnv.WriteErrorLine(sts);
                throw new ApplicationException(sts);
            }
		}

		/// <summary>
		/// Writes every code word in order to the station address; any failure is logged and
		/// rethrown wrapped. Station emulation skips the download.
		/// </summary>
		private void SetFCbus(string name, int[] c) {
			if (Station.EmulationMode) return;
			try {
                foreach (int k in c)
                {
                    Station.m_helper.CBUSWrite22(name, (ushort)Station.StationAddress, k);
                }
				HWEnv.WriteLine("Frequency synthesizer code download for {0}",Station.StationName);
			}  catch (Exception ex) {
				HWEnv.WriteLine("Frequency synthesizer code download failed for {0}",Station.StationName);
				throw new ApplicationException("Set frequency sequence failed",ex);
			} 
		}

        /// <summary>
        /// Writes the command word chosen by the oscillator index and reads back, retrying up to
        /// eight times while the read is negative. An index above 1 is out of the cmd array's
        /// range. Afterwards m_C[0] is written again whatever the result. Emulation returns 1024,
        /// which is inside the accepted window.
        /// </summary>
        public int DiagnosticReadBack(int i)
        {

            if (Station.EmulationMode) return 1024;
            int[] cmd = new int[] { 478, 222 };
            int tries = 0;
            int res = -1;
            if (i < 0) return -1;
            while ((i >= 0) && (res < 0) && (tries < 8))
            {
                Station.m_helper.CBUSWrite22(Station.Name, (ushort)Station.StationAddress, cmd[i]);
                res = Station.m_helper.CBUSRead18(Station.Name, (ushort)Station.StationAddress);
                tries ++;
            }
            if ((res < 0x40) || (res > 0x780)) HWEnv.WriteErrorLine("Frequency synthesizer readback failed, res: {0:X}, oscillator: {1}", res, i);
            Station.m_helper.CBUSWrite22(Station.Name, (ushort)Station.StationAddress, m_Calc.m_C[0]);
            return res;
		}
        public int GetStatus() {
            // Its bit 0x40 decides whether SetFSynthState retries.
            return Station.SendCmd("S3DL)", CBUS_CMD.CBUS_RD_CMDSTAT, 0, 0);
        }

        public override int[] Data(int N) {
            throw new ApplicationException("Data() function not supported for Si4133");
        }
        public override int[] CBUSconv(int[] D) {
            throw new ApplicationException("CBUSconv() function not supported for Si4133");
        }
        public override bool SetMulti(int multi) {
            throw new ApplicationException("SetMulti() function not supported for Si4133");
        }
        public override int Divider {
            get {
                throw new ApplicationException("Divider accessor not supported for Si4133");
            }
            set {
                throw new ApplicationException("Divider accessor not supported for Si4133");
            }
        }
        public void SetFreqState(FreqStateLHH fs) {
            throw new ApplicationException("SetFreqState() function not supported for Si4133");
        }
        public override void SetCbus(string name, int[] c) {
            throw new ApplicationException("SetCbus() function not supported for Si4133");
        }

	} // End of FsSi4133 class

} // End of namespace
