using System;

using melvania.sc.DspInfo;

namespace melvania.sc.Deflection
    {
    /// <summary>
    /// Register-level simulation of the motion controller for the mirror and azimuth axes. Writes
    /// through Wreg trigger commands, and reads through Rreg refresh values from the motor models.
    /// </summary>
    public class DspControllerSim
        {
        private const int MIRROR = 0;
        private const int AZIMUTH = 1;

        private const int MIR_BASE = 20;
        private const int AZ_BASE = 100;

        private const int MIR_COM = 20;
        private const int MIR_STAT = 21;
        private const int MIR_CVS = 22;
        private const int MIR_HOM = 24;
        private const int MIR_FLG = 26;
        private const int MIR_ACT = 51;
        private const int MIR_VEL = 93;

        private const int AZ_COM = 100;
        private const int AZ_STAT = 101;
        private const int AZ_HOM = 104;
        private const int AZ_ACT = 131;
        private const int AZ_VEL = 173;

        public readonly int[] reg = new int[256];
        public bool miridx, azidx;
        public bool mirini, azini;

        public readonly MotorModel mir = new MotorModel();
        public readonly MotorModel az = new MotorModel();

        public double FreeDeceleration = 1.0;

        public DspControllerSim()
            {
            Wr(AZ_STAT, (int)(ST.RUN | ST.STOP));
            Wr(AZ_COM, (int)CMD.STOP);

            Wr(MIR_STAT, (int)(ST.RUN | ST.STOP));
            Wr(MIR_COM, (int)CMD.STOP);
            }

        /// <summary>
        /// Plain Wr only stores the value. Only Wreg runs the command side effects.
        /// </summary>
        public void Wr(int r, int v) { reg[r] = v; }
        public void Wr(int r, double v) { reg[r] = (int)Math.Round(v); }

        public int Rd(int r) { return reg[r]; }
        /// <summary>
        /// Combines two registers into a 64-bit value: r holds the low word and r+1 the high word.
        /// The low word is masked so its sign does not spread into the high word.
        /// </summary>
        public long RdPair(int r)
            {
            var h = Rd(r + 1);
            var l = Rd(r);
            return (((long)h) << 32) | ((long)l & 0xFFFFFFFFL);
            }

        public int MReg(int m, RM r)
            {
            return (m == MIRROR ? MIR_BASE : AZ_BASE) + (int)r;
            }

        public void Wr(int m, RM r, int v) { Wr(MReg(m, r), v); }
        public void Wr(int m, RM r, double v) { Wr(MReg(m, r), v); }

        public int Rd(int m, RM r) { return Rd(MReg(m, r)); }
        public long RdPair(int m, RM r) { return RdPair(MReg(m, r)); }


        public void Wreg(int addr, int val)
            {
            reg[addr] = val;
            switch(addr) {
                default:
                    break;
                case MIR_COM:
                    MirrorCommand((CMD)val);
                    break;
                case MIR_FLG:
                    // Writing the flag register restarts the mirror only when the MM register
                    // equals 1.
                    if(Rd(MIRROR, RM.ACTTAB) == 1) MirrorCommand(CMD.RUN);
                    break;

                case MIR_HOM: mirini = true; break;
                case AZ_COM: AzimuthCommand((CMD)val); break;
                case AZ_HOM: azini = true; break;
                }
            }

        public int Rreg(int addr)
            {
            int v = reg[addr];

            switch(addr) {
                default:
                    break;

                case MIR_STAT: v = MirrorStatus(); reg[addr] = v; break;
                case MIR_VEL: mir.Now(); Wr(MIR_VEL, mir.Vel * CvSpeed0); v = reg[addr]; break;
                case MIR_ACT: mir.Now(); Wr(MIR_ACT, mir.Vel * CvSpeed0); v = reg[addr]; break;

                // While the mirror is stopping, the command register reads 2 during deceleration
                // and 0 once stopped. In any other state it returns the last value written.
                case MIR_COM:
                    mir.Now();
                    if(mir.Movement == ModelMovement.Stop) {
                        if(mir.State == ModelState.Dec) v = 2;
                        else if(mir.State == ModelState.Stop) v = 0;

                        reg[addr] = v;
                        }
                    break;

                case AZ_STAT:
                    v = AzimuthStatus();
                    reg[addr] = v;
                    break;
                case AZ_VEL:
                    az.Now();
                    Wr(AZ_VEL, az.Vel * CvSpeed1);
                    v = reg[addr];
                    break;
                case AZ_ACT:
                    az.Now();
                    Wr(AZ_ACT, az.Vel * CvSpeed1);
                    v = reg[addr];
                    break;
                case AZ_COM:
                    az.Now();
                    // Azimuth reports command progress only for Goto moves, unlike the mirror,
                    // which reports on Stop.
                    if(az.Movement == ModelMovement.Goto) {
                        if(az.State == ModelState.Dec) v = 2;
                        else if(az.State == ModelState.Stop) v = 0;

                        reg[addr] = v;
                        }
                    break;
                }

            return v;
            }

        protected int MirrorStatus()
            {
            mir.Now();
            var st = Status(mir.State);
            if(mirini)
                st |= ST.INITOK;
            if(miridx)
                st |= ST.INDEX1;
            if(mir.Vel == 0)
                st |= ST.READY;
            return (int)st;
            }

        protected ST Status(ModelState st)
            {
            ST bs = 0;
            switch(st) {
                case ModelState.Run:
                    bs = ST.RUN | ST.READY;
                    break;

                case ModelState.Acc:
                    bs = ST.ACC;
                    break;

                case ModelState.Dec:
                    bs = ST.DCC | ST.OK;
                    break;

                case ModelState.Stop:
                    bs = ST.STOP;
                    break;
                }
            return bs;
            }

        protected double CvSpeed0 { get { return 2E-4 * Rd(MIR_CVS); } }

        protected void MirrorCommand(CMD cmd)
            {
            switch(cmd) {
                case CMD.RUN:
                    // The acceleration pair is scaled by 2^32, which is 4.29496729600E9, before
                    // the speed conversion. A CVS of 0 makes the divisor zero.
                    mir.Run(RdPair(MIRROR, RM.TVELL) / CvSpeed0 / 4.29496729600E9, Rd(MIRROR, RM.ACC) / CvSpeed0);
                    break;

                case CMD.STOP:
                    mir.Stop(FreeDeceleration);
                    break;

                case CMD.ROTIND1:
                    mir.NoMovement();
                    miridx = true;
                    break;
                }
            }

        protected int AzimuthStatus()
            {
            az.Now();
            var st = Status(az.State);
            if(azini) st |= ST.INITOK;
            if(azidx) st |= ST.INDEX1;
            if(az.Vel == 0.0) st |= ST.READY;
            return (int)st;
            }

        protected double CvSpeed1 { get { return 4E-3 * Rd(AZIMUTH, RM.ANGMAX); } }
        protected double CvAngle1 { get { return Rd(AZIMUTH, RM.ANGMAX) / 360.0; } }

        protected void AzimuthCommand(CMD cmd)
            {
            switch(cmd) {
                case CMD.RUN:
                    // A RUN on the azimuth is a relative move by ANG_E degrees, converted through
                    // CvAngle1.
                    az.MoveBy(RdPair(AZIMUTH, RM.TVELL) / CvSpeed1 / 4.29496729600E9, Rd(AZIMUTH, RM.ACC) / CvSpeed1, Rd(AZIMUTH, RM.TRAVL) / CvAngle1);
                    break;

                case CMD.STOP:
                    az.Stop(Rd(AZIMUTH, RM.ACC) / CvSpeed1);
                    break;

                case CMD.ROTIND1:
                    az.NoMovement();
                    azidx = true;
                    break;

                case CMD.ABORT:
                    az.Stop(Rd(AZIMUTH, RM.ACC) / CvSpeed1);
                    break;
                }
            }
        }
    }
