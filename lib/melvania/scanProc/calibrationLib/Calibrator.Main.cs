using System;
using System.Collections.Generic;
using System.IO;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.lib.RelPRVClasses;
using melvania.processing.markers;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.project;
using melvania.processing.mflib.work;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.scanProc.calibrationLib
{
    /// <summary>
    /// Calibrates the parameter file of one scan: the steps work on the scan's configuration
    /// (rays), and each finished step writes its part as a correction file next to the scan and
    /// merges it into the parameter file, with a history entry, under a new name.
    /// </summary>
    public partial class Calibrator
    {
        internal MFScene _MainScene;
        internal MFScan _MainProj;
        /// <summary>
        /// The configuration being corrected: the scan's own, so every project made by
        /// CreateProject sees the corrections of the earlier steps.
        /// </summary>
        internal RayInfoEx rays;
        public CalibrationParams Params;

        public string Version = "1.0.0.0";
        public string Operator = "Operator";
        public string Workplace = "Workplace";

        public Func<RSPadCS, int[,]> AskMarkers = DummyAskMarkers;
        public Func<RSPadCS, Markers, SphericalRayDeflector, Markers> ShowWithMarkers = DummyShowWithMarkers;

        internal string scanName, scanPath, scanTime, cfgName, zendenixName, scannerId, scannerLabel;

        internal string LongScannerLabel { get { return scannerLabel + " (" + scannerId + ")"; } }

        /// <summary>
        /// Log of the calibration steps, kept by MFDeflCalibr; open from the constructor to Close.
        /// </summary>
        public static TextWriter CalibrationLog { get { return MFDeflCalibr.CalibrationLog; } }

        public Calibrator(MFScene _scene, CalibrationParams _par)
        {
            _MainScene = _scene;
            _MainProj = _scene.Parent;
            Params = _par;
            rays = _MainProj.Conf;
            scanName = _MainProj.ScanName;
            scanPath = Path.GetDirectoryName(scanName) + Path.DirectorySeparatorChar;
            scanTime = _MainProj.Head.ScanTime;
            cfgName = _MainProj.CfgName;
            zendenixName = _MainProj.ZENDENIXName;
            scannerId = _MainProj.Head.ScannerId;
            IPrvContent prv = zendenixName != null ? new RelPrvContent(zendenixName, false)
                : RelPrvContent.FromString(MFHelper.GetZendenixFromFile(scanName));
            scannerLabel = prv.ScannerIdentification().ScannerLabel;
            StreamWriter log = new StreamWriter(scanPath + Path.GetFileNameWithoutExtension(scanName) + "_calibr.log", true);
            log.NewLine = "\r\n";
            MFDeflCalibr.SetCalibrationLog(log);
            CalibrationLog.WriteLine("{0}: {1}, {2}, {3}", DateTime.Now, scanName, zendenixName, cfgName);
        }

        /// <summary>
        /// No marker is picked: the steps that ask for markers count it as a refusal.
        /// </summary>
        public static int[,] DummyAskMarkers(RSPadCS _rsp)
        {
            return new int[0, 2];
        }

        public static Markers DummyShowWithMarkers(RSPadCS _rsp, Markers _mm, SphericalRayDeflector _defl)
        {
            return _mm;
        }

        internal SphericalRayDeflector GetDeflector()
        {
            return (SphericalRayDeflector)rays.Deflector;
        }

        /// <summary>
        /// A new project of the scan on the configuration as corrected so far.
        /// </summary>
        internal MFScan CreateProject()
        {
            return new MFScan(scanName, rays, zendenixName, cfgName, _MainProj._GetTempName);
        }

        /// <summary>
        /// Express view from 45 degrees up to the zenith at ppd points per degree.
        /// </summary>
        internal RSPadCS CalcExpressView(double ppd)
        {
            return CreateProject().GetExpressView(SphericalResolution.FromPPD(ppd), SphericalAngle.FromDeg(45), SphericalAngle.FromDeg(180 - 0.001));
        }

        /// <summary>
        /// A configuration without delay information gets the delay the delay calibration
        /// starts from (no absolute delay, coefficient 0.5).
        /// </summary>
        public static void CorrectDelayInfo(RayInfoEx _conf, string _scannerId)
        {
            double dabs, dcf;
            if (_conf.GetDelayInfo(out dabs, out dcf))
                return;
            LogWin.Default.LogMaint.WriteLine("Scanner {0}: no delay information, default delay used", _scannerId);
            _conf.SetDelays(0, 0.5);
        }

        public void PrimaryCalibration(Func<string[], CalibrationWizardResult> _step, string _outZENDENIX)
        {
            new FullPrimaryCalibrator(this, _step).Process(_outZENDENIX);
        }

        public CalibrationDeflectionStatistics CalibrateDeflection(bool _ChDefl, bool _CalibrateRM, bool _CalibrateDisparity, string _outZENDENIX)
        {
            CalibrationLog.WriteLine("*** {0} Calibration", _ChDefl ? "Deflection" : "Zero Phase");
            return new DeflectionCalibrator(this).CalibrateDeflection(_ChDefl, _CalibrateRM, _CalibrateDisparity, _outZENDENIX);
        }

        public CalibrationDeflectionStatistics CheckMarkers()
        {
            CalibrationLog.WriteLine("*** Check Markers");
            return new CCheckMarkers(this).CheckMarkers();
        }

        public CalibrationAmpStatistics CalibrateAmpDependency(string _outZENDENIX)
        {
            CalibrationLog.WriteLine("*** Amplitude Dependency Calibration");
            return new AmplitudeCalibrator(this).CalibrateAmplitude(_outZENDENIX);
        }

        public bool CalibrateBackXTalk(string _outZENDENIX, out PhasePT _res)
        {
            return new DeflectionCalibrator(this).CalibrateBackXTalk(_outZENDENIX, out _res);
        }

        public static void ResetTilt(ref MFCalibrTilt _ctilt)
        {
            _ctilt = null;
        }

        /// <summary>
        /// Adds the scan's tilt readings and its alignment to the marker base; false when the
        /// scan has no tilt data.
        /// </summary>
        public bool AddTilt(ref MFCalibrTilt _ctilt)
        {
            Matr M;
            double[] tilt;
            if (!new CCheckMarkers(this).GetTiltResult(out M, out tilt))
                return false;
            if (_ctilt == null)
                _ctilt = new MFCalibrTilt();
            _ctilt.AddTilt(tilt, M);
            return true;
        }

        public TiltCalibrationStatistics CalibrateTilt(MFCalibrTilt _ctilt, bool _useBase, string _outZENDENIX)
        {
            CalibrationLog.WriteLine("*** Tilt Calibration: {0} scans", _ctilt.NTilt);
            RaysTiltData td = rays.TiltData ?? new RaysTiltData();
            TiltCalibrationStatistics stat = _ctilt.Calibrate(_useBase, td);
            if (stat == null)
                return null;
            double k = 206264.80624709636;
            CalibrationLog.WriteLine("    CoeffX=\"{0:F3}\" CoeffY=\"{1:F3}\" AngleX=\"{2:F0}\" AngleY=\"{3:F0}\"",
                td.CoeffX / k, td.CoeffY / k, td.AngleX * k, td.AngleY * k);
            rays.SetTiltData(td.CoeffX / k, td.CoeffY / k, td.AngleX * k, td.AngleY * k, td.TDel, td.TCorr);
            SaveZENDENIXPart("tilt_", "Calibrate_Tilt", false, _outZENDENIX);
            return stat;
        }

        /// <summary>
        /// Writes the state of the corrected configuration as the correction file
        /// &lt;part&gt;&lt;scan&gt;.cor next to the scan and merges it into the parameter file as
        /// _outZENDENIX. The distance-distance table goes in only with _ddist.
        /// </summary>
        internal void SaveZENDENIXPart(string _part, string _operation, bool _ddist, string _outZENDENIX)
        {
            string corName = scanPath + _part + Path.GetFileNameWithoutExtension(scanName) + ".cor";
            PARAMETERS cor = new PARAMETERS();
            Corrections c = cor.Corrections = new Corrections();
            string[] frs = rays.FreqPasses();
            string[] opmodes = rays.OpModes();
            int nf = frs.Length;
            c.CPhaseInfoGroup = new CPhaseInfoType[nf];
            var mdata = new List<CMarkerDataType>();
            for (int j = 0; j < nf; j++)
            {
                IRayCorrData cd = rays.Corrector(j);
                c.CPhaseInfoGroup[j] = new CPhaseInfoType { FreqTypeKey = frs[j].Substring(2), OpModeKey = opmodes[frs[j][0] - '0'], PhZ = cd.ZPhase };
                if (cd.MarkerData != null)
                    mdata.Add(new CMarkerDataType { FreqTypeKey = frs[j].Substring(2), OpModeKey = opmodes[frs[j][0] - '0'],
                        MarkerData = cd.MarkerData, RMCorrA = cd.RMCorrA, RMCorrTRC = cd.RMCorrTRC, RMCorrTL = cd.RMCorrTL });
            }
            if (mdata.Count > 0)
                c.CMarkerDataGroup = mdata.ToArray();
            DistDistCorrStruct dd = rays.Corrector(nf - 1).DCorr;
            if (_ddist && dd != null && dd.Tbl != null)
                c.CDistDistGroup = new DistDistGroupType { CDistDist = new[] { new CDistDistType {
                    FreqTypeKey = frs[nf - 1].Substring(2), OpModeKey = opmodes[frs[nf - 1][0] - '0'],
                    DCorrStart = dd.CStart, DCorrStep = dd.CStep, Text = new[] { Join(dd.Tbl, dd.NPoints) } } } };
            SphericalRayDeflector d = GetDeflector();
            var sd = new SphericalDeflectionSystemType
            {
                PanEncoderCoeff = d.PanEncoderCoeff,
                PanInverted = d.PanInverted,
                MirrorInverted = d.MirrorInverted,
                CMirror = new CMirrorType
                {
                    SAX = d.GetAX(), SAXSpecified = true,
                    SMirrorAxisAngle = d.MirrorAxisAngle, SMirrorAxisAngleSpecified = true,
                    SMirrorAngle = d.MirrorAngle, SMirrorAngleSpecified = true,
                    SRayDirX = d.RayDirX, SRayDirXSpecified = true,
                    SRayDirY = d.RayDirY, SRayDirYSpecified = true,
                    SMirrorPrec = d.MirrorPrec, SMirrorPrecSpecified = true,
                    MirrorAxisShift = d.MirrorAxisShift,
                    MirrorPos = MyMath.IRound(d.MirrorPos),
                    RayShiftX = MyMath.IRound(d.RayShiftX),
                    RayShiftY = MyMath.IRound(d.RayShiftY),
                    SMarkerAngles = d.MarkerAngles == null ? null : Join(d.MarkerAngles, d.MarkerAngles.Length),
                },
                Fourier = d.Fourier == null ? null : string.Join(" ", d.Fourier),
                FourierPan = d.FourierPan == null ? null : string.Join(" ", d.FourierPan),
            };
            int[] tbl = d.GetMirrCorrTable();
            if (tbl != null)
                sd.MirrorEncoderCorrTable = new EncoderCorrTableType { NPoints = tbl.Length, Text = new[] { Join(tbl, tbl.Length) } };
            tbl = d.GetPanCorrTable();
            if (tbl != null)
                sd.PanEncoderCorrTable = new EncoderCorrTableType { NPoints = tbl.Length, Text = new[] { Join(tbl, tbl.Length) } };
            c.SphericalDeflectionSystemGroup = new[] { sd };
            double dabs, dcf;
            if (rays.GetDelayInfo(out dabs, out dcf))
                c.DelayInfo = new DelayInfoType { AbsDelay = dabs, CoeffDelay = dcf };
            RaysTiltData td = rays.TiltData;
            if (td != null)
            {
                double k = 206264.80624709636;
                c.TiltSensor = new TiltSensorType { CoeffX = td.CoeffX / k, CoeffY = td.CoeffY / k, AngleX = td.AngleX * k, AngleY = td.AngleY * k, Delay = td.TDel,
                    TCorr = td.TCorr == null ? null : string.Join(" ", td.TCorr) };
            }
            ZENDENIXMerge.SaveToFile(corName, cor);
            ApplyCorr(corName, _operation, _outZENDENIX);
        }

        static string Join(int[] _v, int _n)
        {
            return string.Join(" ", Array.ConvertAll(_v, x => x.ToString()), 0, _n);
        }

        /// <summary>
        /// Writes the back crosstalk of the last frequency as its part of the parameter file.
        /// </summary>
        internal void SaveBackXTPart(PhasePT _xt, string _outZENDENIX)
        {
            string corName = scanPath + "bxt_" + Path.GetFileNameWithoutExtension(scanName) + ".cor";
            string[] frs = rays.FreqPasses();
            int nf = frs.Length;
            IRayCorrData cd = rays.Corrector(nf - 1);
            PARAMETERS cor = new PARAMETERS { Corrections = new Corrections() };
            cor.Corrections.COptXTalkGroup = new[] { new COptXTalkType {
                FreqTypeKey = frs[nf - 1].Substring(2), OpModeKey = rays.OpModes()[frs[nf - 1][0] - '0'],
                OptXTX = cd.OptXTX, OptXTXSpecified = true, OptXTY = cd.OptXTY, OptXTYSpecified = true,
                BackXTX = _xt.X, BackXTY = _xt.Y } };
            ZENDENIXMerge.SaveToFile(corName, cor);
            ApplyCorr(corName, "Calibrate_BackXTalk", _outZENDENIX);
        }

        /// <summary>
        /// Merges the correction file into the scan's parameter file as _outZENDENIX.
        /// </summary>
        internal void ApplyCorr(string _corName, string _operation, string _outZENDENIX)
        {
            ApplyCorr(zendenixName, _outZENDENIX, _corName, _operation, Operator, Workplace, Version, Params.ShuffleZENDENIX);
        }

        /// <summary>
        /// Merges the correction file corName into the parameter file zendenixName, adds the
        /// operation to its history and saves it as res with the check sum of its new content,
        /// packed when crunch is set.
        /// </summary>
        public static void ApplyCorr(string zendenixName, string res, string corName, string operation, string operatorId, string workPlace, string version, bool crunch)
        {
            PARAMETERS zen = ZENDENIXMerge.LoadFromFile(zendenixName, true);
            PARAMETERS cor = ZENDENIXMerge.LoadFromFile(corName, false);
            ZENDENIXMerge.MergeDeflection(zen, cor, operatorId, operation, workPlace, version);
            var xd = new System.Xml.XmlDocument();
            xd.LoadXml(new RelPrvContent(zen).Content2XML());
            CheckSum cs = new CheckSum();
            RelPrvContent.ComputeCheckSum(xd.DocumentElement, cs);
            zen.CheckSum = cs.Value;
            Crunch.Save(res, new RelPrvContent(zen).Content2XML(), crunch);
            LogWin.Default.LogMaint.WriteLine("{0}: {1} + {2} -> {3}", operation, Path.GetFileName(zendenixName), Path.GetFileName(corName), res);
        }

        public void Close()
        {
            MFDeflCalibr.CloseCalibrationLog();
        }
    }
}
