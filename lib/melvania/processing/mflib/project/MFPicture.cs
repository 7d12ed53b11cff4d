/*
 * Builds the processing chains for a spherical picture. AddSphPicChain derives a regular angular
 * grid from the parent subscene's bottom angle and the picture's PPD. It wraps that grid in one
 * shared pad and result holder, then attaches one MFCatchSphPic per area of the subscene.
 * PicPartResult counts those areas and hands the pad to the outer result container only when the
 * last of them reports the end of processing.
 */
using System;
using System.Collections;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;
using melvania.lib.RelPRV;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;

namespace melvania.processing.mflib.project
{

    /// <summary>
    /// Class for building hologram picture and save it in LidarDataContainer format
    /// </summary>
    public partial class MFPicture
    {

        /// <summary>
        /// Uses the build pack itself as the result container for the four-argument overload.
        /// </summary>
        internal static void AddChain(ArrayList heads, MFSubscene _parent, MFBuildPicturePack _pack)
        {
            AddChain(heads, _parent, _pack, _pack);
        }

        private static void AddSphPicChain(ArrayList heads, 
            MFSubscene _parent, MFBuildPicturePack _parm, IResultContainer _res)
        {
            int top = _parent.GetBottom();

            SphericalAngle sa = new SphericalAngle(top);

            // detremine params of grid
            // estimate number of columns according to angle step == PPD
            double delPhi = sa.Radians;
            // The column step starts as one degree divided by PPD.
            double angleStep = (Math.PI / 180.0) / _parm.PPD;
            int nx = MyMath.Round(2 * Math.PI / angleStep);
            // The step is re-derived from the rounded column count so that exactly nx steps span
            // the full turn; e.g. PPD 10 gives nx 3600 and a step of 0.1 degree.
            angleStep = 2 * Math.PI / nx;

            // scan angle borders
            double x0 = -Math.PI;
            double y0 = delPhi;

            // find number of PPD rows fit in (delPhi, +PI)
            int iny = MyMath.Round((Math.PI - delPhi)/ angleStep) - 1;
            // Rows are anchored iny steps below +PI, so the grid's far edge is tied to +PI rather
            // than to delPhi; e.g. delPhi 30 degrees with a 0.1 degree step gives iny 1499 and y0
            // 30.1 degrees.
            y0 = Math.PI - angleStep * iny;

            MFScan scan = _parent.Scan;
            RSPadM pad = new RSPadM(new GridRect(x0, angleStep, nx,
                                                y0, angleStep, iny));
            SphericalRayDeflector ray = (SphericalRayDeflector)scan.Conf.Deflector;
            ScanRect sr = ScanRect.FromSpherical(pad.Grid);
            PicPartResult rslt = new PicPartResult(
                new RSPadCS(pad, sr, ray.GetPointByFS), _res);
            for(int n = 0; n < _parent.NAreas; n++)
            {
                MFCatchSphPic cpic = new MFCatchSphPic(pad,
                    3,  // 3 for sph. mapping
                    false,
                    ray, rslt, _parm.SaveDistance);

                _parent.AddChain(n, cpic, heads);
                // Each area adds one pending completion to the shared result.
                rslt.IncCnt();
            }
        }
    }

    internal class PicPartResult : IResultContainer
    {
        private RSPadCS m_res;
        private int m_cnt;
        private IResultContainer m_set;
        internal PicPartResult(RSPadCS _res, IResultContainer _set)
        {
            m_res = _res;
            m_set = _set;
            m_cnt = 0;
        }
        internal void IncCnt()
        {
            m_cnt++;
        }
        public void EndProcess(object _obj)
        {
            // Only the call that brings the count to zero forwards the pad; earlier area
            // completions return without effect.
            if ((--m_cnt) > 0)
                return;
            m_set.EndProcess(m_res);
        }
    }
}
