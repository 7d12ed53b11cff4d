/*
 * Builds the settings of one ProcessScans.exe run by copying the model's form values into the
 * nested groups of a new ProcessScanData. Scan-derived names come from the ScanData: the c3d path,
 * the transform, cloud, image and marker file names, and the photo folder. The marker export,
 * cloud and image groups are filled only when their switch is on. ProcScanSet.GetResFiles later
 * collects the file names of these groups that are not null, so these switches decide which result
 * files a run lists.
 */
using norlania.lib.math.scan;

namespace melvania.ProcessC3DModel
{
    public partial class ProcessC3DFormModel
    {
        /// <summary>
        /// The ProcessScans.exe run of one scan with the settings of the model: its parameter file
        /// (asked for through AskZENDENIX when the registry has none for the scanner), sector,
        /// processing values, coordinates, base, filters, marker search and the cloud, image and
        /// markers it writes beside the scan.
        /// </summary>
        private ProcessScanData BuildProcessScanData(ScanData sd)
        {
            var c3d = sd.GetC3D();
            var res = new ProcessScanData();
            res.ScanName = c3d;
            res.ZENDENIXFromScan = ZENDENIXFromScan;
            // The && short-circuits: RegisterZENDENIX runs only when the parameter file is not
            // taken from the scan, and ZENDENIXName is set only when it returns true.
            if (!ZENDENIXFromScan && RegisterZENDENIX(sd))
                res.ZENDENIXName = GetZENDENIXName(c3d);
            res.Areas = GetSector();
            res.LFSmooth = LFSmooth;
            res.CentralDistance = CDist;
            res.Altitude = Altitude;
            res.Unmatched = Unmatched;
            res.AdjustBrightness = AdjAmp;
            // -1 stands for no brightness normalisation; otherwise the percent is passed as a
            // fraction of 100.
            res.ExportBrightness = NormAmp ? NormAmpPercent / 100 : -1;
            // the ExportCoords bits: Y up, absolute pan, tilt, alternative coordinates
            res.CoordSystem = (ZUp ? 0 : 1) + (AbsPan ? 2 : 0) + (UseTilt ? 4 : 0) + (AltCoord ? 8 : 0);
            // The extra transform is the scan's result file that GetResName names with "tra".
            if (UseTransFiles)
                res.ExtraTransform = sd.GetResName("tra");
            res.HideWindow = HideWindow;
            res.WaitFlag = WaitForUser;
            res.DeleteTempFiles = DeleteTempFiles;

            // Without UseTargetsBase the base marker file is null. Both bases share BaseUnits, but
            // only the first gets ExpandBase from the UCS settings.
            res.BaseMrkData.BaseMrkFile = UseTargetsBase ? TargetsBase : null;
            res.BaseMrkData.BaseMrkUnits = BaseUnits;
            res.BaseMrkData.ExpandBase = m_info.UCS.ExpandBase;
            res.BaseMrkDataEx.BaseMrkFile = UseTargetsBaseEx ? TargetsBaseEx : null;
            res.BaseMrkDataEx.BaseMrkUnits = BaseUnits;

            // Each filter is a Use flag plus its value; the value is copied even when its flag is
            // off.
            res.Filters.UseMinAmp = UseMinAmp; res.Filters.MinAmp = MinAmp;
            res.Filters.UseMaxAmp = UseMaxAmp; res.Filters.MaxAmp = MaxAmp;
            res.Filters.UseMinDist = UseMinDist; res.Filters.MinDist = MinDist;
            res.Filters.UseMaxDist = UseMaxDist; res.Filters.MaxDist = MaxDist;
            res.Filters.UseIncAngle = UseIncAngle; res.Filters.IncidenceAngle = IncAngle;
            res.Filters.UseGapWidth = UseGap; res.Filters.GapWidth = Gap;
            res.Filters.UseMinAreaSize = UseSmallAreas; res.Filters.MinAreaSize = SmallAreas;

            // The search parameters are copied whether or not SearchMarkers is set; only the
            // marker export below depends on it.
            res.SearchMarkers = SearchMarkers;
            res.MrkSearchParams.MaxNMarkers = MaxNMarkers;
            res.MrkSearchParams.MarkersMaxDist = MarkersMaxDist;
            res.MrkSearchParams.MarkersMinDist = MarkersMinDist;
            res.MrkSearchParams.SSize = MarkersSSize;
            res.MrkSearchParams.FindRect = RectangularMarkers;
            res.MrkSearchParams.FindSph = SphericalMarkers;
            res.MrkSearchParams.FindCircular = CircularMarkers;
            res.MrkSearchParams.RMin = MarkersRMin;
            res.MrkSearchParams.RMax = MarkersRMax;
            res.MrkSearchParams.RectangularQual = RectangularQual;
            res.MrkSearchParams.SphericalQual = SphericalQual;
            res.MrkSearchParams.Threshold = Threshold;
            if (SearchMarkers)
            {
                res.MrkExportParams.FileName = sd.GetMrkName(MarkersFormat);
                res.MrkExportParams.Format = MarkersFormat;
                res.MrkExportParams.Units = GetUnits();
            }
            if (SavePointCloud)
            {
                res.CloudParams.FileName = sd.GetPTS(CloudFormat);
                res.CloudParams.Format = CloudFormat;
                res.CloudParams.Units = GetUnits();
                // XYZDensity is a percent, passed as a fraction of 100.
                res.CloudParams.Percent = XYZDensity / 100;
                res.CloudParams.MaxNPoints = 1e12;
                res.CloudParams.EqRes = PTXEqResol;
                // GridPoints is a three-way choice: 1 sets OnGrid, 2 sets On2dGrid, any other
                // value sets neither, so both are never set together.
                res.CloudParams.OnGrid = GridPoints == 1;
                res.CloudParams.On2dGrid = GridPoints == 2;
            }
            if (SaveImage)
            {
                // The image is named by GetResName, like the transform file, with ImgFormat as the
                // argument.
                res.PicParams.FileName = sd.GetResName(ImgFormat);
                res.PicParams.Resolution = Res2D;
                res.PicParams.MaxNPoints = 1e10;
                // An intensity image is always requested whenever SaveImage is on.
                res.PicParams.SaveIntensityImage = true;
                res.PicParams.Spherical = SphericalImg;
            }
            res.CameraData.UseCamera = UseCamera;
            res.CameraData.CameraParameters = CameraConfig;
            res.CameraData.PhotoFolder = GetPhotoFolder(sd);
            res.CameraData.ImprovePosition = ImproveCameraForOnScanner;
            res.CameraData.SaveDiffPictures = CameraSaveDiffPictures;
            res.CameraData.NeedMarkers = CameraNeedMarkers();
            res.CameraData.Contrast = Contrast;
            res.CameraData.Saturation = Saturation;
            return res;
        }
    }
}
