using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using melvania.lib.Interfaces;
using melvania.lib.MaskView;

using melvania.lib.RSPShow;
using melvania.lib.Layers;
using melvania.lib.RSParm;
using melvania.lib.RelPRV;
using melvania.lib.Gen;
using norlania.lib.math.geom;
using norlania.lib.math;
using norlania.lib.math.io;
using SysaVio;
using System.Runtime.InteropServices;
using melvania.processing.mflib.helper;

namespace melvania.SdkEx.Processing
{
    /// <summary>
    /// Вспомогательный класс для доступа к методам ISingleScan
    /// </summary>
    public abstract class ASingleScan
    {
        /// <summary>
        /// Holds the last instance made by Create. GetSingleScan returns it.
        /// </summary>
        internal static SingleScan m_ss;

        public static bool IsMaint()
        {
            return MelreVio.MelreVio.wlppkey_p(0) != 0;
        }

        /// <summary>
        /// Инициализация программы обработки изображения (добавление к программе шаблонов)
        /// </summary>
        public static void InitSDK() { SingleScan.InitSDK(); }

        public static void InitSDKControls(System.Windows.Forms.Control view2D, System.Windows.Forms.Control view3D,
            IVParams PrefParams)
        {
            SingleScan.InitSDKControls(view2D,view3D, PrefParams);
        }


        /// <summary>
        /// Создание SingleScan
        /// </summary>
        /// <param name="fname">Полный путь к .С3D (или .OBJ для Leica)</param>
        /// <param name="dirname">Корневая папка проекта</param>
        /// <param name="PrefParams">Параметры программы</param>
        /// <param name="mvpars">Параметры отображения карты инт. (можно null, если приборы не MFF и не FARO MFF3)</param>
        /// <returns></returns>
        public static ISingleScan Create(string fname, string dirname, ProjectParameters ProcParams,
            IVParams PrefParams,
            MaskViewParams mvpars)
        {
            m_ss = new SingleScan(fname, dirname, ProcParams, PrefParams, mvpars);
            return m_ss;
        }

        /// <summary>
        /// Trace error
        /// </summary>
        /// <param name="e"></param>
        public static void TraceError(Exception e) { SingleScan.TraceError(e); }

        /// <summary>
        /// Points in scan
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public static ulong PointsInScan(string fn) { return SingleScan.PointsInScan(fn); }

        /// <summary>
        /// Log file
        /// </summary>
        public static string LogFileName { get { return SingleScan.LogFileName; } }
        /// <summary>
        /// Error log file
        /// </summary>
        public static string ErrFileName { get { return SingleScan.ErrorLogFileName; } }


        /// <summary>
        /// Распознавание тип прибора по заголовку скана
        /// </summary>
        /// <param name="sFileName">имя файла</param>
        /// <returns></returns>
        public static string GetScannerIdFromFile(string sFileName) 
        { return SingleScan.GetScannerIdFromFile(sFileName); }

        #region Панель инструментов



        /// <summary>
        /// Сохранить позицию/видимость панели инструментов
        /// </summary>
        /// <param name="rb"></param>
        public static void SaveToolBarPosition(ToolStripContainer rb)
        { SingleScan.SaveToolBarPosition(rb); }

        /// <summary>
        /// Прочитать позицию/видимость панели инструментов
        /// </summary>
        /// <param name="rb"></param>
        public static void LoadToolBarPosition(ToolStripContainer rb)
        { SingleScan.LoadToolBarPosition(rb); }

        #endregion


        #region void SyncDown(), ScannerIdentification?
        /// <summary>
        /// Сохранить состояние параметров обработки
        /// </summary>
        public static void SyncDown()
        {
            SingleScan.SyncDown();
        }

        /// <summary>
        /// Параметры обработки для прибора
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        public static ProjectParameters GetProcParams(ScannerIdentification si)
        {
            return SingleScan.GetProcParams(si);
        }
        #endregion

#region MFExt
/// <summary>
/// Exports the preview point cloud next to fname, using the export format as the file extension.
/// Settings come from the global Params3D preferences.
/// </summary>
public static void ProcessScan(string fname, string zendenixName)
{
    ProjectParameters pp = Params3D.ProcParams;
    IVParams iprefs = Params3D.PrefParams;

    IVParams filters = iprefs.GetSection("Filters");
    int npnt = filters.GetInt("PF_PointsExport", 10);

    // PF_PointsExport is a percentage. The default 10 gives a fraction of 0.1.
    double percent = npnt / 100.0;

    bool gridfilter = iprefs.GetSection("Processing").GetBool("ExportPointsOnGrid");
    bool axesangle  = iprefs.GetSection("Processing").GetBool("ZUp", true);
    bool axesangle2 = iprefs.GetSection("Processing").GetBool("ZUpVer2", true);
    bool flUseScale = iprefs.GetSection("Processing").GetDouble("Aspect", 1.0) != 0.0;
    int subsamplingratio = filters.GetInt("PF_SubsamplingRatio", 1);

    var mvpars = Params3D.MaskViewParams;
    if (mvpars != null)
        MaskViewParms.GetMaxAmpl(mvpars);

    int unitIndex = (int)iprefs["Processing/ExportScale"];
    string str_scale = DistUnits.GetShortName(unitIndex, "um", "um");

    string ofmt = (string)iprefs["Processing/ExportFormat"];

    string oname = Path.ChangeExtension(fname, ofmt);

    double[] angs = new double[8];
    double startPan = melvania.processing.mflib.helper.MFHelper.GetStartPanAngle(fname); 

    // Pan starts above 190 degrees are moved to negative values, so the start plus the field of
    // view stays continuous. For example, 350 becomes -10, and with a 60 degree field of view the
    // end is 50.
    if (startPan > 190)
        startPan -= 360;

    double fov = melvania.processing.mflib.helper.MFHelper.GetFOV(fname);
    double endPan = startPan + fov;

    // The eight values are two regions of four: pan start, pan end, tilt start, tilt end. Both
    // share the pan range; the tilt halves are 0 to 180 and 180 to 359.999.
    angs[0] = startPan;
    angs[1] = endPan;
    angs[2] = 0;
    angs[3] = 180;
    angs[4] = startPan;
    angs[5] = endPan;
    angs[6] = 180;
    angs[7] = 359.999;

    melvania.c3d2ptx.SphericalProcHelper h = new melvania.c3d2ptx.SphericalProcHelper(fname, zendenixName, null);

    h.SetAngles(angs);
    h.Filters = pp.Filters;

    h.SetCloudParams(flUseScale, subsamplingratio, gridfilter, percent, false, 0, int.MaxValue, 50000000);
    h.SetMarkerParams(32, 180);

    // The flags are bit 0 when ZUp is off and bit 3 (value 8) when ZUpVer2 is on.
    int CPT = (!axesangle ? 1 : 0) + (axesangle2 ? 8 : 0);

    h.SetCPT(CPT, null);
    
    h.SavePoints(oname, str_scale, ofmt, "jpg", false, 4, null);

    // The helper is closed only when SavePoints returns normally.
    h.Close();
}
#endregion


/// <summary>
/// Подсчет области сканирования.
/// </summary>
/// <param name="fname"></param>
/// <param name="zendenixName"></param>
/// <param name="ppd"></param>
/// <returns></returns>
public static RSPadCS CalcExpressView(string fname, string zendenixName, double ppd)
{
            melvania.processing.mflib.helper.MFHelper h = new melvania.processing.mflib.helper.MFHelper();
    DateTime dt = DateTime.Now;
    // A working folder with a unique time stamp is made next to the scan. Colons and slashes are
    // replaced because they are not valid in folder names.
    string dirname = IO.GetFullNameWithoutExtension(fname) + "_" + dt.ToString().Replace(":", "_").Replace("/", "_");

    if (!Directory.Exists(dirname))
        Directory.CreateDirectory(dirname);

    h.Init(fname, zendenixName, dirname);

    // The preview covers tilt angles from 45 up to just under 180 degrees.
    SphericalAngle sa1 = SphericalAngle.FromDeg(45); 
    SphericalAngle sa2 = SphericalAngle.FromDeg(180 - 0.001);

    SphericalResolution sr = new SphericalResolution();
    sr.PPD = ppd;
    
    RSPadCS res = h.Scan.GetExpressView(sr, sa1, sa2);
    // The pad is taken before Close, so it is used after the helper is gone.
    h.Close();

    try
    {
        // Failures while removing the temporary folder are ignored, so they do not discard a
        // preview that worked.
        Directory.Delete(dirname, true);
    }
    catch
    {
    }
    return res;
}

        /// <summary>
        /// Экспресс-предварительное сканирование при фоновой нормализации интенсивности
        /// возвращает прямоугольник сканирования в Angles
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="zendenixName"></param>
        /// <param name="mvpars"></param>
        /// <param name="angles">[region][8]</param>
        /// <returns></returns>
public static DialogResult ExpressView(string fname, string zendenixName, MaskViewParams mvpars, out double[][] angles, bool bExp)
{
    // The preview always uses 4 points per degree. The export runs only after the dialog closes.
    RSPadCS res = CalcExpressView(fname, zendenixName, 4);
    DialogResult ret = ShowExpressView(res, mvpars, out angles);
    if (bExp)
    {
        ProcessScan(fname, zendenixName);
        LogWin.Default.LogEx.WriteLine("Preview data saved");
    }
    return ret;
}

    /// <summary>
    /// Показать результат экспресс-сканирования
    /// Возвращает прямоугольник(и) сканирования в angles
    /// </summary>
    /// <param name="rsc"></param>
    /// <param name="mvpars"></param>
    /// <param name="angles">double[8] или (массив) double[n][8]</param>
    /// <returns></returns>
    public static DialogResult ShowExpressView(RSPadCS rsc, MaskViewParams mvpars, out double[][] angles)
    {
        // The mask layer, marker and background settings are changed for the dialog. Markers and
        // background are put back in finally, but the layer is put back only after a normal
        // return.
        string oldActiveLayer = mvpars.Masks.ActiveMaskLayer;
        mvpars.Masks.ActiveMaskLayer = "Mask";
        bool markers = mvpars.ShowMarkers;
        mvpars.ShowMarkers = false;
        bool bBg = mvpars.Backgrounds.ShowChangeBG;
        mvpars.Backgrounds.ShowChangeBG = IsMaint();
        DialogResult ret;
        try
        {

            IMaskViewContent uv = new UVRSPShow(rsc, mvpars);
            FMaskView f = new FMaskView(mvpars, true);
            uv.uvScale = 1.341104507446289e-006;
            f.SetContent(uv);
            ret = f.ShowDialog();
        }
        finally
        {
            mvpars.ShowMarkers = markers;
            mvpars.Backgrounds.ShowChangeBG = bBg;
        }
        mvpars.Masks.ActiveMaskLayer = oldActiveLayer;
        // Regions are read from the "Mask" layer after the dialog closes, whatever the dialog
        // result.
        angles = GetAreas(rsc.CS, rsc.RSP.GetBedBitMask("Mask"));
        return ret;
    }

    /// <summary>
    /// Вычисление прямоугольников сканирования.
    /// Регионы на маске - связные подобласти, не касающиеся края маски
    /// </summary>
    /// <param name="scp"></param>
    /// <returns></returns>
    static double[][] GetAreas(ScanRect scp, BitMask bm)
    {
        List<int[]> areas = new List<int[]>();

        // calc bit masks area
        int num;
        // SplitMap labels the connected regions from 1 to num.
        MemI splt = bm.SplitMap(out num);
        if (num != 0)
        {
            for (int i = 1; i <= num; ++i)
            {
                int[] bb = BitMask.BoundBox(splt, i);
                // Each bounding box grows by one cell on every side. The order of values is x min,
                // x max, y min, y max.
                bb[1]++;
                bb[3]++;
                bb[0]--;
                bb[2]--;
                areas.Add(bb);
            }
        }
        else
        {
            // With no marked region, the whole grid becomes a single area.
            areas.Add(new int[] { 0, bm.NX, 0, bm.NY });
        }

        return ScanRect.RegionsToDegrees(scp.ScanRectData, areas.ToArray(), false);
    }


    /// <summary>
    /// Собственный диапазон панорамного угла (регион 0)
    /// </summary>
    /// <param name="angles"></param>
    /// <returns></returns>
    public static double[] PanAngles(double[][] angles)
    {
        // This is the union of all regions' pan ranges. With an empty array it returns MaxValue
        // and MinValue.
        double min = double.MaxValue, max = double.MinValue;
        foreach (double[] angle in angles)
        {
            min = Math.Min(min, angle[0]);
            max = Math.Max(max, angle[1]);
        }
        return new double[] { min, max };
    }

    /// <summary>
    /// Собственный диапазон наклонного угла (регион 1)
    /// возвращает тип зеркала.
    /// </summary>
    /// <param name="angles"></param>
    /// <returns></returns>
    public static string MirrorAngles(double[][] angles, ref double[] ret)
    {
        // Reports "Front" if every tilt range lies in the positive half, "Back" if none does, and
        // "Base" if they are mixed.
        int last = angles.GetUpperBound(0);
        string type = "Base";
        bool front = false;
        bool back = false;
        bool mixed = false;
        double mi = double.MaxValue, mx = double.MinValue;
        foreach (double[] angle in angles)
        {
            double v1 = MyMath.RFraction(angle[2], 360);
            double v2 = MyMath.RFraction(angle[3], 360);

            // A range counts as front when both ends, after reduction modulo 360, are non-negative
            // and the end is positive.
            bool fr = v1 >= 0 && v2 > 0;

            front = front || fr;
            back = back || !fr;
            double v;
            if (fr)
            {
                v = v1;
                v2 = v2;
            }
            else
            {
                // For back ranges the absolute values swap ends, so the smaller magnitude stays in
                // mi.
                v = Math.Abs(v2);
                v2 = Math.Abs(v1);
            }
            mi = Math.Min(mi, v);
            mx = Math.Max(mx, v2);
        }
        mixed = !front ? false : back;
        if (!mixed)
            if (front)
                type = "Front";
            else
                type = "Back";
        // ret must already hold at least two elements. It is filled in place.
        ret[0] = mi;
        ret[1] = mx;
        return type;
    }


    /// <summary>
    /// Нормализация значений профиля на 0..360
    /// </summary>
    /// <param name="angles"></param>
    public static void NormAngles(double[][] angles)
    {
        foreach (double[] angle in angles)
        {
            // The pan end is normalised relative to the pan start using a 360 degree period.
            angle[1] = MyMath.Fraction(angle[1], angle[0], 360);
        }
    }

    #region Diagnostics

    /// <summary>
    /// Get memory information
    /// </summary>
    /// <param name="output"></param>
    internal static void MemoryInfo(TextWriter output, int mode)
    {
        SingleScan.MemoryInfo(output, mode);
    }

    /// <summary>
    /// Очистка памяти, закрытие карты сканирования
    /// </summary>
    /// <param name="c2"></param>
    /// <param name="c3"></param>
    public static void ClearMemory(Control c2, Control c3)
    {
        SingleScan.ClearMemoryS(c2, c3);
    }
    #endregion

    /// <summary>
    /// Обновление предварительного изображения в CCScanPlugin (maс выходить из программы)
    /// </summary>
        public static void UpdatePreView()
    {
        SingleScan.UpdatePreView();
    }
    /// <summary>
    /// Вернуть SingleScan
    /// </summary>
    /// <returns></returns>
    public static SingleScan GetSingleScan()
    {
        return m_ss;
    }
}
}
