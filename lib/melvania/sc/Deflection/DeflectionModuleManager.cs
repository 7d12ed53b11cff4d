/*
 * Specializes the module manager for a deflection unit: it builds the laser-safety block for a
 * station, returns the block registered under the laser-aggregate role, and extends the base
 * scanner parameters with speed limits read from the mirror and pan axes.
 */
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.Deflection
{
	public class DeflectionModuleManager : ModuleManager, melvania.lib.Interfaces.IDeflectionModuleManager
	{
	
		public override FunctionalBlock CreateFBLaserSafety(CBUSStation qs) { 
			FunctionalBlock fb = new FBLaserSafety(qs );
			return fb;
		}
		
		public override melvania.sc.ScanLib.ILaserAggregate GetlaserAggregate()
		{
			return (ILaserAggregate) Fblocks[FBRole.FBLaserAggregate] ;
		}

		/// <summary>
		/// The mirror axis supplies the vertical limits and the pan axis the horizontal ones. An
		/// absent axis leaves whatever base.SetScannerParams put into q.
		/// </summary>
		public override norlania.lib.math.scan.GlobalScannerData SetScannerParams(melvania.lib.RelPRV.RelPrvContent _prv)
		{	
			norlania.lib.math.scan.GlobalScannerData q = base.SetScannerParams(_prv);
			melvania.lib.Interfaces.IMirrorAxis ma = base.GetMirrorAxis();
			melvania.lib.Interfaces.IAzimuthAxis aa = base.GetPanAxis();
			if (ma != null)
			{
				q.MinVSpeed = ma.GetMinimumSpeed();
				q.MaxVSpeed = ma.GetMaximumSpeed();
			}
			if (aa != null)
			{
				q.MinHSpeed = aa.GetMinimumSpeed();
				q.MaxHSpeed = aa.GetMaximumSpeed();
			}
			return q;
		}

		/// <summary>
		/// Explicit interface members forward to the base lookups, so callers that hold only the
		/// interface get the same axis objects.
		/// </summary>
		melvania.lib.Interfaces.IMirrorAxis melvania.lib.Interfaces.IDeflectionModuleManager.GetMirrorAxis()
		{
			return base.GetMirrorAxis();
		}

		melvania.lib.Interfaces.IAzimuthAxis melvania.lib.Interfaces.IDeflectionModuleManager.GetPanAxis()
		{
			return base.GetPanAxis();
		}
	
	}
}
