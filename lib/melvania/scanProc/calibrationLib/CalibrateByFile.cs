/*
 * Runs calibration steps on one scan file. The constructor loads the file and the named
 * calibration source through MFHelper into a scratch subfolder, builds a default scene, and hands
 * it with the parameters to a Calibrator. Most public methods forward to that Calibrator and pass
 * NewZENDENIX as the save target. Statistics they return are stamped with the scan time and
 * configuration name read at load. NewZENDENIX is read at each call, so set it before calling a
 * method that saves.
 */
using System;
using System.IO;
using melvania.processing.mflib.project;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.readc3d;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.processing.mflib.work;
using melvania.processing.mflib.common;
using norlania.lib.math;
using melvania.processing.markers.align;
using System.Linq;
using melvania.processing.markers.io;
using melvania.lib.Gen;

namespace melvania.scanProc.calibrationLib
{
    /// <summary>
    /// Exception type for a failed calibration; the parameterless form carries a fixed message.
    /// </summary>
    public class CalibrationFailedException : Exception
    {
        public CalibrationFailedException() : base("Calibration Failed") { }
        public CalibrationFailedException(string message) : base(message) { }
    }

    public class CalibrateByFile
    {
        /// <summary>
        /// Scratch folder inside the scan file's folder; the constructor creates it and Close
        /// deletes it with its contents.
        /// </summary>
        string m_tempDir;
        MFHelper m_hlp;
        MFScan m_proj;
        MFScene m_scene;
        string m_folder;
        string m_fname;
        string m_rprname;
        string m_scandate;
        string m_cfg;
        /// <summary>
        /// Save target passed to the Calibrator's saving calls; it stays null until set through
        /// NewZENDENIX.
        /// </summary>
        string m_newZendenix;
        Calibrator m_calibr;

        public string ScannerLabel { get { return m_calibr.scannerLabel; } }

        public CalibrateByFile(string _fileName, string _zendenixName, CalibrationParams _parm)
        {
            m_fname = _fileName;
            m_rprname = _zendenixName;
            m_folder = Path.GetDirectoryName(_fileName);
            // The folder is named from the current time in milliseconds, since ticks are 100 ns:
            // 638000000000000000 ticks / 10000 gives 63800000000000.
            m_tempDir = Path.Combine(m_folder, (DateTime.Now.Ticks / 10000).ToString());
            Directory.CreateDirectory(m_tempDir);
            m_hlp = new MFHelper();
            m_hlp.Init(m_fname, _zendenixName, m_tempDir);
            m_scandate = m_hlp.Head.ScanTime;
            m_cfg = m_hlp.ConfName;
            m_proj = m_hlp.Scan;
            // The delay correction uses the scanner id from the header and runs before the default
            // scene and the Calibrator are created.
            Calibrator.CorrectDelayInfo(m_proj.Conf, m_hlp.Head.ScannerId);
            m_scene = m_hlp.InitDefaultScene();
            m_calibr = new Calibrator(m_scene, _parm);
            // Fixed metadata recorded on the Calibrator for every run of this class.
            m_calibr.Version = "1.0.0.0";
            m_calibr.Operator = "Automatic Calibration Program";
            m_calibr.Workplace = "Workplace";
        }
        
        public string NewZENDENIX { get { return m_newZendenix; } set { m_newZendenix = value; } }


        public Calibrator Calibrator {get { return m_calibr; }}

        public void Close()
        {
            m_calibr.Close();
            m_proj = null;
            m_hlp.Close();
            // The folder is deleted only after the helper is closed; a failed delete is ignored
            // and leaves the folder on disk.
            if (Directory.Exists(m_tempDir)) { try { Directory.Delete(m_tempDir, true); } catch { } }
            m_hlp = null;
            m_tempDir = null;
        }

        bool haveUPZ { get { return m_proj.Head.HaveUPZ(); } }

        /// <summary>
        /// True when the field of view is 350 degrees or more: a 357-degree scan gives true, a
        /// 300-degree scan gives false.
        /// </summary>
        bool Is357 { get { return this.m_proj.Head.GetFOV().Deg >= 350; } }


        public CalibrationDeflectionStatistics CalibrateDeflection(bool _ChDefl, bool _CalibrateRM, bool _CalibrateDisparity )
        {
            var r = this.Calibrator.CalibrateDeflection(_ChDefl, _CalibrateRM, _CalibrateDisparity, m_newZendenix);
            // A null result is returned unchanged and nothing is stamped.
            if (r != null)
            {
                r.ScanDate = m_scandate;
                r.ConfName = m_cfg;
                r.Is357 = this.Is357;
                r.HaveUPZ = this.haveUPZ;
            }

            return r;
        }

        public CalibrationDeflectionStatistics CheckMarkers()
        {
            var r = this.Calibrator.CheckMarkers();
            if (r != null)
            {
                r.ScanDate = m_scandate;
                r.ConfName = m_cfg;
                r.Is357 = this.Is357;
                r.HaveUPZ = this.haveUPZ;
            }

            return r;
        }

        public CalibrationAmpStatistics CalibrateAmpDependency()
        {
            var r = this.Calibrator.CalibrateAmpDependency(m_newZendenix);
            // Amplitude statistics get only the scan date and configuration name, not the FOV and
            // UPZ flags.
            if (r != null)
            {
                r.ScanDate = m_scandate;
                r.ConfName = m_cfg;
            }
            return r;
        }

        public bool CalibrateBackXT(bool _saverpr, out PhasePT xt)
        {
            // When _saverpr is false, null is passed instead of NewZENDENIX as the save target.
            return this.Calibrator.CalibrateBackXTalk(_saverpr?m_newZendenix:null, out xt);
        }

        public bool AddTilt(ref MFCalibrTilt m_CTilt)
        {
            // The tilt object is passed by reference, so the Calibrator may replace the caller's
            // instance.
            return this.Calibrator.AddTilt(ref m_CTilt);
        }

        public TiltCalibrationStatistics CalibrateTilt(MFCalibrTilt m_CTilt, bool useBase)
        {
            return this.Calibrator.CalibrateTilt(m_CTilt, useBase, m_newZendenix);
        }

        /// <summary>
        /// Ищет маркеры для наклоноотстройки и загружает их в файл.
        /// Производит фильтрацию!
        /// </summary>
        public bool FindAndSaveMarkers(string _fname)
        {
            var prm = this.Calibrator.Params;
            var allamp = new MFSubscene(m_scene, new MFFiltersExt()).ComputeAmpPicture(35, 40000000, true);
            // Asks for twice the configured marker count; with fewer than 8 pairs the method
            // returns false and writes no file.
            var mm1 = AlignRectMarkers.GetMarkerPairs(allamp, prm.NMarkers * 2);
            if (mm1.Length < 8) return false;


            double markerQualLimit = prm.MarkerQualLimit;
            // The start frame is the main projection's PStart rounded to an integer.
            int startframe = MyMath.IRound(this.m_calibr._MainProj.PStart);
            

            uint vresScd = (uint)m_calibr._MainProj.Head.GetFOV().Units;


            var ms1 = new MarkersCorrSet();//base-set marker <-> cs of 0 frame
            ms1.InitByBase( mm1, m_scene.Parent.Conf.Deflector, Matr.Identity, 
                markerQualLimit, startframe, vresScd, prm.FilterOutTopMarkers);

            MFMarkersOptions opt = new MFMarkersOptions();
            opt.RMax = 100000;
            opt.UseCenter = false;
            // Markers are searched in the main scene at the coordinates of the base set built
            // above, then merged by UnifyMarkers before saving.
            var mm3 = m_calibr._MainScene.FindMarkersByCoord(ms1.GetGivenMarkers(), opt,new MFFiltersExt(), true);
            mm3 = AlignRectMarkers.UnifyMarkers(mm3, 10000, false);

            // Saved with a null matrix, so no transform is passed along with the markers.
            MarkerIO.Save(mm3.ToList(), _fname, 1, (Matr)null);
            return true;
        }

        internal void GetDelayInfo(out double vres, out int ww, out double del)
        {
            // vres is pixels per degree from the header; ww comes from the conversion parameters,
            // while ng and dw are discarded.
            vres = m_proj.Head.GetVRes().PPD;
            int ng;
            double dw;
            m_proj.Conf.GetConvParams(out ww, out ng, out dw);
            double ddByDef;
            // When the configuration reports no delay info, del is 0.
            if (!m_proj.Conf.GetDelayInfo(out del, out ddByDef))
                del = 0;
        }

        /// <summary>
        /// Sets ray delays, shifts the deflector AX by dax (for example 1.50 + 0.25 gives 1.75),
        /// then saves this as the "delay" part of the new ZENDENIX.
        /// </summary>
        internal void ApplyDelay(double del, double dax)
        {
            Calibrator.rays.SetDelays(del, 0.5);
            var def = (SphericalRayDeflector) Calibrator.rays.Deflector;
            var d0ax = def.GetAX();
            LogWin.Default.LogMaint.WriteLine("AX correction by delay: old={0:F2}, dax={1:F2}, new={2:F2}", d0ax, dax, d0ax + dax);
            def.SetAX(d0ax + dax);
            Calibrator.SaveZENDENIXPart("delay", "Delay Correction", false, m_newZendenix);
        }
    }
}
