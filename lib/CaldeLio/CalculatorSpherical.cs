using System;
using System.Linq;
using System.ServiceModel;
using ICaldeLio;
using melvania.sc.HWCameras;

using melvania.sc.RalvivikBridge;
using norlania.lib.math;
using norlania.lib.math.scan;
using J = JetBrains.Annotations;
using I = melvania.lib.HWEnv.HWEnv;

namespace CaldeLio
{
    ///<summary>Scan calculator</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class CalculatorSpherical : IScannerCalculator
    {
        // Current horizontal angle
        public double HAngle = 0.0;
        // Number of used cameras
        public int NCam;
        // Current scan környezet
        [J.NotNull] private readonly SphericalScanData ScanData;


        /// <summary>
        /// Konstruktor
        /// </summary>
        public CalculatorSpherical()
        {
            // With InstanceContextMode.Single one instance serves all clients, so this scan data
            // is shared across calls.
            ScanData = new SphericalScanData();
        }

        /// <summary>
        /// Scanner asks, calculator fills
        /// </summary>
        /// <param name="_cont"></param>
        /// <param name="_left"></param>
        /// <param name="_right"></param>
        ///
        public void SetSector(ref ScanModeParams _cont, double _left, double _right)
        {
            // The density is corrected before the areas are set, so the caller's parameters are
            // valid even though only the left and right angles change the stored areas.
            SphericalScanData.CorrectDensityStatic(ref _cont);
            ScanData.Areas.Init(_left, _right);
        }
        public void SetAreas(ref ScanModeParams _cont, ZPolygon _areas)
        {
            SphericalScanData.CorrectDensityStatic(ref _cont);
            // The polygon is flattened to a double array for Init, the same form that
            // GetScanEstimations builds from ScanRegions.
            ScanData.Areas.Init(_areas.ToDoubleArray());
        }
        /// <summary>
        /// Scanner asks, calculator fills
        /// </summary>
        /// <param name="_cont"></param>
        /// <param name="aTime"></param>
        /// <param name="aNbPoints"></param>
        /// <param name="aFileSize"></param>
        public void GetScanEstimations(ref ScanModeParams _cont, out double aTime, out long aNbPoints, out double aFileSize)
        {
            lock (this)
            {
                // Density is corrected first, so all three estimates below use the same corrected
                // parameters.
                SphericalScanData.CorrectDensityStatic(ref _cont);
                // The areas here are built from the parameters' own ScanRegions, not from
                // ScanData.Areas, so the estimate does not depend on an earlier SetSector or
                // SetAreas call.
                var areas = new SphericalAreas(ZPolygon.FromArray(_cont.ScanRegions).ToDoubleArray());
                // This nested lock on the same object is taken by the thread that already holds
                // it; Monitor is re-entrant, so it does not deadlock.
                lock (this)
                {
                    aNbPoints = SphericalScanData.NPointsStatic(areas, _cont);
                    // Time also depends on the HAngle and NCam fields, which callers may change
                    // between calls; the other two estimates use only the parameters and areas.
                    aTime = SphericalScanData.GetTime(_cont, areas, HAngle, NCam);
                    aFileSize = SphericalScanData.GetCprFileSize(_cont, areas);
                }
            }
        }
        /// <summary>
        /// Scanner asks, calculator checks validity and may modify _hres
        /// </summary>
        /// <param name="_cont"></param>
        /// <param name="vres"></param>
        /// <returns></returns>
        public double MinHorDens(ref ScanModeParams _cont, double vres)
        {
            double lres, hres;
            // Both limits come from the parameters alone; vres is not used.
            SphericalScanData.GetHDensLimitsStatic(_cont, out lres, out hres);
            return lres;
        }
        public double MaxHorDens(ref ScanModeParams _cont, double vres)
        {
            double lres, hres;
            SphericalScanData.GetHDensLimitsStatic(_cont, out lres, out hres);
            return hres;
        }
        /// <summary>
        /// Scanner asks, calculator checks validity and may modify _vres
        /// </summary>
        /// <param name="_cont"></param>
        /// <returns></returns>
        public double MinVertDens(ScanModeParams _cont)
        {
            double vres_min, vres_max;
            SphericalScanData.GetVDensLimitsStatic(_cont.ConfigData.PointsRate, out vres_min, out vres_max);
            return vres_min;
        }
        public double MaxVertDens(ScanModeParams _cont)
        {
            double vres_min, vres_max;
            SphericalScanData.GetVDensLimitsStatic(_cont.ConfigData.PointsRate, out vres_min, out vres_max);
            return vres_max;
        }
        public double MinEqDens(ScanModeParams _cont)
        {
            double vres_min, vres_max;
            SphericalScanData.GetEqDensLimitsStatic(_cont.ConfigData.PointsRate, out vres_min, out vres_max);
            return vres_min;
        }
        public double MaxEqDens(ScanModeParams _cont)
        {
            double vres_min, vres_max;
            SphericalScanData.GetEqDensLimitsStatic(_cont.ConfigData.PointsRate, out vres_min, out vres_max);
            return vres_max;
        }
        /// <summary>
        /// Scanner asks, calculator checks
        /// </summary>
        /// <param name="_cont"></param>
        /// <param name="errcode"></param>
        /// <returns></returns>
        public bool CheckDensityLimits(ScanModeParams _cont, out int errcode)
        {
            CheckDensityError code;
            var b = SphericalScanData.CheckDensityLimitsStatic(_cont, out code);
            // The error enum is cast to int so the service contract returns a plain integer code.
            errcode = (int) code;
            return b;
        }
        /// <summary>
        /// Scanner asks, calculator checks validity and may modify _hres and _vres data
        /// </summary>
        /// <param name="_cont"></param>
        /// <param name="eqres"></param>
        /// <param name="hres"></param>
        /// <param name="vres"></param>
        /// <param name="newhres"></param>
        /// <param name="newvres"></param>
        /// <returns></returns>
        public bool CorrectDensity(ref ScanModeParams _cont, bool eqres, double hres, double vres, out double newhres, out double newvres)
        {
            // The hres, vres and eqres arguments are not read; the new values come only from the
            // densities that the correction writes into the parameters.
            var b = SphericalScanData.CorrectDensityStatic(ref _cont);
            newvres = _cont.VDens;
            newhres = _cont.HDens;
            return b;
        }
        /// <summary>
        /// Scanner asks, calculator checks validity and may modify _vres
        /// </summary>
        /// <param name="_cont"></param>
        /// <returns></returns>
        public void CorrectAndSetDensity(ref ScanModeParams _cont)
        {
            SphericalScanData.CorrectDensityStatic(ref _cont);
        }

        public ScanModeParams SetConfiguration(ScanModeParams _cont, [J.CanBeNull] string cfg)
        {
                ConfigModeParams odm;
                try
                {
                    odm = ScannerEnv.OpModes.GetConfigParams(cfg);
                }
                catch
                {
                    I.WriteLine("Configuration not found: {0}", cfg);
                    return _cont;
                }
                // Assignments run only after a configuration lookup succeeds; on any exception the
                // caller gets its parameters back with no change to the config or density.
                _cont.ConfigData = odm;
                ScanData.ConfigData.SetData(odm);
                _cont.ConfigurationName = odm.configName;
                // Density is corrected after the new ConfigData is set, so the limits checked come
                // from the new configuration's PointsRate and not the old one.
                CorrectAndSetDensity(ref _cont);
                return _cont;
        }
    }

}
