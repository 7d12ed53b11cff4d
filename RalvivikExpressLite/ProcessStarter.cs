/*
 * Runs up to three optional delegate stages (scan, process, regenerate) in order on one STA worker
 * thread, while a wait cursor is shown and the window's toolbars, controls and menus are disabled.
 * StartProcess stores the delegates and stage names, sets the wait cursor and starts
 * DoProcessing1. Control enabling is switched by EnableControls, which the constructor subscribes
 * to the log window's OnStartCompute and OnStopCompute events. DoProcessing runs the later stages
 * only when the scan stage succeeds or is absent, rewrites the shared StateMonitor state after the
 * scan and process stages, and logs the time each stage took. Stop, Stopped and Wait let other
 * code cancel a run, poll the Canceled flag, and block until the worker clears m_thread and
 * signals proc_ready.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Reflection;
using melvania.SdkEx.GUI;
using melvania.SdkEx.Processing;

using melvania.lib.HWEnv;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.Resources;
using melvania.lib.Winc;
using melvania.sc.RalvivikBridge;

//////////////////////////////////////////////////////////////////////
namespace RalvivikExpressLite
{
  public class ProcessStarter
  {
    private ILogWinEx m_logWin;
    private ToolStripContainer    m_tb;
    private ToolStripButton       m_cancel;
    private Form                  m_form;
    /// <summary>
    /// Set by Stop and read by Stopped, so worker code that polls Stopped notices a cancel between
    /// its own steps.
    /// </summary>
    public  bool                  Canceled;
    private ScannerSpherical      m_ctl;
    private Control[]             m_ctrls;
    private ToolStripItem[]       m_menus;
    private StateMonitor m_StateMonitor;
    //////////////////////////////////////////////////////////////////////
    private Thread      m_thread;//The thread doing the processing
    private Proc        m_scanProcess;
    private Proc        m_processProcess;
    private Proc        m_regenProcess;
    private string      m_scanName;
    private string      m_procName;
    private string      m_regenName;
    /// <summary>
    /// Each flag is raised as its stage starts, so Stop knows which stage to report and whether the
    /// scanner must be aborted.
    /// </summary>
    private bool        m_scanning = false;
    private bool        m_processing = false;
    private bool        m_regening = false;

    /// <summary>
    /// Cursor saved by SetWaitCursor; ResetCursor and the scan-discard path put it back.
    /// </summary>
    private Cursor sv;
    public void SetWaitCursor()
    {
      sv = m_form.Cursor;
      m_form.Cursor = Cursors.WaitCursor;
      m_logWin.StartCompute();
    }
    public void ResetCursor()
    {
      m_form.Cursor = sv;

      m_logWin.StopCompute();
      m_logWin.SetProgress(0);
    }
    //////////////////////////////////////////////////////////////////////
    public void Update()
      //Called directly by ProcessingThread
    {
      // A direct cast, so a form of another type throws here; the null check only covers a missing
      // form.
      SscanMain scpMain = (SscanMain)m_form;
      if (scpMain == null)
        return;

      scpMain.SyncUpRGBComposite();
    }

    ///////////////////////////////////////////////////
    public ScannerSpherical Scanner { set { m_ctl = value; } }
    /// <summary>
    /// Maps each toolbar item to the Enabled value it had when controls were disabled, so
    /// re-enabling restores each item's own state rather than enabling all of them.
    /// </summary>
    private Hashtable m_ht = new Hashtable();
    public ProcessStarter
    (
      StateMonitor       st   ,
      ScannerSpherical   scCtl,
      ToolStripItem[] menus,
      Control[]       ctrls,
      ToolStripContainer co,
      ToolStripButton    stopButton,
      ILogWinEx           lwin
    )
    {
      m_StateMonitor = st;
      m_ctl    = scCtl;
      m_logWin = lwin;
      m_ctrls  = ctrls;
      m_menus  = menus;
      lwin.OnStartCompute += new FVV(DisableControls);
      lwin.OnStopCompute  += new FVV(EnableControls);

      
      m_tb  = co;
      m_cancel = stopButton;
      // The first control's top-level window becomes the form used for cursors and Invoke, so
      // ctrls must be non-empty.
      m_form = m_ctrls[0].TopLevelControl as Form;
    }
    ///////////////////////////////////////////////////
    public bool InProc{ get { return (m_thread != null); } }
    /// <summary>
    /// Disabling clears m_ht, records and disables every toolbar item, and enables the stop button.
    /// Enabling restores the items from m_ht. The plain controls and menus are set straight to
    /// _enable, with no saved state.
    /// </summary>
    public void EnableControls(bool _enable)
    {
      if (!_enable)
      {
        m_ht.Clear();
      }
      foreach (Object o in m_tb.Controls)
      {
        ToolStripPanel tsp = o as ToolStripPanel;
        if (tsp != null)
          foreach (ToolStrip ts in tsp.Controls)
            foreach (ToolStripItem tsi in ts.Items)
            {
              try
              {
                if (_enable)
                  tsi.Enabled = (bool)m_ht[tsi];
                else
                {
                  
                  // Hashtable.Add throws on a key already present, so an item reached twice in one
                  // pass is logged and skipped.
                  m_ht.Add(tsi, tsi.Enabled);
                  tsi.Enabled = false;

                  if (tsi.ToolTipText != null && tsi.ToolTipText.StartsWith("Proc"))
                  {
                    tsi.Enabled = false;
                  }
                }
              }
              catch (Exception ex)
              {
                LogWin.TraceError(ex);
              }
            }
      }
      // The stop button is the inverse of everything else, so it is usable only while a run has
      // the other controls disabled.
      m_cancel.Enabled = !_enable;

      foreach (Control c in m_ctrls)
      {
        c.Enabled = _enable;
      }
      foreach (ToolStripItem m in m_menus)
      {
        m.Enabled = _enable;
      }


      m_StateMonitor.Refresh();
    }
    ///////////////////////////////////////////////////
    public void EnableControls(){ EnableControls(true);  }
    public void DisableControls(){EnableControls(false); }
    ///////////////////////////////////////////////////
    public void Stop()
    {
      // Canceled is set first so worker code polling Stopped can see it while the hardware and
      // thread are being stopped below.
      Canceled = true;
      if (m_scanning)
      {
        m_ctl.Abort();
        m_scanning = false;
        m_logWin.LogEx.WriteLine("Scan Stopped");
        m_logWin.SetText("Scan Stopped");
      }
      if (m_processing && m_thread != null && m_thread.IsAlive)
      {
        m_processing = false;
        m_logWin.SetText("Processing aborted");
      }
      if (m_regening && m_thread != null && m_thread.IsAlive)
      {
        m_regening = false;
        m_logWin.SetText("Regeneration aborted");
      }
      if (m_logWin != null)
        m_logWin.SetProgress(0);

      IAzimuthAxis panAxis = Scan.Modules.GetPanAxis();
      if (panAxis != null)
      {
        panAxis.Cancel();
        panAxis.Stop();
      }

      IMirrorAxis tiltAxis = Scan.Modules.GetMirrorAxis();
      if (tiltAxis != null)
      {
        tiltAxis.Stop();
        tiltAxis.Cancel();
      }
      // The worker gets 5000 ms to end on its own before it is aborted.
      if (m_thread != null && m_thread.IsAlive)
      {
        if (!m_thread.Join(5000)) // wait up to 5 sec to finish 
        {
          m_thread.Abort();
        }
      }
      GC.Collect();
      GC.WaitForPendingFinalizers();
      // Invoke blocks until the UI thread has restored the cursor and stopped the compute
      // indicator.
      m_form.Invoke(new MethodInvoker(ResetCursor));
      m_thread = null;
    }
    ///////////////////////////////////////////////////
    public bool Stopped(bool clear)
    {
      bool wasCanceled = Canceled;
      if (clear)
        Canceled = false;
      if (wasCanceled)
        throw new UserBreakException("Processing aborted");
      return false;

    }
    ///////////////////////////////////////////////////
    public bool IsWorking()
    {
      return (m_thread != null) && (m_thread.IsAlive);
    }
    /// <summary>
    /// Static, so all ProcessStarter instances share one event. Being auto-reset, each Set releases
    /// a single waiter.
    /// </summary>
    static AutoResetEvent proc_ready = new AutoResetEvent(false);
    ///////////////////////////////////////////////////
    public void StartProcess(
      Proc scanProcess, string scanName,
      Proc processProcess, string procName,
      Proc processRegen, string regenName)
    {
      // A live run is announced to the user and stopped before its stored delegates are replaced.
      if (IsWorking())
      { 
        MsgErr.Err(MsgErrArea.EAR_DefaultAPPCancelScan, Form.ActiveForm,
          "The current process will be aborted");
        HWEnv.WriteLine("The current process will be aborted");
        Stop();
      }
      
      m_scanProcess = scanProcess;
      m_processProcess = processProcess;
      m_regenProcess = processRegen;
      m_scanName = scanName;
      m_procName = procName;
      m_regenName = regenName;

      // Clears any signal left from an earlier run so Wait cannot return on it.
      proc_ready.Reset();



      // From a non-UI thread the cursor change is only queued and may land after the worker
      // starts. On the UI thread Invoke runs it at once.
      if (m_form.InvokeRequired)
        m_form.BeginInvoke(new MethodInvoker(SetWaitCursor));
      else
        m_form.Invoke(new MethodInvoker(SetWaitCursor));

      m_thread = new Thread(new ThreadStart(DoProcessing1));
      m_thread.SetApartmentState(ApartmentState.STA);
      m_thread.Name = "SEL_work";

      m_thread.Start();

    }
    public Cursor PrevCursor {get{return sv;}  }
    //////////////////////////////////////////////////////////////////////
    public void DoProcessing1()
    {
      // The finally block clears the thread reference, releases anyone in Wait and restores the
      // cursor, whichever way DoProcessing exits, unless a newer run already holds the reference.
      try
      {
        DoProcessing();
      }
      finally
      {
        if (m_thread == null || m_thread == Thread.CurrentThread)
        {
          m_thread = null;
          proc_ready.Set();

          m_form.BeginInvoke(new MethodInvoker(ResetCursor));
        }
      }
    }
    /// <summary>
    /// The 5000 ms timeout makes the loop recheck IsWorking, because another waiter may take the
    /// single signal or the signal may come before WaitOne is reached.
    /// </summary>
    public void Wait()
    {
      while (IsWorking())
      {
        proc_ready.WaitOne(5000);
      }
    }
    //////////////////////////////////////////////////////////////////////
    public void DoProcessing()
      //Called in the ProcessingThread
    {
      
      // The flags are reset for each run so Stop does not act on a stage from an earlier run.
      m_scanning = false;
      m_processing = false;
      m_regening = false;
      long dt = 0;
      const ST stMask = ST.PROC_CANCELABLE;
      
      // With no stage given, the run ends at once and DoProcessing1 still releases waiters.
      if (m_scanProcess == null && m_processProcess == null && m_regenProcess == null)
      {
        m_thread = null;
        return;
      }


      // Starts as true, so when there is no scan stage the process and regenerate stages still
      // run.
      bool formerScan = true;
      if (m_scanProcess != null)
      {
        // DateTime ticks are 100 ns units; WriteTimeSpent converts them to minutes and seconds.
        dt = DateTime.Now.Ticks;
        m_scanning = true;
        try
        {
          formerScan = m_scanProcess();
        }
        catch (ThreadAbortException ex)
        {
          m_logWin.LogEx.WriteLine("Scan Stopped {0}", ex);
          // When Stop has already aborted the scanner it has also cleared m_scanning, so the
          // scanner is not aborted twice.
          if (m_scanning)
          {
            m_ctl.Abort();
            m_logWin.LogEx.WriteLine("Scan Stopped");
            m_thread = null;
          }
          
          return;
        }
        catch (OverheatException ex)
        {
          formerScan = false;
          m_ctl.Abort();
          m_form.BeginInvoke(new MethodInvoker(ResetCursor));
          m_scanning = false;
          m_logWin.SetText("Overheat, Scan Stopped, c3d file may be corrupted");
          string err1 = string.Format("Overheat! Scanner temperature exceeds safety limit ({0} "
            , Overheat.CriticalTemperature);
          string err2 = "Scan Stopped. Operating at high temperature can lead to serious hardware damage!";
          string err3 = string.Format("Details: T0={0:f1}, T1={1:f1}, T2={2:f1}",
            ex.Temperature[0], ex.Temperature[1], ex.Temperature[2]);
          m_logWin.LogEx.WriteLine("***** " + err1 + "C)!");
          m_logWin.LogEx.WriteLine("***** " + err2);
          m_logWin.LogEx.WriteLine("***** " + err3);
          MsgErr.Err( melvania.SdkEx.Processing.MsgErrArea.EAR_DefaultFAILScanOverheat
            , Form.ActiveForm
            , err1 + "°C)!\n" + err2 + "\n" + err3
            , "Danger!");
          m_thread = null;

          return;
        }
        catch (Exception ex)
        {
          formerScan = false;
          m_ctl.Abort();
          LogWin.TraceErrorEx(ex);
          m_scanning = false;
          m_logWin.LogEx.WriteLine("Scan Failed, c3d file may be corrupted, err: {0}", ex.Message);
          m_logWin.SetText("Scan Failed, c3d file may be corrupted");

          m_thread = null;
          return;
        }
        finally
        {
          WriteTimeSpent(dt);
        }

        // A non-null error list asks the user whether to continue. Yes forces the later stages to
        // run even if the scan returned false. No deletes the scan file and ends the run.
        string err = m_ctl.ErrList;
        if (err != null)
        {
          string s = string.Format("Scan errors detected:\n{0}\n Continue processing?", err);

          DialogResult r = MsgErr.Err(MsgErrArea.EAR_DefaultAPPScanListErrors, Form.ActiveForm, s,
            "Scan file quality alert", MessageBoxButtons.YesNo);

          if (r == DialogResult.Yes)
          {
            formerScan = true;
          }
          else
          {
            File.Delete(m_ctl.ScanFileName);
            LogWin.Default.LogEx.WriteLine("Scan discarded");
            m_form.Invoke(new MethodInvoker(delegate
            {
              m_logWin.StopCompute();
              m_form.Cursor = sv;
            }));
            m_thread = null;
            return;
          }

        }


        // Only these two exact stage names count as preview-type scans for the state choice below.
        bool scanf = m_scanName == "Scan Preview Complete" || m_scanName == "New Area Complete";

        // Example: a successful "New Area Complete" scan while PROC_ELTIMINATE_NOISE is set
        // replaces the state with that flag plus the mask. The same scan without the flag only
        // adds PROC_PREVIEW to the existing state. A failed scan sets SCANNED plus the mask.
        if (formerScan && scanf && (m_StateMonitor.State & ST.PROC_ELTIMINATE_NOISE) != 0)
          m_StateMonitor.State = ST.PROC_ELTIMINATE_NOISE | stMask;
        else if (formerScan && !scanf)
          m_StateMonitor.State = ST.PROC_ELTIMINATE_NOISE | stMask;
        else if (formerScan && scanf)
          m_StateMonitor.State |= ST.PROC_PREVIEW;
        else
          m_StateMonitor.State =  ST.SCANNED | stMask;

        if (m_scanName != null)
          m_logWin.LogEx.WriteLine(m_scanName);

        if (m_scanName != null)
          m_logWin.SetText(m_scanName);
      }


      if (formerScan)
      {
        if (m_processProcess != null)
        {
          dt = DateTime.Now.Ticks;
          try
          {
            m_processing = true;
            // A false return ends the run quietly, with no failure text, but still queues Update
            // so the composite view is refreshed.
            if (!m_processProcess())
            {
              m_form.BeginInvoke(new MethodInvoker(ResetCursor));
              m_form.BeginInvoke(new MethodInvoker(Update));
              m_processing = false;
              formerScan = false;
              
              m_thread = null;
              return;
            }
            // Invoke waits for Update to finish on the UI thread before the state is changed.
            m_form.Invoke(new MethodInvoker(Update));
          }
          catch (ThreadAbortException)
          {
            m_form.Invoke(new MethodInvoker(ResetCursor));
            return;
          }
          catch (Exception ex)
          {
            m_form.BeginInvoke(new MethodInvoker(ResetCursor));
            LogWin.TraceErrorEx(ex);
            m_processing = false;
            m_logWin.SetText("Processing Failed");

            m_thread = null;
            return;
          }
          finally
          {
            WriteTimeSpent(dt);
          }

          // The whole state is replaced, so no flags from the scan step carry over.
          m_StateMonitor.State = ST.P3D_MONOCHROME | stMask;

          if (m_procName != null)
            m_logWin.LogEx.WriteLine(m_procName);

          if (m_procName != null)
            m_logWin.SetText(m_procName);


        }
        
        if (m_regenProcess != null)
        {
          dt = DateTime.Now.Ticks;

          try
          {
            m_regening = true;
            // The regenerate delegate's bool result is ignored; only an exception counts as
            // failure.
            m_regenProcess();
          }
          catch (ThreadAbortException)
          {
            m_form.Invoke(new MethodInvoker(ResetCursor));
            m_thread = null;
            return;
          }
          catch (Exception ex)
          {
            m_form.BeginInvoke(new MethodInvoker(ResetCursor));
            LogWin.TraceErrorEx(ex);
            m_regening = false;
            m_logWin.SetText("Regenerate Failed");

            m_thread = null;
            return;
          }
          finally
          {
            WriteTimeSpent(dt);
          }

          if (m_regenName != null)
          {
            m_logWin.LogEx.WriteLine(m_regenName);
            m_logWin.SetText(m_regenName);
          }

        }

      }
      // Normal end. The cursor is restored here, and clearing m_thread lets DoProcessing1's
      // finally block signal proc_ready and queue a second ResetCursor.
      m_form.Invoke(new MethodInvoker(ResetCursor));
      m_thread = null;

    }
    ///////////////////////////////////////////////////
    private void WriteTimeSpent(long dtStart)
    {
      long dtEnd = DateTime.Now.Ticks;
      // Integer division drops fractions. For example, 7,545,000,000 ticks gives 754 s, which is
      // logged as 12min 34sec.
      long dt = (dtEnd - dtStart) / 10000000;
      long mins = dt / 60;
      long seconds = dt % 60;
      m_logWin.LogEx.WriteLine(string.Format("TimeSpan = {0}min {1}sec", mins, seconds));
    }
  #region CALL WRAPPER
    /// <summary>
    /// Binds a delegate to a starter so the pair can be run through the parameterless Invoke. An
    /// abort shows "Process aborted", any other exception is traced and the status text is cleared,
    /// and the delegate's result is discarded.
    /// </summary>
    public class CallWrapper
    {
      private ProcessStarter theStarter;
      
      private Proc called;
      
      public CallWrapper(ProcessStarter starter, Proc _called)
      {
        theStarter = starter;
        called = _called;
      }
      
      public void Invoke()
      {
        try
        {
          called();
        }
        catch(ThreadAbortException)
        {
          theStarter.m_logWin.SetText("Process aborted");
        }
        catch (Exception ex)
        {
          LogWin.TraceErrorEx(ex);
          theStarter.m_logWin.SetText("");
        }
      }
    }
    #endregion
    //////////////////////////////////////////////////////////////////////
    public static void InvokeWrapper(FVV dataProcess)
    {
      try
      {
        dataProcess();
      }
      catch(Exception ex)
      {
        if (ex is ThreadAbortException)
        {
          LogWin.Default.LogEx.WriteLine("Processing is aborted by user");
          LogWin.Default.SetText("Processing is aborted by user");
        }
        else
          MsgErr.Err(MsgErrArea.EAR_DefaultAPPProcessStarter, Form.ActiveForm, ex.Message);
      }
    }
  }
}
