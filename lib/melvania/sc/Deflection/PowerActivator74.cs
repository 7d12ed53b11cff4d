/*
 * Powers the scanner's motor controllers down at startup for two hardware variants. The base looks
 * up the power, mirror and pan blocks once in its constructor; the as-casts leave any missing or
 * differently typed block null. PowerActivatorBY73 powers the mirror down only if the BY logic is
 * loaded and otherwise reloads it. PowerActivatorBY74 always reloads, then switches TML power off
 * and on again around the axes' pre-activation.
 */
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;

namespace melvania.sc.Deflection
{
	public abstract class PowerActivatorBase : AggregateFunctionalBlock, IPowerActivator
	{
		protected FBPower pwrFB;
		protected FBTmlMirrorBase mirror;
		protected FBTmlPanBase azimuth;

		public abstract void PowerDownOnStart();

		public abstract bool IsTMLActive();

		public PowerActivatorBase()
		{
			pwrFB=manager.Fblocks[FBRole.Power] as FBPower;
			mirror=manager.Fblocks[FBRole.MirrorAxis] as FBTmlMirrorBase;
			azimuth=manager.Fblocks[FBRole.PanAxis] as FBTmlPanBase;
			InitOrder=40;
		}

		public override string name() 
		{
			return "PowerActivator";
		}

		public override string Id 
		{
			get 
			{
				return string.Format("PowerActivator.{0}", pwrFB.Id);
			}
		}

		public override bool CheckHardwarePresence()
		{
			return true;
		}

		public bool CheckBYLoaded()
		{
			melvania.sc.ScanLib.FBCommunicationModule fbc=manager.GetCommunicationModule();
			return fbc.CheckMicrocodeLoaded();
		}

		protected void DeactivateLaser()
		{
			FBLaser fblaser=manager.Fblocks[FBRole.Laser] as FBLaser;
			if (fblaser!=null)
			{
				fblaser.Station.Deactivate(0, 0);
				HWEnv.WriteLine("Laser now off");
			}
		}

		protected void ReloadBYMicrocode()
		{
			FBCommunicationModule fb=manager.GetCommunicationModule();
			BY7XModuleBase bym=fb.m_digital as BY7XModuleBase;
			if (bym==null)
				throw new System.ApplicationException("***** ERROR null CommunicationModuleHelper Module");
			// In emulation mode the module type is still checked, but nothing is reloaded.
			if (!HWDebugging.EmulationMode)
				bym.ReloadMicrocodeLoop();
		}
	}

	public class PowerActivatorBY73 : PowerActivatorBase
	{
		public PowerActivatorBY73(): base()
		{
		}

		public override bool IsTMLActive()
		{
			// This variant reports TML as active unconditionally.
			return true;
		}

		public override void PowerDownOnStart()
		{
			FBCommunicationModule fb=manager.GetCommunicationModule();
			BY7XModuleBase bym=fb.m_digital as BY7XModuleBase;
			HWEnv.WriteLine("Testing XilinxLoaded");
			// When the scanner is not ready nothing else runs, not even laser deactivation.
			if (!ScannerNotifier.ScannerReady) {
				HWEnv.WriteLine("Scanner is off");
				return;
			}
			if (bym==null || !bym.XilinxLoaded())
			{
				// at this stage scanner should be powered down
				HWEnv.WriteLine("XilinxLoaded BY not loaded");
				ReloadBYMicrocode();
				Cygnal.DumpAll();
			}
			else 
			{
				Cygnal.DumpAll();
				// This local, cast to FBTmlMotor, hides the mirror field.
				FBTmlMotor mirror=manager.Fblocks[FBRole.MirrorAxis] as FBTmlMotor;
				if (mirror!=null)
				{
					mirror.PowerDown();
					HWEnv.WriteLine("Mirror now off");
					mirror.Sync();
					Cygnal.DumpAll();
				}
			}
			// just in case  ...
			pwrFB.CMEAS();
			HWEnv.WriteLine("SkipSpeedUp: XilinxLoaded loaded");
			DeactivateLaser();
		}
	}

	public class PowerActivatorBY74 : PowerActivatorBase
	{
		public PowerActivatorBY74()
		{
		}

		public override bool IsTMLActive()
		{
			return pwrFB.IsActive();
		}

		public override void PowerDownOnStart()
		{
			ReloadBYMicrocode();
			DeactivateLaser();
			// Checked after the reload and laser shutdown; it only logs a warning and the sequence
			// goes on.
			if (IsTMLActive()) 
			{
				HWEnv.WriteLine("PowerActivator -*WARNING*- Motor Controllers were active before startup");
			}
			Cygnal.DumpAll();
			// Pre-activation must fall between switching TML power off and on again; a missing
			// axis is skipped.
			pwrFB.DeActivateTml();
            if (mirror!=null)
				mirror.PreTmlActivate();
			if (azimuth!=null)
				azimuth.PreTmlActivate();
			pwrFB.ActivateTml();
		}
	}
}
