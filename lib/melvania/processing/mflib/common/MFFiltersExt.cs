using melvania.CorrLib;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
namespace melvania.processing.mflib.common
{
    ///<summary>Параметры фильтров</summary>
    public class MFFiltersExt
    {
        /// <summary>
        /// Пользовательская маска для фильтра "Кроше"
        /// </summary>
        public BitMask UserMask;
        /// <summary>
        /// Координаты пользовательской маски
        /// </summary>
        public ScanRect UserMaskCS;
        /// <summary>
        /// Маска для экспресс-калибровки для фильтра "Кроше"
        /// </summary>
        public BitMask ExpressMask;
        /// <summary>
        /// Координаты экспресс-маски
        /// </summary>
        public ScanRect ExpressMaskCS;

        /// <summary>
        /// Уточнение по дефокусировке
        /// </summary>
        public double DCorr = 0;
        /// <summary>
        /// Уточнение по AX
        /// </summary>
        public double DAX = 0;
        /// <summary>
        /// Флаг, что есть корректировка AX
        /// </summary>
        public bool AAdj = false;

        /// <summary>
        /// Соответствующая структура C++
        /// </summary>
        public SysaVio.ProjectFiltersParameters Filters =
            new SysaVio.ProjectFiltersParameters();

        /// <summary>
        /// Показатель окружающей среды
        /// </summary>
        public double AirRefr = 1.00027;
    }

    /// <summary>
    /// Settings used when building picture masks.
    /// </summary>
    public class MFMakePictureParams
    {
		public MFMakePictureParams()
		{ 
		}

		/// <summary>
		/// Names of the mask bits; the list order is taken as the bit order, so new names go at the
		/// end.
		/// </summary>
		public static string[] BitMasks =
            new string[]
        {
            "Present",
            "bData",
            "ExportMask",
            "bCrackLeft",
            "bCrackDown",
            "bUserMask",
            "bExpress",
            "bAMin",
            "bAMax",
            "bDMin",
            "bDMax",
            "bFilm",
            "bMinArea",
            "bIncAngle",
            "bContr",
            "bContrAmp"
        };
    }
}
