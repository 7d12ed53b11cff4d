/*
 * Implements the pan axis on a DSP motor with two encoders: ctr, exposed as the input encoder, and
 * OutputCtr, which supplies position, revolution count and the zero index. DoInitializeHardware
 * prepares both encoders and the DSP axis, and InitAxis then optionally searches for the index.
 * FindIndex either delegates to FindROTIND or, with Hall sensors, turns slightly more than one
 * revolution until the output revolution count changes; SetAzimuthIndex then records the zero
 * angle in ZeroPanIndex and sets the found flags. Parking and AbsPositionString build on that
 * angle, and DoMovePanTo moves along the shortest signed angle, repeating corrections until within
 * AzimuthPositioningAccuracy.
 */
using System;
using System.Text;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.RalvivikBridge; 

namespace melvania.sc.Deflection
{
	public abstract class FBDspAzimuthBase : FBDspMotor, IAzimuthAxis
	{


        /// <summary>
        /// When true, TryToCompletePass waits up to its timeout for the current movement; when
        /// false it returns true immediately.
        /// </summary>
        public bool CompletePass { get; set; }

        /// <summary>
        /// Degrees of the output encoder's zero mark. The constructor sets -500, the same value
        /// LocateZeroMarkF and LocateZeroMarkFun return on failure.
        /// </summary>
        public double ZeroPanIndex { get; set; }

        public bool ZeroPanIndexFound { get; set; }

        public bool GetZeroPanIndexFound()
        {
            bool q = ZeroPanIndexFound;
            LogAPI("GetZeroPanIndexFound() => {0}", q);
            return q;
        }

        public double GetZeroPanIndex()
        {
            double q = ZeroPanIndex;
            LogAPI("GetZeroPanIndex() => {0}", q);
            return q;
        }

		public IEncoder OutputCtr;
		/// <summary>
		/// When true, SetAzimuthIndex uses count 0 as the zero mark instead of ZeroCnt, and
		/// FindIndex hands the flag to the output encoder before a Hall search.
		/// </summary>
		public bool IDXH;
		
		/// <summary>
		/// Bounds the correction loop in DoMovePanTo: i runs from 0 to iNAT inclusive, so at most 6
		/// moves are made.
		/// </summary>
		const int iNAT = 5; 
		public override int GetStallCount()
		{
			return Contr.Rreg(188);
		}

	    /// <summary>
	    /// Seconds added to every GetTimeEstimate result.
	    /// </summary>
	    public double TimeCorr = 0.6;
		public bool ReturnAfterIndexSearch = true;
        /// <summary>
        /// Default tolerance in degrees for DoMovePanTo, exposed as AzimuthPositioningAccuracy.
        /// </summary>
        protected double dPosAcc = 0.2;
        public double SpeedScale = 10;      // for switching high/low speed
	    /// <summary>
	    /// Moves shorter than this many degrees always run at slow speed, whatever slow flag
	    /// DoMovementAzimuth receives.
	    /// </summary>
	    public double FastThreshold = 5;

		protected FBDspAzimuthBase(ModuleBase m, IEncoder _ctr, IEncoder ctrOutput): base(m,_ctr)
		{
			InitOrder   =   50;
			RoleName    =   "Azimuth";
			OutputCtr = ctrOutput;
            ZeroPanIndexFound = false;
            CompletePass = false;
            ZeroPanIndex = -500.0;
            SpeedFmt = "g6";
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


		public override void AppendAxisInfo(StringBuilder s)
		{
			s.AppendFormat(
				"Speed: {0} Pos: {1} RotSpeed: {2} RotPos: {3}",
				ActualSpeedRps(),
				EmbPos(),
				ActualInputSpeedRps(),
				InputPos()
				);
		}

		public double ActualInputSpeedRps()
		{
			return mot.GetActualInputSpeed();
		}

        public bool TryToCompletePass(int timeout)
        {
            LogAPI("TryToCompletePass({0})", timeout);
            bool q = true;
            if (CompletePass)
            {
                q = TryToWait(timeout);
            }
            LogAPI("TryToCompletePass => {0}", q);
            return q;
        }

		public int OutputEncCircle
		{
			get {return OutputCtr.EncCircle;}
		}

		public IEncoder AzimuthOutputEncoder
		{
			get
			{
				return OutputCtr;
			}
		}

		public IEncoder AzimuthInputEncoder
		{
			get
			{
				return ctr;
			}
		}

        /// <summary>
        /// Keeps the low 24 bits of the output count before scaling; for example, with EncCircle
        /// 4096 a count of 1024 gives 90 degrees. The result is not wrapped to one turn, so counts
        /// above EncCircle give angles above 360.
        /// </summary>
        public override double EmbPos()
		{
			int e= (int) OutputCtr.CurrentPosition & 0xffffff;
			return e * 360.0 / OutputCtr.EncCircle ;
		}


		/// <summary>
		/// EncoderPos, GetIndexCount and EncCircle all report the output encoder, while ctr stays
		/// the input-side encoder.
		/// </summary>
		public override int EncoderPos {get {return (int)OutputCtr.CurrentPosition; } }


		public override int GetIndexCount()
		{
			return OutputCtr.NRevol();
		}

		public override int EncCircle
		{
			get {return OutputCtr.EncCircle;}
		}

		public int InputEncCircle
		{
			get {return ctr.EncCircle;}
		}

		public double InputPos()
		{
			// Same 24-bit masking and degree scaling as EmbPos, but on the input encoder.
			int e = (int) ctr.CurrentPosition & 0xffffff;
			return e * 360.0/ ctr.EncCircle ;
		}

		public override string Id
		{
			get
			{
				return "FBDspAzimuthMotor";
			}
		}


		public override void  DoInitializeHardware()
		{

			try 
			{
				if (Contr == null) 
				{
					string s = "Null Dsp Controller during InitHardware for DspAzimuth";
					HWEnv.WriteLine(s);
					throw new Exception(s);
				}

                // Encoders are set up before mot is created, and Setup runs before InitAxis. Only
                // the output encoder receives Contr.AzimuthSim. Any exception is logged with its
                // stack trace and rethrown unchanged.
                ctr = InitEncoder(ctr, null);

                OutputCtr = InitEncoder(OutputCtr, Contr.AzimuthSim);

				mot = DspAxis.MakeAzimuthWithInput(Contr, GearBox);
				if (mot == null) 
				{
					string s = "Null mot during InitHardware for DspAzimuth";
					HWEnv.WriteLine(s);
					throw new Exception(s);
				}

				// Exceptions here are logged and passed on to the caller.
				Setup();

                InitAxis();
			}
			catch (Exception ex)
			{
                HWEnv.WriteLine("Exception in InitHardware {0} ", ex.Message);
                HWEnv.WriteErrorLine(ex.StackTrace);
                throw;
			}
		}

        /// <summary>
        /// Some axis need index, initiate at this stage
        /// </summary>
		public override void InitAxis() 
		{
			// Fails only when an index search was requested, did not succeed and IgnoreInitError
			// is false.
			bool ok = false;
            if (FindIndexOnInit)
            {
                if (FindAxisIndex(true)) 
					ok = true;
            }
            else
            {
                ok = true;
            }

			if (!ok && !IgnoreInitError) 
			{
				throw new ApplicationException("Motor initalization failed for " + Name);
			}
		}

		public override void LogPosAxis()
		{
			HWEnv.WriteLine( "DSP Azimuth Rotor position: {0:F3}, status: {1}", InputPos(), StatusString(LastStatus));
		}

		#region Azimuth

		public double LocationShift
		{
			get
			{
				// Angle spanned by 8 output counts; for example, EncCircle 4096 gives 8/4096·360 ≈
				// 0.70 degrees.
				return 8.0/OutputEncCircle * 360.0;
			}
		}

		public double AzimuthPositioningAccuracy
		{
			get {return dPosAcc;}
			set
			{
				LogAPI("AzimuthPositioningAccuracy = {0}", value);
				dPosAcc = value;
			}
		}

		#endregion

		public override double GetMinSpeed()
		{
			return MinSpeed;
		}

		public override void Start(double rps)
		{
            // Speed-driven continuous rotation is not offered on this axis; the call is routed to
            // NotForAzimuth.
            NotForAzimuth();
		}

		public override void LogStateInfo()
		{
			LogStateInfo(true);
		}

        public override double LocateZeroMark()
        {
            LogAPI("LocateZeroMark()");
            double q = LocateZeroMarkF(false);
            LogAPI("LocateZeroMark => {0}", q);
            return q;
        }

		public virtual void SetZeroPositionEx()
		{
            LogAPI("SetZeroPositionEx()");
            IEncoder ec = AzimuthOutputEncoder;
            // Shifts the stored zero index by the current output angle before resetting the
            // position; for example, ZeroPanIndex 10 at 30 degrees becomes -20, then 340.
            double azp = ec.CurrentPosition * 360.0 / OutputEncCircle;
            ZeroPanIndex -= azp;
            if (ZeroPanIndex < 0) ZeroPanIndex += 360.0;
            SetZeroPosition(); 
		}

		public void StartAzimuthRelative(double relAngle, double _speed, double _acc)
		{
			LogAPI("StartAzimuthRelative({0:F3}, {1:F4} {2:F5})", relAngle, _speed, _acc);
			// Positioning mode is switched off for a relative start, whereas DoMovePanTo enables
			// it for its correction loop.
			SetPositioningMode(false);
			StartMovementRelative(relAngle, _speed, _acc);  
		}

        public bool MovePanTo(double _ang)
        {
            LogAPI("MovePanTo({0:F2})", _ang);
            bool ret = DoMovePanTo(_ang);
            LogAPI("MovePanTo => {0}", ret);
            return ret;
        }

		public bool DoMovePanTo(double _ang)
		{
			// Emulation mode reports success without moving. The m_InAxisIndexSearch guard below
			// stops a MovePanTo issued from inside FindIndex from starting a nested search.
			if (HWDebugging.EmulationMode) return true;

			// If you don't want to find index first. Nice on regular startup, 
			// and we are to find the index eventually anyway, so why not.
			// You still can call find index during the park procedures.
			if (!m_InAxisIndexSearch) FindAxisIndex(true);  
		
			PowerUpInit();

			// positioning using error called when seeking instrument intial position
			// It assumes that errors not less than specified are ok; 
			// It doesn't need a lot of accuracy, 
			// since it is very relative, in terms of measurements anyway
			bool ok = false;
			double acc = AzimuthPositioningAccuracy;

			// This is to compensate for the fact that
			// azimuth drive moves precisely but citcumstance of the transporter horizontal 
			// position may not be precisely in line with the drive position. 
			// Therefore, in Surface position we do it twice.
			int i = -1;
			double p = this.GetPos();
			double d0 = _ang - p;
			// Wraps the error to [-180, 180] so the axis turns the short way: from 350 to 10, d0 =
			// -340, Math.Round(-0.944) = -1, giving +20.
			d0 -= (Math.Round(d0 / 360) * 360);
			if (Math.Abs(d0) < acc)
			{
				HWEnv.WriteLine("Move Pan To NOOP, position within accuracy");
				return true;
			}

			// The finally block switches positioning mode off again even when a move throws.
			SetPositioningMode(true);
			try
			{
				bool slow = false;
				// The first move is fast unless it is under FastThreshold, and every later
				// correction is slow. The error is re-measured and re-wrapped after each move.
				for (i = 0; i <= iNAT; i++)
				{
					HWEnv.WriteLine("Move Azimuth from position {0:F3} degrees to position of {1:F3} slow={2}", p, _ang, slow);
					DoMovementAzimuth(d0, slow);
					slow = true;

					d0 = _ang - GetPos();
					d0 -= (Math.Round(d0 / 360) * 360);
					
					if (Math.Abs(d0) < acc)
					{
						ok = true;
						HWEnv.WriteLine("Achieved the accuracy in {0} steps; error {1:F3} degrees", i, d0);
						break;
					}
				}

			}
			finally
			{
				if (!ok) 
				{
					// After an exhausted loop, i equals iNAT + 1, that is 6.
					HWEnv.WriteLine("Failure to achieve the accuracy in {0} steps; error {1:F2} degrees", i, d0);
				}
				SetPositioningMode(false);
			}

			return ok;
		}

		public void DoMovementAzimuth(double ang, bool slow) 
		{

			double _aa = Math.Abs(ang);
			if (_aa < this.FastThreshold)
			{
				DoMovementStepAzimuth(ang, true);
				return;
			}
			DoMovementStepAzimuth(ang, slow);
		}

		public void DoMovementStepAzimuth(double ang, bool slowly)
		{
			double speed = ReturnSpeed;
			if (slowly)
			{
				// With the default SpeedScale of 10, a ReturnSpeed of 0.5 becomes 0.05 for slow
				// steps.
				speed = speed / SpeedScale;
			}
			
			HWEnv.WriteLine("Movement step: {0:F3} deg, speed {1} {2}", ang, SpeedStr(speed), slowly ? "slow" : "fast");


			MoveBy(ang, speed, AccelerationRps); 

		}


		public double LocateZeroMarkFun(bool qret)
		{
			LogAPI("LocateZeroMarkFun({0})", qret);
			bool found = FindAxisIndex(true);
			if (!found)
				return -500; 
			double s = LocateZeroMarkF(qret); 
			LogAPI("LocateZeroMarkFun => {0}", s);
			return s;
		}

		public override bool FindIndex()
		{
            // Serialized on this object. The flag set here makes a nested MovePanTo skip its own
            // index search, and the finally block clears it on every exit. An index already found
            // returns true without moving.
            lock (this)
            {
                try
                {
                    this.m_InAxisIndexSearch = true;
                    if (m_IndexFound)
                        return true; 
                    ClearAngDiag();
                    if (!HallSensorPresent)
                    {
                        LogPosIdx("FindIndex start, not using Hall sensors");
                        // Without Hall sensors the search is FindROTIND's, and success records the
                        // zero angle.
                        bool qres = FindROTIND();

                        if (qres)
                            SetAzimuthIndex();

                        if (qres)
                        {
                            LogPosIdx("FindIndex done");
                        }
                        else
                        {
                            LogPosIdx("FindIndex failed");
                        }

                        return qres;
                    }

                    LogPosIdx("FindIndex start using Hall sensors");
                    AzimuthOutputEncoder.SetIDXH(IDXH);
                    // The revolution count and angle are taken before the search. The count shows
                    // whether an index was crossed, and the angle is where the axis returns when
                    // ReturnAfterIndexSearch is false.
                    int nr_old = AzimuthOutputEncoder.NRevol();
                    double rpos = GetPos();
                    bool cancelled;
                    int nr_new = LookForIndexOrStop(nr_old, out cancelled);
                    LogPosIdx("FindIndex end");

                    // Status bit mask 4 stands for the DSP's own index detection. The index is
                    // accepted only when this bit is set and the FPGA revolution count also
                    // changed.
                    bool phi = ((int)GetStatus() & 4) != 0;

                    if (nr_new == nr_old || !phi)
                    {
                        LogPosIdx("after Azimuth index search failure");
                        DumpRegisters("after Azimuth index search failure", true);
                        HWEnv.WriteLine("**** Azimuth index search failed");
                        HWEnv.WriteErrorLine("**** Azimuth index search failed");
                    }
                    else
                    {
                        LogPosIdx("after Azimuth index search done");
                    }
                    if (nr_new != nr_old)
                    {
                        if (phi)
                        {
                            EnableIndex();
                            DisableHall();
                            SetAzimuthIndex();
                        }
                        else
                        {
                            HWEnv.WriteLine("***DSP {0}: FPGA NRot changed from {1} to {2}, but DSP has not detected index", RoleName, nr_old, nr_new);
                        }
                    }
                    else
                    {
                        HWEnv.WriteLine("***DSP {0}: FPGA NRot remained unchanged ({1}), {2} detected index", RoleName, nr_new, phi ? "but DSP has" : "DSP has not");
                    }

                    if (!cancelled && !ReturnAfterIndexSearch)
                    {
                        mot.SetSpeed(ReturnSpeed * MaxSpeed);
                        MovePanTo(rpos);
                    }

                    if (cancelled) eCancel.Set();
                    // Returns ZeroPanIndexFound, which within this class only SetAzimuthIndex sets
                    // to true.
                    return ZeroPanIndexFound;
                }
                finally 
                {
                    this.m_InAxisIndexSearch = false;
                }
            }

		}

		public double LocateZeroMarkF(bool qret) 
		{
			bool found = FindAxisIndex(true);
			if (!found)
            {
                this.ZeroPanIndexFound = false;
				return -500; 
            }

			return ZeroPanIndex; 
		}


        public void SetAzimuthIndex()
        {
            // Converts the zero count to degrees, for example 1024 of 4096 gives 90. When a
            // deflection scan module exists, it also receives the angle scaled by a fixed factor
            // to an integer.
            uint zero = IDXH ? 0 : AzimuthOutputEncoder.ZeroCnt();
            ZeroPanIndex = zero * 360.0 / OutputEncCircle;

            IDeflectionScan dev = Scan.Modules.DeflectionSystem();
            if (dev != null)
            {
                dev.MEncoderData.ZeroPanIndex = (int)(ZeroPanIndex * 745654.04444444445) ;
            }
            ZeroPanIndexFound = true;
            m_IndexFound = true;
        }

		protected int LookForIndexOrStop(int n_old, out bool _cancelled)
		{
			int nr_new = n_old;
			_cancelled = false;
			// Slightly more than one full turn, so the output revolution counter should change
			// during the move.
			double movelen = StartMovementRelative(362, ReturnSpeed * MaxSpeed, Acceleration);
			Sleep(250);

			try
			{
				HWEnv.WriteLine("DSP Azimuth: looking for index. Old counter: {0}", n_old);
				// The cast truncates before the multiplication: movelen 3.0 gives (int)3.3 = 3,
				// then 300 polls of about 10 ms each.
				int n = (int) (movelen*1.1)*100;
				for (int i=0; i<n; i++)
				{
					nr_new = AzimuthOutputEncoder.NRevol();

					// Cancellation stops the axis and returns the count read so far, with
					// _cancelled set.
					_cancelled = TrySleep(10);
					if (_cancelled)
					{
						Stop();
						return nr_new;
					}
					bool qMoving = !MovementCompleted();
					nr_new = AzimuthOutputEncoder.NRevol();
					if (!qMoving)
					{
						HWEnv.WriteLine("DSP Azimuth: looking for index. Stopped. new counter {0}", nr_new);
						return nr_new;
					}
					if (nr_new != n_old)
					{
						// Once the count changes, index detection replaces Hall detection and the
						// driver is switched off; then a 0.5 degree move is started and
						// immediately stopped.
						EnableIndex(); 
						DisableHall(); 
						DriverOff();
						Sleep(10);
						StartMovementRelative(0.5, ReturnSpeed*MaxSpeed, Acceleration);
						Stop();
						HWEnv.WriteLine("DSP Azimuth: looking for index. Index found. New counter {0}, rotating: {1}", nr_new, qMoving);
						return nr_new;
					} 
				} // end of for loop
				HWEnv.WriteErrorLine("movement completion time-out while looking for index");
			}
			catch (Exception ex)
			{
				// Errors are logged, not thrown. The caller judges success only from nr_new and
				// the DSP status bit.
				HWEnv.WriteErrorLine("exception while looking for index: {0}", ex.Message);
			}

			return nr_new;
		}

		private void FastRelMove(double rpos)
		{
			double speed = ReturnSpeed * MaxSpeed;
			double movelen = StartMovementRelative(rpos, speed, AccelerationRps);
			CompleteMovement(movelen);
		}


		public bool ParkScanner()
		{
			LogAPI("ParkScanner()");
			bool ret = DoParkScanner();
			LogAPI("ParkScanner => {0}", ret);
			return ret;
		}

		public bool DoParkScanner()
		{
			// Parking needs the zero index, so an unknown index is searched first, and a -500
			// result aborts.
			if (!ZeroPanIndexFound)
			{
				double val = LocateZeroMarkF(false);  
				if (val <= -500)
				{
					Env.WriteLine("Failed to locate zero mark - can not park");
					HWEnv.WriteErrorLine("Failed to locate zero mark - can not park");
					return false;
				}
			}
			double ppos = ZeroPanIndex + ParkingPosition;
			if (Rotating())
			{
				StopWait();
			}

			double ep = GetPos();
			HWEnv.WriteLine("Parking requested. Emb {0:F3}, User: {1:F3}",
				ep, ep - 360 * Math.Floor(ep / 360 ) ); 
			// ZeroPanIndex + ParkingPosition is wrapped to [-180, 180]; for example, 300 + 100 =
			// 400 becomes 40.
			ppos -= (Math.Round(ppos / 360) * 360); 
			
			DoMovePanTo(ppos);
			return true;
	
		}

		public string AbsPositionString
		{
			get
			{
				string s = "--.-";
				if (ZeroPanIndexFound)
				{
					// Position relative to the zero index, wrapped to [0, 360) by Floor: position
					// 10 with ZeroPanIndex 350 gives -340, then 20.0.
					double p = GetPos() - ZeroPanIndex;
					p -= Math.Floor(p / 360) * 360 ;
					s = string.Format("{0:F1}", p);
				}
				LogAPI("AbsPositionString: {0}", s);
				return s; 
			}
		}

		public override double stopSpeedLimit
		{
			get
			{
				return 0.0001;
			}
		}

		#region Units

		public double GetTimeEstimate(double lseg, double speed)
		{
			LogAPI("GetTimeEstimate({0}, {1})", lseg, speed);
			double acc = AccelerationRps;
			double corr = TimeCorr;

			HWEnv.WriteLine("Pan: speed={0} rps ({1:g6} degrees/s), acceleration={2} rps/s2 ({3:g6} degrees/s2)",
				SpeedStr(speed), speed*360.0,
				SpeedStr(acc), acc*360.0 );

			// s1 is the time to reach speed and le1 is the cruise-only time for lseg degrees. When
			// le1 ≥ s1 the profile is trapezoidal and takes le1 + s1. Otherwise it is triangular
			// and takes 2·sqrt(revolutions/acc). For example, lseg 720, speed 1, acc 2 give s1 0.5
			// and le1 2, so 2.5 s plus TimeCorr 0.6 = 3.1 s.
			double s1 = speed/acc;
			double le1 = lseg / (speed * 360.0);
			double time;
			if (le1 >= s1)
			{
				time = le1 + s1 ;
			}
			else
			{
				time = 2.0 * Math.Sqrt(lseg/360.0/acc);
			}
			time = time + corr;

			HWEnv.WriteLine("Pan: angle={0:f3} deg, est.time={1:f2} sec", lseg, time); 
			LogAPI("GetTimeEstimate => {0}", time);
			return time;
		}
		#endregion
	}
}
