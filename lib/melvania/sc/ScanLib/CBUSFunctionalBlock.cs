/*
 * Defines two functional-block base classes and one laser-safety block. ModuleFunctionalBlock ties
 * a block to a parent module and creates its parameter table. CBUSFunctionalBlock binds a block to
 * one CBUS station and takes hardware presence from that station. FBLaserSafetyNoDeflection sends
 * SFTY, LSFTY, LSFTYM and RQLSFTY commands through the station and reads back a five-bit flag word
 * and three emission values. Its checkpoint methods (application start, laser on, before and after
 * laser visible, shutter close, scan end, abort) each read and log the flags. Each returns false
 * when any checked bit differs from the state expected at that stage.
 */
using System;
using System.Collections;
using System.Timers;

using melvania.sc.ScanLib;
using melvania.lib.HWEnv;
using melvania.lib.Gen;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
    public abstract class ModuleFunctionalBlock : FunctionalBlock
    {
        /// <summary>
        /// Module that owns this block; it is set only by the constructor.
        /// </summary>
        public ModuleBase parent;
        public ModuleFunctionalBlock(ModuleBase _pa)
        {
            parent = _pa;
            // The parameter table is created here because FunctionalBlock leaves HParameters null.
            // Its AddHParameter and GetHParameter calls would throw on a null table.
            HParameters = new Hashtable();
        }
    }

    public abstract class CBUSFunctionalBlock : ModuleFunctionalBlock
    {
        public CBUSStation Station;
        /// <summary>
        /// The parent module is read from the station before Station is assigned, so st must not be
        /// null.
        /// </summary>
        public CBUSFunctionalBlock(CBUSStation st):base(st.parent)
		{
		    Station = st;
		}
	    public override bool CheckHardwarePresence()
        {
            // In emulation the station is never queried and FBHardwarePresent keeps its earlier
            // value, false by default. IsEnabled and CheckEnabled still pass because they also
            // accept emulation mode.
            if (HWDebugging.EmulationMode) return true;
            FBHardwarePresent = Station.CheckHardwarePresence();
            return FBHardwarePresent;
        }
	}

    public class FBLaserSafetyNoDeflection : CBUSFunctionalBlock
    {
        public TurnMirrorDown TurnMirrorDownCall;
        public SetPowerParams SetPowerParamsCall;

		public FBLaserSafetyNoDeflection(CBUSStation st):base(st)
		{
		    // Marked initialized at construction; no bus traffic happens here.
		    FBlockSInitialized = true;
		}
        private int DiagMode
        {
            get { return Station.Diag; }
        }

        /// <summary>
        /// Decodes bits 0 to 4 in order. For example, _f = 0x16 (binary 10110) gives
        /// F_LALARM=False, F_LSFTY=True, F_LENB=True, F_DET=False, F_MOTOR=True. Higher bits show
        /// only in the hex value.
        /// </summary>
        public static string FormatSafetyFlags(int _f)
        {
            return string.Format("LSFTY Flags 0x{0:X}: F_LALARM={1} F_LSFTY={2} F_LENB={3} F_DET={4} F_MOTOR={5}", 
                _f,  ((_f & 0x01) != 0), ((_f & 0x2) != 0), ((_f & 0x04) != 0), ((_f & 0x08) != 0), ((_f & 0x10) != 0));
        }

        public override string name()
        {
            return "FBLaserSafety";
        }

        public override string Id
        {
            get
            {
                return "BX61";
            }
        }

        /// <summary>
        /// SFTY is sent with argument 0 while the station is deactivated, and the station is
        /// activated again afterwards. SafetyEnable below does the same with argument 1.
        /// </summary>
        public void SafetyOverride()
        {
            Station.Deactivate(0, 0);
            Station.SendCmd("", CBUS_CMD.SFTY, 0, 0);
            Station.Activate(0, 0);
        }
        public void SafetyEnable()
        {
            Station.Deactivate(0, 0);
            Station.SendCmd("", CBUS_CMD.SFTY, 1, 0);
            Station.Activate(0, 0);
        }

        public void SafetyCheck()
        {
            // This is the same deactivate-then-activate cycle as ResetLaserSafety, with no command
            // in between.
            Station.Deactivate(0, 0);
            Station.Activate(0, 0);
        }

        public int GetFlags()
        {
            // LSFTY with argument 2 returns the flag word that FormatSafetyFlags and the
            // checkpoint methods decode.
            int iFlags = Station.SendCmd("", CBUS_CMD.LSFTY, 2, 0);
            return iFlags;
        }

        public virtual int GetSpeed()
        {
            return 0;
        }

        /// <summary>
        /// The numbers in ToString are the indices passed to Cygnal.GetVal in GetLaserEmission.
        /// </summary>
        public struct LaserEmissions
        {
            public double m_Power, m_MinPower, m_MaxPower;
            public override string ToString()
            {
                return String.Format("Power(8) = {0}, Min (18) = {1}, Max (17) = {2}", m_Power, m_MinPower, m_MaxPower);
            }
        }
        public LaserEmissions GetLaserEmission()
        {
            bool ot = HWDebugging.Trace.CBUSTrace;
            // CBUS tracing follows the LSFTY trace setting for this exchange only; the saved value
            // is put back before returning.
            HWDebugging.Trace.CBUSTrace = HWDebugging.Trace.LSFTTrace;
            Station.SendCmd("", CBUS_CMD.RQLSFTY, 0, 0);
            // The values are read from Cygnal two milliseconds after RQLSFTY is sent, not straight
            // after it.
            System.Threading.Thread.Sleep(2);
            LaserEmissions s;
            s = new LaserEmissions();
            s.m_Power = Cygnal.GetVal("LSFTY", 8);
            s.m_MinPower = Cygnal.GetVal("LSFTY", 18);
            s.m_MaxPower = Cygnal.GetVal("LSFTY", 17);
            HWDebugging.Trace.CBUSTrace = ot;
            return s;
        }

        public int GetSpeedLimit()
        {
            // The speed limit is station parameter 3, read through RPRM.
            return Station.RPRM(3);
        }
        public virtual void LogSpeed()
        {
        }
        public int ClearF_LALARM()
        {
            // LSFTYM with argument 2. OnBeforeLaserVisible calls this right before activating the
            // station.
            return Station.SendCmd("", CBUS_CMD.LSFTYM, 2, 0);
        }

        protected void TraceTrig(bool bMsg, string sOn)
        {
            // Asks the manager's laser for its trigger value. Zero or negative always logs a
            // warning tagged with sOn, and also raises an error message when bMsg is true.
            // Positive values pass silently.
            ILaser laser = manager.GetLaser();
            int iTrig = laser.GetTrig();
            if (iTrig <= 0)
            {
                if (bMsg)
                {
                    Env.ErrMessage("BL9x Mismatch: TRIG != 1. The scan may be corrupted");
                }
                HWEnv.WriteErrorLine(" ---HW_WARNING--- {0} TRIG = {1}", sOn, iTrig);
            }
        }
        protected virtual void StopMotor()
        {
        }

        public void ResetLaserSafety()
        {
            Station.Deactivate(0, 0);
            Station.Activate(0, 0);
        }

        public bool OnAppStart()
        {
            bool bAllOk = true;
            Env.WriteLine("LSFTY Microcode Version {0}", Station.CheckMicrocodeVersion());
            int bxver = Station.GetVER();
            // A version below 28 is only logged; it does not make OnAppStart return false.
            if (bxver < 28)
                Env.WriteLine("Wrong BX FIRMWARE Version, Expected >= 28, Observing {0}",bxver);
            else
                Env.WriteLine("BX Firmware Version  {0}",bxver);
 
            // The optional power-parameter callback runs before the first emission reading.
            if (SetPowerParamsCall != null) SetPowerParamsCall();
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60 Emission OnAppStart {0}", le);
            // The flags below are read while the station is deactivated. ResetLaserSafety at the
            // end activates it again.
            Station.Deactivate(0, 0);
            LogSpeed();
            le = GetLaserEmission();
            Env.WriteLine("Laser current on StartApp = {0}", Cygnal.GetVal("CPU0", 3));

            int flags = GetFlags();
            string ss = FormatSafetyFlags(flags);
            Env.WriteLine("OnAppStart {0} ", ss);
            // Startup expects F_LALARM=0, F_LSFTY=1, F_LENB=0, F_DET=0, and F_MOTOR is not
            // checked. Each test only clears bAllOk, so every mismatch is logged in one call. For
            // example, flags 0x02 pass, while 0x03 fails on F_LALARM.
            if ((flags & 0x01) > 0)
            {
                Env.WriteLine("OnAppStart BX6x Mismatch: F_LALARM raised");
                bAllOk = false;
            }
            if ((flags & 0x02) == 0)
            {
                Env.WriteLine("OnAppStart BX6x Mismatch: F_LSFTY is 0");
                bAllOk = false;
            }

            if ((flags & 0x04) > 0)
            {
                Env.WriteLine("OnAppStart BX6x Mismatch: F_LENB must be 0");
                bAllOk = false;
            }
            if ((flags & 0x08) > 0)
            {
                Env.WriteLine("OnAppStart BX6x Mismatch: F_DET must be 0");
                bAllOk = false;
            }
            ResetLaserSafety();
            FBoptAmpCBUS.LogInfo();
            return bAllOk;
        }

        /// <summary>
        /// Unlike OnAppStart, this requires F_LENB=1, reports through the error log, and also
        /// checks the laser trigger. For example, flags 0x06 pass.
        /// </summary>
        public bool CheckAfterLaserOn()
        {
            int flags ;
            bool bAllOk = true;
            flags = GetFlags();
            Env.WriteLine("OnAppStart after Activate BL9x {0} ", FormatSafetyFlags(flags));
            if ((flags & 0x01) > 0)
            {
                HWEnv.WriteErrorLine("BX6x Mismatch: F_LALARM");
                bAllOk = false;
            }
            if ((flags & 0x02) == 0)
            {
                HWEnv.WriteErrorLine("BX6x Mismatch: F_LSFTY");
                bAllOk = false;
            }
            if ((flags & 0x04) == 0)
            {
                HWEnv.WriteErrorLine("BX6x Mismatch: F_LENB");
                bAllOk = false;
            }
            if ((flags & 0x08) > 0)
            {
                HWEnv.WriteErrorLine("BX6x Mismatch: F_DET");
                bAllOk = false;
            }
            TraceTrig(true, "CheckAfterLaserOn");
            return bAllOk;
        }

        /// <summary>
        /// Expects LALARM=0, LSFTY=1, LENB=1, DET=0 and MOTOR=1, so 0x16 passes. The checks run
        /// before the alarm is cleared, so a raised alarm is still reported.
        /// </summary>
        public bool OnBeforeLaserVisible()
        {
            bool bAllOk = true;
            LogSpeed();
            int flags = GetFlags();
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60 Emission OnBeforeShutterOpen {0}", le);
            Env.WriteLine("OnBeforeShutterOpen {0} ", FormatSafetyFlags(flags));
            if ((flags & 0x01) > 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LALARM");
                bAllOk = false;
            }
            if ((flags & 0x02) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LSFTY");
                bAllOk = false;
            }
            if ((flags & 0x04) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LENB");
                bAllOk = false;
            }
            if ((flags & 0x08) > 0)
            {
                Env.WriteLine("BX6x Mismatch: F_DET");
                bAllOk = false;
            }
            if ((flags & 0x10) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_MOTOR");
                bAllOk = false;
            }
            // The alarm is cleared and the station activated whatever the checks found; bAllOk
            // does not gate these steps.
            ClearF_LALARM();
            Station.Activate(0, 0);
            TraceTrig(true, "OnBeforeLaserVisible");
            FBoptAmpCBUS.LogInfo();
            return bAllOk;
        }

        /// <summary>
        /// After the laser is visible, F_DET must also be 1, so all five bits are required (0x1E
        /// passes, 0x16 fails on F_DET).
        /// </summary>
        public bool OnAfterLaserVisible()
        {
            bool bAllOk = true;
            TraceTrig(true, "OnBeforeShutterOpen");
            int flags = GetFlags();
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAfterShutterOpen {0}", le);
            Env.WriteLine("OnAfterShutterOpen {0} ", FormatSafetyFlags(flags));
            if ((flags & 0x01) > 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LALARM {0:X}",flags);
                bAllOk = false;
            }
            if ((flags & 0x02) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LSFTY {0:X}", flags);
                bAllOk = false;
            }
            if ((flags & 0x04) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LENB {0:X}", flags);
                bAllOk = false;
            }
            if ((flags & 0x08) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_DET {0:X}", flags);
                bAllOk = false;
            }
            if ((flags & 0x10) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_MOTOR {0:X}", flags);
                bAllOk = false;
            }
            FBoptAmpCBUS.LogInfo();
            return bAllOk;
        }

        /// <summary>
        /// After the shutter closes, F_DET must be back to 0 and F_MOTOR is not checked. For
        /// example, 0x06 and 0x16 both pass.
        /// </summary>
        public bool OnAfterShutterClose()
        {
            bool bAllOk = true;
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAfterShutterClose {0}", le);
            int flags = GetFlags();
            Env.WriteLine("OnAfterShutterClose {0} ", FormatSafetyFlags(flags));
            if ((flags & 0x01) > 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LALARM{0:X}", flags);
                bAllOk = false;
            }
            if ((flags & 0x02) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LSFTY{0:X}", flags);
                bAllOk = false;
            }
            if ((flags & 0x04) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LENB{0:X}", flags);
                bAllOk = false;
            }
            if ((flags & 0x08) > 0)
            {
                Env.WriteLine("BX6x Mismatch: F_DET{0:X}", flags);
                bAllOk = false;
            }
            FBoptAmpCBUS.LogInfo();
            return bAllOk;
        }

        /// <summary>
        /// Same expectations as OnAfterLaserVisible (0x1E passes). A raised F_LALARM also shows an
        /// error message that marks the scan as corrupted.
        /// </summary>
        public bool OnAfterScan()
        {
            bool bAllOk = true;
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAfterScan {0}", le);
            int flags = GetFlags();
            Env.WriteLine("OnAfterScan {0} ", FormatSafetyFlags(flags));
            if ((flags & 0x01) > 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LALARM");
                Env.ErrMessage("BX6x Mismatch: F_LALARM. The scan is corrupted");
                bAllOk = false;
            }
            if ((flags & 0x02) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LSFTY");
                bAllOk = false;
            }
            if ((flags & 0x04) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LENB");
                bAllOk = false;
            }
            if ((flags & 0x08) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_DET");
                bAllOk = false;
            }
            if ((flags & 0x10) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_MOTOR");
                bAllOk = false;
            }
            TraceTrig(true, "OnAfterScan");
            FBoptAmpCBUS.LogInfo();
            return bAllOk;
        }

        /// <summary>
        /// Same expectations as OnAfterShutterClose, but with no trigger check.
        /// </summary>
        public bool OnAfterScan2()
        {
            bool bAllOk = true;
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAfterScan2 {0}", le);
            int flags = GetFlags();
            Env.WriteLine("OnAfterScan2 {0} ", FormatSafetyFlags(flags));
            if ((flags & 0x01) > 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LALARM");
                bAllOk = false;
            }
            if ((flags & 0x02) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LSFTY");
                bAllOk = false;
            }
            if ((flags & 0x04) == 0)
            {
                Env.WriteLine("BX6x Mismatch: F_LENB");
                bAllOk = false;
            }
            if ((flags & 0x08) > 0)
            {
                Env.WriteLine("BX6x Mismatch: F_DET");
                bAllOk = false;
            }
            FBoptAmpCBUS.LogInfo();
            return bAllOk;
        }

        /// <summary>
        /// Turns the laser off, closes the laser shutter if one exists, then calls the mirror
        /// callback if one is set. The laser is switched on again only when both the shutter and
        /// the callback returned true. With no shutter or no callback, it stays off. The method
        /// returns true in every case.
        /// </summary>
        public bool OnAbortScan()
        {
            ILaser ll = manager.GetLaser();
            bool bAlmDown = false;
            ll.Off();
            IShutter lsh = manager.GetLaserShutter();
            if (lsh != null) bAlmDown = lsh.Close();

            bool bMirrorUp = false;
            if (TurnMirrorDownCall != null) bMirrorUp = TurnMirrorDownCall();

            if (bAlmDown && bMirrorUp)
            {
                ll.On();
            }
            FBoptAmpCBUS.LogInfo();
            return true;
        }
    }
}
