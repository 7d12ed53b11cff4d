/*
 * Describes scan-processing jobs and converts them to and from command-line argument strings.
 * ProcessScanData holds a whole job. Its toString writes each setting as a -name:value token, and
 * ApplyString reads those tokens back, driven by fromStrings over the pieces SplitParamString cuts
 * out, so both sides must keep the same token layout. A job can be split into two stages:
 * GetPreAlign derives a first-stage job that writes intermediate _ex files, and GetPostAlign
 * derives an ExportCloudAndMarkers job that reads those same files and produces the final outputs.
 * The camera and base-marker structs carry their own GetString and FillFromString pairs for their
 * part of a token.
 */
using norlania.lib.math.io;

using System;

namespace norlania.lib.math.scan
{
    /// <summary>
    /// Settings shared by the first-stage and second-stage job types; both toString methods write
    /// the transform, camera, marker and cloud outputs and the wait and temp-file flags from these
    /// fields.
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
        /// Returns whether the named file exists and, when it does not, sets the caller's field to
        /// null, so later null checks drop that file from the job; a null name stays null because
        /// File.Exists gives false for it.
        /// </summary>
        internal static bool Check(ref string fn) { bool res = System.IO.File.Exists(fn); if (!res) fn = null; return res; }
    }

    /// <summary>
    /// Описание задачи processing'у
    /// </summary>
    public class ProcessScanData : CommonExportParams
    {
        /// <summary>
        /// Defaults for a new job; fromStrings starts from these and overrides only the settings
        /// present in the arguments.
        /// </summary>
        public ProcessScanData()
        {
            Areas = ZPolygon.Parse("-2520;2520;45;180;-2520;2520;-180;-45");
            ExportBrightness = -1.0;
            LFSmooth = 1;
            HFSmooth = 0;
            BaseMrkData.BaseMrkUnits = "auto";
            BaseMrkData.ExpandBase = true;
            CoordSystem = 0;
            Filters.UseMinAmp = Filters.UseMinAreaSize = Filters.UseIncAngle = true;
            Filters.MaxAmp = 100.0;
            Filters.MinAreaSize = 20.0;
            Filters.IncidenceAngle = 5.0;
            SearchMarkers = false;
            MrkSearchParams.RMin = 15.0;
            MrkSearchParams.RMax = 250.0;
            MrkSearchParams.RectangularQual = 0.66;
            MrkSearchParams.SphericalQual = 0.05;
        }

        public string ScanName; //Имя файла скана
        public string ZENDENIXName;  //Имя файла калибровки
        public bool ZENDENIXFromScan; //Взять калибровку из скана сканера
        public ZPolygon Areas; //Области сканирования

        public double ExportBrightness;
        public bool AdjustBrightness; //Регулировка яркости
        public int LFSmooth; //Низкочастотное сглаживание
        public int HFSmooth; //Высокочастотное сглаживание
        public double CentralDistance;
        public double Altitude; //Высота сканирования
        public double DistCorr;
        public int CoordSystem; //Система координат

        public BaseMarkersData BaseMrkData;
        public BaseMarkersData BaseMrkDataEx;

        //и фильтры
        public ProcessScanFilters Filters;

        //Поиск трекеров по амплитуде и размерам
        public bool SearchMarkers;
        public MarkerSearchParams MrkSearchParams;

        public PictureExportParams PicParams;
        public string ScannerID = ""; //Идентификатор сканера
        public bool Unmatched;
        public string TraceMode = "";

        //помогают при работе с параметрами командной строки
        internal static string[] CmdsWithFile = new string[] { "camera", "scan", "markers", "image", "cloud", "base", "scanname", "baseex" };
        /// <summary>
        /// Shared by every instance because it is static; fromStrings clears it before each parse,
        /// and the srcmarkers and markers cases use it so that whichever of the two tokens arrives
        /// second copies the source marker file onto the marker output name.
        /// </summary>
        static string m_srcmarkers = null;  //Временное хранилище для входных трекеров

        /// <summary>
        /// Builds a fresh default job and has StructTools.CopyAllFields fill it from this one;
        /// GetPreAlign edits the result of this call, not the current job.
        /// </summary>
        public ProcessScanData Copy()
        {
            ProcessScanData res = new ProcessScanData();
            norlania.lib.system.StructTools.CopyAllFields(this, res);
            return res;
        }

        /// <summary>
        /// Skips null or empty values, so unset optional settings vanish from the command line; a
        /// token containing a space is wrapped in double quotes, which SplitParamString strips
        /// again, e.g. -scan: with D:\my scans\a.scn becomes one quoted token.
        /// </summary>
        internal static void AddParam(System.Collections.Generic.List<string> list, string name, string x)
        {
            if (string.IsNullOrEmpty(x)) return;
            x = name + x;
            list.Add(x.IndexOf(' ') >= 0 ? '"' + x + '"' : x);
        }

        /// <summary>
        /// Serialises the job into one argument line for ApplyString to read back; file-bound
        /// settings write their full path first and further values after "::" or ":", and optional
        /// outputs appear only when their file name is set, which is how ClearTasks removes them.
        /// </summary>
        public string toString()
        {
            // With no calibration source this prints a notice and waits on Console.Read, then
            // still goes on to build the argument line.
            if (!ZENDENIXFromScan && string.IsNullOrEmpty(ZENDENIXName))
            {
                Console.WriteLine("*****ZENDENIXFromScan is not set and no ZENDENIX for scanner {0}, Scan {1} ", ScannerID, System.IO.Path.GetFileName(ScanName));
                Console.WriteLine("Cannot process {0} Press any key", System.IO.Path.GetFileName(ScanName));
                Console.Read();
            }
            var args = new System.Collections.Generic.List<string>();
            // The calibration name, when present, follows the scan path after "::"; the scan case
            // of ApplyString takes the part before it as ScanName and everything after as
            // ZENDENIXName.
            AddParam(args, "-scan:", System.IO.Path.GetFullPath(ScanName) + (ZENDENIXName != null ? "::" + ZENDENIXName : ""));
            // The areas case of ApplyString passes the whole remainder after the colon to
            // ZPolygon.Parse without splitting it.
            AddParam(args, "-areas:", Areas.ToString().Replace(';', ':'));
            // Brightness is written with two decimals, plus ":A" when AdjustBrightness is set; on
            // reading, a second part containing A in either case turns it back on.
            AddParam(args, "-brightness:", InvDouble.toString(ExportBrightness, "F2") + (AdjustBrightness ? ":A" : ""));
            AddParam(args, "-lfsmooth:", LFSmooth.ToString());
            AddParam(args, "-hfsmooth:", HFSmooth.ToString());
            AddParam(args, "-altitude:", InvDouble.toString(Altitude, "F2"));
            AddParam(args, "-dcorr:", InvDouble.toString(DistCorr, "F3"));
            AddParam(args, "-cdist:", InvDouble.toString(CentralDistance, "F3"));
            AddParam(args, "-unmatched:", Unmatched.ToString());
            // The base marker file is written when its name is non-null, the extra base only when
            // it is non-empty; both use BaseMarkersData.GetString, giving path::units with an
            // optional ":E".
            if (BaseMrkData.BaseMrkFile != null) AddParam(args, "-base:", BaseMrkData.GetString());
            if (!string.IsNullOrEmpty(BaseMrkDataEx.BaseMrkFile)) AddParam(args, "-baseex:", BaseMrkDataEx.GetString());
            if (CameraData.HasCamera()) AddParam(args, "-camera:", CameraData.GetString());
            // Filters are always written, with Filters.GetString glued straight onto -filters;
            // ApplyString accepts both the bare -filters form and a filters:... form.
            args.Add("-filters" + Filters.GetString());
            // The constructor default 0 is never written, so a parsed job keeps 0 unless a
            // -coords: token is given.
            if (CoordSystem != 0) AddParam(args, "-coords:", ExportCoords.GetString(CoordSystem));
            if (ExtraTransform != null) AddParam(args, "-transform:", System.IO.Path.GetFullPath(ExtraTransform));
            bool needrect;
            // -mrkmode: is written only when NeedMarkersSearch reports a search; reading it back
            // sets SearchMarkers to true.
            if (NeedMarkersSearch(out needrect)) AddParam(args, "-mrkmode:", MrkSearchParams.GetString(needrect));
            if (MrkExportParams.FileName != null) AddParam(args, "-markers:", MrkExportParams.GetString());
            if (CloudParams.FileName != null) AddParam(args, "-cloud:", CloudParams.GetString());
            if (PicParams.FileName != null) AddParam(args, "-image:", PicParams.GetString());
            if (WaitFlag) args.Add("-wait");
            if (DeleteTempFiles) args.Add("-deletetempfiles");
            return string.Join(" ", args);
        }

        /// <summary>
        /// Проверка на то, что задача включает поиск трекеров
        /// </summary>
        /// <param name="needrect"></param>
        /// <returns></returns>
        public bool NeedMarkersSearch(out bool needrect)
        {
            // A camera that needs markers forces the search with rectangular markers whatever
            // SearchMarkers says; otherwise SearchMarkers decides and MrkSearchParams.FindRect
            // says whether rectangles are wanted.
            needrect = true;
            if (CameraData.UseCamera && CameraData.NeedMarkers) return true;
            needrect = MrkSearchParams.FindRect;
            return SearchMarkers;
        }

        public static ProcessScanData fromString(string arg, out System.Collections.Generic.List<string> extra) { return fromStrings(SplitParamString(arg), out extra); }

        /// <summary>
        /// Tokens are applied in order to a default job, so a later token for the same setting
        /// overwrites an earlier one; tokens ApplyString refuses go to extra in their original
        /// order, and the shared source-marker name is cleared first.
        /// </summary>
        public static ProcessScanData fromStrings(System.Collections.Generic.List<string> args, out System.Collections.Generic.List<string> extra)
        {
            extra = new System.Collections.Generic.List<string>();
            m_srcmarkers = null;
            var res = new ProcessScanData();
            foreach (var arg in args)
                if (!res.ApplyString(arg)) extra.Add(arg);
            return res;
        }

        /// <summary>
        /// GetPreAlign and GetPostAlign both derive their intermediate _ex names through this, so
        /// the two stages agree on which files one writes and the other reads.
        /// </summary>
        public string MakeExportName(string ext) { return IO.GetFullNameWithoutExtension(ScanName) + ext; }

        /// <summary>
        /// Создание задачи на определение трекеров (начальное разрешение) - без калибровки
        /// </summary>
        /// <returns></returns>
        public ProcessScanData GetPreAlign()
        {
            // The first stage drops base markers, camera, extra transform and temp-file deletion,
            // and always exports markers to the intermediate mrk file in um, whatever marker
            // output the job asked for.
            var res = Copy();
            res.DeleteTempFiles = false;
            res.BaseMrkData.BaseMrkFile = null;
            res.CameraData.UseCamera = false;
            res.ExtraTransform = null;
            res.MrkExportParams.FileName = GetMrkName();
            res.MrkExportParams.Format = "mrk";
            res.MrkExportParams.Units = "um";
            // The intermediate cloud is produced only when the job asked for a cloud; GetPostAlign
            // makes the same test before reading it.
            if (CloudParams.FileName != null)
            {
                res.CloudParams.FileName = MakeExportName("_ex.btx");
                res.CloudParams.Format = "btx";
                res.CloudParams.Units = "um";
            }

            return res;
        }

        /// <summary>
        /// Вспомогательное имя для МРК
        /// </summary>
        /// <returns></returns>
        public string GetMrkName() { return MakeExportName("_ex.mrk"); }

        /// <summary>
        /// Вторая ступень - калибровка - над облаком и трекерами
        /// </summary>
        /// <returns></returns>
        public ExportCloudAndMarkers GetPostAlign()
        {
            // The second-stage job reads the intermediate files and keeps the job's own final
            // marker and cloud settings; MrkName, BaseName and ExtraTransform are always set here,
            // and ExportCloudAndMarkers.CheckFiles later nulls any of them whose file is missing.
            var res = new ExportCloudAndMarkers();
            if (CloudParams.FileName != null)
            {
                res.CloudName = MakeExportName("_ex.btx");
                res.CloudParams = CloudParams;
            }
            if (MrkExportParams.FileName != null)
                res.MrkExportParams = MrkExportParams;
            res.MrkName = MakeExportName("_ex.mrk");
            // The new base file sits in the same directory as the intermediate marker file, under
            // the fixed name $$newbase.mrk.
            res.BaseName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(res.MrkName), "$$newbase.mrk");
            res.ExtraTransform = MakeExportName("_ex.tra");
            res.CameraData = CameraData;
            res.ScanName = ScanName;
            res.WaitFlag = WaitFlag;
            res.DeleteTempFiles = DeleteTempFiles;
            return res;
        }

        /// <summary>
        /// Case-insensitive: the string is upper-cased before the search, so chr must be passed
        /// upper-case; "ie" matches 'I'.
        /// </summary>
        internal static bool HasLetter(string str, char chr) { return str.ToUpper().IndexOf(chr) >= 0; }

        /// <summary>
        /// Cuts off the part before "::" and leaves the remainder in srest; returns null when
        /// nothing is left. For example, "a.scn::b.zendenix" returns "a.scn" and leaves "b.zendenix".
        /// </summary>
        internal static string SSplit(ref string srest)
        {
            // An empty remainder yields null, so a file-bound command with nothing after its colon
            // gets a null file.
            if (srest == "") return null;
            int k = srest.IndexOf("::");
            string res;
            if (k >= 0)
            {
                res = srest.Substring(0, k);
                srest = srest.Substring(k + 2);
            }
            else
            {
                res = srest;
                srest = "";
            }
            return res;
        }

        #region Командная строка: обратные преобразования
        /// <summary>
        /// Applies one token to this job and returns false for tokens it cannot use, which
        /// fromStrings collects as extra. A token with a colon but an unknown name still returns
        /// true and changes nothing. Any exception, such as reses[0] on an empty value or an
        /// unparsable number, is caught and gives false.
        /// </summary>
        public bool ApplyString(string arg)
        {
            try
            {
                if (string.IsNullOrEmpty(arg) || arg == "-") return false;
                // The leading dash is optional here, while ExportCloudAndMarkers.ApplyString
                // requires it.
                if (arg[0] == '-') arg = arg.Substring(1);
                if (arg == "filters") return Filters.FillFromString(new string[0]);
                int jj = arg.IndexOf(':');
                if (jj < 0) return false;
                string cmd = arg.Substring(0, jj);
                string file = null;
                string file2 = null;
                string rest = arg.Substring(jj + 1);
                // For commands listed in CmdsWithFile the value begins with a file path, split off
                // at the first "::" before the rest is split at single colons, so a drive-letter
                // colon stays inside the path; "-base:D:\b.mrk::mm:E" gives file D:\b.mrk and
                // reses {"mm","E"}. For camera a second path, the photo folder, is split off the
                // same way.
                if (Array.IndexOf(CmdsWithFile, cmd) >= 0)
                {
                    file = SSplit(ref rest);
                    if (cmd == "camera") file2 = SSplit(ref rest);
                }
                string[] reses = rest == "" ? new string[0] : rest.Split(':');
                switch (cmd)
                {
                    case "scan":
                        ScanName = file;
                        // Without "::" the whole value is the scan path and ZENDENIXName becomes
                        // null.
                        ZENDENIXName = rest == "" ? null : rest;
                        break;

                    case "areas": Areas = ZPolygon.Parse(rest); break;
                    case "brightness": ExportBrightness = InvDouble.Parse(reses[0]); AdjustBrightness = (reses.Length > 1) && HasLetter(reses[1], 'A'); break;
                    case "lfsmooth": LFSmooth = Int32.Parse(reses[0]); break;
                    case "hfsmooth": HFSmooth = Int32.Parse(reses[0]); break;
                    case "altitude": Altitude = InvDouble.Parse(reses[0]); break;
                    case "dcorr": DistCorr = InvDouble.Parse(reses[0]); break;
                    case "cdist": CentralDistance = InvDouble.Parse(reses[0]); break;
                    // Refused unless a units value is present and the file exists; the current
                    // base settings then stay as they were.
                    case "base": return BaseMrkData.FillFromStrings(file, reses);
                    case "baseex": return BaseMrkDataEx.FillFromStrings(file, reses);
                    case "unmatched": Unmatched = Boolean.Parse(reses[0]); break;
                    case "camera": return CameraData.FillFromString(file, file2, reses);
                    case "filters": return Filters.FillFromString(reses);
                    case "coords": CoordSystem = ExportCoords.FillFromString(reses); return true;
                    case "transform": ExtraTransform = rest; break;
                    case "mrkmode":
                        // Any -mrkmode: token switches the search on, even when the parameters
                        // after it fail to parse.
                        SearchMarkers = true;
                        return MrkSearchParams.FillFromString(reses);
                    case "srcmarkers": // запомнить файл
                        m_srcmarkers = rest;
                        // Copies only when a marker output name is already known, otherwise the
                        // markers case copies later; File.Copy with two arguments does not
                        // overwrite, so an existing target throws and the token is refused.
                        if (!string.IsNullOrEmpty(MrkExportParams.FileName)) System.IO.File.Copy(m_srcmarkers, MrkExportParams.FileName);
                        return true;

                    case "markers":
                        if (!MrkExportParams.FillFromString(file, reses)) return false;
                        if (!string.IsNullOrEmpty(MrkExportParams.FileName) && !string.IsNullOrEmpty(m_srcmarkers)) System.IO.File.Copy(m_srcmarkers, MrkExportParams.FileName);
                        return true;

                    case "image":
                        return PicParams.FillFromString(file, reses);

                    case "cloud": return CloudParams.FillFromString(file, reses);
                    default:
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
        /// Splits a command line at spaces, keeping a token that starts with a double quote whole
        /// until a closing quote followed by a space or the end, and dropping both quotes; -wait
        /// "-scan:a b.scn" -x gives -wait, -scan:a b.scn and -x. Runs of spaces make no empty
        /// tokens, and a quote inside an unquoted token is an ordinary character.
        /// </summary>
        internal static System.Collections.Generic.List<string> SplitParamString(string str)
        {
            var splitted = new System.Collections.Generic.List<string>();
            var l = str.Length;
            bool isque = false;
            int start = -1;
            for (int i = 0; i < l; i++)
            {
                if (start < 0)
                {
                    if (str[i] == ' ')
                        continue;
                    if (str[i] == '"')
                    {
                        // start and i both move past the opening quote, so the quote test below
                        // starts at the first character inside the quotes.
                        start = i = i + 1; isque = true;
                    }
                    else
                    {
                        start = i;
                        isque = false;
                    }
                }
                if (isque)
                {
                    // A quote closes the token only when a space or the end of the string follows
                    // it, so quotes inside a quoted token are kept.
                    if (str[i] == '"' && (i == l - 1 || str[i + 1] == ' '))
                    {
                        splitted.Add(str.Substring(start, i - start));
                        start = -1;
                    }
                }
                else if (str[i] == ' ')
                {
                    splitted.Add(str.Substring(start, i - start));
                    start = -1;
                }
            }
            // A token still open at the end, quoted or not, runs to the end of the string.
            if (start >= 0) splitted.Add(str.Substring(start)); //to the end!
            return splitted;
        }

        /// <summary>
        /// Чистка файлов сразу после получения задачи
        /// </summary>
        public void CheckFiles()
        {
            // Only the base marker file is checked; a missing file is set to null, so toString no
            // longer writes -base:.
            Check(ref BaseMrkData.BaseMrkFile);
        }

        /// <summary>
        /// Обрезание всех задач, которые требуют двухступенчатого сведения
        /// </summary>
        public void ClearTasks()
        {
            // toString writes markers, cloud and image only for non-null file names, so nulling
            // them removes these outputs from the job.
            MrkExportParams.FileName = null;
            CloudParams.FileName = null;
            PicParams.FileName = null;
        }
        #endregion
    }

    /// <summary>
    /// Second-stage job: takes a cloud file and a marker file produced earlier, plus base and
    /// transform files, and writes the final marker and cloud outputs.
    /// </summary>
    public class ExportCloudAndMarkers : CommonExportParams
    {
        public string CloudName;
        public string MrkName;                          //требуется во всех случаях: имя файла выходных трекеров от первой ступени

        public string BaseName;

        public string ScanName;

        public ExportCloudAndMarkers Copy()
        {
            var res = new ExportCloudAndMarkers();
            norlania.lib.system.StructTools.CopyAllFields(this, res);
            return res;
        }

        /// <summary>
        /// Результирующий текст команды
        /// </summary>
        public string toString()
        {
            // Source files are written as full paths; -base: appears only together with a marker
            // source, and -scanname: only when a usable camera is set.
            var args = new System.Collections.Generic.List<string>();
            if (ScanName != null) ProcessScanData.AddParam(args, "-scan:", ScanName);
            if (CloudName != null) ProcessScanData.AddParam(args, "-srccloud:", System.IO.Path.GetFullPath(CloudName));
            if (MrkName != null)
            {
                ProcessScanData.AddParam(args, "-srcmarkers:", System.IO.Path.GetFullPath(MrkName));
                if (BaseName != null) ProcessScanData.AddParam(args, "-base:", System.IO.Path.GetFullPath(BaseName));
            }
            if (CameraData.HasCamera())
            {
                ProcessScanData.AddParam(args, "-camera:", CameraData.GetString());
                if (ScanName != null) ProcessScanData.AddParam(args, "-scanname:", ScanName);
            }
            if (ExtraTransform != null) ProcessScanData.AddParam(args, "-transform:", System.IO.Path.GetFullPath(ExtraTransform));
            if (MrkExportParams.FileName != null) ProcessScanData.AddParam(args, "-markers:", MrkExportParams.GetString());
            if (CloudParams.FileName != null) ProcessScanData.AddParam(args, "-cloud:", CloudParams.GetString());
            if (WaitFlag) args.Add("-wait");
            if (DeleteTempFiles) args.Add("-deletetempfiles");
            return string.Join(" ", args);
        }

        public static ExportCloudAndMarkers fromString(string arg, out System.Collections.Generic.List<string> extra) { return fromStrings(ProcessScanData.SplitParamString(arg), out extra); }

        public static ExportCloudAndMarkers fromStrings(System.Collections.Generic.List<string> args, out System.Collections.Generic.List<string> extra)
        {
            extra = new System.Collections.Generic.List<string>();
            var res = new ExportCloudAndMarkers();
            foreach (var arg in args)
                if (!res.ApplyString(arg)) extra.Add(arg);
            return res;
        }

        /// <summary>
        /// Requires the leading dash. srccloud and srcmarkers take their whole value as the file
        /// name, and base keeps only the path, with no units. Any other command with a colon,
        /// -scan: among them, returns true without effect, so ScanName is set only from -scanname:.
        /// </summary>
        public bool ApplyString(string arg)
        {
            try
            {
                if (string.IsNullOrEmpty(arg) || arg[0] != '-') return false;
                int jj = arg.IndexOf(':');
                if (jj < 0) return false;
                // Skips the dash: for -srccloud:x, jj is 9 and cmd is the eight characters
                // srccloud.
                string cmd = arg.Substring(1, jj - 1);
                string file = null;
                string file2 = null;
                string rest = arg.Substring(jj + 1);
                if (Array.IndexOf(ProcessScanData.CmdsWithFile, cmd) >= 0)
                {
                    file = ProcessScanData.SSplit(ref rest);
                    if (cmd == "camera") file2 = ProcessScanData.SSplit(ref rest);
                }
                string[] rests = rest == "" ? new string[0] : rest.Split(':');
                switch (cmd)
                {
                    case "srccloud": CloudName = rest; break;
                    case "srcmarkers": MrkName = rest; break;
                    case "base": BaseName = file; break;
                    case "camera": return CameraData.FillFromString(file, file2, rests);
                    case "scanname": ScanName = file; break;
                    case "transform": ExtraTransform = rest; break;
                    case "markers": return MrkExportParams.FillFromString(file, rests);
                    case "cloud": return CloudParams.FillFromString(file, rests);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Сброс несуществующих файлов при получении задачи
        /// </summary>
        public void CheckFiles()
        {
            // A missing source cloud or marker file also drops the matching output; a missing
            // transform or base file only clears its name.
            if (!Check(ref CloudName)) CloudParams.FileName = null;
            if (!Check(ref MrkName)) MrkExportParams.FileName = null;
            Check(ref ExtraTransform);
            Check(ref BaseName);
        }

        /// <summary>
        /// Очистка обрабатывамых задач
        /// </summary>
        public void ClearTask()
        {
            // Nulls the marker and cloud outputs so toString no longer writes -markers: or
            // -cloud:.
            MrkExportParams.FileName = null;
            CloudParams.FileName = null;
        }
    }

    /// <summary>
    /// Base marker file, its units and the expand flag; GetString writes them as full-path::units
    /// with ":E" when expanding, and FillFromStrings reads that layout from the file and value
    /// parts ApplyString splits out.
    /// </summary>
    public struct BaseMarkersData
    {
        public string BaseMrkFile;
        public string BaseMrkUnits;
        public bool ExpandBase;

        internal string GetString() { return System.IO.Path.GetFullPath(BaseMrkFile) + "::" + BaseMrkUnits + (ExpandBase ? ":E" : ""); }

        internal bool FillFromStrings(string fname, string[] args)
        {
            // Refuses a missing units value or a file that does not exist and leaves the settings
            // unchanged; file D:\b.mrk with {"mm","e"} sets units mm and ExpandBase true, since
            // HasLetter ignores case.
            if (args.Length == 0 || !System.IO.File.Exists(fname)) return false;
            BaseMrkFile = fname;
            BaseMrkUnits = args[0];
            ExpandBase = args.Length > 1 && ProcessScanData.HasLetter(args[1], 'E');
            return true;
        }
    }

    public class CameraData
    {
        /// <summary>
        /// ID сканера
        /// </summary>
        public string Id;
        /// <summary>
        /// Вектор параметров камеры
        /// </summary>
        public double[] Parameters;

        /// <summary>
        /// Видимая позиция камеры
        /// </summary>
        public double[] Position;

        /// <summary>
        /// Инвариантная позиция камеры
        /// </summary>
        public double[] InvariantPosition;
    }

    /// <summary>
    /// Camera settings carried in one -camera: token: whether a camera is used, its parameter file,
    /// the photo folder, single-letter option flags, and the panorama radius, contrast and
    /// saturation numbers.
    /// </summary>
    public struct ProcessCameraInfo
    {
        public bool UseCamera;
        public string CameraParameters;
        public string PhotoFolder;
        public bool ImprovePosition;        //Improve camera position by markers
        public bool SaveDiffPictures;       //Create difference pictures
        public bool CreatePanoramImgInCamRes;    //Create panorama image with camera resolution
        public bool CreatePanoramImgInScanRes;   //Create panorama image with scan resolution
        public bool NeedMarkers;
        public double Contrast;
        public double Saturation;
        public bool ApplyInpainting;
        public int InterpolateRadius;

        /// <summary>
        /// A camera counts only when it is switched on and its parameter file exists; File.Exists
        /// gives false for a null name.
        /// </summary>
        public bool HasCamera() { return UseCamera && System.IO.File.Exists(CameraParameters); }

        internal string GetString()
        {
            // Layout is params::folder::flags[:radius]:contrast:saturation, with "." when no photo
            // folder is set. The flags are I, D and M, then C for a camera-resolution panorama or
            // S for scan resolution; C wins when both are set, and the radius is written only with
            // a panorama.
            string res = System.IO.Path.GetFullPath(CameraParameters) + "::" + (PhotoFolder == null ? "." : System.IO.Path.GetFullPath(PhotoFolder)) + "::";
            if (ImprovePosition) res += 'I';
            if (SaveDiffPictures) res += 'D';
            if (NeedMarkers) res += 'M';
            if (CreatePanoramImgInCamRes || CreatePanoramImgInScanRes)
            {
                res += CreatePanoramImgInCamRes ? 'C' : 'S';
                res += ":" + InvDouble.toString(InterpolateRadius, "F2");
            }
            res += ":" + InvDouble.toString(Contrast, "F2") + ":" + InvDouble.toString(Saturation, "F2");

            return res;
        }

        /// <summary>
        /// Reads a -camera: token after ApplyString has split off both paths; flags "IMC" followed
        /// by 3.00, 1.20 and 0.80 set ImprovePosition, NeedMarkers and a camera-resolution panorama
        /// with radius 3, contrast 1.2 and saturation 0.8. Without C or S, the first number after
        /// the flags is the contrast.
        /// </summary>
        internal bool FillFromString(string parfile, string folder, string[] args)
        {
            // A .nctri parameter file, in any case, switches the camera on with no folder or flag
            // checks and leaves PhotoFolder and the flags as they were; GetString then writes "."
            // for a null folder.
            if (System.IO.Path.GetExtension(parfile).ToLower() == ".nctri")
            {
                UseCamera = true;
                CameraParameters = parfile;
                return true;
            }
            if (args.Length == 0 || !System.IO.File.Exists(parfile) || !System.IO.Directory.Exists(folder)) return false;
            // The folder must exist and hold at least one jpg or tif-like file directly inside it;
            // otherwise the token is refused and nothing changes.
            if (System.IO.Directory.GetFiles(folder, "*.jpg").Length == 0 && System.IO.Directory.GetFiles(folder, "*.tif*").Length == 0) return false;
            UseCamera = true;
            CameraParameters = parfile;
            PhotoFolder = folder;
            if (args.Length > 0)
            {
                ImprovePosition = ProcessScanData.HasLetter(args[0], 'I');
                SaveDiffPictures = ProcessScanData.HasLetter(args[0], 'D');
                CreatePanoramImgInCamRes = ProcessScanData.HasLetter(args[0], 'C');
                CreatePanoramImgInScanRes = ProcessScanData.HasLetter(args[0], 'S');
                NeedMarkers = ProcessScanData.HasLetter(args[0], 'M');
                if (CreatePanoramImgInCamRes || CreatePanoramImgInScanRes)
                {
                    // The radius is parsed as a number and truncated to int, so 3.70 gives 3.
                    if (args.Length > 1) InterpolateRadius = (int)InvDouble.Parse(args[1]);
                    if (args.Length > 2) Contrast = InvDouble.Parse(args[2]);
                    if (args.Length > 3) Saturation = InvDouble.Parse(args[3]);
                }
                else
                {
                    if (args.Length > 1) Contrast = InvDouble.Parse(args[1]);
                    if (args.Length > 2) Saturation = InvDouble.Parse(args[2]);
                }
            }
            else
                CreatePanoramImgInCamRes = ImprovePosition = SaveDiffPictures = NeedMarkers = false;
            return true;
        }
    }
}
