/*
 * Simulates a rotary axis and its encoder in software. MotorModel integrates constant-acceleration
 * profiles, with velocities in revolutions per second, acceleration in revolutions per second
 * squared, and angles in degrees. Each new command first samples the model at the current moment
 * and then restarts the profile from that angle and velocity. EncoderSim answers IEncoder calls:
 * hardware-related members do nothing or return zero. When Sim is set, position and revolution
 * count come from the model's angle at the moment of reading, so reading them also advances the
 * model.
 */
using System;
using melvania.lib.Interfaces;
using melvania.lib.Gen;

namespace melvania.sc.Deflection
{

	public class EncoderSim : IEncoder {
		public int val;
		public int nrev;
		public MotorModel Sim;
		/// <summary>
		/// A negative value means no sample has been taken yet, so the first CheckAngle only
		/// records the angle and counts no revolution.
		/// </summary>
		public double prevangle = -1;
		
		private readonly string m_Name = "";
		private readonly int m_channel;
		protected readonly uint m_EncoderCount;
		protected readonly ushort 	XilDivider; 
		protected readonly bool DataPacketsEnable = true;
		protected readonly bool EnableIndex;
		public uint GearBox = 1;		// =  MotorDividerRatio / EncDividerRatio (for sim = 1)
		protected readonly double EncoderDivider = 1; 		// for sim = 1
		protected readonly bool m_hasSecondEncoderReadhead;
		protected readonly double _tmlCircle;		// MotorDividerRatio * Encoder_Circle / EncDividerRatio (for sim = MotorDividerRatio)
         
        /// <summary>
        /// With a model attached, degrees are converted to counts and rounded. For example, 90°
        /// with 4000 counts per revolution gives 1000.
        /// </summary>
        public uint CurrentPosition {
            get
            {
                if (Sim != null) {
                    double a = CheckAngle();
                    return (uint) Math.Round(a * CountsPerRevolution / 360);
                } else {
            	    return (uint)val;
                }
            }
        }

		/// <summary>
		/// Advances the model to the current time before reading it. Every position read therefore
		/// updates prevangle and may bump nrev.
		/// </summary>
		protected double CheckAngle() {
			Sim.Now();
			double a = Sim.Angle;
			if (prevangle >= 0) {
				CountRev(prevangle, a);
			}
			prevangle = a;
			return a;
		}
		
		/// <summary>
		/// Counts a crossing of 0° between two samples. Forward case: with d = 15 and a = 5, a &lt;
		/// d holds. Backward case: with d = -15 and prev = 5, prev &lt; -d holds. Both directions
		/// increment nrev, modulo 16.
		/// </summary>
		protected void CountRev(double prev, double a) {
			double d = MotorCalc.ShortAnglePath(a, prev);
			if ((d > 0 && a < d) || (d < 0 && prev < -d)) {
				nrev = (nrev + 1) % 16;
			}
		}
		
		public void Reset()
		{
			ZeroCounter();
		}

		public uint CountsPerRevolution {
			get { return m_EncoderCount; }
		}

		public void InitializeHardware() {}

		public void ZeroCounter() {
 			val = 0;
		}

		public void ZeroCounter2() {
			ZeroCounter();
			ZeroCounter();
		}

		public string Name { 
			get { return m_Name; }
		}

		public double TmlCircle { 
			get { return _tmlCircle; }
		}

		public int EncCircle { 
			get { return (int)CountsPerRevolution; }
		}
		public void CheckIndexError(string _ax) {
		    int x = Ecnt();
		}
        /// <summary>
        /// Samples the model first when one is attached, so the count includes crossings up to now.
        /// </summary>
        public int NRevol() {
			if (Sim != null) {
				CheckAngle();
			}
			return nrev;
		}

		public int Ecnt() { return 0; }
		
		public bool HasSecondEncoderReadhead { get {return m_hasSecondEncoderReadhead; }}
		
        public uint CurrentPosition2 { get { return 0;}}
        
		/// <summary>
		/// Converts counts back to degrees, so the result is quantized to one count. For example,
		/// 1000 of 4000 gives 90.
		/// </summary>
		public double GetPosition() {		// in degrees
			return (double)CurrentPosition * 360 / m_EncoderCount;
		}
		
		public double GetPosition2() {
			return (double)CurrentPosition2 * 360 / m_EncoderCount;
		}

		public uint ZeroCnt() {return 0;}
		
		public void SetIDXH(bool x) {}
		
		public uint MROT() {return 0;
		}
		
		public EncoderSim(CommonEncoderParameters encPar)
		{
            m_channel               = encPar.Channel;
            m_EncoderCount          = encPar.EncCircle;
            XilDivider              = encPar.XilDivider;
            m_Name                  = encPar.Name;
			EnableIndex             = encPar.EnableIndex;
			DataPacketsEnable       = encPar.DataPacketsP;
			m_hasSecondEncoderReadhead = encPar.SecondaryEncoderEnabled;
            EncoderDivider          = encPar.EncoderDivider;
            GearBox                 = (uint)encPar.GearBox;
            // With GearBox 1, EncCircle 4000 and EncoderDivider 1, this gives 4000.
            _tmlCircle              = (encPar.GearBox * encPar.EncCircle) / encPar.EncoderDivider;
        }


        /// <summary>
        /// Returns the constructor's inputs, with GearBox as the uint stored in the field and
        /// TmlCircle as computed there.
        /// </summary>
        public CommonEncoderParameters GetParameters()
        {
            CommonEncoderParameters par = new CommonEncoderParameters();
            par.XilDivider      = XilDivider;
            par.EncoderDivider  = EncoderDivider;
            par.TmlCircle       = _tmlCircle;
            par.SecondaryEncoderEnabled = m_hasSecondEncoderReadhead;
            par.EncCircle       = m_EncoderCount;
            par.Channel         = m_channel;
            par.Name            = m_Name;
            par.EnableIndex     = EnableIndex;
            par.DataPacketsP    = DataPacketsEnable;
            par.GearBox         = GearBox;
            return par;
        }
        
        public int MChannel { get { return m_channel; } }
        public bool HardwareIndexEnabled { get { return EnableIndex; } }
        public void ClrIndexError() {}
        public UInt64[] DiagRead() { return new UInt64[] { 0, 0 }; }
        public void DiagClear() {}
	}
	
	public class MotorModel {
		public double Angle;
		public double Vel;
		public double Path;
		public ModelState State;	// last state computed by AtTime
		public DateTime Time0 = DateTime.Now;
		
		// internal members
		public double TVel;			// target velocity
		public double Acc;			// acceleration
		public double Travel;		// destination angle
		public ModelMovement Movement;		// last command executed by AtTime
		public double Angle0;
		public double Vel0;
		
		public MotorModel() {}

		/// <summary>
		/// Now() must run first so Angle and Vel reflect the old movement at this instant. They
		/// then become Angle0 and Vel0, and Time0 is reset last, so the new profile starts at t = 0
		/// from that state.
		/// </summary>
		public void Move(ModelMovement cmd) {
			Now();
			Env.WriteLine("MotorModel Move: {0} (was {6}), Angle0: {1}, Angle: {2}, Vel0: {3} Vel: {4}, State: {5}", cmd, Angle0, Angle, Vel0, Vel, State, Movement);
			Angle0 = Angle;
			Vel0 = Vel;
			Movement = cmd;
			Time0 = System.DateTime.Now;
		}

		/// <summary>
		/// vel is signed to give the direction. TVel and Acc are assigned after Move because Move
		/// still evaluates the previous movement with the old values.
		/// </summary>
		public void Run(double vel, double acc) {
			if (vel == 0) 
				throw new ArgumentOutOfRangeException("vel", vel, "Non-zero velocity required");
			if (acc <= 0) 
				throw new ArgumentOutOfRangeException("acc", acc, "Positive acceleration required");
			Move(ModelMovement.Run);	
			TVel = vel;
			Acc = acc;
		}

		/// <summary>
		/// vel is a magnitude; the direction comes from the sign of rpos.
		/// </summary>
		public void MoveBy(double vel, double acc, double rpos) {
			if (vel <= 0) 
				throw new ArgumentOutOfRangeException("vel", vel, "Positive velocity required");
			if (acc <= 0) 
				throw new ArgumentOutOfRangeException("acc", acc, "Positive acceleration required");
			Move(ModelMovement.Goto);	
			TVel = vel;
			Acc = acc;
			Travel = rpos;
		}
		
		public void Stop(double acc) {
			if (acc <= 0) 
				throw new ArgumentOutOfRangeException("acc", acc, "Positive acceleration required");
			Move(ModelMovement.Stop);
			Acc = acc;
		}

		public void NoMovement() {
			Move(ModelMovement.None);
		}

		public void Now() {
			AtAbsTime(System.DateTime.Now);
		}

		public void AtAbsTime(DateTime tm) {
			AtRelTime((tm - Time0).TotalSeconds);
		}

		/// <summary>
		/// t is seconds since Time0. Path is relative to Angle0, and the result is folded through
		/// Norm360.
		/// </summary>
		public void AtRelTime(double t) {
			switch (Movement) {
				case ModelMovement.None:
					Vel = 0;
					State = ModelState.Stop;
					break;
				case ModelMovement.Run:
					ChangeSpeedAt(t, TVel, Vel0);	// both TVel and V0 may be negative!
					break;
				case ModelMovement.Stop:
					ChangeSpeedAt(t, 0, Vel0);
					break;
				case ModelMovement.Goto:
					if (Vel0 != 0)
						throw new ApplicationException( "Non-zero initial velocity not supported when moving to relative position");
					GotoAt(t);
					break;
			}
			Angle = MotorCalc.Norm360(Angle0 + Path);
		}

		/// <summary>
		/// Works on magnitudes and restores the sign at the end. Example with v0 = 0, v = 2 and Acc
		/// = 4: ta = 0.5 s. At t = 0.25, Vel = 1 and Path = 45°. At t = 1, Path = (0.5 + 1) × 360 =
		/// 540°.
		/// </summary>
		public void ChangeSpeedAt(double t, double v, double v0) {
			if ((v < 0 && v0 > 0) || (v > 0 && v0 < 0)) 
				throw new ApplicationException("Changing direction of rotating axis not supported");
			bool neg = false;
			if (v < 0 || v0 < 0) {
				neg = true;
				v = Math.Abs(v);
				v0 = Math.Abs(v0);
			}
			double dv = v - v0;
			double ta = Math.Abs(dv) / Acc;	// acceleration time
			double a = MotorCalc.WithSign(Acc, dv);
			if (t <= ta) {
				Vel = v0 + a * t;
				Path = (v0 + a * t/ 2) * t * 360;
				State = a >= 0 ? ModelState.Acc : ModelState.Dec;
			} else {
				Vel = v;
				Path = (ta * (v0 + v) / 2 + (t - ta) * v) * 360;
				State = v == 0 ? ModelState.Stop : ModelState.Run;
			}
			if (neg) {
				Path = -Path;
				Vel = -Vel;
			}
		}

		/// <summary>
		/// Trapezoid profile over |Travel|, falling back to a triangle when the distance is too
		/// short to reach TVel. Example with TVel 2, Acc 4 and Travel 180: phi_a starts at 180, so
		/// phi_rotating would be -180. The triangle branch then sets phi_a = 90, ta ≈ 0.354 and Vm
		/// ≈ 1.41. With Travel 720 instead, tr = 0.5 s and the move ends at 1.5 s.
		/// </summary>
		public void GotoAt(double t) {
			double ta = TVel / Acc;
			double phi_a = TVel / 2 * ta * 360;
			double phi_total = Math.Abs(Travel);
			double phi_rotating = phi_total - 2 * phi_a;
			double Vm = TVel;		// maximum velocity
			if (phi_rotating < 0) {	// not reaching target velocity
				phi_rotating = 0;
				phi_a = phi_total / 2;
				ta = Math.Sqrt(2*phi_a/360/Acc);
				Vm = ta * Acc;
			}
			double tr = phi_rotating / 360 / TVel; // time of rotating
			if (t < ta) {
				Vel = Acc * t;
				Path = (Vel / 2) * t * 360;
				State = ModelState.Acc;
			} else if (t <= ta + tr) {
				Vel = Vm;
				Path = phi_a + (t - ta) * Vel * 360;
				State = ModelState.Run;
			} else if (t <= ta + tr + ta) {
				double tm = t - ta - tr;
				Vel = Vm - Acc * tm;
				Path = phi_a + phi_rotating + (Vm + Vel) / 2 * tm * 360;
				State = ModelState.Dec;
			} else {
				Vel = 0;
				Path = phi_total;
				State = ModelState.Stop;
			}
			// Every branch above computes Path as a non-negative magnitude, so Travel supplies the
			// direction only here.
			Path = MotorCalc.WithSign(Path, Travel);
		}
	}
}
