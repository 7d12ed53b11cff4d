/*
 * Abstract scan starter for a rotating-mirror scanner, built on ScanStarterBase. Subclasses start
 * the motors and finish the scan, and this class supplies the shared steps. It records calibration
 * sections through the streaming helper and shifts the stored angle areas by a pan offset. It
 * reads temperatures right after the motors start and stops the mirror on overheat. It aborts a
 * running scan by stopping streaming, the laser and the deflection system in turn, then waits for
 * the scan thread. Static helpers set the operating mode before a run and build the scan header.
 * The static FirstCalibr counter is shared by every instance.
 */
namespace melvania.sc.ScanDeflection
{
using System;
using System.IO; //TextWriter
using System.Threading; //Thread
using melvania.lib.Gen; //LogWin
using melvania.lib.HWEnv; //TimeStamp
using norlania.lib.math.scan; //SphericalScanData
using norlania.lib.math; //SphericalAreas
using melvania.lib.Interfaces; //OverheatSafety interface; IDefStream; SphericalAreaEx
using melvania.sc.ScanLib; //DeflectionSystem
using melvania.sc.Deflection; //IDeflectionScan
using melvania.sc.RalvivikBridge; //ScanStarterBase
using melvania.sc.HWCore; //USBDevice
using melvania.lib.Streaming; //RecordFile
using melvania.sc.ScanStreaming; //StreamScanHelper


// * ScanMirrorStarter *

public abstract class ScanMirrorStarter : ScanStarterBase
{
    /// <summary>
    /// Mirror speed is in revolutions per second, pan speed in revolutions per minute, and the
    /// sector is printed in whole degrees.
    /// </summary>
    protected const string cstrLogFmt = "Step {0}, MirrorSpeed(RPS)={1:f3}, PanSpeed(RPM)={2:f3}, Sector={3:f0} degrees";

    //ctor
    protected ScanMirrorStarter() { }

    private bool _stopMirrorAfterScan = true;

    public bool StopMirrorAfterScan {
        get { return _stopMirrorAfterScan; }
        set { _stopMirrorAfterScan = value; }
    }

    protected int m_iarea;
    /// <summary>
    /// Angle areas: GetAreasArray treats entry 0 of each row as the minimum azimuth and entry 1 as
    /// the maximum.
    /// </summary>
    protected double[][] m_areas;

    /// <summary>
    /// First sub-index of the calibration loop. At -1 the first ScanCalibration call writes one
    /// extra record, of type one below the base type, before index 0. ScanCalibration then sets it
    /// to 0, so later calls in any instance skip that record.
    /// </summary>
    protected static int FirstCalibr = -1;

    protected abstract TimeStamp StartMotors();
    protected abstract void EndScan();
    public abstract void OnAfterScanSection(int idx, int iarea);
    protected abstract void OnStartIso();

    /// <summary>
    /// The configuration's mode parameters are stored in the scan data before densities are
    /// recomputed from speed.
    /// </summary>
    public static void UpdateSCalc(SphericalScanData _spd)
    {
        norlania.lib.math.scan.ConfigModeParams cmd = ScannerEnv.OpModes.GetConfigParams(_spd.Configuration);
        _spd.ConfigData.SetData(cmd);//AscanSpotDivisionSup*
        _spd.UpdateDensBySpeed();//based on _scan.AscanDataList
    }//UpdateSCalc

    protected ILaserAggregate GetLasetAggregate() { return modules.GetlaserAggregate(); }

    public override void OnBeforeScanSection(melvania.lib.Streaming.ChainSegment _ch)
    {
        // Only a FastScanChainSegment replaces m_ch, so AbortScan prints statistics of the last
        // fast-scan segment.
        if (!(_ch is melvania.sc.ScanStreaming.FastScanChainSegment))
            return;

        m_ch = _ch;
    }

    protected void ChkMirrorIndexErrors()
    {
        melvania.lib.Interfaces.IMirrorAxis mi = Scan.Modules.GetMirrorAxis();
        melvania.lib.Interfaces.IEncoder ecode = mi.Encoder;
        // The encoder checks its own index errors, labelled "Mirror"; its reaction is up to the
        // encoder.
        ecode.CheckIndexError("Mirror");
    }//ChkMirrorIndexErrors

    protected override void LaserScan()
    {
        GetLasetAggregate().LaserScan();
    }//LaserScan

    /// <summary>
    /// Stop mirror motor only; use StopScan and HWReset for full stop
    /// together with streaming and laser
    /// </summary>
    protected void StopMirrorMotor()
    {

        GetLasetAggregate().LaserIdle();

        GetLasetAggregate().LaserCheckInvisible();

        melvania.lib.Interfaces.IDeflectionScan defl = ((DeflectionModuleManager)modules).DeflectionSystem();
        defl.MirrorAxis.Stop();//should stop mirror

        // The axis is stopped before it is powered down, after the laser has gone idle.
        defl.MirrorAxis.PowerDown();
    }//StopMirrorMotor

    /// <summary>
    /// The stop request is set first, so even a call from the scan thread flags the stop. Streaming
    /// stop, laser reset and deflection abort each have their own try, so one failure does not skip
    /// the next step.
    /// </summary>
    public override void AbortScan()
    {
        try
        {
            SetStopRequest();
            // On the scan thread only the flag is set. The finally block still raises the FailScan
            // event, and the wait loop is skipped because the thread would wait for itself.
            if (Thread.CurrentThread == MyThread) return;
            try { StopStreaming(); }
            catch (Exception ex)
            {
                LogWin.Default.LogEx.WriteLine("***Exception in AbortScan-StopStreamin***" + ex.Message);
                HWEnv.ErrorLog.WriteLine("***Exception in AbortScan-StopStreamin***" + ex.ToString());
            }

            melvania.sc.HWCore.IInterface usbDevice = HWCore.USBDevice.Instance;
            // Outside emulation, a USB device that is not ready leaves the laser and deflection
            // untouched. The finally block still runs, but the method returns before the wait
            // loop.
            if (!HWDebugging.EmulationMode && !usbDevice.Ready)
                return;

            try
            {
                GetLasetAggregate().LaserReset();
            }
            catch (Exception ex)
            {
                // don't let laser stop crash the scanning 
                LogWin.Default.LogEx.WriteLine("***Exception in StopScan-LaserReset***" + ex.ToString());
                HWEnv.ErrorLog.WriteLine("***Exception in StopScan-LaserReset***" + ex.ToString());
            }

            // prevents programes staying in 'src.ScanScreen.StopScan'
            try
            {
                ((DeflectionModuleManager)modules).DeflectionSystem().AbortScan();
            }
            catch (Exception ex)
            {
                LogWin.Default.LogEx.WriteLine("***Exception in StoptScan-DeflectionStopScan***" + ex.Message);
                HWEnv.ErrorLog.WriteLine("***Exception in StoptScan-DeflectionStopScan***" + ex.ToString());
            }
        }//try
        catch (Exception ex)
        {
            LogWin.Default.LogEx.WriteLine("***Exception in StopScan-***" + ex.Message);
            HWEnv.ErrorLog.WriteLine("***Exception in StopScan-***" + ex.ToString() );
        }//catch
        finally
        {
            RaiseEventScanSectionCompleted(new ScanPhaseEventArgs(ScanPhaseEvent.FailScan,
                "Scan Stopped", m_scanData.ScanFileName));
            LogWin.Default.LogEx.WriteLine("***Scan stopped***");
        }//finally

        while (MyThread != null && MyThread.IsAlive)
        {
            if (Thread.CurrentThread == MyThread) return;
            // Joining the current thread with a timeout just blocks for 200 ms, so the scan thread
            // is polled until it ends.
            Thread.CurrentThread.Join(200);
        }//while
        // Statistics are printed only after the scan thread has finished.
        if (m_ch != null)
            m_ch.PrintStatistics(Env.log);

    }//AbortScan

    protected override void CloseShutter(norlania.lib.math.scan.CalibrSect cse, TimeStamp st)
    {
        // Neither cse nor st is used; the shutter closes when the laser aggregate goes into
        // calibration mode.
        GetLasetAggregate().LaserCalibrate();//Close shutter
    }//CloseShutter

    #region temperature
    protected void StartMotorsWithTemperatureCheck()
    {
        //when hardware testing (e.g. sawtooth input) the motor actually does not start
        //so this becomes false[always?] alarm
        if (HWDebugging.EmulationMode) 
            return;

        StartMotors();

        double[] thermo = modules.m_TSManager.GetThermo();
        ScanWriter.NoteThermo("T_BEFORE", thermo);

        // With no overheat checker, the temperatures are only noted and the motors keep running.
        if (overheat != null)
            if (overheat.CheckAndNotify(thermo))
            {
                StopMirrorMotor();
                overheat.Signal();
            }//if overheat
    }//StartMotorsWithTemperatureCheck
    #endregion

    protected double[][] GetAreasArray(double dp)
    {
        double[][] areas = m_areas;
        // If RFraction(dp, 360) is within 0.1 of zero, the shared m_areas array itself is
        // returned, so it must not be changed. Otherwise each row is cloned and shifted: with dp =
        // 30, a row {10, 50, ...} becomes {40, 80, ...}.
        if (Math.Abs(MyMath.RFraction(dp, 360)) > .1)
        {
            int na = areas.GetLength(0);
            areas = new double[na][];
            for (int ia = 0; ia < na; ia++)
            {
                areas[ia] = (double[])m_areas[ia].Clone();
                areas[ia][0] += dp;//AMin
                areas[ia][1] += dp;//AMax
            }//for
        }//if pan is not zero
        else dp = 0;
        return areas;
    }//GetAreasArray

    protected void ScanCalibration(bool f, int idx, bool FalseOnly)
    {
        TextWriter eout = LogWin.Default.LogEx;
        TextWriter log = LogWin.Default.Log;

        // bStart from DoCalibration arrives here as f. Together with the pass index it picks the
        // base record type, or the precomputed type when a precomputed stream is saved.
        RecType rt = melvania.lib.Streaming.RecTypes.CalibTypeMFC(idx, f);

        if (_savePrecomputedStream)
        {
            rt = melvania.lib.Streaming.RecTypes.CalibTypePrecomputed(idx, f);
        }

        double[][] areas = GetAreasArray(0);
        eout.WriteLine("Scanning calibration section for pass {0} .", idx);
        eout.Flush();
        // Loop bounds, worked: FirstCalibr -1 and FalseOnly false give subi -1 and 0, so records
        // rt-1 and rt. FirstCalibr -1 and FalseOnly true give only rt-1. FirstCalibr 0 gives only
        // rt, or nothing when FalseOnly is set.
        int FinalCalibration = FalseOnly ? -1 : 0;
        DateTime ct = DateTime.Now;//start time
        for (int subi = FirstCalibr; subi <= FinalCalibration; subi++)
        {
            // A failing record is only logged and the loop goes on; the LVDS status is printed
            // after every attempt, failed or not.
            try
            {
               
                    StreamScanHelper h = Scan.OpModes.Helper;
                    ScanRecordParams par = new ScanRecordParams
                    {
                        len = (ulong)base.CalibLength,
                        time = calibTime,
                        rFile = _scanWriter.recfile,
                        rType = (RecType)((int)rt + subi),
                        SlowProcess = _procBuf,
                        areas = areas,
                        VRes = ScanInfo.VRes,
                        HRes = ScanInfo.HRes,
                        CheckPanOptions = ScanInfo.CheckPan,
                        ScanTermination = ScanTerminationOptions.NoTermination,
                        IsMaint = IsMaint,
                        EnableProgress = false
                    };

                      StreamingReceive(par, h, false);
                    

                RaiseEventScanSectionCompleted(
                    new ScanPhaseEventArgs(ScanPhaseEvent.ZCalibration,
                    "Calibration section completed: " + idx, m_scanData.ScanFileName));
            }
            catch
            {//mayby nothing recorded and len==0
                eout.WriteLine("Calibration Section Exception pass {0}.", idx);
            }//catch
            finally
            {
                var lvds = Scan.Modules.GetCommunicationModule().m_digital;
                PrintLVDS(lvds);
            }//finally
        }//for all tail
        FirstCalibr = 0;//to skip first tail at next segment
        log.WriteLine("Calibr sect {0} sec", ScanStarterBase.ElapsedSeconds(ct));

    }//ScanCalibration

    /// <summary>
    /// Scan calibration section either start or end
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="st"></param>
    /// <param name="cse"></param>
    /// <param name="FalseOnly"></param>
    /// <param name="bStart"></param>
    protected bool DoCalibration(int idx,norlania.lib.math.scan.CalibrSect cse, bool bStart, bool FalseOnly,
        TimeStamp st)
    {
        // With FalseOnly, only the extra -1 record would be written. Once FirstCalibr is 0 there
        // is nothing to record, so it reports success without touching the shutter.
        if (FalseOnly && FirstCalibr >= 0)
            return true;

        // false means m_Cancel was seen after the shutter closed or after recording.
        CloseShutter(cse, st);          //close shutter before every bath !!!
        if (m_Cancel) return false;

        ScanCalibration(bStart, idx,FalseOnly);//Scan Calibration section just before scan start
        if (m_Cancel) return false;

        return true;

    }//DoCalibration

    protected static ScanHeaderInfo CreateScanHeaderInfo(norlania.lib.math.scan.SphericalScanData _spd)
    {
        UpdateSCalc(_spd); //based on _scan.AscanDataList

        double PMin, PMax;
        SphericalAreas SA = _spd.Areas;
        // Example: pan segments 0–90 and 180–270 give PMin 0 and PMax 270 in the header.
        SphericalAreas.GetPanRange(SA.m_PanSegs, out PMin, out PMax);//whole pan span is needed, not only first segment
        ScanHeaderInfo info = new ScanHeaderInfo(ScannerEnv.GetVersion(),
            _spd.HDens, _spd.VDens, PMin,PMax, _spd.Areas.GetRectangles());
        return info;
    }//CreateScanHeaderInfo

    /// <summary>
    /// Sets the configuration, frequency 0 and scan preparation in that order. Any exception is
    /// traced and turned into false, so a failed preparation does not throw.
    /// </summary>
    protected static bool PrepareScannerRun(SphericalScanData _spd)
    {
        try
        {
            ScannerEnv.OpModes.SetConfigurationX(_spd.Configuration);
            Scan.OpModes.SetFreq(0);
            Scan.OpModes.PrepareForScan();   //ensure no laser
            return true;
        }
        catch (Exception ex)
        {
            LogWin.TraceError(ex);
            return false;
        }
    }//PrepareScannerRun

}//class ScanMirrorStarter

}//namespace
