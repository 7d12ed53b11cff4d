/*
 * Attaches point-cloud saving stages to every area of a subscene. Plain formats get one
 * MFSavePoints writer, with its density capped to a point budget, and each area gets its own
 * MFCombinePoints stage feeding that writer. Formats starting with "btx" go to a grid writer
 * instead; it gets one part per usable area and is finalized by Create after all parts are added.
 */
using System.Collections;
using System.IO;

using norlania.lib.math;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.CorrLib;

using melvania.processing.mflib.common;
using melvania.processing.mflib.work;

namespace melvania.processing.mflib.project
{
	public class MFCloud
	{
		/// <summary>
		/// Uses the pack itself as the result container.
		/// </summary>
		internal static void AddChain(ArrayList _heads, MFSubscene _parent, MFSavePointCloudPack _parm)
		{
			AddChain(_heads, _parent, _parm, _parm);
		}
		internal static void AddChain(ArrayList _heads, MFSubscene _parent,
									  MFSavePointCloudPack _parm, IResultContainer _res)
		{
			if(_parm.Fmt.StartsWith("btx"))
			{
				AddChainBtx(_heads, _parent, _parm, _res);
			    return;
			}
			// Caps the sampling fraction so that the estimate times the fraction stays within
			// PTBMaxNPoints. With 4,000,000 estimated points, a budget of 1,000,000 and PTBPercent
			// 0.5, req is 0.25 and perc drops to 0.25, which is logged as 25.00%.
			double NP = _parent.EstimateNPoints();
			double req = _parm.PTBMaxNPoints / NP;
			double perc = _parm.PTBPercent;
			if(perc > req)
			{
				perc = req;
				LogWin.Default.LogEx.WriteLine("*** Make cloud: Density reduced to {0:F2}%", perc * 100);
			}

			MFSavePoints mysp = new MFSavePoints(_parm.Name, _parent.Parent.Parent.Conf);
			
			mysp.SetParam(_parent.Parm.Filters, _parm, perc);
			mysp.SetProc(_res);
			LogWin.Default.LogEx.WriteLine("Save PointCloud: type={0}, fname={1}, percent={2:F2}",
				_parm.Fmt, _parm.Name, perc);
			for(int kp = 0; kp < _parent.NAreas; kp++)
			{
				MFCombinePoints ch = new MFCombinePoints(mysp);
				_parent.AddChain(kp, ch, _heads);
			}
		}

		private static void AddChainBtx(ArrayList _heads, MFSubscene _parent, MFSavePointCloudPack _parm,
										IResultContainer _res)
		{
			MFScan scan = _parent.Scan;
			RayInfoEx ri = scan.Conf;
			IRayDeflector cr = ri.Deflector;
			int HS = _parm.HorSparse;
			int NA = _parent.NAreas;
			readc3d.ScanParams hdr = scan.Head;
			SphericalResolution hres = hdr.GetHRes();
			double dx = hres.UnitsPerPoint * cr.HAspect() * HS; // correct for real aspect ratio of radial line spacing
			// The vertical step in angular units is the parent's VRes times VerSparse, scaled by
			// the deflector's vertical aspect, matching how dx is built.
			double dy = _parm.VerSparse * _parent.Parent.VRes * cr.VAspect();

			string base_name = null;
			string ext = Path.GetExtension(_parm.Name).ToUpper();
			if(ext.StartsWith("."))
				ext = ext.Substring(1);
			base_name = _parm.Name;
			// An extension of BTXV6, in any letter case, selects the v6 writer; any other
			// extension uses v2.
			SaveBTXv2 mysp = ext == "BTXV6" ? new SaveBTXv6(base_name, dx, dy, ri, _parm)
											: new SaveBTXv2(base_name, dx, dy, ri, _parm);
			LogWin.Default.LogEx.WriteLine("Start Azimuth Angle={0}, End Azimuth Angle={1} (in degrees)"
						, Const.UnitToDeg(scan.PStart), Const.UnitToDeg(scan.PEnd));
			mysp.PStart = 0;
			mysp.SetProc(_res);
			LogWin.Default.LogEx.WriteLine("Save {0}: HS={1}, VS={5:F2}, OnGrid={2}, dx={3:F2}, dy={4:F2}"
						, _parm.Fmt, _parm.HorSparse, _parm.VOnGrid, new SphericalResolution(dx).PPD, new SphericalResolution(dy).PPD, _parm.VerSparse);
			SphericalArea[] angs = _parent.Angles;
			for(int i = 0; i < _parent.NAreas; i++)
			{
				int m0 = angs[i].Bottom.Units;
				int m1 = angs[i].Top.Units;
				int p0 = angs[i].Left.Units;
				int p1 = angs[i].Right.Units;
				// The uint cast turns a reversed span into a huge count, which the size check then
				// rejects. For example, a 1000-unit span with dx 10 gives nx 101. Areas with
				// non-positive steps or with 2^30 or more cells are logged and skipped.
				int nx = (int) (((uint) (p1 - p0)) / dx) + 1;
				int ny = (int) (((uint) (m1 - m0)) / dy) + 1;
				if(nx <= 0 || ny <= 0 || dx <= 0 || dy <= 0
					|| ((long) nx * (long) ny) >= 1L*1024*1024*1024)
				{
					LogWin.Default.LogEx.WriteLine("***** In AddChainBtx: NX={0}, NY={1}, dx={2:G6}, dy={3:G6}", nx, ny, dx, dy);
					LogWin.Default.LogEx.WriteLine("******* m0={0}, m1={1}, p0={2}, p1={3}", m0, m1, p0, p1);
					continue;
				}
				MF_BTXPartV2 bc = mysp.AddArea(p0, nx, dx, m0, ny, dy, _parm.VOnGrid);
				if(bc != null)
					_parent.AddChain(i, bc, _heads);
			}
			mysp.Create();

		}
	}
}
