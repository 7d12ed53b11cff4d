using System;
using melvania.lib.HWEnv;
using norlania.lib.system;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using LibUsbDotNet;

namespace melvania.sc.HWCore
{
    public class BY76AModule : BY74AModule
    {
        /// <summary>
        /// Class constructor, creates emulator if HWEmulation flag is set by derived class
        /// </summary>
        /// <param name="_ver">BY7X Board version</param>
        /// <param name="_MaintCode">Maintenance Code of PCI bridge, if needed and BY74 doesn't have serial number 
        ///                         to register to define unique name, -1 if unused and instead of error 
        ///                         it returns first BY7X device found</param>
        public BY76AModule(BY73Version _ver, int _MaintCode)
            : base(_ver, _MaintCode)
        {
        }

        /// <summary>
        /// Select and check the name of the microcode file
        /// </summary>
        /// <returns>Global path/file name of the microcode file</returns>
        protected override string GetXilMicroCodeName()
        {
            string xilname;
            // Only the four BY76 revisions map to a file. Any other version throws before the
            // FIFOCTR check runs.
            switch (MBoardVer)
            {
                case BY73Version.BY76_A: xilname = "BY76_D_v087_018.xil"; break;
                case BY73Version.BY76_T1: xilname = "BY76_D_v086_018.xil"; break;
                case BY73Version.BY76_T2: xilname = "BY76_D_v088_018.xil"; break;
                case BY73Version.BY76_T3: xilname = "BY76_D_v089_018.xil"; break;
                default: throw new ApplicationException("Incompatible BY7X Board version in BY76A");
            }

            // The FIFOCTR check is skipped in emulation, yet the flag below is still set, so later
            // code sees FIFOCTR as supported.
            if (!HWDebugging.EmulationMode)
                if (!bFIFOCTR_Present)
                    throw new ApplicationException("Internal software problem: missing FIFOCTR support");
            bFIFOCTR_Supported = true;
            return xilname;
        }

        /// <summary>
        /// Returns true if BY7X DSP control is present in microcode
        /// </summary>
        public override bool SupportsDspMotor { get { return true; } }

        /// <summary>
        /// *** DEBUG/TEST output ***
        /// Logs the set of counters into the log file
        /// </summary>
        public override void LOG_BY_COUNTERS()
        {
            BY_COUNTERS cc = GetCounters();
            HWEnv.WriteLine("Before start stream: *** SET OF BY7X TIMING COUNTERS ***");
            // Counters are converted at 250.0e6 ticks per second, so TIM48=500000000 is logged as
            // 2 sec.
            HWEnv.WriteLine("Master clock counter TIM48={0}=0x{0:X}={1} sec", 
                            cc.TIM48, cc.TIM48 / 250.0e6);
            // The offset is the timestamp in seconds minus the pulse count. PPS_TIM=500000100 with
            // PPSCNT=2 gives 0.0000004 sec.
            HWEnv.WriteLine("PPS counter PPSCNT={0}; PPS_TIMESTAMP={1}={2} sec; PPS_OFFSET={3} sec",
                            cc.PPSCNT, cc.PPS_TIM, cc.PPS_TIM / 250.0e6, cc.PPS_TIM / 250.0e6 - cc.PPSCNT);
            HWEnv.WriteLine("ADC clock relative error ADCCORR-1={0}; T10MHZ={1}; TADC={2}",
                            cc.ADCcorr - 1.0, cc.T10MHZ, cc.TADC);
            HWEnv.WriteLine("BY  clock relative error BYCORR-1={0}; T10MHZ={1}; TCLK={2}",
                            cc.BYcorr - 1.0, cc.T10MHZ, cc.TCLK);

            const uint BY_time_MASK = 0x7fffffff;
            /// 31 bits are used for timing, sign bit dropped
            Int64 BY = (Int64)cc.TIM_latched_BY, BA = (Int64)cc.TIM_latched_BA;
            // Bit 31 is masked off both latched times before subtracting, so the difference can be
            // negative. For example, BY=0x80000010 and BA=0x00000008 give BY-BA=8 ticks, or 32 ns.
            Int64 BYc = BY & BY_time_MASK, BAc = BA & BY_time_MASK;
            Int64 BY_BA = BYc - BAc;
            HWEnv.WriteLine("BY-BA time dif={0}={1}sec; BY time={2}; BA time={3}",
                            BY_BA, BY_BA / 250.0e6, BY, BA);
        }
        /// <summary>
        /// Gets two 64-bit-s with counters of erros of corresponding d12_angle-s: 
        /// hirost 16 bits: misses, low 32 bits: re-reads, remaining: 0-tbd
        /// </summary>
        /// <param name="num">number of the diagnostic counter</param>
        /// <returns>Two 64-bit-s with counters of erros of corresponding d12_angle-s: 
        /// hirost 16 bits: misses, low 32 bits: re-reads, remaining: 0-tbd</returns>
        public override ulong[] GetAngDiag(int num)
        {
            ulong[] out_v = new ulong[2];
            // An index outside 0..1 returns two zeros instead of throwing.
            if (0 <= num && num <= 1)
                Registers.ANGDIAG.GetDiag(num, out out_v[0], out out_v[1]);
            else
                out_v[1] = out_v[0] = 0;
            return out_v;
        }
        /// <summary>
        /// Clears obn on BY7X counters of errors of corresponding d12_angle
        /// </summary>
        /// <param name="num">number of the diagnostic counter</param>
        public override void ClrAngDiag(int num)
        {
            // An index outside 0..1 leaves the counters untouched.
            if (0 <= num && num <= 1)
            {
                /// filter is needed to clear counter
                Registers.ANGDIAG.SetFilters(0x6);
                Registers.ANGDIAG.Zero();
            }
        }

        /// <summary>
        /// Reloads the microcode (inc. setting of direct control, SPI etc)
        /// Doesn't restore other settings (incl. HV switching)
        /// </summary>
        /// <returns>true=success</returns>
        public override bool ReloadMicrocode()
        {
            // TX enable is forced only after the base reload succeeds. A failed reload returns
            // false with SPICSR unchanged.
            bool res = base.ReloadMicrocode(); if (!res) return false;
            /// RS232 transmission control (by polling) for SPI
            Registers.SPICSR.TXENB.ForcedValue = 1;
            return true;
        }
    }
}
