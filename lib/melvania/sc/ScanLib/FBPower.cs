/*
 * Power functional blocks for a CBUS station. The base block reports no DSP support, treats the
 * unit as always active, does nothing on Tml activation and sends the CMEAS command from CMEAS.
 * FBPowerEx activates and deactivates through the station with argument 0 and reads activity from
 * the station status. FBPowerDsp reports DSP support and logs an error with a stack trace on any
 * activation call.
 */
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
    using HWCore;
    using System.Threading;

	public class FBPower : CBUSFunctionalBlock
	{
		public FBPower( CBUSStation st) : base( st)
	    {
			FBlockSInitialized = true;
			InitOrder = 30;
   		}
		public override string name()
		{
			return "FBPower";
		}
		public override string Id { get { return "BW58B"; } }

		public virtual bool IsDspSupported()
		{
			return false;
		}

		public virtual void ActivateTml()
		{}

		public virtual void DeActivateTml()
		{}

		public virtual bool IsActive()
		{
			return true;
		}

		public void CMEAS()
		{
			Station.SendCmd( "", CBUS_CMD.CMEAS, 0, 0);
		}
	}


	public class FBPowerEx : FBPower
	{
		public FBPowerEx(CBUSStation st) : base( st)
		{
		}

		public override string name()
		{
			return "FBPowerEx";
		}
		public override string Id { get { return  string.Format( "FBPowerEx.{0}", Station.name); } }

		public override void ActivateTml()
		{
			Env.WriteLine( "Before FBPowerEX.ActivateTml()");
			Cygnal.DumpPWR();
			// Logs and dumps the power state, waits 500 ms on each side of Activate(0), then logs
			// and dumps again.
			Thread.Sleep( 500);
			Station.Activate( 0);
			Thread.Sleep( 500);
			Env.WriteLine( "After FBPowerEX.ActivateTml()");
			Cygnal.DumpPWR();
		}

		public override void DeActivateTml()
		{
			Station.Deactivate( 0);
		}

		public override bool IsActive()
		{
			int st = Station.GetSTAT();
			// Active only when the status is positive and bit 0 is set: 3 gives true, 2 gives
			// false, and any negative status gives false even with bit 0 set.
			return st > 0 && ( st & 0x01) != 0;
		}
	}

	public class FBPowerDsp : FBPower
	{
		public FBPowerDsp( CBUSStation st) : base( st)
		{}

		public override string name()
		{
			return "FBPowerDsp";
		}
		public override string Id { get { return  Station.name; } }

		public override void ActivateTml()
		{
			// The exception is caught at once and never leaves the method; the call only writes an
			// error line with the current stack trace.
			try{
				throw new System.Exception( "ActivateTml called in PowerDsp");
			}
			catch
			{
				HWEnv.WriteErrorLine( "ActivateTml called in PowerDsp {0}", new System.Diagnostics.StackTrace());
			}
		}

		public override void DeActivateTml()
		{
			try{
				throw new System.Exception( "DeActivateTml called in PowerDsp");
			}
			catch
			{
				HWEnv.WriteErrorLine( "DeActivateTml called in PowerDsp {0}", new System.Diagnostics.StackTrace());
			}
		}

		public override bool IsActive()
		{
			try{
				throw new System.Exception( "Tml Activation checked in PowerDsp");
			}
			catch
			{
				HWEnv.WriteErrorLine( "Tml Activation checked in PowerDsp {0}", new System.Diagnostics.StackTrace());
			}
			// Still returns true after logging.
			return true;
		}

		public override bool IsDspSupported()
		{
			return true;
		}
	}


}
