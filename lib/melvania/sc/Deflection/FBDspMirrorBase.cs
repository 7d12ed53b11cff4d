/*
 * Drives a DSP-controlled mirror axis on top of FBDspMotor. Hardware initialization builds the
 * encoder and motor axis from the controller, runs Setup and then InitAxis, which may search for
 * the index. MirrorDown stops any movement, checks the position against ParkingPos and makes at
 * most one correcting move. The MinSpeed property and GetMinSpeed keep the minimum speed at or
 * above SafeMirrorSpeed, and MoveBy lowers both to 0.01 only for the duration of one move.
 * FindIndex either hands off to FindROTIND or, when Hall sensors are present, spins the mirror
 * until the revolution count changes.
 */
using System;
using System.Text;
using System.Threading;

using melvania.lib.Gen;
using melvania.lib.Interfaces;

using melvania.sc.HWCore;
using melvania.sc.RalvivikBridge;
using HWEnv = melvania.lib.HWEnv;

namespace melvania.sc.Deflection {
  public abstract class FBDspMirrorBase : FBDspMotor, IMirrorAxis, IMotorAxis { 

    public const double PermittedRelativeSpeedError = 0.03;

    /// <summary>
    /// Gates MirrorDown: when false, MirrorDown returns false without touching the axis.
    /// </summary>
    public bool bMirrorDown = true;

    public FBDspMirrorBase(ModuleBase m, IEncoder _ctr) : base(m, _ctr) {
      InitOrder = 60;
      RoleName = "Mirror";
      SpeedFmt = "g2";
    }
    public override void AppendAxisInfo(StringBuilder s) {
      s.AppendFormat("Speed: {0} Pos: {1}", ActualSpeedRps(), EmbPos());
    }
    public override void DoInitializeHardware() {
      if (Contr == null) {
        string msg = "Null controller in Azimuth HardwareInitialize";
        HWEnv.HWEnv.WriteErrorLine(msg);
        throw new Exception(msg);
      }
      ctr = InitEncoder(ctr, Contr.MirrorSim);
      mot = DspAxis.MakeMirror(Contr);
      if (mot == null) {
        string msg = "Null motorAxis in Azimuth HardwareInitialize";
        HWEnv.HWEnv.WriteErrorLine(msg);
        throw new Exception(msg);
      }
      // Setup and InitAxis run only after both ctr and mot are assigned, because each null check
      // above throws first.
      Setup ();
      InitAxis();
    }

    // Performs final steps of initialization
    public override void InitAxis() {
      // found is true when no index search is requested or when FindAxisIndex(true) succeeds; a
      // failed search throws unless IgnoreInitError is set.
      bool found = false;
      if (FindIndexOnInit) {
        if (FindAxisIndex(true)) {
          found = true;
        }
      }else{
        found = true;
      }
      if (!found && !IgnoreInitError) {
        throw new ApplicationException("Motor initalization failed for " + Name);
      }
    }
    public override void LogPosAxis() {
      HWEnv.HWEnv.WriteLine("DSP Mirror position: {0:F3}, status: {1}",
                            EmbPos(), StatusString(LastStatus));
    }

    public override int GetIndexCount() {
      // The index count is the encoder's revolution count.
      return ctr.NRevol();
    }
    public bool MirrorDownEnabled {
      get {
        // Reads bMirrorDown and logs the value on every access.
        bool res = bMirrorDown;
        LogAPI("MirrorDownEnabled: {0}", res);
        return res;
      }
    }

    /// <summary>
    /// Maximum allowed distance from ParkingPos, in degrees, for MirrorDown to report success; for
    /// example, an error of 12 exceeds 10 and triggers the correction move.
    /// </summary>
    public double MirrorDownTolerance = 10; // deg
    // Move mirror to parking position
    public bool MirrorDown() {

      LogAPI("MirrorDown()");
      if (!bMirrorDown) {
        LogAPI("MirrorDown => false");
        return false;
      }
      bool ok = false;
      double park_pos = ParkingPos;
      double speed = 0;
      try {
        // Move mirror to parking position
        if (InMovement()) {
          ForceMovementCompletion();
        }
        // Waits for StatusStop with a limit of 20 in TryWaitFor's units; a timeout or a reported
        // error returns false before any position check.
        if (!TryWaitFor(StatusStop, 20, () => {return LastStatusInfo();})) {
          LogAPI("MirrorDown => false");
          return false;
        }
        if (ProcessError(LastStatus, "waiting for stop")) {
          LogAPI("MirrorDown => false");
          return false;
        }
        // Check parking position accuracy
        double pos2 = EmbPos();
        // Error between the parking and actual positions; its absolute value is compared with
        // MirrorDownTolerance, and the same value is passed to MoveBy as the correction distance.
        double pos_err = MotorCalc.ShortAnglePath(park_pos, pos2);
        ok = Math.Abs(pos_err) <= MirrorDownTolerance;
        speed = TargetingSpeedRps;
        if (!ok) {
          // one attempt to correct position
          HWEnv.HWEnv.WriteLine("DSP Mirror down info: Z (parking) pos = {0:f4}, Cur pos {1:f4}, Moving by {2:f4}",
                                park_pos, pos2, pos_err);

          // Allows only one start attempt for the correction move; the finally block restores the
          // previous count even if MoveBy throws.
          int oldStartAttempts = StartMovementAttempts;
          try {
            StartMovementAttempts = 1;
            MoveBy(pos_err, speed, AccelerationRps);
          } finally {
            StartMovementAttempts = oldStartAttempts;
          }
          // repeat error calculation
          pos2 = EmbPos();
          pos_err = MotorCalc.ShortAnglePath(park_pos, pos2);
          ok = Math.Abs(pos_err) <= MirrorDownTolerance;
        }
        HWEnv.HWEnv.WriteLine("DSP Mirror down info: Z (parking) pos = {0:f4}, Res pos {1:f4}, Pos error {2:f4} deg",
                              park_pos, pos2, pos_err);
      } catch(Exception e) {
        HWEnv.HWEnv.WriteLine("Exception inside MirrorDown with Speed: {0}", SpeedStr(speed));
        HWEnv.HWEnv.WriteLine("Exception {0}",  e);
      }
      LogAPI("MirrorDown => {0}", ok);
      return ok;
    }
    public override void MoveBy(double rpos, double rps, double _acc) {
      // SafeMirrorSpeed is lowered before MinSpeed because the MinSpeed setter clamps to
      // SafeMirrorSpeed. In the finally block MinSpeed is restored first, while SafeMirrorSpeed is
      // still 0.01, so the old value is not raised by the clamp.
      double oldSpeed = SafeMirrorSpeed;
      double oldMinSpeed = MinSpeed;
      try {
        SafeMirrorSpeed = 0.01;
        MinSpeed = 0.01;
        base.MoveBy(rpos, rps, _acc);
      } finally {
        MinSpeed = oldMinSpeed;
        SafeMirrorSpeed = oldSpeed;
      }
    }

    public override string Id
    {
      get
      {
        return "FBMirrorMotor";
      }
    }

    public override double GetMinSpeed() {
      // Returns the larger of the two values; for example, m_MinSpeed 0.005 and SafeMirrorSpeed
      // 0.01 gives 0.01.
      return m_MinSpeed > SafeMirrorSpeed ? m_MinSpeed : SafeMirrorSpeed;
    }
    public override double MinSpeed
    {
      get { return m_MinSpeed; }
      // Values below SafeMirrorSpeed are raised to it, so with SafeMirrorSpeed 0.02, assigning
      // 0.01 stores 0.02.
      set { m_MinSpeed = value > SafeMirrorSpeed ? value : SafeMirrorSpeed; }
    }

    public override double stopSpeedLimit {get{return 0.1;}}
    public override void LogStateInfo() {
      LogStateInfo(false);
    }
    public override void Start(double speed) {
      // The index search runs before every start, and its result does not prevent the start.
      FindAxisIndex(true);
      DspStart(LimitedSpeedRps(speed), AccelerationRps);
      LogStateInfo();
    }
    public override void ChangeSpeed(double speed) {
      // speed is a fraction of MaxSpeed: 0.5 with a MaxSpeed of 20 requests 10.
      ChangeSpeedRps(speed*MaxSpeed, AccelerationRps);
    }

    public override bool FindIndex() {
      try {
        // usually the mirror index search is called from the mirror specific code,
        // so flag is set there, but for case it is called from elsewhere - here as well.
        m_InAxisIndexSearch = true;
        bool stat = false;
        HWEnv.HWEnv.WriteLine("Entering FindIndex for {0}", Id);

        ClearAngDiag();

        if (!HallSensorPresent) {
          LogPosIdx("FindIndex start, not using Hall sensors");
          // Without Hall sensors the search is done by FindROTIND; m_IndexFound is set only on
          // success, and a failure dumps the registers.
          stat = FindROTIND();
          if (stat) {
            m_IndexFound = true;
          }
          if (stat) {
            LogPosIdx("FindIndex done");
          }else{ // any other error
            LogPosIdx("FindIndex failed");
            DumpRegisters("after Mirror FindIndex failed", true);
            return false;
          }
          return stat;
        }

        LogPosIdx("FindIndex start using Hall sensors");

        int rev1 = Encoder.NRevol();
        // Spins at 20 percent above MinSpeed and polls the revolution count every 300 ms; if the
        // count has not changed after the sixth sleep (about 1.8 s), the search fails.
        SpeedUp (MinSpeed * 1.2);
        int cycles = 0;
        while (Encoder.NRevol() == rev1) {
          ++cycles;
          Thread.Sleep(300);
          if (cycles > 5) {
            LogPosIdx("Mirror FindIndex failed");

            DumpRegisters("after Mirror FindIndex failed", true);

            HWEnv.HWEnv.WriteLine("**** Mirror index search failed");
            HWEnv.HWEnv.WriteErrorLine("**** Mirror index search failed");

            return false;
          }
        }

        HWEnv.HWEnv.WriteLine("Success FindIndex for {0}", Id);
        LogPosIdx("FindIndex success");
        m_IndexFound = true;
        // Once the revolution count has changed, the index is enabled and Hall sensing is
        // disabled.
        EnableIndex();
        DisableHall();
        return true;
      } finally {
        // Cleared in finally so that every return path, including exceptions, ends the search
        // flag.
        m_InAxisIndexSearch = false;
      }
    }
  }
}
