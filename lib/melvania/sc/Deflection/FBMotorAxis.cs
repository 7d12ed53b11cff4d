using System;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.RalvivikBridge;
using System.Threading;

namespace melvania.sc.Deflection
{

    /// <summary>
    /// This is a base class for all representations of mechnical rotatable actuators. It represents both the service layer for optical scanner and the mechnical axis itself. Services are kept minimal.
    /// </summary>
    public abstract class FBMotorAxis : ScanLib.ModuleFunctionalBlock, IMotorAxis
    {
        /// <summary>Do remote API calls push Hardware Log on screen</summary>
        public bool EnableAPILog = true;
        /// <summary>Detaled log of all events including speed or position changes</summary>
        protected bool fDetailedLog;
        /// <summary>
        /// The safe speed of the mirror in RPS. Using this speed no damage is possible even when a mirror is broken.
        /// </summary>
        public double SafeMirrorSpeed = 6.5;
        /// <summary>
        /// The direction of rotation. +1 means normal, -1 - to a reverse direction. 
        /// For Drum mode axes this forces PlayIn direction -1, since cables slip is the danger.
        /// </summary>
        public int Direction = 1;
        protected FBMotorAxis(ModuleBase m) : base(m) {
            // Copied once when the axis is constructed; later changes to ScannerEnv do not reach
            // this axis.
            FindIndexOnInit = ScannerEnv.FindIndexOnInit;
        }
        /// <summary>
        /// Returns axis of rotation in general coordinates
        /// </summary>
        /// <returns></returns>
        public abstract double GetPos();
        public double GetPosition()
        {
            // The position is read even when API logging is disabled; LogAPI only decides whether
            // it is printed.
            double p = GetPos();
            LogAPI("GetPosition() => {0}", p);
            return p;
        }
        public virtual bool DetailedLog
        {
            get { return fDetailedLog; }
            set
            {
                fDetailedLog = value;
            }
        }
        public void LogAPI(string desc, params object[] args)
        {
            if (!EnableAPILog)
            {
                return;
            }
            // string.Format runs only when arguments are given, so a description with literal
            // braces and no arguments prints unchanged.
            HWEnv.WriteLine("Motor API [{0}]: {1}", Name, args.Length == 0 ? desc : string.Format(desc, args));
        }
        public virtual void SetPositioningMode(bool bPos)
        {
        }
        public override void InitializeHardware()
        {
            
        }
        public override bool CheckHardwarePresence()
        {
            // The base class has no hardware to probe, so it always reports presence.
            FBHardwarePresent = true;
            return FBHardwarePresent;
        }
        public override string name()
        {
            return Id;
        }

        #region IMotorAxis Members
        public string Name
        {
            get { return Id; }
        }
        public abstract IEncoder Encoder
        {
            get;
        }
        public abstract int EncCircle
        {
            get;
        }
        /// <summary>
        /// The default speed when movement is required without speed specified
        /// </summary>
        public double defSpeed;
        public abstract int EncoderPos
        {
            get;
        }
        /// <summary>
        /// Returns return speed for a given mode (rps)
        /// </summary>
        /// <returns></returns>
        public abstract double GetReturnSpeed();
        public abstract double GetTargetingSpeed();
        public abstract void ZeroCounter();
        public abstract bool Rotating();
        public abstract bool SpeedUp(double rps);
        public abstract bool SpeedUp(double rps, double acc);
        /// <summary>
        /// The maximum allowed speed in RPS
        /// </summary>
        protected double m_MaxSpeed;
        public virtual double MaxSpeed
        {
            get
            {
                return m_MaxSpeed;
            }
            set
            {
                m_MaxSpeed = value;
            }
        }
        /// <summary>
        /// The minimum speed in RPS
        /// </summary>
        public double m_MinSpeed;
        public virtual double MinSpeed
        {
            get
            {
                return m_MinSpeed;
            }
            set
            {
                m_MinSpeed = value;
            }
        }
        public abstract double GetMinSpeed();
        public abstract double ActualSpeedRps();
        /// <summary>
        /// Relative movement (all actions in application-specific coordinates)
        /// </summary>
        /// <param name="_pos">final position</param>
        /// <param name="_rps">initial speed (should be low for targeting)</param>
        /// <param name="_acc">acceleration</param>
        /// <returns>the encoder position after the movement (FPGA command is launched before)</returns>
        public abstract double StartMovementRelative(double _pos, double _rps, double _acc);
        /// <summary>
        /// The largest acceleration required for this motor
        /// </summary>
        private double Accel;
        /// <summary>
        /// A rotational acceleration, specified in ratio to the maximum speed and very time consuming (RPS/Second)
        /// </summary>
        public virtual double Acceleration
        {
            get { return Accel; }
            set {
                Accel = value;
            }
        }
        /// <summary>
        /// The default acceleration when needed
        /// </summary>
        protected double DefAccel;
        public double DefaultAcceleration
        {
            get { return DefAccel; }
        }
        /// <summary>
        /// Set default acceleration for the axis, replacing Acceleration as well.
        /// </summary>
        public void SetDefaultAcceleration(double acc)
        {
            DefAccel = acc;
            // Goes through the virtual Acceleration setter, so derived axes see the new default as
            // the current acceleration.
            Acceleration = acc;
        }
        /// <summary>
        /// is acceleration in rps/second
        /// </summary>
        public double AccelerationRps
        {
            get
            {
                // Acceleration is stored as a fraction of MaxSpeed. For example, 0.5 with MaxSpeed
                // 20 gives 10 rps/s.
                return Acceleration * MaxSpeed;
            }
            set
            {
                // Writes the field directly, so an override of the Acceleration setter is not
                // called. If MaxSpeed is zero, the division stores infinity or NaN.
                Accel = value / MaxSpeed;
            }
         }
        public abstract void MoveBy(double rpos, double rps, double _acc);
        public abstract void ForceMovementCompletion();
        public virtual MotorState GetState()
        {
            // Blocked is false in the base, so this reports Free unless a derived axis overrides
            // Blocked.
            var st = Blocked ? MotorState.Blocked : MotorState.On;
            LogAPI("GetState() => {0}", st);
            return st;
        }
        public abstract bool InMovement();
        public virtual bool EmulationMode
        {
            // The global emulation switch always wins. Setting false clears only the forced flag
            // and cannot turn off global emulation.
            get { return ForcedEmulation || HWDebugging.EmulationMode; }
            set
            {
                ForcedEmulation = value;
            }
        }
        public abstract void PowerDown();
        /// <summary>
        /// Continuous start in initial position in predefined direction at a given _one global_ speed
        /// </summary>
        /// <param name="rps">rotations per second</param>
        public abstract void Start(double rps);
        public abstract void Stop();
        public abstract void Reset();
        /// <summary>
        /// Emulation of naive Zero Position Detector
        /// </summary>
        /// <returns></returns>
        public abstract double LocateZeroMark();
        public abstract void SetZeroPosition(double _pos);
        public abstract void SetZeroPosition();
        public abstract double ParkingPosition
        {
            get;
        }
        /// <summary>
        /// In RPS, up to which speed is considered as stopped - depends on controller time-constant
        /// </summary>
        public abstract double stopSpeedLimit
        {
            get;
        }

        #endregion

        #region additional API

        public virtual AngularData AngularMode
        {
            get { return AngularData.Encoder; }
            // The base supports only encoder angles; any assignment throws.
            set { throw new Exception("Angular Mode Change not supported in " + Name); }
        }

        /// <summary>
        /// Do nothig, since index pulse is found on board now, we close API interface for this request.
        /// </summary>
        public virtual bool FindAxisIndex(bool force)
        {
            // Always succeeds without touching hardware, whatever the value of force.
            return true;
        }

        /// <summary>
        /// Cancel current movement by throwing an exception
        /// </summary>
        public void MotorCancel()
        {
            // This is the unlogged form that EmergencyStop uses; Cancel adds an API log line.
            eCancel.Set();
        }
        /// <summary>
        /// Resets cancel flag
        /// </summary>
        public void MotorResetCancel()
        {
            // Discards a cancel that no wait has consumed yet.
            eCancel.Reset();
        }
        public void Cancel()
        {
            LogAPI("Cancel()");
            MotorCancel();
        }
        public void ResetCancel()
        {
            LogAPI("ResetCancel()");
            MotorResetCancel();
        }
        public void Sleep(int ms)
        {
            // eCancel is an AutoResetEvent, so a successful wait consumes the signal. One Cancel
            // aborts only one waiting call, and the flag is already clear once the exception is
            // thrown.
            bool wait = eCancel.WaitOne(ms, false);
            if (wait)
            {
                Env.WriteLine("{0}: operation canceled", Name);
                throw new LogWin.MotorCancelException(Name);
            }
        }
        /// <summary>
        /// Returns true when cancel was signalled and false if the timeout expired
        /// </summary>
        /// <param name="ms">wait in milliseconds</param>
        /// <returns></returns>
        public bool TrySleep(int ms)
        {
            // This also consumes a pending cancel signal. A caller that gets true must act on it,
            // because later waits will not see it again.
            return eCancel.WaitOne(ms, false);
        }

        // wait for completiton - has time-out and handles abort requests
        public virtual bool Wait()
        {
            int ms = 0;
            // Timeout counts polls, not milliseconds: each pass waits up to 100 ms, so the default
            // 6000 allows about 600 s. Returns true if cancel was signalled, false once the
            // movement completes, and throws on expiry.
            while (ms++ < Timeout)
            {
                if (TrySleep(100)) return true;
                if (MovementCompleted()) return false;
            }
            string desc = string.Format("{0} movement completion time-out", Name);
            HWEnv.WriteErrorLine(desc);
            throw new ApplicationException(desc);
        }

        /// <summary>
        /// Wait for certain time AND return false when signal received (check this for early abort)
        /// </summary>
        /// <param name="n">number of retries</param>
        /// <returns>true - movement completed</returns>
        public bool TryToWait(int n)
        {
            HWEnv.WriteLine("Waiting for movement completion. Acceleration: {0} RPS/S", AccelerationRps);
            bool inMovement = false;
            // With n of zero the loop never runs, so the method logs a timeout and returns false
            // without checking movement. True means only that InMovement reported false; false
            // covers both cancel and running out of retries.
            for (int retry = 0; retry < n; retry++)
            {
                inMovement = InMovement();
                Env.WriteLine("Check movement completion: [{0}] at {1:F3}, speed {2:F3} rps",
                    inMovement ? "+" : "-", GetPos(), ActualSpeedRps());
                if (!inMovement) return true;
                if (TrySleep(100)) return false;
            }
            HWEnv.WriteErrorLine("*** Movement completion timeout!");
            return false;
        }
        public bool IsRotating()
        {
            bool r = Rotating();
            LogAPI("IsRotating() => {0}", r);
            return r;
        }
        public virtual bool MovementCompleted()
        {
            // Based on Rotating, not InMovement. An axis whose two checks differ should override
            // this method.
            return !Rotating();
        }
        public double GetMinimumSpeed()
        {
            double s = GetMinSpeed();
            LogAPI("GetMinimumSpeed() => {0}", s);
            return s;
        }
        public double GetMaximumSpeed()
        {
            double m = MaxSpeed;
            LogAPI("GetMaximumSpeed() => {0}", m);
            return m;
        }
        public double LimitedSpeedRps(double rps)
        {
            // The maximum is checked first. For MaxSpeed 10 and minimum 0.1, a request of 12 gives
            // 10, 0.05 gives 0.1 and 5 stays 5. If the minimum exceeds MaxSpeed, results depend on
            // which side the request falls.
            if (rps > MaxSpeed) return MaxSpeed;
            // Uses the virtual GetMinSpeed, not the MinSpeed property.
            var m = GetMinSpeed();
            if (rps < m)
                return m;
            return rps;
        }
        public virtual void ChangeSpeed(double speed)
        {
            // The base axis cannot change speed while running; derived axes must override this to
            // support it.
            throw new ApplicationException("Change Speed Method not Supported");
        }
        public double GetActualSpeedRps()
        {
            double s = ActualSpeedRps();
            LogAPI("GetActualSpeedRps() => {0}", s);
            return s;
        }
        protected void NotForAzimuth()
        {
            throw new ApplicationException("Unlimited movement not supported for Azimuth");
        }
        protected void NotSupported(string op)
        {
            string desc = string.Format("{0} operation not supported for {1}", op, Name);
            HWEnv.WriteLine("MotorAxis: {0}", desc);
            throw new ApplicationException(desc);
        }
        /// <summary>
        /// Normally - true; VirtualAxis have to wait for accompanied axis to stop in some cases
        /// </summary>
        /// <returns></returns>
        public virtual bool WaitAxisReady()
        {
            return true;
        }

        #endregion
        #region IMotorAxis Это часть compatiible API

        public void MoveRelative(double rpos, double rps, double _acc)
        {
            LogAPI("MoveRelative({0:F2}, {1:F5} {2:F5})", rpos, rps, _acc);
            MoveBy(rpos, rps, _acc);
        }

        public bool MovementInProgress()
        {
            bool b = InMovement();
            LogAPI("MovementInProgress() => {0}", b);
            return b;
        }

        #endregion
        public virtual bool Blocked
        {
            get { return false; }
        }
        public virtual void PowerUp()
        {
            PowerUpInit();
        }
        public void PowerUpInit()
        {
            // Clears any cancel left over from before power-up, so it cannot abort the first wait
            // after start.
            MotorResetCancel();
        }
        /// <summary>
        /// Optional method which waits until the motor stops.
        /// </summary>
        public void StopWait()
        {
            // The speed is taken as absolute because reverse rotation reports negative values.
            // This loop has no timeout and uses Thread.Sleep, so Cancel does not interrupt it.
            while (Math.Abs(ActualSpeedRps()) > stopSpeedLimit)
                System.Threading.Thread.Sleep(100);
        }
        /// <summary>
        /// Emergency stop that cancels motor activity.
        /// </summary>
        public virtual void EmergencyStop()
        {
            // The base version only signals cancel; it does not call Stop. Hardware reacts only
            // through a wait or sleep that observes the signal.
            MotorCancel();
        }
        public double GetParkingPosition()
        {
            double p = ParkingPosition;
            LogAPI("GetParkingPosition() => {0}", p);
            return p;
        }
        public virtual bool ParkingPositionSpecified
        {
            // The base reports no parking position; derived axes override this to make
            // ParkingPosition meaningful.
            get { return false; }
        }

        #region I may be wrong but...
        public AutoResetEvent eCancel = new AutoResetEvent(false);
        public int Timeout = 6000;
        /// <summary>
        /// In degrees, will be reset on every start
        /// </summary>
        public double ParkingPos = 0;
        public bool ParkingPosSpec = false;
        public double MeasureStepEnc;
        public int circle = 0;
        protected int curEncPosition;
        protected bool ForcedEmulation;

        /// <summary>
        /// Specify if the FindIndex will be executed automatically on InitializeHardware. Taken from ScannerEnv
        /// </summary>
        public bool FindIndexOnInit { get; set; }
        #endregion
        public bool GetParkingPositionSpecified()
        {
            bool s = ParkingPositionSpecified;
            LogAPI("GetParkingPositionSpecified() => {0}", s);
            return s;
        }

        public virtual int GetStallCount()
        {
            return -1;
        }
    }


}
