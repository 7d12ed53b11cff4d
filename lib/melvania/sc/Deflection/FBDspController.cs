/*
 * Drives the DSP motion controller through its register interface. Initialization restarts the DSP
 * and loads firmware when required, sets the encoder circles, rebuilds the unit-conversion tables
 * and applies configured register settings, then hands over to the mirror and azimuth axes. Every
 * register access goes through Wreg or Rreg, which retry on failure and switch between the serial
 * protocol and the simulator in emulation mode. Conversion helpers scale physical values into DSP
 * counts using per-axis factors derived from the encoder circles. SendMask selects which registers
 * the DSP streams back as data packets.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;


using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.lib.Gen;
using melvania.lib.RelPRV;

using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;
using DSP = melvania.sc.DspInfo;

using norlania.lib.system;
#endregion

namespace melvania.sc.Deflection {
	public class FBDspController : AggregateFunctionalBlock {

		#region Configuration Parameters
		public static string FirmwareName = "flmain_v008_007.b00";
		public static int FirmwareVersion = 8007;
		public static int FirmwareStartDelay = 4000; // ms
		/// <summary>
		/// Read once at type initialization, so configuration changes need a restart to take
		/// effect.
		/// </summary>
		public static bool FirmwareIgnoreFlash = AppConfig.GetBool("DspController.IgnoreFlash", false);
		public static bool EnableDump = AppConfig.GetBool("DspController.DumpRegisters", false);
		/// <summary>
		/// Whitespace-separated register names to be streamed; names that are not recognized are
		/// dropped by InitialSendMask.
		/// </summary>
		public static string SendRegisters = AppConfig.GetString("DspController.SendRegisters", "");
		#endregion

		/// <summary>
		/// When true, every register write is logged together with its decoded value.
		/// </summary>
		public bool TraceWreg = true;
		/// <summary>
		/// Built once because SReset writes the command through a separate path and cannot use
		/// WregMessage.
		/// </summary>
		string SResetMessage = String.Format ("DSP Write {0}({1}) = {2} (0x{2:X}:{3})", "G_CMD", 0, (int)DSP.CMD.SRESET, DSP.CMD.SRESET);

		#region Hardware Configuration
		public double CvSpeed0 = 1.0; // counts/per_second per speed unit
		public double CvSpeed1 = 1.0;
		public double CvSpeed2 = 1.0;
		public double CvAngle0 = 1.0; // counts per angular unit
		public double CvAngle1 = 1.0;
		public double CvAngle2 = 1.0;
		public readonly double CvTime0 = 10000.0; // ticks per у.е.(per second)
		public readonly double CvTime1 = 500.0;
        public double CvAccelM0 = 1.0; // nominal ticks per у.е. per second^2
        public double CvAccelM1 = 1.0;
        public double CvAccelM2 = 1.0;

		/// <summary>
		/// These defaults are replaced in Reload by the attached axes' encoder circles before
		/// SetConversion reads them.
		/// </summary>
		public int EncM = 0x8000; // nominal counts per full circle
		public int EncA = 2368000; // nominal counts per full circle
		public int EncR = 622592;
		#endregion

		#region Hardware Connectivity

		protected IMCBspModule  digital;
		public RegisterDATCSR   dat;
		protected FBPower pwr;

		public DspTransport tr;
		public DspProtocol  pr;

		/// <summary>
		/// Keys are parsed as DSP.RG register names; an int value is written as raw counts, and any
		/// other value is scaled through ConvToDsp.
		/// </summary>
		public Dictionary<String, Object> GlobalSetup; // IAD{DEF.DspController.GlobalSetup}

		public FBDspMirrorBase    Mirror; // on DSP
		public FBDspAzimuthBase   Azimuth; // on DSP

		/// <summary>
		/// Created only in emulation mode. Wreg, Rreg and SReset use it instead of the protocol
		/// there, so it must exist before any register access.
		/// </summary>
		public DspControllerSim Sim;

		public FBDspController() {
			// The power block must already be registered, because Reset, MotorsOn and Id all go
			// through it.
			pwr = manager.Fblocks[FBRole.Power] as FBPower;
			InitOrder = 45;
			digital = manager.GetCommunicationModule().m_digital;
			dat = digital.Registers.DATCSR;
			tr = new DspTransport(digital);
			pr = new DspProtocol(tr);
			InitInEmulationMode = true;
		}
		#endregion

		#region Identification

		public override string name() {
			return "DspController";
		}
		public override string Id {
			get { return String.Format("DspController.{0}", pwr.Id); }
		}
		public override bool CheckHardwarePresence() {
			return true;
		}
		#endregion

		#region Custom Properties

		public bool EnableDataPackets {
			// The getter reads the register's live value, while the setter forces the bit.
			get { return dat.BW63_Enable.SValue != 0; }
			set { dat.BW63_Enable.ForcedValue = (ushort)(value ? 1 : 0); }
		}
		#endregion

		#region Hardware Control

		/// <summary>
		/// Restarts the DSP by disabling and then re-enabling its power station; ReloadFromResource
		/// relies on this before every autobaud attempt.
		/// </summary>
		public void Reset() {
			pwr.Station.SendCmd("PWR DSB", CBUS_CMD.DSB, 0, 0);
			pwr.Station.SendCmd("PWR ENB", CBUS_CMD.ENB, 0, 0);
		}
 
		public void MotorsOn() {
			pwr.Station.SendCmd("PWR MOT", CBUS_CMD.PWR_MOT, 6/*5-M0+M1*/, 1);
		}

		public void MotorsOff() {
			pwr.Station.SendCmd("PWR MOT", CBUS_CMD.PWR_MOT, 6/*5-M0+M1*/, 0);
		}
		#endregion

		#region Hardware Initialize
		
		public override void InitializeHardware() {
			HWEnv.WriteLine("InitializeHardware for {0}", name());

			// One simulator for the controller's life: the axes' encoder simulators keep the motor
			// models they were given, so a re-initialization must not replace them.
			if (HWDebugging.EmulationMode && Sim == null) {
				Sim = new DspControllerSim();
			}
				
			// The axes are linked before Reload because Reload reads their encoder circles.
			var pan = Scan.Modules.GetPanAxis();
			var mir = Scan.Modules.GetMirrorAxis();
			Azimuth = pan as FBDspAzimuthBase;
			Mirror = mir as FBDspMirrorBase;
			if (Azimuth != null)
				Azimuth.Contr = this;
			if (Mirror != null)
				Mirror.Contr = this;
			Reload();
			// This must follow Reload, since the conversion factors are derived from the encoder
			// circles that Reload has just updated.
			SetConversion();
			ShowErrors("before setup");
			InitialSendMask();
			if (GlobalSetup != null) {
				int r;
				foreach (KeyValuePair<String,Object> p in GlobalSetup) {
					// Enum.Parse throws on a key that is not a DSP.RG name, which aborts the rest
					// of the setup.
					r = (int)Enum.Parse(typeof(DSP.RG), p.Key);
					SetupRegister(r, p.Value);
				}
			}
			ShowErrors("after setup");
			if (Azimuth != null)
				Azimuth.DoInitializeHardware();
			if (Mirror != null)
				Mirror.DoInitializeHardware();
			DumpRegisters("DspController: after setup and init");
		}
		
		#endregion

		#region Diagnostic

		/// <summary>
		/// Logs the global status and error code, then issues CLRERR, so a later call reports only
		/// what the DSP has flagged since this one.
		/// </summary>
		public void ShowErrors(string msg) {
			HWEnv.WriteLine("DSP Controller: {0}", msg);
			DSP.GST gStatus = (DSP.GST)GStat();
			HWEnv.WriteLine("DSP: Global status: {0}", FBDspMotor.FlagsToStr(typeof(DSP.GST),(uint)gStatus));
			HWEnv.WriteLine("DSP: Global error code {0}",ErrToStr(GError()));
			ClrErr();
		}

		public void SetupRegister(int r, Object val) {
			int v;

			// A value that is not a boxed int is cast to double; any other boxed type fails that
			// cast.
			if (val is int) { // still in units of counts
				v = (int)val;
			} else {
				// convert value to dsp 
				v = ConvToDsp(r, (double) val);
			}

			HWEnv.WriteLine("Dsp Setup: {0} ({1}) = {2}", DSP.DspDesc.RegName(r), r, v);
			Wreg(r,v);
		}
		public MotorModel MirrorSim {
			get { return Sim == null ? null : Sim.mir; }
		}
		public MotorModel AzimuthSim {
			get { return Sim == null ? null : Sim.az; }
		}
		#endregion

		#region Controller Initialize

		public void ReloadFromResource(string name) {
			bool bStarted = false;
			// Up to three attempts. Each one resets power, sets the divider and 8-bit mode for
			// autobaud, and only after a successful handshake loads the image and switches to
			// 9-bit mode.
			for (int i = 0; i < 3 && !bStarted; i++) {
				Reset();
				tr.SetDivider(680);
				tr.Set9BitMode(false);
				bStarted = pr.AutoBaud();
                if (bStarted) {
					pr.LoadFromResource(name);
					tr.Set9BitMode(true);
				}
			}
			if(!bStarted)
				FatalError(String.Format("Failed to start DSP after {0} attempts", 3));
		}
		
		protected void FatalError(string msg) {
			HWEnv.WriteLine(msg);
			HWEnv.WriteErrorLine("**** ERROR - " + msg);
			throw new ApplicationException(msg);
		}
		
		/// <summary>
		/// Returns 0 when the read fails after all retries, and Reload treats 0 as no firmware in
		/// flash.
		/// </summary>
		public int GetFirmwareVersion() {
			int retval = 0;
			try {
				retval = Rreg(11); // firmware version
			} catch {
				HWEnv.WriteLine("DSP: failed to read firmware version");
			}
			return retval;
		}
		/// <summary>
		/// Outside emulation, the boot image is loaded first and the flash version is compared with
		/// FirmwareVersion. Only on a mismatch is the bundled image loaded, unless
		/// FirmwareIgnoreFlash forces it every time.
		/// </summary>
		public void Reload()
		{
			if (!HWDebugging.EmulationMode) { 
				if (FirmwareIgnoreFlash) {
					ReloadFromResource(FirmwareName);
					Thread.Sleep(FirmwareStartDelay); // delay to allow firmware to start
				} else {
					// always reload boot
					ReloadFromResource("flstart.b00");
					Thread.Sleep(FirmwareStartDelay); // delay to allow firmware to start
					int version = GetFirmwareVersion();
					if (version == 0)
						HWEnv.WriteLine("DSP: firmware not found in flash memory");
					else
						HWEnv.WriteLine("DSP: found firmware v{0}.{1} in flash memory", version/1000, version%1000);
					HWEnv.WriteLine("DSP: required firmware v{0}.{1}", FirmwareVersion/1000, FirmwareVersion%1000);
					if (version != FirmwareVersion) {
						ReloadFromResource(FirmwareName);
						Thread.Sleep(FirmwareStartDelay); // delay to allow firmware to start
					} else {
						HWEnv.WriteLine("DSP: using firmware in flash memory");
					}
				}
				MotorsOn();
				ClrErr();
			}
			// setup rot. meters encoders circles
			if (Mirror != null) {
				EncM = Mirror.EncCircle;
				Wreg(DSP.DspDesc.M0 + (int)DSP.RM.ANGMAX, EncM);
			}
			if (Azimuth != null) {
				EncA = Azimuth.EncCircle;
				EncR = Azimuth.InputEncCircle;
				// The azimuth motor register takes the input-side encoder circle EncR, not the
				// output circle EncA.
				Wreg(DSP.DspDesc.M1 + (int)DSP.RM.ANGMAX, EncR);
			}
			// SendMask only take effect after G_RESET
			SReset();
			ClrErr();
		}
		#endregion

		#region Low-level Register Communication

		String WregMessage(int addr, int val) {
			return String.Format("DSP Write {0}({1}) = {2} (0x{2:X}) {3}",
				DSP.DspDesc.RegName(addr), addr, val, RegToStr(addr, val));
		}
		/// <summary>
		/// A failed write is retried. The counter reaches 4 on the fourth failure and the exception
		/// is rethrown, so there are at most four tries and three logged retries.
		/// </summary>
		public void Wreg(int addr, int val) {
			if (TraceWreg) {
				HWEnv.WriteLine(WregMessage(addr, val));
			}
			int c = 0;
			while (true) {
				try {
					if (!HWDebugging.EmulationMode) {
						pr.WriteRegister(addr, val);
                    }
                    else {
						Sim.Wreg(addr, val);
					}
					break;
				} catch (Exception) {
					if (++c > 3)
						throw;
				}
				HWEnv.WriteLine("Retry (attempt {0}) {1}", c, WregMessage(addr, val));
			}
		}
		public int Rreg(int addr) {
			int val;
			int c = 0;
			while (true) {
				try {
					if (!HWDebugging.EmulationMode) {
						val = (int)pr.ReadRegister(addr);
					} else {
						val = Sim.Rreg(addr);
					}
					break;
				} catch (Exception) {
					if (++c > 3)
						throw;
				}
				HWEnv.WriteLine("Retry (attempt {0}) DSP Read {1}({2})",
					c, DSP.DspDesc.RegName(addr), addr);
			}
			return val;
		}

		/// <summary>
		/// Writes the low 32 bits to r and then the high 32 bits to r+1; the (int) cast keeps only
		/// the low word.
		/// </summary>
		public void WregPair(int r, long v) {
			if (TraceWreg) {
				DSP.RI ri = DSP.DspDesc.Info[r];
				double d = (double)v/RegPairFactor(r,ri);
				HWEnv.WriteLine("DSP Write Pair {0}({1}) = {2} (0x{2:X}) {3} {4}", DSP.DspDesc.RegName(r), r, v,
					d, DSP.DspDesc.GetUnit(ri));
			}
			Wreg(r, (int)v);
			Wreg(r+1, (int)(v>>32));
		}
		public long RregPair(int r) {
			long hi = Rreg(r+1);
			long lo = Rreg(r);
			// The low word goes through uint so that its sign is not extended. For example, hi=0
			// and lo=-1 give 4294967295 rather than -1.
			return (hi<<32) + unchecked((uint)(int)lo);
		}
		public void WregPair(int r, double v) {
			WregPair(r, (long)Math.Round(v));
		}
		public void Wreg(int addr, double val) {
			Wreg(addr, (int)Math.Round(val));
		}
		public static uint ToUint(int x) {
			return unchecked ((uint)x);
		}
		public static int ToInt(uint x) {
			return unchecked ((int)x);
		}
		public void ClrErr() {
			Wreg((int)DSP.RG.CMD, (int)DSP.CMD.CLRERR);
		}
		/// <summary>
		/// Sent with no answer expected; it follows the same four-try retry scheme as Wreg.
		/// </summary>
		public void SReset() {
			if (TraceWreg) {
				HWEnv.WriteLine(SResetMessage);
			}
			int a = 0;
			while (true) {
				try {
					if (!HWDebugging.EmulationMode) {
						pr.WriteRegisterNoAnswer((byte)DSP.RG.CMD, (ushort)DSP.CMD.SRESET);

					} else {
						Sim.Wreg(0, (int)DSP.CMD.SRESET);
					}
					break;
				} catch (Exception) {
					if (++a > 3)
						throw;
				}
				HWEnv.WriteLine("Retry (attempt {0}) {1}", a, SResetMessage);
			}
		}
		public int GStat() {
			return Rreg (1); // GSTATUS
		}
		public DSP.ERR GError () {
			return (DSP.ERR)Rreg(12);
		}
		#endregion

		#region Register Conversion

		public int M0(DSP.RM r) {  
			// Both accept the motor register offsets, CMD to KEEPTIME.
			if (r < DSP.RM.CMD || (int)r >= DSP.DspDesc.M1 - DSP.DspDesc.M0)
				throw new ArgumentOutOfRangeException("r", "M0 register number out of range");
			return DSP.DspDesc.M0 + (int)r;
		}
		public int M1(DSP.RM r) {  
			if (r < DSP.RM.CMD || r > DSP.RM.KEEPTIME)
				throw new ArgumentOutOfRangeException("r", "M1 register number out of range");
			return DSP.DspDesc.M1 + (int)r;
		}
		/// <summary>
		/// The upper bound 255 matches the 256 register numbers that SendMask can address.
		/// </summary>
		public void CheckReg(int r) {
			if (r < 0 || r > 255)
				throw new ArgumentOutOfRangeException("r", "DSP register number out of range");
		}
		public void CheckRegPair(int r) {
			// The limit is 254, so that r+1 is still a valid register.
			if (r < 0 || r > 254)
				throw new ArgumentOutOfRangeException("r", "DSP fist register of pair number out of range");
		}
		public void Wrc(int r, double v) {
			CheckReg(r);
			Wreg(r, ConvToDsp(r, v));
		}
		public void Wrc(DSP.RG r, double v) {
			Wrc((int)r,v);
		}
		/// <summary>
		/// For fraction pairs the factor includes 2^32, so the low word holds the fraction. With
		/// factor 1, a value of 1.25 gives hi=1 and lo=0x40000000.
		/// </summary>
		public void WrcPair(int r, double v) {
			CheckRegPair(r);
			WregPair(r, v*RegPairFactor(r));
		}
		public double Rrc(int r) {
			CheckReg(r);
			return ConvFromDsp(r, Rreg(r));
		}
		public double Rrc(DSP.RG r) {
			return Rrc((int)r);
		}
		public double RrcPair(int r) {
			CheckRegPair(r);
			long v = RregPair(r);
			return (double)v/RegPairFactor(r);
		}

		/// <summary>
		/// Scales by the register's factor and rounds to the nearest count. For example, 90 with
		/// CvAngle0 = 32768/360 gives 8192. Tolerance registers store the square of the scaled
		/// value times 1000: 2 becomes 4000.
		/// </summary>
		public int ConvToDsp(int r, double v) {
			DSP.RI ri = DSP.DspDesc.Info[r];
			double f = v*Factor(ri);
			if (DSP.DspDesc.IsTolerance(ri))
				f *= f*1000.0;
			return (int)Math.Round(f);
		}
		/// <summary>
		/// The exact inverse of ConvToDsp: a stored 4000 on a factor-1 tolerance register gives
		/// sqrt(4)=2.
		/// </summary>
		public double ConvFromDsp(int r, int v) {
			DSP.RI ri = DSP.DspDesc.Info[r];
			double f = v;
			if (DSP.DspDesc.IsTolerance(ri))
				f = Math.Sqrt(f/1000.0);
			return f/Factor(ri);
		}

		public double RegFactor(int r) {
			return Factor(DSP.DspDesc.Info[r]);
		}
		public double RegPairFactor(int r, DSP.RI ri) {
			double f = Factor(ri);
			if (DSP.DspDesc.IsFraction(r))
				f *= 4294967296.0; // shl32
			return f;
		}
		public double RegPairFactor(int r) {
			return RegPairFactor(r, DSP.DspDesc.Info[r]);
		}
        
		/// <summary>
		/// Unscaled registers get a factor of 1, so conversions pass their counts through
		/// unchanged; RegToStr uses FactorOrZero instead to print nothing for them.
		/// </summary>
		public double Factor(DSP.RI ri) {
			double retval = FactorOrZero(ri);
			if (retval == 0.0)
				retval = 1.0;
			return retval;
		}
		public double FactorOrZero(DSP.RI ri) {
			// Angle, speed and acceleration factors are indexed by axis (0 mirror, 1 EncR, 2
			// EncA), time factors by motor number. Speed and acceleration share CvSpeed.
			switch (DSP.DspDesc.Kind(ri)) {
			case DSP.RI.Number:
				return 0.0;
			case DSP.RI.Angle:
				return CvAngle[DSP.DspDesc.AxisNum(ri)];
			case DSP.RI.Speed:
			case DSP.RI.Acceleration:
				return CvSpeed[DSP.DspDesc.AxisNum(ri)];
			case DSP.RI.Time:
				return CvTime[DSP.DspDesc.MNum(ri)];
			case DSP.RI.Current:
				return CvCurrent;
			case DSP.RI.CurrentM:
				return CvCurrentM;
			case DSP.RI.V12:
				return CvV12;
			case DSP.RI.V20:
				return CvV20;
			case DSP.RI.AccelM:
				return CvAccelM[DSP.DspDesc.AxisNum(ri)];
			default:
				return 0.0;
			}
		}
		#endregion

		#region Conversion Factors

		protected double[] CvSpeed;
		protected double[] CvAngle;
		protected double[] CvTime;
		/// <summary>
		/// Rebuilt on each SetConversion, so these stay null until InitializeHardware has run.
		/// </summary>
		protected double[] CvAccelM; // DSP counts (per sec^2) for full scale (of 16-bit) acceleration

		public const double CvV12     = 300000.0; // Volts * V12
		public const double CvV20     = 155000.0; // Volts * V20
		public const double CvCurrent = 512689.0; // Amps * Current
		public const double CvCurrentM= 1352430.0; // Amps * CurrentM
		public void SetConversion() {
			// With the default EncM of 32768, CvSpeed0 is 6.5536, CvAngle0 is about 91.02 and
			// CvAccelM0 is about 1.342.
			CvSpeed0	= 0.0002*EncM;  // counts/per_second per speed unit
			CvSpeed1	= 0.004*EncR;
			CvSpeed2	= 0.004*EncA;
			CvAngle0	= EncM/360.0;		// counts per angular unit
			CvAngle1	= EncR/360.0;
			CvAngle2	= EncA/360.0;
			CvSpeed		= new double[] {CvSpeed0,CvSpeed1,CvSpeed2}; // counts/per_second per speed unit
			CvAngle		= new double[] {CvAngle0,CvAngle1,CvAngle2}; // counts per angular unit
			CvTime		= new double[] {CvTime0,CvTime1};
			CvAccelM0 = 4e-08*EncM*1024.0;
			CvAccelM1 = 1.6e-05*EncR*1024.0;
			CvAccelM2 = 1.6e-05*EncA*1024.0;
			CvAccelM = new double[] { CvAccelM0, CvAccelM1, CvAccelM2};
		}

		public double Power12V() {
			return Rreg((int)DSP.RG.V12)/CvV12;
		}
		public double Power20V() {
			return Rreg((int)DSP.RG.V20)/CvV20;
		}
		public double Current() {
			return Rreg((int)DSP.RG.CUR)/CvCurrent;
		}
		#endregion

		#region Diagnostic Dump
		/// <summary>
		/// Does nothing unless the DumpRegisters configuration switch is set.
		/// </summary>
		public void DumpRegisters(string msg=null) {
			if (!EnableDump)
				return;
			if (msg != null)
				HWEnv.WriteLine(msg);
			DumpAllRegs();
		}
		/// <summary>
		/// The controller is found through the axes' Contr links, with the pan axis taking
		/// precedence. Registers are dumped only when an axis has been initialized by a controller.
		/// </summary>
		public static void DiagDump() {
			FBDspAzimuthBase pan = Scan.Modules.GetPanAxis() as FBDspAzimuthBase;
			FBDspMirrorBase mir = Scan.Modules.GetMirrorAxis() as FBDspMirrorBase;
			FBDspController contr = null;
			if (pan != null)
				contr = pan.Contr;
			if (contr == null && mir != null)
				contr = mir.Contr;
			HWEnv.WriteLine("=== DSP Controller Diagnostic Dump ===");
            if (mir != null) {
                EncoderDump(mir.Encoder, "Mirror");
            }
            if (pan != null)
            {
                EncoderDump(pan.AzimuthOutputEncoder, "Azimuth");
            }
            if (contr != null) {
				contr.DumpAllRegs();
			}
			Cygnal.DumpAll();
		}
		public static void EncoderDump(IEncoder e, String name) {
			HWEnv.WriteLine("{0} encoder: {1} ECNT: {2} NREVOL: {3} MROT: {4}",
				name, (int)e.CurrentPosition&0xFFFFFF, e.Ecnt(), e.NRevol(), e.MROT());
		}

		public void DumpAllRegs() {
			for (int r = 0; r < 255; ++r) {
				// The low line of a pair shows the combined scaled value, and ++r makes the loop
				// skip the high word after it is printed.
				if (DSP.DspDesc.IsPair(r)) {
					long hi = Rreg(r+1);
					long lo = Rreg(r);
					long v = (hi<<32) + unchecked((uint)(int)lo);
					DSP.RI ri = DSP.DspDesc.Info[r];
					double value = (double)v/RegPairFactor(r,ri);
					DumpReg(r, (int)lo, String.Format("{0} {1}", value, DSP.DspDesc.GetUnit(ri)));
					DumpReg(++r, (int)hi);
				} else {
					DumpReg(r, Rreg(r));
				}
			}
		}
		public void DumpReg(int n, int v, string p="") {
			HWEnv.WriteLine("{0}({1}) = {2} (0x{2:X}) {3}{4}", DSP.DspDesc.RegName(n), n, v, RegToStr(n,v), p);
		}
		public string RegToStr(int n, int v) {
			// Both words of a pair return empty text, since only the combined value means
			// anything.
			if (DSP.DspDesc.IsPair(n) || DSP.DspDesc.IsPair(n-1))
				return "";		// fractional part
			DSP.RI ri = DSP.DspDesc.Info[n];
			uint u = ToUint(v);
			switch (DSP.DspDesc.Kind(ri)) {
			case DSP.RI.Number:
				return "";
			case DSP.RI.CMD:
				return Enum.GetName(typeof(DSP.CMD),u);
			case DSP.RI.GST:
				return FBDspMotor.FlagsToStr(typeof(DSP.GST),u);
			case DSP.RI.ST:
				return FBDspMotor.FlagsToStr(typeof(DSP.ST),u);					
			case DSP.RI.AF:
				return FBDspMotor.FlagsToStr(typeof(DSP.AF),u);
			case DSP.RI.ERR:
				return ErrToStr((DSP.ERR)v);
			default:
				double f = FactorOrZero(ri);
				if (f == 0.0)
					return "";
				double val = v;
				if (DSP.DspDesc.IsTolerance(ri))
					val = Math.Sqrt(val/1000.0);
				return String.Format("{0} {1}", val/f, DSP.DspDesc.GetUnit(ri));
			}
		}
		/// <summary>
		/// Known codes get their description appended, and unknown codes fall back to the enum's
		/// name or number.
		/// </summary>
		public string ErrToStr(DSP.ERR v) {
			if (v == 0)
				return "No Error";
			string desc;
			if (DSP.DspDesc.ErrDesc.TryGetValue(v,out desc))
				return String.Format("{0}: {1}", v, desc);
			else 
				return v.ToString();
		}
		#endregion

	#region Send Mask

		/// <summary>
		/// Registers 248 to 255 each hold one 32-bit word of the 256-bit mask.
		/// </summary>
		public static int MaskReg(int i) {
			return 248 + i;
		}
		public SendMask GetSendMask()
		{
			SendMask retval = new SendMask();
			for (int i = 0; i < 8; ++i)
				retval[i] = ToUint(Rreg(MaskReg(i)));
			return retval;
		}
		public void SetSendMask(SendMask m)
		{
			for (int i = 0; i < 8; ++i)
				Wreg(MaskReg(i), ToInt(m[i]));
		}
		/// <summary>
		/// Read-modify-write: each nonzero word is ORed into the DSP's current mask, and zero words
		/// cause no bus traffic.
		/// </summary>
		public void AddSendMask(SendMask m)
		{
			uint v;
			for (int i = 0; i < 8; ++i) {
				v = m[i];
				if (v != 0)
					Wreg(MaskReg(i), ToInt(ToUint(Rreg(MaskReg(i))) | v));
			}
		}
		/// <summary>
		/// If no configured name resolves, nothing is written and data packets stay as they were.
		/// Otherwise the mask replaces the DSP's mask and streaming is enabled. The mask takes
		/// effect only after the SReset in Reload.
		/// </summary>
		public void InitialSendMask() {
			SendMask sm = new SendMask();
			sm.AddStringSafe(SendRegisters);
			if (sm.IsEmpty())
				return;
			SetSendMask(sm);
			EnableDataPackets = true;
		}
	#endregion
	}
}
