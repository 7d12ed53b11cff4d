/*
 * Base for BY7X scanner modules reached over USB. It downloads FPGA microcode through flash
 * control transfers, loads ADC microcode over SPI, and starts and stops the data stream. The
 * constructor creates the USB interface and the MCBsp helper and has the subclass build its
 * registers. Unless emulation mode is on, it then runs ReloadMicrocodeLoop when the USB device is
 * ready. That loop asks an optional static hook whether to retry, then calls ReloadMicrocode up to
 * eight times, which uses DownLoadXilinx. StartDataStream and StopDataStream share m_bIsoStarted,
 * LogUsbState and the FIFO ZERPTR bit.
 */
namespace melvania.sc.HWCore
{
//*********************************************************************************************************
//  BY7X Module, includes all modules associated with the BY7X embedded scanner LVDS initialization
//*********************************************************************************************************
using System;
using System.Collections;
using System.Threading;
using JetBrains.Annotations;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

public abstract class BY7XModuleBase : BYModule
{

 /// <summary>
 /// The subclass sets this in CreateMCBspRegisters during construction. It must be set before
 /// ReloadMicrocodeLoop, because XilinxLoaded reads Registers.
 /// </summary>
 protected MCBspRegistersBase m_Registers;

 private MCBspUSB m_MCBsp;

 public bool HardwareInitialized;

 private LVDSModule m_LVDS;

 protected abstract void CreateMCBspRegisters();

 // --------------------------------------------------------------------------

 public BY7XModuleBase(BY73Version _ver, int _MaintCode)
  : base("BY73", _MaintCode)
 // --------------------------------------------------------------------------
 {
  // m_usb is created first because m_emb returns it and MCBspUSB is built from m_emb. The abstract
  // CreateMCBspRegisters runs the subclass override before the subclass constructor body. The
  // microcode load comes last since it needs the registers.
  m_usb = new EmbUSB();
  m_BoardVer = _ver;
  m_MCBsp = new MCBspUSB(m_emb);
  CreateMCBspRegisters();

  if (!HWDebugging.EmulationMode && USBDevice.Instance.Ready)
  {
   ReloadMicrocodeLoop();
  }
 }

 public bool MicrocodeLoaded { get; protected set; }

 protected bool m_bIsoStarted;

 protected EmbUSB m_usb;

 /// <summary>
 /// StartDataStream casts each element to CBUS_A, so an element of any other type throws when the
 /// stream starts.
 /// </summary>
 public  System.Collections.ArrayList DataStream_A = new System.Collections.ArrayList();

 public virtual BY73Version MBoardVer
 {
  get { return m_BoardVer; }
 }


 public override IEMB m_emb
 {
  get { return m_usb; }
 }

 // ==========================================================================

 public override MCBspRegistersBase Registers
 {
  get { return m_Registers; }
 }

 // ==========================================================================

 public override IMCBSPHelper MCBsp
 {
  get { return m_MCBsp; }
 }

 // ==========================================================================

 public override LVDSModule LVDS
 {
  get { return m_LVDS; }
  set { m_LVDS = value; }
 }

 /// <summary>
 /// InitSignals writes this value to isoTST only when IsoMode is SequentialTest.
 /// </summary>
 private uint _DebugRate = 10;

 public override uint DebugRate
 {
  get { return _DebugRate; }
  set { _DebugRate = value; }
 }

 /// <summary>
 /// 1 &lt;&lt; 20 is 1,048,576. InitSignals passes it to SetXferSize.
 /// </summary>
 protected uint _RSize = 1 << 20;

 public override uint RSize
 {
  get { return _RSize; }
  set { _RSize = value; }
 }

 public override bool IsoInProgress
 {
    get
    {
        return false;
    }
 }

 public override int ScannerVersionN
 {
  get { return 0; }
 }

 public override int FirmwireVersionN
 {
  get { return 0; }
 }

 public override int ControllerVersionN
 {
  get { return 0; }
 }

 public override int ScannerRevNumN
 {
  get { return 0; }
 }

 public override bool disableBWonStart
 {
  get { return false; }
 }

 public override IEMB Emb
 {
  get { return m_usb; }
 }

 public override bool InitializeHardware()
 {
  bool ret = base.InitializeHardware();
  return ret;
 }

 public override bool XilinxLoaded()
 {
  // Both patterns must pass. Two different values keep a register that happens to hold one of them
  // from passing.
  bool result = Registers.XTEST.Test(0x5533) && Registers.XTEST.Test(0x3355);
  return result;
 }

 #region  ReloadMicrocode

 // --------------------------------------------------------------------------
 protected void RunReloadMicrocodeLoop()
 // --------------------------------------------------------------------------
 {
  // Up to eight attempts, stopping at the first success. An exception is logged and counts as a
  // failed attempt. If the device reports not Ready, the loop stops early with ret still false.
  // Outside emulation mode, a false result after the loop throws.
  bool ret = false;

  for (int i = 0; i < 8; i++)
  {
   try
   {
    ret = ReloadMicrocode();
    if (ret == true)
     break;
   }
   catch (Exception e)
   {
    uint USBErrors = 0;
    try
    {
     // Reading the error count can itself throw. The inner catch logs that and lets the retry loop
     // go on.
     USBErrors = m_usb.Errors;
     HWEnv.WriteLine("USB Error count {0} ", USBErrors);
     if (!m_usb.Ready)
     {
      HWEnv.WriteLine("Scanner Disconnected");
      break;
     }

    }
    catch (Exception ex)
    {
     HWEnv.WriteLine("USB Error count read failed");
    }
    HWEnv.WriteErrorLine("ReloadMicrocode failed attempt{0} ", i);
   }
  }

  if (!ret && !HWDebugging.EmulationMode)
   throw new Exception("ReloadMicrocode failed");

 }

 // --------------------------------------------------------------------------
 public void ReloadMicrocodeLoop()
 // --------------------------------------------------------------------------
 {
  HWEnv.WriteLine("Testing XilinxLoaded in {0}", GetType());
  var xilinxloaded = XilinxLoaded();
  var runLoop = true;
  if (XilinxLoadHook != null)
  {
   // version and revision stay 0 when the FPGA does not answer or the register read throws. The
   // hook returns whether to run the reload loop. Without a hook the loop always runs, even when
   // the FPGA already answers, because MicrocodeLoaded starts false.
   uint version = 0;
   uint revision = 0;
   if (xilinxloaded)
   {
    try
    {
     version = Registers.VERnum.VerH;
     revision = Registers.VERnum.VerL;
    }
    catch { }
   }
   runLoop = XilinxLoadHook(xilinxloaded, version , revision );
  }

  if (xilinxloaded)
  {
   HWEnv.WriteLine("BY7XX Xilinx Microcode Loaded");
   Cygnal.DumpAll();
  }
  else
  {
   HWEnv.WriteLine("BY7X Xilinx Not Loaded");
  }

  if (runLoop)
   RunReloadMicrocodeLoop();
 }

 protected abstract string GetXilMicroCodeName();

 /// <summary>
 /// XilinxLoadHook is static, so one hook serves every instance.
 /// </summary>
 public static Func<bool, uint , uint , bool> XilinxLoadHook;

 /// <summary>
 /// StartDataStream sets this to LogFifoDepth when the FIFO counter is supported, and
 /// StopDataStream clears it.
 /// </summary>
 public static Action LogUsbState;

 public override bool ReloadMicrocode()
 {
  // The lock serializes concurrent reloads. MicrocodeLoaded is checked inside the lock, so a
  // second caller returns true without downloading again. A device that is not ready returns false
  // rather than throwing.
  lock (this)
  {
      if (!USBDevice.Instance.Ready)
       return false;

   // already loaded
   if (MicrocodeLoaded)
    return true;

   // A bad version or a missing resource throws here, outside the try, and the retry loop catches
   // it.
   var microCodeName= GetXilMicroCodeName();
   var XilCode = CommunicationModuleHelper.ReadCodeResource(microCodeName);

   try
   {
    HWEnv.WriteLine(" Start downloading BY7X XIL microcode {0}", microCodeName);

    var ret = DownLoadXilinx((uint) (XilCode.Length), XilCode);
    if (ret == true)
    {
     HWEnv.WriteLine(" BY7X EMB_SERNUM = {0} = 0x{0:x}", Emb[EMB.SSERNUM]);
     // ABpol takes bit 1 of MaintCode. For example, MaintCode 6 (binary 110) gives (6 >> 1) & 1 =
     // 1.
     if (Registers.AROTH != null)
      Registers.AROTH[1].ABpol.ForcedValue = (ushort) ((MaintCode >> 1) & 1);
    }
    else
    {
     HWEnv.WriteErrorLine("BY7X XIL Microcode download Failed");
     return false;
    }
   }
   catch (Exception e)
   {
    HWEnv.WriteErrorLine(" Exception during BY7X XIL Microcode download {0}", e.Message);
    return false;
   }

   // This is set only after a successful download, so any failed call leaves it false and the next
   // call tries again.
   MicrocodeLoaded = true;

   return true;
  }
 }
 #endregion ReloadMicrocode

 // ==========================================================================

 public virtual void LOG_BY_COUNTERS()
 {
 }

 public void LogFifoDepth()
 {
  HWEnv.Log.WriteLine("FIFO Depth = {0}", m_Registers.FIFOCTR.FIFODEPTH.HValue);
 }

 public override void StartDataStream(bool EnableAdc = true)
 {
  // Statistics are zeroed and counters logged before any register is touched.
  Zero_LVDSstatisticsWork();
  LOG_BY_COUNTERS();
  HWEnv.Log.WriteLine("__________________StartDataStream");
  // Without a FIFO counter, InitSignals resets the stream and starts it through isoGO. With one,
  // the stream is restarted by clearing ZERPTR instead, and StopDataStream sets ZERPTR again.
  if (!bFIFOCTR_Supported)
  {
   InitSignals();
  }

  if (CommunicationModuleHelper.OnIsoStartCall != null)
   CommunicationModuleHelper.OnIsoStartCall();

  if (bFIFOCTR_Supported)
  {
   if (HWDebugging.Trace.VerifyRegisters)
    VerifyRegisters("Prior To FIFOCTR.SetOff");
   m_Registers.FIFOCTR.ZERPTR.SetOff();
   m_Registers.FIFOCTR.Sync();

   LogUsbState = LogFifoDepth;
  }

  // MODE is forced to 2 and then 1 before the addresses are programmed, and to 3 only after PRESC
  // and DELAY are synced. VerifyRegisters expects 3.
  Registers.CBUSCTR.MODE.ForcedValue = 2;
  Registers.CBUSCTR.MODE.ForcedValue = 1;

  foreach (CBUS_A reg in DataStream_A)
  {
   HWEnv.Log.WriteLine("Starting DataStream for ADR {0}", reg);
   // For each address, both data registers are reset, then the address, command 0xFE and zero
   // parameters are written. Each register is synced on its own.
   Registers.CBUSXDAT1.Reset();
   Registers.CBUSXDAT2.Reset();
   Registers.CBUSXDAT1.CBUS_ADR.SValue = (uint)reg;
   Registers.CBUSXDAT1.CBUS_CMD.SValue = 0xFE;
   Registers.CBUSXDAT1.Sync();

   Registers.CBUSXDAT2.CBUS_P0.SValue = 0x0;
   Registers.CBUSXDAT2.CBUS_P1.SValue = 0x0;
   Registers.CBUSXDAT2.Sync();
  }

  Registers.CBUSCTR.PRESC.SValue = 2;
  Registers.CBUSCTR.DELAY.SValue = 1;
  Registers.CBUSCTR.Sync();
  Registers.CBUSCTR.MODE.ForcedValue = 3;

  // EnableAdc defaults to true.
  if (EnableAdc)
  {
   Registers.DATCSR.ADC_Enable.SetOn();
  }
  else
  {
   Registers.DATCSR.ADC_Enable.SetOff();
  }

  // VerifyRegisters expects CBUSD_Enable to read back 1.
  Registers.DATCSR.CBUSD_Enable.SetOn();
  Registers.DATCSR.Xtim_Enable.SetOff();
  Registers.DATCSR.Sync();

  if (true == HWDebugging.Trace.VerifyRegisters)
   VerifyRegisters("After init in StartDataStream");

  if (true == HWDebugging.Trace.DumpSPIRegisters)
   MCBsp.DumpReg();

  LOG_BY_COUNTERS();
  // StopDataStream clears this flag only on its FIFO path.
  m_bIsoStarted = true;
  if (true == HWDebugging.Trace.VerifyRegisters)
   VerifyRegisters("After Stream started in StartDataStream");

  if (true == HWDebugging.Trace.DumpSPIRegisters)
   MCBsp.DumpReg();
 }

 public override void StopDataStream()
 {
  LOG_BY_COUNTERS();
  HWEnv.Log.WriteLine("_______________StopDataStream");
  if (!bFIFOCTR_Supported)
  {
   // Without a FIFO counter, writing 0 to isoGO stops the stream, and m_bIsoStarted is left as it
   // was.
   m_emb[EMB.isoGO] = 0;
  }
  else
  {
   if (HWDebugging.Trace.VerifyRegisters)
    VerifyRegisters("Before Stream suspended in StopDataStream");

   if (HWDebugging.Trace.DumpSPIRegisters)
    MCBsp.DumpReg();

   // The FIFO depth logger is removed before ZERPTR is set.
   LogUsbState = null;

   m_Registers.FIFOCTR.ZERPTR.SetOn();
   m_Registers.FIFOCTR.Sync();
   m_bIsoStarted = false;
   }

  LOG_BY_COUNTERS();

  if (CommunicationModuleHelper.OnIsoStopCall != null)
   CommunicationModuleHelper.OnIsoStopCall();
 }

 public override void InitSignals()
 {
  HWEnv.WriteLine("InitSignals");
  // isoGO is zeroed first so the stream is stopped while the test rate and transfer size change.
  m_emb[EMB.isoGO] = 0;

  if (IsoMode == IsoType.SequentialTest)
   m_emb[EMB.isoTST] = DebugRate;

  USBDevice.Instance.USB.SetXferSize(130, (int)RSize);

  // USB module reset cycle to avoid garbage at data start

  Registers.ISOCSR.SDRAMinit.ForcedValue = 1;
  Registers.ISOCSR.SDRAMinit.ForcedValue = 0;
  // SequentialTest writes 1 and every other mode writes 2.
  m_emb[EMB.isoGO] = (uint)(IsoMode == IsoType.SequentialTest ? 1 : 2);
 }

 public void VerifyRegisters(string _where)
 {
  // The checks only log their result: bFail changes no state and is not returned.
  bool bFail = false;
  HWEnv.Log.WriteLine("---------------------------------------------------------------");
  HWEnv.Log.WriteLine("VerifyRegisters start at {0}", _where);
  if (m_Registers.CBUSCTR.MODE.HValue != 3)
  {
   bFail = true;
   HWEnv.Log.WriteLine("CBUSCTR.MODE == 3 test failed");
  }

  if (m_Registers.DATCSR.CBUSD_Enable.HValue != 1)
  {
   bFail = true;
   HWEnv.Log.WriteLine("DATCSR.CBUSD_Enable == 1 test failed");
  }

  m_Registers.CBUSCTR.ReportRegister();
  m_Registers.DATCSR.ReportRegister();
  m_Registers.ISOCSR.ReportRegister();
  HWEnv.Log.WriteLine("VerifyRegisters failed = {0} at {1}", bFail, _where);
 }

 public override lib.HWEnv.TimeStamp PrepareForScan()
 {
  // The hardware is initialized on demand. The LVDS module is prepared and both ASTRM registers
  // are synced before the base preparation supplies the timestamp.
  if (!HardwareInitialized)
  {
   HWEnv.WriteLine( "{0}.PrepareForScan()  Hardware not Initialized", GetType());
   InitializeHardware();
  }

  m_LVDS.PrepareForScan();
  Registers.ASTRM[0].Sync();
  Registers.ASTRM[1].Sync();

  var ts = base.PrepareForScan();

  return ts;
 }

 public override bool DownloadADCMicrocode(byte[] XilCode, LVDSModule ba83)
 {
  bool ret = false;

  // Up to eight attempts, returning the last result. A null XilCode fails every time, so all eight
  // attempts run.
  for (int i = 0; i < 8; i++)
  {
   ret = DownloadADCMicrocode1(XilCode, ba83);
   if (ret == true)
    break;
   HWEnv.WriteErrorLine("DownloadADCMicrocode1 failed attempt{0}", i);
  }

  return ret;
 }

 private bool DownloadADCMicrocode1(byte[] XilCode, LVDSModule ba83)
 {
  try
  {
   bool result = true;

   IMCBSPHelper msp = MCBsp;

   bool oldTrace = false;
   if (XilCode != null)
   {
    // MCBSPCSR takes 0x2E while programming and 0x1a after the load.
    m_emb[EMB.MCBSPCSR] = 0x2E;

    Registers.ADCCMD.CCLK_Divider.SValue = 1;
    Registers.ADCCMD.LoadEnable.SValue = 1;

    // XIL_PROG is pulsed 1 then 0. The DONE value read right after is used only in the log
    // message.
    Registers.ADCCMD.XIL_PROG.ForcedValue = 1; // start xilinx programming
    Registers.ADCCMD.XIL_PROG.ForcedValue = 0;
    uint DONE = Registers.ADCCMD.DONE.HResult;

    // oldTrace records that a trace state was pushed, so PopTrace runs only when PushTrace did.
    // SPI and EMB tracing are off while the packet is sent.
    HWDebugging.PushTrace();
    oldTrace = true;


    HWDebugging.Trace.SPItrace = false;
    HWDebugging.Trace.EMBtrace = false;
    // The last two bytes of XilCode are printed as the version, and SendPacketSwap sends only the
    // first Length - 2 bytes. For a 1000-byte array, 998 bytes are sent. An array shorter than two
    // bytes throws, and the outer catch returns false.
    HWEnv.WriteLine(string.Format(" ADC{0} XILINX microcode {1:D3}.{2:D3} download begins\r", DONE,
     (uint)XilCode[XilCode.Length - 1], (uint)XilCode[XilCode.Length - 2]));
    result = result && Registers.ADCDAT.SendPacketSwap(XilCode, (uint)(XilCode.Length - 2));

    Registers.ADCCMD.LoadEnable.ForcedValue = 0;
    // DONE must read 1 once LoadEnable is cleared.
    result = result && Registers.ADCCMD.DONE.HResult == 1;

    m_emb[EMB.MCBSPCSR] = 0x1a;

    if (result)
    {
     msp.SpiRead(0xe0);
     msp.SpiWrite(0xe0, 0x2000);
     msp.SpiRead(0x3f);
    }

    if (result)
    {
     result = msp.SpiWrite(0x20, 0x2080);

     // This polls SPI 0x20 up to 100 times until both bits in 0xC00 are set. If the count runs
     // out, the download fails.
     int i = 100;
     int ret = 0;

     while (i > 0)
     {
      ushort conf = msp.SpiRead(0x20);
      ret = conf;
      if ((conf & 0xC00) == 0xC00)
       break;
      i--;
     }

     if (i <= 0 || ret < 0)
      result = false;
    }

    if (result)
    {
     int res = msp.SpiRead(0x3f);
     // Reading 0 or 0xFFFF from 0x3f counts as failure.
     if (res == 0 || res == 0xFFFF)
      result = false;
    }

    if (result)
    {
     HWEnv.WriteLine(" ADC XILINX microcode download completed");
    }
    else
    {
     HWEnv.WriteLine(" ADC XILINX microcode download FAILED");
    }
   }
   else
    result = false;

   msp.SpiRead(0x20);
   msp.SpiRead(0x20);

   if (oldTrace)
    HWDebugging.PopTrace();

   if (result)
   {
    HWEnv.WriteLine(" ADC XILINX microcode downloaded successfully");
   }
   else
   {
    HWEnv.WriteLine(" ADC XILINX microcode download FAILED");
   }

   return result;
  }
  catch (Exception ex)
  {
   HWEnv.TraceError(ex);
   return false;
  }
 }


 private bool DownLoadXilinx(uint l, byte[] XilCode)
 {
  bool b = true;
  // verH and verL start as the file's last two bytes and are replaced by the register values once
  // the download succeeds.
  uint verH = XilCode[l - 1];
  uint verL = XilCode[l - 2];

  if (disableBWonStart)
   m_usb[EMB.CBUSXMT] = 0x2F7;

  // The 100 ms pause comes before the serial and model numbers are read.
  System.Threading.Thread.Sleep(100);

  uint SerialNum = m_usb[EMB.SERNUM];
  uint ModelNum = m_usb[EMB.MODNUM];
  HWEnv.WriteLine(string.Format(" BY7X information SerialNumber={0}; ModelNumber={1}", SerialNum, ModelNum));

  HWEnv.WriteLine(string.Format(" BY7X XILINX microcode v{0:D3}_{1:D3} download begins", verH, verL));

  // b starts true, so this block always runs. The signature goes to the startup flash address and
  // the code goes to a second address, both as control request 0x20.
  if (b) //enable fast loading
  {
   uint EA_STARTUP_ADDRESS = 0x58500000;
   m_usb[EMB.FLASHADDR] = EA_STARTUP_ADDRESS;
   byte[] flashsig = { 0x55, 0x55, 0xaa, 0xaa, 0x00, 0xff, 0xaa, 0xaa };
   b = b && m_usb.USBAsync.USB.ControlWrite(0x20, 0, 0, (uint)flashsig.Length, flashsig);
  }


  if (b)
  {
   uint EA_XILINX_LOD_ADDRESS = 0x58570000;
   m_usb[EMB.FLASHADDR] = EA_XILINX_LOD_ADDRESS;
   b = b && m_usb.USBAsync.USB.ControlWriteX(0x20, 0, 0, l, XilCode);
  }

  if (b)
  {
   byte[] da = new byte[1];
   // A one-byte status is read with request 0x25, and its bit 7 must be set.
   b = b && m_usb.USBAsync.USB.ControlRead(0x25, 0, 0, (uint)da.Length, da);
   b = b && ((da[0] & 0x80) != 0);
  }

  if (b)
  {
   verH = Registers.VERnum.VerH;
   verL = Registers.VERnum.VerL;
   // Each version byte must lie from 1 to 254. Reading 0 or 0xFF counts as a failed download.
   if (verH <= 0 || verH >= 0xFF) b = false;
   if (verL <= 0 || verL >= 0xFF) b = false;
  }

  if (b)
  {
   Emb[EMB.MCBSPCSR] = 0xC;
   // MaintCode with bit 0 cleared is written. For example, MaintCode 7 writes 6.
   Registers.DBGTOOL1.V.ForcedValue = (ushort) (MaintCode & ~0x1);
  }

  if (b)
  {
   HWEnv.WriteLine(string.Format(" BY7X XILINX microcode v{0:D3}_{1:D3} download completed successfully", verH, verL));
  }
  else
  {
   HWEnv.WriteLine(string.Format(" BY7X XILINX microcode v{0:D3}_{1:D3} download FAILED", verH, verL));
  }

  return b;
 }
}
}
