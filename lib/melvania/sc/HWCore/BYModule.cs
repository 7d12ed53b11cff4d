/*
 * Abstract base for the digital board: derived classes supply Registers, Emb, the MCBsp helper and
 * the attached LVDS module, and this class adds the shared logic on top of them. It reads the
 * firmware version and the board counters, reports LVDS and FIFO-depth statistics, and calibrates
 * the LVDS clock phase. CalibrateLVDS switches statistics to test mode and sets the LVDS module's
 * MAINCSR.EMU to 3. It then sweeps 16 phases with MeasureLVDS and LVDSpsinc, picks one with
 * FindBestPhase, steps to it again and re-measures before restoring the saved registers. Many
 * virtual members return fixed defaults for derived boards to override.
 */
using melvania.lib.StreamFormats;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using HW = melvania.lib.HWEnv.HWEnv;
namespace melvania.sc.HWCore
{
	public abstract class BYModule : ModuleBase, IMCBspModule, ICommunicationModule
	{
		/// <summary>
		/// Bit 0 is read by CalibrateLVDS; when it is set, phase 15 gets a small nonzero error rate
		/// before the best phase is chosen.
		/// </summary>
		protected int MaintCode;
		bool m_bFIFOCTR_Supported;
		protected BY73Version m_BoardVer;

		public abstract IEMB m_emb
		{
			get;
		}

		public abstract MCBspRegistersBase Registers
		{
			get;
		}

		public abstract IMCBSPHelper MCBsp
		{
			get;
		}

		public abstract LVDSModule LVDS
		{
			get;
			set;
		}

		public override bool InitializeHardware()
		{
			return true;
		}

		/// <summary>
		/// Returns true if XilinxLoaded
		/// </summary>
		public abstract bool XilinxLoaded();

		public abstract bool ReloadMicrocode();

		public bool bFIFOCTR_Present
		{
			get
			{
				// The version may sit in the low bits or in the top byte: 0x12000000 has zero low
				// 24 bits and shifts to 0x12, which passes the 0x10 threshold, while 0x0F is used
				// as read and fails.
				int ver = (int)Emb.ReadEmb(EMB.PGMVER);
				if ((ver & 0xffffff) == 0)
				{
					ver >>= 24;
				}
				return ver >= 0x10;
			}
		}
		public bool bFIFOCTR_Supported
		{
			get { return m_bFIFOCTR_Supported; }
			// The stored flag can become true only when the hardware reports FIFOCTR, and PGMVER
			// is read on every assignment.
			set { m_bFIFOCTR_Supported = bFIFOCTR_Present && value; }
		}

		public virtual bool SupportsDspMotor
		{
			get
			{
				return false;
			}
		}


		public abstract void StartDataStream(bool EnableAdc=true);

		public abstract void StopDataStream();

		public abstract void InitSignals();

		public abstract bool IsoInProgress { get; }

		public abstract IEMB Emb
		{
			get;
		}

		private IsoType m_Iso;

		public virtual IMCBSPHelper InitRegistersTransport()
		{
			return MCBsp;
		}

		public IsoType IsoMode
		{
			get { return m_Iso; }
			set { m_Iso = value; }
		}

		public virtual int ScannerVersionN
		{
			get
			{
				return 0;
			}
		}

		public virtual int FirmwireVersionN
		{
			get
			{
				return 0;
			}
		}

		public virtual int ControllerVersionN
		{
			get
			{
				return 0;
			}
		}

		public virtual bool disableBWonStart
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Loads angle map.
		/// </summary>
		public virtual bool LoadAngMap(byte[] mask)
		{
			return true;
		}

		public virtual bool InitHW_AngMap(int maxX, int maxY)
		{
			return true;
		}

		protected bool m_EnbAngMap = false;

		public virtual bool EnbAngMap
		{
			get { return m_EnbAngMap; }
			set { m_EnbAngMap = value; }
		}

		// -------------------------------------------------
		// Digital Board (BY87):
		public int ScannerIdN
		{
			get
			{
				if (HWDebugging.EmulationMode)
					return HWDebugging.EmulationScannerID;
				int n = (int)Emb[EMB.SSERNUM];
				return n;
			}
		}

		public virtual int ScannerRevNumN
		{
			get
			{
				return 0;
			}
		}

		public int CBUSWait
		{
			get
			{
				return 0;
			}
		}

		public int CBUSTimeOut
		{
			get
			{
				return 0;
			}
		}

		//---------------------------------------------------------

		public abstract uint RSize
		{
			get;
			set;
		}

		public abstract uint DebugRate
		{
			get;
			set;
		}

		public virtual bool DownloadADCMicrocode(byte[] XilCode, LVDSModule ba83)
		{
			return false;
		}


		protected IRegisterTransport m_MCBspTransport;
		public IRegisterTransport MCBSPTransport
		{
			get
			{
				// The transport is built on the first access where MCBsp is non-null and is then
				// cached; while MCBsp is null the property returns null and tries again on the
				// next access.
				if (m_MCBspTransport == null)
					if (MCBsp != null)
					{
						m_MCBspTransport = new MCBSPTransport(MCBsp);
					}
				return m_MCBspTransport;
			}
		}

		public BYModule(string name, int _MaintCode)
			: base(name)
		{ MaintCode = _MaintCode; }

		public FramePaddingType FramePadding()
		{
			return FramePaddingType.FrameStartV1; // We trim leading 0's! ??
		}

		public void Zero_LVDSstatisticsWork()
		{
			HW.WriteLine("LVDSStatistics Reset");
			// STATMD 0 selects working statistics mode and Zero_LVDSstatisticsTest uses 1; STATCLR
			// is pulsed 1 then 0 to clear the counters.
			Registers.ADCCMD.STATMD.ForcedValue = 0;
			Registers.ADCCMD.STATCLR.ForcedValue = 1; Registers.ADCCMD.STATCLR.ForcedValue = 0;
		}

		public void Zero_LVDSstatisticsTest()
		{
			Registers.ADCCMD.STATMD.ForcedValue = 1;
			Registers.ADCCMD.STATCLR.ForcedValue = 1; Registers.ADCCMD.STATCLR.ForcedValue = 0;
		}


		//---------------------------------------------------------



		public virtual void SetDBGTOOL1(int v)
		{

			Registers.DBGTOOL1.V.ForcedValue = (ushort)v;
		}


		//---------------------------------------------------------

		public long GetTIM()
		{
			return (long)Registers.TIM48.GetTIM48();
		}

		public BY_COUNTERS GetCounters()
		{
			BY_COUNTERS ret;
			ret = new BY_COUNTERS();
			ret.TIM48 = Registers.TIM48.GetTIM48();
			Registers.PPSCNT.GetPPSCNT(out ret.PPSCNT, out ret.PPS_TIM);
			Registers.T10MHZ.GetT10MHZ(out ret.T10MHZ, out ret.TADC, out ret.TCLK, out ret.ADCcorr, out ret.BYcorr);
			// Keep CLK OSCILLATOR FROM OVERFLOWING, NEVER COME BACK
			if (ret.T10MHZ >= 0x80000000 || ret.TADC >= 0x80000000 || ret.TCLK >= 0x80000000)
			{
				// Zeroing happens after the read, so the returned values are the ones from before
				// the reset.
				Registers.T10MHZ.Zero();
			}

			// Both VERnum registers are pre-latched before the single DoLatch on the LVDS side,
			// and both latched times are read afterward; without an LVDS module both are reported
			// as 0.
			if (LVDS != null)
				LVDS._RegistersCommon.VERnum.PreLatch();
			Registers.VERnum.PreLatch();
			if (LVDS != null)
			{
				LVDS._RegistersCommon.VERnum.DoLatch();
				ret.TIM_latched_BA = LVDS._RegistersCommon.VERnum.GetTIMlatched();
				ret.TIM_latched_BY = Registers.VERnum.GetTIMlatched();
			}
			else
			{
				ret.TIM_latched_BA = 0;
				ret.TIM_latched_BY = 0;
			}
			return ret;
		}

		//---------------------------------------------------------
		public virtual ulong[] GetAngDiag(int num)
		{
			return new ulong[] { 0, 0 };
		}

		//---------------------------------------------------------

		public virtual void ClrAngDiag(int num)
		{
		}

		//---------------------------------------------------------

		public int[] Get_LVDSstatistics()
		{
			uint msgs, errs;
			msgs = Registers.LVDSSTAT.MSGCNT.HValue;
			errs = Registers.LVDSSTAT.ERRCNT.HValue;
			// Errors come first and messages second, each cut to 16 bits; MeasureLVDS relies on
			// this order.
			return (new int[] { ((int)errs) & 0xFFFF, ((int)msgs) & 0xFFFF });
		}
		//---------------------------------------------------------


		public int[] GetFIFODEPTHStatistics()
		{
			uint averageDepth = Registers.FIFODEPTH.AVGDEPTH.HValue;
			uint maxDepth = Registers.FIFODEPTH.MAXDEPTH.HValue;
			return (new int[] { ((int)averageDepth) & 0xFFFF, ((int)maxDepth) & 0xFFFF });
		}

		//---------------------------------------------------------

		public void ZeroFIFODEPTHStatistics()
		{
			Registers.FIFODEPTH.STATRESET.SValue = 0;
			Registers.FIFODEPTH.Sync();
		}


		//---------------------------------------------------------
		public bool CalibrateLVDS()
		{
			// Requires LVDS to be non-null, because its MAINCSR is read and written below. Returns
			// false if a DCM wait fails during the sweep, if no usable phase is found, or if the
			// chosen phase still shows errors when re-measured.
			bool ret = true;
			LVDSModule isoReg = LVDS;
			// BA82 Testing mode!!

			Registers.ADCCMD.STATMD.ForcedValue = 1;

			// The external output enable and EMU values are saved here and written back at the
			// end, after the sweep has pulsed and changed them.
			uint oldExtOut = Registers.ISOCSR.ExternalOutputEnable.SValue;
			Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 0; Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 1;

			Registers.ADCCMD.LVDSEnable.ForcedValue = 0; Registers.ADCCMD.LVDSEnable.ForcedValue = 1;
			uint oldTestMode = isoReg.GetMainCSR().EMU.SValue;
			isoReg.GetMainCSR().EMU.ForcedValue = 3;
			if (HWDebugging.Trace.DumpSPIRegisters)
			{
				IMCBSPHelper ms = MCBsp; ms.DumpReg();
			}

			HW.WriteLine("CalibrateLVDS() -- started");
			double[] PhaseMap = new double[16];
			// The sweep stops early once a DCM wait fails, leaving the later PhaseMap entries at
			// 0.
			for (int N = 0; ret && (N < 16); N++)
			{
				PhaseMap[N] = MeasureLVDS(N);
				ret = ret && LVDSpsinc();
			}

			if ((MaintCode & 1) != 0)
				PhaseMap[15] += .01;

			int Phase = FindBestPhase(PhaseMap, 16);
			if (Phase >= 0)
			{
				HW.WriteLine("CalibrateLVDS: phase={0} is good", Phase);
			}
			else
			{
				HW.WriteLine("CalibrateLVDS --*FAILED*-- can not find error-free phase");
				ret = false;
				Phase = 0; //set default
			}

			// LVDSEnable is pulsed again before stepping, and the Phase increments are counted
			// from the state after this pulse.
			Registers.ADCCMD.LVDSEnable.ForcedValue = 0; Registers.ADCCMD.LVDSEnable.ForcedValue = 1;
			// When the search failed, ret is already false, so no increments are made and the
			// stability check below logs nothing.
			for (int N = 0; ret && (N < Phase); N++)
			{
				ret = ret && LVDSpsinc();
			}
			double rate = MeasureLVDS(Phase);
			if (rate > 0)
				if (ret)
				{
					HW.WriteLine("CalibrateLVDS() --*FAILED*-- the result is not stable!");
					ret = false;
				}

			isoReg.GetMainCSR().EMU.ForcedValue = (ushort)oldTestMode;
			Registers.ADCCMD.STATMD.ForcedValue = 0;
			Registers.ISOCSR.ExternalOutputEnable.ForcedValue = (ushort)oldExtOut;
			Zero_LVDSstatisticsWork();
			HW.WriteLine("CalibrateLVDS() -- finished");
			return ret;
		}



		//---------------------------------------------------------
		// This function waits for the BA82 DCMPS to stop adjusting
		// the phase and to reach a locked state.
		// Returns true if no error_, false if too long delay
		protected bool LVDSpswait()
		{
			int n = 10;
			// DCMOK is polled up to 10 times with no delay between reads; n ends above 0 only if
			// DCMOK read nonzero within those reads.
			for (; n > 0 && Registers.ADCCMD.DCMOK.HValue == 0; n--) ;
			if (n <= 0)
				HW.WriteLine("LVDSpswait() -*ERROR*- PLL/DCM failed to lock");
			return n > 0;
		}

		//---------------------------------------------------------
		// Increment the BA82 phase using the PSEN and PSINCRDEC pins
		// of the DCMPS.

		protected bool LVDSpsinc()
		{
			bool ret = true;
			// Because of short-circuiting, once one wait fails the later waits are skipped, but
			// PSINC is still written 1 and then 0.
			ret = ret && LVDSpswait(); //Return True if succeded
			Registers.ADCCMD.PSINC.ForcedValue = 1;
			ret = ret && LVDSpswait(); //Return True if succeded
			Registers.ADCCMD.PSINC.ForcedValue = 0;
			ret = ret && LVDSpswait(); //Return True if succeded
			return ret;
		}

		//---------------------------------------------------------
		// Measure the error_ rate of a particular LVDS clock phase

		public double MeasureLVDS(int phase)
		{
			// Both counts start at 0xff, and polling repeats for up to 300 reads until neither
			// count equals 0xff.
			int msgCount = 0xff, errCount = 0xff;
			// EMB and SPI tracing are switched off during polling and restored to their earlier
			// values afterward.
			bool EMBtrace = HWDebugging.Trace.EMBtrace;
			bool SPItrace = HWDebugging.Trace.SPItrace;
			HWDebugging.Trace.EMBtrace = false;
			HWDebugging.Trace.SPItrace = false;
			Zero_LVDSstatisticsTest();
			for (int tm = 300; tm > 0 && (msgCount == 0xff || errCount == 0xff); tm--) //Loop for a total of 300 times
			{
				int[] stat = Get_LVDSstatistics();
				msgCount = stat[1];
				errCount = stat[0];
			}

			HWDebugging.Trace.EMBtrace = EMBtrace;
			HWDebugging.Trace.SPItrace = SPItrace;
			// The rate is 255 whenever no messages were counted and 0 for messages without errors;
			// otherwise it is errors per message, so 3 errors in 600 messages gives 0.005.
			double ret;
			//Error Rate Analysis
			if (errCount == 0)
			{
				if (msgCount == 0)
				{
					ret = 255;
				}
				else
				{
					ret = 0;
				}
			}
			else
			{
				if (msgCount == 0)
				{
					ret = 255;
				}
				else
				{
					ret = (double)errCount / (double)msgCount;
				}
			}
			HW.WriteLine("N = {0} msg = {1}, err = {2}, rate = {3}", phase, msgCount, errCount, ret);
			return ret;
		}


// Phase range: 0-15

public static int FindBestPhase(double[] PhaseMap, int maxPhase)
{
	// Finds circular runs of zero-rate phases bounded by nonzero ones and returns the middle of
	// the longest run, with ties going to the lower boundary rate. Returns -1 when no zero lies
	// between nonzero phases, which includes an all-zero or all-nonzero map. Example with 16
	// phases, 0.5 at phase 2 and 0.1 at phase 9: run 3..8 gives center 6 with halfLength 3, and
	// the wrapping run 10..1 gives center 13 with halfLength 4, so 13 is returned.
	double Rate = 1000;
	int MaxLength = 0;
	int BestPhase = 0;

	int n = 0;
	while( n < maxPhase )
	{
		double phaseRate = PhaseMap[n];
		if( phaseRate == 0 )
		{
			n++;
			continue;
		}

		int Length = 1;
		double rRate = 0;
		// Length is the distance to the next nonzero phase, wrapping past the end; with a single
		// nonzero phase it wraps back to n itself, so Length equals maxPhase.
		while( (rRate=PhaseMap[(n + Length) % maxPhase]) == 0 ) 
    	    ++Length;

		int halfLength = Length / 2;
		int center = n + halfLength;  // The center of the segment is shifted to Right by halfLength

		double rLeft = phaseRate;

		// An even Length leaves an odd run with an exact middle, scored by the sum of both
		// boundary rates. An odd Length leaves an even run, so the center is placed next to the
		// lower-rate boundary and scored by that boundary's rate.
		if( (Length & 0x1) == 0 ) 
			rLeft += rRate; // phase == 0
		else
			if( phaseRate > rRate )
			{
				center++;
				rLeft = rRate;
			}

		if( halfLength > MaxLength || (halfLength == MaxLength && rLeft < Rate) )
		{
			MaxLength = halfLength;
			Rate = rLeft;
			BestPhase = (center % maxPhase);
		}

		// For the run that wraps past the end, this jump takes n past maxPhase and ends the loop.
		n += Length;  //Jump n past the end of the segment
	}

	bool success = MaxLength > 0;
	return success ? BestPhase : -1;
}
	}
}
