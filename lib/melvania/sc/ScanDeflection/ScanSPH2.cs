using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using norlania.lib.math.scan;
using melvania.sc.RalvivikBridge;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.lib.Streaming;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanDeflection
{
	/// <summary>
	/// Calculator of the parameters could be displayed before scan restart (parameter tooltip popup).
	/// </summary>
	public class SphPointStreamCalculator 
	{
		//Encoder period values in ns
		public const double EncPeriodMin = 51.440329218106996;
		public const double EncPeriodMax = 565.8436213991769;
		private double VDens; 
		private double HDens;
		
		#region Config values
		int m_WindowLength = 392;
		double m_fc = 80;
		int m_WindowLength2;
		int m_PEnc;
		int m_MEnc;
		melvania.lib.Interfaces.CONVMODE m_cm;
		#endregion

		/// <summary>
		/// Constructs object based on the fixed HW values
		/// </summary>
		/// <param name="quartz"></param>
		/// <param name="penc"></param>
		/// <param name="menc"></param>
		public SphPointStreamCalculator(double quartz, int penc, int menc)
		{
			// Quartz frequency is kept as given; DataRate divides it by the window length, so the
			// two must share the units the speed formulas expect.
			m_fc = quartz;
			m_PEnc=penc;
			m_MEnc = menc;
		}

		/// <summary>
		/// Updates what is related to the configuration.
		/// </summary>
		public void UpdateCfg(melvania.lib.Interfaces.CONVMODE cm, int wl, int wl2)
		{
			// The window length feeds DataRate and MFBPP, so estimates read before this call use
			// the default of 392.
			m_cm = cm; m_WindowLength=wl; m_WindowLength2=wl2;
		}

		/// <summary>
		/// Sets densities in by specific values
		/// </summary>
		/// <param name="_HDens"></param>
		/// <param name="_VDens"></param>
		public void SetDens(double _HDens, double _VDens)
		{
			this.HDens = _HDens; this.VDens = _VDens;
		}

		/// <summary>
		/// With the default 80 and a window of 392 this is about 0.204; VSpeed scales it by 1e6.
		/// </summary>
		public double DataRate
		{
			get{return m_fc/m_WindowLength;}
		}

		public double T0
		{
			get{return 1/this.HSpeed/360;}
		}

		/// <summary>
		/// Densities are per degree; a VDens of 10 gives 3600 points per mirror turn. Zero
		/// densities make VSpeed and HSpeed divide by zero, so SetDens must be called with nonzero
		/// values first.
		/// </summary>
		public double VPoints
		{
			get{return 360*this.VDens;}
		}


		// in Hz
		public double VSpeed
		{
			// Example: 1e6*0.204/3600 is about 56.7 Hz for VDens 10.
			get{return 1e6*DataRate/(VPoints);}
		}


		public double HSpeed
		{
			// One pan turn takes HDens*360 mirror turns; with HDens 10 and 56.7 Hz this gives
			// about 0.0157.
			get{return VSpeed/(HDens*360);}
		}

		/// <summary>
		/// The product is truncated to a whole number of bytes.
		/// </summary>
		public long Size0PerDeg
		{
			get{return (long)(HDens*VDens*360*MFBPP(HSpeed));}	
		}

		/// <summary>
		/// Modes not listed keep a ratio of 1.0, meaning no compression is assumed.
		/// </summary>
		public double FileAvgCompression
		{
			get
			{
				switch(m_cm)
				{
					case melvania.lib.Interfaces.CONVMODE.C7:
					case melvania.lib.Interfaces.CONVMODE.C5:
					case melvania.lib.Interfaces.CONVMODE.MULTSAMP:
						return (20.0/76.0);
					case melvania.lib.Interfaces.CONVMODE.PTHSYNC:
						return (44.0/64.0);
					case melvania.lib.Interfaces.CONVMODE.PWIDERES:
						return (30.0/42.0);
				}
				return 1.0;	
			}
		}

		/// <summary>
		/// Estimated bytes per point for the current conversion mode and pan speed.
		/// </summary>
		private double MFBPP(double hspeed)
		{
			double sum = 48.0;
			switch(m_cm)
			{
				// These two modes return a fixed size and skip the window-length terms below.
				case melvania.lib.Interfaces.CONVMODE.C5:
					return 32.0;
				case melvania.lib.Interfaces.CONVMODE.C7:
					return 40.0;
				case melvania.lib.Interfaces.CONVMODE.PTHSYNC:
					sum=16.0; break;
				case melvania.lib.Interfaces.CONVMODE.PWIDERES:
					sum=21.0; break;
				default: break; //default scan ==0
			}
			//this is worst case - so many long packets as possible
			sum+=12.0*m_WindowLength/(EncPeriodMin*m_fc);
			//Here and below we imply flat part of period in silver cmii file
			//computed for m_WindowLength95
			double encper=1.0e6/(hspeed*m_PEnc);
			// A slow pan gives a long period, which is clamped to EncPeriodMax; a fast pan is
			// clamped to EncPeriodMin, so this term never exceeds the worst-case term above.
			encper=Math.Max(EncPeriodMin,Math.Min(EncPeriodMax,encper));//to imply that encoder is changing
			sum+=12.0*m_WindowLength/(encper*m_fc);
			return sum;
		}
	}

	/// <summary>
	/// Scan starter for OEM models.
	/// </summary>
	public class ScanOEMStarter:ScanMirrorStarter
	{
		protected static ScanHeaderInfo CreateOEMScanHeaderInfo(SphericalScanData _spd)
		{
			ScanMirrorStarter.UpdateSCalc(_spd);
			// The -2520 to 2520 range matches the area returned by GetAreas.
			ScanHeaderInfo sh = new OEMScanHeaderInfo(ScannerEnv.GetVersion(),_spd.HDens, 
														_spd.VDens, -2520.0, 2520.0);
			return sh;
		}


		public static ScanOEMStarter _CreateOEMStarter(SphericalScanData _spd, 
																																			  out ScanHeaderInfo sh)
		{
			sh = ScanOEMStarter.CreateOEMScanHeaderInfo(_spd);
			ScanOEMStarter ss = new ScanOEMStarter();
			ss.ScanInfo = new SphericalScanInfoEx(_spd);
			ss.ScanData = _spd;
			return ss;
		}

		/// <summary>
		/// Starts a scan based on _spd information.
		/// </summary>
		/// <param name="_spd"></param>
		public override bool Run(SphericalScanData _spd)
		{
			ILogWin lw = LogWin.Default;
			TextWriter w = lw.Log;
			DateTime t1 = DateTime.Now, t0 = DateTime.Now;
			BA_BBUS_Module bbm=null;
			try
			{
				// Cancel is reset here because Run returns false whenever it is still set after
				// the finally block.
				m_Cancel = false;
				this.m_tread = Thread.CurrentThread;
				base.RaiseEventOnStartScan();
				ChkMirrorIndexErrors();
				t0 = DateTime.Now;

					string id;
					base.ExtractConfigurationInformation(out id);
					
					//Save parameters before encoder check because it can return error
					ScanWriter.SaveParameters();
				
					StartMotorsWithTemperatureCheck();			
					
					t1 = DateTime.Now;
				  
					if(this.ProcBuf == null) 
					{
						ProcBuf = new C7ProcBuffersV2(1);
					}

				    OpManager.SetPassIdx(0);
				    DateTime st2 = DateTime.Now;
				    TimeStamp tStart = OpManager.PrepareForScanStart();
				    w.WriteLine("PrepareForScanStart {0:F3} sec", ScanStarterBase.ElapsedSeconds(st2));
				    StreamScanHelper hlp = OpManager.Helper;
				    //This will lead to complex situation, we should use Ax0 at first.
				    IMCBspModule digital = ModuleManager.Instance.GetCommunicationModule().m_digital;
				    bbm = digital.LVDS as BA_BBUS_Module;
				    // The clock is reset only on real hardware and only when the LVDS module is a
				    // BA_BBUS_Module; the finally block stops it under the same null check.
				    if(bbm!=null)
				    {    
					    if(!HWDebugging.EmulationMode)
					    {
						    bbm.ResetClock();
						    //When we have issues with reset hits, we can clean up chipsets here.
						    digital.InitSignals();
					    }
				    }
				    Env.WriteLine("Start Scan");
				    // Streaming runs on real hardware, or in emulation only when a file is the
				    // source.
				    if  ((!HWDebugging.EmulationMode || HWDebugging.UseFileForStreaming()))
				    {
					    // RunLoop returns true for a failed calibration as well as a cancel; both
					    // make Run return false.
					    m_Cancel = RunLoop(_spd.CalibrationOptions, tStart, hlp);
				    }
			}
			catch(Exception e)
			{
				Env.WriteLine("Error: "+e.Message+"\n"+e.StackTrace);
                LogWin.Default.LogEx.WriteLine("Error: " + e.Message);
                LogWin.Default.LogEx.Flush();
				// The finally block still runs, so the motors are stopped and the end-of-scan
				// events fire even after an error.
				return false;
			}
			finally
			{
				DateTime tEnd = DateTime.Now;
				// Errors from StopClock or EndScan are logged and not rethrown, so OnEndScan and
				// the post-scan log always run.
				try
				{
					if(bbm!=null)
						bbm.StopClock();
					EndScan();
				}
				catch(Exception ex)
				{
					Env.WriteLine("*****Error in EndScan: {0}", ex);
				}
				OnEndScan();
				ScanStarterBase.LogPostScanData(t1, t0, tEnd);
				m_tread = null;
			}
			if(m_Cancel) return false;
			return true;
		}

		/// <summary>
		/// Runs a scan start part of the scan ScanData(shoud be set)
		/// </summary>
		protected bool RunLoop(CalibrSect cse, TimeStamp st, StreamScanHelper _Helper)
		{
			bool calBefore = CalSecH.Before(cse);
			// Calibration is skipped in emulation, so scanning starts at once.
			if ((!HWDebugging.EmulationMode) &&
				!base.DoCalibration(0, cse, true, !calBefore, st))
			{
				return true;
			}
			ScanSection(_Helper);
			if(m_Cancel)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Reads and saves scan acquisition section. 
		/// </summary>
		public bool ScanSection(StreamScanHelper _Helper)
		{
			TextWriter w = LogWin.Default.Log;
			DateTime start = DateTime.Now;
			TextWriter log = LogWin.Default.LogEx;
			try
			{
				this.LaserScan();
				RecType rt = RecTypes.WorkTypeMFC(0);
				if (this.SavePrecomputedStream)
				{
					rt = RecTypes.WorkPrecomputed(0);
				}
				try
				{
					if(m_Cancel) return false;
					CommunicationModuleHelper.OnIsoStartCall = new OnIsoStart(this.OnStartIso);
					CommunicationModuleHelper.OnIsoStopCall = new OnIsoStart(this.OnStopIso);
					string c3dFile=null;
					if (HWDebugging.UseFileForStreaming())
						c3dFile = HWDebugging.EmulationC3DFile;
					ScanRecordParams sp = new ScanRecordParams
						{
						len = 0UL,
						time = 0L,
						rFile = ScanWriter.recfile,
						rType = rt,
						prStart = 0,
						prEnd = 0,
						VRes = ScanInfo.VRes,
						HRes = ScanInfo.HRes,
						SlowProcess = ProcBuf,
						PanStart = 0, 
						PanEnd = 0,
						areas = GetAreas(45.0), 
						EnableProgress = false,
						ScanTermination = ScanTerminationOptions.NoTermination,
						IsMaint = this.IsMaint,
						CheckPanOptions = ScanInfo.CheckPan,
						UseAbsoluteAzimuth = ScanInfo.UseAbsoluteAzimuth,
						sFromFile = c3dFile
						};
					// The ISO callbacks set above start the mirror when streaming begins and log
					// the pan position when it ends.
					base.StreamingReceive(sp, _Helper, true);
					if(m_Cancel) return false;
				}
				finally
				{
					CommunicationModuleHelper.OnIsoStartCall = null;
					PrintLVDS(RalvivikBridge.Scan.Modules.GetCommunicationModule().m_digital);
				}
			}
			finally
			{
				if (m_Cancel)
					this.RaiseEventScanSectionCompleted(new ScanPhaseEventArgs(ScanPhaseEvent.FailScan, "Stop Scan requested", m_scanData.ScanFileName));
			}
			// Reached only when streaming finished without an exception.
			ScanMirrorStarter.FirstCalibr = 0;
			return !m_Cancel;
		}

		public override void OnAfterScanSection(int idx, int iarea)
		{
		}

		//always returns one sectors
		//the old semantic is true, because we use old barrel() firmware
		public double[][] GetAreas(double _supportAngle)
		{
			// The single area spans the full -2520 to 2520 range and leaves out the support angle
			// on both sides of the turn.
			return new double[][]{new double[]{-2520.0, 2520.0, _supportAngle, 360.0 - _supportAngle}};
		}

		protected TimeStamp StartContinuousScan()
		{
			//This will lead to complex situation, we should use Ax0 at first.
			IDeflectionScan def = modules.DeflectionSystem();
			var p0 = this.ScanInfo;
			double f = p0.MirrorSpeed;
			def.MirrorAxis.SpeedUp(f);
			TimeStamp r = TimeStamp.Zero;
			return r;
		}

		protected override void OnStartIso()
		{
			TimeStamp r = this.StartContinuousScan();
			r.Wait();
		}
		
		protected void OnStopIso()
		{
			IAzimuthAxis ax = ModuleManager.Instance.GetPanAxis();
			if (ax != null)
			{
				HWEnv.Log.WriteLine("StopIso at position {0} ",ax.GetPosition());
			}

		}
		/// <summary>
		/// Additional actions after scan end.
		/// </summary>
		protected override void EndScan()
		{
			//This will lead to complex situation, we should use Ax0 at first.
			ChkMirrorIndexErrors();
			StopMirrorMotor();
		}
		
		protected override TimeStamp StartMotors()
		{
			//This will lead to complex situation, we should use Ax0 at first.
			IDeflectionScan def = modules.DeflectionSystem();
			IAzimuthAxis ax=melvania.sc.RalvivikBridge.Scan.Modules.GetPanAxis();
			IMirrorAxis axis=melvania.sc.RalvivikBridge.Scan.Modules.GetMirrorAxis();
			axis.ResetCancel();
			axis.PowerUp();
			axis.SpeedUp(this.scaninfo.MirrorSpeed, axis.AccelerationRps);
			// The pan axis is optional; without it only the mirror spins.
			if(ax!=null)
			{
				ax.ResetCancel();
				ax.PowerUp();
				ax.SpeedUp(this.scaninfo.PanSpeed, ax.Acceleration);
			}
			this.LaserScan();
			melvania.sc.RalvivikBridge.OperationModeManager.CMEAS();
			return TimeStamp.Zero;
		}

		public override SphericalScanData ScanData
		{
			set
			{
				this.m_scanData = value;
			}
		}

		public static ScanOEMStarter GetOEMScanStarter(SphericalScanData _spd, 
																																	  IRecFile _rf)
		{
			ScanHeaderInfo sh;
			ScanOEMStarter ss = ScanOEMStarter._CreateOEMStarter(_spd,out sh);
			ss.ScanWriter = new ScanWriterN(_rf);
			// The writer must exist before its header parameters are assigned.
			ss.ScanWriter.Params=sh;
			PrepareScannerRun(_spd);
			return ss;
		}

		protected override void AttachLogToScan()
		{
		}
	}
}
