using melvania.CorrLib;
using melvania.processing.mflib.readc3d;
using System.Collections.Generic;
using System.Linq;

namespace melvania.scanProc.calibrationLib
{
    public class CalibrationDeflectionStatistics
    {
        public double SDErr3D;
        public double SDErr1D;
        public double SDErrAng;
        public double AvErr1D;
        public double AvErrAng;
        public string FullCSV;
        public string AcceptCSV;
        public string DDistCSV;
        public GeomRepr NewGeometry;
        public GeomRepr ChangeGeometry;
        public double Azimuth;
        public bool HaveUPZ;
        public bool Is357;
        public string ScanDate;
        public string ConfName;  // name from scan conditions.xml
        public Dictionary<int, double[]> XTalkStat;
        public List<MarkerStatistics> MrkStat;

        /// <summary>
        /// Leaves every field at its language default, so XTalkStat, MrkStat, both geometries and
        /// the CSV strings stay null until a caller assigns them.
        /// </summary>
        public CalibrationDeflectionStatistics()
        {
        }
    }

    /// <summary>
    /// Fields without an initializer start as false, zero or null. Only UseVarAmpStep, NMarkers,
    /// MarkerQualLimit, PreviewPPD, CalibrateLinear and FindTransForCheck begin with non-default
    /// values.
    /// </summary>
    public class CalibrationParams
    {
        public string MarkerParametersFileName;
        public string MarkerFileName;
        public string AmpMarkerFileName;
        public bool FourierCalibr;
        public bool FourierCalibrByPan;
        public bool CalibratePanEncoder;
        public bool CalibrateDDist; // находить поправку среднего скоррелированного ddist_vc
        public bool AutoCalibration; // выделять тюбик отдельным запуском, при false нужно в tbFiles добавить имя тюбика
        public bool UseDistance; // отделять кассеты по расстоянию
        public bool UseVarAmpStep = true;
        public bool AddNewMarkersOnCheck;
        public int NMarkers = 100;
        public double MarkerQualLimit = 0.66;
        public double PreviewPPD = 20.0;
        public bool CalibrateLinear = true;
        public bool FindTransForCheck = true;
        public bool ShuffleZENDENIX;          // shuffle response after Qpan
        public bool FilterOutTopMarkers; // фильтровать точки вне Френеля с несвязными маркерами
    }
}
