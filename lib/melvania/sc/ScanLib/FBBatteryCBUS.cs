/*
 * Reads smart-battery registers over a CBUS station and exposes the battery as a functional block.
 * BatteryTransportCBUS turns each register read into two byte-wide GET_BATTERY commands.
 * FBBatteryCBUS hands that transport to a SmartBattery only when the station qualifies; otherwise
 * the battery stays null and the initialization and scan hooks do nothing beyond marking the block
 * initialized.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
  public class BatteryTransportCBUS : BatteryTransport
  {
    public CBUSStation m_st;
    public BatteryTransportCBUS(CBUSStation _st)
    {   m_st = _st; }

    /// <summary>
    /// Sends GET_BATTERY twice for register n, with byte selector 0 and then 1, keeps the low 8
    /// bits of each reply and joins them low byte first. For example, replies 0x2C and 0x01 give
    /// 0x012C = 300. A negative reply or a thrown exception yields -1.
    /// </summary>
    public int ReadReg(int n)
    {
      try
      {
        // We do not want CBUS commands to generate exceptions here.. 

        int v0 = m_st.SendCmd("BATTERY",CBUS_CMD.GET_BATTERY, 0, n);
        int v1 = m_st.SendCmd("BATTERY",CBUS_CMD.GET_BATTERY, 1, n);

        if (v0 < 0 || v1 < 0) return -1;
        v0 &= 0xff;
        v1 &= 0xff;
        return v0 | (v1 << 8);
      }
      catch (System.Exception ex)
      {
        HWEnv.WriteLine("Exception in ReadReg {0}", ex.Message);
        return -1;
      }
    }
    public bool Ok
    {
      get
      {
        return true;
      }
    }

  }

  public class FBBatteryCBUS : CBUSFunctionalBlock
  {
    private SmartBattery m_battery;
    public SmartBattery b { get { return m_battery; } }
    public FBBatteryCBUS(CBUSStation st)
      : base(st)
    {
      FBlockSInitialized = false;
      // The battery is created only on a station whose CBUS_ID is 0x90 and whose firmware version
      // is at least 0x1e, or in emulation mode; in every other case m_battery and b stay null.
      if (st.CBUS_ID == 0x90)
      {
        if (HWDebugging.EmulationMode || (st.GetVER() >= 0x1e))
        {
          BatteryTransportCBUS bc = new BatteryTransportCBUS(st);
          m_battery = new SmartBattery(bc);
          HWEnv.WriteLine("SmartBattery software support enabled");
        }
        else
          HWEnv.WriteLine("SmartBattery not supported by firmware version = {0}", st.GetVER());
      }
      else
        HWEnv.WriteLine("SmartBattery not supported by CBUS_ID = {0}", st.CBUS_ID);

      
    }

    /// <summary>
    /// Logs the battery information when a battery exists, and marks the block initialized either
    /// way.
    /// </summary>
    override public void InitializeHardware()
    {
      if (m_battery != null)
        m_battery.LogInfo();
      FBlockSInitialized = true;
    }

    override public string name()
    {
      return "FBBattery";
    }
    public override string Id
    {
      get
      {
        return "FBBattery";
      }
    }
    public override void OnScanStart()
    {
      if (m_battery != null)
        m_battery.OnScanStart();
    }
    public override void OnScanEnd()
    {
      if (m_battery != null)
        m_battery.OnScanEnd();
    }
  }

 }
