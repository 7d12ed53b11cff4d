using System.Collections.Generic;
using System.IO;
using norlania.lib.math.scan;

namespace melvania.ProcessC3DModel
{
    internal partial class ProcScanSet
    {
        /// <summary>
        /// The files a ProcessScans.exe run on x writes: its cloud, image and markers.
        /// </summary>
        private static List<string> GetResFiles(ProcessScanData x)
        {
            var res = new List<string>();
            foreach (var f in new[] { x.CloudParams.FileName, x.PicParams.FileName, x.MrkExportParams.FileName })
                if (f != null)
                    res.Add(f);
            return res;
        }
    }

    internal partial class ProcCloudSet
    {
        /// <summary>
        /// The files a ProcessScans.exe post-align run writes: its cloud and markers.
        /// </summary>
        private static List<string> GetResFiles(ExportCloudAndMarkers x)
        {
            var res = new List<string>();
            foreach (var f in new[] { x.CloudParams.FileName, x.MrkExportParams.FileName })
                if (f != null)
                    res.Add(f);
            return res;
        }

        /// <summary>
        /// The scan's file name, as ProcScanSet names its tasks, so the model finds the scan.
        /// </summary>
        private static string GetTaskName(ExportCloudAndMarkers x)
        {
            return Path.GetFileName(x.ScanName);
        }
    }
}
