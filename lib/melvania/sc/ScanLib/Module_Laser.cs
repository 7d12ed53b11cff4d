/*
 * A hierarchy of laser blocks on a CBUS station. The base block switches the laser off at hardware
 * initialization and reads the status flags. FBLaser_2 switches it with station Activate and
 * Deactivate and records the last command as the status. The E, F and G variants read regulated
 * parameter values from REGD registers when a parameter's settings table marks it Auto. FBLaser_2G
 * confirms activation by polling and a trigger bit, and it binary-searches the lowest Q_L level
 * that triggers. FBLaser_3 widens that search to 16 bits and pauses before reading the trigger.
 */
using System;
using System.Collections;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// FBLaser is base-class for all S3D systems's Laser Modules
	/// </summary>
	public abstract class FBLaser : CBUSFunctionalBlock, ILaser {
		protected CBUSHParameter p;
		protected CBUSHParameter k;

		public FBLaser(CBUSStation stn)
			: base(stn) {
			InitOrder = 20;
		}
		public override String name() { return "FBLaser"; }
		public override String Id { get { return "S3DQ"; } }

		public override void InitializeHardware() {
			Off();
		}
		public override TimeStamp PrepareForScan() {
			// The timestamp from the base step is discarded, so the laser never asks the scan to
			// wait.
			base.PrepareForScan();
			return TimeStamp.Zero;
		}
		public abstract Boolean On();
		public abstract Boolean Off();
		public abstract Boolean IsOn { get; }
		public abstract Boolean IsOff { get; }

		public virtual int GetTrig() {
			return -1;
		}

		public LaserFlags GetFlags(out Boolean err) {
			// A negative reply means the command failed. In that case err is true and empty flags
			// are returned.
			int flags = Station.SendCmd("", CBUS_CMD.CCMD_SG_L, 0, 0);
			bool ok = flags >= 0;
			err = !ok;

			if (flags < 0)
				return 0;

			LaserFlags rc = (LaserFlags)flags;
			return rc;
		}
		/// <summary>
		/// This is the upper end of the Q_L range searched by GetQ_Lx: 4095 here, and 65535 in
		/// FBLaser_3.
		/// </summary>
		public virtual int Max_Q_L {
			get { return 0xfff; }
		}
		/// <summary>
		/// The base variant ignores bLong.
		/// </summary>
		public virtual bool On(bool bLong) {
			return On();
		}
	}

	public class FBLaser_2 : FBLaser
	{
		protected LaserStatus m_nLaserStatus = LaserStatus.XBUnknown;

		public FBLaser_2(CBUSStation stn)
			: base(stn) {
		}
		public override bool On() {
			// An enable-check exception is only logged, and the laser is switched anyway.
			try { CheckEnabled(); }
			catch (Exception ex) { HWEnv.WriteLine(ex.Message); HWEnv.WriteLine("Continue"); }
			Station.Activate(0, 0);
			// The status is the last command sent, not a hardware readback. Before the first
			// command, both IsOn and IsOff are false.
			m_nLaserStatus = LaserStatus.XBOn;
			return true;
		}
		public override bool Off() {
			try { CheckEnabled(); }
			catch (Exception ex) { HWEnv.WriteLine(ex.Message); HWEnv.WriteLine("Continue"); }
			Station.Deactivate(0, 0);
			m_nLaserStatus = LaserStatus.XBOff;
			return true;
		}

		public override Boolean IsOn { get { return m_nLaserStatus == LaserStatus.XBOn; } }
		public override Boolean IsOff { get { return m_nLaserStatus == LaserStatus.XBOff; } }

	}

	public class FBLaser_2E : FBLaser_2
	{
		public FBLaser_2E(CBUSStation stn)
			: base(stn) {
		}

		/// <summary>
		/// Looks up the parameter's FullName. A nested table with Auto=true causes the value to be
		/// read from REGD registers 0 and 1, using input selector inp, as low byte plus high byte.
		/// Any other entry falls back to the stored value. A nested table without an Auto key makes
		/// the bool unboxing throw.
		/// </summary>
		public virtual int GetCBUSVal(Hashtable _hp, ICbusParameter c) {
			string cParamName = c.Name;

			Object h = _hp[c.FullName];
			Hashtable htRegulation = h as Hashtable;
			if (htRegulation != null) {
				bool bRegulation = (bool)htRegulation["Auto"];
				if (bRegulation) {
					int inp = 0;
					if (cParamName == "Q_P") {
						inp = 0;
					}
					int bits = 0;
					int par = Station.SendCmd("REGD", CBUS_CMD.REGD, 0, inp);
					if (par < 0)
						return -1;
					bits = par;
					par = Station.SendCmd("REGD", CBUS_CMD.REGD, 1, inp);
					if (par < 0)
						return -1;
					bits |= (par & 0xff) << 8;

					return bits;
				}
				else {
					return (int)c.GetValue();
				}
			}
			else {
				return (int)c.GetValue();
			}
		}
	}

	public class FBLaser_2F : FBLaser_2E
	{
		private const int QSTATWait = 100;

		public FBLaser_2F(CBUSStation stn)
			: base(stn) {
		}
		
		public override int GetCBUSVal(Hashtable _hp, ICbusParameter c) {
			string cParamName = c.Name;

			Object h = _hp[c.FullName];
			Hashtable htRegulation = h as Hashtable;
			if (htRegulation != null) {
				bool bRegulation = (bool)htRegulation["Auto"];
				if (bRegulation) {
					int inp = 0;
					// Q_L reads through input 3; every other name uses input 0.
					if (cParamName == "Q_P") 
						inp = 0;
					else if (cParamName == "Q_L") 
						inp = 3;
					
					int bits = 0;
					int par = Station.SendCmd("REGD", CBUS_CMD.REGD, 0, inp);
					if (par < 0)
						return -1;
					bits = par;
					par = Station.SendCmd("REGD", CBUS_CMD.REGD, 1, inp);
					if (par < 0)
						return -1;
					bits |= (par & 0xff) << 8;
					return bits;
				}
				else {
					return (int)c.GetValue();
				}
			}
			else {
				return (int)c.GetValue();
			}
		}
		
		public bool WaitResponse() {
			// QSTATWait serves both as the initial sleep and as the maximum number of polls.
			System.Threading.Thread.Sleep(QSTATWait);
			int iRetries = -1;
			bool debOld = HWDebugging.Trace.IgnoreCBUSErrors;
			// CBUS errors are suppressed while polling, because failed replies are expected until
			// the laser answers. The previous setting is restored afterwards.
			HWDebugging.Trace.IgnoreCBUSErrors = true;
			for (int w = 0; iRetries < 0 && w < QSTATWait; w++) {
				iRetries = Station.SendCmd("Laser", CBUS_CMD.CCMD_NNN, 0, 0);
			}
			HWDebugging.Trace.IgnoreCBUSErrors = debOld;
			bool bResult = (iRetries >= 0);

			return bResult;
		}
	}

	public class FBLaser_2G : FBLaser_2F
	{
		protected bool m_first = true;
		protected bool m_ok = true;
		
		public FBLaser_2G(CBUSStation stn)
			: base(stn) {
		}

		public override bool On(bool bLong)
		{
			// In emulation nothing is sent and activation reports success.
			if (HWDebugging.EmulationMode)
				return true;
			try { CheckEnabled(); }
			catch (Exception ex) {
				HWEnv.WriteLine(ex.Message);
				HWEnv.WriteLine("Continue");
			}

			// A long activation uses argument 0 and a short one uses 1.
			Station.Activate(bLong ? 0 : 1, 0);
			bool ok = WaitResponse();
			int trig = GetTrig();

			if (trig > 0)
				Env.WriteLine("Laser activation OK");
			else if (m_first)
				Env.WriteLine(" ---HW_WARNING--- First laser activation ERROR: trig = {0}", trig);
			else
				HWEnv.WriteErrorLine(" ---HW_WARNING--- Laser activation: trig = {0}", trig);

			m_nLaserStatus = LaserStatus.XBOn;
			// This overwrites the m_ok set by GetTrig, so m_ok reflects the poll result.
			m_ok = ok;

			Env.WriteLine("Laser activation status: {0}", m_ok);

			return ok;
		}
		
		public override bool On() {
			bool ok = On(true);
			int trig = GetTrig();

			if (trig > 0)
				Env.WriteLine("Laser activation OK");
			else if (m_first)
				Env.WriteLine(" ---HW_WARNING--- First laser activation ERROR: trig = {0}", trig);
			else
				HWEnv.WriteErrorLine(" ---HW_WARNING--- Laser activation: trig = {0}", trig);

			// m_first is cleared only here, so the "first activation" wording applies until On()
			// without arguments has run once.
			m_first = false;
			return ok;
		}

		/// <summary>
		/// Returns -1 when the command fails, which also clears m_ok. Otherwise it returns 1 if bit
		/// 3 (value 8) of the reply is set, and 0 if not.
		/// </summary>
		public override int GetTrig() {
			int trig = Station.SendCmd("", CBUS_CMD.CCMD_SG_L, 0, 0);
			m_ok = trig >= 0;

			if (trig < 0)
				return -1;
			if ((trig & 8) == 0)
				return 0;			

			return 1;
		}
		

		public override int GetCBUSVal(Hashtable _hp, ICbusParameter c) {
			string cParamName = c.Name;

			Object h = _hp[c.FullName];
			Hashtable htRegulation = h as Hashtable;
			if (htRegulation != null) {
				bool bRegulation = (bool)htRegulation["Auto"];
				if (bRegulation) {
					int inp = 0;
					if (cParamName == "Q_P")
						inp = 0;
					else if (cParamName == "Q_L")
						inp = 3;
					else if (cParamName == "Q_M") 
						return Max_Q_L;

					int bits = 0;
					int par = Station.SendCmd("REGD", CBUS_CMD.REGD, 0, inp);
					if (par < 0)
						return -1;
					bits = par;
					par = Station.SendCmd("REGD", CBUS_CMD.REGD, 1, inp);
					if (par < 0)
						return -1;
					bits |= (par & 0xff) << 8;
					return bits;
				}
				else {
					return (int)c.GetValue();
				}
			}
			else {
				return (int)c.GetValue();
			}
		}

		protected virtual bool IsAboveThreshold(int q_l) {
			// Writes the candidate level at offset 4, reactivates the laser and checks the trigger
			// bit.
			Station.SetParam("S3DQ", 4, q_l);
			On(true);

			return GetTrig() > 0;
		}

		/// <summary>
		/// Binary search that relies on the trigger being monotone in Q_L: right always triggers
		/// and left never does. Both ends are probed first. If right does not trigger or left does,
		/// the loop is skipped and Max_Q_L is returned. For example, with 4095 and a threshold of
		/// 1000, the midpoints 2047 and 1023 trigger and 511 does not, narrowing until right=1000.
		/// Any failed command clears m_ok and yields -1.
		/// </summary>
		public virtual int GetQ_Lx() {
			int right = Max_Q_L;
			int left = 0;
			int middle = 0;
			bool rr = true;
			bool ll = false;
			bool mm = false;

			rr = IsAboveThreshold(right);
			ll = IsAboveThreshold(left);

			while (m_ok && right > left + 1 && rr && !ll) {
					middle = (right + left) / 2;
					mm = IsAboveThreshold(middle);
					if (mm) {
						right = middle;
						rr = mm;
					}
					else {
						left = middle;
						ll = mm;
					}
			}

			if ( m_ok )
				return right;
			return -1;
		}
	}


    public class FBLaser_3 : FBLaser_2G
    {
        private const int TriggerWait = 50;

        public override int Max_Q_L
        {
            get { return 0xffff; }
        }

        public FBLaser_3(CBUSStation stn)
            : base(stn)
        {
        }

        protected override bool IsAboveThreshold(int q_l)
        {
            Station.SetParam("S3DQ", 4, q_l);
            On(true);
            // The pause gives the trigger bit time to settle before it is read.
            System.Threading.Thread.Sleep(TriggerWait);
            return GetTrig() > 0;
        }
    }
}
