/*
 * Builds and parses the command-line strings that carry scan export settings between runs.
 * ProcessScanData.toString turns its fields into tokens such as "-scan:path::name" and
 * "-camera:file::folder::IM:1.00:0.50", quoting any token that holds a space. fromString splits
 * such a line with SplitParamString and hands each token to ApplyString, which sets a field or
 * calls the matching member's FillFromString or FillFromStrings; tokens it does not consume come
 * back in extra. GetPreAlign and GetPostAlign derive a two-stage job: a first run writes "_ex"
 * marker and cloud files next to the scan, and an ExportCloudAndMarkers run then reads them
 * through its own toString and ApplyString pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using norlania.lib.system;

namespace norlania.lib.math.scan
{
    /// <summary>
    /// Settings shared by both stages; GetPostAlign copies them across, and both subclasses emit
    /// -transform, -markers, -cloud, -wait and -deletetempfiles from them.
    /// </summary>
    public class CommonExportParams
    {
        public string ExtraTransform;
        public ProcessCameraInfo CameraData;
        public CloudExportParams CloudParams;
        public MarkerExportParams MrkExportParams;
        public bool DeleteTempFiles;
        public bool WaitFlag;
        /// <summary>
        /// Returns true and keeps fn when the file exists. Otherwise it sets the caller's variable
        /// to null and returns false, so later null tests skip that file. fn is passed by ref so
        /// fields can be cleared in place.
        /// </summary>
        static internal bool Check(ref string fn)
        {
            if (File.Exists(fn))
                return true;
            fn = null;
            return false;

        }
    }

    public class ProcessScanData : CommonExportParams
    {
        /// <summary>
        /// Printed in the toString warning when no ZENDENIX source is set.
        /// </summary>
        public string ScannerID = "";
        public string ScanName;
        public string ZENDENIXName;
        public bool ZENDENIXFromScan;
        public ZPolygon Areas;
        public double ExportBrightness;
        public bool AdjustBrightness;
        public int LFSmooth;
        public double CentralDistance;
        public double Altitude;
        public double DistCorr;
        public int CoordSystem;
        public BaseMarkersData BaseMrkData;
        public BaseMarkersData BaseMrkDataEx;
        public ProcessScanFilters Filters;
        /// <summary>
        /// Set by the trace command. It becomes an empty string rather than null when the token has
        /// no file part, as in "-trace:".
        /// </summary>
        public string TraceFilePath;
        public string TraceMode = "";

        public MarkerSearchParams MrkSearchParams;
        public PictureExportParams PicParams;
        public bool Unmatched;
        public bool SearchMarkers;
        public bool HideWindow = true;
        /// <summary>
        /// fromStrings applies tokens onto a new instance, so these values stand for every option
        /// that is absent from the parsed string.
        /// </summary>
        public ProcessScanData()
        {
            Areas = ZPolygon.Parse("-2520;2520;45;180;-2520;2520;-180;-45");
            ExportBrightness = -1;
            LFSmooth = 1;
            // With a base file set, these defaults are written by GetString as "::auto:E".
            BaseMrkData.BaseMrkUnits = "auto"; BaseMrkData.ExpandBase = true;
            CoordSystem = 0;
            Filters.UseMinAmp = Filters.UseMinAreaSize = Filters.UseIncAngle = true;
            Filters.MaxAmp = 100;
            Filters.MinAreaSize = 20;
            Filters.IncidenceAngle = 5;
            SearchMarkers = false;
            MrkSearchParams.RMin = 15;
            MrkSearchParams.RMax = 250;
            MrkSearchParams.RectangularQual = 0.66;
            MrkSearchParams.SphericalQual = 0.05;
            HideWindow = true;
        }

        /// <summary>
        /// Builds a default instance and has StructTools.CopyAllFields copy this one's fields onto
        /// it; GetPreAlign then edits the copy.
        /// </summary>
        public ProcessScanData Copy()
        {
            var res = new ProcessScanData();
            StructTools.CopyAllFields(this, res);
            return res;
        }
        /// <summary>
        /// Appends name+x as one token and leaves the option out entirely when x is null or empty.
        /// A token containing a space is wrapped whole in double quotes, which SplitParamString
        /// strips again. Example: name "-scan:" and x "C:\my scans\a.dat" give the quoted token
        /// -scan:C:\my scans\a.dat.
        /// </summary>
        internal static void AddParam(List<string> list, string name, string x)
        {
            if (string.IsNullOrEmpty(x)) return;
            x = name + x;
            list.Add(x.IndexOf(' ') >= 0 ? "\"" + x + "\"" : x);
        }

        /// <summary>
        /// Writes the options in a fixed order. ApplyString reads them back in any order, except
        /// that srcmarkers and markers interact.
        /// </summary>
        public string toString()
        {
            // Without a ZENDENIX source it prints a warning and waits for a key, then still builds
            // the string, whose -scan token has no ZENDENIX name.
            if (!ZENDENIXFromScan && string.IsNullOrEmpty(ZENDENIXName))
            {
                Console.WriteLine("*****ZENDENIXFromScan is not set and no ZENDENIX for scanner {0}, Scan {1} ", ScannerID, Path.GetFileName(ScanName));
                Console.WriteLine("Cannot process {0} Press any key", Path.GetFileName(ScanName));
                Console.Read();
            }
            var list = new List<string>();
            // The ZENDENIX name follows the scan path after "::". ApplyString takes everything after
            // the first "::" as ZENDENIXName.
            AddParam(list,"-scan:",Path.GetFullPath(ScanName) + (ZENDENIXName == null ? "" : "::" + ZENDENIXName));
            // The ';' separators become ':'. ApplyString passes the whole rest, unsplit, to
            // ZPolygon.Parse.
            AddParam(list, "-areas:", Areas.ToString().Replace(';',':'));
            // The ":A" suffix is read back as AdjustBrightness through HasLetter, in either letter
            // case.
            AddParam(list, "-brightness:", InvDouble.toString(ExportBrightness, "F2") + (AdjustBrightness ? ":A" : ""));
            AddParam(list, "-lfsmooth:", (LFSmooth).ToString());
            AddParam(list, "-altitude:", InvDouble.toString(Altitude, "F2"));
            AddParam(list, "-dcorr:", InvDouble.toString(DistCorr, "F3"));
            AddParam(list, "-cdist:", InvDouble.toString(CentralDistance, "F3"));
            // Always emitted, as "True" or "False", which bool.Parse reads back.
            AddParam(list, "-unmatched:", Unmatched.ToString());
            // -base is written whenever the file name is non-null, while -baseex also skips an
            // empty name.
            if (BaseMrkData.BaseMrkFile!=null)
                AddParam(list, "-base:", BaseMrkData.GetString());
            if (!string.IsNullOrEmpty(BaseMrkDataEx.BaseMrkFile))
                AddParam(list, "-baseex:", BaseMrkDataEx.GetString());
            // A camera whose parameter file exists is written as it is. When UseCamera is set but
            // that file is missing, the ZENDENIX name, or failing that the scan's full path, is
            // stored into CameraParameters before writing, so this call changes the instance.
            if (CameraData.HasCamera())
                AddParam(list, "-camera:", CameraData.GetString());
            else if (CameraData.UseCamera)
            {
                if (!string.IsNullOrEmpty(ZENDENIXName))
                    CameraData.CameraParameters = ZENDENIXName;
                else
                    CameraData.CameraParameters = Path.GetFullPath(ScanName);
                AddParam(list, "-camera:", CameraData.GetString());
            }
            // Added without AddParam, so it is always present and never quoted. If
            // Filters.GetString returns an empty string, the bare "-filters" token reaches
            // ApplyString's special case, which fills the filters from no arguments.
            list.Add("-filters" + Filters.GetString());
            if (CoordSystem != 0)
                AddParam(list, "-coords:", ExportCoords.GetString(CoordSystem));
            if (ExtraTransform != null)
                AddParam(list, "-transform:", Path.GetFullPath(ExtraTransform));
            bool needr;
            // needr selects the rectangle setting passed to MrkSearchParams.GetString. Reading the
            // -mrkmode token back sets SearchMarkers.
            if (NeedMarkersSearch(out needr))
                AddParam(list, "-mrkmode:", MrkSearchParams.GetString(needr));
            if (MrkExportParams.FileName != null)
                AddParam(list, "-markers:", MrkExportParams.GetString());
            if (CloudParams.FileName != null)
                AddParam(list, "-cloud:", CloudParams.GetString());
            if (PicParams.FileName != null)
                AddParam(list, "-image:", PicParams.GetString());
            // These two tokens contain no colon, so ApplyString returns false for them and
            // fromStrings hands them back in extra instead of setting the flags.
            if (WaitFlag) list.Add("-wait");
            if (DeleteTempFiles) list.Add("-deletetempfiles");
            return string.Join(" ", list);
        }

        /// <summary>
        /// A camera that needs markers forces a search and reports needrect true, whatever
        /// SearchMarkers and FindRect hold. Otherwise the result is SearchMarkers and needrect is
        /// FindRect. Example: with UseCamera false, SearchMarkers true and FindRect false, it
        /// returns true with needrect false.
        /// </summary>
        public bool NeedMarkersSearch(out bool needrect)
        {
            needrect = true;
            if (CameraData.UseCamera && CameraData.NeedMarkers)
                return true;
            needrect = MrkSearchParams.FindRect;
            return SearchMarkers;
        }
        /// <summary>
        /// Tokenises the whole line first, so quoted tokens written by toString arrive here without
        /// their quotes.
        /// </summary>
        public static ProcessScanData fromString(string arg, out List<string> extra)
        {
            var args = SplitParamString(arg);
            return fromStrings(args, out extra);
        }
        /// <summary>
        /// Applies the tokens left to right onto a new default instance, and a repeated command is
        /// applied again over the earlier result. Tokens rejected by ApplyString go to extra in
        /// their original order.
        /// </summary>
        public static ProcessScanData fromStrings(List<string> args, out List<string> extra)
        {

            extra = new List<string>();
            // Cleared at the start of each parse, so a srcmarkers value from an earlier call
            // cannot trigger a copy when this parse meets markers.
            m_srcmarkers = null;
            var res = new ProcessScanData();
            bool err;
            foreach (var a in args)
            {
                // ApplyString returns true when it consumed the token, so false marks the token
                // for extra.
                err = res.ApplyString(a);
                if (!err) extra.Add(a);
            }
            return res;
        }

        /// <summary>
        /// Appends ext to the name io.IO.GetFullNameWithoutExtension makes from ScanName.
        /// GetPreAlign, GetMrkName and GetPostAlign all build their "_ex" names here, which keeps
        /// the two stages on the same files.
        /// </summary>
        public string MakeExportName(string ext)
        {
            return io.IO.GetFullNameWithoutExtension(ScanName) + ext;
        }

        /// <summary>
        /// Derives the first-stage job from a copy with no base markers, camera or extra transform,
        /// and with temp files kept. Markers always go to the "_ex.mrk" name in mrk format and um
        /// units, and a requested cloud is redirected to "_ex.btx". GetPostAlign reads exactly
        /// these names back, so the two methods change together.
        /// </summary>
        public ProcessScanData GetPreAlign()
        {
            var res = Copy();
            res.DeleteTempFiles = false;
            res.BaseMrkData.BaseMrkFile = null;
            res.CameraData.UseCamera = false;
            res.ExtraTransform = null;
            res.MrkExportParams.FileName = GetMrkName();
            res.MrkExportParams.Format = "mrk";
            res.MrkExportParams.Units = "um";
            if (CloudParams.FileName != null)
            {
                res.CloudParams.FileName = MakeExportName("_ex.btx");
                res.CloudParams.Format = "btx";
                res.CloudParams.Units = "um";
            }
            return res;
        }

        public string GetMrkName()
        {
            return MakeExportName("_ex.mrk");
        }

        /// <summary>
        /// Builds the second-stage job over the "_ex" files. CloudName is set only when a cloud
        /// export was requested, while MrkName, a "$$newbase.mrk" base in the same directory and
        /// the "_ex.tra" transform are always set. The user's own marker and cloud settings become
        /// the final outputs, and the camera, scan name and flags are carried over.
        /// </summary>
        public ExportCloudAndMarkers GetPostAlign()
        {
            var res = new ExportCloudAndMarkers();
            if (CloudParams.FileName != null)
            {
                res.CloudName = MakeExportName("_ex.btx");
                res.CloudParams = CloudParams;
            }
            if (MrkExportParams.FileName != null)
                res.MrkExportParams = MrkExportParams;
            res.MrkName = MakeExportName("_ex.mrk");
            res.BaseName = Path.Combine(Path.GetDirectoryName(res.MrkName), "$$newbase.mrk");
            res.ExtraTransform = MakeExportName("_ex.tra");
            res.CameraData = CameraData;
            res.ScanName = ScanName;
            res.WaitFlag = WaitFlag;
            res.DeleteTempFiles = DeleteTempFiles;
            return res;
        }


        /// <summary>
        /// Only str is upper-cased, so chr must be given in upper case. Example: HasLetter("idm",
        /// 'I') is true, but HasLetter("IDM", 'i') is false.
        /// </summary>
        internal static bool HasLetter(string str, char chr)
        {
            return str.ToUpper().IndexOf(chr) >= 0;
        }

        /// <summary>
        /// Returns the text before the first "::" and leaves the rest in srest. With no "::" it
        /// returns all of srest and empties it, and on an empty srest it returns null. Example:
        /// "C:\a.par::D:\ph::IM:1.00" yields "C:\a.par", then "D:\ph", leaving "IM:1.00". Only "::"
        /// ends a file field, so a drive-letter colon stays inside it.
        /// </summary>
        internal static string SSplit(ref string srest)
        {
            if (srest == "") return null;
            int k = srest.IndexOf("::");
            if (k < 0)
            {
                var res = srest;
                srest = "";
                return res;
            }
            var st = srest.Substring(0, k);
            srest = srest.Substring(k + 2);
            return st;
        }

        /// <summary>
        /// Parses one token of the form [-]cmd:rest. cmd ends at the first ':'; for commands in
        /// CmdsWithFile the file is split off with SSplit first, and camera also takes a folder. A
        /// command matched by no case still returns true, so it never reaches extra.
        /// </summary>
        public bool ApplyString(string arg)
        {
            if (string.IsNullOrEmpty(arg) || arg == "-")
                return false;
            if (arg[0] == '-') arg = arg.Substring(1);
            // The bare "filters" token has no colon and would be rejected by the check below.
            if (arg == "filters")
                return Filters.FillFromString(new string[0]);
            var k = arg.IndexOf(':');
            if (k < 0) 
                return false;
            var cmd = arg.Substring(0, k);
            string fname = null;
            string fold = null;
            var pars = arg.Substring(k+1);
            if (Array.IndexOf(CmdsWithFile, cmd) >= 0)
            {
                fname = SSplit(ref pars);
                if (cmd == "camera")
                    fold = SSplit(ref pars);
            }
            // The rest splits on single ':' into flags and values. For "scan", pars still holds
            // the ZENDENIX name.
            string[] args = pars == "" ? new string[0] : pars.Split(':');
            // Any exception inside the switch is caught and reported as false. Example:
            // "-lfsmooth:" gives empty args, args[0] throws, and the token goes to extra
            // unapplied.
            try
            {
                switch (cmd)
                {
                    // Example: "scan:C:\d\s.dat::Z1" gives ScanName "C:\d\s.dat" and ZENDENIXName
                    // "Z1"; without "::" the name is null.
                    case "scan": ScanName = fname; ZENDENIXName = pars == "" ? null : pars; break;
                    case "areas": Areas = ZPolygon.Parse(pars); break;
                    case "brightness": ExportBrightness = InvDouble.Parse(args[0]); AdjustBrightness = args.Length > 1 && HasLetter(args[1], 'A'); break;
                    case "lfsmooth": LFSmooth = int.Parse(args[0]); break;
                    case "altitude": Altitude = InvDouble.Parse(args[0]); break;
                    case "dcorr": DistCorr = InvDouble.Parse(args[0]); break;
                    case "cdist": CentralDistance = InvDouble.Parse(args[0]); break;
                    // Returns the fill method's own result, so a base file that does not exist
                    // sends the token to extra.
                    case "base": return BaseMrkData.FillFromStrings(fname, args);
                    case "baseex": return BaseMrkDataEx.FillFromStrings(fname, args);
                    case "unmatched": Unmatched = bool.Parse(args[0]); break;
                    case "camera": return CameraData.FillFromString(fname, fold, args);
                    case "filters": return Filters.FillFromString(args);
                    case "coords": CoordSystem = ExportCoords.FillFromString(args); return true;
                    // transform is not in CmdsWithFile, so the whole rest, including any "::",
                    // becomes the path.
                    case "transform": ExtraTransform = pars; break;
                    case "mrkmode":
                        SearchMarkers = true;
                        return MrkSearchParams.FillFromString(args);
                    case "srcmarkers":
                        // m_srcmarkers is static, so a value set here carries over to every later
                        // instance. Whichever of srcmarkers and markers comes second performs the
                        // copy, over a target left by an earlier run.
                        m_srcmarkers = pars;
                        if (!string.IsNullOrEmpty(MrkExportParams.FileName))
                            File.Copy(m_srcmarkers, MrkExportParams.FileName, true);
                        return true;
                    case "markers":
                        if (MrkExportParams.FillFromString(fname, args))
                        {
                            if (!string.IsNullOrEmpty(MrkExportParams.FileName) && !string.IsNullOrEmpty(m_srcmarkers))
                                File.Copy(m_srcmarkers, MrkExportParams.FileName, true);
                            return true;
                        }
                        return false;
                    case "image": return PicParams.FillFromString(fname, args);
                    case "cloud": return CloudParams.FillFromString(fname, args);
                    // Example: "trace:log.txt::full" sets TraceFilePath "log.txt" and TraceMode
                    // "full".
                    case "trace":
                        TraceFilePath = (fname == null) ? "" : fname;
                        if (args.Length > 0)
                            TraceMode = args[0];
                        break;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Splits on spaces and skips runs of them. A token that opens with '"' runs to the next
        /// '"' followed by a space or the end, and both quotes are dropped. Example: -a:1, then two
        /// spaces, then "-scan:C:\my d\s.dat" in quotes, then -wait, yields "-a:1", "-scan:C:\my
        /// d\s.dat" and "-wait". A quote inside an unquoted token stays a literal character.
        /// </summary>
        internal static List<string> SplitParamString(string str)
        {
            var res = new List<string>();
            var l = str.Length;
            bool quotes = false;
            int st = -1;
            for (int i = 0; i < l; i++)
            {
                if (st < 0)
                {
                    if (str[i] == ' ') continue;
                    if (str[i] == '"')
                    {
                        // Moves i past the opening quote, so the closing-quote test starts at the
                        // first content character.
                        st = i = i + 1;
                        quotes = true;
                    }
                    else
                    {
                        st = i;
                        quotes = false;
                    }
                }
                if (quotes)
                {
                    if (str[i] == '"' && (i == l - 1 || str[i + 1] == ' '))
                    {
                        res.Add(str.Substring(st, i - st));
                        st = -1;
                    }
                }
                else if (str[i] == ' ')
                {
                    res.Add(str.Substring(st, i - st));
                    st = -1;
                }
            }
            // Flushes a token that runs to the end of the string. An unclosed quoted token is kept
            // without its opening quote.
            if (st >= 0)
                res.Add(str.Substring(st));
            return res;
        }

        /// <summary>
        /// A missing base file is nulled, and toString then omits -base because it tests the name
        /// for null.
        /// </summary>
        public void CheckFiles()
        {
            Check(ref BaseMrkData.BaseMrkFile);
        }

        /// <summary>
        /// Nulling these names switches off the -markers, -cloud and -image outputs, which toString
        /// emits only for non-null names.
        /// </summary>
        public void ClearTasks()
        {
            MrkExportParams.FileName = null;
            CloudParams.FileName = null;
            PicParams.FileName = null;
        }

        /// <summary>
        /// Commands whose value starts with a file field ended by "::". Both ApplyString methods
        /// use this list; a command left out gets a null fname and has its whole value split on
        /// ':'.
        /// </summary>
        internal static string[] CmdsWithFile = new[] { "camera", "scan", "markers", "image", "cloud", "base", "scanname", "baseex", "trace" };
        private static string m_srcmarkers = null;
    }

    /// <summary>
    /// Second-stage job that reads the marker and cloud files of a first run, with its own command
    /// set for toString and ApplyString.
    /// </summary>
    public class ExportCloudAndMarkers : CommonExportParams
    {
        public string CloudName;
        public string MrkName;
        public string BaseName;
        public string ScanName;

        public ExportCloudAndMarkers Copy()
        {
            var res = new ExportCloudAndMarkers();
            StructTools.CopyAllFields(this, res);
            return res;
        }

        public string toString()
        {
            var list = new List<string>();
            if (CloudName != null)
                ProcessScanData.AddParam(list, "-srccloud:", Path.GetFullPath(CloudName));
            if (MrkName != null)
                ProcessScanData.AddParam(list, "-srcmarkers:", Path.GetFullPath(MrkName));
            // -base is written only together with -srcmarkers, and as a bare path without units.
            if (MrkName != null && BaseName !=null)
                ProcessScanData.AddParam(list, "-base:", Path.GetFullPath(BaseName));
            // -scanname sits inside this test, so it is emitted only when the camera file exists.
            if (CameraData.HasCamera())
            {
                ProcessScanData.AddParam(list, "-camera:", this.CameraData.GetString());
                if (ScanName!=null)
                    ProcessScanData.AddParam(list, "-scanname:", ScanName);
            }
            if (ExtraTransform != null)
                ProcessScanData.AddParam(list, "-transform:", Path.GetFullPath(ExtraTransform));
            if (MrkExportParams.FileName != null)
                 ProcessScanData.AddParam(list, "-markers:", MrkExportParams.GetString());
            if (CloudParams.FileName != null)
                ProcessScanData.AddParam(list, "-cloud:", CloudParams.GetString());
            if (WaitFlag) list.Add("-wait");
            if (DeleteTempFiles) list.Add("-deletetempfiles"); 
            return string.Join(" ", list);
        }
        public static ExportCloudAndMarkers fromString(string arg, out List<string> extra)
        {
            var args = ProcessScanData.SplitParamString(arg);
            return fromStrings(args, out extra);
        }
        public static ExportCloudAndMarkers fromStrings(List<string> args, out List<string> extra)
        {

            extra = new List<string>();
            var res = new ExportCloudAndMarkers();
            bool err;
            foreach (var a in args)
            {
                err = res.ApplyString(a);
                if (!err) extra.Add(a);
            }
            return res;
        }

        /// <summary>
        /// Unlike ProcessScanData.ApplyString, this one requires the leading '-' and has no bare
        /// "filters" form. srccloud and srcmarkers are not in CmdsWithFile, so their whole value
        /// becomes the path, while base and scanname take only the part before the first "::".
        /// </summary>
        public bool ApplyString(string arg)
        {
            if (string.IsNullOrEmpty(arg) || arg[0] != '-')
                return false;
            var k = arg.IndexOf(':');
            if (k < 0)
                return false;
            // Example: "-cloud:x" has k = 6, giving cmd "cloud".
            var cmd = arg.Substring(1, k - 1);
            string fname = null;
            string fold = null;
            var pars = arg.Substring(k + 1);
            if (Array.IndexOf(ProcessScanData.CmdsWithFile, cmd) >= 0)
            {
                fname = ProcessScanData.SSplit(ref pars);
                if (cmd == "camera")
                    fold = ProcessScanData.SSplit(ref pars);
            }
            string[] args = pars == "" ? new string[0] : pars.Split(':');
            try
            {
                switch (cmd)
                {
                    case "srccloud": CloudName = pars; break;
                    case "srcmarkers": MrkName = pars; break;
                    case "base": BaseName = fname; break;
                    case "camera": return this.CameraData.FillFromString(fname, fold, args);
                    case "scanname": ScanName = fname; break;
                    case "transform": ExtraTransform = pars; break;
                    case "markers": return MrkExportParams.FillFromString(fname, args);
                    case "cloud": return CloudParams.FillFromString(fname, args);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A missing source cloud or marker file also cancels the export built from it, so toString
        /// drops both the source and output tokens. A missing marker file drops -base as well. A
        /// missing transform or base file is only nulled.
        /// </summary>
        public void CheckFiles()
        {
            if (!Check(ref CloudName))
                CloudParams.FileName = null;
            if (!Check(ref MrkName))
                MrkExportParams.FileName = null;
            Check(ref ExtraTransform);
            Check(ref BaseName);
        }

        /// <summary>
        /// Nulls the output names, so toString emits neither -markers nor -cloud.
        /// </summary>
        public void ClearTask()
        {
            MrkExportParams.FileName = null;
            CloudParams.FileName = null;
        }
    }

    public struct BaseMarkersData
    {
        public string BaseMrkFile;
        public string BaseMrkUnits;
        public bool ExpandBase;
        public bool UseOnlySph;
        public bool FixedOrigin;
        /// <summary>
        /// Example: file "C:\b.mrk", units "mm", ExpandBase and FixedOrigin give
        /// "C:\b.mrk::mm:E:O".
        /// </summary>
        internal string GetString()
        {
            // Flags are appended as ":E", ":S" and ":O". FillFromStrings reads each flag from any
            // argument after the units.
            return Path.GetFullPath(BaseMrkFile) + "::" + BaseMrkUnits + (ExpandBase ? ":E" : "") + (UseOnlySph ? ":S" : "")
                 + (FixedOrigin ? ":O" : "");
        }
        /// <summary>
        /// Rejects a token that has no units or whose base file does not exist, leaving the struct
        /// unchanged. Otherwise it replaces every field, so a flag absent from the token is
        /// cleared. Flags may be joined or split and in either case: "E:S" and "es" both set
        /// ExpandBase and UseOnlySph.
        /// </summary>
        internal bool FillFromStrings(string fname, string[] args)
        {
            if (args.Length == 0 || !File.Exists(fname)) return false;
            BaseMrkFile = fname;
            BaseMrkUnits = args[0];
            var flags = string.Concat(args.Skip(1));
            ExpandBase = ProcessScanData.HasLetter(flags, 'E');
            UseOnlySph = ProcessScanData.HasLetter(flags, 'S');
            FixedOrigin = ProcessScanData.HasLetter(flags, 'O');
            return true;
        }
    }

    public class CameraData
    {

        public string Id;
        public double[] Parameters;
        public double[] Position;
        public double[] InvariantPosition;
    }

    public struct ProcessCameraInfo
    {
        public bool UseCamera;
        public string CameraParameters;
        public string PhotoFolder;
        public bool ImprovePosition;
        public bool SaveDiffPictures;
        public bool NeedMarkers;
        public double Contrast;
        public double Saturation;

        /// <summary>
        /// True only while the camera is enabled and the parameter file exists on disk, so the
        /// result can change between calls as files appear or vanish.
        /// </summary>
        public bool HasCamera()
        {
            return UseCamera && File.Exists(CameraParameters);
        }

        /// <summary>
        /// Writes params::folder::flags:contrast:saturation, with "." when there is no folder and
        /// flags from I, D and M. Example: ImprovePosition and NeedMarkers with contrast 1 and
        /// saturation 0.5 end in "::IM:1.00:0.50". ApplyString splits this back with two SSplit
        /// calls.
        /// </summary>
        internal string GetString()
        {
            string res = Path.GetFullPath(CameraParameters) + "::" + (PhotoFolder == null ? "." : Path.GetFullPath(PhotoFolder))
                + "::";
            if (ImprovePosition)
                res += 'I';
            if (SaveDiffPictures)
                res += 'D';
            if (NeedMarkers)
                res += 'M';
            res += ":" + InvDouble.toString(Contrast, "F2") + ":" + InvDouble.toString(Saturation, "F2");
            return res;
        }

        /// <summary>
        /// A parameter file with the .nctri extension, in any case, is accepted alone, with no
        /// folder or flag checks and with PhotoFolder and the flags left as they were. Any other
        /// file needs an existing file, an existing folder holding at least one .jpg or .tif* file,
        /// and at least one argument. Contrast and saturation are read only when present and
        /// otherwise keep their earlier values.
        /// </summary>
        internal bool FillFromString(string parfile, string folder, string[] args)
        {
            if (Path.GetExtension(parfile).ToLower() == ".nctri")
            {
                UseCamera = true;
                CameraParameters = parfile;
                return true;
            }
            // GetString always appends contrast and saturation, so even a camera with no flags
            // yields three arguments, the first one empty.
            if (args.Length == 0 || !File.Exists(parfile) || !Directory.Exists(folder))
                return false;
            if (Directory.GetFiles(folder, "*.jpg").Length == 0 && Directory.GetFiles(folder, "*.tif*").Length == 0)
                return false;
            UseCamera = true;
            CameraParameters = parfile;
            PhotoFolder = folder;
            if (args.Length > 0)
            {

                ImprovePosition = ProcessScanData.HasLetter(args[0], 'I');
                SaveDiffPictures = ProcessScanData.HasLetter(args[0], 'D');
                NeedMarkers = ProcessScanData.HasLetter(args[0], 'M');
                if (args.Length > 1)
                {
                    Contrast = InvDouble.Parse(args[1]);
                }
                if (args.Length > 2)
                {
                    Saturation = InvDouble.Parse(args[2]);
                }
            }
            else
            {
                ImprovePosition = SaveDiffPictures = NeedMarkers = false;
            }
            return true;
        }

    }
}
