/*
 * Controls the pan (azimuth) axis as a positioning-only motor; the unlimited-rotation calls Start,
 * ChangeSpeed and SpeedUp throw. Positions come from GetPos, and differences are wrapped into
 * -180..180 before they are compared or moved by. LocateZeroMarkF finds the output encoder's index
 * by watching NRevol change during a move of slightly more than one turn. It then stores the index
 * angle in ZeroPanIndex and sets ZeroPanIndexFound, the state that DoParkScanner,
 * AbsPositionString and SetZeroPositionEx depend on. DoMovePanTo makes targeted moves with up to
 * three corrective steps, and subclasses supply the output and input encoders.
 */
using System;
using System.Linq;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.RalvivikBridge;
using melvania.sc.ScanLib;
using IEncoder = melvania.lib.Interfaces.IEncoder;

namespace melvania.sc.Deflection
{
    public abstract class FBTmlPanBase : FBTmlMotor, IAzimuthAxis
    {
        private const int iNAT = 3;
        protected const int MAXRETRY = 4;
        /// <summary>
        /// Backing field of CompletePass; when false, TryToCompletePass does not wait.
        /// </summary>
        protected bool fCompletePass;
        protected bool m_ZeroPanIndexFound = false;

        public abstract int OutputEncCircle { get; }
        public abstract IEncoder AzimuthOutputEncoder { get; }
        public abstract IEncoder AzimuthInputEncoder { get; }

        public bool CompletePass
        {
            get { return fCompletePass; }
            set { fCompletePass = value; }
        }

        public double TimeCorr = 0.6;
        /// <summary>
        /// -500 is the not-found marker, the same value LocateZeroMarkF returns on failure and
        /// DoParkScanner tests with &lt;= -500.
        /// </summary>
        protected double zindex = -500.0; // Real Location of zero 
        /// <summary>
        /// Default tolerance in degrees used by DoMovePanTo.
        /// </summary>
        protected double dPosAcc = .1;
        public double ZeroPanIndex
        {
            get { return zindex; }
            set
            {
                zindex = value;
            }
        }

        public bool ZeroPanIndexFound
        {
            get { return m_ZeroPanIndexFound; }
            set
            {
                m_ZeroPanIndexFound = value;
            }
        }

        public bool GetZeroPanIndexFound()
        {
            bool result = ZeroPanIndexFound;
            LogAPI("GetZeroPanIndexFound() => {0}", result);
            return result;
        }

        public double GetZeroPanIndex()
        {
            double result = ZeroPanIndex;
            LogAPI("GetZeroPanIndex() => {0}", result);
            return result;
        }

        /// <summary>
        /// Divisor applied to ReturnSpeed for slow steps in DoMovementStepAzimuth.
        /// </summary>
        public double SpeedScale = 10.0;
        public double FastThreshold = 2.0;
        public double SlowStep = 2.0;

        public FBTmlPanBase(ModuleBase m, IEncoder _ctr)
            : base(m, _ctr)
        {
            InitOrder = 50;
            SetRoleName("Azimuth");
        }

        public override double ParkingPosition
        {
            get
            {
                return ParkingPos;
            }
        }

        public override bool ParkingPositionSpecified
        {
            get
            {
                return ParkingPosSpec;
            }
        }

        public bool TryToCompletePass(int timeout)
        {
            LogAPI("TryToCompletePass({0})", timeout);
            bool result = true;
            // Without CompletePass there is nothing to wait for, and true is returned.
            if (CompletePass)
            {
                result = TryToWait(timeout);
            }
            LogAPI("TryToCompletePass => {0}", result);
            return result;

        }

        public override int EncCircle
        {
            get
            {
                return ctr.EncCircle;
            }
        }

        public override string Id
        {
            get
            {
                return "FBTmlPanMotor";
            }
        }

        public double LocationShift
        {
            get
            {
                // Eight output-encoder counts in degrees: with OutputEncCircle 7200 that is 0.4
                // degrees.
                return 8.0 / OutputEncCircle * 360.0;
            }
        }

        public void StartAzimuthRelative(double relAngle, double _speed, double _acc)
        {
            LogAPI("StartAzimuthRelative({0:F3}, {1:F4} {2:F5})", relAngle, _speed, _acc);
            // Positioning mode is switched off before this relative move, while DoMovePanTo and
            // LocateZeroMarkF switch it on.
            SetPositioningMode(false);
            StartMovementRelative(relAngle, _speed, _acc);
        }

        public double AzimuthPositioningAccuracy
        {
            get { return dPosAcc; }
            set
            {
                LogAPI("AzimuthPositioningAccuracy = {0}", value);
                dPosAcc = value;
            }
        }

        public override double GetMinSpeed()
        {
            return MinSpeed;
        }
        public override bool SetNotification(AngleCallback cb)
        {
            AngleInformer.Instance().OnPanAngle = cb;
            return true;
        }

        public override bool Rotating()
        {
            // The threshold is m_racc output-encoder counts in degrees; motion of at least that
            // between two EmbPos samples 200 ms apart means rotating.
            double allowed_motion = m_racc * 360.0 / OutputEncCircle;
            double s1 = EmbPos();
            const int sf = 100;
            // A true result from TrySleep powers the axis down and reports rotating without taking
            // the second sample.
            if (TrySleep(2 * sf))
            {
                PowerDown();
                return true;
            }
            double s2 = EmbPos();
            double dif = System.Math.Abs(s1 - s2);
            bool retval = dif >= allowed_motion;
            return retval;
        }

        public override void Start(double rps)
        {
            throw new ApplicationException("Unlimited movement not supported for Pan");
        }
        public override void ChangeSpeed(double speed)
        {
            throw new ApplicationException("Unlimited movement not supported for Pan");
        }
        public override bool SpeedUp(double rps)
        {
            LogAPI("SpeedUp({0})", rps);
            throw new ApplicationException("Unlimited movement not supported for Pan");
        }

        public override void LogStateInfo()
        {
            LogStateInfo(true);

        }
        public override double LocateZeroMark()
        {
            LogAPI("LocateZeroMark()");
            double retval = LocateZeroMarkF(false);
            LogAPI("LocateZeroMark => {0}", retval);
            return retval;
        }

        public virtual void SetZeroPositionEx()
        {
            LogAPI("SetZeroPositionEx()");
            double nCur = AzimuthOutputEncoder.CurrentPosition; // Emb position
            // Output encoder count converted to degrees.
            double emb_pos = nCur * 360.0 / OutputEncCircle;

            // Shifts the stored index by the present position and wraps a negative result once:
            // index 10 at position 30 gives -20, which becomes 340.
            ZeroPanIndex -= emb_pos;
            if (ZeroPanIndex < 0.0) ZeroPanIndex += 360.0;
            SetZeroPosition();
        }

        // Starting Position is when Zero Position directly in front of the Pan Input Dress Rod
        // User angle == 0;
        public void ToStartPosition()
        {
            double ang = GetPos();
            HWEnv.WriteLine("After init: pan encoder value={0:F4}", ang);
            // Moves to user angle 0 through DoMovePanTo, without the API logging that MovePanTo
            // adds.
            DoMovePanTo(0);
            ang = GetPos();
            HWEnv.WriteLine("After rotation: pan encoder value={0:F4}", ang);
        }

        // used in move to methods. Waiting not specified.
        public override bool Wait()
        {
            string s1; // for error messages
            // Polls every 100 ms, up to Timeout times. Returns false when the movement completes
            // and true when TrySleep returns true; the axis switching off or the polls running out
            // throws ApplicationException.
            for (int i = 0; i < Timeout; i++)
            {
                if (TrySleep(100)) return true;
                if (MovementCompleted()) return false;
                if (!IsAxisOn())
                {
                    s1 = String.Format("{0} Axis Switched off during movement", Name);
                    HWEnv.WriteErrorLine(s1);
                    throw new ApplicationException(s1);
                }
            }
            s1 = String.Format("{0} movement completion time-out", Name);
            HWEnv.WriteErrorLine(s1);
            throw new ApplicationException(s1);
        }
        public bool MovePanTo(double _ang)
        {
            LogAPI("MovePanTo({0})", _ang);
            bool result = DoMovePanTo(_ang);
            LogAPI("MovePanTo => {0}", result);
            return result;
        }

        public bool DoMovePanTo(double _ang)
        {
            TmlPowerUp();
            bool retval = false;
            double _moveAccuracy = AzimuthPositioningAccuracy;
            int att = -1;
            double ang = GetPos();
            double deltaAngle = _ang - ang;
            // Wraps the difference to the nearest turn: target 350 from position 10 gives 340,
            // minus 360, so -20, and the pan turns the short way.
            deltaAngle -= (Math.Round(deltaAngle / 360.0) * 360.0);
            // Already within AzimuthPositioningAccuracy: the positioning mode is not changed and
            // nothing moves.
            if (Math.Abs(deltaAngle) < _moveAccuracy)
            {
                Env.WriteLine("Move Pan To NOOP, position within accuracy");
                return true;
            }
            SetPositioningMode(true);
            Env.WriteLine("Move Pan To from position of {0:F3} degrees to position of {1:F3} degrees  at speed {2}", ang, _ang, ReturnSpeed);
            try
            {
                const int MAXATT = 3;
                // At most MAXATT relative moves; each residual is re-measured from GetPos and
                // wrapped again, so later steps only correct the remaining error.
                while ((++att) < MAXATT)
                {
                    DoMovementAzimuth(deltaAngle);
                    deltaAngle = _ang - GetPos();
                    deltaAngle -= (Math.Round(deltaAngle / 360.0) * 360.0);
                    if (Math.Abs(deltaAngle) < _moveAccuracy)
                        {
                            retval = true;
                            break;
                        
                    }
                        Env.WriteLine("Failure to achieve the accuracy in {0} steps; error {1} degrees", att, deltaAngle);
                    if (att < MAXATT)
                    {
                        Env.WriteLine("Improving Move to from position of {0} degrees to position of {1} degrees  at speed {2}", GetPos(), _ang, ReturnSpeed);

                    }
                    else
                    {
                        Env.WriteLine("Failure to achieve the accuracy in {0} steps, remaining ");
                    }
                }
            }
            finally
            {
                if (!retval)
                {
                    Env.WriteLine("Failure to achieve the accuracy in {0} steps ", att);
                }
                // Positioning mode is turned off in finally, so a throw from CompleteMovement
                // inside DoMovementAzimuth does not leave it on.
                SetPositioningMode(false);
            }
            return retval;
        }

        public void DoMovementAzimuth(double ang)
        {
            DoMovementStepAzimuth(ang, false);
        }

        public void DoMovementStepAzimuth(double ang, bool slowly)
        {
            // ReturnSpeed is a fraction of MaxSpeed; slow steps divide it by SpeedScale, so 0.5 of
            // 40 rps becomes 2 rps with SpeedScale 10.
            double speed = ReturnSpeed;
            if (slowly) speed /= SpeedScale;
            HWEnv.WriteLine("Movement step: {0:F3} deg, speed {1}", ang, speed * MaxSpeed);
            StartMovementRelative(ang, speed * MaxSpeed, AccelerationRps);
            CompleteMovement();	// throws TimeoutException; possible AxisSwitchedOff exception
        }

        public double LocateZeroMarkFun(bool qret)
        {
            LogAPI("LocateZeroMarkFun({0})", qret);
            double retval = LocateZeroMarkF(qret);
            LogAPI("LocateZeroMarkFun => {0}", retval);
            return retval;
        }

        public double LocateZeroMarkF(bool qret)
        {
            // The starting angle is kept so that qret can return to it afterwards.
            double ang = GetPos();

            // calculate angle to zero-mark
            double _angle = -ang - ParkingPosition;

            //number of times to move that we need to check to get wrapped to -180 to 180 
            // THIS INTRODUCES ANGLES OVER 90 degrees (OR -90)
            _angle -= (Math.Round(_angle / 360.0) * 360.0);

            //Move to mark
            Env.WriteLine("Azimuth: Start Locating Index");
            TmlPowerUp();
            double locationShift = LocationShift;

            bool qFail = true;
            int n_ipulse1, n_attempt, n_pulse;
            try
            {
                AzimuthOutputEncoder.SetIDXH(false);  // just make sure we do not miss any z-mark pulses
                var s1 = AzimuthOutputEncoder.CurrentPosition;
                // Baseline revolution count; any later change means the index pulse has been
                // passed.
                n_ipulse1 = AzimuthOutputEncoder.NRevol();
                SetPositioningMode(true);
                // Up to MAXRETRY attempts to set up the axis and switch it on.
                for (n_attempt = 0; n_attempt < MAXRETRY; n_attempt++)
                {
                    Setup();
                    CheckAxisOn();
                    LogInitInfo();
                    if (IsAxisOn()) break;
                    HWEnv.WriteErrorLine("LocateZeroMark - failed to switch Axis on, attempt {0}", n_attempt + 1);
                }
                if (!IsAxisOn())
                {
                    HWEnv.WriteErrorLine("LocateZeroMark - failed to switch Axis on, attempt {0}. Giving up", MAXRETRY);
                    qFail = true;
                }
                else
                {
                    // change direction only if we are moving for close to a full rotation (358)
                    if (Math.Abs(_angle) < 2)  // we are close enough to the zero don't do anything
                    {
                        // Within 2 degrees of the mark, the pan first moves to 2 degrees past it
                        // and then searches in the negative direction. This also keeps Math.Sign
                        // below from returning 0 when _angle is exactly 0.
                        FastRelMove(_angle + 2);
                        _angle = -2;
                    }
                    n_pulse = AzimuthOutputEncoder.NRevol();

                    // If no count change has been seen yet, a 363-degree move in the sign of
                    // _angle is started. Being more than a full turn, it must cross the index, and
                    // LookForIndexOrStop ends it as soon as the count changes.
                    if (n_pulse == n_ipulse1)
                    {
                        _angle = Math.Sign(_angle) * 363;
                        StartMovementRps(_angle, ReturnSpeed * MaxSpeed, AccelerationRps);
                        if (TrySleep(250))
                        {
                            qFail = true;
                            // Returning here skips the ZeroPanIndexFound update below; the finally
                            // block still resets the encoder flag and positioning mode.
                            return -500;
                        }
                        n_pulse = LookForIndexOrStop(n_ipulse1);

                        if (TrySleep(250))
                        {
                            qFail = true;
                            return -500;
                        }

                        n_pulse = AzimuthOutputEncoder.NRevol();
                    }
                    if (n_pulse == n_ipulse1)
                    {
                        Env.WriteLine("failed to LocateZeroMark");
                    }
                    else
                    {
                        qFail = false;
                    }
                    //restore focus angle
                    if (qret)
                    {
                        // Wraps the saved angle, then moves back by the wrapped difference from
                        // the present position.
                        ang -= (Math.Round(ang / 360.0) * 360.0);
                        _angle = ang - GetPos();
                        FastRelMove(_angle - (Math.Round(_angle / 360.0) * 360.0));
                    }
                }
            }
            catch (Exception e)
            {
                // MotorCancelException is not traced but every other exception is, and in both
                // cases the axis is powered down.
                if (!(e is LogWin.MotorCancelException)) LogWin.TraceError(e);
                PowerDown();
            }
            finally
            {
                AzimuthOutputEncoder.SetIDXH(false);
                SetPositioningMode(false);
            }

            if (qFail)
            {
                ZeroPanIndexFound = false;
                return -500;
            }
            // Index position from ZeroCnt converted to degrees: 1800 counts with OutputEncCircle
            // 7200 gives 90.
            uint pzm = AzimuthOutputEncoder.ZeroCnt();
            double p = pzm * 360.0 / OutputEncCircle;
            ZeroPanIndexFound = true;
            ZeroPanIndex = p;
            return p;
        }

        // returns number of rev
        private int LookForIndexOrStop(int n_old)
        {
            int n_attempt;
            bool qrun;
            int n_pulse;
            // Polls up to Timeout times; each pass takes about 300 ms because Rotating also sleeps
            // 200 ms.
            for (n_attempt = 0; n_attempt < Timeout; n_attempt++)
            {
                // A true TrySleep returns the old count, which the caller sees as no index found.
                if (TrySleep(100)) return n_old;
                qrun = Rotating();
                n_pulse = AzimuthOutputEncoder.NRevol();
                // Motion stopped before any index: the present count is returned, and it equals
                // n_old if no index was seen.
                if (!qrun) { return n_pulse; }
                if (n_pulse != n_old)
                {
                    // got the ZeroMark signal. Go to stop
                    ForceMovementCompletion();
                    return n_pulse;
                }
            }
            string errstr = String.Format("{0} movement completion time-out", Name);
            Env.WriteLine(errstr);
            throw new ApplicationException(errstr);
        }

        protected void FastRelMove(double rpos)
        {
            StartMovementRps(rpos, ReturnSpeed * MaxSpeed, AccelerationRps);
            // A true TrySleep returns without waiting for the movement to complete.
            if (TrySleep(250)) return;
            CompleteMovement();
        }
        // Total expected move time, rps/sec
        // lseg = angle, movement segment, degrees
        // speed = rps. acceleration assumed equal speed, rps/sec
        public double GetTimeEstimate(double lseg, double speed)
        {
            LogAPI("GetTimeEstimate({0}, {1})", lseg, speed);
            double accel = AccelerationRps;
            double corr = TimeCorr;

            Env.WriteLine("Pan: speed={0:g6} rps ({1:g6} degrees/s), acceleration={2:g6} rps/s2 ({3:g6} degrees/s2)", speed, speed * 360.0, accel, accel * 360);
            // Total expected move timer
            // could be done by using TMP and T1 register
            // Expected Move Time (at step) in mSec
            // Parameters : move length, Speed, acceleration, Timecor
            // delta = angle, movement segment, degrees
            // speed = rps

            double et;

            // tconst is the time needed to reach speed, and et first holds the cruise time for
            // lseg. If cruise lasts at least tconst, the trapezoid profile adds tconst for the
            // ramps: 180 degrees at 1 rps and 2 rps/s gives 0.5 + 0.5 = 1.0 s, plus TimeCorr 0.6,
            // so 1.6 s.
            double tconst = speed / accel;
            et = lseg / (speed * 360.0);
            if (et >= tconst)
            {
                et = et + tconst;
            }
            else
            {
                // Triangular profile used when full speed is never reached: 36 degrees at 2 rps/s
                // gives 2 * sqrt(0.05), about 0.447 s, before TimeCorr is added.
                et = 2 * Math.Sqrt(lseg / 360.0 / accel);
            }
            //  Expected Command execution time
            // Approximately  30-50 ms for movement command
            //   If a command with move length = 0 executed a partial move of 30 cnt (0.75 STEP)
            et = et + corr;
            Env.WriteLine("Pan: angle={0:f3} deg, est.time={1:f2} sec", lseg, et);
            LogAPI("GetTimeEstimate => {0}", et);
            return et;
        }


        public bool ParkScanner()
        {
            LogAPI("ParkScanner()");
            bool result = DoParkScanner();
            LogAPI("ParkScanner => {0}", result);
            return result;
        }


        public bool DoParkScanner()
        {
            double res = 0;
            // An unknown zero mark is located first; a result of -500 means failure, and parking
            // is refused.
            if (!ZeroPanIndexFound)
            {
                res = LocateZeroMarkF(false);
                if (res <= -500)
                {
                    Env.WriteLine("Failed to locate zero mark - can not park");
                    HWEnv.WriteErrorLine("Failed to locate zero mark - can not park");
                    return false;
                }
            }
            // The target in GetPos terms is the index angle plus the parking offset, wrapped to
            // -180..180 before DoMovePanTo.
            double _angle = ZeroPanIndex + ParkingPosition;
            if (Rotating()) StopWait();
            double dp = GetPos();
            Env.WriteLine("Parking requested. Emb {0:F3}, User: {1:F3}", dp, dp - 360 * Math.Floor(dp / 360));
            _angle -= (Math.Round(_angle / 360.0) * 360.0);
            // True is returned after DoMovePanTo whatever that call reports.
            DoMovePanTo(_angle);
            return true;
        }


        public double GetTargetingTimeEstimate(double lseg)
        {
            return GetTimeEstimate(lseg, TargetingSpeed);
        }

        //
        // Test Support
        //
        public virtual void EmulateHallMalfunction()
        {
        }

        public virtual void LogEncoderInformation(string _where)
        {
        }

        public string AbsPositionString
        {
            get
            {
                string retval = "--.-";
                if (ZeroPanIndexFound)
                {
                    // Angle relative to the zero mark, wrapped into 0..360 with Floor: position 5
                    // with index 20 gives -15, shown as 345.0.
                    double pan2 = GetPos() - ZeroPanIndex;
                    pan2 -= Math.Floor(pan2 / 360.0) * 360.0;
                    retval = String.Format("{0:F1}", pan2);
                }
                LogAPI("AbsPositionString: {0}", retval);
                return retval;
            }
        }

        public int InputEncCircle
        {
            get { return ctr.EncCircle; }
        }

        public override void MoveToPosRpsCheckRotation(double rpos, double speed, double acceleration, bool _wait)
        {
            LogEncoderInformation("MovetoPosRPS1");
            // Logs encoder state through the subclass hook, then issues TmlMoveTo with the given
            // position, speed and acceleration.
            TmlMoveTo(rpos, speed, acceleration);
        }
    }
}
