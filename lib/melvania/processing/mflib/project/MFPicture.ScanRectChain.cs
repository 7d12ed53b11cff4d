using System;
using System.Collections;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.project
{
    public partial class MFPicture
    {
        /// <summary>
        /// Spherical packs go to the spherical picture; otherwise one picture in the scan
        /// rectangle of the subscene at PPD points per degree (coarsened to stay within
        /// MaxNPoints), with an amplitude bed, a distance bed when asked and the mask beds, filled
        /// per area by an interpolating MFCreatePartRSP. The result is handed on as RSPadCS.
        /// </summary>
        internal static void AddChain(ArrayList heads, MFSubscene _parent, MFBuildPicturePack _parm, IResultContainer _res)
        {
            if (_parm.SphericalCS)
            {
                AddSphPicChain(heads, _parent, _parm, _res);
                return;
            }
            MFScan scan = _parent.Scan;
            IRayDeflector defl = scan.Conf.Deflector;
            double res = SphericalResolution.FromPPD(_parm.PPD).UnitsPerPoint;
            double m = Math.Sqrt(_parent.GetTotalArea() / _parm.MaxNPoints);
            if (res < m)
            {
                LogWin.Default.LogEx.WriteLine("*** Picture resolution reduced from {0:F2} PPD to {1:F2} PPD",
                    _parm.PPD, new SphericalResolution(m).PPD);
                res = m;
            }
            SubPicture[] spic;
            ScanRect sr = ScanAreas.FindCS(_parent.Angles, res, defl, out spic);
            RSPadM pad = new RSPadM(sr.GridRect);
            pad.AddBedS("A");
            if (_parm.SaveDistance)
                pad.AddBedI("D");
            foreach (string b in MFMakePictureParams.BitMasks)
                pad.AddBedB(b);
            PicPartResult rslt = new PicPartResult(new RSPadCS(pad, sr, defl.GetPointByFS), _res);
            for (int n = 0; n < _parent.NAreas; n++)
            {
                MFCreatePartRSP part = new MFCreatePartRSP(pad, spic[n], _parm.DFunc);
                part.SetProc(rslt);
                rslt.IncCnt();
                _parent.AddChain(n, part.CreateInterpolator(scan.Head.GetHRes(), scan.Head.GetVRes()), heads);
            }
        }
    }
}
