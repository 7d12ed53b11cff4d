/*
 * Drives shutters on a bus station, each as a functional block that keeps its own open/closed
 * state. The base class opens by deactivating the station and closes by activating it. It records
 * the new state only when the call does not throw, and reports failures to the module error
 * handler instead of rethrowing. The wait variants issue the command, then sleep Delay
 * milliseconds between status polls until ActionDone reports completion. The laser shutter closes
 * itself during hardware initialization, and its two BR14 variants send dedicated open/close
 * commands and treat every action as finished at once.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.ScanStreaming;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
	public abstract class FB_Shutter : CBUSFunctionalBlock, IShutter
	{
    /// <summary>
    /// Default poll interval in milliseconds for the wait loops, returned by Delay unless a
    /// subclass overrides it.
    /// </summary>
    protected const int m_Delay = 500;
    public abstract string ShutterType();
    public virtual int Delay
    {
      get { return m_Delay; }
    }
    /// <summary>
    /// Reflects the last command that did not throw, not a hardware reading; it starts as
    /// XBUnknown, so IsOpen and IsClosed are both false until a first successful Open or Close.
    /// </summary>
    protected ShutterState State = ShutterState.XBUnknown;

    public FB_Shutter(CBUSStation st) : base(st)
		{
    }
    public override string Id
    {
      get
      {
        return Station.Name + "_Shutter";
      }
    }
    /// <summary>
    /// Unlike Close, this base version does not call CheckEnabled before acting.
    /// </summary>
    public virtual bool Open()
    {
      Env.WriteLine("Opening " + ShutterType() + " shutter");
      try
      {
        Station.Deactivate(0, 0);
        State = ShutterState.XBOpen;
        return true;
      }
      catch (Exception e1)
      {
        ModuleManager.ErrHandler.NotifyError("Failed to Open Shutter", e1, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
        return false;
      }
    }
    /// <summary>
    /// CloseNoCheck holds the closing logic; Close only adds the CheckEnabled step in front of it.
    /// </summary>
    public virtual bool Close()
    {
      CheckEnabled();
      return CloseNoCheck();
    }
    public virtual bool CloseNoCheck()
    {
      Env.WriteLine("Closing " + ShutterType() + " shutter");
      try
      {
        Station.Activate(0, 0);
        State = ShutterState.XBClose;
        return true;
      }
      catch (Exception e1)
      {
        ModuleManager.ErrHandler.NotifyError("Can't close " + ShutterType() + " shutter", e1, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
        return false;
      }
    }
    protected virtual bool ActionDone()
    {
      CBUS_CMD cmd = CBUS_CMD.CBSTATUS;
      int ss = Station.SendCmd(Station.Name, cmd, 0, 0);
      // Bit 0x10 of the CBSTATUS reply marks completion: a reply of 0x13 counts as done, 0x0F does
      // not.
      return (ss & 0x10) != 0;
    }

    public bool OpenWait()
    {
      if (!Open()) return false;
      // The do-while sleeps at least one Delay before the first status check and has no timeout,
      // so it ends only when ActionDone returns true; an exception from the status query reaches
      // the caller.
      do
      {
        System.Threading.Thread.Sleep(Delay);
      } while (!ActionDone());
      return true;
    }
    public bool CloseWait()
    {
      if (!Close()) return false;
      do
      {
        System.Threading.Thread.Sleep(Delay);
      } while (!ActionDone());
      return true;
    }
    /// <summary>
    /// Returns a TimeStamp built from Delay when the open command succeeds, and null when Open
    /// returned false.
    /// </summary>
    public TimeStamp tsOpen()
    {
      if (Open()) return new TimeStamp(Delay);
      return null;
    }
    public TimeStamp tsClose()
    {
      if (Close()) return new TimeStamp(Delay);
      return null;
    }
    public bool IsOpen { get { return State == ShutterState.XBOpen; } }
    public bool IsClosed { get { return State == ShutterState.XBClose; } }
  }

  public class FB_APD_Shutter : FB_Shutter
  {
    public FB_APD_Shutter(CBUSStation st)
      : base(st)
    {
    }
    public override string ShutterType()
    {
      return "Receiver";
    }
    public override string name()
    {
      return "ReceiverShutter";
    }
  }

  public class FB_LaserShutter : FB_Shutter
  {

    public FB_LaserShutter(CBUSStation st)
      : base(st)
    {
      InitOrder = 10;
      FBHardwarePresent = true;
    }
    public override string ShutterType()
    {
      return "Laser";
    }
    public override void InitializeHardware()
    {
      // Closes the shutter and waits for completion during hardware initialization; Close is
      // virtual, so the BR14 subclasses send their own commands here.
      CloseWait();
    }
    public override string name()
    {
      return "LaserShutter";
    }

    #region HL SlowScan - tweak with shutter

    /// <summary>
    /// These overrides only forward to the base implementations.
    /// </summary>
    public override bool CloseNoCheck() // for HL Scan
    {
      return base.CloseNoCheck();
    }
    public override bool Close()
    {
      return base.Close();
    }
    public override bool Open()
    {
      return base.Open();
    }
  }
    #endregion HL SlowScan

  #region BR14
  public class FB_LaserShutterSol : FB_LaserShutter
  {
    public FB_LaserShutterSol(CBUSStation st)
      : base(st)
    {
    }
    public override int Delay
    {
      get
      {
        return 250;
        }
    }
    /// <summary>
    /// Always reports completion, so OpenWait and CloseWait return after a single 250 ms sleep.
    /// </summary>
    protected override bool ActionDone()
    {
      return true;
    }
    public override string name()
    {
      return "LaserShutterSol";
    }
    /// <summary>
    /// Calls CheckEnabled first and sends SHUTTER_SOL_OPEN instead of deactivating the station;
    /// CloseNoCheck is not overridden, so it still takes the base activation path.
    /// </summary>
    public override bool Open()
    {
      CheckEnabled();
      Env.WriteLine("Opening " + ShutterType() + " shutter");
      try
      {
        Station.SendCmd("", CBUS_CMD.SHUTTER_SOL_OPEN, 0, 0);
        State = ShutterState.XBOpen;
        return true;
      }
      catch (Exception e1)
      {
        ModuleManager.ErrHandler.NotifyError("Failed to Open Shutter", e1, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
        return false;
      }
    }
    public override bool Close()
    {
      CheckEnabled();
      Env.WriteLine("Closing " + ShutterType() + " shutter");
      try
      {
        Station.SendCmd("", CBUS_CMD.SHUTTER_SOL_CLOSE, 0, 0);
        State = ShutterState.XBClose;
        return true;
      }
      catch (Exception e1)
      {
        ModuleManager.ErrHandler.NotifyError("Can't close " + ShutterType() + " shutter", e1, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
        return false;
      }
    }
  }
  public class FB_LaserShutterStepper : FB_LaserShutter
  {
    public FB_LaserShutterStepper(CBUSStation st)
      : base(st)
    {
    }
    public override int Delay
    {
      get
      {
        return 250;
      }
    }
    protected override bool ActionDone()
    {
      return true;
    }
    public override string name()
    {
      return "LaserShutterStepper";
    }
    /// <summary>
    /// Sends the same SHUTTER_SOL_OPEN and SHUTTER_SOL_CLOSE commands as FB_LaserShutterSol, with
    /// the same 250 ms delay and immediate completion.
    /// </summary>
    public override bool Open()
    {
      CheckEnabled();
      Env.WriteLine("Opening " + ShutterType() + " shutter");
      try
      {
        Station.SendCmd("", CBUS_CMD.SHUTTER_SOL_OPEN, 0, 0);
        State = ShutterState.XBOpen;
        return true;
      }
      catch (Exception e1)
      {
        ModuleManager.ErrHandler.NotifyError("Failed to Open Shutter", e1, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
        return false;
      }
    }
    public override bool Close()
    {
      CheckEnabled();
      Env.WriteLine("Closing " + ShutterType() + " shutter");
      try
      {
        Station.SendCmd("", CBUS_CMD.SHUTTER_SOL_CLOSE, 0, 0);
        State = ShutterState.XBClose;
        return true;
      }
      catch (Exception e1)
      {
        ModuleManager.ErrHandler.NotifyError("Can't close " + ShutterType() + " shutter", e1, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
        return false;
      }
    }
  }
  #endregion BR14
}
