/*
 * Wraps another scanner calculator and forwards each call to it unchanged, so a successful call
 * returns exactly what the wrapped instance produced. When a forwarded call throws, the exception
 * is caught and its message is written to the log held by the wrapper. The method then returns a
 * neutral value instead of rethrowing: zero for numbers and out parameters, false for the boolean
 * checks, and null for the configuration. Callers must therefore tell a failure apart from a real
 * zero, false or null result.
 */
using System;
using ICaldeLio;

namespace SPCViews
{
    public class IScannerCalculatorWrapper : IScannerCalculator
    {
        /// <summary>
        /// Target of every forwarded call; it is stored without a null check, so a null here sends
        /// each call into its catch block.
        /// </summary>
        private IScannerCalculator m_calc;
        private norlania.lib.log.FormLogs m_logs;
        /// <summary>
        /// Each catch nests this format, so a failure in MinEqDens logs "Error in MinEqDens :Error
        /// in  :" followed by the exception message.
        /// </summary>
        static string err_fmt = "Error in {0} :{1}";

        public IScannerCalculatorWrapper(IScannerCalculator _calc, norlania.lib.log.FormLogs logs)
        {
            m_calc = _calc;
            m_logs = logs;
        }

        #region IScannerCalculator Members

        public void GetScanEstimations(ref norlania.lib.math.scan.ScanModeParams _cont, out double aTime, out long aNbPoints, out double aFileSize)
        {
            try
            {
                // Because _cont is passed by ref, a replacement that the wrapped calculator
                // assigns reaches the caller, even one assigned before an exception.
                m_calc.GetScanEstimations(ref _cont, out aTime, out aNbPoints, out aFileSize);
            }
            catch (Exception e)
            {
                // The out parameters must be assigned before the catch exits, so all three
                // estimates read as zero after a failure.
                aTime = 0;
                aNbPoints = 0;
                aFileSize = 0;
                m_logs.LogInfo(string.Format(err_fmt, "GetScanEstimations", string.Format(err_fmt, "", e.Message)));
            }
        }

        public double MinHorDens(ref norlania.lib.math.scan.ScanModeParams _cont, double vres)
        {
            try
            {
                return m_calc.MinHorDens(ref _cont, vres);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MinHorDens", string.Format(err_fmt, "", e.Message)));
            }
            // Reached only when the forwarded call threw, so a zero density here means failure,
            // not a computed minimum.
            return 0;
        }

        public double MaxHorDens(ref norlania.lib.math.scan.ScanModeParams _cont, double vres)
        {
            try
            {
                return m_calc.MaxHorDens(ref _cont, vres);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MaxHorDens", string.Format(err_fmt, "", e.Message)));
            }
            return 0;
        }

        public double MinVertDens(norlania.lib.math.scan.ScanModeParams _cont)
        {
            try
            {
                return m_calc.MinVertDens(_cont);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MinVertDens", string.Format(err_fmt, "", e.Message)));
            }
            return 0;
        }

        public double MaxVertDens(norlania.lib.math.scan.ScanModeParams _cont)
        {
            try
            {
                return m_calc.MaxVertDens(_cont);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MaxVertDens", string.Format(err_fmt, "", e.Message)));
            }
            return 0;
        }

        public double MinEqDens(norlania.lib.math.scan.ScanModeParams _cont)
        {
            try
            {
                return m_calc.MinEqDens(_cont);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MinEqDens", string.Format(err_fmt, "", e.Message)));
            }
            return 0;
        }

        public double MaxEqDens(norlania.lib.math.scan.ScanModeParams _cont)
        {
            try
            {
                return m_calc.MaxEqDens(_cont);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "MaxEqDens", string.Format(err_fmt, "", e.Message)));
            }
            return 0;
        }

        public void CorrectAndSetDensity(ref norlania.lib.math.scan.ScanModeParams _cont)
        {
            try
            {
                // On failure this returns normally, leaving _cont as the wrapped call left it;
                // only the log records the error.
                m_calc.CorrectAndSetDensity(ref _cont);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "CorrectAndSetDensity", string.Format(err_fmt, "", e.Message)));
            }
        }

        public bool CheckDensityLimits(norlania.lib.math.scan.ScanModeParams _cont, out int errcode)
        {
            try
            {
                return m_calc.CheckDensityLimits(_cont, out errcode);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "CheckDensityLimits", string.Format(err_fmt, "", e.Message)));
            }
            // The wrapped call's errcode is lost when it throws, so 0 is assigned here to satisfy
            // definite assignment alongside the false result.
            errcode = 0;
            return false;
        }

        public bool CorrectDensity(ref norlania.lib.math.scan.ScanModeParams _cont, bool eqres, double hres, double vres, out double newhres, out double newvres)
        {
            try
            {
                return m_calc.CorrectDensity(ref _cont, eqres, hres, vres, out newhres, out newvres);
            }
            catch (Exception e)
            {
                // These zero resolutions accompany a false result, so callers should check the
                // return value before using newhres or newvres.
                newhres = 0;
                newvres = 0;
                m_logs.LogInfo(string.Format(err_fmt, "CorrectDensity", string.Format(err_fmt, "", e.Message)));
            }
            return false;
        }

        public norlania.lib.math.scan.ScanModeParams SetConfiguration(norlania.lib.math.scan.ScanModeParams _cont, string _cfg)
        {
            try
            {
                return m_calc.SetConfiguration(_cont, _cfg);
            }
            catch (Exception e)
            {
                m_logs.LogInfo(string.Format(err_fmt, "SetConfiguration", string.Format(err_fmt, "", e.Message)));
            }
            // A null result means the configuration in _cfg could not be applied, and callers that
            // dereference the result must check for it.
            return null;
        }

        #endregion
    }
}
