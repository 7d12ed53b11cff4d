/*
 * Builds and parses the option strings passed to the scan-processing programs. ProcessScanData
 * holds the settings: toString writes them as "-name:value" tokens joined by spaces, and
 * fromString splits such a string with SplitParamString and hands each token to ApplyString,
 * collecting rejected tokens in extra. Options listed in CmdsWithFile carry a file path, separated
 * from their colon-separated arguments by "::", which SSplit removes first. GetPreAlign and
 * GetPostAlign split one job into two runs: a copy that exports markers, and optionally a cloud,
 * to "_ex" files, then an ExportCloudAndMarkers whose toString points the second run at those same
 * files. The static m_srcmarkers links a "srcmarkers" token to a "markers" token across all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;

using norlania.lib.system;
using norlania.lib.math.io;

namespace norlania.lib.math.scan
{
    /// <summary>
    /// Export settings shared by ProcessScanData and ExportCloudAndMarkers; each class's toString
    /// writes -camera, -transform, -markers, -cloud, -wait and -deletetempfiles from these fields.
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
        /// Returns true when the named file exists; otherwise sets the caller's variable to null,
        /// so the null tests in toString drop the matching option, and returns false.
        /// </summary>
        internal static bool Check(ref string fn)
        {
            if (File.Exists(fn))
                return true;
            fn = null;
            return false;
        }
    }

    /// <summary>
    /// Структура, описывающая параметры запуска программ обработки многоканального сканирования
    /// </summary>
    public class ProcessScanData:CommonExportParams
    {
        /// <summary>
        /// Обрабатываемый файл
        /// </summary>
        public string ScanName;
        
        /// <summary>
        /// Имя области в обрабатываемом файле
        /// </summary>
        public string ZENDENIXName;

        /// <summary>
        /// Брать ли ZENDENIX области из сканера
        /// </summary>
        public bool ZENDENIXFromScan;
        
        /// <summary>
        /// Области, которые нам интересны, при экспорт
        /// </summary>
        public ZPolygon Areas;
        
        /// <summary>
        /// Яркость при экспорте (-1 - автомат)
        /// </summary>
        public double ExportBrightness;
        
        /// <summary>
        /// When true, toString appends ":A" to the brightness value; ApplyString sets it when the
        /// second brightness field contains an A in either case.
        /// </summary>
        public bool AdjustBrightness;

        /// <summary>
        /// Параметры сглаживания
        /// </summary>
        public int LFSmooth;
        
        /// <summary>
        /// Межцентровое расстояние
        /// </summary>
        public double CentralDistance;
        
        /// <summary>
        /// Высота над объектом
        /// </summary>
        public double Altitude;

        /// <summary>
        /// Поправка на путь
        /// </summary>
        public double DistCorr;
        
        /// <summary>
        /// Привязка к базовому протоколу 
        /// </summary>
        public BaseMarkersData BaseMrkData;
        
        /// <summary>
        /// Привязка к базовому протоколу расширенная
        /// </summary>
        public BaseMarkersData BaseMrkDataEx;

        /// <summary>
        /// Идентификатор сканера
        /// </summary>
        public string ScannerID = "";

        /// <summary>
        /// Mode of tracing for scaneco. 
        /// </summary>
        public string TraceMode = "";

        public bool HideWindow = true;
        
        /// <summary>
        /// 0 means no -coords option is written; any other value is turned into text by
        /// ExportCoords.GetString.
        /// </summary>
        public int CoordSystem;
        
        public ProcessScanFilters Filters;
        
        public MarkerSearchParams MrkSearchParams;
        
        public PictureExportParams PicParams;
		
        /// <summary>
        /// toString always writes this as "True" or "False", and ApplyString reads it back with
        /// bool.Parse.
        /// </summary>
        public bool Unmatched;
		
        /// <summary>
        /// Set to true by every "mrkmode" token; NeedMarkersSearch returns it unless the camera
        /// settings already require markers.
        /// </summary>
        public bool SearchMarkers;

        /// <summary>
        /// Trace file path
        /// </summary>
        public string TraceFilePath;

        public ProcessScanData()
        {
            // The default area has two regions spanning -2520 to 2520, one from 45 to 180 and one
            // from -180 to -45, the mirrored front and rear layout that ZPolygon.From2DSector
            // builds for bottom 45 and top 180.
            Areas = ZPolygon.Parse("-2520;2520;45;180;-2520;2520;-180;-45");
            ExportBrightness = -1;
            LFSmooth = 1;

            // BaseMrkData is a struct, so its fields are set in place here; BaseMrkFile stays
            // null, so toString writes no -base option until a file is assigned.
            BaseMrkData.BaseMrkUnits = "auto";
            BaseMrkData.ExpandBase = true;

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
        /// Starts from an instance with constructor defaults and then lets
        /// StructTools.CopyAllFields overwrite its fields from this one.
        /// </summary>
        public ProcessScanData Copy()
        {
            ProcessScanData data = new ProcessScanData();
            StructTools.CopyAllFields(this, data);
            return data;
        }

        /// <summary>
        /// Options whose value begins with a file path. ApplyString splits that path off at the
        /// first "::" (for camera a second path as well); for other names the whole value is split
        /// at ':' only.
        /// </summary>
        internal static string[] CmdsWithFile = new string[]
        {
            "camera","scan","markers","image","cloud","base","scanname","baseex","trace"
        };

        /// <summary>
        /// Skips null or empty values; otherwise prefixes the option name and wraps the token in
        /// double quotes when it contains a space, e.g. "-scan:" with "C:\My scans\a.scn" becomes
        /// one quoted token, which SplitParamString later reads back as a single item with the
        /// quotes removed.
        /// </summary>
        internal static void AddParam(List<string> list, string name, string x)
        {
            if (string.IsNullOrEmpty(x))
                return;
            x = name + x;

            list.Add(x.IndexOf(' ') < 0 ? x : '"' + x + '"');
        }
        /// <summary>
        /// Writes the options in a fixed order. When neither ZENDENIXFromScan nor ZENDENIXName is
        /// set, it prints a message and waits for a key on the console, then builds the string
        /// anyway.
        /// </summary>
        public string toString()
        {
            if (!ZENDENIXFromScan && string.IsNullOrEmpty(ZENDENIXName))
            {
                Console.WriteLine("*****ZENDENIXFromScan is not set and no ZENDENIX for scanner {0}, Scan {1} ", ScannerID, Path.GetFileName(ScanName));
                Console.WriteLine("Cannot process {0} Press any key", Path.GetFileName(ScanName));
                Console.Read();
            }
            var list = new List<string>();

            // The ZENDENIX name follows the path after "::", the same separator SSplit uses when
            // parsing.
            AddParam(list, "-scan:", Path.GetFullPath(ScanName) + (ZENDENIXName == null ? "" : ("::" + ZENDENIXName)));
            // The polygon text from ZPolygon.ToString has its ';' separators changed to ':';
            // ApplyString passes the whole value after "areas:" to ZPolygon.Parse.
            AddParam(list, "-areas:", Areas.ToString().Replace(';', ':'));
            // Two decimals in invariant format, e.g. -1 with AdjustBrightness gives
            // "-brightness:-1.00:A".
            AddParam(list, "-brightness:", InvDouble.toString(ExportBrightness, "F2") + (AdjustBrightness ? ":A" : ""));
            AddParam(list, "-lfsmooth:", LFSmooth.ToString());
            AddParam(list, "-altitude:", InvDouble.toString(Altitude, "F2"));
            AddParam(list, "-dcorr:", InvDouble.toString(DistCorr, "F3"));
            AddParam(list, "-cdist:", InvDouble.toString(CentralDistance, "F3"));
            AddParam(list, "-unmatched:", Unmatched.ToString());

            if (BaseMrkData.BaseMrkFile != null)
                AddParam(list, "-base:", BaseMrkData.GetString());

            if (!string.IsNullOrEmpty(BaseMrkDataEx.BaseMrkFile))
                AddParam(list, "-baseex:", BaseMrkDataEx.GetString());

            // With an existing camera parameter file the settings are written as they are. If the
            // camera is enabled but the file is missing, CameraParameters on this instance is
            // overwritten with ZENDENIXName, or the full scan path when no name is set, before it
            // is written.
            if (CameraData.HasCamera())
            {
                AddParam(list, "-camera:", CameraData.GetString());
            }
            else if (CameraData.UseCamera)
            {
                if (!string.IsNullOrEmpty(ZENDENIXName))
                    CameraData.CameraParameters = ZENDENIXName;
                else
                    CameraData.CameraParameters = Path.GetFullPath(ScanName);

                AddParam(list, "-camera:", CameraData.GetString());
            }

            // Always added, and added directly rather than through AddParam, so it is never
            // skipped or quoted; Filters.GetString supplies everything after "-filters".
            list.Add("-filters" + Filters.GetString());
            

            if (CoordSystem != 0)
                AddParam(list, "-coords:", ExportCoords.GetString(CoordSystem));

            if (ExtraTransform != null)
                AddParam(list, "-transform:", Path.GetFullPath(ExtraTransform));
            
            
            bool needrect;
            // NeedMarkersSearch decides both whether -mrkmode is written and whether
            // MrkSearchParams includes rectangular marker search.
            if (NeedMarkersSearch(out needrect))
                AddParam(list, "-mrkmode:", MrkSearchParams.GetString(needrect));

            if (MrkExportParams.FileName != null)
                AddParam(list, "-markers:", MrkExportParams.GetString());

            if (CloudParams.FileName != null)
                AddParam(list, "-cloud:", CloudParams.GetString());

            if (PicParams.FileName != null)
                AddParam(list, "-image:", PicParams.GetString());

            if (WaitFlag)
                list.Add("-wait");

            if (DeleteTempFiles)
                list.Add("-deletetempfiles");

            return string.Join(" ", list);
        }
        /// <summary>
        /// A camera that uses markers forces a search with needrect true, whatever SearchMarkers
        /// holds; otherwise needrect comes from MrkSearchParams.FindRect and the result is
        /// SearchMarkers.
        /// </summary>
        public bool NeedMarkersSearch(out bool needrect)
        {
            needrect = true;
            if (CameraData.UseCamera && CameraData.NeedMarkers)
                return true;

            needrect = MrkSearchParams.FindRect;

            return SearchMarkers;
        }

        public static ProcessScanData fromString(string arg, out List<string> extra)
        {
            return fromStrings(SplitParamString(arg), out extra);
        }
        /// <summary>
        /// Starts from constructor defaults and applies the tokens in order, so a later token
        /// overrides an earlier one; rejected tokens keep their order in extra, so the caller can
        /// pass them on.
        /// </summary>
        public static ProcessScanData fromStrings(List<string> args, out List<string> extra)
        {
            extra = new List<string>();

            ProcessScanData data = new ProcessScanData();

            foreach (var a in args)
            {
                bool done = data.ApplyString(a);
                if (!done)
                    extra.Add(a);
            }

            return data;
        }

        public string MakeExportName(string ext)
        {
            // The export name is the value IO.GetFullNameWithoutExtension returns for ScanName
            // with ext appended, so each scan gets its own "_ex" files next to it.
            return IO.GetFullNameWithoutExtension(ScanName) + ext;
        }

        /// <summary>
        /// Settings for the first run. Base markers, camera and extra transform are cleared, and
        /// temp files are kept because the second run reads them. Markers are always exported in
        /// mrk format in um to GetMrkName, and a cloud is exported to "_ex.btx" only if the user
        /// asked for one.
        /// </summary>
        public ProcessScanData GetPreAlign()
        {
            ProcessScanData data = Copy();

            data.DeleteTempFiles = false;
            
            // attributes that cannot be used on pre-align stage
            data.BaseMrkData.BaseMrkFile = null;
            data.CameraData.UseCamera = false;
            data.ExtraTransform = null;

            // export markers 

            data.MrkExportParams.FileName = GetMrkName();
            data.MrkExportParams.Format = "mrk";
            data.MrkExportParams.Units = "um";
            
            if (CloudParams.FileName != null)
            {
                data.CloudParams.FileName = MakeExportName("_ex.btx");
                data.CloudParams.Format = "btx";
                data.CloudParams.Units = "um";
            }

            return data;
        }

        public string GetMrkName()
        {
            return MakeExportName("_ex.mrk");
        }

        /// <summary>
        /// Settings for the second run. It reads the "_ex.mrk" and "_ex.btx" names that GetPreAlign
        /// writes, uses "$$newbase.mrk" in the same folder as its base and "_ex.tra" as its
        /// transform, and carries over the user's own marker and cloud exports, camera, scan name
        /// and flags.
        /// </summary>
        public ExportCloudAndMarkers GetPostAlign()
        {
            ExportCloudAndMarkers data = new ExportCloudAndMarkers();

            if (CloudParams.FileName != null)
            {
                data.CloudName = MakeExportName("_ex.btx");
                data.CloudParams = CloudParams;
            }


            if (MrkExportParams.FileName != null)
            {
                data.MrkExportParams = MrkExportParams;
            }
            data.MrkName = MakeExportName("_ex.mrk");
            data.BaseName =  Path.Combine(Path.GetDirectoryName(data.MrkName),"$$newbase.mrk");
            data.ExtraTransform = MakeExportName("_ex.tra");

            data.CameraData = CameraData;

            data.ScanName = ScanName;

            data.WaitFlag = WaitFlag;
            data.DeleteTempFiles = DeleteTempFiles;

            return data;
        }

        internal static bool HasLetter(string str, char chr)
        {
            // The string is upper-cased before the search, so chr must be an upper-case letter,
            // e.g. HasLetter("im", 'I') is true.
            return str.ToUpper().IndexOf(chr) >= 0;
        }

        /// <summary>
        /// Removes and returns the text before the first "::", or the whole remainder when there is
        /// none, leaving srest empty; returns null once srest is empty. E.g. "a.xml::ph::IM:1"
        /// gives "a.xml" and leaves "ph::IM:1", and a second call gives "ph" and leaves "IM:1".
        /// </summary>
        internal static string SSplit(ref string srest)
        {
            if (srest == "")
                return null;

            int k = srest.IndexOf("::");
            if (k < 0)
            {
                string rv = srest;
                srest = "";
                return rv;
            }
            else
            {
                string rv = srest.Substring(0, k);
                srest = srest.Substring(k + 2);
                return rv;
            }
        }

        /// <summary>
        /// The leading '-' is optional, and the option name ends at the first ':'. An unrecognised
        /// name after a colon still returns true, because the switch has no default. Any exception,
        /// such as a bad number or a missing rest[0], is caught and returns false, so fromStrings
        /// puts the token in extra.
        /// </summary>
        public bool ApplyString(string arg)
        {
            try
            {
                if (string.IsNullOrEmpty(arg) || arg =="-")
                {
                    return false;
                }
                if (arg[0] == '-')
                    arg = arg.Substring(1);
                // A bare "filters" with no colon is passed to Filters.FillFromString with no
                // arguments.
                if (arg == "filters")
                {
                    return Filters.FillFromString(new string[] { });
                }
                int k = arg.IndexOf(':');
                if (k < 0)
                    return false;

                string name = arg.Substring(0, k);

                string path = null;
                string path2 = null;

                string restfull = arg.Substring(k + 1);

                if (Array.IndexOf(CmdsWithFile, name) >= 0)
                {
                    path= SSplit(ref restfull);
                    if (name == "camera")
                        path2= SSplit(ref restfull);
                }

                // An empty remainder gives an empty array, so cases that read rest[0] throw and
                // end up returning false.
                string[] rest = restfull == "" ? (new string[] { }) : restfull.Split(':');

                switch (name)
                {
                    case "scan":
                        ScanName = path;
                        // After SSplit, restfull holds only the text after "::", which is the ZENDENIX
                        // name.
                        ZENDENIXName = restfull == "" ? null : restfull;
                        break;
                    case "areas":
                        Areas = ZPolygon.Parse(restfull);
                        break;
                    case "brightness":
                        ExportBrightness = InvDouble.Parse(rest[0]);
                        AdjustBrightness = rest.Length > 1 ? HasLetter(rest[1], 'A') : false;
                        break;
                    case "lfsmooth":
                        LFSmooth = int.Parse(rest[0]);
                        break;
                    case "altitude":
                        Altitude = InvDouble.Parse(rest[0]);
                        break;
                    case "dcorr":
                        DistCorr = InvDouble.Parse(rest[0]);
                        break;
                    case "cdist":
                        CentralDistance = InvDouble.Parse(rest[0]);
                        break;
                    case "base":
                        // These return the result of FillFromStrings, which is false and leaves
                        // the fields unchanged when the units are missing or the file does not
                        // exist.
                        return BaseMrkData.FillFromStrings(path, rest);
                    case "baseex":
                        return BaseMrkDataEx.FillFromStrings(path, rest);
                    case "unmatched":
                        Unmatched = bool.Parse(rest[0]);
                        break;
                    case "camera":
                        return CameraData.FillFromString(path, path2, rest);
                    case "filters":
                        return Filters.FillFromString(rest);
                    case "coords":
                        CoordSystem = ExportCoords.FillFromString(rest);
                        return true;
                    case "transform":
                        ExtraTransform = restfull;
                        break;
                    case "mrkmode":
                        // SearchMarkers is set before parsing, so it stays true even when
                        // FillFromString rejects the values.
                        SearchMarkers = true;
                        return MrkSearchParams.FillFromString(rest);
                    case "srcmarkers":
                        // m_srcmarkers is static, so all instances share it. If a markers file
                        // name is already set the file is copied now; otherwise the "markers" case
                        // copies it later, so the copy happens whichever token comes first.
                        m_srcmarkers = restfull;
                        if (!string.IsNullOrEmpty(MrkExportParams.FileName))
                            File.Copy(m_srcmarkers, MrkExportParams.FileName, true);
                        return true;
                    case "markers":
                        if (MrkExportParams.FillFromString(path, rest))
                        {
                            if (!string.IsNullOrEmpty(MrkExportParams.FileName) && !string.IsNullOrEmpty(m_srcmarkers))
                                File.Copy(m_srcmarkers, MrkExportParams.FileName, true);
                            return true;
                        }
                        else
                            return false;
                    case "image":
                        return PicParams.FillFromString(path, rest);
                    case "cloud":
                        return CloudParams.FillFromString(path, rest);
                    case "trace":
                        // A trace token without a path leaves TraceFilePath empty rather than
                        // null; the mode is the first field after the path, if any.
                        TraceFilePath = path ?? "";
                        if(rest.Length > 0)
                            TraceMode = rest[0];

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
        /// Splits on spaces, skipping runs of spaces. A token that opens with '"' runs to a '"'
        /// followed by a space or the end of the string, and the quotes are dropped. E.g. -a:1
        /// "-b:x y" -c gives "-a:1", "-b:x y" and "-c".
        /// </summary>
        internal static List<string> SplitParamString(string str)
        {
            List<string> ans = new List<string>();

            int N = str.Length;
            bool hasQuotes = false;
            int i0 = -1;
            for (int i = 0; i < N; ++i)
            {
                if (i0 < 0)
                {
                    if (str[i] == ' ')
                    {
                        continue;
                    }
                    else if (str[i] == '"')
                    {
                        // Moves past the opening quote; the rest of this same pass then tests the
                        // next character as a possible closing quote.
                        i0 = i = i + 1;
                        hasQuotes = true;
                    }
                    else
                    {
                        i0 = i;
                        hasQuotes = false;
                    }
                }

                if (hasQuotes)
                {
                    if (str[i] == '"' && (i == N - 1 || str[i + 1] == ' '))
                    {
                        ans.Add(str.Substring(i0, i - i0));
                        i0 = -1;
                    }
                }
                else
                {
                    if (str[i] == ' ')
                    {
                        ans.Add(str.Substring(i0, i - i0));
                        i0 = -1;
                    }
                }
            }

            // Adds the last token when the string ends inside it, including a quoted token with no
            // closing quote.
            if (i0 >= 0)
                ans.Add(str.Substring(i0));


            return ans;
        }
        static string m_srcmarkers = null;

        public void CheckFiles()
        {
            // A missing base file clears BaseMrkFile, so toString writes no -base option.
            Check(ref BaseMrkData.BaseMrkFile);
        }

        public void ClearTasks()
        {
            // With these names null, toString writes no -markers, -cloud or -image option.
            MrkExportParams.FileName = null;
            CloudParams.FileName = null;
            PicParams.FileName = null;
        }
    }

    /// <summary>
    /// Параметры ассоциации (связь WorkArea->Base)
    /// </summary>
    public struct BaseMarkersData
    {
        ///<summary>
        /// Файл с данными разметки
        ///</summary>
        public string BaseMrkFile;
        ///<summary>
        /// Единицы измерения данных разметки
        ///</summary>
        public string BaseMrkUnits;
        ///<summary>
        /// Расширенный ли файл с данными разметки
        ///</summary>
        public bool ExpandBase;
        ///<summary>
        /// Использовать маркеры, полученные разметкой в зоне видимости камеры
        ///</summary>
        public bool UseOnlySph;

        public bool FixedOrigin;

        /// <summary>
        /// Format is "path::units", then optional ":E", ":S" and ":O" flags in that order; the E
        /// slot is left empty when a later flag follows without it.
        /// FillFromStrings reads them back by position.
        /// </summary>
        internal string GetString()
        {
            // E.g. units "mm" with only FixedOrigin set gives "C:\b.mrk::mm::O"; ApplyString
            // splits off the path and then gets ["mm", "", "O"], so the empty second field leaves
            // ExpandBase false and the third sets FixedOrigin.
            return Path.GetFullPath(BaseMrkFile) +"::" + BaseMrkUnits + (ExpandBase ? ":E" : (UseOnlySph || FixedOrigin ? ":" : "")) 
                + (UseOnlySph ? ":S" : "") + (FixedOrigin?":O":"");
        }

        /// <summary>
        /// With all flags, "mm:E:S:O" gives args[2] "S", which sets UseOnlySph and clears
        /// FixedOrigin, and then args[3] "O" sets FixedOrigin again. The units field is required.
        /// </summary>
        internal bool FillFromStrings(string fname, string[] args)
        {
            if (args.Length == 0 || !File.Exists(fname))
                return false;

            BaseMrkFile=fname;
            BaseMrkUnits = args[0];
            ExpandBase = args.Length > 1 ? ProcessScanData.HasLetter(args[1], 'E') : false;
            if (args.Length > 2)
            {
                UseOnlySph = ProcessScanData.HasLetter(args[2], 'S');
                FixedOrigin = ProcessScanData.HasLetter(args[2], 'O');
            }

            if (args.Length > 3)
            {
                FixedOrigin = ProcessScanData.HasLetter(args[3], 'O');
            }

            return true;
        }
    }

    public class CameraData
    {
        public string Id;
        ///<summary>
        /// Параметры камеры
        ///</summary>
        public double[] Parameters;
        /// <summary>
        /// Положение камеры
        /// </summary>
        public double[] Position;
        /// <summary>
        /// Положение камеры без изменений
        /// </summary>
        public double[] InvariantPosition;
    }

    /// <summary>
    /// Класс, отвечающий за параметры экспорта фотокоридора
    /// camera:config.xml::.::D:contrast:saturation
    /// </summary>
    public struct ProcessCameraInfo
    {
        /// <summary>
        /// Использовать ли камеру
        /// </summary>
        public bool UseCamera;
        
        /// <summary>
        /// Файл, описывающий параметры камеры
        /// </summary>
        public string CameraParameters;
        
        /// <summary>
        /// Папка, содержащая фотографии
        /// </summary>
        public string PhotoFolder;

        /// <summary>
        /// Уточнять ли положение камеры
        /// </summary>
        public bool ImprovePosition;
        
        /// <summary>
        /// Записывать ли картинки дефектов
        /// </summary>
        public bool SaveDiffPictures;
        
        /// <summary>
        /// Использовать ли разметку для уточнения
        /// </summary>
        public bool NeedMarkers;
        
        /// <summary>
        /// Контраст
        /// </summary>
        public double Contrast;
        
        /// <summary>
        /// Насыщенность
        /// </summary>
        public double Saturation;

        public bool HasCamera()
        {
            // Requires both the UseCamera flag and an existing parameter file.
            return UseCamera && File.Exists(CameraParameters);
        }

        internal string GetString()
        {
            string str = Path.GetFullPath(CameraParameters) +"::"+ (PhotoFolder == null? ".": Path.GetFullPath(PhotoFolder)) +"::";

            if (ImprovePosition)
                str += 'I';

            if (SaveDiffPictures)
                str += 'D';

            if (NeedMarkers)
                str += 'M';

            str += ":" + InvDouble.toString(Contrast, "F2") + ":" + InvDouble.toString(Saturation, "F2");

            return str;
        }

        internal bool FillFromString(string parfile, string folder, string[] args)
        {
            // A ".nctri" parameter file is accepted on its own: it needs no folder, flags or
            // existence check and leaves the other fields unchanged.
            if (Path.GetExtension(parfile).ToLower() == ".nctri")
            {
                UseCamera = true;
                CameraParameters = parfile;
                return true;
            }
            // Otherwise the flags field, an existing parameter file and an existing folder holding
            // at least one .jpg or .tif* image are all required; when any check fails, the fields
            // are left unchanged.
            if (args.Length == 0 || !File.Exists(parfile) || !Directory.Exists(folder))
            {
                return false;
            }

            if (Directory.GetFiles(folder, "*.jpg").Length == 0 && Directory.GetFiles(folder, "*.tif*").Length == 0)
            {
                return false;
            }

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
                ImprovePosition = SaveDiffPictures = NeedMarkers = false;

            return true;
        }
    }

    /// <summary>
    /// Settings for the second run, which reads the exported cloud and markers back with -srccloud
    /// and -srcmarkers.
    /// </summary>
    public class ExportCloudAndMarkers:CommonExportParams
    {
        public string CloudName;
        public string MrkName;
        public string BaseName;
        public string ScanName;

        public ExportCloudAndMarkers Copy()
        {
            ExportCloudAndMarkers data = new ExportCloudAndMarkers();

            StructTools.CopyAllFields(this, data);

            return data;
        }

        public string toString()
        {
            var list = new List<string>();

            // -base is written only together with -srcmarkers, and -scanname only when a usable
            // camera is set.
            if (CloudName != null)
                ProcessScanData.AddParam(list, "-srccloud:", Path.GetFullPath(CloudName));

            if (MrkName != null)
            {
                ProcessScanData.AddParam(list, "-srcmarkers:", Path.GetFullPath(MrkName));
                if (BaseName != null)
                    ProcessScanData.AddParam(list, "-base:", Path.GetFullPath(BaseName));
            }

            if (CameraData.HasCamera())
            {
                ProcessScanData.AddParam(list, "-camera:", CameraData.GetString());

                if (ScanName != null)
                    ProcessScanData.AddParam(list, "-scanname:", ScanName);
            }


            if (ExtraTransform != null)
                ProcessScanData.AddParam(list, "-transform:", Path.GetFullPath(ExtraTransform));

            if (MrkExportParams.FileName != null)
                ProcessScanData.AddParam(list, "-markers:", MrkExportParams.GetString());
            if (CloudParams.FileName != null)
                ProcessScanData.AddParam(list, "-cloud:", CloudParams.GetString());

            if (WaitFlag)
                list.Add("-wait");

            if (DeleteTempFiles)
                list.Add("-deletetempfiles");

            return string.Join(" ", list);
        }

        public static ExportCloudAndMarkers fromString(string arg, out List<string> extra)
        {
            return fromStrings(ProcessScanData.SplitParamString(arg), out extra);
        }
        public static ExportCloudAndMarkers fromStrings(List<string> args, out List<string> extra)
        {
            extra = new List<string>();

            ExportCloudAndMarkers data = new ExportCloudAndMarkers();

            foreach (var a in args)
            {
                bool done = data.ApplyString(a);
                if (!done)
                    extra.Add(a);
            }

            return data;
        }

        /// <summary>
        /// Unlike ProcessScanData.ApplyString, the leading '-' is required, and the name starts
        /// after it. srccloud and srcmarkers are not in CmdsWithFile, so they take the whole value,
        /// "::" included. Unknown names still return true.
        /// </summary>
        public bool ApplyString(string arg)
        {
            try
            {
                if (string.IsNullOrEmpty(arg) || arg[0]!='-')
                {
                    return false;
                }
                int k = arg.IndexOf(':');
                if (k < 0)
                    return false;
                string name = arg.Substring(1,k-1);

                string path = null;
                string path2 = null;

                string restfull = arg.Substring(k + 1);

                if (Array.IndexOf(ProcessScanData.CmdsWithFile, name) >= 0)
                {
                    path= ProcessScanData.SSplit(ref restfull);
                    if (name == "camera")
                        path2= ProcessScanData.SSplit(ref restfull);
                }

                string[] rest = restfull == "" ? (new string[] { }) : restfull.Split(':');

                switch (name)
                {
                    case "srccloud":
                        CloudName = restfull;
                        break;
                    case "srcmarkers":
                        MrkName = restfull;
                        break;
                    case "base":
                        BaseName = path;
                        break;
                    case "camera":
                        return CameraData.FillFromString(path, path2, rest);
                    case "scanname":
                        ScanName = path;
                        break;
                    case "transform":
                        ExtraTransform = restfull;
                        break;
                    case "markers":
                         return MrkExportParams.FillFromString(path, rest);
                    case "cloud":
                        return CloudParams.FillFromString(path, rest);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public void CheckFiles()
        {
            // A missing source cloud or marker file also cancels the matching export, because it
            // would have no input; the transform and base names are only cleared.
            if (!Check(ref CloudName))
                CloudParams.FileName = null;
            if (!Check(ref MrkName))
                MrkExportParams.FileName = null;
            Check(ref ExtraTransform);
            Check(ref BaseName);
        }

        public void ClearTask()
        {
            // Unlike ClearTasks, this does not touch picture export, since this class has no
            // PicParams.
            MrkExportParams.FileName = null;
            CloudParams.FileName = null;
        }
    }
}
