/*
 * Builds a mesh of the current scan straight into a caller-supplied IMeshSave, after configuring
 * the helper with the same four settings that ExecuteTasks applies. The static SetIProgress
 * replaces the global LogWin, which is where both this method and the file-based mesh path report
 * progress text.
 */
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.markers;
using melvania.processing.mflib.common;
using melvania.processing.mflib.helper;
using norlania.lib.math;
using System;

namespace BsProcessApi
{
    public partial class ProcScanInt
    {

        public static void SetIProgress(IProgress1 _ipr)
        {
            // The new LogWin gets null for both writers, so any log installed earlier by OpenLog
            // stops receiving output through LogWin.Default.
            LogWin.Default = new LogWin(null, null, _ipr);
        }

        /// <summary>Convert to another mesh format</summary>
        /// <param name="MeshSave">Stream to write data</param>
        /// <param name="Decimation">Mesh decimation (0..100)</param>
        public void CreateMesh(IMeshSave MeshSave,
            ProcScanParams param, SphericalAngle[] Angles, double Decimation)
        {

            m_proj.SetAAdj(param.CorrectIntensityByDist);
            m_proj.SetParm(param, param.CentralDistance, param.LFSmooth);
            m_proj.SetRefraction(m_proj.GetDefaultRefraction(param.Altitude));
            m_proj.FiltersExt.DCorr = param.DCorr;

            SphericalResolution sr = new SphericalResolution();
            sr.PPD = m_proj.VRes.PPD;
            // Decimation is a percentage of the helper's vertical resolution: a PPD of 10 with
            // Decimation 50 gives 5, and 100 keeps the full resolution.
            sr.PPD *= Decimation / 100;

            ((IProgress)LogWin.Default).SetText("Computing mesh");
            m_proj.BuildMesh(MeshSave, sr, 50000000, Angles); // 50M triangles = BTX

            ((IProgress)LogWin.Default).SetText("");
        }
    }
}
