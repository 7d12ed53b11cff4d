/*
 * Simulates the motion controller's register file for a mirror axis and an azimuth axis, using 256
 * integer registers. Wreg stores a value, then acts on command, flag and speed registers. Rreg
 * computes status, velocity, command and estimated-time registers from two MotorModel instances at
 * the moment of reading. Per-axis registers are addressed by a base plus an RM offset. Register
 * units are turned into degrees and speeds by factors taken from the CVS register for the mirror
 * and from ANGMAX for the azimuth. Wr and Rd touch the array with no side effects.
 */
using System;

using melvania.sc.DspInfo;

namespace melvania.sc.Deflection
    {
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
        private const int MIR_TVELH = 27;
        private const int MIR_ACT = 51;
        private const int MIR_VEL = 93;

        private const int AZ_COM = 100;
        private const int AZ_STAT = 101;
        private const int AZ_HOM = 104;
        private const int AZ_ACT = 131;
        private const int AZ_VEL = 173;

        private const double CvTime0 = 10000.0;    // time register ticks per second, as the controller
        /// <summary>
        /// Azimuth time register ticks per second.
        /// </summary>
        private const double CvTime1 = 500.0;

        /// <summary>
        /// Raw register store; an address outside 0 to 255 throws IndexOutOfRangeException.
        /// </summary>
        public readonly int[] reg = new int[256];
        /// <summary>
        /// Set by index-search commands and reported as INDEX1 in the status.
        /// </summary>
        public bool miridx, azidx;
        /// <summary>
        /// Set by any write to the homing register and reported as INITOK.
        /// </summary>
        public bool mirini, azini;

        public readonly MotorModel mir = new MotorModel();
        public readonly MotorModel az = new MotorModel();

        public double FreeDeceleration = 1.0;

        /// <summary>
        /// Starts both axes stopped. Wr is used, so no command side effects run.
        /// </summary>
        public DspControllerSim()
            {
            Wr(AZ_STAT, (int)(ST.RUN | ST.STOP));
            Wr(AZ_COM, (int)CMD.STOP);

            Wr(MIR_STAT, (int)(ST.RUN | ST.STOP));
            Wr(MIR_COM, (int)CMD.STOP);
            }

        public void Wr(int r, int v) { reg[r] = v; }
        /// <summary>
        /// Math.Round rounds midpoints to even, so 2.5 stores 2 and 3.5 stores 4.
        /// </summary>
        public void Wr(int r, double v) { reg[r] = (int)Math.Round(v); }

        public int Rd(int r) { return reg[r]; }
        /// <summary>
        /// Register r holds the low 32 bits and r+1 the high 32 bits. The mask keeps a negative low
        /// word from sign-extending, so h = 1, l = -1 gives 0x1FFFFFFFF.
        /// </summary>
        public long RdPair(int r)
            {
            var h = Rd(r + 1);
            var l = Rd(r);
            return (((long)h) << 32) | ((long)l & 0xFFFFFFFFL);
            }

        /// <summary>
        /// Any axis number other than MIRROR selects the azimuth base.
        /// </summary>
        public int MReg(int m, RM r)
            {
            return (m == MIRROR ? MIR_BASE : AZ_BASE) + (int)r;
            }

        public void Wr(int m, RM r, int v) { Wr(MReg(m, r), v); }
        public void Wr(int m, RM r, double v) { Wr(MReg(m, r), v); }

        public int Rd(int m, RM r) { return Rd(MReg(m, r)); }
        public long RdPair(int m, RM r) { return RdPair(MReg(m, r)); }


        /// <summary>
        /// The value is stored before the side effect runs, so command handlers read the new
        /// register contents.
        /// </summary>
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
                    // A flag write starts a run only when the mirror's ACTTAB register holds 1.
                    if(Rd(MIRROR, RM.ACTTAB) == 1) MirrorCommand(CMD.RUN);
                    break;
                case MIR_TVELH:
                    // A new target speed (its pair's high word is written last) is followed at
                    // once while the mirror runs at constant speed.
                    if(mir.Movement == ModelMovement.Run) MirrorCommand(CMD.RUN);
                    break;

                case MIR_HOM: mirini = true; break;
                case AZ_COM: AzimuthCommand((CMD)val); break;
                case AZ_HOM: azini = true; break;
                }
            }

        /// <summary>
        /// Registers not listed return the stored value; listed ones are recomputed from the
        /// models, written back and returned.
        /// </summary>
        public int Rreg(int addr)
            {
            int v = reg[addr];

            switch(addr) {
                default:
                    break;

                case MIR_STAT: v = MirrorStatus(); reg[addr] = v; break;
                // MIR_VEL and MIR_ACT both report the model velocity scaled by CvSpeed0.
                case MIR_VEL: mir.Now(); Wr(MIR_VEL, mir.Vel * CvSpeed0); v = reg[addr]; break;
                case MIR_ACT: mir.Now(); Wr(MIR_ACT, mir.Vel * CvSpeed0); v = reg[addr]; break;

                // Once the mirror's movement is Stop, the command register reads 2 while
                // decelerating and 0 when stopped; otherwise it keeps the last written command.
                case MIR_COM:
                    mir.Now();
                    if(mir.Movement == ModelMovement.Stop) {
                        if(mir.State == ModelState.Dec) v = 2;
                        else if(mir.State == ModelState.Stop) v = 0;

                        reg[addr] = v;
                        }
                    break;

                case MIR_BASE + (int)RM.ESTTIME:
                    v = EstimatedTime(MIRROR, CvSpeed0, CvAngle0, CvTime0);
                    reg[addr] = v;
                    break;
                case AZ_BASE + (int)RM.ESTTIME:
                    v = EstimatedTime(AZIMUTH, CvSpeed1, CvAngle1, CvTime1);
                    reg[addr] = v;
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
                // The azimuth follows the same rule, but only during a Goto movement.
                case AZ_COM:
                    az.Now();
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
            var st = Status(mir.State, mir.Movement);
            if(mirini)
                st |= ST.INITOK;
            if(miridx)
                st |= ST.INDEX1;
            if(mir.State == ModelState.Stop)
                st |= ST.READY;
            return (int)st;
            }

        /// <summary>
        /// At constant speed a run is ready for the next command; a relative move is not, until
        /// it stops.
        /// </summary>
        protected ST Status(ModelState st, ModelMovement mv)
            {
            ST bs = 0;
            switch(st) {
                case ModelState.Run:
                    bs = mv == ModelMovement.Goto ? ST.RUN : ST.RUN | ST.READY;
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

        /// <summary>
        /// With a CVS of 36000, speeds are divided by 7.2 and angles by 100 units per degree.
        /// </summary>
        protected double CvSpeed0 { get { return 2E-4 * Rd(MIR_CVS); } }
        protected double CvAngle0 { get { return Rd(MIR_CVS) / 360.0; } }

        /// <summary>
        /// The controller's prediction of the prepared relative move (travel, speed and
        /// acceleration registers), in time register ticks.
        /// </summary>
        protected int EstimatedTime(int m, double cvSpeed, double cvAngle, double cvTime)
            {
            // A zero CVS or ANGMAX makes both factors zero. The double division then gives no
            // exception, and the cvAngle test returns 0.
            double acc = Rd(m, RM.ACC) / cvSpeed;
            if(acc <= 0 || cvAngle == 0)
                return 0;
            double speed = RdPair(m, RM.TVELL) / cvSpeed / 4.29496729600E9;
            return (int)Math.Round(MotorCalc.MovementTime(Rd(m, RM.TRAVL) / cvAngle, speed, acc) * cvTime);
            }

        /// <summary>
        /// Index search: the rotor turns at the search speed (ROTVEL) onto the next index mark,
        /// which sits at angle 0; with no search speed set it finds the index where it stands.
        /// </summary>
        protected void IndexSearch(MotorModel model, int m, double cvSpeed)
            {
            model.Now();
            double v = Rd(m, RM.ROTVEL) / cvSpeed;
            model.NoMovement();
            if(v == 0)
                return;
            // Travel reaches the next angle 0 in the search direction. From 90 degrees a positive
            // speed moves 270 and a negative one -90; at exactly 0 it makes a full turn. Speed and
            // acceleration both take |v|.
            double rpos = v > 0 ? 360 - model.Angle : -model.Angle;
            if(rpos == 0)
                rpos = v > 0 ? 360 : -360;
            model.MoveBy(Math.Abs(v), Math.Abs(v), rpos);
            }

        protected void MirrorCommand(CMD cmd)
            {
            switch(cmd) {
                case CMD.RUN:
                    // The speed pair is scaled by 2^32, which is 4.29496729600E9, before the
                    // speed conversion. A CVS of 0 makes the divisor zero. With a travel set the
                    // run is a relative move, as on the azimuth; travel 0 runs at constant speed.
                    if(Rd(MIRROR, RM.TRAVL) != 0)
                        mir.MoveBy(Math.Abs(RdPair(MIRROR, RM.TVELL) / CvSpeed0 / 4.29496729600E9), Rd(MIRROR, RM.ACC) / CvSpeed0, Rd(MIRROR, RM.TRAVL) / CvAngle0);
                    else
                        mir.Run(RdPair(MIRROR, RM.TVELL) / CvSpeed0 / 4.29496729600E9, Rd(MIRROR, RM.ACC) / CvSpeed0);
                    break;

                case CMD.STOP:
                    // Uses FreeDeceleration, not a register value.
                    mir.Stop(FreeDeceleration);
                    break;

                // The index flag is set even when no search speed is set and the model only stops.
                case CMD.ROTIND1:
                    IndexSearch(mir, MIRROR, CvSpeed0);
                    miridx = true;
                    break;
                }
            }

        protected int AzimuthStatus()
            {
            az.Now();
            var st = Status(az.State, az.Movement);
            if(azini) st |= ST.INITOK;
            if(azidx) st |= ST.INDEX1;
            if(az.State == ModelState.Stop) st |= ST.READY;
            return (int)st;
            }

        /// <summary>
        /// With an ANGMAX of 36000, speeds are divided by 144 and angles by 100 units per degree.
        /// </summary>
        protected double CvSpeed1 { get { return 4E-3 * Rd(AZIMUTH, RM.ANGMAX); } }
        protected double CvAngle1 { get { return Rd(AZIMUTH, RM.ANGMAX) / 360.0; } }

        protected void AzimuthCommand(CMD cmd)
            {
            switch(cmd) {
                // Unlike the mirror, an azimuth RUN is always a relative move of TRAVL degrees.
                case CMD.RUN:
                    az.MoveBy(Math.Abs(RdPair(AZIMUTH, RM.TVELL) / CvSpeed1 / 4.29496729600E9), Rd(AZIMUTH, RM.ACC) / CvSpeed1, Rd(AZIMUTH, RM.TRAVL) / CvAngle1);
                    break;

                case CMD.STOP:
                    StopAzimuth();
                    break;

                case CMD.ROTIND1:
                    IndexSearch(az, AZIMUTH, CvSpeed1);
                    azidx = true;
                    break;

                // ABORT stops exactly as STOP does.
                case CMD.ABORT:
                    StopAzimuth();
                    break;
                }
            }

        /// <summary>
        /// Stops the azimuth with its set deceleration; with none set (a scan stopped before it
        /// wrote one) the axis stops at once instead of the stop failing.
        /// </summary>
        void StopAzimuth()
            {
            double acc = Rd(AZIMUTH, RM.ACC) / CvSpeed1;
            if (acc > 0)
                az.Stop(acc);
            else
                az.NoMovement();
            }
        }
    }
