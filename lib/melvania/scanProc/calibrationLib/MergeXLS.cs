/*
 * Merges a CSV file into an Excel workbook by running an external helper executable and waiting
 * for it.
 */
using norlania.lib.system;

namespace melvania.scanProc.calibrationLib
{
    class MergeXLS
    {
        /// <summary>
        /// The three paths are quoted; fline follows them unquoted.
        /// </summary>
        internal static void   AddToXLS(string ExcelFileName, string csvName, string outName, int fline)
        {
            RunApplication.RunApplicationAndWait("ModifyXLS.exe",
                                        "\"" + ExcelFileName + "\" \"" + csvName + "\" \"" + outName + "\" " + fline,
                                        null);
            
        }
    }
}
