/*
 * Simulates a Tml motor controller without hardware. The command and register members of
 * ITmlController are mapped onto a MotorModel, and each command and most register accesses are
 * written to the log under RoleName. Commanded speed, acceleration and position (CSPD, CACC, CPOS)
 * are only stored until Upd hands them to the model in the mode chosen by ModeSp1, ModePp1 or
 * ModeTt. Reads of APOS, ASPD and MSR first advance the model with Now, then convert its state
 * back to controller units using Circle. The current, voltage and error registers read zero.
 */
using System;

namespace melvania.sc.Deflection {

  public class TmlControllerSim : ITmlController {

    public enum TmlMode {
      Speed,
      Postion,
      Torque
      };

    /// <summary>
    /// Selects how Upd drives the model; Stp ignores it.
    /// </summary>
    public TmlMode mode;

    public bool EmulationMode { get; set; }
    protected bool fDetailedLog = false;
    public bool DetailedLog {
      get {
        return fDetailedLog;
      }
      // The value is forwarded to Ts only if Ts is non-null at the time of assignment.
      set {
        fDetailedLog = value;
        if (Ts != null) {
          Ts.DetailedLog = fDetailedLog;
        }
      }
    }
    protected bool blocked = false;
    public string RoleName { get; set; }
    /// <summary>
    /// Set by EmergencyStop and cleared only by Unblock.
    /// </summary>
    public bool Blocked {
      get {
        return blocked;
      }
    }
    public void Unblock() {
      blocked = false;
    }
    // model and ITmlController methods reflect exact compatibility with Tml controller
    public MotorModel model = new MotorModel();
    public string Id {
      get {
        // Falls back to "Unknown" while no transport is attached.
        if(Ts != null) {
          return Ts.Id;
        }
        return "Unknown";
      }
    }
    public ITmlTransport Ts {get; set; }
    public void Setup(TmlSetup []p) {
      if(p == null) {
        return;
      }
      // The axis is switched off while parameters are applied and switched back on only if it was
      // on before. Parameters are only logged by enum name and do not change the model.
      bool was_on = IsAxisOn();
      if(was_on) {
        AxisOff();
      }
      foreach (TmlSetup sp in p) {
        NoteParamSet(((TmlParam)sp.par).ToString(), sp.val);
      }
      if(was_on) {
        AxisOn();
      }
    }

    protected bool IsAxisOn() {
      // Bit 8192 of MSR is the axis-on flag.
      return (MSR & 8192) != 0;
    }
    public void Open() {
      NoteCmd("Open");
    }
    public void EmergencyStop() {
      NoteCmd("EmergencyStop");
      blocked = true;
    }
    public bool Sync() {
      NoteCmd("Sync");
      return true;
    }

    public int TmlPort {get; set;}
    public int TmlAxis {get; set;}
    /// <summary>
    /// Internal units per 360 degrees of model angle; Upd and Stp divide by its absolute value, so
    /// it must be nonzero.
    /// </summary>
    public double Circle = 1;
    public double VelocityFactor { get; set; }
    public double FreeDeceleration = 1.0;
    /**
     *  APOS - Actual position in internal units
     */
    protected int apos = 0;
    public int APOS {
      get {
        model.Now();
        // Converts the model angle to internal units: 90 degrees with Circle 4000 gives 90 / 360 *
        // 4000 = 1000.
        apos = (int)System.Math.Round(model.Angle / 360 * Circle);
        NoteVarGet("APOS", apos);
        return apos;
      }
    }
    protected double aspd = 0;
    public double ASPD {
      get {
        model.Now();
        // The inverse of the Upd speed conversion: Vel 500 with Circle 4000 gives 500 / 1000 *
        // 4000 = 2000, rounded to a whole number.
        aspd = (int)System.Math.Round(model.Vel / 1000 * System.Math.Abs(Circle));
        NoteVarGet("ASPD", aspd);
        return aspd;
      }
    }
    public int IA {
      get{ return 0;}
    }
    public int IB {
      get{ return 0;}
    }
    public int IC {
      get{ return 0;}
    }
    public int IQ {
      get{ return 0;}
    }
    public int UAREF {
      get{ return 0;}
    }
    public int UBREF {
      get{ return 0;}
    }
    public int UCREF {
      get{ return 0;}
    }
    public int UQREF {
      get{ return 0;}
    }
    public int SPDERR {
      get{ return 0;}
    }
    public int POSERR {
      get{ return 0;}
    }
    public int IMAXPROT {
      get{ return 0;}
    }
    public int THETA {
      get{ return 0;}
    }
    public int ELPOS {
      get{ return 0;}
    }
    public int CAPPOS {
      get{ return 0;}
    }

    public int MER {
      get{ return 0;}
    }
    public int SRL {
      get{ return 0;}
    }
    public int MCR {
      get{ return 0;}
    }
    protected int msr = 512;
    public int MSR {
      get {
        model.Now();
        bool motion_completed_bit = false;
        // Motion is reported complete when the model is stopped or when it runs in speed mode; any
        // other state leaves the bit clear.
        switch(model.State) {
        case ModelState.Stop:
          motion_completed_bit = true;
          break;
        case ModelState.Run:
          if(mode == TmlMode.Speed) {
            motion_completed_bit = true;
          }
          break;
        }
        // msr is rebuilt on every read from the axis flag (8192) and the motion-complete flag
        // (512); with both set it is 8704, logged as 0x2200.
        msr = 0;
        if (axison)
          msr = 8192;
        if (motion_completed_bit)
          msr |= 512;
        NoteVarGetFlags("MSR", msr);
        return msr;
      }
    }
    protected int srh = 0;
    public int SRH {
      get {
        NoteVarGetFlags("SRH", srh);
        return srh;
      }
    }

    protected double cspd = 0;
    public double CSPD {
      get {
        NoteVarGet("CSPD", cspd);
        return cspd;
      }
      set {
        cspd = value;
        NoteVarSet("CSPD", cspd);
      }
    }
    protected double cacc = 0.05;
    public double CACC {
      get {
        NoteVarGet("CACC", cacc);
        return cacc;
      }
      set {
        cacc = value;
        NoteVarSet("CACC", cacc);
      }
    }
    protected int cpos = 0;
    public int CPOS {
      get {
        NoteVarGet("CPOS", cpos);
        return cpos;
      }
      set {
        cpos= value;
        NoteVarSet("CPOS", cpos);
      }
    }
    protected int pcr = 0;
    public int PCR {		// Position limit configuration register
      get;
      set;
    }
    public int REFTST {		// Reference test counter
      get;
      set;
    }
    protected int reftst = 0;
    public int RINCTST {	// Reference test increment
      get;
      set;
    }
    public void Upd() {
      NoteCmd("Upd");
      switch(mode) {
      case TmlMode.Speed:
        // Speed mode: CSPD 2000 and CACC 1 with Circle 4000 give a model velocity of 2000 / 4000 *
        // 1000 = 500 and an acceleration of 1 / 4000 * 1e6 = 250.
        model.Run(cspd / System.Math.Abs(Circle) * 1e3, cacc / System.Math.Abs(Circle) * 1e6);
        break;
      case TmlMode.Postion:
        // Position mode converts the target to degrees: CPOS 1000 with Circle 4000 gives 1000 *
        // 360 / 4000 = 90.
        model.MoveBy(cspd / System.Math.Abs(Circle) * 1e3, cacc / System.Math.Abs(Circle) * 1e6,
                     cpos*360/Circle);
        break;
      case TmlMode.Torque:
        model.NoMovement();
        break;
      }
    }
    public void ModeSp1() {
      NoteCmd("ModeSp1");
      mode = TmlMode.Speed;
    }
    public void ModePp1() {
      NoteCmd("ModePp1");
      mode = TmlMode.Postion;
    }
    public void ModeTt() {
      NoteCmd("ModeTt");
      mode = TmlMode.Torque;
    }

    public void Cpr() {
      NoteCmd("Cpr");
    }
    public void Tum0() {
      NoteCmd("Tum0");
    }
    public void Stp() {
      NoteCmd("Stop");
      // Decelerates the model using CACC, converted as in Upd, whatever the current mode.
      model.Stop(cacc / System.Math.Abs(Circle) * 1e6);
    }
    protected bool axison = false;
    public void AxisOn() {
      NoteCmd("AxisOn");
      axison = true;
    }
    public void AxisOff() {
      NoteCmd("AxisOff");
      axison = false;
    }
    public void Reset() {
      NoteCmd("Reset");
    }
    public void FaultR() {
      NoteCmd("FaultR");
    }
    protected void Note(string s) {
      melvania.lib.Gen.Env.WriteLine("Tml Sim {0}: {1}", RoleName, s);
    }
    protected void NoteVarSet(string nm, int v) {
      Note(string.Format("{0} = {1}", nm, v));
    }
    protected void NoteVarSetFlags(string nm, int v) {
      // Flags are logged as four hex digits; for example, 512 appears as 0x0200.
      Note(string.Format("{0} = 0x{1:X4}", nm, v));
    }
    protected void NoteVarSet(string nm, double v) {
      Note(string.Format("{0} = {1}", nm, v));
    }
    protected void NoteVarGet(string nm, int v) {
      Note(string.Format("{0}: {1}", nm, v));
    }
    protected void NoteVarGetFlags(string nm, int v) {
      Note(string.Format("{0}: 0x{1:X4}", nm, v));
    }
    protected void NoteVarGet(string nm, double v) {
      Note(string.Format("{0}: {1}", nm, v));
    }
    protected void NoteParamSet(string nm, int v) {
      Note(string.Format("{0} = {1}", nm, v));
    }
    protected void NoteCmd(string nm) {
      Note(nm);
    }
  }
}
