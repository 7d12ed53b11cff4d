/*
 * Sets up real-time processing of scan data from a named PRV configuration. The base class loads
 * ray and delay information into a RayInfoEx and wraps an RTProcessScan in a single
 * C7ProcBuffersV2, which GetProc exposes to the scan chain. Each derived constructor first runs
 * the base constructor and then calls SetProcScan with its own optional outputs.
 * ProcessOnTheFlyStripes passes no picture or cloud output. ProcessOnTheFly can add a point-cloud
 * file and a preview image, each enabled only by non-zero or non-null settings.
 */
using System;

using melvania.lib.Gen;
using melvania.lib.Interfaces;
using norlania.lib.math.scan;
using norlania.lib.math;

using melvania.scanProc.ScanRTProcess;
using melvania.CorrLib;
using melvania.lib.HWEnv;
using melvania.lib.Streaming;
using System.Drawing;
using JetBrains.Annotations;
using melvania.lib.StreamFormats;

using melvania.sc.ScanStreaming;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;
using melvania.lib.RelPRV;

using melvania.lib;

namespace melvania.sc.RalvivikBridge
{
    public class ProcessOnTheFlyScanBase
    {
        protected RTProcessScan m_ProcScan;
        protected C7ProcBuffersV2 m_prBuf;
        protected RayInfoEx m_rays;
        /// <summary>
        /// Reads configuration cfg into m_rays before any processor exists; SetProcScan depends on
        /// both m_rays and m_prBuf being set here.
        /// </summary>
        public ProcessOnTheFlyScanBase(string cfg)
        {
            m_rays = new RayInfoEx();
            IPrvConfiguration xxx = ScannerEnv.PrvContent.GetConfiguration(cfg);
            xxx.PushInformation(m_rays);
            m_prBuf = new C7ProcBuffersV2(1);
        }
        /// <summary>
        /// Builds the processor, attaches it to the buffer and configures it from m_rays, then
        /// copies the eps and delta delay values from the ray info into the buffer. Either output
        /// argument may be null, as ProcessOnTheFlyStripes passes.
        /// </summary>
        protected void SetProcScan(SaveScanPics _sspic, SaveCloud _cloud, double _minamp, double _minmirror)
        {
            m_ProcScan = new RTProcessScan(1, _cloud, (IProcPicPoints)_sspic, _minamp, _minmirror);
            m_prBuf.Proc = m_ProcScan;
            m_ProcScan.SetConfParams(m_rays, new double[] { 30, 30, 30 }, 0);
            double eps, delta;
            m_rays.GetDelayInfo(out eps, out delta);
            m_prBuf.SetDelay(eps, delta);
        }

        public void Close()
        {
            m_prBuf.Close();
        }

        public IC7ProcBuffers GetProc()
        {
            return m_prBuf;
        }


    }

    public class ProcessOnTheFlyStripes : ProcessOnTheFlyScanBase
    {
        public ProcessOnTheFlyStripes(string cfg, double _minamp = 100.0, double _minmirror = 45.0)
            : base(cfg)
        {
            SetProcScan(null, null, _minamp, _minmirror);
        }
    }

    public class ProcessOnTheFly : ProcessOnTheFlyScanBase
    {
        protected GetPreview m_preview = null;
        protected SaveScanPics m_sspic = null;
        protected SaveCloud m_cloud = null;


        /// <summary>
        /// The cloud file is created only for a non-null name, and the preview only for a non-zero
        /// _ppd; the picture saver needs the preview, so with _ppd == 0 neither image object
        /// exists.
        /// </summary>
        public ProcessOnTheFly(string cfg, string _cloudFn, int _npt, double _ppd, double _minamp = 100.0, double _minmirror = 45.0)
            : base(cfg)
        {
            if (_cloudFn != null)
                m_cloud = new SaveCloud(_cloudFn, _npt);
            if (_ppd != 0)
                m_preview = new GetPreviewByResolution(_ppd);
            if (m_preview != null)
                m_sspic = new SaveScanPics(m_preview);
            SetProcScan(m_sspic, m_cloud, _minamp, _minmirror);
        }
        /// <summary>
        /// A fixed maximum size is used when UseRTImageResolution is false and both RTImageX and
        /// RTImageY are non-zero. Otherwise a resolution-based preview is used when
        /// RTImageResolution is non-zero. In all other cases no preview or picture saver is
        /// created.
        /// </summary>
        public ProcessOnTheFly([NotNull]SphericalScanData spd, string _cloudFn, int _npt, double _minamp = 100.0, double _minmirror = 45.0)
            : base(spd.Configuration)
        {

            if (_cloudFn != null)
            {
                m_cloud = new SaveCloud(_cloudFn, _npt);
            }
            if (!spd.UseRTImageResolution)
            {
                if ((spd.RTImageX != 0) && (spd.RTImageY != 0))
                {
                    m_preview = new GetPreviewByMaxSize(spd.RTImageX, spd.RTImageY);
                }
            }
            else if (spd.RTImageResolution != 0)
                m_preview = new GetPreviewByResolution(spd.RTImageResolution);
            if (m_preview != null)
                m_sspic = new SaveScanPics(m_preview);
            SetProcScan(m_sspic, m_cloud, _minamp, _minmirror);
        }


        /// <summary>
        /// Silently ignored when no preview exists, as is NeedBMP below.
        /// </summary>
        public Action SetRefreshPictureNotifier
        {
            set
            {
                if (m_preview != null)
                {
                    m_preview.SetRefreshPictureNotifier = value;
                }
            }
        }

        public GetPreview GetPreview()
        {
            return m_preview;
        }

        /// <summary>
        /// Returns null when this instance was built without a preview.
        /// </summary>
        public Bitmap GetRuntimeBMP()
        {
            return m_preview != null ? m_preview.GetBMP() : null;
        }
        public Boolean NeedBMP
        {
            set { if (m_preview != null) m_preview.NeedBMP = value; }
        }
    }
}
