/*
 * Wraps another scanner calculator and forwards every call to it unchanged, so the surrounding
 * code can call the calculator without handling exceptions. When the inner call throws, the
 * wrapper logs the message through the log form and hands back a neutral result: zero for numbers,
 * false for checks and null for a configuration. Callers therefore cannot tell a failed call from
 * a real zero or false result unless they read the log.
 */
using System;
using norlania.lib.log;
using norlania.lib.math.scan;
using ICaldeLio;


namespace SPCViews
{
    public class IScannerCalculatorWrapper : IScannerCalculator
    {
        /// <summary>
        /// The first slot takes a method name and the second takes a detail. Each catch block nests
        /// this format inside itself, so an exception "bad value" in MinHorDens is logged as "Error
        /// in MinHorDens :Error in  :bad value".
        /// </summary>
        static string err_fmt = "Error in {0} :{1}";
        /// <summary>
        /// Inner calculator that does all the work. The constructor stores it without a null check,
        /// so a null here surfaces as an exception that the catch blocks log.
        /// </summary>
        IScannerCalculator m_calc;
        FormLogs m_logs;
        public IScannerCalculatorWrapper(IScannerCalculator _calc, FormLogs logs)
        {
            m_calc = _calc;
            m_logs = logs;
        }
        #region IScannerCalculator Members

        public void GetScanEstimations(ref ScanModeParams _cont, out double aTime, out long aNbPoints, out double aFileSize)
        {
            try
            {
                m_calc.GetScanEstimations(ref _cont, out aTime, out aNbPoints, out aFileSize);
            }
            catch (Exception x)
            {
                // Out parameters must be assigned on every path, so the catch block zeroes all
                // three estimates before it logs.
                aTime = 0;
                aNbPoints = 0;
                aFileSize = 0;
                m_logs.LogInfo(string.Format(err_fmt, "GetScanEstimations", string.Format(err_fmt, "", x.Message)));
            }
            
        }
        public double MinHorDens(ref ScanModeParams _cont, double vres)
        {
            try
            {
                return m_calc.MinHorDens(ref _cont, vres);
            }
            catch (Exception x)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MinHorDens", string.Format(err_fmt, "", x.Message)));
                // A failed call returns 0, which is also a possible real density, so only the log
                // shows that something went wrong.
                return 0;
            }
        }

        public double MaxHorDens(ref ScanModeParams _cont, double vres)
        {
            try
            {
                return m_calc.MaxHorDens(ref _cont, vres);
            }
            catch (Exception x)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MaxHorDens", string.Format(err_fmt, "", x.Message)));
                return 0;
            }
        }

        public double MinVertDens(ScanModeParams _cont)
        {
            try
            {
                return m_calc.MinVertDens(_cont);
            }
            catch (Exception x)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MinVertDens", string.Format(err_fmt, "", x.Message)));
                return 0;
            }
        }

        public double MaxVertDens(ScanModeParams _cont)
        {
            try
            {
                return m_calc.MaxVertDens(_cont);
            }
            catch (Exception x)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MaxVertDens", string.Format(err_fmt, "", x.Message)));
                return 0;
            }
        }

        public double MinEqDens(ScanModeParams _cont)
        {
            try
            {
                return m_calc.MinEqDens(_cont);
            }
            catch (Exception x)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MinEqDens", string.Format(err_fmt, "", x.Message)));
                return 0;
            }
        }

        public double MaxEqDens(ScanModeParams _cont)
        {
            try
            {
                return m_calc.MaxEqDens(_cont);
            }
            catch (Exception x)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MaxEqDens", string.Format(err_fmt, "", x.Message)));
                return 0;
            }
        }

        public void CorrectAndSetDensity(ref ScanModeParams _cont)
        {
            try
            {
                m_calc.CorrectAndSetDensity(ref _cont);
            }
            catch (Exception x)
            {
                // Nothing is returned here, so a failure is visible only in the log and the caller
                // goes on as if the density had been set.
                m_logs.LogInfo(string.Format(err_fmt, "CorrectAndSetDensity", string.Format(err_fmt, "", x.Message)));
            }
        }

        public bool CheckDensityLimits(ScanModeParams _cont, out int errcode)
        {
            try
            {
                return m_calc.CheckDensityLimits(_cont, out errcode);
            }
            catch (Exception x)
            {
                m_logs.LogInfo(string.Format(err_fmt, "CheckDensityLimits", string.Format(err_fmt, "", x.Message)));
                // A failure reports errcode 0 together with false, which is not the same as a
                // genuine limit violation reported by the inner calculator.
                errcode = 0;
                return false;
            }
        }

        public bool CorrectDensity(ref ScanModeParams _cont, bool eqres, double hres, double vres, out double newhres, out double newvres)
        {
            try
            {
               return m_calc.CorrectDensity(ref _cont, eqres, hres, vres, out newhres, out newvres);
            }
            catch (Exception x)
            {
                // Both corrected resolutions are zeroed, so a caller that uses them after a false
                // result receives 0 and not the values it passed in.
                newhres = 0; newvres = 0;
                m_logs.LogInfo(string.Format(err_fmt, "CorrectDensity", string.Format(err_fmt, "", x.Message)));
                return false;
            }
        }

        public ScanModeParams SetConfiguration(ScanModeParams _cont, string _cfg)
        {
            try
            {
                return m_calc.SetConfiguration(_cont, _cfg);
            }
            catch (Exception x)
            {
                m_logs.LogInfo(string.Format(err_fmt, "SetConfiguration", string.Format(err_fmt, "", x.Message)));
                // Callers must check the result for null, because a failed configuration returns
                // no parameters at all.
                return null;
            }
        }

        #endregion
    }
}
