/*
 * Drives one motor axis through a TML motion controller, while an encoder supplies the axis
 * position. The constructor picks a simulated controller in emulation mode and a real one
 * otherwise. InitializeHardware then prepares the encoder, opens the controller and applies the
 * setup tables. StartMovementRelative powers the axis and starts the move, retrying a few times.
 * It calls StartMovementRps, which either commands a relative target in position mode or runs the
 * motor in speed mode and stops it when the encoder angle enters a window. That window check runs
 * in a polling loop, or in the stream callback OnAngleCtr. The angle fields (NotificationAngle,
 * StopAngle, TestAngle, MovingForward) and the stream counters are set before the motor starts and
 * are read by the poller or the callback; angles are in degrees.
 */
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using System;
using System.Threading;
using melvania.lib.RelPRV;
using melvania.sc.ScanLib;

namespace melvania.sc.Deflection
{
    /// <summary>
    /// Abstract class for TML-based motors
    /// </summary>
    public abstract class FBTmlMotor : FBMotorAxis
    {
        /// <summary>
        /// Every register read and controller command goes through this object. It is chosen in the
        /// constructor and can be replaced through the Tml property.
        /// </summary>
        protected ITmlController m_tml;
        /// <summary>
        /// InitEncoder may replace this with an EncoderSim in emulation mode. It supplies
        /// EncCircle, TmlCircle and the raw count read by EmbPos.
        /// </summary>
        public IEncoder ctr;
        public string RoleName=""; // e.g. Telescope, Secondary
        /// <summary>
        /// Passed to Thread.Sleep, so it is in milliseconds; TmlReset skips the wait when it is
        /// zero or negative.
        /// </summary>
        public int ResetTime; // tml Reset takes 1 second...
        public bool SpeedMode; // use SpeedMode for rotation! -> would not stop at a precise position. set to false!
        /// <summary>
        /// Only used together with SpeedMode, and inverted as the wait flag in position mode. When
        /// set, stopping depends on the callback registered through SetNotification instead of the
        /// polling loop.
        /// </summary>
        public bool StreamMode; // use notification for SpeedMode
        public bool UseIndexMarkCapture; // use index-mark capture instead of time stamp capture
        public TmlSetup[] setup;
        /// <summary>
        /// SetupMode applies this table or setupwork after the general setup table, so its entries
        /// are written last.
        /// </summary>
        public TmlSetup[] setuppos; // setup options for positioning mode, if null 'setup' is used
        public TmlSetup[] setupwork; // setup options for working mode, if null 'setup' is used
        public int GearBox = 1; // 1=1:1, 9=9:1
        /// <summary>
        /// -1 means no target is armed; OnAngleCtr ignores samples while this is negative, and
        /// OnAngle sets it back to -1 once it fires.
        /// </summary>
        public double m_NotificationAngle = -1;
        /// <summary>
        /// Set 2 degrees behind the start position, against the direction of travel. Together with
        /// NotificationAngle it bounds the arc tested by InNotificationRange.
        /// </summary>
        public double StopAngle;
        /// <summary>
        /// Halfway between the start and NotificationAngle; it is only logged, once per move, when
        /// the stream passes it.
        /// </summary>
        public double TestAngle;
        public bool MLogic; // Witness M-logic
        public bool MovingForward = true;
        public double StreamAngle;
        /// <summary>
        /// When positive, every Nth stream sample (counted by angrecctr) logs the encoder position
        /// against the stream angle.
        /// </summary>
        public int LogAngleStep; // zero mean never
        public bool StopStream;
        public bool TestAnglePassed;
        /// <summary>
        /// Copied into skipping by ResetAngleContext; this many stream samples are then dropped at
        /// the start of each armed move.
        /// </summary>
        public int SkipAngles = 2;
        public int skipping;
        public int angrecctr;
        public bool UseMotionStatus; // Check MSR512
        /// <summary>
        /// Retry depth of TmlPowerUp: it is raised before each recursive power-up attempt,
        /// lengthens the settle sleep, and is set back to 0 once the recursion returns.
        /// </summary>
        private int m_ecnt;

        /// <summary>
        /// Set back to 400 by ResetAngleContext.
        /// </summary>
        public double prevdiff = 400;

        public abstract void LogStateInfo();

        /// <summary>
        /// construct
        /// </summary>
        /// <param name="m"></param>
        /// <param name="_ctr"></param>
        public FBTmlMotor(ModuleBase m, IEncoder _ctr)
            : base(m)
        {
            // The encoder is stored before the controller is created, because InitializeHardware
            // later passes it through InitEncoder.
            ctr = _ctr;
            if (HWDebugging.EmulationMode)
            {
                var s=new TmlControllerSim();
                // RoleName still holds its empty initializer at this point; SetRoleName pushes a
                // later name to the controller.
                s.RoleName = RoleName;
                m_tml = s;
            }
            else
                m_tml = new TmlSupport();
            m_tml.EmulationMode = HWDebugging.EmulationMode;
            InitInEmulationMode = false;
        }
        /// <summary>
        /// Keeps the axis name and the controller name the same; setting the field alone would
        /// leave the controller with the old name.
        /// </summary>
        protected void SetRoleName(string nm)
        {
            RoleName = nm;
            m_tml.RoleName=nm;
        }
        public override bool EmulationMode
        {
            set { m_tml.EmulationMode = value; }
            get { return m_tml.EmulationMode; }
        }
        /// <summary>
        /// Encoder
        /// </summary>
        public override IEncoder Encoder
        {
            get { return ctr; }
        }
        /// <summary>
        /// Return number of counts on an Encoder circle
        /// </summary>
        public override int EncCircle
        {
            get { return ctr.EncCircle; }
        }
        /// <summary>
        /// Return number of counts on an Tml circle
        /// circle is distinct between Tml and Controller to avoid rounding errors
        /// </summary>
        public double TmlCircle
        {
            // Comes from the encoder object, but counts controller units rather than encoder
            // units. TmlSpeed, TmlAcceleration, TmlPosition and TmlPos all scale by it.
            get { return ctr.TmlCircle; }
        }
        /// <summary>
        /// Tml Support
        /// </summary>
        public ITmlController Tml
        {
            get { return m_tml; }
            set { m_tml = value; }
        }
        public override bool Blocked
        {
            get
            {
                return m_tml.Blocked;
            }
        }


        /// <summary>
        /// Return motor state for ASCOM
        /// </summary>
        /// <returns></returns>
        public override MotorState GetState()
        {
            var ms=DoGetState();
            LogAPI("GetState() => {0}",ms);
            return ms;
        }
        /// <summary>
        /// Blocked takes priority over the status register. Otherwise a clear t_ASON bit gives Off,
        /// and with the axis on, a clear t_TMFLG bit means motion is in progress (Run) while a set
        /// bit means On.
        /// </summary>
        public MotorState DoGetState()
        {
            if (Blocked)
                return MotorState.Blocked;
            var sta = m_tml.MSR;
            var isOn = (sta & MotorStatus.t_ASON) != 0;
            var inMove = (sta & MotorStatus.t_TMFLG) == 0;
            if (!isOn)
                return MotorState.Off;
            return inMove ? MotorState.Run : MotorState.On;
        }
        public override bool DetailedLog
        {
            set
            {
                m_tml.DetailedLog = value;
                fDetailedLog = value;
            }
            get { return fDetailedLog; }
        }

        /// <summary>
        /// Return true if HW presented in the System
        /// </summary>
        /// <returns></returns>
        public override bool CheckHardwarePresence()
        {
            // Reports the hardware as present without querying the device.
            FBHardwarePresent = true;
            return FBHardwarePresent;
        }

        /// <summary>
        /// Setup Tml parameters
        /// </summary>
        public void Setup()
        {
            // The general table is applied first and the mode table second, so mode-specific
            // entries override it. When the mode table is null, the general table is simply
            // written twice.
            m_tml.Setup(setup);
            SetupMode();
        }
        public void SetupMode()
        {
            var s = posmode ? setuppos : setupwork;
            if (s == null) s = setup;
            m_tml.Setup(s);
        }

        public override void InitializeHardware()
        {
            melvania.lib.Gen.Env.WriteLine("Initialize Hardware for :" + Name);
            // InitEncoder may return a different encoder object, so the field is reassigned before
            // the controller is opened and configured.
            ctr = InitEncoder(ctr);
            m_tml.Open();
            Setup();
            LogInitInfo();
        }

        /// <summary>
        /// A null encoder is returned unchanged and not initialized. In emulation mode, a
        /// XilBYEncoderAxis is replaced by an EncoderSim built from its parameters. When the
        /// controller is a TmlControllerSim, that EncoderSim is linked to its motor model and the
        /// simulator circle is set to TmlCircle, so the simulated encoder follows the simulated
        /// motor.
        /// </summary>
        protected IEncoder InitEncoder(IEncoder ctr)
        {
            if (ctr != null)
            {
                if (HWDebugging.EmulationMode)
                {
                    var x = ctr as XilBYEncoderAxis;
                    var tml = m_tml as TmlControllerSim;
                    if (x != null)
                    {
                        MotorModel sim = null;
                        if (tml != null)
                        {
                            sim = tml.model;
                            tml.Circle = TmlCircle;
                        }
                        ctr = new EncoderSim(x.GetParameters()) { Sim = sim };
                    }
                }


                ctr.InitializeHardware();

            }

            return ctr;
        }

        public override void Reset()
        {
            LogAPI("Reset()");
            TmlReset();
        }
        /// <summary>
        /// The sleep gives the controller time to come back before the virtual Recalibrate hook
        /// runs; Recalibrate is empty in this class.
        /// </summary>
        public void TmlReset()
        {
            melvania.lib.Gen.Env.WriteLine("Reset tml for :" + Name);
            m_tml.Reset();
            if (ResetTime > 0) Thread.Sleep(ResetTime);
            Recalibrate();
        }
        public virtual void Recalibrate() {}

        public override string name()
        {
            return Id;
        }

        /// <summary>
        /// DetailedLog is switched off while the registers are read, so the controller's own
        /// detailed logging (the setter forwards to m_tml) does not mix with this dump. The finally
        /// block restores it to true; that is correct because the method returns early when it was
        /// already false.
        /// </summary>
        public void LogStateInfo(bool fPos)
        {
            if (!DetailedLog) return;
            DetailedLog = false;
            try
            {
                var ia = m_tml.IA;
                var ib = m_tml.IB;
                var ic = m_tml.IC;
                var iq = m_tml.IQ;
                var ua = m_tml.UAREF;
                var ub = m_tml.UBREF;
                var uc = m_tml.UCREF;
                var uq = m_tml.UQREF;
                var msr = m_tml.MSR;
                var sTmlId = TsId();

                if (fPos)
                {
                    var apos = m_tml.APOS;
                    var poserr = m_tml.POSERR;
                    Delim();
                    melvania.lib.Gen.Env.WriteLine("[{0}] APOS={1}, POSERR={2}", sTmlId, apos, poserr);
                }
                else
                {
                    var aspd = m_tml.ASPD;
                    var spderr = m_tml.SPDERR;
                    Delim();
                    melvania.lib.Gen.Env.WriteLine("[{0}] ASPD={1}, SPDERR={2}", sTmlId, aspd, spderr);
                }
                melvania.lib.Gen.Env.WriteLine("[{0}] IA={1}, IB={2}, IC={3}, IQ={4}", sTmlId, ia, ib, ic, iq);
                melvania.lib.Gen.Env.WriteLine("[{0}] UAREF={1}, UBREF={2}, UCREF={3}, UQREF={4}", sTmlId, ua, ub, uc, uq);

                LogStatReg(sTmlId, msr);
                Delim();
            }
            finally
            {
                DetailedLog = true;
            }
        }
        /// <summary>
        /// Only MSR is passed in; the other registers are read fresh. The result is true when the
        /// ALARM bit of SRH is set, and AxisOnOK uses it to decide whether to try a fault reset.
        /// </summary>
        public bool LogStatReg(String msg, int msr)
        {
            var pcr = m_tml.PCR;
            var mcr = m_tml.MCR;
            var mer = m_tml.MER;
            var srl = m_tml.SRL;
            var srh = m_tml.SRH;
            melvania.lib.Gen.Env.WriteLine("[{0}] MSR=0x{1:X4}, PCR=0x{2:X4}, MCR=0x{3:X4}", msg, msr, pcr, mcr);
            melvania.lib.Gen.Env.WriteLine("[{0}] MER=0x{1:X4}, SRL=0x{2:X4}, SRH=0x{3:X4}", msg, mer, srl, srh);
            return !((srh & FaultStatus.ALARM) == 0);
        }

        /// <summary>
        /// Uses the same DetailedLog suppression pattern as LogStateInfo, and logs the controller
        /// registers that matter after setup or power changes.
        /// </summary>
        public void LogInitInfo()
        {
            if (!DetailedLog) return;
            DetailedLog = false;
            try
            {
                var imaxprot = m_tml.IMAXPROT;
                var theta = m_tml.THETA;
                var elpos = m_tml.ELPOS;
                var apos = m_tml.APOS;
                var cappos = m_tml.CAPPOS;
                Delim();
                melvania.lib.Gen.Env.WriteLine("[{0}] IMAXPROT={1}, THETA={2}, ELPOS={3}, APOS={4}, CAPPOS={5}", TsId(), imaxprot, theta, elpos, apos, cappos);
                Delim();
            }
            finally
            {
                DetailedLog = true;
            }
        }
        void Delim()
        {
            melvania.lib.Gen.Env.WriteLine("==========================================================");
        }

        String TsId()
        {
            return m_tml.Id;
        }

        public bool IsAxisOn()
        {
            return (m_tml.MSR & MotorStatus.t_ASON) != 0;
        }

        /// <summary>
        /// Returns at once when the axis is already on; otherwise it stops the controller, powers
        /// up and waits. Exceptions are logged and not rethrown, so callers must check IsAxisOn
        /// afterwards, as StartMovementRelative does.
        /// </summary>
        public void CheckAxisOn()
        {
            try
            {
                if (IsAxisOn())
                    return;
                melvania.lib.Gen.Env.WriteLine("Axis is off for {0}, switching it on", ctr.Name);
                TmlStop();
            }
            catch (Exception ex)
            {
                if (ex is LogWin.MotorCancelException)
                    HWEnv.WriteErrorLine("MotorCancelException during CheckAxisOn {0}", ex);
                else
                    HWEnv.WriteErrorLine("Exception during CheckAxisOn {0}", ex);
            }
            try
            {
                TmlPowerUp();
                WaitAxisOn();
            }
            catch (Exception ex)
            {
                HWEnv.WriteErrorLine("Exception during PowerUp in CheckAxisOn {0}", ex);
            }
        }

        /// <summary>
        /// Checks the axis up to four times, 100 ms apart, and stops early when TrySleep returns
        /// true. It returns without an error when the axis never comes on.
        /// </summary>
        protected void WaitAxisOn()
        {
            for (int i = 1; i < 5; i++)
            {
                if (IsAxisOn())
                    return;
                melvania.lib.Gen.Env.WriteLine("Waiting for Axis On {0}", i);
                if (TrySleep(100)) return;
            }
        }

        /// <summary>
        /// Perform a motor move (blocking!)
        /// </summary>
        /// <param name="rpos">move by angle, deg</param>
        /// <param name="rps">move speed rad/rad, deg</param>
        /// <param name="_accel">acceleration*3.6=20 deg/s/s</param>
        public override void MoveBy(double rpos, double rps, double _accel)
        {
            // The _accel argument is not passed on; AccelerationRps is used instead.
            StartMovementRelative(rpos, rps, AccelerationRps);
            CompleteMovement();
        }

        /// <summary>
        /// Perform a motor move in the background.
        /// Should be paired with a 'CompleteMovement()' call.
        /// </summary>
        /// <param name="_pos"></param>
        /// <param name="_rps"></param>
        /// <param name="_acc"></param>
        public override double StartMovementRelative(double _pos, double _rps, double _acc)
        {
            var rps = LimitedSpeedRps(_rps);

            double etime = 0;
            var rpos = _pos;
            var apos = GetPos();
            HWEnv.WriteLine("Start Movement from {0:f4} to {1:f4}", apos, _pos);
            for (int i = 1; i <= 3; i++)
            {
                Setup();
                CheckAxisOn();
                LogInitInfo();
                if (!IsAxisOn())
                {
                    HWEnv.WriteErrorLine("StartMovement - failed to switch Axis on, attempt {0}", i + 1);
                    continue;
                }

                etime = StartMovementRps(rpos, rps, AccelerationRps);
                if (TrySleep(100))
                    return etime;
                if (IsAxisOn())
                    return etime;
                melvania.lib.Gen.Env.WriteLine("[{0}] Attempt {1} to start movement from {2:F3} by {3:F3}: axis got off",
                              TsId(), i, apos, rpos);
                var cpos = GetPos();
                rpos = RemainingAngle(rpos, apos, cpos);
                // 1000 is the sentinel RemainingAngle returns when the current position fits none
                // of its cases; the loop gives up and the exception below is thrown.
                if (rpos >= 1000)
                {
                    melvania.lib.Gen.Env.WriteLine("[{0}] Can't restart movement from {1:F3}", TsId(), cpos);
                    break;
                }

                apos = cpos;
                melvania.lib.Gen.Env.WriteLine("[{0}] Restarting movement from {1:F3} by {2:F3}", TsId(), apos, rpos);
                TmlReset();
            }
            melvania.lib.Gen.Env.WriteLine("[{0}] Failed to start movement: axis is off", TsId());
            throw new ApplicationException("Failed to start movement: axis got off");
        }

        /// <summary>
        /// Wraps by a single turn only, so results fall in [0,360) just for inputs in [-360,720).
        /// </summary>
        public double Norm360(double x)
        {
            if (x < 0)
                return x + 360;
            if (x >= 360)
                return x - 360;
            return x;

        }

        /// <summary>
        /// Both ends are inclusive; when from &gt; to the arc crosses 0. Example: from 350 to 10
        /// contains 5 and 355 but not 20.
        /// </summary>
        public bool AngleInRange(double x, double from, double to)
        {
            if (from <= to)
                return x >= from && x <= to;
            return (x >= from && x < 360) || (x >= 0 && x <= to);
        }

        /// <summary>
        /// Forward distance from 'from' to 'to', for normalized angles. Example: from 350 to 5
        /// gives -345 + 360 = 15.
        /// </summary>
        public double AngleDist(double from, double to)
        {
            var d = to - from;
            return d < 0 ? d + 360 : d;
        }

        /// <summary>
        /// Handles three cases: the axis stopped inside the travelled arc, up to 2 degrees behind
        /// the start, or up to 2 degrees past the end (giving a negative correction). Example:
        /// start 10 with +30, so the end is 40; at 41 the result is -1. At 25 it is 30 - 15 = 15.
        /// Any other position returns the sentinel 1000.
        /// </summary>
        public double RemainingAngle(double rpos, double spos, double cpos)
        {
            double EARLY = 2; // tolerance
            var epos = Norm360(spos + rpos);
            if (rpos >= 0)
            {
                if (AngleInRange(cpos, spos, epos))
                    return rpos - AngleDist(spos, cpos);
                if (AngleInRange(cpos, Norm360(spos - EARLY), spos))
                    return rpos + AngleDist(cpos, spos);
                if (AngleInRange(cpos, epos, Norm360(spos + rpos + EARLY)))
                    return -AngleDist(epos, cpos);
            }
            else
            {
                if (AngleInRange(cpos, epos, spos))
                    return rpos + AngleDist(cpos, spos);
                if (AngleInRange(cpos, spos, Norm360(spos + EARLY)))
                    return rpos - AngleDist(spos, cpos);
                if (AngleInRange(cpos, Norm360(epos - EARLY), epos))
                    return AngleDist(cpos, epos);
            }
            return 1000;
        }

        /// <summary>
        /// Nothing is commanded, and 0 is returned, in emulation mode or for a zero move. In
        /// position mode the returned time stays 0.
        /// </summary>
        public double StartMovementRps(double rpos,
            double speed, double acceleration)
        {
            if (HWDebugging.EmulationMode)
                return 0;
            if (rpos == 0)
                return 0;
            double etime = 0;
            var cpos = GetPos();
            HWEnv.WriteLine("{1} StartMovement to relative POS={0:F3}, Controller position={2:F3}", rpos, ctr.Name, cpos);
            LogPos(cpos);
            LogStateInfo();
            if (SpeedMode)
            {
                var da = DecStartAngle(rpos, speed, acceleration);
                // The point where deceleration should begin, taken from DecStartAngle. Reaching it
                // triggers the stop, so the motor coasts to about the target.
                NotificationAngle = Norm360(cpos + da);
                MovingForward = (rpos > 0);
                TestAngle = Norm360(cpos + da / 2);
                double EARLY = 2;/* EARLY STOP */
                // Example: a forward move from 100 with da = 50 gives a notification angle of 150
                // and a stop angle of 98. InNotificationRange then holds once the encoder reaches
                // 150, or falls back below 98.
                StopAngle = Norm360(cpos + (rpos > 0 ? -EARLY : EARLY));
                melvania.lib.Gen.Env.WriteLine("Angles: target = {0:f4}, test = {1:f4}, stop = {2:f4}", NotificationAngle, TestAngle, StopAngle);

                // The base SetNotification returns false, so stream mode only works in subclasses
                // that provide the callback.
                if (StreamMode && !Notify(true))
                {
                    melvania.lib.Gen.Env.WriteLine("Notification not supported -- can't move to position in speed control mode");
                    throw new ApplicationException("Notification not supported");
                }

                // The sign of the speed sets the direction in speed mode; the magnitude comes from
                // the caller.
                TmlStart(rpos > 0 ? speed : -speed, acceleration);
                if (!StreamMode)
                {
                    // The polling deadline is 1.5 times the planned movement time plus 20 s. Past
                    // that deadline the motor is stopped and an exception is thrown.
                    etime = MotorCalc.MovementTime(rpos, speed, acceleration) * 1.5 + 20;
                    var end = DateTime.Now.AddSeconds(etime);

                    while (PollAngle())
                    {
                        if (DateTime.Now > end)
                        {
                            FastStop();
                            var msg = String.Format("{0} speed mode movement polling time-out", Name);
                            HWEnv.WriteLine(msg);
                            throw new ApplicationException(msg);
                        }
                        if (TrySleep(10)) return 0;
                    }
                }


                return etime;
            }
            MoveToPosRpsCheckRotation(rpos, speed, acceleration, !StreamMode /*wait*/);
            return etime;
        }
        /// <summary>
        /// some primary tests ignore position->speed transitions 
        /// and thus can change the direction from CW to CCW while moving
        /// To avoid it, we move to a far away point instead (this can't be done for virtual axis)
        /// </summary>
        virtual public void MoveToPosRpsCheckRotation(double rpos, double speed, double acceleration, bool _wait)
        {
            // The base version ignores _wait and commands the relative position directly in
            // position mode.
            TmlMoveTo(rpos, speed, acceleration);
        }

        /// <summary>
        /// Returns false after issuing the stop, which ends the polling loop in StartMovementRps.
        /// </summary>
        public bool PollAngle()
        {
            var apos = GetPos();
            if (InNotificationRange(apos))
            {
                FastStop();
                Env.WriteLine("Stop command issued at position {0}", apos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exceptions from the stop command are discarded so that the calling stop path continues.
        /// </summary>
        public void FastStop()
        {
            try
            {
                m_tml.Stp();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// InRange tests the forward arc from NotificationAngle to StopAngle. Example for a
        /// backward move from 100 to a notification angle of 50, with stop at 102: InRange is true
        /// on [50,102], so the window holds only when the angle is below 50 or above 102.
        /// </summary>
        public bool InNotificationRange(double pos)
        {
            return InRange(NotificationAngle, StopAngle, pos) == MovingForward;
        }

        /// <summary>
        /// Enabling resets the stream counters before the callback is registered, so the skip count
        /// starts fresh; disabling passes a null callback.
        /// </summary>
        public bool Notify(bool enable)
        {
            AngleCallback c = null;
            if (enable)
            {
                c = OnAngleCtr;
                ResetAngleContext();
            }
            return SetNotification(c);
        }

        public virtual bool SetNotification(AngleCallback cb)
        {
            return false;
        }

        public void TmlMoveTo(double rpos, double speed, double acceleration)
        {
            // All three parameters are written before the mode is set and Upd is issued last, so
            // the new values are applied together.
            TmlAcceleration = acceleration;
            TmlSpeed = speed;
            TmlPosition = rpos;
            TmlSetPositionMode();
            TmlUpdate();
        }
        public void TmlStart(double speed, double acceleration)
        {
            TmlAcceleration = acceleration;
            TmlSpeed = speed;
            TmlSetSpeedMode();
            TmlUpdate();
        }
        /// <summary>
        /// Converts revolutions/s² into counts/ms². Example: acceleration 10 with a 4000-count
        /// circle gives CACC 0.04.
        /// </summary>
        protected double TmlAcceleration
        {
            set
            {
                m_tml.CACC = value * Math.Abs(TmlCircle) / 1000000; // CACC
            }
        }
        /// <summary>
        /// Converts revolutions/s into counts/ms. Example: 0.5 rps with a 4000-count circle gives
        /// CSPD 2.
        /// </summary>
        protected double TmlSpeed
        {
            set
            {
                m_tml.CSPD = value * Math.Abs(TmlCircle) / 1000; // CSPD s
            }
        }
        /// <summary>
        /// Converts degrees into counts, adding 0.5 before the int cast. Example: 90 degrees with
        /// 4000 counts gives 1000.5, which becomes 1000. Unlike speed and acceleration, this keeps
        /// the sign of TmlCircle.
        /// </summary>
        protected double TmlPosition
        {
            set
            {
                m_tml.CPOS = (int)(value / 360 * TmlCircle + 0.5); // CAP s
            }
        }
        protected void TmlUpdate()
        {
            m_tml.Upd();
        }
        protected void TmlSetPositionMode()
        {
            m_tml.Cpr();
            m_tml.ModePp1();
            m_tml.Tum0();
        }
        protected void TmlSetSpeedMode()
        {
            m_tml.ModeSp1();
            m_tml.Tum0();
        }

        public double NotificationAngle
        {
            set
            {
                m_NotificationAngle = value;
            }
            get { return m_NotificationAngle; }
        }
        /// <summary>
        /// Clears NotificationAngle before stopping, so later stream samples are ignored by
        /// OnAngleCtr. With MLogic set, a register of the communication module's parent is forced
        /// to one value before the stop and another after it; the start and end positions are then
        /// logged.
        /// </summary>
        public void OnAngle()
        {
            var apos = GetPos();
            Env.WriteLine("Target angle processing started");
            IMCBspModule BSP = null;
            if (MLogic)
                BSP = ((ModuleFunctionalBlock)ModuleManager.Instance.GetCommunicationModule()).parent as IMCBspModule;
            if (BSP != null)
                BSP.Registers.ASTRM[0].ID.ForcedValue = 70;
            var cpos = NotificationAngle;
            NotificationAngle = -1;
            Notify(false);
            FastStop();
            if (BSP != null)
                BSP.Registers.ASTRM[0].ID.ForcedValue = 0x40;
            Env.WriteLine("Target angle {0:f4} - {1:f4} = {2:f4}", apos, cpos, apos - cpos);
            Env.WriteLine("Processing end. Angle: {0:f4}-{1:f4}", apos, GetPos());
        }
        /// <summary>
        /// c is an encoder count; c = 1000 with EncCircle 4000 gives 90 degrees. StreamAngle is
        /// updated even when no target is armed. Returning false asks the stream to end, which
        /// happens only after the target fires with StopStream set.
        /// </summary>
        public bool OnAngleCtr(int c, int time)
        {
            if (skipping > 0)
            {
                skipping--;
                return true;
            }
            var x = c * 360.0 / EncCircle;
            StreamAngle = x;
            if (NotificationAngle < 0)
                return true;
            if (LogAngleStep > 0 && angrecctr % LogAngleStep == 0)
            {
                var apos = GetPos();
                Env.WriteLine("Enc: {0}, Stm: {1}, diff: {2}", apos, x, apos - x);
            }
            bool res = true;
            // TestAnglePassed makes this log entry happen once per move.
            if (!TestAnglePassed && InRange(TestAngle, NotificationAngle, x))
            {
                TestAnglePassed = true;
                var apos = GetPos();
                Env.WriteLine("Test angle: {0:f4} - {1:f4} = {2:f4}",
                    apos, TestAngle, apos - TestAngle);
            }
            if (InNotificationRange(x))
            {
                OnAngle();
                if (StopStream)
                    res = false;
            }
            angrecctr++;
            return res;
        }
        /// <summary>
        /// Tests whether x lies on the forward arc from a to b, inclusive and wrapping at 360.
        /// Example: a = 350, b = 10, x = 5 gives r = 20 and d = 15, so the result is true.
        /// </summary>
        public bool InRange(double a, double b, double x)
        {
            var r = b - a;
            if (r < 0) r += 360;
            var d = x - a;
            if (d < 0) d += 360;
            return d <= r;
        }

        public void ResetAngleContext()
        {
            prevdiff = 400;
            TestAnglePassed = false;
            skipping = SkipAngles;
            angrecctr = 0;
        }

        /// <summary>
        /// The difference shows how far the controller's position (converted with TmlCircle) has
        /// drifted from the encoder angle.
        /// </summary>
        private void LogPos(double cpos)
        {
            var tpos = TmlPos();
            Env.WriteLine("{3} Position: ENCODER={0:F3}, Tml={1:F3}, Dif={2:F3}", cpos, tpos, tpos - cpos, ctr.Name);
        }

        private void LogPos()
        {
            LogPos(GetPos());
        }

        /// <summary>
        /// Logs state around the base class Wait, so the registers and positions before and after
        /// the move end up in the log.
        /// </summary>
        public void CompleteMovement()
        {
            LogStateInfo();
            Wait();
            melvania.lib.Gen.Env.WriteLine("CompleteMovement");
            LogPos();
            LogStateInfo();
        }

        /// <summary>
        /// Stops only when the status register shows motion, then sleeps long enough for the
        /// deceleration from the current speed down to 0.
        /// </summary>
        public override void ForceMovementCompletion()
        {
            if (!InMovement()) return;
            melvania.lib.Gen.Env.WriteLine("Motor moves. Forcing movement completion");
            TmlStop();
            WaitForSpeed(ActualSpeedRps(), 0);
        }

        public void WaitForSpeed(double from, double to)
        {
            WaitForSpeed(from, to, AccelerationRps);
        }

        /// <summary>
        /// Sleeps for the estimated ramp time plus 10% and 0.1 s. Example: from 2 to 0 rps at 10
        /// rps/s gives 0.2 × 1.1 + 0.1 = 0.32 s, so 320 ms.
        /// </summary>
        public void WaitForSpeed(double from, double to, double acc)
        {
            double wtime = Math.Abs((to - from) / acc) * 1.1 + 0.1;
            melvania.lib.Gen.Env.WriteLine("Waiting for speed change {0}rps -> {1}rps. Expected time: {2}s", from, to, wtime);
            TrySleep((int)Math.Ceiling(wtime * 1000));
        }

        public override bool InMovement()
        {
            // A clear t_TMFLG bit means the controller is still executing a motion; each call is
            // also logged.
            var st = (m_tml.MSR & MotorStatus.t_TMFLG) == 0;
            Env.WriteLine("InMovement={0}", st);
            return st;
        }

        public override bool MovementCompleted()
        {
            // Without UseMotionStatus the base class decides; with it, the controller's motion
            // flag decides.
            if(!UseMotionStatus)
                return base.MovementCompleted(); // old implementation
            return !InMovement();
        }

        /// <summary>
        /// Only logs; TmlPowerDown is what actually switches the axis off.
        /// </summary>
        public override void PowerDown()
        {
            LogAPI("PowerDown()");
        }

        public void TmlPowerDown()
        {
            LogInitInfo();
            m_tml.AxisOff();
            Env.WriteLine("AxisOff for: " + Name);

        }

        /// <summary>
        /// On failure, if an alarm is set, one fault reset is tried and the result is logged. The
        /// method still returns false in that case, leaving the retry to TmlPowerUp.
        /// </summary>
        public bool AxisOnOK()
        {
            var sta = m_tml.MSR;
            if ((sta & MotorStatus.t_ASON) != 0)
            {
                Env.WriteLine("AxisOn for: {0} Status: OK", Name);
                return true;
            }
            Env.WriteLine("AxisOn for: {0} Status: Failed", Name);
            var out_alarm = LogStatReg(Name, sta);
            if (out_alarm)
            {
                m_tml.FaultR();
                if ((m_tml.SRH & FaultStatus.ALARM) != 0)
                {
                    Env.WriteLine("FaultReset for: {0} Status: Failed", Name);
                    LogStatReg(Name, m_tml.MSR);
                }
                else
                {
                    Env.WriteLine("FaultReset for: {0} Status: OK", Name);
                }
            }
            return false;
        }

        public virtual void PreTmlActivate() // Custom activation sequence for x and y motors
        {
        }

        public override void PowerUp()
        {
            LogAPI("PowerUp()");
            TmlPowerUp();
        }
        /// <summary>
        /// Up to 3 init rounds are made; if all fail, the method returns without an error. Then up
        /// to 4 AxisOn tries follow, catching only ApplicationException, and all failing throws. A
        /// failed status check recurses until m_ecnt reaches 2, so the full sequence runs at most 3
        /// times; the settle sleep grows from 400 to 600 to 800 ms.
        /// </summary>
        public void TmlPowerUp()
        {
            int n = 3;
            for (int i2 = 0; i2 < 3; i2++)
            {
                try
                {
                    PowerUpInit();
                    m_tml.Unblock();
                    m_tml.Stp();
                }
                catch (Exception Err)
                {
                    HWEnv.WriteErrorLine("Failed To PowerUp {0}, attempt {1} of {2}", Err, i2, n);
                    if(i2==n-1)
                        return;
                    continue;
                }
                break;
            }
            int n2 = 0;
            var out_ok = false;
            var aatCnt = 4;
            for (n2 = 0; n2 < aatCnt; n2++)
            {
                try
                {
                    m_tml.AxisOn();
                    out_ok = true;
                }
                catch (ApplicationException Err)
                {
                    HWEnv.WriteErrorLine("AxisOn attempt {2} failed for {0} with message {1}", Name, Err, n2 + 1);
                    m_tml.Unblock();
                    continue;
                }
                break;
            }
            if (!out_ok)
            {
                HWEnv.WriteErrorLine("AxisOn failed for {0} after {1} attempts", Name, n2 + 1);
                throw new ApplicationException(string.Format("Failure to Power up axis {0} ", Name));
            }
            // n2 counts the failed AxisOn tries, so n2 + 1 is the number of the try that
            // succeeded.
            if (n2 != 0)
            {
                Env.WriteLine("AxisOn succeeded for {0} after {1} attempts", Name, n2 + 1);
                HWEnv.WriteErrorLine("AxisOn succeeded for {0} after {1} attempts", Name, n2 + 1);
            }
            // When TrySleep returns true, the status check and any retry are skipped.
            if (TrySleep(400 + m_ecnt * 200)) // wait longer on each attempt
                return;
            bool axisOnOk = AxisOnOK();
            LogInitInfo();
            if (!axisOnOk && m_ecnt < 2)
            {
                m_ecnt++;
                TmlPowerUp();
                m_ecnt = 0;
                return;
            }
            if (axisOnOk && m_ecnt != 0)
            {
                HWEnv.WriteErrorLine("AxisOn started on subsequent attempt: {0} for {1}", m_ecnt, Name);
            }
            if (!axisOnOk)
            {
                HWEnv.WriteErrorLine(" ---HW_WARNING--- AxisOn for: {0} Status: {1} Cnt: {2}", Name, "failed", m_ecnt);
            }
        }


        public override void Stop()
        {
            LogAPI("Stop()");
            TmlStop();
        }

        public void TmlStop()
        {
            LogStateInfo();
            melvania.lib.Gen.Env.WriteLine("Stop tml for :" + Name);
            m_tml.Stp();
        }

        /// <summary>
        /// The controller's emergency stop is issued, then the axis is unblocked, before the base
        /// class handles its own emergency stop.
        /// </summary>
        public override void EmergencyStop()
        {
            LogAPI("EmergencyStop()");
            m_tml.EmergencyStop();
            m_tml.Unblock();
            base.EmergencyStop();
            melvania.lib.Gen.Env.WriteLine("Emergency Stop for:" + Name);
        }

        /// <summary>
        /// Neither searches nor moves; it always reports 0.
        /// </summary>
        public override double LocateZeroMark()
        {
            LogAPI("LocateZeroMark() => 0");
            return 0;
        }

        public override void SetZeroPosition(double _pos)
        {
            LogAPI("SetZeroPosition({0})", _pos);
        }

        /// <summary>
        /// Unlike the overload above, this one zeroes the encoder's second counter.
        /// </summary>
        public override void SetZeroPosition()
        {
            ctr.ZeroCounter2();
        }


        /// <summary>
        /// Reads the encoder angle only when emulating or when the USB device is ready. Any
        /// exception, or a device that is not ready, yields 0, which cannot be told apart from a
        /// real zero position.
        /// </summary>
        public override double GetPos()
        {
            try
            {
                if (HWDebugging.EmulationMode || USBDevice.Instance.Ready)
                    return EmbPos();
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Reverses the TmlSpeed scaling, from counts/ms back to revolutions/s.
        /// </summary>
        public override double ActualSpeedRps()
        {
            var s = m_tml.ASPD;
            return s * 1000 / Math.Abs(TmlCircle);
        }

        /// <summary>
        /// Setting the same mode again is a no-op; a change reapplies the matching setup table.
        /// </summary>
        public override void SetPositioningMode(bool bPos)
        {
            if (bPos == posmode) return;
            posmode = bPos;
            SetupMode();
        }
        protected bool posmode = true;

        public bool PositioningMode
        {
            get { return posmode; }
        }

        /// <summary>
        /// The low 24 bits of the counter are sign-extended. Example: 0xFFFFFF becomes -1, which
        /// with EncCircle 4000 gives -0.09 degrees. The result is not wrapped into 0..360.
        /// </summary>
        public virtual double EmbPos()
        {
            int n = (int)ctr.CurrentPosition & 0xffffff;
            if ((n & 0x00800000) != 0)
                n |= -0x01000000; // 24-bit to 32-bit conversion
            return n * 360.0 / EncCircle;
        }

        /// <summary>
        /// The controller's own position in degrees, scaled by TmlCircle rather than EncCircle.
        /// </summary>
        public double TmlPos()
        {
            var p = m_tml.APOS;
            return p * 360.0 / TmlCircle;
        }

        public override int EncoderPos
        {
            get { return (int)ctr.CurrentPosition; }
        }

        public override void ZeroCounter()
        {
            ctr.ZeroCounter();
        }

        protected double m_ReturnSpeed = 0.5;
        public double ReturnSpeed
        {
            set
            {
                m_ReturnSpeed = value;
            }
            get { return m_ReturnSpeed; }
        }

        protected int m_racc = 10;

        public int RotationAccuracy
        {
            set
            {
                m_racc = value;  // default: 10
            }
            get { return m_racc; }
        }
        public override double GetReturnSpeed()
        {
            double d = ReturnSpeed;
            LogAPI("GetReturnSpeed() => {0}", d);
            return d;
        }

        public double m_TargetingSpeed = 0.05;
        public double TargetingSpeed
        {
            set
            {
                m_TargetingSpeed = value;
            }
            get { return m_TargetingSpeed; }
        }
        /// <summary>
        /// The controller result is logged both before and after the call and returned unchanged.
        /// </summary>
        public bool Sync()
        {
            LogAPI("Sync()");
            var rc=m_tml.Sync();
            LogAPI("Sync => {0}",rc);
            return rc;
        }

        public override double GetTargetingSpeed()
        {
            double d = TargetingSpeed;
            LogAPI("GetTargetingSpeed() => {0}", d);
            return d;
        }

        /// <summary>
        /// dec1 is the braking distance in degrees, v²/(2a) revolutions × 360. Example: speed 1 and
        /// acc 2 give dec1 = 90. A move of 300 then begins braking at 210, while a move of 120
        /// (half is 60 ≤ 90) brakes at its midpoint, 60. A move of -300 gives -210.
        /// </summary>
        public double DecStartAngle(double rpos, double speed, double acc)
        {
            var dec1 = speed / acc * speed / 2 * 360;
            return Math.Abs(rpos / 2) <= dec1
                ? rpos / 2
                : rpos >= 0 ? rpos - dec1 : rpos + dec1;
        }
    }
}
