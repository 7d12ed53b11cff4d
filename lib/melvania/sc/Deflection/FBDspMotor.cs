/*
 * Drives one motor axis through a DSP controller register interface and reads its position from a
 * separate encoder. Register writes (`Wreg`), commands and status polling go through the `mot`
 * axis object, and the shared `Contr` controller handles global status, errors and register dumps.
 * Most operations follow the same path: wait until the axis reports READY, clear errors, send a
 * command, then poll status through `DoWaitFor` until a predicate holds. Status-polling predicates
 * store the last status read in `LastStatus`, which later error checks reuse. An index search runs
 * before most moves, and `m_InAxisIndexSearch` keeps that search from starting again while it is
 * already running.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using melvania.sc.HWCore;
using melvania.sc.DspInfo;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.Deflection
{
	public abstract class FBDspMotor  : FBMotorAxis
	{
		/// <summary>
		/// Used in three places: as the default wait in seconds for `CompleteMovement`, as the
		/// threshold (half of it, 5) for the Hall correction in `EnableHall`, and doubled (20 s) as
		/// the fixed part of the movement timeout in `PrepareToMove`.
		/// </summary>
		const double HallPeriod = 10;

        public FBDspController Contr;
        /// <summary>
        /// Static, so one setting covers every instance; when set, `InitAxis` does not throw after
        /// a failed index search.
        /// </summary>
        public static bool IgnoreInitError;

		public int GearBox = 1;

        /// <summary>
        /// Each key must be the name of an `RM` member, because `Setup` converts it with
        /// `Enum.Parse`; any other key throws there. Values go to `Contr.SetupRegister`.
        /// </summary>
        public Dictionary<string, object> MotorSetup;
        public System.String RoleName = "";

        public string SpeedFmt = "F5";

        /// <summary>
        /// Number of times `StartMovementRelative` may send RUN again after the movement fails to
        /// start.
        /// </summary>
        public int StartMovementAttempts = 5;

        /// <summary>
        /// A negative value leaves the PHASE4 register untouched in both `Setup` and `InitAxis`.
        /// </summary>
        public int PhaseOffset;

        public bool HallSensorPresent;

        /// <summary>
        /// Zero means the HALLMAP register is not written in `Setup`.
        /// </summary>
        public int HallMap;

        public IEncoder ctr;

        [Obsolete]
        public int ResetTime;
        public bool SpeedMode;
		/// <summary>
		/// Read nowhere in this class.
		/// </summary>
		public bool UseIndexMarkCapture;
		// detect index past marks using capture function in encoder
		public DspAxis mot;
		/// <summary>
		/// Filled in as a side effect by `StatusReadyOrFail`, `StatusStop` and
		/// `StatusNotInMovement`; callers such as `CheckCompletion` and `CompleteMovement` check
		/// this stored value instead of reading the status again.
		/// </summary>
		public ST LastStatus;
		/// <summary>
		/// Set in `Setup` when the setup register numbered 65 is written; a value that is not a
		/// boxed `double` makes the cast throw, and the catch then sets 0.
		/// </summary>
		protected double m_HallCor = 0;
		/// <summary>
		/// Starts at 0, so a zero status is not printed the first time `ShowStatus` sees it.
		/// </summary>
		ST m_lastShownStatus = 0;
		public double FreeDeceleration = 1;
        public bool UseMotionStatus;

        /// <summary>
        /// Tolerance in degrees used by `SpeedModeMoveTo` to decide that the deceleration position
        /// has been reached.
        /// </summary>
        public double postolerance = 2;

        /// <summary>
        /// Read by `FindAxisIndex` and by `FindDeflectionIndexes` on the controller's mirror and
        /// azimuth axes; `FindAxisIndex` clears it when the search throws.
        /// </summary>
        public bool m_IndexFound;

        public int ExtendedTimeout = 5;  // use additional 0.5 secs after timeout
        protected bool posmode=true;

        /// <summary>
        /// True only while `FindDeflectionIndexes` runs; while it is set, `MoveBy` and the
        /// `SpeedUp` methods skip their own index search, so a move made during the search does not
        /// start another search.
        /// </summary>
        protected
		bool m_InAxisIndexSearch;
		// look for correct starting position before moving

        #region FBDspMotor abstract interface

        public abstract void DoInitializeHardware();

		public abstract void LogStateInfo();

        public abstract int GetIndexCount();

		public abstract void LogPosAxis();
        #endregion

        #region Find Index

        public abstract bool FindIndex();

        #endregion

        #region FBDspMotor implementation

        /// <summary>
        /// The encoder is stored as passed. `TargetingSpeed` is a fraction that `TargetingSpeedRps`
        /// multiplies by `MaxSpeed`.
        /// </summary>
        protected FBDspMotor(ModuleBase m, IEncoder _ctr)
            : base(m)
        {
            ctr = _ctr;
            TargetingSpeed = 0.05;
            ReturnSpeed = 0.5;
            RotationAccuracy = 10;


            // Default settings for motors
            InitInEmulationMode = true;

        }

        #region IMotor implementation

        /// <summary>
        /// The encoder given to the constructor; every position in this class comes from it, not
        /// from the DSP.
        /// </summary>
        public override IEncoder Encoder { get { return ctr; } }

        public override int EncCircle
        {
            get { return ctr.EncCircle; }
        }


        /// <summary>
        /// Logs every state query through `LogAPI`; `DoGetState` gives the same result without
        /// logging.
        /// </summary>
        public override MotorState GetState()
        {
            MotorState state = DoGetState();
            LogAPI("GetState() => {0}", state);
            return state;
        }

        /// <summary>
        /// The checks run in order: Blocked first, then any of FAIL, CURLIM, VLIM or VMAX gives
        /// Error, and only a clean status is split into On (RUN clear) or Run.
        /// </summary>
        public MotorState DoGetState()
        {
            if (Blocked)
                return MotorState.Blocked;
            ST st = GetStatus();
            if ((st &ST.FAIL)!=0)
                return MotorState.Error;
            if (((st & ST.CURLIM) != 0))
                return MotorState.Error;
            if (((st & ST.VLIM) != 0))
                return MotorState.Error;
            if (((st & ST.VMAX) != 0))
                return MotorState.Error;
            if ((st & ST.RUN) == 0)
                return MotorState.On;
            return MotorState.Run;
        }

        /// <summary>
        /// Reports the hardware as present every time, without touching the device.
        /// </summary>
        public override bool CheckHardwarePresence()
        {
            // This is workaround, will not work for "m_bIgnoreInitError" cases, created complete confusion in setting of  readyness
            FBHardwarePresent = true;
            return FBHardwarePresent;
        }
        #endregion

        #region Logging

        /// <summary>
        /// Scans the 32 bits from the most significant down, so names appear highest bit first and
        /// are joined with "+". A set bit with no matching enum name shows as "?". For example, a
        /// value with two named bits gives "HIGH+LOW", and zero gives "[]".
        /// </summary>
        public static string FlagsToStr(System.Type et, uint v)
        {
            if (v == 0)
                return "[]";
            StringBuilder b = new StringBuilder();
            uint i = 0x80000000;
            for (int k = 0; k < 32; k++)
            {
                if ((v & i) != 0)
                {
                    string n = Enum.GetName(et, i);
                    if (null == n)
                        n = "?";
                    if (b.Length > 0)
                        b.Append("+");
                    b.Append(n);
                }
                i >>= 1;
            }
            return b.ToString();
        }

        /// <summary>
        /// Turns on detailed status logging for the length of the action, and the finally block
        /// restores the previous setting even if the action throws.
        /// </summary>
        public void WithDetailedLog(Action a)
        {
            bool save = this.DetailedLog;
            try
            {
                this.DetailedLog = true;
                a();
            }
            finally
            {
                this.DetailedLog = save;
            }
        }

        public void DumpRegisters(string msg)
		{
			Contr.DumpRegisters(String.Format("DspMotor {0}: {1}",RoleName,msg));
        }
        /// <summary>
        /// `EnableDump` is static on the controller class, so for the length of this call the
        /// setting affects dumps from every motor; it is set back afterwards.
        /// </summary>
        public void DumpRegisters(string msg, bool force)
        {
            bool save = FBDspController.EnableDump;
            FBDspController.EnableDump = force;
            Contr.DumpRegisters(msg);
            FBDspController.EnableDump = save;
        }

        public void LogAngDiag(string msg="")
        {
            // The first two elements of the diagnostics array are printed as the index noise
            // counter and the index transition count.
            var d = Encoder.DiagRead();
            HWEnv.WriteLine("{0} {1} Encoder Diagnostics: IndexNoiseCounter={2}; IndexTransitions={3}", msg, RoleName, d[0], d[1]);
        }
        public void ClearAngDiag()
        {
            Encoder.DiagClear();
        }
        #endregion

        #region Setup
        /// <summary>
        /// Sequence: report and clear earlier errors, run the SPHASE command, write the phase
        /// offset, load every `MotorSetup` register, then switch the axis flags to Hall mode or
        /// index mode. `RunCommand` throws through `FatalError` if the axis does not become ready
        /// or the command fails.
        /// </summary>
        public void Setup()
        {
            if (ProcessError(GetStatus(),"before Setup"))
                HWEnv.WriteLine("*****Err Status before Setup");
            ShowStatus();

            ShowErrors("before setup");
            // Goes through `RunCommand`, so it waits for READY and clears errors before the
            // command is sent.
            RunCommand(CMD.SPHASE);

			if (PhaseOffset >= 0)
			{
                mot.Wreg(RM.PHASE4, PhaseOffset);
			}

            ShowStatus();
            if (MotorSetup != null)
            {
                foreach (KeyValuePair<string, object> kvp in MotorSetup)
                {
                    int reg = mot.RegNum((RM)Enum.Parse(typeof(RM), kvp.Key));
                    Contr.SetupRegister(reg, kvp.Value);
                    // Besides being written to the controller, this register's value is kept in
                    // `m_HallCor` so that `EnableHall` can choose the FHALL flag from it.
                    if (reg == 65) // Hall_corrections, phase offset for hall sensors
                    {
                        try
                        {
                            m_HallCor = (double)kvp.Value;
                        }
                        catch
                        {
                            m_HallCor = 0;
                        }

                    }
                }
            }

            if (ProcessError(GetStatus(),"before Setup"))
                HWEnv.WriteLine("*****Err Status after Setup");
            ShowErrors("after setup 1");
            ShowStatus();
            if (HallSensorPresent)
            {
                if (HallMap != 0)
                {
                    mot.Wreg(RM.HALLMAP, HallMap);
                }


                // Logged before the flag changes below, so the output shows the flags as setup
                // left them.
                int AF = mot.Rreg(RM.AFLAGS);
                HWEnv.WriteLine("Dsp AFLAGS: {0} (0x{1:X})", FlagsToStr(typeof(DspInfo.AF), (uint)AF), AF);
                // With Hall sensors the index flag is turned off and Hall mode on; a later
                // successful `FindROTIND1` reverses this with `EnableIndex` and `DisableHall`.
                DisableIndex();
                EnableHall();
            }
            else
            {
                DisableHall();
            }

			if (ProcessError(GetStatus(),"before Setup"))
                HWEnv.WriteLine("*****Err Status after Setup");
            ShowErrors("after setup");
        }
        public void EnableIndex()
        {
            // A read-modify-write of AFLAGS, so only the INDOK bit changes and the other flags are
            // kept.
            int AF = mot.Rreg(RM.AFLAGS);
            AF = AF | (int)DspInfo.AF.INDOK;
            mot.Wreg(RM.AFLAGS,AF);
			HWEnv.WriteLine("EnableIndex");
		}

        public void DisableIndex()
        {
            int AF = mot.Rreg(RM.AFLAGS);
            AF = AF & ~(int)DspInfo.AF.INDOK;
            mot.Wreg(RM.AFLAGS, AF);
			HWEnv.WriteLine("DisableIndex");
		}

        public void EnableHall()
        {
            int AF = mot.Rreg(RM.AFLAGS);

            // With `HallPeriod` at 10, a correction below 5 sets FHALL and a correction of 5 or
            // more clears it; NOHALL is cleared in both cases.
            if (m_HallCor < HallPeriod / 2)
                AF = AF | (int)DspInfo.AF.FHALL; // fflags12cosfi, fflags13cosfi;
            else
                AF = AF & ~(int)DspInfo.AF.FHALL; // fflags12cosfi, fflags13cosfi;

            AF = AF & ~(int)DspInfo.AF.NOHALL;
            mot.Wreg(RM.AFLAGS, AF);
			HWEnv.WriteLine("EnableHall");
		}

        public void DisableHall()
        {
            // The exact opposite of `EnableHall`: FHALL cleared and NOHALL set, with the other
            // AFLAGS bits kept.
            int AF = mot.Rreg(RM.AFLAGS);
            AF = AF & ~(int)DspInfo.AF.FHALL;
            AF = AF | (int)DspInfo.AF.NOHALL;
            mot.Wreg(RM.AFLAGS, AF);
			HWEnv.WriteLine("DisableHall");
		}
        #endregion

        #region Find Index Methods

        /// <summary>
        /// returns true if success, false if fail or user cancellation
        /// </summary>
        /// <returns></returns>
        public bool FindROTIND()
        {
            // Tries up to 10 times, changing speed and force between tries, and restores ROTVEL
            // afterwards. On failure or cancellation `FatalError` throws, so a normal return only
            // ever gives true.
            bool bres = false;
            int attempts = 0;
            bool cancel = TrySleep(0); // if already cancelled
            // The starting ROTVEL, SFORCE and FLIMIT values are read once; every retry speed is
            // derived from this starting ROTVEL.
            int rotvel = mot.Rreg(RM.ROTVEL);
            int sforce = mot.Rreg(RM.SFORCE);
            int defforce = mot.Rreg(RM.FLIMIT);
            for (; attempts < 10 && !bres && !cancel; attempts++)
            {
                int rv = rotvel;
                // `sf` takes the force before this pass raises it, so attempts 0 and 1 both use
                // the register value and each later attempt uses the value raised on the previous
                // pass.
                int sf = sforce;
                if (attempts > 0)
                {
                    // The force grows by 1.5 each pass but never above 80% of FLIMIT; for example,
                    // with SFORCE 100 and FLIMIT 200 it goes 150, 160, 160, and so on.
                    sforce = (int)(1.5 * sforce);
                    int sfmax = (int)(0.8 * defforce);
                    if (sforce > sfmax) sforce = sfmax;

                    // Speed schedule by attempt modulo 5: 0 keeps the base speed, 1 gives 1.5×, 2
                    // gives 1/8, 3 gives 2× and 4 gives 1/4. Odd attempts then reverse the
                    // direction, so attempt 1 runs at −1.5× and attempt 6 runs at +1.5×.
                    if (attempts % 5 == 1)
                    {
                        rv = (int)(rotvel * 1.5);
                    }
                    if (attempts % 5 == 2)
                    {
                        rv = rotvel / 8;
                    }
                    if (attempts % 5 == 3)
                    {
                        rv = rotvel * 2;
                    }
                    if (attempts % 5 == 4)
                    {
                        rv = rotvel / 4;
                    }
                    if (attempts % 2 == 1)
                    {
                        rv = -rv;
                    }

                }
                bres = FindROTIND1(rv, sf);
                cancel = TrySleep(0); // if already cancelled
                {
                    if (!bres)
                    {
                        HWEnv.WriteLine("*** DSP {0}: index search attempt #{1} was not successful", RoleName, attempts);
                        if (attempts + 1 < 10)
                            HWEnv.WriteErrorLine("Warning: *** DSP {0}: index search attempt #{1} was not successful", RoleName, attempts);

                        // After failed attempts 0 and 5 the controller hardware is initialized
                        // again, unless the user cancelled; after the last attempt the registers
                        // are only dumped.
                        if ((attempts + 1 < 10) && ((attempts % 5) == 0) && !cancel)
                        {
                            DumpRegisters("after unsuccessful attempt of index search", true);
                            Contr.InitializeHardware();
                        }
                        else if (attempts + 1 >= 10)
                        {
                            DumpRegisters("after unsuccessful attempt of index search", true);
                        }
                    }
                }
            }
            mot.Wreg(RM.ROTVEL, rotvel);
            // Writes back the force reached by the escalation, not the value read at the start.
            mot.Wreg(RM.SFORCE, sforce);
            if (!bres)
            {
                string s;
                if (cancel)
                    s = string.Format("**** DSP {0}: index search CANCELED by user after {1} attempts", RoleName, attempts);
                else
                    s = string.Format("**** DSP {0}: index search FAILED after {1} attempts", RoleName, attempts);
                HWEnv.WriteLine(s);
                FatalError(s);
            }
            return bres;
        }

        // may throw if something wrong with status and/or command
        public bool FindROTIND1(int rotvel, int sforce)
        {
            // Saves the TIMEOUT register and restores it afterwards. During the search TIMEOUT is
            // set to six times the absolute search speed, so a faster search gets a longer
            // controller timeout.
            bool ires = true;
            int currDefForce = mot.Rreg(RM.TIMEOUT);
            mot.Wreg(RM.SFORCE, sforce);
            mot.Wreg(RM.ROTVEL, rotvel);
            mot.Wreg(RM.TIMEOUT, System.Math.Abs(rotvel) * 6);
            // The index count from before the command is compared with the count afterwards;
            // success needs both the controller's INDEX1 status and a changed count.
            int oldnrev = GetIndexCount();
            LogPosIdx("ROTIND1 start (not using Hall sensors)");
            RunCommand(CMD.ROTIND1);
            // Polls for READY or FAIL for up to 120 s and logs the position on each poll;
            // `WaitFor` throws through `FatalError` on timeout or cancellation.
            WaitFor(() =>
            {
                bool b = StatusReadyOrFail();
                HWEnv.WriteLine("DSP {2} position: {0:F3}, status: {1}", EmbPos(), StatusString(LastStatus), Name);
                return b;

            }, 120, null);
            LogPosIdx("ROTIND1 end");

            mot.Wreg(RM.TIMEOUT, currDefForce);

            int newnrev = GetIndexCount();
            bool indexFound = (LastStatus & ST.INDEX1) != 0;
            // NOIND without INDEX1 only adds diagnostics; the result comes from the branches below
            // either way.
            if ((LastStatus & ST.NOIND) != 0 && !indexFound)
            {
                HWEnv.WriteLine("***DSP {0}: find index command failed", RoleName);
                ShowStatus(LastStatus);
                ShowError();
                ShowGlobalStatus();
                ShowGlobalError();
                ires = false;
            }
            if (indexFound)
            {
                // The controller reported the index, but the encoder's index count did not move,
                // so the two disagree and the attempt counts as failed.
                if (newnrev == oldnrev)
                {
                    HWEnv.WriteLine("***DSP {0}: controller detected index, but FPGA NRev not changed ({1}). Attempt failed", RoleName, newnrev);
                    ires = false;
                }
                else
                {
                    HWEnv.WriteLine("DSP {0}: index found, NRev changed from {1} to {2}. Success", RoleName, oldnrev, newnrev);
                    // Once the index is found, index tracking takes over from the Hall sensors.
                    EnableIndex();
                    DisableHall();
                    ires = true;
                }
            }
            else
            {
                HWEnv.WriteLine("*** DSP {0}: index not found", RoleName);
                // Logged only as a mismatch; without INDEX1 the attempt fails even if the encoder
                // counted an index.
                if (newnrev != oldnrev)
                {
                    HWEnv.WriteLine("***DSP {0}: controller has not detected index, but FPGA NRev changed from {1} to {2}. Attempt failed", RoleName, oldnrev, newnrev);
                }
                ires = false;
            }
            return ires;
        }

        public void FatalError(String msg)
        {
            // The message goes to the normal log with the motor name added, and unchanged to the
            // error log, before the exception is thrown with the prefixed text.
            string s = ErrorMessage(msg);
            HWEnv.WriteLine(s);
            HWEnv.WriteErrorLine(msg);
            throw new System.ApplicationException(s);
        }
        /// <summary>
        /// gets error message text
        /// </summary>
        /// <param name="msg">Motor's message</param>
        /// <returns>error message text</returns>
        public string ErrorMessage(string msg)
        {
            string s = String.Format("DSP {0}: {1}", Name, msg);
            return s;
        }
        #endregion

        #region Show Status Info
        public void ShowStatus()
        {
            ShowStatus(GetStatus());
        }
        public void ShowStatus(ST st)
        {
            // Prints only on a change, so repeated polls of the same status do not fill the log.
            if (m_lastShownStatus != st)
            {
                HWEnv.WriteLine("DSP {0} status: {1}", Name, StatusString(st));
                m_lastShownStatus = st;
            }
        }
        public String StatusInfo()
        {
            return "Status: " + StatusString(GetStatus());
        }
        public String LastStatusInfo()
        {
            return "Status: " + StatusString(LastStatus);
        }
        public String StatusString(ST st)
        {
            return FlagsToStr(typeof(ST), (uint)st);
        }
        public void ShowGlobalStatus()
        {
            // `GStat` returns the controller-wide status, decoded with the `GST` enum instead of
            // the per-axis `ST` enum.
            GST g = (GST)(this.Contr.GStat());
            HWEnv.WriteLine("DSP: Global status: {0}", FlagsToStr(typeof(GST), (uint)g));
        }
        public void LogInfo()
        {
            StringBuilder r = new StringBuilder();
            r.AppendFormat("# {0}: {1} G: {2} ",
              Name,
              FlagsToStr(typeof(ST), (uint)GetStatus()),
              FlagsToStr(typeof(GST), (uint)Contr.GStat())
              );
            // Subclasses can append axis details through this virtual hook; the base version adds
            // nothing.
            AppendAxisInfo(r);
            HWEnv.WriteLine(r.ToString());
        }

        public String SpeedStr(double rps)
        {
            return rps.ToString(SpeedFmt);
        }

        public virtual void AppendAxisInfo(StringBuilder s) { }
        public ST GetStatus()
        {
            // When `DetailedLog` is on, every status read also goes through `ShowStatus`, which
            // logs only changes.
            ST st = (ST)(mot.GetStatus());

            if (DetailedLog)
            {
                ShowStatus(st);
            }
            return st;
        }

        #endregion

        #region MovementCompleted
        public override bool MovementCompleted()
        {
            return StatusNotInMovement();
        }
        #endregion

        #region Status and Error codes
        public bool HasWarning(ST st)
        {
            // Treats any bit in the third byte of the status (bits 16–23) as a warning;
            // `ProcessError` logs warnings but does not count them as errors.
            return (((uint)st & 0x00ff0000) != 0);
        }
        public void ClrErr()
        {
			HWEnv.WriteLine("DSP {0}: CLRERROR", Name);
			mot.Command(CMD.CLRERR);
        }

        public string GetError(ERR _er)
        {
            return Contr.ErrToStr(_er);
        }

        public string GetGlobalError()
        {
            return Contr.ErrToStr(Contr.GError());
        }

        public void ShowError()
        {
            // Zero means no error, and then nothing is printed.
            ERR er = mot.GetError();
            if (er != 0)
                HWEnv.WriteLine("*****DSP {0}: Error code {1}", RoleName, GetError(er));
        }

        public void ShowGlobalError()
        {
            HWEnv.WriteLine("DSP: Global error code {0}", GetGlobalError());
        }

        public double ShowStartPos()
        {
            double pos = GetPos();
            // Returns the DSP's own position, while the log also shows the encoder angle from
            // `GetPos` for comparison.
            double dpos = mot.GetPos();
            
            HWEnv.WriteLine("DSP {0}: starting movement from {1} (DSP), {2} (ENC)",RoleName, dpos, pos);
            return dpos;
        }

        public void LogPosIdx(string msg="")
        {
            HWEnv.WriteLine("DSP {0}: {1} Encoder pos: {2}  Index counter: {3}  DSP pos: {4}",RoleName, msg, GetPos(), GetIndexCount(), mot.GetPos());
            LogAngDiag();
        }


        public void ShowTimeMarks()
        {
            // Controller registers 243, 244 and 245 are read as the start, begin-deceleration and
            // end-deceleration marks, and the spans are given relative to the start mark.
            uint startmark = FBDspController.ToUint(Contr.Rreg(243));
            uint dccmark = FBDspController.ToUint(Contr.Rreg(244));
            uint dccendmark = FBDspController.ToUint(Contr.Rreg(245));
            HWEnv.WriteLine("DSP {0}: time marks: start {1}, begin dcc {2} ({3}s), end dcc {4} ({5}s)", RoleName, startmark, dccmark, TimeMarksSpan(dccmark,startmark), dccendmark, TimeMarksSpan(dccendmark,startmark));
        }
        // timemarks are unsigned 32-bit. 
        public double TimeMarksSpan(uint a, uint b)
        {
            // when measuring the difference allow that counter may overflow between the starting and end mark
            long delta = (long)a - (long)b;
            // If the counter wrapped between the marks, 2^32 is added back. For example, b =
            // 0xFFFFFFFB and a = 5 give −4294967286 + 4294967296 = 10 ticks, or 0.001 s at 10000
            // ticks per second.
            if (delta < 0)
                delta += 0xFFFFFFFFL + 1;
            return delta / 10000.0;
        }


        /// <summary>
        /// Returns true only when FAIL is set; a warning alone is logged and dumped but returns
        /// false. On FAIL both the axis error and (for HARDF) the controller error are cleared, so
        /// callers that retry read the status again.
        /// </summary>
        public bool ProcessError(ST st, String msg)
        {
            if (HasWarning(st))
            {
                HWEnv.WriteLine("DSP {0}: Warning {1}", Name, msg);
                ShowStatus(st);
                ShowError();
                DumpRegisters("warning");
            }
            // Reached for warnings and clean status alike; only FAIL goes on to the error path.
            if ((st & ST.FAIL) == 0)
                return false;
			HWEnv.WriteLine("*****DSP {0}: Error {1}", Name, msg);
			ShowStatus(st);
			ShowError();
            DumpRegisters("error");
            if ((st & ST.HARDF) != 0)
            {
                ShowGlobalStatus();
                ShowGlobalError();
                this.Contr.ClrErr();
            }
            this.ClrErr();
            return true;
        }

        /// <summary>
        /// Clears the controller error and the axis error every time, even when nothing was
        /// reported.
        /// </summary>
        public void ShowErrors(String msg)
        {
			HWEnv.WriteLine("DSP {0}: {1}",RoleName,msg);
			ShowStatus();
            ShowError();
            ShowGlobalStatus();
            ShowGlobalError();
            this.Contr.ClrErr();
            this.ClrErr();
        }

        /// <summary>
        /// Polls up to 10 times. An error is processed and cleared, and that iteration moves on
        /// without sleeping; a non-ready status waits 100 ms. Cancellation or running out of tries
        /// ends in `FatalError`.
        /// </summary>
        public void ReadyToRun()
        {
            for (int i = 0; i < 10; i++)
            {
                ST st = GetStatus();
                if (!ProcessError(st, "before command execution"))
                {
                    if (StReady(st))
                        return;
                    if (TrySleep(100)) break; // canceled
                }
            }
            FatalError("motor is not ready to run");
        }

        public void CheckCommand(melvania.sc.DspInfo.CMD c)
        {
            ST st = GetStatus();
            if (ProcessError(st, "executing command"))
                FatalError(String.Format("error executing command {0}", c));
        }

        /// <summary>
        /// Checks the stored `LastStatus`, so it must follow a predicate such as
        /// `StatusReadyOrFail` that set it.
        /// </summary>
        public void CheckCompletion(CMD c)
        {
            if (ProcessError(LastStatus, "command failed"))
                FatalError(String.Format("command filed {0}", c));
        }

        public bool StatusReadyOrFail()
        {
            LastStatus = (ST)GetStatus();
            // True once either READY or FAIL is set, so a wait ends on completion or on failure
            // and the caller must check FAIL itself.
            return 0 != (LastStatus & (ST.READY | ST.FAIL));
        }

        public bool StatusStop()
        {
            LastStatus = (ST)GetStatus();
            return StStop(LastStatus);
        }

        public bool StatusNotInMovement()
        {
            LastStatus = (ST)GetStatus();
            return !StInMovement(LastStatus);
        }

        #endregion

        #region Commands
        /// <summary>
        /// The order matters: wait for READY (throws if that fails), clear the counters, clear
        /// errors, then send and check the command.
        /// </summary>
        public void RunCommand(CMD c)
        {
            ReadyToRun();
            BeforeStart();
            ClrErr();
            Command(c);
        }

        public void Command(CMD c)
        {
            // Sends without the readiness wait; `CheckCommand` throws through `FatalError` if the
            // status shows FAIL after sending.
            mot.Command(c);
            this.CheckCommand(c);
        }

        public void DspStart(double speed, double acceleration)
        {
            mot.SetAcceleration(acceleration);
            // A failure from `SetSpeed` is swallowed unless the status shows BADCMD; in that case
            // it is rethrown after the status is logged.
            try
            {
                mot.SetSpeed(speed);
            }
            catch
            {
                ST st = GetStatus();
                if ((st & ST.BADCMD) != 0)
                {
                    ShowStatus(st);
                    throw;
                }
            }
            mot.SetTravel(0); // constant speed motion
            RunCommand(CMD.RUN);
        }



        #endregion


        #region Status

        // Globals 

        public bool StInMovement(ST st)
        {
            // Compares the three bits against READY alone: only READY without RUN or ACC counts as
            // stopped. READY with RUN, or any status without READY, counts as moving.
            return ((st & (ST.RUN | ST.ACC | ST.READY)) != ST.READY);
        }
        public bool StSoftInMovement(ST st)
        {

            // Unlike `StInMovement`, this ignores READY and reports movement only while RUN or ACC
            // is set.
            return ((st & (ST.RUN |
                                ST.ACC)
                    ) != 0);
        }
        public bool StStop(ST st)
        {
            return ((st & (ST.STOP)) != 0);
        }
        public bool StReady(ST st)
        {
            return ((st & (ST.READY)) != 0);
        }




        #endregion // Status

        #region Operations
        public bool DspInMovement()
        {
            ST st = GetStatus();
            return StInMovement(st);
        }

        public override bool Rotating()
        {
            // Rotation is judged only by the STOP bit: no STOP bit means rotating.
            return !StStop(GetStatus());
        }
        #endregion

        // properties
        protected IEncoder InitEncoder(melvania.lib.Interfaces.IEncoder ctr, MotorModel m)
        {
            // A null encoder is returned unchanged without initialization. In emulation, an
            // `XilBYEncoderAxis` is replaced by an `EncoderSim` built from its parameters and
            // linked to the motor model; a null model keeps the real encoder.
            if (null != ctr)
            {

                if (HWDebugging.EmulationMode)
                {

                    XilBYEncoderAxis nie = ctr as XilBYEncoderAxis;
                    if (null != nie && null != m)
                    {

                        ctr = new EncoderSim(nie.GetParameters());


                        EncoderSim es = ctr as EncoderSim;
                        es.Sim = m;

                    }
                }

                // Initializes whichever encoder is returned, the simulator or the one passed in.
                ctr.InitializeHardware();
            }
            return ctr;
        }

        // IMotor if
        #region IMotor implementation


        // Setup 

        public override void Reset()
        {
            // Reset only clears the DSP axis error; it sends no motion command and does not
            // reinitialize anything.
            LogAPI("Reset()");
            HWEnv.WriteLine("Reset Dsp for {0}", Name);
            this.ClrErr();
        }


        // Info
        public override string name()
        {
            return this.Id;
        }
        #endregion
        #region External Helpers
        public void LogStateInfo( bool fPos)
        {
            bool log = DetailedLog;
        }

        #endregion PublicHelpers



        #region Utils
        public static double WithSign(double v, double sign)
        {
            // A zero sign counts as positive, so a zero travel gives a positive speed.
            return (sign>=0)?v:-v;
        }
        public bool AngleInRange(double x, double from, double to)
        {
            // When `from` is greater than `to` the range wraps through 0. For example, from 350 to
            // 10 contains 355 and 5 but not 180.
            if (from <= to)
                return x >= from && x <= to;
            // from angle between 270 and 360
            // return true if x between from and 360 or between 0 and to
            return (x >= from && x < 360) || (x >= 0 && x <= to);
        }

        public double AngleDist(double from, double to)
        {
            // Always measured forward in the increasing-angle direction. For example, from 350 to
            // 10 gives −340 + 360 = 20.
            double d = to - from;
            return d >= 0 ? d : d + 360;
        }
        public double RemainingAngle(double rpos, double spos, double cpos)
        {
            // Works out how much of a relative move of `rpos` from `spos` is still left when the
            // axis is at `cpos`, allowing up to 2° of undershoot before the start or overshoot
            // past the target. For example, spos 10, rpos 30 and cpos 25 give a target of 40 and a
            // remainder of 30 − 15 = 15.
            double fpos = MotorCalc.Norm360(spos + rpos);
            if (rpos >= 0)
            {
                if (AngleInRange(cpos, spos, fpos))
                    return rpos - AngleDist(spos, cpos);
                // The axis is up to 2° behind the start, so the distance back to the start is
                // added to the full travel.
                if (AngleInRange(cpos, MotorCalc.Norm360(spos - 2), spos))
                    return rpos + AngleDist(cpos, spos);
                // The axis is up to 2° past the target, so the remainder is negative and moves it
                // back.
                if (AngleInRange(cpos, fpos, MotorCalc.Norm360(spos + rpos + 2)))
                    return -AngleDist(fpos, cpos);

            }
            else
            {
                if (AngleInRange(cpos, fpos, spos))
                    return rpos + AngleDist(cpos, spos);
                if (AngleInRange(cpos, spos, MotorCalc.Norm360(spos + 2)))
                    return rpos - AngleDist(spos, cpos);
                if (AngleInRange(cpos, MotorCalc.Norm360(fpos - 2), fpos))
                    return AngleDist(cpos, fpos);
            }
            // Means the position is outside every recognised band; `StartMovementRelative` stops
            // retrying when the remainder is 1000 or more.
            return 1000;
        }


        #endregion



        #region IMotor methods
        public override void MoveBy(double rpos, double rps, double _acc)
        {
            // Runs the index search first unless this move is itself part of one.
            if (!m_InAxisIndexSearch)
                FindAxisIndex(true);

            double cpos = GetPos();
            HWEnv.WriteLine("MoveBy {0} from {1:f3} by {2:f3}, speed {3} rps",
                RoleName, cpos, rpos, SpeedStr(rps));
            // The expected final angle, used only to log the arrival error.
            double spos = MotorCalc.Norm360(cpos + rpos);
            // The returned time estimate becomes the wait timeout in `CompleteMovement`; a 0 from
            // a failed start makes that wait expire at once.
            double e = StartMovementRelative(rpos, rps, _acc);
            CompleteMovement(e);
            double fpos = GetPos();
            HWEnv.WriteLine("Arrived to {0:f3}, expected {1:f3}, difference {2:f4}",
                fpos, spos, MotorCalc.ShortAnglePath(fpos, spos));

        }
        public void CompleteMovement(double timeEst = HallPeriod)
        {
            LogStateInfo();
            // On timeout the drivers are switched off through ABORT, after a controller
            // diagnostics dump.
            bool wres = TryWaitFor(StatusNotInMovement, timeEst, LastStatusInfo);
            ShowTimeMarks();
            if (!wres)
            {
				HWEnv.WriteLine("DSP {0}: NotInMovement timeout",Name);
                FBDspController.DiagDump();
                HWEnv.WriteLine("DSP {0}: applying abort",Name);
                DriverOff();
            }
            // Uses the status stored by the last `StatusNotInMovement` poll.
            ProcessError(LastStatus, "in complete movement");
            HWEnv.WriteLine("DSP {1}: Movement completed. Position: {0:f3}", GetPos(), RoleName);
            // The return value is ignored here; it only brings the axis back to READY before the
            // next command.
            WaitAxisReady();
            LogStateInfo();
        }

        public override double StartMovementRelative(double _pos, double _rps, double _accel)
        {
            // if the motor was aborted then the motor may be out of index
            if (!this.WaitAxisReady()) return 0;

            // Clears errors, limits speed and acceleration for the range, logs the start, and
            // processes any error before the start attempts.
            ClrErr();
            double speed = LimitedSpeedRps(_rps);
            double range = _pos;

            // The acceleration is limited for this speed and range, with the axis's minimum
            // acceleration passed in.
            _accel = MotorCalc.LimitAcceleration(speed, _accel, range, this.mot.MinAcceleration);
            double currpos = GetPos();
            double timeEstimate = 0;
            HWEnv.WriteLine("Start Movement {2} from {0:F2} by {1:F3}, speed {3} rps accel {4}", currpos, range, RoleName, SpeedStr(speed),SpeedStr(_accel));
            ST st = GetStatus();
            this.ProcessError(st, "before PrepareToMove to relative position");

			// The inner loop runs at most 29 times, because it starts at 1 and uses a strict
			// less-than.
			const int WaitTimeout = 30; // about 3 seconds
            HWEnv.WriteLine("");
            for (int j = 1; j <= StartMovementAttempts; j++)
            {
                for (int i = 1; i < WaitTimeout; i++)
                {
                    // Speed, travel and timeout are written again on every readiness poll, so the
                    // last write before READY is the one that runs.
                    timeEstimate = PrepareToMove(range, speed, _accel);
                    HWEnv.WriteLine("StartMovementTo  {0} Range {1:F3} acc {2} speed {3} time estimate {4:F1}", Name, Math.Abs(range), SpeedStr(_accel), SpeedStr(speed), timeEstimate);

                    st = GetStatus();
                    if (!this.ProcessError(st, "before start movement to relative position"))
                    {
                        if (StReady(st))
                            break;
                        HWEnv.WriteLine("DSP [{0}] Axis: waiting (4) for ready, attempt # {1}. Current status = {2}", Name, i, st);
                        Thread.Sleep(100);
                    }

                }

                st = GetStatus();
                if (!StReady(st))
                {
                    HWEnv.WriteLine("DSP [{0}] Axis not ready after {1} attempts Status {2}", Name, WaitTimeout, st);
                    DumpRegisters("failed to achieve axis ready (4)", true);
                }


                ShowStartPos();

                // RUN is sent directly instead of through `RunCommand`, so no readiness check or
                // error clear happens between the setup above and the start.
                BeforeStart();
                mot.Command(CMD.RUN);

                this.Sleep(4);
                st = GetStatus();
                if (!this.ProcessError(st, "starting movement to relative position"))
                    return timeEstimate; // started moving, return
                // In emulation a start error does not lead to a retry.
                if (EmulationMode)
                    return timeEstimate;

                HWEnv.WriteLine("DSP [{0}] Attempt {1} to start movement from {2:F3} by {3:F3} failed", Name, j, currpos, range);

                double npos = GetPos();
                // A retry moves only the part of the travel still left, measured from the position
                // where the start failed.
                range = RemainingAngle(range, currpos, npos);
                if (range >= 1000)
                {
                    HWEnv.WriteLine("DSP [{0}] Can't restart movement from {1:F3}", Name, npos);
                    break;
                }
                currpos = npos;
                HWEnv.WriteLine("DSP [{0}] Restarting movement from {1:F3} by {2:F3}",Name , currpos, range);
            }
            HWEnv.WriteLine("failed to start movement to relative position");
            return 0;
        }

        /// <summary>
        /// wait for axis to be ready. 
        /// If in movement, try to stop axis stop axis and wait
        /// Macximum wait is 30 * 0.1 secs = 3 econds
        /// </summary>
        /// <returns>true - OK, axis is ready
        /// false - failed to achieve axis ready state</returns>
        public override bool WaitAxisReady()
        {
            // An error on entry is processed and cleared, then the status is read again. If the
            // axis still moves, up to five STOP commands are sent one second apart. After that the
            // readiness check polls up to 29 times at 100 ms intervals.
            ST st = GetStatus();
            if (this.ProcessError(st, "entering WaitAxisReady"))
                st = GetStatus(); // try to fix error 
            if (StSoftInMovement(st)) // take corrective action before continuing
            {
                HWEnv.WriteLine("DSP {0}: axis is moving when entering WaitAxisReady! Attempt to stop",RoleName);

                bool ret = false;
                for (int i = 1; i <= 5; i++)
                {
                    Stop();
                    Thread.Sleep(1000);
                    if (MovementCompleted())
                    {
                        ret = true;
                        ShowStatus(GetStatus());

                        break;
                    }
                }

                if (!ret)
                {
                    HWEnv.WriteErrorLine("DSP {0}: Failed to stop axis!",RoleName);
                    return false; // failed to stop
                }
            }

            // next, wait for controller to be ready to accept commands
            const int WaitTimeout = 30; // about 3 seconds
            // Error polls are processed and cleared without sleeping, so errors use up tries
            // faster than plain waiting does.
            for (int i = 1; i < WaitTimeout; i++)
            {
                st = GetStatus();
                if (!this.ProcessError(st, "in WaitAxisReady"))
                {
                    if (StReady(st))
                        break;
                    HWEnv.WriteLine("DSP [{0}] Axis: waiting for ready, attempt # {1}. Current status = {2}", Name, i, st);
                    Thread.Sleep(100);
                }
            }
            st = GetStatus();
            if (!StReady(st))
            {
                HWEnv.WriteLine("DSP [{0}] Axis not ready after {1} attempts Status {2}", Name, WaitTimeout, st);
                DumpRegisters("failed to achieve axis ready 3", true);
                return false;
            }
            return true; // we are ready
        }



        // movement operations (internal)
        public double StartMovementRps(double rpos, double speed, double acceleration)
        {
            // A zero move sends no command and returns a 0 time estimate.
            if (rpos == 0)
                return 0;

            // Unlike `StartMovementRelative`, this starts through `RunCommand`, which waits for
            // READY and throws on failure.
            double timeEstimate = PrepareToMove(rpos, speed, acceleration);

            ShowStartPos();
			RunCommand(CMD.RUN);
			return timeEstimate;
        }
        public void BeforeStart()
        {
            // Writing zero to CURMAX is the counter reset done before every start.
            mot.Wreg(RM.CURMAX, 0);		// clean counters
        }
        /// <summary>
        /// Writes acceleration (at least `mot.MinAcceleration`), speed with the sign of the travel,
        /// travel and timeout, then returns the DSP's own time estimate. The software estimate is
        /// used only for the timeout and for a warning when the two differ by more than 10%.
        /// </summary>
        public double PrepareToMove(double rpos, double speed, double acceleration)
        {
            HWEnv.WriteLine("DSP {1}: Requested movement by {0:F3} deg, speed {2} rps, acceleration {3} rps2", rpos, RoleName, SpeedStr(speed), SpeedStr(acceleration));
            double dpos = GetPos();
            LogStateInfo();

			LogEncoderInformation("DSP prepare to move");
			
			
			string s;
            if (mot == null)
            {
                s = "Null mot during PrepareToMove for DspAzimuth";
                HWEnv.WriteLine(s);
                throw new System.Exception(s);
            }
            if (acceleration < mot.MinAcceleration)
                acceleration = mot.MinAcceleration;
            mot.SetAcceleration(acceleration);
            // Speed is always given with the direction of the travel, so a negative `rpos` gives a
            // negative speed.
            mot.SetSpeed(WithSign(speed,rpos));
            mot.SetTravel(rpos);

            // calculate estimated movement time according to Dsp motion calculator
            double dspest = mot.Rrc(RM.ESTTIME);
            // and according to our software calulator
            double estimate = MotorCalc.MovementTime(rpos, speed, acceleration);
            // our timeout limit is 50% more than the software motion estimate plus 20s
            double timeout = estimate*1.5 + (HallPeriod * 2);
            // The timeout is 1.5 times the software estimate plus 20 s; for example, a 4 s
            // estimate gives 26 s.
            mot.SetTimeout(timeout);

            HWEnv.WriteLine("DSP {0}: Start movement by {1:F3} deg, speed {2} rps, acceleration {3} rps2",RoleName, rpos, SpeedStr(speed), SpeedStr(acceleration));
            HWEnv.WriteLine("DSP {0}: Software estimation: {1:f3}s, DSP estimation: {2:f3}s, timeout: {3:f3}s", RoleName, estimate, dspest, timeout);
            // The relative difference is checked only for a positive estimate, so a zero estimate
            // does not cause a division by zero.
            if (estimate > 0 && Math.Abs((estimate - dspest) / estimate) > 0.1)
                HWEnv.WriteLine("DSP {0}: *** WARNING *** Software/DSP estimations difference is more than 10%", RoleName);
            return dspest;
        }

        public virtual void LogEncoderInformation(String _where)
        {
        }

        public void SpeedModeMoveTo(double cpos, double rpos, double speed,
            double acc, double dec)
        {
            double initialSpeed;
            double timeout;
            // `DecelerationPosition` returns where to cut the constant-speed run and also gives
            // the run speed and the wait limit through its out parameters.
            double decpos = MotorCalc.DecelerationPosition(cpos, rpos, speed, acc, dec,out initialSpeed,out timeout);

            HWEnv.WriteLine("DSP {0}: Deceleration position: {1:f4}, speed {2} rps, timeout: {3}",RoleName, decpos, SpeedStr(initialSpeed), timeout);

            // A constant-speed run, because `DspStart` sets travel to 0; only the software stop
            // below ends it.
            DspStart( WithSign(initialSpeed,rpos), acc);
            bool reached = false;
            try
            {
                // Polls the encoder until the axis is within `postolerance` degrees of the
                // deceleration point.
                reached = TryFastWait(()=>PosInRange(decpos, postolerance), timeout);
            }
            finally
            {
                // In the finally block the STOP command is sent on success, on timeout and on
                // exceptions, so the constant-speed run never keeps going.
                FastStop();
            }
            if (!reached)
            {
                HWEnv.WriteLine("DSP {0}: timeout looking for target angle in speed move movement",RoleName);
            }

            // Allows twice the time needed to decelerate to zero at `dec`, plus 20 s.
            WaitFor(StatusStop, ChangeSpeedTime(initialSpeed, 0, dec) * 2 + 20, LastStatusInfo);
            ProcessError(LastStatus, "waiting for stop in speed mode movement");
        }
        public bool PosInRange(double pos, double tolerance)
        {
            double cpos = GetPos();
            // Uses the shortest angular path, so the check works across the 0/360 boundary.
            if (Math.Abs(MotorCalc.ShortAnglePath(cpos, pos)) <= tolerance)
            {
                HWEnv.WriteLine("DSP {0}: decelerating at pos {1}",RoleName,cpos);
                return true;
            }
            return false;
        }

        public bool TryFastWait(Func<bool> pred, double timeout)
        {
            // A negative timeout is replaced by 10 s, the same fallback `DoWaitFor` uses.
            if (timeout < 0)
            {
                HWEnv.WriteLine("Internal error: negative wait timeout {0}. Using 10s instead.", timeout);
                timeout = 10;
            }
            DateTime lasttime = DateTime.Now.AddSeconds(timeout);
            // Polls with `Sleep(0)` between checks and no fixed interval, so this reacts faster
            // than `DoWaitFor`'s 100 ms steps. Cancellation is not checked.
            while (! pred())
            {
                if (DateTime.Now > lasttime)
                    return false;// timeout waiting for condition

                Sleep(0);
            }
            return true; // condition satisfied within timeout

        }

        public void FastStop()
        {
            mot.Command(CMD.STOP);

        }

        public void LogPos(double cpos)
        {
            // Dif is the DSP position minus the encoder position passed in.
            double dpos = mot.GetPos();

            HWEnv.WriteLine("{3} Position: ENCODER={0:F3}, DSP={1:F3}, Dif={2:F3}", cpos, dpos, dpos - cpos,ctr.Name);
        }
        public void LogPos()
        {
            double cpos = GetPos();



            LogPos(cpos);
        }
        /// <summary>
        ///  if movement happens, force it to stop and wait until completion
        /// </summary>
        /// <returns></returns>
        public override void ForceMovementCompletion()
        {
			HWEnv.WriteLine("DSP: Before !InMovement {0}", Name);

			// Returns at once if the axis is not moving; otherwise the speed is sampled before
			// STOP so the stop wait can be sized from it.
			if (!InMovement())
				return;

			HWEnv.WriteLine("DSP: {0} moves. Forcing movement completion", Name);

			double speedRps = ActualSpeedRps();
			HWEnv.WriteLine("DSP before DspStop {1}: Speed: {0} rps", SpeedStr(speedRps), RoleName);

			DspStop();
			
			HWEnv.WriteLine("DSP: Before WaitFor StatusStop: {0} ", Name);
			// The timeout is twice the time to decelerate from the sampled speed at
			// `AccelerationRps`, plus 20 s; a timeout or cancellation throws through `FatalError`.
			WaitFor(StatusStop, ChangeSpeedTime(speedRps, 0, AccelerationRps) * 2 + 20, LastStatusInfo);
			ProcessError(LastStatus, "waiting for stop in forced movement completion");
        }
        /// <summary>
        /// Throwing variant: any non-zero code from `DoWaitFor` (1 cancelled, 2 timed out) ends in
        /// `FatalError`.
        /// </summary>
        public void WaitFor(Func<bool> pred, double timeout, Func<string> info = null)
        {
            int errCode = 0;
            string msg = DoWaitFor(pred, timeout, out errCode, info);
            if (errCode != 0)
                FatalError(msg);
        }
        /// <summary>
        /// Non-throwing variant: logs the failure message and returns false.
        /// </summary>
        public bool TryWaitFor(Func<bool> pred, double timeout, Func<string> info = null)
        {
            int errCode = 0;
            string msg = DoWaitFor(pred, timeout, out errCode, info);
            if (errCode == 0)
                return true;
            HWEnv.WriteLine(ErrorMessage(msg));
            return false;

        }
        /// <summary>
        /// Polls the predicate about every 100 ms. A true result returns null with code 0,
        /// cancellation returns code 1, and running out of polls returns code 2; the message names
        /// the predicate method. A negative timeout is replaced by 10 s.
        /// </summary>
        public string DoWaitFor(Func<bool> pred, double timeout, out int errCode, Func<string> info = null)
        {
            if (timeout < 0)
            {
                HWEnv.WriteLine("Internal error: negative wait timeout {0}. Using 10s instead.", timeout);
                timeout = 10;
            }
            // number of 0.1s read attemps
            int attempts = (int)Math.Ceiling(timeout) * 10 + 1;
            // The number of polls rounds the timeout up to whole seconds. For example, 2.3 s gives
            // 3 × 10 + 1 = 31 polls, and with `ExtendedTimeout` at 5 the total is 36.
            int sum_attempts = attempts + ExtendedTimeout;
            for (int i = 0; i < sum_attempts; i++)
            {
                if (i == attempts)
                {
                    HWEnv.WriteLine("Wait timeout {0}s expired. Waiting {1:F2}s more{2}", attempts / 10.0, ExtendedTimeout / 10.0, info == null ? "" : ". " + info());
                }
                // The predicate is checked before each sleep, so a condition that already holds
                // returns at once without sleeping.
                if (pred())
                {
                    HWEnv.WriteLine("Wait for {0} in {4} succeeded after {1:F2}s, requested timeout {2:F2}s{3}", 
                        pred.Method.Name, i / 10.0, timeout, info == null ? "" : ", " + info(),Name);
                    errCode = 0;
                    return null;
                }

                // With an info callback, progress is logged every 20 polls, about every 2 s.
                if ((info != null) && (i % 20 == 0))
                {
                    HWEnv.WriteLine("Wait for {0}, in {3} passed {1:F2}s, {2}", 
                        pred.Method.Name, i / 10.0, info(),Name);
                }
                if (TrySleep(100))
                {
                    errCode = 1;
                    if (info != null)
                    {
                        HWEnv.WriteLine("Wait for {0} in {3} cancelled after {1:F2}s, {2}", 
                            pred.Method.Name, i / 10.0, info(),Name);
                    }
                    return (pred.Method.Name + " wait cancelled");
                }
            }
            errCode = 2;
            if (info != null)
            {
                HWEnv.WriteLine("Wait for {0} in {3}  timeout of {1:F2}, {2}", 
                    pred.Method.Name, sum_attempts / 10.0, info(), Name);
            }
            return (pred.Method.Name+ " wait timeout");
        }

        public double ChangeSpeedTime(double from, double to, double acc)
        {
            // The ideal ramp time with a 50% margin plus 1 s. For example, from 2 to 0 rps at 1
            // rps² gives 2 × 1.5 + 1 = 4 s.
            return Math.Abs((to - from) / acc) * 1.5 + 1;
        }
        public override bool InMovement()
        {
            bool res = DspInMovement();
            return res;
        }

        #endregion


        #region IMotor Power save

        public override void PowerDown()
        {
            LogAPI("PowerDown()");
        }

        public override void PowerUp()
        {
            LogAPI("PowerUp()");
            // Power-up hands the work to `PowerUpInit`, while `PowerDown` only logs the call.
            PowerUpInit();
        }

        public override void Stop()
        {
            LogAPI("Stop()");
            DspStop();
        }
        public void DspStop()
        {
            LogStateInfo();
            HWEnv.WriteLine("Stop {0}",Name);
            // A plain STOP command with no wait; callers such as `WaitAxisReady` and
            // `ForceMovementCompletion` wait for the stop themselves.
            mot.Command(CMD.STOP);
        }


        public void Abort()
        {
			HWEnv.WriteLine("DSP {0}: Abort requested",RoleName);
			FBDspController.DiagDump();
			HWEnv.WriteLine("DSP {0}: Aborting now",RoleName);
			DriverOff();
        }

        public void DriverOff()
        {
            HWEnv.WriteLine("DSP {0}: Motor Drivers OFF", RoleName);
            // ABORT is the command this class uses to switch the motor drivers off, as
            // `CompleteMovement` does after a movement timeout.
            mot.Command(CMD.ABORT);
        }




        public override void EmergencyStop()
        {
            LogAPI("EmergencyStop()");
			// The drivers are switched off before the base emergency-stop handling runs.
			this.Abort(); 

            base.EmergencyStop();
            HWEnv.WriteLine("Emergency Stop {0}",Name);
        }

        #endregion IMotorRotation

        #region IMotorLocation


        // Zero Position

        public override double LocateZeroMark()
        {
            // Returns 0 without searching; index handling goes through `FindAxisIndex` instead.
            LogAPI("LocateZeroMark() => 0");
            return 0;
        }
        public override void SetZeroPosition(double _pos)
        {

            LogAPI("SetZeroPosition({0})", _pos);
        }
        public override void SetZeroPosition()
        {
            // Zeroes the encoder's second counter; the overload that takes a position only logs
            // it.
            this.ctr.ZeroCounter2();
        }
        public override double GetPos()
        {

            // Outside emulation, if the USB device is not ready the method returns 0, which cannot
            // be told apart from a real zero angle.
            if (this.EmulationMode || USBDevice.Instance.Ready)
            {
                double m_curPos = EmbPos();
                return m_curPos;
            }
            else
                return 0;
        }

        /// <summary>
        /// returns speed from the DSP device
        /// </summary>
        /// <returns></returns>
        public override double ActualSpeedRps()
        {
            return mot.GetActualSpeed();
        }

        // Belt Limit Switches

        public override void SetPositioningMode(bool bPos)
        {
        }


        public bool PositioningMode { get { return posmode; } }

        public virtual double EmbPos()
        {
            // Only the lower 24 bits of the count are kept before it is scaled to degrees over
            // `EncCircle`. For example, with an `EncCircle` of 3600, a count of 900 gives 90°.
            int si = (int)ctr.CurrentPosition;
            si = si & 0x00FFFFFF; // hall period mode - use LSB part only
            double pos = (si * 360.0 / (EncCircle)); // LSB counter has 24 bit
            return pos;
        }

        // Positioning

        // position (angle) obtained from encoder
        public override int EncoderPos
        {
            // The raw count, without the 24-bit mask that `EmbPos` applies.
            get { return (Int32)ctr.CurrentPosition; }
        }

        public override void ZeroCounter()
        {
            ctr.ZeroCounter();
        }

        #endregion IMotorLocation

        #region IMotorDSP

        public double ReturnSpeed { get; set; }
        public int RotationAccuracy { get; set; }
        public double TargetingSpeed { get; set; }
        /// <summary>
        /// `TargetingSpeed` is a fraction of `MaxSpeed`; with the constructor default of 0.05 and a
        /// `MaxSpeed` of 2 rps this gives 0.1 rps.
        /// </summary>
        public double TargetingSpeedRps { get { return TargetingSpeed * MaxSpeed; } }

        public override double GetReturnSpeed()
        {
            double s = this.ReturnSpeed;
            LogAPI("GetReturnSpeed() => {0}", s);
            return s;
        }
        public override double GetTargetingSpeed()
        {
            double s = this.TargetingSpeed;
            LogAPI("GetTargetingSpeed() => {0}", s);
            return s;
        }
        #endregion
        #region Axis Initialization and Parameters



        public virtual void InitAxis()
        {
            // Not forced, so the search runs only when `FindIndexOnInit` is set or the index is
            // not yet known; otherwise it reports success without searching.
            bool IndexFound = FindAxisIndex(false);

            if (!IndexFound && !IgnoreInitError)
                throw new System.ApplicationException("Motor initalization failed for "+Name);
            if (this.PhaseOffset >= 0)
            {
                mot.Wreg(RM.PHASE4, PhaseOffset);
            }
        }

        #endregion

        #region Speed control

        public void ChangeSpeedRps(double speed, double acceleration)
        {
            TraceStatus();

            // Acceleration is written before and after the status trace, and the old target and
            // actual speeds are logged for comparison.
            mot.SetAcceleration(acceleration);
            double oldt=mot.GetSpeed();
            double olda = mot.GetActualSpeed();

            HWEnv.WriteLine("DSP {0} ChangeSpeedRps: Actual = {1}, Old target = {2}, New target = {3}", RoleName, SpeedStr(olda), SpeedStr(oldt), SpeedStr(speed));
            TraceStatus();
            mot.SetAcceleration(acceleration);
            try
            {
                mot.SetSpeed(speed);
                double act;
                // Waits up to 50 × 100 ms (5 s) for the actual speed to come within 10% of the
                // target; running out of time is not an error.
                for (int j=0;j<50; j++)
                {
                    act = mot.GetActualSpeed();
                    if (Math.Abs(act - speed) < 0.1 * speed)
                        break;
                    Thread.Sleep(100);
                }
            }
            catch
            {
                // Exceptions from setting or polling speed are swallowed unless the status shows
                // BADCMD; then the DSP error is logged and the exception is rethrown.
                ST st = GetStatus();
                ShowStatus(st);
                if ((st & ST.BADCMD) != 0)
                {
                    melvania.sc.DspInfo.ERR err =mot.GetError();
                    HWEnv.WriteLine("*****Dsp Error in ChangeSpeedRps {0}", GetError(err));
                    throw;
                }

            }
            HWEnv.WriteLine("DSP {0} SetSpeed done", RoleName);
            TraceStatus();
            HWEnv.WriteLine("DSP {0} SetSpeed: target = {1}",RoleName, SpeedStr(mot.GetSpeed()));
        }

        public void TraceStatus()
        {
            // Any warning or failure is cleared here, and the status is shown again.
            ST st = GetStatus();
            ShowStatus(st);
            if (HasWarning(st) || (st & ST.FAIL) != 0)
            {
                ShowError();
                HWEnv.WriteLine("DSP {0} Clear Error", Name);
                ClrErr();
                ShowStatus();
            }
        }


        #endregion

        #region Supplementary methods

public override bool SpeedUp( double rps)
        {
            if (!m_InAxisIndexSearch)
                FindAxisIndex(true);

            // Uses the motor's configured `AccelerationRps` as the ramp.
            bool b = SpeedUp(rps, AccelerationRps);
            return b;
        }

        /// <summary>
        /// change rotation speed while moving
        /// Only Move and SpeedUp commands can be used
        /// SpeedUp assumes that the motor is moving; it was started in the PosMovement mode with index search.
        /// If not, it tries to index and the motor stays in the SpeedRotation mode
        /// </summary>
        /// <param name="rps"></param>
        /// <returns></returns>
        public override bool SpeedUp(double rps, double acc)
        {
            // Runs the index search if it is not already in progress, then logs the call and its
            // result through `LogAPI`.
            if (!m_InAxisIndexSearch)
                FindAxisIndex(true);


            LogAPI("SpeedUp({0}), acc {1}", rps, acc);
            bool brv = DoSpeedUp(rps, acc);
            LogAPI("SpeedUp => {0}", brv);
            return brv;
        }
        public bool DoSpeedUp(double rps, double acc)
        {
            if (!m_InAxisIndexSearch)
                FindAxisIndex(true);

            // From standstill the speed-up is a new constant-speed start: wait up to 20 s for
            // STOP, start, then wait for READY or FAIL for the ramp time.
            ST st = GetStatus();
            if (!StInMovement(st))
            {
                if (!TryWaitFor(StatusStop, 20, LastStatusInfo))
                    return false;
                DspStart(rps, acc);
                if (!TryWaitFor(StatusReadyOrFail, ChangeSpeedTime(0, rps, acc),LastStatusInfo))
                    return false;
                return !ProcessError(LastStatus, "on speed-up");
            }
			double speed = ActualSpeedRps();
			// Polls every 200 ms until neither ACC nor DCC is set.
			while ((st & (ST.ACC | ST.DCC)) != 0)
			{
				// wait while we are accelerating or slowing
				st = GetStatus();
				Thread.Sleep(200);
			}
			// The DSP's current target is read so the wait below covers the ramp from the actual
			// speed to that target before the new speed is set.
			double newActual = mot.GetSpeed();
			speed = ActualSpeedRps();
                                    // ok, here we wait until speed is changed, by ourself, since there is no command for that in pos movement mode.
            if (!TryWaitFor(StatusReadyOrFail, ChangeSpeedTime(speed, newActual , AccelerationRps),LastStatusInfo))
                return false;
            // The ramp to the earlier target must end cleanly before the new target is written.
            if (ProcessError(LastStatus, "accelerating or decelerating"))
                return false;
            // The wait time is worked out from the actual speed before the change is requested.
            double newTime = ChangeSpeedTime(speed, rps, AccelerationRps);
            ChangeSpeedRps(rps, AccelerationRps);
			if (!TryWaitFor(StatusReadyOrFail, newTime,LastStatusInfo))
                return false;
            return !ProcessError(LastStatus, "changing speed");
        }
        public override bool FindAxisIndex(bool force)
        {
            bool res = false;
            try
            {
                // Without `FindIndexOnInit` and without `force`, the method reports success and
                // searches nothing. Otherwise an index that is already known is not searched
                // again.
                if (FindIndexOnInit || force)
                {
                    if (!m_IndexFound)
                    {
                        res = FindDeflectionIndexes();
                        return res;
                    }
                    else
                    {
                        return true;
                    }
                }
                res = true;
                return res;
            }
            catch (Exception e)
            {
                // Any exception from the search marks the index as not found and returns false
                // instead of passing the exception on.
                m_IndexFound = false;
                HWEnv.WriteLine("***Exception in FindAxisIndex {0}, {1}", RoleName, e.Message);
                return false;
            }
        }

        // use flawless signs of azimuth motor while looking for the mirror position
        public bool FindDeflectionIndexes()
        {
            // Searches the controller's mirror and azimuth axes together. When neither is present,
            // both flags stay true and the method succeeds at once.
            FBDspMirrorBase ma = this.Contr.Mirror;
            FBDspAzimuthBase mb = this.Contr.Azimuth;
            int attempts = 0;
            bool bok = false;
            try
            {
                // Set before anything else, and cleared in the finally block on every exit,
                // including the early return.
                m_InAxisIndexSearch = true;

                bool mao = true;
                if (null!=mb)
                    mao= mb.m_IndexFound;
                bool maok = true;
                if (null != ma)
                    maok= ma.m_IndexFound;
                if (mao && maok)
                    return true; // both found before;

                // Runs up to six passes (attempts 0 to 5); from the second pass on, the controller
                // hardware is initialized again first.
                for (; attempts <= 5; attempts++)
                {
                    if(attempts > 0)
                        this.Contr.InitializeHardware();
                    if (null != ma)
                    {
                        maok = ma.FindIndex();
                        // A failed mirror search skips the azimuth search and goes on to the next
                        // pass.
                        if (!maok)
                        {
                            HWEnv.WriteLine("***DSP {0}: find index attempt failed, resetting Dsp attempt {1}", ma.RoleName, attempts + 1);
                            continue;
                        }

                        // down
                        ma.MirrorDown();
                    }

                    if (null != mb)
                    {

                        mao = mb.FindIndex();
                        if (mao)
                            break; // both found
                        HWEnv.WriteLine("***DSP {0}: find index attempt failed, resetting Dsp attempt {1}", mb.RoleName, attempts + 1);
                        // After an azimuth failure the method waits briefly and then resets the
                        // cancel state; a cancellation seen during that wait ends the passes.
                        bool cancel = TrySleep(10);
                        ResetCancel();
                        if (cancel)
                            break; // exit attempts loop

                    }
                    else
                        break;
                }

                // Success needs both results; a mirror failure on the last pass leaves `maok`
                // false.
                bok = maok && mao;
                return bok;
            }
            finally
            {
                m_InAxisIndexSearch = false;
            }
        }

        #endregion
        #endregion
    }
}
