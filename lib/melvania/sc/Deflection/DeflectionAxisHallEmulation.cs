/*
 * Drives encoder channels through a communication module's register set. A settings object
 * configures an axis, InitializeHardware programs counts per turn, index and data streaming for
 * one or two readheads, and the read methods turn 24-bit counter registers into counts, turns and
 * degrees. Index checking takes two calls: ClrIndexError snapshots the turn count and latched
 * angle, and a later CheckIndexError compares against that snapshot, while ZeroCounter drops it.
 * The Hall-emulation subclass adds commutation registers chosen by channel and steps the motor
 * through a six-code Hall sequence with fixed waits. It uses turn-count changes to find and
 * confirm the encoder index.
 */
using System;
using System.Threading;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

using melvania.sc.DspInfo;
using melvania.sc.HWCore;

namespace melvania.sc.Deflection
    {
    /// <summary>
    /// Settings handed to the XilBYEncoderAxis constructor and rebuilt by its GetParameters. The
    /// constructor does not read TmlCircle; it computes its own, and only GetParameters fills it.
    /// </summary>
    public class CommonEncoderParameters
        {
        public IMCBspModule CommunicationModule;
        public ushort XilDivider;
        public double EncoderDivider;
        public bool EnableIndex = true;
        public bool DataPacketsP = true;
        public bool SecondaryEncoderEnabled;
        public uint EncCircle;
        public int Channel;
        public string Name;
        public double GearBox = 1.0;
        public double TmlCircle;
        }


    /// <summary>
    /// Register-level access for one encoder channel. A second readhead, when enabled, uses the
    /// register slot two above the channel.
    /// </summary>
    public class XilBYEncoderAxis : IEncoder
        {
        /// <summary>
        /// Largest gap, in encoder counts, allowed between the snapshot angle and the latched angle
        /// in CheckIndexError.
        /// </summary>
        protected const int AngleTolerance = 4;
        protected IMCBspModule m_digital;
        protected readonly uint m_EncoderCount;
        public bool Sim;
        public int SimVal;
        public int EncCircle
            {
            get
                {
                return (int)CountsPerRevolution;
                }
            }

        private readonly int m_channel;
        public int MChannel { get { return m_channel; } }


        protected readonly bool EnableIndex;
        public bool HardwareIndexEnabled { get { return EnableIndex; } }
        protected readonly bool m_hasSecondEncoderReadhead;
        protected readonly ushort XilDivider;

        private readonly EmbDeflection _emb;


        /// <summary>
        /// Holds only the integer part of the settings' gear ratio; TmlCircle is computed from the
        /// full value.
        /// </summary>
        public uint GearBox = 1;
        protected readonly double _tmlCircle;
        protected readonly double EncoderDivider = 1.0;
        protected readonly bool DataPacketsEnable = true;

        private readonly string m_Name = "";


        public XilBYEncoderAxis(CommonEncoderParameters encPar)
            {
            // A null module, or channel 4 with a second readhead, stops construction before any
            // field is set.
            if(encPar.CommunicationModule == null) {
                throw new ApplicationException(("Unsupported Communication Module For Encoders"));
                }
            if(encPar.Channel == 4 && encPar.SecondaryEncoderEnabled) {
                throw new ApplicationException(("Second encoder readhead enabled for Input Axis Encoder"));
                }

            _emb = new EmbDeflection(encPar.CommunicationModule);
            m_digital = encPar.CommunicationModule;
            m_channel = encPar.Channel;
            m_EncoderCount = encPar.EncCircle;
            XilDivider = encPar.XilDivider;
            m_Name = encPar.Name;
            EnableIndex = encPar.EnableIndex;
            DataPacketsEnable = encPar.DataPacketsP;
            m_hasSecondEncoderReadhead = encPar.SecondaryEncoderEnabled;


            EncoderDivider = encPar.EncoderDivider;
            // The cast drops any fraction, so a GearBox of 2.5 is kept here as 2, while the next
            // line still uses 2.5: with EncCircle 10000 and EncoderDivider 4 the circle is
            // 2.5*10000/4 = 6250. The division is done in double, so an EncoderDivider of 0 gives
            // infinity or NaN rather than an exception.
            GearBox = (uint)encPar.GearBox;
            _tmlCircle = encPar.GearBox*encPar.EncCircle/encPar.EncoderDivider;
            }

        /// <summary>
        /// Returns GearBox as the truncated integer. An axis built from these settings therefore
        /// gets a different TmlCircle whenever the original ratio had a fraction.
        /// </summary>
        public CommonEncoderParameters GetParameters()
            {
            return new CommonEncoderParameters() {CommunicationModule = m_digital,
                                                  XilDivider = XilDivider,
                                                  EncoderDivider = EncoderDivider,
                                                  TmlCircle = _tmlCircle,
                                                  SecondaryEncoderEnabled = m_hasSecondEncoderReadhead,
                                                  EncCircle = m_EncoderCount,
                                                  Channel = m_channel,
                                                  Name = m_Name,
                                                  EnableIndex = EnableIndex,
                                                  DataPacketsP = DataPacketsEnable,
                                                  GearBox = GearBox
                };
            }

        public string Name { get { return m_Name; } }

        public bool HasSecondEncoderReadhead { get { return m_hasSecondEncoderReadhead; } }

        /// <summary>
        /// Readhead 0 is programmed first, and readhead 1 only when the second readhead is enabled.
        /// Streaming is turned on for each readhead only when data packets are enabled.
        /// </summary>
        public virtual void InitializeHardware()
            {
            SetEncoderCount(0);
            if (DataPacketsEnable) {
                EnableEncoderStreamData(0);
                }
            if (HasSecondEncoderReadhead)  {
                SetEncoderCount(1);
                if (DataPacketsEnable){
                    EnableEncoderStreamData(1);
                    }
                }
            }


        /// <summary>
        /// Loads counts per turn minus one as a 24-bit value split over two registers. For 100000
        /// counts, 99999 = 0x1869F gives 0x869F low and 0x01 high; bits above 23 are dropped. chI
        /// picks the readhead slot (channel + 2*chI). After the modulus and index setting are
        /// written, CLR is pulsed 1 then 0, the same pulse ZeroCounter uses.
        /// </summary>
        protected void SetEncoderCount(int chI)
            {
            var el = m_digital.Registers.AROTL[m_channel + chI*2];
            el.ROT.ForcedValue = (ushort)(((m_EncoderCount - 1) & 0xffff));

            var eh = m_digital.Registers.AROTH[m_channel + chI*2];
            eh.ROT.ForcedValue = (ushort)((((m_EncoderCount - 1) >> 16) & 0xff));
            eh.IDXH.ForcedValue = (ushort)(EnableIndex ? 1 : 0);
            eh.CLR.ForcedValue = 1;
            eh.CLR.ForcedValue = 0;

            // SetXilDivider writes the primary channel's AROTH, whichever readhead chI names.
            SetXilDivider();
            }

        public void EnableEncoderStreamData(int chI)
            {
            // Each stream gets ID 0x40 plus its register slot, so channel 1's second readhead
            // (slot 3) streams as 0x43.
            m_digital.Registers.ASTRM[m_channel + chI*2].ID.ForcedValue = (ushort)(0x40 + (m_channel + chI*2));
            m_digital.Registers.DATCSR.ANGX_Enable[m_channel + chI*2].ForcedValue = 1;
            }

        protected void SetXilDivider()
            {
            m_digital.Registers.AROTH[m_channel].Coeff.ForcedValue = XilDivider;
            }


        public void SetIDXH(bool x)
            {
            m_digital.Registers.AROTH[m_channel].IDXH.ForcedValue = (ushort)(x ? 1 : 0);
            }

        /// <summary>
        /// Turn count field TRN of the primary readhead. ClrIndexError and CheckIndexError use it
        /// as the revolution counter.
        /// </summary>
        public int NRevol()
            {
            var cnth = m_digital.Registers.ACNTH[m_channel];

            var cnth1 = m_digital.Registers.ACNTL[m_channel].CNT.HValue;
            var trn = cnth.TRN.HValue;
            return (int)trn;
            }

        /// <summary>
        /// Index error count field ECNT, which CheckIndexError reports for channels that use the
        /// hardware index.
        /// </summary>
        public int Ecnt()
            {
            var cnth = m_digital.Registers.ACNTH[m_channel];

            var cnth1 = m_digital.Registers.ACNTL[m_channel].CNT.HValue;
            var ecnt = cnth.ECNT.HValue;
            return (int)ecnt;
            }


        public UInt32 MROT()
            {
            var rotl = m_digital.Registers.AROTL[m_channel];
            var rot = rotl.MROT.HValue;
            var roth = m_digital.Registers.AROTH[m_channel];
            var hValue = roth.MROT.HValue;
            // The low 16 bits come from the MROT low value, and the low 8 bits of the high value
            // are shifted up 16 bits.
            var tl = (ushort)rot;
            var th = (byte)hValue;
            // For example, a low value of 0x1234 and a high value of 0x105 give 0x051234, since
            // the byte cast keeps only 0x05.
            return (uint)tl + (((uint)th) << 16);
            }

        /// <summary>
        /// Raw 24-bit AROT value of the primary channel, not scaled to degrees.
        /// </summary>
        public UInt32 ZeroCnt()
            {
            var rotl = m_digital.Registers.AROT[m_channel].HValue24;

            return rotl;
            }

        /// <returns>Low Part of Counter</returns>
        public ushort ACNTL()
            {
            return m_digital.Registers.ACNTL[m_channel]._Low16;
            }


        /// <summary>
        /// In simulation SimVal is returned as is, so a negative SimVal wraps to a large unsigned
        /// count.
        /// </summary>
        public UInt32 ACNT24()
            {
            if(Sim) {
                return (uint)SimVal;
                }
            return m_digital.Registers.ACNT[m_channel].HValue24;
            }

        /// <summary>
        /// A hardware clear also drops the ClrIndexError snapshot, so CheckIndexError skips its
        /// software test until ClrIndexError runs again. The simulated path leaves the snapshot as
        /// it was.
        /// </summary>
        public void ZeroCounter()
            {
            if(Sim) {
                SimVal = 0;
                return;
                }
            m_digital.Registers.AROTH[m_channel].CLR.ForcedValue = 1;
            m_digital.Registers.AROTH[m_channel].CLR.ForcedValue = 0;
            m_CHK_valid = false;
            }

        /// <summary>
        /// Issues the full clear, including the snapshot reset, twice in a row.
        /// </summary>
        public void ZeroCounter2()
            {
            ZeroCounter();
            ZeroCounter();
            }

        /// <summary>
        /// Same source as ACNT24, including the simulation shortcut.
        /// </summary>
        public UInt32 CurrentPosition
            {
            get
                {
                if(Sim) {
                    return (uint)SimVal;
                    }
                return m_digital.Registers.ACNT[m_channel].HValue24;
                }
            }

        public void Reset()
            {
            ZeroCounter();
            }

        public uint CountsPerRevolution
            {
            get
                {
                return m_EncoderCount;
                }
            }

        /// <summary>
        /// Position of the second encoder readhead (if enabled)
        /// It is added to the array of encoders, so the channel address of its ACNT register is
        /// MChannel + 2
        /// </summary>
        public UInt32 CurrentPosition2
            {
            get
                {
                // Unlike CurrentPosition, this reads the hardware even when Sim is set.
                return m_digital.Registers.ACNT[m_channel + 2].HValue24;
                }
            }


        /// <summary>
        /// Scales the count to degrees: 2500 counts of 10000 per turn gives 90.0. With 0 counts per
        /// revolution the double division gives infinity or NaN.
        /// </summary>
        public double GetPosition()
            {
            return CurrentPosition * 360.0 / m_EncoderCount;
            }
        public double GetPosition2()
            {
            return CurrentPosition2 * 360.0 / m_EncoderCount;
            }
        public double TmlCircle    // gives precise full circle units of an encoder
            {
            get
                {
                return _tmlCircle;
                }
            }

        /// <summary>
        /// Snapshot for the software index check: a valid flag, the turn count and the 24-bit
        /// latched angle, all set by ClrIndexError.
        /// </summary>
        protected bool m_CHK_valid;
        protected int m_NRevol;
        protected int m_ECNT;
        protected int m_MROT;
        /// <summary>
        /// Takes the snapshot only after at least one turn has been counted. With NRevol at 0 the
        /// snapshot is marked invalid and the software check stays off.
        /// </summary>
        public void ClrIndexError()
            {
            m_NRevol = NRevol();
            if(m_NRevol > 0) {
                m_MROT = (int)MROT() & 0xffffff;
                m_CHK_valid = true;
                }
            else {
                m_CHK_valid = false;
                }
            }

        /// <summary>
        /// Channel 0, and channel 1 with the hardware index on, rely on the hardware error count
        /// and warn when it exceeds 1; channel 0 without the hardware index checks nothing. Every
        /// other channel runs the software test, but only with a valid snapshot and the hardware
        /// index off, and only after the turn count has moved since the snapshot.
        /// </summary>
        public void CheckIndexError(string _ax)
            {
            if(m_channel == 0 || (m_channel == 1 && HardwareIndexEnabled)) {
                if(HardwareIndexEnabled) {
                    var ecnt = Ecnt();
                    HWEnv.WriteLine(_ax + ":Index errors count ECNT ={0}", ecnt);
                    if(ecnt > 1) {
                        HWEnv.WriteErrorLine(("Warning. " + _ax + " Index errors detected"));
                        }
                    }
                }
            else {
                if(m_CHK_valid) {
                    if(!HardwareIndexEnabled) {
                        var nRevol = NRevol();
                        if(nRevol != m_NRevol) { // possibly index error
                            var counts = (int)CountsPerRevolution;
                            var current = (int)MROT() & 0xffffff;

                            // The difference is folded to the shorter way round the circle. With
                            // 10000 counts, snapshot 9998 and latch 3, d = -9995 becomes 5, which
                            // exceeds the tolerance of 4 and warns. A latch of 1 gives 3 and stays
                            // silent.
                            var d = current - m_MROT;
                            var c = Math.Abs(d);
                            if((d < 0) && (Math.Abs(d + counts) < c)) d += counts;
                            else if((d > 0) && (Math.Abs(d - counts) < c)) d -= counts;
                            if(Math.Abs(d) > AngleTolerance) {
                                string x = string.Format("Latched counter={0}; Expected={1}; NRevol0={2}; NRevol1={3}", current, m_MROT, m_NRevol, nRevol);
                                HWEnv.WriteLine(("**** Warning. " + _ax + " Index error detected " + x));
                                HWEnv.WriteErrorLine(("**** Warning. " + _ax + " Index error detected"));
                                }
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Forwards to the module's angle diagnostics for this channel; DiagClear forwards the
        /// matching clear.
        /// </summary>
        public UInt64[] DiagRead()
            {
            return m_digital.GetAngDiag(MChannel);
            }

        public void DiagClear()
            {
            m_digital.ClrAngDiag(MChannel);
            }
        }


    /// <summary>
    /// Adds Hall-sensor emulation: drives commutation through the HESHIFT and HESTEP registers and
    /// steps the motor open-loop to locate the encoder index.
    /// </summary>
    public class XilBYEncoderAxisHE : XilBYEncoderAxis, IAxisHallEmulation
        {
        public const uint MotorPoles = 6;
        private const int MaxIndexSearchSteps = 76;
        private const uint IndexTolerance = 10;

        public ushort MagneticOffset;
        public ushort SSEL_Code;
        private int motorStepN;
        /// <summary>
        /// Maps encoder channel to a Hall-emulation register set: channel 0 uses set 0 and channel
        /// 4 uses set 1. HeIndex rejects channels 1 to 3, and a channel above 4 fails with an
        /// index-out-of-range exception.
        /// </summary>
        private int[] _heIndex = {0, -1, -1, -1, 1};
        /// <summary>
        /// The six Hall codes in forward order, walked by HallStep. Code 3, which
        /// PreInitialHallState forces, sits at position 0, where motorStepN starts.
        /// </summary>
        private readonly ushort[] phases = {3, 1, 5, 4, 6, 2};

        public XilBYEncoderAxisHE(CommonEncoderParameters encPar) : base(encPar)
            {
            }

        private int HeIndex
            {
            get
                {
                var idx = _heIndex[MChannel];
                if(idx < 0) {
                    throw new ApplicationException(string.Format("Invalid Encoder Channel for Hall Emulation: {0}", MChannel));
                    }
                return idx;
                }
            }

        public RegisterHESHIFT HESHIFT
            {
            get
                {
                return m_digital.Registers.HESHIFT[HeIndex];
                }
            }

        public RegisterHESTEP HESTEP
            {
            get
                {
                return m_digital.Registers.HESTEP[HeIndex];
                }
            }

        public uint HEOFFSET
            {
            get { return HESHIFT.OFFSET.SValue; }
            set { HESHIFT.OFFSET.SValue = value; }
            }

        public ushort SSEL
            {
            get { return (ushort)HESHIFT.SSEL.SValue; }
            set { HESHIFT.SSEL.SValue = value; }
            }

        public ushort ISTEP
            {
            get { return (ushort)HESTEP.ISTEP.SValue; }
            set { HESTEP.ISTEP.SValue = value; }
            }

        public RegisterHESTEP.HallPhase HALL
            {
            get { return (RegisterHESTEP.HallPhase)HESTEP.HALL.SValue; }
            set { HESTEP.HALL.SValue = (uint)value; }
            }

        public SingleBit HEFORCE
            {
            get { return (SingleBit)HESTEP.FORCE.SValue; }
            set { HESTEP.FORCE.SValue = (uint)value; }
            }

        /// <summary>
        /// Turns forcing on and outputs code 3, the first entry of phases.
        /// </summary>
        public void PreInitialHallState()
            {
            HESTEP.FORCE.SValue = 1;
            HESTEP.HALL.ForcedValue = 3;
            }

        /// <summary>
        /// SSEL_Code and MagneticOffset must be set before this call: they are written first, and
        /// SSEL is read back to compute ISTEP from the counts per revolution. A failed calculation
        /// throws before forcing is released. With CATCH set and FORCE cleared, the Hall state
        /// steps forward 2 ms at a time until HSEL reads 0. It gives up after 101 steps and throws
        /// if HSEL is still non-zero.
        /// </summary>
        public void FinalInitializeHallState()
            {
            HESHIFT.SSEL.ForcedValue = SSEL_Code;
            HESHIFT.OFFSET.ForcedValue = MagneticOffset;

            ushort istep;
            if(HESTEP.CalculateISTEP(CountsPerRevolution, SSEL, out istep)) {
                HESTEP.ISTEP.ForcedValue = istep;
                }
            else {
                throw new ApplicationException("Failed to calculate ISTEP");
                }

            HESHIFT.CATCH.ForcedValue = 1;
            HESTEP.FORCE.ForcedValue = 0;

            int steps = 0;
            while(HESHIFT.HSEL.HValue != 0) {
                steps++;
                CatchStep();
                if(steps > 100) {
                    break;
                    }
                }
            HWEnv.WriteLine("After HSEL Capture HSEL =$  {0}, in {1} steps", HESHIFT.HSEL.HValue, steps);
            if(HESHIFT.HSEL.HValue != 0) {
                throw new ApplicationException(string.Format("Failure to Capture Hall Emulation in {0}", Name));
                }
            }

        /// <summary>
        /// Skipped in emulation mode. Restarts the Hall sequence at position 0 and tries the index
        /// search twice; a second failure is only written to the logs.
        /// </summary>
        public void ForcedRotate(bool qret)
            {
            if(HWDebugging.EmulationMode) {
                return;
                }
            motorStepN = 0;
            if(ForcedRotate1(qret)) {
                return;
                }
            HWEnv.WriteLine("Failed to find rotor index. Retry.");
            if(ForcedRotate1(qret)) {
                return;
                }
            HWEnv.WriteLine("*** Failed to find rotor index. Stop search.");
            HWEnv.ErrorLog.WriteLine("Failed to find rotor index in two attempts");
            }

        /// <summary>
        /// Refreshes the low counter register before reading the turn count from ACNTH.
        /// </summary>
        private uint ReadTurnCount()
            {
            m_digital.Registers.ACNTL[MChannel]._Refresh();
            return m_digital.Registers.ACNTH[MChannel].TRN.HValue;
            }

        private uint ReadRotorAngle()
            {
            return m_digital.Registers.AROT[MChannel].HValue24 & 0xffffff;
            }

        /// <summary>
        /// Accepts an angle within IndexTolerance counts of 0 on either side of the wrap. With
        /// 10000 counts per turn, 0 to 9 and 9990 to 9999 pass.
        /// </summary>
        private bool IsIndexPositionValid()
            {
            var angle = ReadRotorAngle();
            bool valid = angle < IndexTolerance || angle >= m_EncoderCount - IndexTolerance;
            if(!valid) {
                HWEnv.WriteLine("*** Rotor index locate -- False index found!");
                HWEnv.ErrorLog.WriteLine("*** Rotor index locate -- False index found for {0}: Last Encoder Value={1}", Name, angle);
                }
            HWEnv.WriteLine("Encoder value for {1} (before Index) was {0}", angle, Name);
            return valid;
            }

        /// <summary>
        /// Forward pass: up to 76 forced steps, stopping at the first step where the turn count
        /// changes. It then takes 4 more forward steps if the index was seen on step 0 or 1,
        /// otherwise 1. Backward pass: step + 3 reverse steps, each turn-count change checked with
        /// IsIndexPositionValid. Without qret it stops at the first change; with qret it keeps
        /// stepping and the last check decides. If the index was found but no check passed, up to
        /// 76 more reverse steps look for a valid one.
        /// </summary>
        private bool ForcedRotate1(bool qret)
            {
            m_digital.Registers.AROTL[MChannel]._Refresh();
            var indexFlag = m_digital.Registers.AROTH[MChannel].IDXT.HValue;
            var turns = ReadTurnCount();
            if(indexFlag != 0) {
                HWEnv.WriteLine("Before searching index, unprocessed index flag = {0}, index counter = {1}", indexFlag, turns);
                }

            int extraSteps = 4;
            Env.WriteLine("Searching Encoder Index for {0} motor", Name);
            bool found = false;
            uint current;
            int step = 0;
            for(; step < MaxIndexSearchSteps && !found; step++) {
                ForcedStep(false);
                current = ReadTurnCount();
                if(current != turns) {
                    if(step >= 2) {
                        extraSteps = 1;
                        }
                    found = true;
                    ReadRotorAngle();
                    HWEnv.WriteLine("Encoder Index for {0} found at step # {1}", Name, step);
                    }
                turns = current;
                }

            if(!found) {
                HWEnv.WriteLine("*** Rotor Index rotate -- Encoder Index not found after {0} steps", step);
                HWEnv.ErrorLog.WriteLine("*** Rotor Index rotate -- Encoder Index not found after {0} steps", step);
                }
            else {
                // The loop counter advances once more after the hit, so an index seen on step 5
                // leaves step at 6. One extra step makes it 7, and the backward pass then runs up
                // to 10 steps.
                for(int n = 0; n < extraSteps; n++) {
                    ForcedStep(false);
                    step++;
                    }
                }

            turns = ReadTurnCount();
            bool valid = false;
            for(int s = 0; s < step + 3; s++) {
                ForcedStep(true);
                current = ReadTurnCount();
                if(current != turns) {
                    valid = IsIndexPositionValid();
                    if(!qret) {
                        break;
                        }
                    }
                turns = current;
                }

            if(found && !valid) {
                for(int t = 0; t < MaxIndexSearchSteps && !valid; t++) {
                    ForcedStep(true);
                    current = ReadTurnCount();
                    if(current != turns) {
                        valid = IsIndexPositionValid();
                        }
                    turns = current;
                    }
                }

            return found && valid;
            }

        /// <summary>
        /// Moves one entry forward, or one back by adding 5 modulo 6. From position 0 a backward
        /// step lands on position 5 and outputs code 2.
        /// </summary>
        private void HallStep(bool direction)
            {
            motorStepN = (motorStepN + (direction ? 1 : 5)) % 6;
            HESTEP.HALL.ForcedValue = phases[motorStepN];
            }

        /// <summary>
        /// Each step waits 100 ms before the counters are refreshed and logged, so a full 76-step
        /// search pass takes at least 7.6 s. Returns the 24-bit position count.
        /// </summary>
        public uint ForcedStep(bool direction)
            {
            HallStep(direction);
            int stepN = motorStepN;
            Thread.Sleep(100);
            m_digital.Registers.ACNTL[MChannel]._Refresh();
            m_digital.Registers.ACNTH[MChannel]._Refresh();
            uint rotAng = m_digital.Registers.ACNT[MChannel].Value24;
            uint rotCnt = m_digital.Registers.ACNTH[MChannel].TRN.HValue;
            uint mrot = m_digital.Registers.AROT[MChannel].HValue24 & 0xffffff;
            HWEnv.WriteLine(" -- stepN = {0}, rotAng = {1}, rotCnt = {2}, hallCode={3}, mrot={4}", stepN, rotAng, rotCnt, phases[stepN], mrot);
            return rotAng;
            }

        /// <summary>
        /// The fast forward step used while catching the Hall state: a 2 ms wait and no counter
        /// reads.
        /// </summary>
        public void CatchStep()
            {
            HallStep(true);
            Thread.Sleep(2);
            }
        }
    }
