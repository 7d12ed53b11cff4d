/*
 * Corrects a high-voltage output for temperature. The code is a quadratic in the offset from T0,
 * with HV_V0 added. In manual mode the corrector measures the sensor each scan and writes the code
 * through HiVoltageBase.SetVoltage. In auto mode it loads the coefficients into the station and
 * lets the station regulate, reading results back through REGD registers. Enabling the corrector
 * sets the HV block's Slave flag, so the HV block stops pushing its own value in PrepareForScan.
 * Init resolves the HV block and the temperature sensor that every later step uses.
 */
using System;
using System.Collections;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.lib.Streaming;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
	public class HVCorrectionPC : AggregateFunctionalBlock, HiVoltageCorrector
	{
		public double T0 = 24.0;
		/// <summary>
		/// -400 marks "no measurement yet" for T and TPrev.
		/// </summary>
		protected double T = -400.0;
		protected double TPrev = -400.0;
		public double A;
		public double B;
		public int HV_V0;
		public HiVoltageBase m_hv = null;
		public bool m_Auto = false;
		public bool m_HasAutoMode = false;
		/// <summary>
		/// Set by SetHVcorrParams when any coefficient changes, so that SetAuto reloads them into a
		/// running regulator.
		/// </summary>
		bool m_params_changed = false;
		bool m_auto_started = false;
		ITemperature HVTSensor = null;
		public static bool Trace;
		public const int Delay = 3;
		/// <summary>
		/// Each key must be present and must hold a boxed value of exactly the cast type: double
		/// for HV_A, HV_B and HV_T0, and int for HV_V0. Otherwise the unboxing throws.
		/// </summary>
		public void SetHVcorrParams(Hashtable ht) {
			double a = (double) ht["HV_A"];
			m_params_changed |= A != a;
			A = a;
			a = (double)ht["HV_B"];
			m_params_changed |= B != a;
			B = a;
			a = (double)ht["HV_T0"];
			m_params_changed |= T0 != a;
			T0 = a;
			int v = (int)ht["HV_V0"];
			m_params_changed |= HV_V0 != v;
			HV_V0 = v;
			if ( m_Auto )
				SetAuto();
		}
		
		
		public Boolean Auto {
			// Enabling is refused without auto support. Enabling sets FBlockEnabled and so the HV
			// Slave flag; disabling sends the stop command, but it does not start the regulator.
			set {
				if ( value && !m_HasAutoMode ) {
					Env.WriteLine("Error setting auto mode");
					return;
				}
				m_Auto = value;
				if ( m_Auto ) {
					FBlockEnabled = true;
				}
				else
					StopAuto();
			}
			get { return m_Auto; }
		}
		public Boolean HasAutoMode {
			set { m_HasAutoMode = value; }
			get { return m_HasAutoMode; }
		}

		/// <summary>
		/// Combines REGD registers 0 and 1, low byte first. For example, 0x34 and 0x12 give
		/// 0x1234=4660. Returns -1 outside auto mode, without an HV block, or on any failed read.
		/// </summary>
		public int ReadHighVoltageRegulatorV() {
			if ( !m_Auto || m_hv == null )
				return -1;
			int bits = 0;
			int par = m_hv.Station.SendCmd("REGD", CBUS_CMD.REGD, 0, 0);
			if ( par < 0 )
				return -1;
			bits = par;
			par = m_hv.Station.SendCmd("REGD", CBUS_CMD.REGD, 1, 0);
			if ( par < 0 )
				return -1;
			bits |= (par & 0xff) << 8;
			return bits;
		}

		/// <summary>
		/// Reads REGD registers 2 and 3 the same way and converts the 16-bit word with
		/// DallasThermoSensor.Temperature.
		/// </summary>
		public double ReadHighVoltageRegulatorT() {
			if ( !m_Auto || m_hv == null )
				return -1.0;
			int bits = 0;
			int par = m_hv.Station.SendCmd("REGD", CBUS_CMD.REGD, 2, 0);
			if ( par < 0 )
				return -1.0;
			bits = par;
			par = m_hv.Station.SendCmd("REGD", CBUS_CMD.REGD, 3, 0);
			if ( par < 0 )
				return -1.0;
			bits |= (par & 0xff) << 8;
			return DallasThermoSensor.Temperature(bits);
		}

		public void SetAuto() {
			// Skips the reload while the regulator is running with unchanged coefficients.
			if ( m_auto_started && !m_params_changed )
				return;
			StopAuto();
			if ( m_hv == null )
				return;
			HWEnv.WriteLine("==== Setting Auto Correction for {0}.{1} ====", m_hv.Station.parent.FullName, m_hv.Station.Name);
			// The coefficients are sent as integers at offsets 2–5, scaled and truncated. T0 is
			// multiplied by 128, A by 16 and B by 256, while V0 is sent unscaled. For example,
			// T0=24.0 is sent as 3072. Command value 1 then starts regulation.
			m_hv.Station.SetParam("HV_T0", 2, (int)(128.0 * T0));
			m_hv.Station.SetParam("HV_V0", 3, HV_V0);
			m_hv.Station.SetParam("HV_A", 4, (int)(16.0 * A));
			m_hv.Station.SetParam("HV_B", 5, (int)(256.0 * B));
			m_hv.Station.SendCmd("VCSR", CBUS_CMD.CCMD_VCSR, 1, 0);
			Auto = true;
			m_params_changed = false;
			m_auto_started = true;
			HWEnv.WriteLine("==== Setting Auto Correction for {0}.{1} completed", m_hv.Station.parent.FullName, m_hv.Station.Name);
		}

		public void StopAuto() {
			if ( m_hv == null )
				return;
			HWEnv.WriteLine("==== Disabling Auto Correction for {0}.{1} ====", m_hv.Station.parent.FullName, m_hv.Station.Name);
			m_hv.Station.SendCmd("VCSR", CBUS_CMD.CCMD_VCSR, 0, 0);
			// Clearing the started flag forces the next SetAuto to resend everything.
			m_auto_started = false;
		}

		private bool HasHValue {
			get {
				if ( m_hv == null )
					return false;
				IHardwareParameter hp = m_hv.CBUSItem("E_V");
				return hp.HasHValue;
			}
		}

		private int HValue {
			get {
				if ( m_hv == null )
					return -1;
				return m_hv.HValue;
			}
		}

		public int CurrentVoltageCode {
			get {
				if ( m_hv == null )
					return -1;
				return m_hv.GetHParameter("E_V");
			}
		}

		public double TCurrent {
			get { return T; }
		}

		private TSensor m_tSensorRole = TSensor.HV;
		
		public HVCorrectionPC() {
			InitOrder = 80;
		}
		public override void Init() {
			// The block starts disabled. An HV block or sensor that is missing is reported as
			// severe, and FBlockSInitialized then stays false.
			FBlockEnabled = false;
			m_hv = manager.GetHiVoltage();

			if (m_hv == null) {
				ModuleManager.ErrHandler.NotifyError("Cannot Initialize HVCorrectionPC without HV Module",
				ErrorLevel.Severe, ErrorLocation.ParameterFile);
			}

			HVTSensor = manager.m_TSManager.GetSensorByRole(tSensorRole);
			if (Trace) TraceState();

			if (HVTSensor == null )	{
				ModuleManager.ErrHandler.NotifyError("Cannot Initialize HVCorrectionPC without HV Temperature sensor",
					ErrorLevel.Severe, ErrorLocation.ParameterFile);
			}
			
			if ( HVTSensor == null || m_hv == null ) 
				return;
						
			FBlockSInitialized = true;
			// From here on the HV block leaves its voltage to this corrector.
			m_hv.Slave = true;
		}
		public override String Id { get { return "HVCorrectionPC"; } }
		public override String name() { return "HiVoltageCorrector"; }
		/// <summary>
		/// Returns the settling wait from the correction, or zero when the corrector is disabled or
		/// its hardware is absent.
		/// </summary>
		public override TimeStamp PrepareForScan() {
			if ( FBlockEnabled && FBHardwarePresent )
				return ApplyVoltageCorrection();
			return TimeStamp.Zero;
		}
		public override bool CheckHardwarePresence() {
			if ( m_hv == null )
				return false;
			Boolean result = m_hv.CheckHardwarePresence();
			
			if ( HVTSensor == null )
				return false;
			// Both the HV block and the sensor must respond. The cast throws if the sensor is not
			// a CBUSFunctionalBlock.
			FBHardwarePresent = result && ((CBUSFunctionalBlock)HVTSensor).CheckHardwarePresence();
			return FBHardwarePresent;
		}
		public override void InitializeHardware() {
			CheckEnabled();
			ApplyVoltageCorrection();
			if ( Auto )
				SetAuto();
		}

		public int ComputeCorrectedVoltage(double t) {
			return ComputeCorrectedVoltage(A, B, T0, t);
		}

		/// <summary>
		/// Computes V = HV_V0 + A·dT + B·dT² and rounds it. For example, with T0=24, t=26, A=10 and
		/// B=0.5, dT is 2 and (0.5·2+10)·2=22, so the result is HV_V0+22.
		/// </summary>
		public int ComputeCorrectedVoltage(double _A, double _B, double _T0, double _t) {
			double dT = _t - _T0;
			return (int) Math.Round(( _B * dT + _A ) * dT + HV_V0);
		}

		public TimeStamp ApplyVoltageCorrection() {
			// In auto mode the station regulates itself, so nothing is measured or written.
			if (Auto)
				return TimeStamp.Zero;

			CheckEnabled();
			TPrev = T;
			
			// ResultWait blocks until the sensor returns a reading.
			HVTSensor.Measure();
			T = HVTSensor.ResultWait();
			return ApplyVoltageCorrection(T);
		}
		public double MeasureT() {
			HVTSensor.Measure();
			return HVTSensor.ResultWait();
		}

		public TimeStamp ApplyVoltageCorrection(double t) {
			CheckEnabled();
			int newV = ComputeCorrectedVoltage(t);
			// -400 stands for an HV value that is not yet known, and it forces a write.
			int oldV = -400;

			if ( HasHValue )
				oldV = HValue;

			Env.WriteLine("HV correction: {0} => {1}, temp={2}", oldV, newV, t);

			T = t;
			if ( !HasHValue || oldV != newV ) {
				m_hv.SetVoltage(newV);
				// A small change gets a short settling wait. For example, with A=40 the limit is
				// 5, so a change from 1000 to 1003 waits 600. An unknown old value always takes
				// the 3000 branch, because its difference is large.
				if ( Math.Abs(newV - oldV) < (int)Math.Round(A / 8.0))
					return new TimeStamp(600);
				else
					return new TimeStamp(3000);
			}
			return TimeStamp.Zero;
		}

		public void TraceState() {
			String ss = "HV: {4}, params: T0={0}, A={1}, B={2}, Sensor={3}";
			Env.WriteLine(ss, T0, A, B, HVTSensor, FBlockEnabled ? "On" : "Off"  );
		}

		public string State { get {
			String ss = "HighVoltageCorrection={0} T0={1} A={2} B={3}. TSensor ={4}";
			return String.Format( ss, FBlockEnabled ? "On" : "Off" , T0, A, B, tSensorRole);
		} }
		public void Restore() {
		}
		public double GetHVTemperature() {
			CheckEnabled();
			HVTSensor.Measure();
			T = HVTSensor.ResultWait();
			return T;
		}
		public override bool FBlockEnabled {
			get {
				return base.FBlockEnabled;
			}
			set {
				// The Slave flag follows the enable state, so the HV block is silenced exactly
				// while the corrector is active.
				base.FBlockEnabled = value;
				if ( m_hv != null )
					m_hv.Slave = value;
			}
		}

        public TSensor tSensorRole
        {
            get
            {
                return m_tSensorRole;
            }
            set
            {
                // The sensor is looked up before the role is stored, so manager must already be
                // set.
                HVTSensor = manager.m_TSManager.GetSensorByRole(value);
                m_tSensorRole = value;
            }
        }
	}

	public abstract class HiVoltageBase : CBUSFunctionalBlock
	{
		public int E_V;
		/// <summary>
		/// When set, PrepareForScan skips the base step and the owner drives E_V through
		/// SetVoltage.
		/// </summary>
		public bool Slave;

		public int HVCode {
			get { return GetHParameter("E_V"); }
		}

		public int HValue {
			get {
				IHardwareParameter hp = CBUSItem("E_V");
				return hp.HValue;
			}
		}

		public HiVoltageBase(CBUSStation st)
			: base(st) {
		}

		public override bool FBlockEnabled {
			get { return base.FBlockEnabled; }
			set { base.FBlockEnabled = value; }
		}

		public override TimeStamp PrepareForScan() {
			if ( Slave )
				return TimeStamp.Zero;
			return base.PrepareForScan();
		}

		public void SetVoltage(int v) {
			SetHParameter("E_V", v);
			// Calls the base step directly to get past the Slave check in the override, so the new
			// E_V is applied even while slaved.
			base.PrepareForScan();
		}
	}

	public class HiVoltage16 : HiVoltageBase
	{
		public HiVoltage16(CBUSStation st)
			: base(st) {
		}
		/// <summary>
		/// Both HV variants report the same Id.
		/// </summary>
		public override String Id { get { return "HiVoltage"; } }
		public override String name() { return "HiVoltage16"; }
	}

	public class HiVoltage12 : HiVoltageBase
	{
		public HiVoltage12(CBUSStation st)
			: base(st) {
		}
		public override String name() { return "HiVoltage12"; }
		public override String Id { get { return "HiVoltage"; } }
	}
}
